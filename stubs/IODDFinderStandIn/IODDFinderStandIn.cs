// Stand-in for the public IODD finder service that IOLDevice.FindIODD downloads IODD archives from.
// It answers the same query (GET .../api/ioddarchive?vendorId=..&deviceId=..&ioLinkRev=..) on
// loopback from a folder of IODD zip archives named "<vendorId>_<deviceId>.zip" (decimal ids, as
// in the query). The archive is sent when it holds an IODD file of the asked revision
// ("IODD1.1" or "IODD1.0" in an entry name); otherwise the answer is empty, as when the service
// knows no IODD.
using System.IO.Compression;
using System.Net;

namespace IODDFinderStandIn
{
    public sealed class IODDFinderStandIn : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;

        /// <summary>
        /// Address to set as IOLDevice.IODDFinderAddress
        /// </summary>
        public string Address { get; }

        public IODDFinderStandIn(string folder, int port)
        {
            this.folder = folder;
            Address = $"http://127.0.0.1:{port}/api/ioddarchive";
            listener.Prefixes.Add($"http://127.0.0.1:{port}/api/");
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                var query = context.Request.QueryString;
                byte[] reply = Archive(query["vendorId"], query["deviceId"], query["ioLinkRev"]);
                context.Response.ContentType = "application/zip";
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        private byte[] Archive(string vendorId, string deviceId, string ioLinkRev)
        {
            string file = Path.Combine(folder, $"{vendorId}_{deviceId}.zip");
            if (!File.Exists(file))
                return Array.Empty<byte>();
            using (ZipArchive archive = ZipFile.OpenRead(file))
            {
                if (!archive.Entries.Any(e => e.Name.Contains("IODD" + ioLinkRev)))
                    return Array.Empty<byte>();
            }
            return File.ReadAllBytes(file);
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
