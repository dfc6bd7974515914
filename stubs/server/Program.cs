/*
 * Stand-in for the work-item server that the program fetches from, for running it on this
 * machine. It listens on 127.0.0.1 port 80 and answers a GET of
 * /<folder>/required/api/index.jsp?app=syvario&req=androidiosnotify (any folder) with a JSON array
 * of the work items in the data file it is given. Each item has a due date (jatuhTempo); selisih
 * is the whole days from today to that date, below zero when overdue. Any other request gets 404.
 */
using System.Net;
using System.Text;
using System.Text.Json;

namespace WeldeTo.Server
{
    record Pekerjaan(string Nama, string Kategori, string Kerja, string Ket, string Ptgs, DateTime JatuhTempo);

    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: WeldeTo.Server <items.json>");
                Environment.Exit(2);
            }

            HttpListener listener = new();
            listener.Prefixes.Add("http://127.0.0.1:80/");
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:80/, items from " + args[0]);

            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                HttpListenerRequest req = ctx.Request;
                string[] segmen = req.Url!.AbsolutePath.Split('/');
                bool cocok = req.HttpMethod == "GET"
                    && segmen.Length == 5
                    && segmen[1] != ""
                    && string.Join("/", segmen[2..]) == "required/api/index.jsp"
                    && req.Url.Query == "?app=syvario&req=androidiosnotify";

                Console.WriteLine($"{DateTime.Now:HH:mm:ss} {req.HttpMethod} {req.Url.PathAndQuery} -> {(cocok ? 200 : 404)}");
                ctx.Response.StatusCode = cocok ? 200 : 404;
                if (cocok)
                {
                    byte[] isi = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(Baca(args[0])));
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(isi);
                }
                ctx.Response.Close();
            }
        }

        /// <summary>Reads the data file afresh, so edits show on the next request.</summary>
        static IEnumerable<object> Baca(string path) =>
            JsonSerializer.Deserialize<List<Pekerjaan>>(
                    File.ReadAllText(path),
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!
                .Select(p => new
                {
                    nama = p.Nama,
                    kategori = p.Kategori,
                    kerja = p.Kerja,
                    ket = p.Ket,
                    ptgs = p.Ptgs,
                    selisih = (p.JatuhTempo.Date - DateTime.Today).Days
                });
    }
}
