/*
 * Builds a borderless, topmost pop-up and fills it in the constructor. The constructor sizes the
 * form, pins it to the bottom-right of the primary screen's working area, plays the exclamation
 * sound and stacks six icon-and-text rows under a header using TambahBaris. A timer closes the
 * form after five seconds, and the close override stops and disposes that timer. OnPaint draws a
 * one-pixel outline because the form has no border.
 */
using System.Drawing;
using System.Windows.Forms;

namespace WeldeTo
{
    public class PopupNotificationForm : Form
    {
        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        public PopupNotificationForm(string nama, string kategori, string kerja, string ket, string selisih, string ptgs)
        {
            this.Text = "";
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.StartPosition = FormStartPosition.Manual;

            this.Width = 390;
            this.Height = 270;
            this.BackColor = Color.FromArgb(245, 248, 252);

            Label headerLabel = new Label
            {
                Text = "Notifikasi Kerja Notaris PPAT - TelsaNor",
                Font = new Font("Segoe UI", 10, FontStyle.Bold),
                ForeColor = Color.White,
                BackColor = Color.FromArgb(35, 75, 125),
                TextAlign = ContentAlignment.MiddleLeft,
                Location = new Point(0, 0),
                Size = new Size(390, 38),
                Padding = new Padding(12, 0, 0, 0)
            };
            this.Controls.Add(headerLabel);

            Rectangle screen = Screen.PrimaryScreen.WorkingArea;
            // This uses Width and Height, so it must come after they are set; with a right edge of
            // 1920, x is 1920 − 390 − 15 = 1515.
            this.Location = new Point(screen.Right - Width - 15, screen.Bottom - Height - 15);

            // The sound plays during construction, before the form is shown.
            System.Media.SystemSounds.Exclamation.Play();

            // Rows start at 43, just below the 38-pixel header, and step by 34, so each 29-pixel
            // text label leaves a 5-pixel gap.
            TambahBaris("🏷️", kategori, true, 43);
            TambahBaris("🧑", nama, true, 77);
            TambahBaris("💼", kerja, false, 111);
            TambahBaris("📝", ket, false, 145);
            TambahBaris("⏱️", "Selisih: " + selisih + " hari", true, 179, Color.Red);
            TambahBaris("👨‍💼", ptgs, true, 213, Color.FromArgb(35, 75, 180));

            timer.Interval = 5000;
            timer.Tick += (s, e) =>
            {
                // Stopping first keeps the timer from firing again while the form closes.
                timer.Stop();
                this.Close();
            };
            timer.Start();
        }

        private void TambahBaris(string icon, string teks, bool bold, int posisiY, Color? warna = null)
        {
            Label lblIcon = new Label
            {
                Text = icon,
                Font = new Font("Segoe UI Emoji", 11),
            };
            lblIcon.SetBounds(15, posisiY, 30, 27);
            lblIcon.TextAlign = ContentAlignment.MiddleLeft;
            this.Controls.Add(lblIcon);

            Label lblTeks = new Label
            {
                Text = teks,
                Font = new Font("Segoe UI", 10, bold ? FontStyle.Bold : FontStyle.Regular),
                ForeColor = warna ?? Color.FromArgb(35, 45, 60),
            };
            lblTeks.SetBounds(48, posisiY, 325, 29);
            // Text wider than 325 pixels ends in an ellipsis rather than wrapping into the next
            // row.
            lblTeks.AutoEllipsis = true;
            lblTeks.TextAlign = ContentAlignment.MiddleLeft;
            this.Controls.Add(lblTeks);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using var p = new Pen(Color.FromArgb(210, 220, 232), 1);
            // Width − 1 and Height − 1 keep the right and bottom edges inside the form.
            e.Graphics.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            timer.Stop();
            timer.Dispose();
            base.OnFormClosed(e);
        }
    }
}
