/*
 * Provides static byte and bit utilities, two table-driven 32-bit checksums, byte-order swaps,
 * hex-string parsing, stream and HTTP copying, and XML character filtering. Each method works on
 * its arguments alone, except that ComputeIOLChecksum reads the fixed crc_lut table and Crc32.Get
 * reads a table that Crc32 builds once during type initialisation. The bit-shift helpers change
 * the array passed in: the public ShiftArray methods call a private one-bit shift or rotate once
 * per bit, and each rotate reinserts the bit its shift pushes out. The XML helpers treat
 * characters XML does not allow in three ways: removing them per UTF-16 unit, rejecting the whole
 * string, or removing them per code point.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml;
using AP_Tool.Properties;
using System.Runtime.CompilerServices;


namespace AP_Tool.Helper
{
    public static class GenericHelpers
    {
        public static ColorSettings ColorSettings_I { get; set; }


        /// <summary>
        /// DateTime.Parse follows the current culture and throws FormatException if the BuildDate
        /// resource text is not a date.
        /// </summary>
        public static DateTime GetBuildDateTime(Assembly assembly)
        {
            return DateTime.Parse(AP_Tool.Properties.Resources.BuildDate);
        }

        public static T DeepCopy<T>(T other)
        {
            using (var ms = new MemoryStream())
            {
                // The runtime no longer carries BinaryFormatter, so on this target Serialize throws
                // PlatformNotSupportedException; nothing in the program calls DeepCopy.
#pragma warning disable SYSLIB0011
                var formatter = new BinaryFormatter();
                formatter.Serialize(ms, other);
                ms.Position = 0;
                return (T)formatter.Deserialize(ms);
#pragma warning restore SYSLIB0011
            }
        }

        /// <summary>
        /// Allocates once for the total length, then copies each array right after the previous
        /// one; {1, 2} and {3} give {1, 2, 3}, and a null element throws.
        /// </summary>
        public static T[] ConcatArrays<T>(params T[][] list)
        {
            var result = new T[list.Sum(a => a.Length)];
            int offset = 0;
            for (int x = 0; x < list.Length; x++)
            {
                list[x].CopyTo(result, offset);
                offset += list[x].Length;
            }
            return result;
        }

        /// <summary>
        /// Lazily yields every index in source where pattern starts, overlaps included: [1, 1, 1]
        /// with pattern [1, 1] yields 0 and 1. Near the end Take returns fewer bytes, which cannot
        /// equal a longer pattern, and an empty pattern matches at every index; each position
        /// enumerates source again through Skip.
        /// </summary>
        public static IEnumerable<int> PatternAt(byte[] source, byte[] pattern)
        {
            for (int i = 0; i < source.Length; i++)
            {
                if (source.Skip(i).Take(pattern.Length).SequenceEqual(pattern))
                {
                    yield return i;
                }
            }
        }

        /// <summary>
        /// Treats the array as one bit string with byte 0 most significant; the bit shifted out of
        /// the top of byte 0 re-enters at bit 0 of the last byte, so {0x80, 0x01} becomes {0x00,
        /// 0x03}.
        /// </summary>
        private static void RotateLeft(byte[] bytes)
        {
            if (ShiftLeft(bytes))
            {
                bytes[bytes.Length - 1] |= 0x01;
            }
        }
        /// <summary>
        /// Mirror of RotateLeft: the bit leaving bit 0 of the last byte re-enters at bit 7 of byte
        /// 0, so {0x00, 0x01} becomes {0x80, 0x00}.
        /// </summary>
        private static void RotateRight(byte[] bytes)
        {
            if (ShiftRight(bytes))
            {
                bytes[0] |= 0x80;
            }
        }
        /// <summary>
        /// Shifts the whole array left by one bit in place and returns the bit that left the top of
        /// byte 0. Walking upward from byte 0, each byte's top bit is read before the byte shifts
        /// and is then ORed into bit 0 of the previous byte, which was already shifted and so has
        /// that bit clear.
        /// </summary>
        private static bool ShiftLeft(byte[] bytes)
        {
            bool actualShift = false;
            for (int i = 0; i < bytes.Length; ++i)
            {
                var temporaryShift = (bytes[i] & 0x80) > 0;

                if (i > 0)
                {
                    if (temporaryShift)
                    {
                        bytes[i - 1] |= 0x01;
                    }
                }
                else
                {
                    actualShift = temporaryShift;
                }

                bytes[i] <<= 1;
            }
            return actualShift;
        }
        /// <summary>
        /// Shifts right by one bit in place, walking down from the last byte so each byte's bit 0
        /// moves into bit 7 of the following, already shifted, byte; returns the bit that left the
        /// last byte. {0x01, 0x00} becomes {0x00, 0x80} and returns false.
        /// </summary>
        private static bool ShiftRight(byte[] bytes)
        {
            bool actualShift = false;
            int max = bytes.Length - 1;
            for (int i = max; i >= 0; --i)
            {
                var temporaryShift = (bytes[i] & 0x01) > 0;

                if (i < max)
                {
                    if (temporaryShift)
                    {
                        bytes[i + 1] |= 0x80;
                    }
                }
                else
                {
                    actualShift = temporaryShift;
                }

                bytes[i] >>= 1;
            }
            return actualShift;
        }

        /// <summary>
        /// Moves the bits one position per pass, so the work grows with bits_to_shift; zero or a
        /// negative count leaves the array unchanged, and without rotate the vacated bits fill with
        /// zeros.
        /// </summary>
        public static void ShiftArrayRight(byte[] bytes, int bits_to_shift, bool rotate)
        {
            for (int i = 0; i < bits_to_shift; ++i)
            {
                if (rotate)
                {
                    RotateRight(bytes);
                }
                else
                {
                    ShiftRight(bytes);
                }
            }
        }

        /// <summary>
        /// Same per-bit loop toward byte 0; for example {0x00, 0x01} shifted left by 9 without
        /// rotate becomes {0x02, 0x00}.
        /// </summary>
        public static void ShiftArrayLeft(byte[] bytes, int bits_to_shift, bool rotate)
        {
            for (int i = 0; i < bits_to_shift; ++i)
            {
                if (rotate)
                {
                    RotateLeft(bytes);
                }
                else
                {
                    ShiftLeft(bytes);
                }
            }
        }
        #region Checksum

        /// <summary>
        /// Fixed 256-entry table read only by ComputeIOLChecksum, indexed by the low byte of the
        /// running value XORed with the next data byte.
        /// </summary>
        private static uint[] crc_lut = {
            0u, 2526397642u, 4215814601u, 1843264771u, 552846287u, 3060139781u, 3686529542u, 1294876364u,
            1105692574u, 3614589780u, 3132079703u, 742029981u, 1628718161u, 4152459419u, 2589752728u, 214546770u,
            2211385148u, 358271990u, 2022127349u, 3994219071u, 2738670835u, 900270137u, 1484059962u, 3470864880u,
            3257436322u, 1421692008u, 962638187u, 2952099233u, 3806022509u, 1951305639u, 429093540u, 2399581806u,
            3523063333u, 1198025455u, 716543980u, 3156235046u, 4044254698u, 1738254624u, 172381219u, 2631110889u,
            2417633723u, 110095729u, 1800540274u, 4257731768u, 2968119924u, 645672638u, 1268896701u, 3711178615u,
            1379049753u, 3299304915u, 2843384016u, 1072651290u, 1925276374u, 3830752796u, 2307480351u, 521969621u,
            332736135u, 2235621965u, 3902611278u, 2114509700u, 858187080u, 2779980162u, 3362708609u, 1593514059u,
            1972956183u, 3809290461u, 2396050910u, 407179540u, 1433087960u, 3288263442u, 2921534993u, 951505627u,
            880765833u, 2733289283u, 3476509248u, 1503827594u, 344762438u, 2182704268u, 4022636943u, 2035373381u,
            4132954923u, 1623336929u, 220191458u, 2609520168u, 3601080548u, 1077011502u, 770447661u, 3145326055u,
            3081790645u, 556114047u, 1291345276u, 3664615862u, 2537793402u, 30827440u, 1812700851u, 4204681849u,
            2758099506u, 854623992u, 1596816379u, 3384327985u, 2224456189u, 302204215u, 2145302580u, 3914038526u,
            3850552748u, 1930887526u, 516619365u, 2287941807u, 3312518755u, 1407500969u, 1043939242u, 2829908832u,
            665472270u, 2973731268u, 3705828551u, 1249357837u, 123309761u, 2446084619u, 4229019400u, 1787065282u,
            1716374160u, 4040691290u, 2634412889u, 194000787u, 1186859359u, 3492531605u, 3187028118u, 727970908u,
            3945912366u, 2107907300u, 276423143u, 2263622957u, 3418495969u, 1566039851u, 814359080u, 2787108578u,
            2866175920u, 1011063674u, 1369335417u, 3339428531u, 2317720703u, 481319093u, 1903011254u, 3891814780u,
            1761531666u, 4268430296u, 2478239451u, 86190609u, 1208816861u, 3734556695u, 3007655188u, 634448350u,
            689524876u, 3213661254u, 3528550725u, 1153740175u, 166368067u, 2675922825u, 4070746762u, 1681354304u,
            986478091u, 2891559617u, 3246673858u, 1460767496u, 440382916u, 2359980302u, 3782708237u, 2011318471u,
            2066477461u, 3988665695u, 2154023004u, 385223830u, 1540895322u, 3444438672u, 2693794707u, 906350425u,
            3104012599u, 798408189u, 1112228094u, 3571352628u, 2582690552u, 258309682u, 1656259377u, 4096608251u,
            4175756969u, 1852914275u, 61654880u, 2503541674u, 3625401702u, 1317206444u, 593429679u, 3049963621u,
            2661889081u, 138211571u, 1709247984u, 4084517178u, 3193632758u, 684667708u, 1158860351u, 3548842741u,
            3746476967u, 1239119725u, 604408430u, 2995998372u, 4290605160u, 1764275362u, 83184033u, 2455801195u,
            493239045u, 2348023759u, 3861775052u, 1891354118u, 1033238730u, 2868919296u, 3336421635u, 1346897353u,
            1552006299u, 3390339153u, 2815001938u, 828129688u, 2087878484u, 3941055390u, 2268743325u, 296714839u,
            1330944540u, 3653328598u, 3021775829u, 579430175u, 1873238483u, 4180843801u, 2498715674u, 41592016u,
            246619522u, 2552682824u, 4126876747u, 1668210817u, 776003149u, 3100973703u, 3574130564u, 1134371662u,
            3432748320u, 1510887914u, 936619241u, 2705745955u, 3966260975u, 2063438373u, 388001574u, 2176166892u,
            2373718718u, 468309620u, 1983130487u, 3768709053u, 2911883633u, 991565243u, 1455941816u, 3226610802u,
        };

        /// <summary>
        /// Table-driven 32-bit checksum: the register starts with all bits set, each element
        /// updates it through m_checksumTable, and the result is complemented, so an empty sequence
        /// gives 0.
        /// </summary>
        public static class Crc32
        {
            private const UInt32 s_generator = 0xEDB88320;

            /* Returns a new 32bit CRC calculated from the data encoded in the specified source. 
             */
            public static UInt32 Get<T>(IEnumerable<T> byteStream)
            {
                try
                {
                    // Each element goes through Convert.ToByte, so any element type convertible to
                    // a value from 0 to 255 is accepted; values out of range or not convertible
                    // raise the exceptions caught below, which are rethrown with one message and
                    // the original as inner exception.
                    return ~byteStream.Aggregate(UInt32.MaxValue /* Initialize Checksum register */, (checksumRegister, currentByte) => (m_checksumTable[(checksumRegister & 0xFF) ^ Convert.ToByte(currentByte)] ^ (checksumRegister >> 8)));
                }
                catch (FormatException exception)
                {
                    throw new Exception("Could not read the stream out as bytes.", exception);
                }
                catch (InvalidCastException exception)
                {
                    throw new Exception("Could not read the stream out as bytes.", exception);
                }
                catch (OverflowException exception)
                {
                    throw new Exception("Could not read the stream out as bytes.", exception);
                }
            }

            /* Generate lookup table
             */
            private static readonly UInt32[] m_checksumTable = Enumerable.Range(0, 256).Select(i =>
            {
                // Static initialisation fills this table before Get can run; entry i comes from
                // eight steps that shift the value right and XOR in s_generator whenever the bit
                // shifted out was 1.
                var tableEntry = (UInt32)i;
                for (var j = 0; j < 8; ++j)
                {
                    tableEntry = ((tableEntry & 1) != 0) ? (s_generator ^ (tableEntry >> 1)) : (tableEntry >> 1);
                }
                return tableEntry;

            }).ToArray();

        }

        /// <summary>
        /// Same byte-at-a-time update as Crc32.Get, but with crc_lut and a starting value of ~1,
        /// that is 0xFFFFFFFE, instead of all ones; the result is complemented, so empty data
        /// returns 1.
        /// </summary>
        public static uint ComputeIOLChecksum(byte[] data)
        {
            /* initialize CRC */
            uint crc = ~(1u);
            /* process buffer one byte at a time */
            foreach (byte d in data)
            {
                crc = (crc >> 8) ^ (crc_lut[((crc) & 0x00FF) ^ d]);
            }
            /* invert to get final value */
            return ~crc;
        }
        /// <summary>
        /// On a little-endian machine BitConverter gives the least significant byte first, and
        /// Reverse turns that into most significant first: 0x12345678 becomes {0x12, 0x34, 0x56,
        /// 0x78}.
        /// </summary>
        public static byte[] ComputeIOLChecksumBytes(byte[] bytes)
        {

            return BitConverter.GetBytes(ComputeIOLChecksum(bytes)).Reverse().ToArray();
        }
        #endregion

        /// <summary>
        /// Reverses the eight bytes, each term moving one byte to its mirrored position:
        /// 0x0102030405060708 becomes 0x0807060504030201.
        /// </summary>
        public static ulong SwapBytes(ulong value)
        {
            return ((value >> (7 * 8)) & 0xFF) |
                ((value >> (5 * 8)) & 0xFF00) |
                ((value >> (3 * 8)) & 0xFF0000) |
                ((value >> (1 * 8)) & 0xFF000000) |
                ((value << (1 * 8)) & ((ulong)0xFF) << (4 * 8)) |
                ((value << (3 * 8)) & ((ulong)0xFF) << (5 * 8)) |
                ((value << (5 * 8)) & ((ulong)0xFF) << (6 * 8)) |
                ((value << (7 * 8)) & ((ulong)0xFF) << (7 * 8));

        }
        /// <summary>
        /// Reverses the four bytes: 0x11223344 becomes 0x44332211.
        /// </summary>
        public static uint SwapBytes(uint value)
        {
            return ((value >> (3 * 8)) & 0xFF) |
                ((value >> (1 * 8)) & 0xFF00) |
                ((value << (1 * 8)) & (0xFF << (2 * 8))) |
                ((value << (3 * 8)) & (0xFFu << (3 * 8)));
        }
        /// <summary>
        /// Swaps the two bytes: 0x1234 becomes 0x3412.
        /// </summary>
        public static ushort SwapBytes(ushort value)
        {
            return (ushort)
                (((value >> 8) & (0xFF)) |
                ((value << 8) & (0xFF00)));
        }

        /// <summary>
        /// Reads the whole stream with a 4 kb buffer
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static byte[] ReadAllBytes(this BinaryReader reader)
        {
            // Reads from the reader's current position until Read returns 0 and returns everything
            // read; the reader is left open.
            const int bufferSize = 4096;
            using (var ms = new MemoryStream())
            {
                byte[] buffer = new byte[bufferSize];
                int count;
                while ((count = reader.Read(buffer, 0, buffer.Length)) != 0)
                    ms.Write(buffer, 0, count);
                return ms.ToArray();
            }
        }


        /// <summary>
        /// Round up to next padding and provde the approbiate needed padding to meet the finished padding (divider)
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="padding"></param>
        /// <returns></returns>
        public static ushort RoundToPadding(ushort offset, ushort padding)
        {
            // Returns how many bytes to add to offset to reach the next multiple of padding:
            // offset 10 with padding 4 gives 2, and an already aligned offset gives 0. A padding
            // of 0 or 1 returns 0, which also avoids dividing by zero.
            if (padding < 2)
                return 0;

            ushort diff = (ushort)(offset % padding);

            if (diff == 0)
                return 0;

            return (ushort)(padding - diff);
        }
        /// <summary>
        /// Converts a String to a byte array
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        public static byte[] StringToByteArray(string hex)
        {
            // Only a lower-case 0x prefix is stripped; the rest is read two hex digits per byte
            // from the left, so 0A0B0C gives {0x0A, 0x0B, 0x0C}. The length after the prefix must
            // be even, otherwise the last Substring call throws.
            string tmpHex = hex;
            if (hex.StartsWith("0x"))
                tmpHex = hex.Substring(2);

            return Enumerable.Range(0, tmpHex.Length).Where(x => x % 2 == 0).Select(x =>
                Convert.ToByte(tmpHex.Substring(x, 2), 16)).ToArray();
        }

        public static byte[] StringToByteArrayReverse(string hex)
        {
            string tmpHex = hex;
            if (hex.StartsWith("0x"))
                tmpHex = hex.Substring(2);

            // Visits the even start indices from the end, which reverses the byte order: 0A0B0C
            // gives {0x0C, 0x0B, 0x0A}; each pair is still read left to right, so the two digits
            // within a byte keep their order.
            return Enumerable.Range(0, tmpHex.Length).Reverse().Where(x => x % 2 == 0).Select(x =>
                Convert.ToByte(tmpHex.Substring(x, 2), 16)).ToArray();
        }

        /// <summary>
        /// Downloads httpPage with a GET request and writes the body into entry in 1 KB chunks;
        /// getting the response may take up to 2 s and each read up to 15 s before timing out. Any
        /// failure is rethrown as an Exception with the same message and the original as inner
        /// exception.
        /// </summary>
        public static void WriteHttpToZipArchive(ref ZipArchiveEntry entry, string httpPage)
        {
            try
            {
                HttpWebRequest Myrequest = (HttpWebRequest)WebRequest.Create(httpPage);
                Myrequest.Method = "GET";
                Myrequest.Timeout = 2000;
                Myrequest.ReadWriteTimeout = 15000;

                using (WebResponse myResp = Myrequest.GetResponse())
                using (Stream downStream = myResp.GetResponseStream())
                {

                int downloadBufferSize = 1024;
                byte[] downloadBuffer = new byte[downloadBufferSize];
                int bytesSize = 0;

                using (Stream zipArchiveStream = entry.Open())
                {
                    while ((bytesSize = downStream.Read(downloadBuffer, 0, downloadBufferSize)) != 0)
                    {
                        zipArchiveStream.Write(downloadBuffer, 0, bytesSize);
                        zipArchiveStream.Flush();

                    }
                }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        #region Logging


        public static string RemoveInvalidXmlChars(string text)
        {
            // Filters per UTF-16 unit; IsXmlChar rejects surrogate units, so a character outside
            // the Basic Multilingual Plane is removed as well, unlike in
            // CleanInvalidXmlCharacters. A null text throws.
            return new string(text.Where(ch => System.Xml.XmlConvert.IsXmlChar(ch)).ToArray());
        }

        public static bool IsValidXmlString(string text)
        {
            try
            {
                // VerifyXmlChars throws on the first invalid character; that exception, and the
                // one thrown for null, both become false.
                XmlConvert.VerifyXmlChars(text);
                return true;
            }
            catch
            {
                return false;
            }
        }


        public static string CleanInvalidXmlCharacters(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            var sb = new System.Text.StringBuilder();
            // Steps two units over a surrogate pair so supplementary characters are kept whole; an
            // unpaired surrogate is dropped.
            for (int i = 0; i < input.Length; i += char.IsSurrogatePair(input, i) ? 2 : 1)
            {
                // An unpaired surrogate gets -1, which IsValidXmlCodePoint rejects; a valid pair
                // is combined into one code point and appended whole.
                int codePoint = char.IsSurrogate(input[i]) && !char.IsSurrogatePair(input, i) ? -1 : char.ConvertToUtf32(input, i);
                if (IsValidXmlCodePoint(codePoint))
                {
                    sb.Append(char.ConvertFromUtf32(codePoint));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Allows tab, line feed, carriage return and the listed ranges; the surrogate block D800
        /// to DFFF and the values FFFE and FFFF fall outside them, so 0x1F and 0xFFFE are rejected
        /// while 0x1F600 is accepted.
        /// </summary>
        public static bool IsValidXmlCodePoint(int codePoint)
        {
            return (codePoint == 0x9) ||
                   (codePoint == 0xA) ||
                   (codePoint == 0xD) ||
                   (codePoint >= 0x20 && codePoint <= 0xD7FF) ||
                   (codePoint >= 0xE000 && codePoint <= 0xFFFD) ||
                   (codePoint >= 0x10000 && codePoint <= 0x10FFFF);
        }
        #endregion


    }
}
