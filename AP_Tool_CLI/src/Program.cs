/*
 * Runs a command-line health analysis of an AP system. Main validates the arguments with
 * ReadArguments and prints help when they fail. It then connects, reads the module count once and
 * calls ReadHealth on a fixed schedule until the duration ends or the connection drops. ReadHealth
 * gathers per-module values through Read and formats them with Show, printing "?" for anything
 * unreadable. The exit code separates success, argument errors and connection failures.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ENGPv2_Handling;
using ENGT_Handling;

namespace AP_Tool_CLI
{
    class Program
    {
        /// <summary>
        /// A help request also exits with success; a failed connect, a bad count reply or a lost
        /// connection all give the connection code.
        /// </summary>
        public const int EXIT_SUCCESS = 0;
        public const int EXIT_WRONG_ARGUMENTS = 1;
        public const int EXIT_CONNECTION_FAILED = 2;

        /// <summary>
        /// List order sets the order of the usage line and the help text; only -ip has a false last
        /// flag, so only it is required.
        /// </summary>
        static readonly List<ProgramParameters> program_parameters = new List<ProgramParameters>
        {
            new ProgramParameters("-ip", new[] { "IP address of the AP system." }, null, false),
            new ProgramParameters("-duration", new[] { "Analysis duration in minutes, 0 runs without a time limit (default 1)." }, null, true),
            new ProgramParameters("-interval", new[] { "Seconds from one reading to the next (default 5)." }, null, true),
            new ProgramParameters("-engt", new[] { "How the connection treats the AP system's certificate (default Ethernet):" }, new List<Tuple<string, string[]>>
            {
                new Tuple<string, string[]>("Ethernet", new[] { "the certificate must validate." }),
                new Tuple<string, string[]>("Unsecure", new[] { "a certificate that does not validate is accepted." }),
            }, true),
            new ProgramParameters("-help", new[] { "Prints this help." }, null, true),
        };

        /// <summary>
        /// Health analysis of an AP system: one reading at the start and one each interval until the
        /// duration has passed, each printing one line per module.
        /// </summary>
        internal static async Task<int> Main(string[] args)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (!ReadArguments(args, values, out healt_analysis_options options, out ENGTOption engt_option))
            {
                PrintHelp();
                // values holds "-help" only when help was asked for, so that case alone exits with
                // success.
                return values.ContainsKey("-help") ? EXIT_SUCCESS : EXIT_WRONG_ARGUMENTS;
            }

            ENGTClientv2 client = new ENGTClientv2(values["-ip"]);
            string msg = "";
            CertificationInfo cert_info = new CertificationInfo();
            byte[] data = null;
            // The module count comes from parameter 20001 of the master, as the system scan reads it.
            if (client.Init(ref msg, engt_option, ref cert_info) != 0 || client.ReadAPParameter(0, 20001, 0, ref data, ref msg) != 0 || data.Length != 2)
            {
                // The && chain stops at the first failing call, leaving its reason in msg; a count
                // reply other than two bytes also counts as a failure.
                Console.WriteLine("Failed to connect to AP system " + values["-ip"] + ": " + msg);
                return EXIT_CONNECTION_FAILED;
            }
            ushort module_count = BitConverter.ToUInt16(data, 0);

            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "Health analysis started (Duration={0}min LogInterval={1}s)", options.analysis_duration, options.analysis_interval));
            // Passes are scheduled from this start, so a slow pass does not shift later ones, and
            // a pass that overruns is followed at once.
            Stopwatch watch = Stopwatch.StartNew();
            for (int reading = 1; ; reading++)
            {
                await ReadHealth(client, module_count);
                if (!client.Connected())
                {
                    Console.WriteLine("Connection to AP system " + values["-ip"] + " lost.");
                    return EXIT_CONNECTION_FAILED;
                }
                // With duration 1 and interval 5, next reaches 60 s without passing 60 s, so
                // passes run at 0, 5 and so on up to 60 s, 13 in all, and the loop breaks when
                // next reaches 65 s.
                TimeSpan next = TimeSpan.FromSeconds(reading * options.analysis_interval);
                // Duration 0 skips the limit, leaving a lost connection as the only way out of the
                // loop.
                if (options.analysis_duration != 0 && next > TimeSpan.FromMinutes(options.analysis_duration))
                    break;
                TimeSpan wait = next - watch.Elapsed;
                if (wait > TimeSpan.Zero)
                    await Task.Delay(wait);
            }
            client.Close();
            return EXIT_SUCCESS;
        }

        /// <summary>
        /// Arguments come as "name value" pairs; a value of a parameter with param_values must be
        /// one of them. False when help is asked for (values then holds "-help") or an argument is
        /// wrong or missing.
        /// </summary>
        static bool ReadArguments(string[] args, Dictionary<string, string> values, out healt_analysis_options options, out ENGTOption engt_option)
        {
            options = new healt_analysis_options();
            engt_option = ENGTOption.Ethernet;
            // Each known name consumes the next argument as its value; a repeated name keeps its
            // last value.
            for (int i = 0; i < args.Length; i++)
            {
                ProgramParameters parameter = program_parameters.FirstOrDefault(p => p.param_name == args[i]);
                if (parameter == null)
                    return Wrong("Unknown argument " + args[i]);
                if (parameter.param_name == "-help")
                {
                    values[args[i]] = "";
                    return false;
                }
                // Without a value list, any next argument is taken as is, even one starting with a
                // dash.
                if (i + 1 == args.Length || (parameter.param_values != null && !parameter.param_values.Any(v => v.Item1 == args[i + 1])))
                    return Wrong("Missing or wrong value of " + args[i]);
                values[args[i]] = args[++i];
            }
            ProgramParameters missing = program_parameters.FirstOrDefault(p => !p.x_optional && !values.ContainsKey(p.param_name));
            if (missing != null)
                return Wrong("Missing " + missing.param_name);
            // NumberStyles.None allows digits only, so "-1" and "1.5" are rejected.
            if (values.TryGetValue("-duration", out string text) && !int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out options.analysis_duration))
                return Wrong("Wrong duration " + text);
            // A decimal point is allowed but no sign, and zero fails the positive check, so "0.5"
            // passes and "0" does not.
            if (values.TryGetValue("-interval", out text) && (!double.TryParse(text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out options.analysis_interval) || options.analysis_interval <= 0))
                return Wrong("Wrong interval " + text);
            // The value has already matched the -engt list, so this parse only ever sees Ethernet
            // or Unsecure.
            if (values.TryGetValue("-engt", out text))
                engt_option = Enum.Parse<ENGTOption>(text);
            return true;
        }

        static bool Wrong(string reason)
        {
            Console.WriteLine(reason);
            return false;
        }

        static void PrintHelp()
        {
            IEnumerable<string> usage = program_parameters.Select(p => p.param_name + (p.param_name == "-help" ? "" : " " + (p.param_values == null ? "<value>" : string.Join("|", p.param_values.Select(v => v.Item1)))));
            // Select keeps list order, so index i matches each token to its parameter for
            // bracketing, giving for example "-ip <value> [-duration <value>] ... [-engt
            // Ethernet|Unsecure] [-help]".
            Console.WriteLine("Usage: AP_Tool_CLI " + string.Join(" ", usage.Select((u, i) => program_parameters[i].x_optional ? "[" + u + "]" : u)));
            foreach (ProgramParameters parameter in program_parameters)
            {
                Console.WriteLine("  " + parameter.param_name);
                foreach (string line in parameter.param_description)
                    Console.WriteLine("      " + line);
                foreach (Tuple<string, string[]> value in parameter.param_values ?? new List<Tuple<string, string[]>>())
                    Console.WriteLine("        " + value.Item1 + ": " + string.Join(" ", value.Item2));
            }
        }

        /// <summary>
        /// One pass of the health analysis: the module states (20196 of the master), then for each
        /// present module the parameters the desktop program's health analysis reads (20087, 20088,
        /// 20085, 20089 per channel, 20092, 20069 per channel). Values that could not be read show "?".
        /// </summary>
        static async Task ReadHealth(ENG_Interface client, ushort module_count)
        {
            byte[] states = null;
            string msg = "";
            // Without the state array no module can be judged, so the pass ends here.
            if (client.ReadAPParameter(0, 20196, 0, ref states, ref msg) != 0)
            {
                Console.WriteLine("Failed to read AP Parameter 20196: " + msg);
                return;
            }
            for (ushort ap = 1; ap <= module_count; ap++)
            {
                // Bit 6 of the status byte is set while the module is present.
                byte state = ap < states.Length ? states[ap] : (byte)0;
                // Index 0 is never read; a module index past the end of the array gets state 0 and
                // is reported as lost.
                if ((state & 0x40) == 0)
                {
                    Console.WriteLine($"AP {ap}: state 0x{state:X2} Module lost");
                    continue;
                }
                // The reads run one at a time, each awaited, and a failed read yields null instead
                // of stopping the module.
                byte[] uelsen = await Read(client, ap, 20087, 0);
                byte[] uload = await Read(client, ap, 20088, 0);
                byte[] asic_temp = await Read(client, ap, 20085, 0);
                byte[][] link_info = new byte[3][];
                for (ushort ch = 0; ch < 3; ch++)
                    link_info[ch] = await Read(client, ap, 20089, ch);
                byte[] uptime = await Read(client, ap, 20092, 0);
                byte[][] crc = new byte[3][];
                for (ushort ch = 0; ch < 3; ch++)
                    crc[ch] = await Read(client, ap, 20069, ch);

                // An uptime of 90061 s prints as "1d, 01:01:01". CRC takes the first two bytes of
                // a reply that is 2 bytes or at least 12 bytes long. MaxEVM scales byte 1 by
                // 100/127 in integer math, so 64 gives 50. ASIC is read as signed.
                Console.WriteLine($"AP {ap}: state 0x{state:X2}"
                    + " UElsen=" + Show(uelsen, d => d.Length == 2, d => BitConverter.ToUInt16(d, 0))
                    + " ULoad=" + Show(uload, d => d.Length == 2, d => BitConverter.ToUInt16(d, 0))
                    + " ASIC=" + Show(asic_temp, d => d.Length == 2, d => BitConverter.ToInt16(d, 0))
                    + " Uptime=" + Show(uptime, d => d.Length == 4, d => TimeSpan.FromSeconds(BitConverter.ToUInt32(d, 0)).ToString(@"d\d\,\ hh\:mm\:ss"))
                    + " CRC=" + string.Join("/", crc.Select(c => Show(c, d => d.Length == 2 || d.Length >= 12, d => BitConverter.ToUInt16(d, 0))))
                    + " MaxEVM=" + string.Join("/", link_info.Select(l => Show(l, d => d.Length >= 28, d => d[1] * 100 / 127))));
            }
        }

        static async Task<byte[]> Read(ENG_Interface client, ushort ap, uint id, ushort instance)
        {
            // The response's msg is dropped; any non-zero return_value becomes null, which Show
            // prints as "?".
            engt_response_async_t resp = await client.ReadAPParameterAsync(ap, id, instance);
            return resp.return_value == 0 ? resp.data : null;
        }

        static string Show(byte[] data, Func<byte[], bool> valid, Func<byte[], object> value)
        {
            // valid runs only on non-null data, so each length check keeps the decoder's reads in
            // bounds.
            return data != null && valid(data) ? value(data).ToString() : "?";
        }
    }
}
