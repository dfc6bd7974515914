/*
 * The pop-up that the scheduled check and the test button show.
 */
using System.Diagnostics;
using System.Drawing;

namespace WeldeTo.Tests
{
    /// <summary>
    /// The pop-up is built directly. The constructor takes name, category, work, note, selisih and
    /// staff in that order.
    /// </summary>
    public class PopupNotificationFormTests
    {
        [Fact]
        public void Popup_BorderlessAtBottomRight_ShowsRows_ClosesAfterFiveSeconds()
        {
            PopupNotificationForm popup = new("Nama", "Kategori", "Kerja", "Ket", "-2", "Petugas");
            Stopwatch sw = Stopwatch.StartNew();
            popup.Show();

            Rectangle layar = Screen.PrimaryScreen.WorkingArea;
            Assert.Equal(FormBorderStyle.None, popup.FormBorderStyle);
            Assert.True(popup.TopMost);
            // The pop-up sits 15 pixels in from the bottom-right corner of the primary screen's
            // working area.
            Assert.Equal(new Point(layar.Right - popup.Width - 15, layar.Bottom - popup.Height - 15), popup.Location);
            string[] teks = popup.Controls.Cast<Control>().Select(c => c.Text).ToArray();
            Assert.Equal("Notifikasi Kerja Notaris PPAT - TelsaNor", teks[0]);
            // After the first two controls, every second control carries a value. Category comes
            // before name, and selisih gains the word hari.
            Assert.Equal(["Kategori", "Nama", "Kerja", "Ket", "Selisih: -2 hari", "Petugas"], teks.Skip(2).Where((t, i) => i % 2 == 0));

            Ui.Tunggu(() => popup.IsDisposed, 10000);
            // The pop-up must close itself between 4.5 and 8 seconds after it is created.
            Assert.InRange(sw.ElapsedMilliseconds, 4500, 8000);
        }
    }
}
