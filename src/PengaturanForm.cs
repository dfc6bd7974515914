/*
 * Shows a modal dialog prefilled with the current domain and application folder. Simpan validates
 * both trimmed values and, only if both pass, copies them into Domain and NamaAplikasi and closes
 * with OK. Batal or Escape closes with Cancel and leaves both properties empty, so callers read
 * them only after an OK result.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WeldeTo
{
    public class PengaturanForm : Form
    {
        private readonly TextBox txtDomain = new TextBox();
        private readonly TextBox txtNamaAplikasi = new TextBox();
        /// <summary>
        /// Empty until a successful save; it is set together with NamaAplikasi.
        /// </summary>
        public string Domain { get; private set; } = "";
        public string NamaAplikasi { get; private set; } = "";
        public PengaturanForm(
        string domain,
        string namaAplikasi)
        {
            Text = "Pengaturan SYVARIO Notification";
            Width = 420;
            Height = 250;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;

            Label title = new()
            {
                Text = "Pengaturan koneksi server",
                Font = new Font("Segoe UI", 12, FontStyle.Bold),
                Location = new Point(20, 15),
                Size = new Size(350, 30)
            };

            Label lblDomain = new()
            {
                Text = "Domain / IP Address",
                Location = new Point(20, 60),
                Size = new Size(350, 20)
            };

            txtDomain.Text = domain;
            txtDomain.Location = new Point(20, 82);
            txtDomain.Size = new Size(360, 28);

            Label lblNama = new()
            {
                Text = "Nama aplikasi / folder",
                Location = new Point(20, 120),
                Size = new Size(350, 20)
            };

            txtNamaAplikasi.Text = namaAplikasi;
            txtNamaAplikasi.Location = new Point(20, 142);
            txtNamaAplikasi.Size = new Size(360, 28);

            Button btnSimpan = new()
            {
                Text = "Simpan",
                Location = new Point(200, 185),
                Size = new Size(85, 30)
            };
            btnSimpan.Click += BtnSimpan_Click;

            // Its DialogResult closes the modal dialog with Cancel without needing a handler.
            Button btnBatal = new()
            {
                Text = "Batal",
                Location = new Point(295, 185),
                Size = new Size(85, 30),
                DialogResult = DialogResult.Cancel
            };

            Controls.Add(title);
            Controls.Add(lblDomain);
            Controls.Add(txtDomain);
            Controls.Add(lblNama);
            Controls.Add(txtNamaAplikasi);
            Controls.Add(btnSimpan);
            Controls.Add(btnBatal);

            // Enter runs Simpan's validation; Escape acts as Batal.
            AcceptButton = btnSimpan;
            CancelButton = btnBatal;
        }

        /// <summary>
        /// Checks the domain first, then the folder name. It focuses the first box that fails and
        /// keeps the dialog open.
        /// </summary>
        private void BtnSimpan_Click(
        object? sender,
        EventArgs e)
        {
            string domain = txtDomain.Text.Trim();
            string namaAplikasi =
                txtNamaAplikasi.Text.Trim();

            // Accepts DNS names and IPv4 or IPv6 addresses. Empty text, or text with a scheme,
            // path or port, is reported as Unknown and rejected.
            if (Uri.CheckHostName(domain)
                == UriHostNameType.Unknown)
            {
                MessageBox.Show(
                    "Domain atau IP address tidak valid.",
                    "SYVARIO Notification",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                txtDomain.Focus();
                return;
            }

            // Only letters, digits, hyphen and underscore pass, so the folder fits as one URL path
            // segment. char.IsLetterOrDigit also admits non-Latin letters, which BuatApiUrl
            // escapes.
            if (string.IsNullOrWhiteSpace(namaAplikasi)
                || !namaAplikasi.All(c =>
                    char.IsLetterOrDigit(c)
                    || c == '-' || c == '_'))
            {
                MessageBox.Show(
                    "Nama aplikasi hanya boleh berisi huruf, angka, - atau _.",
                    "SYVARIO Notification",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                txtNamaAplikasi.Focus();
                return;
            }

            Domain = domain;
            NamaAplikasi = namaAplikasi;

            // Setting DialogResult ends ShowDialog with OK.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
