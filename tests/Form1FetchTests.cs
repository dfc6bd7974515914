/*
 * The scheduled check, through Form1's own fetch against a server on this machine.
 */
using System.Diagnostics;

namespace WeldeTo.Tests
{
    /// <summary>
    /// Each test starts Form1 on a temporary settings folder, points it at a local Server that
    /// returns one fixed body and counts requests, then calls Form1's private members through
    /// reflection.
    /// </summary>
    public class Form1FetchTests
    {
        [Fact]
        public void ScheduledSlot_FetchesOnce_OnePopupPerOverdueEntry_SixSecondsApart()
        {
            using Server server = new(
                "[{\"nama\": \"A\", \"selisih\": -6}, {\"nama\": \"B\", \"selisih\": 3}, {\"nama\": \"C\", \"selisih\": -1}]");
            Form1 f = Ui.MulaiDengan($"127.0.0.1:{server.Port}");
            // The current minute must not change before the second tick. For example, at 12:00:45
            // the test sleeps (61 - 45) = 16 s and wakes at 12:01:01. That leaves about 20 s,
            // which matches the 20000 ms wait below.
            if (DateTime.Now.Second > 40)
            {
                Thread.Sleep((61 - DateTime.Now.Second) * 1000);
            }
            // Overwrites the private schedule with only the current minute, so the tick that
            // follows counts as a scheduled slot.
            Ui.Ubah(f, "jadwal", new[] { DateTime.Now.ToString("HH:mm") });
            // Records each pop-up by name with the time it was first seen.
            List<(string nama, long ms)> popup = [];
            Stopwatch sw = Stopwatch.StartNew();

            Ui.Panggil(f, "Scheduler_Tick", null, EventArgs.Empty);
            Ui.Tunggu(() =>
            {
                foreach (PopupNotificationForm p in Application.OpenForms.OfType<PopupNotificationForm>())
                {
                    // Control 4 is taken as the pop-up's name. A name is added only once, so its
                    // time is when it first appeared.
                    string nama = p.Controls[4].Text;
                    if (!popup.Any(x => x.nama == nama))
                    {
                        popup.Add((nama, sw.ElapsedMilliseconds));
                    }
                }
                // Polling stops once the log reports the total, or fails after 20 s.
                return Ui.Log(f).Contains("Total pekerjaan prioritas");
            }, 20000);
            // This second tick falls in the same minute. Because one request is asserted, the slot
            // must not fetch twice.
            Ui.Panggil(f, "Scheduler_Tick", null, EventArgs.Empty);
            Ui.Tunggu(() => !Ui.Ambil<bool>(f, "checking"));

            Assert.Equal(1, server.Permintaan);
            // Only negative selisih values give a pop-up: A (-6) and C (-1). B (3) gives none.
            Assert.Equal(["A", "C"], popup.Select(x => x.nama));
            // The pop-ups should come about six seconds apart. The range leaves room for the 10 ms
            // polling and for how late a pop-up is noticed.
            Assert.InRange(popup[1].ms - popup[0].ms, 5500, 8000);
            Assert.Contains("API berhasil diakses.", Ui.Log(f));
            Assert.Contains("Total pekerjaan prioritas: 2", Ui.Log(f));
            Assert.DoesNotContain("Tidak ada pekerjaan prioritas.", Ui.Log(f));
            Ui.Keluar(f);
        }

        /// <summary>
        /// A non-array body logs the format message. A zero, a non-number or a missing selisih each
        /// counts as not overdue.
        /// </summary>
        [Theory]
        [InlineData("{\"selisih\": -1}", "Format JSON tidak sesuai.")]
        [InlineData("[{\"selisih\": 0}, {\"selisih\": \"lama\"}, {\"nama\": \"tanpa selisih\"}]", "Tidak ada pekerjaan prioritas.")]
        public void Fetch_NonArrayOrNoOverdueEntry_LogsWithoutPopup(string isi, string pesan)
        {
            using Server server = new(isi);
            Form1 f = Ui.MulaiDengan($"127.0.0.1:{server.Port}");

            // The test pumps messages until the returned task completes instead of blocking on it,
            // so work posted back to the form's thread can still run.
            Task cek = (Task)Ui.Panggil(f, "CekApiAsync")!;
            Ui.Tunggu(() => cek.IsCompleted);

            Assert.Contains(pesan, Ui.Log(f));
            Assert.Empty(Application.OpenForms.OfType<PopupNotificationForm>());
            Ui.Keluar(f);
        }

        [Fact]
        public void Fetch_ServerDown_LogsGagal()
        {
            // The port was free a moment ago and nothing listens on it, so the request fails.
            Form1 f = Ui.MulaiDengan($"127.0.0.1:{Server.PortBebas()}");

            Task cek = (Task)Ui.Panggil(f, "CekApiAsync")!;
            Ui.Tunggu(() => cek.IsCompleted);

            Assert.Contains("Gagal: ", Ui.Log(f));
            // The checking flag must be reset after a failed fetch too.
            Assert.False(Ui.Ambil<bool>(f, "checking"));
            Ui.Keluar(f);
        }
    }
}
