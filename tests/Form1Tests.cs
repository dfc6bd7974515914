/*
 * The window, settings, tray and test-button jobs, through Form1 as the program
 * starts it, each on a settings folder of its own.
 */
namespace WeldeTo.Tests
{
    /// <summary>
    /// BuatForm1 points XDG_CONFIG_HOME at a new temporary folder for each test, so no saved
    /// settings carry over between tests.
    /// </summary>
    public class Form1Tests
    {
        /// <summary>
        /// This path and query is expected after the scheme, domain and folder in every logged API
        /// URL.
        /// </summary>
        const string Api = "/required/api/index.jsp?app=syvario&req=androidiosnotify";

        [Fact]
        public void StartWithoutSettings_OpensDialogOverWindow_BatalEndsProgram()
        {
            // Passing null writes no settings file, so the program starts as on a first run.
            Form1 f = Ui.BuatForm1(null, out string path);
            Form? pemilik = null;
            bool trayTampil = false;
            string[] isi = [];
            // Saat polls every 50 ms, so this runs inside the dialog's modal loop. It records the
            // owner, the tray state and the box contents before cancelling.
            Ui.Saat(x => x is PengaturanForm, x =>
            {
                pemilik = x.Owner;
                trayTampil = Ui.Tray(f).Visible && Ui.Tray(f).Icon != null;
                isi = x.Controls.OfType<TextBox>().Select(t => t.Text).ToArray();
                ((Button)x.CancelButton).PerformClick();
            });

            // The test uses Show rather than Mulai, because cancelling ends the program and the
            // wait is for disposal instead.
            f.Show();
            Ui.Tunggu(() => f.IsDisposed);

            Assert.Same(f, pemilik);
            Assert.True(trayTampil);
            // With no settings, the boxes hold the defaults: telsanor.net and syvario.
            Assert.Equal(["telsanor.net", "syvario"], isi);
            Assert.False(Ui.Tray(f).Visible);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void FirstRunSimpan_WritesSettingsStartsSchedulerAndHides()
        {
            Form1 f = Ui.BuatForm1(null, out string path);
            // The values are padded with spaces. The file and the log must hold them trimmed.
            Ui.Saat(x => x is PengaturanForm, x => Ui.IsiPengaturan(x, " 127.0.0.1 ", " kantor_1 "));

            Ui.Mulai(f);

            string json = File.ReadAllText(path);
            Assert.Contains("\"domain\": \"127.0.0.1\"", json);
            Assert.Contains("\"namaAplikasi\": \"kantor_1\"", json);
            string log = Ui.Log(f);
            Assert.Contains("Domain: 127.0.0.1", log);
            Assert.Contains("Nama aplikasi: kantor_1", log);
            // A domain other than the default gets http.
            Assert.Contains("API: http://127.0.0.1/kantor_1" + Api, log);
            Assert.True(Ui.Ambil<System.Windows.Forms.Timer>(f, "scheduler").Enabled);
            Assert.False(f.Visible);
            Ui.Keluar(f);
        }

        /// <summary>
        /// Https is expected only for the default domain, matched regardless of case. TelsaNor.net
        /// gets https and keeps its own casing in the URL. The domain is trimmed first.
        /// </summary>
        [Theory]
        [InlineData("  127.0.0.1 ", "API: http://127.0.0.1/syvario")]
        [InlineData("TelsaNor.net", "API: https://TelsaNor.net/syvario")]
        public void SavedSettings_NoDialog_HttpsOnlyForDefaultDomain(string domain, string api)
        {
            Form1 f = Ui.BuatForm1(Ui.Settings(domain, "syvario"), out _);
            bool dialog = false;
            // This only records whether a dialog appeared. It must not.
            Ui.Saat(x => x is PengaturanForm, x => { dialog = true; x.Close(); });

            Ui.Mulai(f);

            Assert.False(dialog);
            Assert.Contains("Domain: " + domain.Trim(), Ui.Log(f));
            Assert.Contains(api + Api, Ui.Log(f));
            Assert.False(f.Visible);
            Ui.Keluar(f);
        }

        [Fact]
        public void BrokenSettingsFile_OpensDialogWithDefaults()
        {
            // A file without namaAplikasi counts as broken. The dialog then shows the defaults,
            // not the domain from the file.
            Form1 f = Ui.BuatForm1("{\"domain\": \"127.0.0.1\"}", out _);
            string[] isi = [];
            Ui.Saat(x => x is PengaturanForm, x =>
            {
                isi = x.Controls.OfType<TextBox>().Select(t => t.Text).ToArray();
                ((Button)x.CancelButton).PerformClick();
            });

            f.Show();
            Ui.Tunggu(() => f.IsDisposed);

            Assert.Equal(["telsanor.net", "syvario"], isi);
        }

        [Fact]
        public void SettingFromTray_Prefilled_OkSavesAndLogsNewUrl()
        {
            // The dialog opened from the tray must be filled in with the saved values.
            Form1 f = Ui.BuatForm1(Ui.Settings("127.0.0.1", "lama"), out string path);
            Ui.Mulai(f);
            string[] isi = [];
            Ui.Saat(x => x is PengaturanForm, x =>
            {
                isi = x.Controls.OfType<TextBox>().Select(t => t.Text).ToArray();
                Ui.IsiPengaturan(x, "localhost", "baru");
            });

            // The click returns only after the modal dialog closes, by which time Saat has filled
            // it in and saved.
            Ui.Menu(f, "Setting").PerformClick();

            Assert.Equal(["127.0.0.1", "lama"], isi);
            Assert.Contains("\"namaAplikasi\": \"baru\"", File.ReadAllText(path));
            Assert.Contains("Pengaturan berhasil diperbarui.", Ui.Log(f));
            Assert.Contains("API: http://localhost/baru" + Api, Ui.Log(f));
            Ui.Keluar(f);
        }

        [Fact]
        public void SettingBatal_ChangesNothing()
        {
            // The exact text is kept so the file can be compared byte for byte after cancelling.
            string lama = Ui.Settings("127.0.0.1", "lama");
            Form1 f = Ui.BuatForm1(lama, out string path);
            Ui.Mulai(f);
            Ui.Saat(x => x is PengaturanForm, x =>
            {
                x.Controls.OfType<TextBox>().First().Text = "localhost";
                ((Button)x.CancelButton).PerformClick();
            });

            Ui.Menu(f, "Setting").PerformClick();

            Assert.Equal(lama, File.ReadAllText(path));
            Assert.DoesNotContain("diperbarui", Ui.Log(f));
            Ui.Keluar(f);
        }

        /// <summary>
        /// Closing or minimising the window must only hide it, leaving the form alive and the tray
        /// icon shown.
        /// </summary>
        [Fact]
        public void OpenFromTray_CloseAndMinimiseOnlyHide()
        {
            Form1 f = Ui.MulaiDengan("127.0.0.1");

            Ui.Menu(f, "Buka").PerformClick();
            Assert.True(f.Visible);
            Assert.Contains("Menunggu jadwal pengecekan.", Ui.Log(f));

            f.Close();
            Assert.False(f.Visible);
            Assert.False(f.IsDisposed);

            Ui.Menu(f, "Buka").PerformClick();
            f.WindowState = FormWindowState.Minimized;
            // Hiding after minimise is awaited for up to 3 s rather than checked at once.
            Ui.Tunggu(() => !f.Visible, 3000);
            Assert.True(Ui.Tray(f).Visible);
            Ui.Keluar(f);
        }

        /// <summary>
        /// Keluar must dispose the form, remove the tray icon and stop the scheduler.
        /// </summary>
        [Fact]
        public void KeluarEndsProgramAndRemovesTrayIcon()
        {
            Form1 f = Ui.MulaiDengan("127.0.0.1");

            Ui.Menu(f, "Keluar").PerformClick();

            Assert.True(f.IsDisposed);
            Assert.False(Ui.Tray(f).Visible);
            Assert.False(Ui.Ambil<System.Windows.Forms.Timer>(f, "scheduler").Enabled);
        }

        [Fact]
        public void TesNotifikasi_ShowsSamplePopup()
        {
            Form1 f = Ui.MulaiDengan("127.0.0.1");
            Ui.Menu(f, "Buka").PerformClick();

            // The test button is on the window, which is opened first. The pop-up it shows holds
            // sample values, among them -3 days.
            f.Controls.OfType<Button>().Single(b => b.Text == "Tes Notifikasi").PerformClick();

            PopupNotificationForm popup = Application.OpenForms.OfType<PopupNotificationForm>().Single();
            Assert.Contains(popup.Controls.Cast<Control>(), c => c.Text == "Nama Debitur");
            Assert.Contains(popup.Controls.Cast<Control>(), c => c.Text == "Selisih: -3 hari");
            Ui.Keluar(f);
        }
    }
}
