/*
 * Runs a tray app whose hidden main window keeps a timestamped log. On first show it loads the
 * server settings from a JSON file in the user's roaming application data, or forces the settings
 * dialog if none are usable, then starts a 15-second timer. Each tick checks whether the current
 * minute is a schedule time and, once per day and minute, fetches a JSON array from the server and
 * opens a popup for each entry whose selisih is negative. Changing settings from the tray menu
 * rewrites the file and rebuilds the request URL, and closing the window only hides it unless exit
 * was chosen from the menu.
 */
using System.Runtime.InteropServices;
using System.Text.Json;

namespace WeldeTo
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// App identity passed to Windows in the constructor, so the process's windows are grouped
        /// and identified under this ID rather than the executable's default.
        /// </summary>
        private const string APP_ID = "TelsaNor.SYVARIO.Notification";
        [DllImport("shell32.dll", SetLastError = true)]
        private static extern int
        SetCurrentProcessExplicitAppUserModelID(
        [MarshalAs(UnmanagedType.LPWStr)] string AppID);
        /// <summary>
        /// One shared client for every check; it is static so repeated checks reuse it instead of
        /// opening new connections each time.
        /// </summary>
        private static readonly HttpClient http = new();
        private readonly System.Windows.Forms.Timer scheduler = new();
        private readonly System.Windows.Forms.NotifyIcon tray = new();
        private readonly TextBox log = new();
        /// <summary>
        /// Key of the last schedule slot fetched, in the form yyyyMMdd-HH:mm; it keeps a slot from
        /// firing more than once.
        /// </summary>
        private string lastRun = "";
        /// <summary>
        /// True while a fetch and its popups are in progress; ticks that arrive meanwhile are
        /// ignored.
        /// </summary>
        private bool checking = false;
        /// <summary>
        /// Lets OnFormClosing really close the form; without it, closing only hides the window to
        /// the tray.
        /// </summary>
        private bool allowExit = false;
        /// <summary>
        /// Set only after settings were loaded or saved and apiUrl was built; the timer does
        /// nothing while this is false.
        /// </summary>
        private bool konfigurasiSiap = false;
        private string domain = "telsanor.net";
        private string namaAplikasi = "syvario";
        /// <summary>
        /// Built by BuatApiUrl from domain and namaAplikasi; it stays empty until settings are
        /// ready.
        /// </summary>
        private string apiUrl = "";
        private readonly string configPath =
        Path.Combine(
            Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData)
                ,
            "TelsaNor",
            "WeldeTo",
            "settings.json");

        /// <summary>
        /// Compared as exact HH:mm text against the clock, so entries must be zero-padded 24-hour
        /// values such as 08:00.
        /// </summary>
        private string[] jadwal =
        [
            "08:00",
            "10:00",
            "12:00",
            "14:00",
            "16:00"
        ];
        public Form1()
        {
            InitializeComponent();
            SetCurrentProcessExplicitAppUserModelID(APP_ID);
            BuatShortcutAplikasi();
            Text = "Notifikasi Kerja Notaris PPAT";
            Width = 550;
            Height = 350;
            StartPosition = FormStartPosition.CenterScreen;

            Label lblJudul = new()
            {
                Text = "Notifikasi Kerja Notaris PPAT",
                Font = new Font("Arial", 16, FontStyle.Bold),
                Location = new Point(20, 15),
                Size = new Size(450, 35)
            };

            Label lblJadwal = new()
            {
                Text = "Jadwal: 08:00 | 10:00 | 12:00 | 14:00 | 16:00",
                Location = new Point(20, 60),
                Size = new Size(490, 25)
            };

            log.Multiline = true;
            log.ReadOnly = true;
            log.ScrollBars = ScrollBars.Vertical;
            log.Location = new Point(20, 100);
            log.Size = new Size(490, 160);

            Button btnTest = new()
            {
                Text = "Tes Notifikasi",
                Location = new Point(20, 270),
                Size = new Size(130, 30)
            };
            // Shows a sample popup with fixed text, so the popup can be checked without the
            // server.
            btnTest.Click += (s, e) =>
            {
                TampilkanNotifikasi(
                    "Nama Debitur",
                    "Bank / Perusahaan",
                    "Pengurusan Akta",
                    "Segera ditindaklanjuti",
                    "-3",
                    "Admin");
            };

            Controls.Add(lblJudul);
            Controls.Add(lblJadwal);
            Controls.Add(log);
            Controls.Add(btnTest);

            ContextMenuStrip menu = new();
            menu.Items.Add(
                "Buka SYVARIO Notification",
                null,
                (s, e) => TampilkanForm());
            menu.Items.Add(
                    "Setting",
                    null,
                    (s, e) => TampilkanPengaturan());
            menu.Items.Add(new ToolStripSeparator());
            // Sets allowExit first so OnFormClosing lets the close go through instead of hiding
            // the window.
            menu.Items.Add("Keluar", null, (s, e) =>
            {
                allowExit = true;
                tray.Visible = false;
                Close();
            });

            // Loaded from the assets folder next to the executable; the constructor throws if the
            // file is missing.
            tray.Icon = new System.Drawing.Icon(
                Path.Combine(
                    AppDomain.CurrentDomain.BaseDirectory,
                    "assets",
                    "icon",
                    "xs_logo.ico"));
            tray.Text = "TelsaNor Notification";
            tray.ContextMenuStrip = menu;
            tray.Visible = true;

            // With fifteen-second ticks, each scheduled minute is seen up to four times; lastRun
            // lets only the first of them fetch.
            scheduler.Interval = 15000;
            scheduler.Tick += Scheduler_Tick;

            // Settings are handled once the window is shown, so the dialog has an owner on screen;
            // the form then hides itself and lives on in the tray.
            Shown += (s, e) =>
            {
                MuatPengaturan();

                // Missing, unreadable or incomplete settings force the dialog; the timer starts
                // only after valid settings exist.
                if (!konfigurasiSiap)
                {
                    using PengaturanForm form =
                    new(domain, namaAplikasi);

                    // Cancelling the first-run dialog exits the app, since there is no server to
                    // ask.
                    if (form.ShowDialog(this) != DialogResult.OK)
                    {
                        allowExit = true;
                        tray.Visible = false;
                        Close();
                        return;
                    }

                    domain = form.Domain;
                    namaAplikasi = form.NamaAplikasi;

                    // SimpanPengaturan also builds apiUrl and sets konfigurasiSiap, so the
                    // scheduler started below has a URL to use.
                    try
                    {
                        SimpanPengaturan();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(
                            "Gagal menyimpan pengaturan: " + ex.Message);
                        allowExit = true;
                        Close();
                        return;
                    }
                }

                scheduler.Start();

                TulisLog("SYVARIO Notification aktif.");
                TulisLog("Domain: " + domain);
                TulisLog("Nama aplikasi: " + namaAplikasi);
                TulisLog("API: " + apiUrl);
                TulisLog("Menunggu jadwal pengecekan.");

                Hide();
            };
        }
        /// <summary>
        /// Chooses https only when the domain is the default telsanor.net, ignoring case, and http
        /// for any other host. The folder name is escaped, and the fixed query asks for app syvario
        /// and request androidiosnotify. For domain telsanor.net and folder syvario, the path becomes
        /// /syvario/required/api/index.jsp over https.
        /// </summary>
        private void BuatApiUrl()
        {
            string skema = domain.Equals(
                    "telsanor.net",
                    StringComparison.OrdinalIgnoreCase)
                    ? "https"
                    : "http";

            apiUrl =
                $"{skema}://" +
                $"{domain}/" +
                $"{Uri.EscapeDataString(namaAplikasi)}" +
                "/required/api/index.jsp" +
                "?app=syvario" +
                "&req=androidiosnotify";
        }

        /// <summary>
        /// Edits settings from the tray menu; cancelling leaves everything unchanged.
        /// </summary>
        private void TampilkanPengaturan()
        {
            using PengaturanForm form = new(domain, namaAplikasi);

            if (form.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            domain = form.Domain;
            namaAplikasi = form.NamaAplikasi;

            try
            {
                SimpanPengaturan();

                // Starts the timer if it isn't running yet. A running timer keeps its lastRun, so
                // a slot already fetched today is not repeated.
                if (!scheduler.Enabled)
                {
                    scheduler.Start();
                }

                TulisLog("Pengaturan berhasil diperbarui.");
                TulisLog("API: " + apiUrl);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Gagal menyimpan pengaturan: " + ex.Message,
                    "SYVARIO Notification",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Writes domain and namaAplikasi as indented JSON, then builds apiUrl and marks settings
        /// ready. If creating the folder or writing the file throws, the exception reaches the
        /// caller and the URL and ready flag stay as they were.
        /// </summary>
        private void SimpanPengaturan()
        {
            Directory.CreateDirectory(
                Path.GetDirectoryName(configPath)!);

            // The anonymous property names become the JSON keys domain and namaAplikasi that
            // MuatPengaturan reads back.
            var data = new
            {
                domain,
                namaAplikasi
            };

            File.WriteAllText(
                configPath,
                JsonSerializer.Serialize(
                    data,
                    new JsonSerializerOptions
                    {
                        WriteIndented = true
                    }));

            BuatApiUrl();
            konfigurasiSiap = true;
        }
        /// <summary>
        /// Reads the settings file into the fields and builds apiUrl. Invalid JSON, a missing key,
        /// a non-string value or an empty domain or folder lands in the catch, which restores
        /// defaults and leaves konfigurasiSiap false so the startup dialog appears.
        /// </summary>
        private void MuatPengaturan()
        {
            if (!File.Exists(configPath))
            {
                konfigurasiSiap = false;
                return;
            }

            try
            {
                using JsonDocument doc =
                    JsonDocument.Parse(File.ReadAllText(configPath));

                JsonElement root = doc.RootElement;

                // A JSON null yields the default instead; a missing key throws and is caught
                // below.
                domain = root.GetProperty("domain").GetString()
                    ?? "telsanor.net";

                namaAplikasi = root.GetProperty("namaAplikasi").GetString()
                    ?? "syvario";

                // Values are trimmed here as well, so a hand-edited file with stray spaces still
                // gives a usable URL.
                domain = domain.Trim();
                namaAplikasi = namaAplikasi.Trim();

                // An empty value left after trimming counts as a broken file.
                if (domain.Length == 0 || namaAplikasi.Length == 0)
                {
                    throw new FormatException();
                }

                BuatApiUrl();
                konfigurasiSiap = true;
            }
            catch
            {
                domain = "telsanor.net";
                namaAplikasi = "syvario";
                konfigurasiSiap = false;
            }
        }
        /// <summary>
        /// Creates or overwrites a Start Menu shortcut to the current executable through the
        /// WScript.Shell COM object; failures are only logged.
        /// </summary>
        private void BuatShortcutAplikasi()
        {
            try
            {
                string startMenuPath =
                    Path.Combine(
                        Environment.GetFolderPath(
                            Environment.SpecialFolder.ApplicationData),
                        @"Microsoft\Windows\Start Menu\Programs");

                Directory.CreateDirectory(startMenuPath);

                string shortcutPath =
                    Path.Combine(
                        startMenuPath,
                        "Notifikasi Kerja Notaris PPAT - TelsaNor.lnk");

                dynamic shell =
                    Activator.CreateInstance(
                        Type.GetTypeFromProgID("WScript.Shell")!)!;

                dynamic shortcut =
                    shell.CreateShortcut(shortcutPath);

                shortcut.TargetPath =
                    Application.ExecutablePath;

                shortcut.WorkingDirectory =
                    Path.GetDirectoryName(
                        Application.ExecutablePath);

                shortcut.Description =
                    "Notifikasi Kerja Notaris PPAT - TelsaNor";

                shortcut.Save();

                // Releases the COM objects right away instead of waiting for garbage collection.
                Marshal.ReleaseComObject(shortcut);
                Marshal.ReleaseComObject(shell);
            }
            catch (Exception ex)
            {
                TulisLog("Gagal membuat shortcut: " + ex.Message);
            }
        }
        /// <summary>
        /// Runs on the UI thread every tick. It starts a fetch only when settings are ready, no
        /// fetch is running, the current minute is in jadwal, and this day and minute has not been
        /// fetched yet. For example, ticks at 10:00:05 and 10:00:20 share the key yyyyMMdd-10:00,
        /// so only the first one fetches.
        /// </summary>
        private async void Scheduler_Tick(
            object? sender,
            EventArgs e)
        {
            if (!konfigurasiSiap)
            {
                return;
            }

            if (checking)
            {
                return;
            }

            string now = DateTime.Now.ToString("HH:mm");

            if (!jadwal.Contains(now))
            {
                return;
            }

            string runId =
                DateTime.Now.ToString("yyyyMMdd-HH:mm");

            if (lastRun == runId)
            {
                return;
            }

            // Recorded before the fetch, so a failed request is not retried within the same slot.
            lastRun = runId;

            await CekApiAsync();
        }
        /// <summary>
        /// Keeps checking true for the whole request and all popups. Any failure, including a
        /// network error or invalid JSON, is logged, and finally clears the flag.
        /// </summary>
        private async Task CekApiAsync()
        {
            checking = true;

            try
            {
                TulisLog("Mengakses API SYVARIO...");

                string json =
                    await http.GetStringAsync(apiUrl);

                TulisLog("API berhasil diakses.");

                await TampilkanDataPrioritasAsync(json);
            }
            catch (Exception ex)
            {
                TulisLog("Gagal: " + ex.Message);
            }
            finally
            {
                checking = false;
            }
        }
        /// <summary>
        /// Expects a JSON array of objects. Each entry whose selisih parses as an integer below
        /// zero gets a popup; other entries, including those with a missing or non-numeric selisih,
        /// are skipped. Popups come six seconds apart, so five matching entries keep the check
        /// running about thirty seconds.
        /// </summary>
        private async Task TampilkanDataPrioritasAsync(string json)
        {
            using JsonDocument doc =
                JsonDocument.Parse(json);

            JsonElement root = doc.RootElement;

            if (root.ValueKind != JsonValueKind.Array)
            {
                TulisLog("Format JSON tidak sesuai.");
                return;
            }

            int jumlah = 0;

            foreach (JsonElement item in root.EnumerateArray())
            {
                string nama = AmbilData(item, "nama");
                string kerja = AmbilData(item, "kerja");
                string kategori = AmbilData(item, "kategori");
                string ket = AmbilData(item, "ket");
                string ptgs = AmbilData(item, "ptgs");
                string selisihTeks = AmbilData(item, "selisih");

                // Zero counts as not overdue; only strictly negative values such as -3 show a
                // popup.
                if (int.TryParse(
                    selisihTeks,
                    out int selisih)
                    && selisih < 0)
                {
                    jumlah++;
                    TampilkanNotifikasi(
                        nama,
                        kategori,
                        kerja,
                        ket,
                        selisihTeks,
                        ptgs);

                    // Spaces out the popups so they don't all appear at once; ticks during the
                    // wait are ignored because checking is still set.
                    await Task.Delay(6000);
                }
            }

            TulisLog(
                "Total pekerjaan prioritas: " +
                jumlah);

            if (jumlah == 0)
            {
                TulisLog("Tidak ada pekerjaan prioritas.");
            }
        }

        /// <summary>
        /// Returns the property's text, with numbers as their raw JSON text (so -3 becomes "-3"),
        /// or an empty string when the property is missing or null.
        /// </summary>
        private string AmbilData(
            JsonElement item,
            string namaField)
        {
            return item.TryGetProperty(namaField, out JsonElement value)
                && value.ValueKind != JsonValueKind.Null
                ? value.ToString()
                : "";
        }

        /// <summary>
        /// Maps ASCII letters and digits to Unicode Mathematical Bold code points, for example 'B'
        /// to U+1D401 and '2' to U+1D7D0, and leaves other characters as they are. Each mapped
        /// character becomes a surrogate pair, so the result is longer than the input.
        /// </summary>
        private string BoldUnicode(string teks)
        {
            string hasil = "";

            foreach (char c in teks)
            {
                if (c >= 'A' && c <= 'Z')
                    hasil += char.ConvertFromUtf32(0x1D400 + (c - 'A'));
                else if (c >= 'a' && c <= 'z')
                    hasil += char.ConvertFromUtf32(0x1D41A + (c - 'a'));
                else if (c >= '0' && c <= '9')
                    hasil += char.ConvertFromUtf32(0x1D7CE + (c - '0'));
                else
                    hasil += c;
            }

            return hasil;
        }

        private void TampilkanNotifikasi(
        string nama,
        string kategori,
        string kerja,
        string ket,
        string selisih,
        string ptgs)
        {
            // Each popup is shown modeless and is not awaited, so several can be open at once.
            PopupNotificationForm popup =
            new(
                nama,
                kategori,
                kerja,
                ket,
                selisih,
                ptgs);

            popup.Show();
        }

        /// <summary>
        /// Appends a line stamped with the local time to the log box on the main window, even while
        /// the window is hidden.
        /// </summary>
        private void TulisLog(string pesan)
        {
            log.AppendText(
                DateTime.Now.ToString("HH:mm:ss") +
                " - " +
                pesan +
                Environment.NewLine);
        }

        /// <summary>
        /// Brings the hidden or minimized window back to the front.
        /// </summary>
        private void TampilkanForm()
        {
            Show();
            WindowState = FormWindowState.Normal;
            Activate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // Minimizing hides the window, so the app lives only in the tray.
            if (WindowState == FormWindowState.Minimized)
            {
                Hide();
            }
        }
        protected override void OnFormClosing(
            FormClosingEventArgs e)
        {
            // Unless exit was chosen, closing from the title bar is turned into hiding. On the
            // allowed path the timer stops and the tray icon is removed.
            if (!allowExit)
            {
                e.Cancel = true;
                Hide();
            }
            else
            {
                scheduler.Stop();
                tray.Visible = false;
                tray.Dispose();
                base.OnFormClosing(e);
            }
        }
    }
}
