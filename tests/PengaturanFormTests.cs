/*
 * The settings dialog's checks on domain and folder.
 */
namespace WeldeTo.Tests
{
    /// <summary>
    /// A domain with a port, or a folder with a slash, must each raise one message box and leave
    /// the dialog open with no result and an empty Domain.
    /// </summary>
    public class PengaturanFormTests
    {
        [Theory]
        [InlineData("127.0.0.1:80", "syvario")]
        [InlineData("127.0.0.1", "a/b")]
        public void Simpan_InvalidDomainOrFolder_WarnsAndStaysOpen(string domain, string namaAplikasi)
        {
            using PengaturanForm d = new("x", "y");
            d.Show();
            int kotak = 0;
            // The message box runs its own modal loop. This closes it and counts how many appear.
            Ui.Saat(Ui.KotakPesan, x => { kotak++; x.Close(); });

            Ui.IsiPengaturan(d, domain, namaAplikasi);

            Assert.Equal(1, kotak);
            Assert.True(d.Visible);
            Assert.Equal(DialogResult.None, d.DialogResult);
            Assert.Equal("", d.Domain);
        }
    }
}
