using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Net;
using System.Text;

namespace ConfiguratorCode_Handling
{
    /// <summary>
    /// Configurator code handling main implementation
    /// </summary>
	public class ConfiguratorHandling
	{
        /// <summary>
        /// Address of the configurator service that decrypts the codes
        /// </summary>
        public static string ServiceAddress { get; set; } = "http://configurator.example/ConfiguratorService/ConfiguratorService";

        /// <summary>
        /// Decrypt configurator code to system data using Zallevia service call
        /// </summary>
        /// <param name="code">Configurator code - ex. AOINGDBBH3A01SSTI</param>
        /// <param name="system">Result system data configuration</param>
        /// <returns>System data configuration result. Value "0" for success</returns>
		public int DecryptConfiguratorCode(string code, out ConfiguratorSystem system)
		{
            // The out parameter must be assigned on every path. It is non-null only once the reply
            // has parsed.
            system = null;

			try
			{
				string adress = ServiceAddress;
				HttpWebRequest webRequest = (HttpWebRequest) WebRequest.Create(adress);

				// Request
				ConfiguratorRequest refCode = new ConfiguratorRequest(code);
                string content = refCode.EnvelopeToString();
				// ASCII encoding turns any non-ASCII character in the order code into '?'. The
				// serialized header still claims UTF-8, so the body only matches it for ASCII
				// input.
				byte[] bytes = Encoding.ASCII.GetBytes(content);

				webRequest.ContentType = "text/xml; encoding='utf-8'";
				// ContentLength must equal the byte count actually written, or the request stream
				// throws when it is closed.
				webRequest.ContentLength = bytes.Length;
				webRequest.Method = "POST";
				// The 2000 ms limits cover connecting/response and each stream read or write
				// separately. A timeout throws WebException, which gives -2.
				webRequest.Timeout = 2000;
				webRequest.ReadWriteTimeout = 2000;

				Stream requestStream = webRequest.GetRequestStream();
				requestStream.Write(bytes, 0 , bytes.Length);
				requestStream.Close();

                // Response
                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                if (webResponse.StatusCode == HttpStatusCode.OK)
                {
                    StreamReader reader = new StreamReader(webResponse.GetResponseStream());
                    string body = reader.ReadToEnd();

                    ConfiguratorResponse ret = new ConfiguratorResponse();
                    if (ret.ParseResponse(body) == 0)
                    {
                        system = new ConfiguratorSystem();

                        // Only the first item whose name contains "_HEAD" sets the type. If none
                        // matches, type stays at its default, Undefined (0), and parsing still
                        // goes on. Each Items access throws NullReferenceException when Data,
                        // Characteristics or Items is absent from the reply; the outer catch turns
                        // that into -2.
                        Item head = ret.Envelope.Data.Characteristics.Items.FirstOrDefault(e => e.Name.Contains("_HEAD"));
                        if (head != null)
                        {
                            switch (head.Ident)
                            {
                                case "73E":
                                    system.type = ConfiguratorSystemType.AP_I;
                                    break;
                                case "70E":
                                    system.type = ConfiguratorSystemType.AP_A;
                                    break;
                                default:
                                    system.type = ConfiguratorSystemType.Undefined;
                                    break;
                            }
                        }

                        // Any failure while building modules falls through to -1 and not -2. In
                        // that case system is already allocated and partly filled, so callers must
                        // go by the return code and not by whether system is null.
                        try
                        {
                            // The list is filled before looping, so the slot scan runs over a
                            // fixed set. Names are matched case-sensitively, and one item can
                            // count as both head and module.
                            List<Item> modules = new List<Item>(ret.Envelope.Data.Characteristics.Items.Where(e => e.Name.Contains("_PL")));
                            system.modules = new List<ConfiguratorModule>();

                            foreach (Item itm in modules)
                            {
                                // Everything from "_PL" onward is kept, and then every digit in it
                                // is joined. For "X_PL03_B2" that gives "032", which parses to 32.
                                // Names with no digit after "_PL" fail TryParse and are skipped
                                // without an error.
                                string numberSubstr = itm.Name.Substring(itm.Name.IndexOf("_PL"));
                                if (numberSubstr != null)
                                {
                                    int num = -1;
                                    if (int.TryParse(new string(numberSubstr.Where(x => Char.IsDigit(x)).ToArray()), out num))
                                    {
                                        system.modules.Add(new ConfiguratorModule(num, itm.Ident));
                                    }
                                }
                            }

                            // Success is returned here even when no module matched, in which case
                            // the modules list is empty but not null.
                            return 0;   // Result OK
                        }
                        catch
                        {
                            // Nothing
                        }
                    }

                }
                }
            }
            catch
            {
                // Every exception outside the module scan ends up here, including a non-success
                // HTTP status, since GetResponse throws WebException for those.
                return -2;
            }

            // This is reached for a non-OK HTTP status, a reply that fails to deserialize, or a
            // failed module scan. Transport and network exceptions return -2 instead.
            return -1;
		}
	}

    /// <summary>
    /// Request creation for configurator request (ie. configurator inteface)
    /// </summary>
    public class ConfiguratorRequest
    {
        /// <summary>
        /// Default constructor to create request
        /// </summary>
        /// <param name="order_code">Configurator order code ex. FPPFA20PADBG512</param>
        public ConfiguratorRequest(string order_code)
        {
            Envelope = new Envelope();
            Envelope.Request = new Request();
            // "Characteristics" asks the service for the item list that is later read from
            // Data.Characteristics.
            Envelope.Request.Value.Add("Characteristics");
            Envelope.Data = new Data();
            Envelope.Data.Ordercode = new Ordercode();
            Envelope.Data.Ordercode.Part1 = order_code;
            // An empty Message is serialized too, so the request always carries all three envelope
            // sections.
            Envelope.Message = new Message();
        }

        /// <summary>
        /// XML Envelope Class
        /// </summary>
        public Envelope Envelope { get; set; }

        /// <summary>
        /// Convert envelope class instance to string object
        /// </summary>
        /// <returns></returns>
        public string EnvelopeToString()
        {
            // StringWriter reports UTF-16 by default. Overriding Encoding makes the XML
            // declaration say utf-8 to match the content type.
            using(var sw = new Utf8StringWriter())
            {
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // An empty prefix/namespace pair stops XmlSerializer from adding the xsi and xsd
                // namespace declarations to the root element.
                ns.Add("", "");

                XmlSerializer xsSubmit = new XmlSerializer(typeof(Envelope));
                xsSubmit.Serialize(sw, Envelope, ns);
                string xml = sw.ToString();

                return xml;
            }
        }
    }

    /// <summary>
    /// UTF8 string writer for working with UTF8 encoding text data
    /// </summary>
    public class Utf8StringWriter : StringWriter
    {
        /// <summary>
        /// Override UTF8 encoding
        /// </summary>
        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }
    }

    /// <summary>
    /// Response class recived from a configurator service
    /// </summary>
    public class ConfiguratorResponse
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ConfiguratorResponse()
        {
            // Nothing
        }

        /// <summary>
        /// Parse configurator service returned XML response to a C# Envelope class instance
        /// </summary>
        /// <param name="xml_data">Configurator service returned XML string</param>
        /// <returns>Response result. Value "0" for success</returns>
        public int ParseResponse(string xml_data)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Envelope));

                StringReader stringReader = new StringReader(xml_data);
                XmlTextReader xmlreader = new XmlTextReader(stringReader);
                // Prohibiting DTDs and clearing the resolver stops the reply from pulling in
                // external entities or documents during deserialization.
                xmlreader.DtdProcessing = DtdProcessing.Prohibit;
                xmlreader.XmlResolver = null;

                // Unknown elements are ignored and missing ones stay null. Success here therefore
                // does not guarantee that Data or Characteristics exists.
                this.Envelope = (Envelope)serializer.Deserialize(xmlreader);

                xmlreader.Close();
                stringReader.Close();

                return 0;
            }
            catch
            {
                // The envelope is reset so a failed parse never leaves data from an earlier call.
                this.Envelope = null;
                return -1;
            }
        }

        /// <summary>
        /// XML Envelope class of a Configurator Response
        /// </summary>
        public Envelope Envelope { get; set; }
    }

    /// <summary>
    /// Decrypted Zallevia System Description
    /// </summary>
    public class ConfiguratorSystem
    {
        /// <summary>
        /// Zallevia Station Type
        /// </summary>
        public ConfiguratorSystemType type { get; set; }

        /// <summary>
        /// Configurator System Modules Reference
        /// </summary>
        public List<ConfiguratorModule> modules { get; set; }
    }

    /// <summary>
    /// Configurator Module Identificator Data
    /// </summary>
    public class ConfiguratorModule
    {
        /// <summary>
        /// Zallevia System Inteface ID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Zallevia System Ident Part Number
        /// </summary>
        public string IdentCode { get; set; }

        /// <summary>
        /// Module Constructor
        /// </summary>
        /// <param name="id">Zallevia System Inteface ID</param>
        /// <param name="ident_code">Zallevia System Ident Part Number</param>
        public ConfiguratorModule(int id, string ident_code)
        {
            this.Id = id;
            this.IdentCode = ident_code;
        }
    }

    /// <summary>
    /// Messaging Envelope
    /// </summary>
    public class Envelope
    {
        /// <summary>
        /// Request data
        /// </summary>
        public Request Request { get; set; }

        /// <summary>
        /// Payload data
        /// </summary>
        public Data Data { get; set; }

        /// <summary>
        /// Message reference data
        /// </summary>
        public Message Message { get; set; }
    }

    /// <summary>
    /// Request descriptor
    /// </summary>
    public class Request
    {
        /// <summary>
        /// List of request details
        /// </summary>
        public List<string> Value { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public Request()
        {
            this.Value = new List<string>();
        }
    }

    /// <summary>
    /// Payload/Response data
    /// </summary>
    public class Data
    {
        /// <summary>
        /// Order code descriptor
        /// </summary>
        public Ordercode Ordercode { get; set; }

        /// <summary>
        /// Reference code descriptor
        /// </summary>
        public Characteristics Characteristics { get; set; }
    }

    /// <summary>
    /// Response reference class
    /// </summary>
    public class Characteristics
    {
        /// <summary>
        /// List of references from configurator service for provided configurator code
        /// </summary>
        [XmlElement("Item")]
        public List<Item> Items { get; set; }
    }

    /// <summary>
    /// Response reference item data
    /// </summary>
    public class Item
    {
        /// <summary>
        /// Reference item name
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Reference item value - ex. part number
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Reference item ident code
        /// </summary>
        public string Ident { get; set; }

        /// <summary>
        /// Reference item ICZ code
        /// </summary>
        public string Icznr { get; set; }

        /// <summary>
        /// Reference item SORTI code
        /// </summary>
        public string Sorti { get; set; }
    }

    /// <summary>
    /// Configurator order code reference
    /// </summary>
    public class Ordercode
    {
        /// <summary>
        /// Configurator order code string
        /// </summary>
        public string Part1 { get; set; }
    }

    /// <summary>
    /// Messaging reference
    /// </summary>
    public class Message
    {
        /// <summary>
        /// Message status - OK or Error
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// List of the result messages
        /// </summary>
        public List<Text> Text { get; set; }
    }

    /// <summary>
    /// Result message reference
    /// </summary>
    public class Text
    {
        /// <summary>
        /// Result message type - Information, Error, etc...
        /// </summary>
        [XmlAttribute("Type")]
        public string Type { get; }

        /// <summary>
        /// Result number reference
        /// </summary>
        [XmlAttribute("Number")]
        public int Number { get; }
    }

    /// <summary>
    /// Configurator system communication types
    /// </summary>
    public enum ConfiguratorSystemType
    {
        /// <summary>
        /// Undefined is the enum default (0), so a system with no recognised head reports it.
        /// </summary>
        Undefined = 0,
        AP_I = 1,
        AP_A = 2
    }
}
