/*
 * Helpers for the tests: a Form1 on a settings folder of the test's own, a message pump, actions
 * on forms that open inside a modal loop, and access to Form1's private parts.
 */
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Text;

namespace WeldeTo.Tests
{
    static class Ui
    {
        const BindingFlags Semua = BindingFlags.NonPublic | BindingFlags.Instance;
        static readonly List<System.Windows.Forms.Timer> menunggu = [];

        /// <summary>The text of a settings.json as the program writes it.</summary>
        public static string Settings(string domain, string namaAplikasi) =>
            $"{{\"domain\": \"{domain}\", \"namaAplikasi\": \"{namaAplikasi}\"}}";

        /// <summary>
        /// Points the user's application data at a new folder, optionally writes settings.json
        /// there with the given text, and makes a Form1; settingsPath is where the program keeps
        /// its settings.
        /// </summary>
        public static Form1 BuatForm1(string? isiSettings, out string settingsPath)
        {
            string dir = Path.Combine(Path.GetTempPath(), "weldeto-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            settingsPath = Path.Combine(dir, "TelsaNor", "WeldeTo", "settings.json");
            if (isiSettings != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(settingsPath)!);
                File.WriteAllText(settingsPath, isiSettings);
            }
            return new Form1();
        }

        /// <summary>Shows the form and pumps until its Shown handler has run.</summary>
        public static void Mulai(Form1 form)
        {
            form.Show();
            Tunggu(() => Log(form).Contains("aktif."));
        }

        /// <summary>Starts a Form1 whose saved settings hold this domain and the folder syvario.</summary>
        public static Form1 MulaiDengan(string domain)
        {
            Form1 form = BuatForm1(Settings(domain, "syvario"), out _);
            Mulai(form);
            return form;
        }

        /// <summary>Pumps messages until the condition holds, failing after the timeout.</summary>
        public static void Tunggu(Func<bool> kondisi, int ms = 10000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!kondisi() && sw.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(kondisi(), "timed out");
        }

        /// <summary>
        /// Runs aksi once on the first visible open form that fits, even while a modal dialog or
        /// message box runs its own loop.
        /// </summary>
        public static void Saat(Func<Form, bool> cocok, Action<Form> aksi)
        {
            System.Windows.Forms.Timer timer = new() { Interval = 50 };
            menunggu.Add(timer);
            timer.Tick += (s, e) =>
            {
                Form? form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && cocok(f));
                if (form != null)
                {
                    timer.Stop();
                    timer.Dispose();
                    aksi(form);
                }
            };
            timer.Start();
        }

        public static bool KotakPesan(Form f) => f.GetType().Name == "MessageBoxForm";

        /// <summary>Fills the settings dialog's two boxes and presses Simpan.</summary>
        public static void IsiPengaturan(Form dialog, string domain, string namaAplikasi)
        {
            TextBox[] kotak = dialog.Controls.OfType<TextBox>().ToArray();
            kotak[0].Text = domain;
            kotak[1].Text = namaAplikasi;
            ((Button)dialog.AcceptButton).PerformClick();
        }

        public static T Ambil<T>(object o, string nama) => (T)o.GetType().GetField(nama, Semua)!.GetValue(o)!;

        public static void Ubah(object o, string nama, object nilai) => o.GetType().GetField(nama, Semua)!.SetValue(o, nilai);

        public static object? Panggil(object o, string nama, params object?[] args) => o.GetType().GetMethod(nama, Semua)!.Invoke(o, args);

        public static string Log(Form1 form) => Ambil<TextBox>(form, "log").Text;

        public static NotifyIcon Tray(Form1 form) => Ambil<NotifyIcon>(form, "tray");

        public static ToolStripItem Menu(Form1 form, string awal) =>
            Tray(form).ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text.StartsWith(awal));

        /// <summary>
        /// Ends the program through its own Keluar item, if it still runs, and drops the waits
        /// that never fired.
        /// </summary>
        public static void Keluar(Form1 form)
        {
            menunggu.ForEach(t => t.Dispose());
            menunggu.Clear();
            if (!form.IsDisposed)
            {
                Menu(form, "Keluar").PerformClick();
            }
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
            {
                f.Close();
            }
        }
    }

    /// <summary>
    /// A server on this machine that answers every GET with one fixed body and counts the
    /// requests.
    /// </summary>
    sealed class Server : IDisposable
    {
        readonly HttpListener listener = new();
        public readonly int Port = PortBebas();
        public int Permintaan;

        public Server(string isi)
        {
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx = await listener.GetContextAsync();
                    Interlocked.Increment(ref Permintaan);
                    byte[] data = Encoding.UTF8.GetBytes(isi);
                    ctx.Response.OutputStream.Write(data, 0, data.Length);
                    ctx.Response.Close();
                }
            });
        }

        public static int PortBebas()
        {
            System.Net.Sockets.TcpListener l = new(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose() => listener.Close();
    }
}
