// Stand-in for the configurator web service that ConfiguratorHandling.DecryptConfiguratorCode posts
// order codes to. The real service can't be had, so this one answers on loopback for the tests.
// It reads the order code (Data/Ordercode/Part1) from the posted envelope and builds its reply from
// it: the code is read as groups separated by '-'; the first group is the ident of the head item
// "AP_HEAD", and each further group is the ident of one module item "AP_PLnn", nn counting from 01.
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace ConfiguratorService
{
    public sealed class ConfiguratorServiceStandIn : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// Address to set as ConfiguratorHandling.ServiceAddress
        /// </summary>
        public string Address { get; }

        public ConfiguratorServiceStandIn(int port)
        {
            Address = $"http://127.0.0.1:{port}/ConfiguratorService/ConfiguratorService";
            listener.Prefixes.Add($"http://127.0.0.1:{port}/ConfiguratorService/");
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

                string request;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    request = reader.ReadToEnd();

                byte[] reply = Encoding.UTF8.GetBytes(Reply(XDocument.Parse(request).Descendants("Part1").First().Value));
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        private static string Reply(string code)
        {
            string[] groups = code.Split('-');
            var items = new XElement("Characteristics", Item("AP_HEAD", groups[0]));
            for (int slot = 1; slot < groups.Length; slot++)
                items.Add(Item($"AP_PL{slot:D2}", groups[slot]));

            return new XDocument(new XElement("Envelope",
                new XElement("Data", new XElement("Ordercode", new XElement("Part1", code)), items),
                new XElement("Message", new XElement("Status", "OK")))).ToString();
        }

        private static XElement Item(string name, string ident)
        {
            return new XElement("Item", new XAttribute("Name", name), new XElement("Value", ident), new XElement("Ident", ident));
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
