/*
 * Gathers unrelated static helpers: a firmware update that drives a native library through a fixed
 * sequence of calls, packing of booleans into bytes, marshalling of structures to and from bytes,
 * a registry lookup of a Python interpreter, a version-string comparison, the calling method's
 * name, and a small regex-based CSS reader. Apart from the CSS pattern constants read by
 * ReadCSSStyle, the methods share no state and do not call one another. UpdateProfinet is the one
 * with a required order: it connects to get a device id, starts the update with that id, polls
 * status until completion or error, and then disconnects the same id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Forms;

// ReSharper disable BuiltInTypeReferenceStyle
// ReSharper disable InconsistentNaming

namespace AP_Tool.Helper
{
    public static class GenHelpers
    {
        #region FMT DLL Import

        /// <summary>
        /// DLL Import for FMT DLL
        /// </summary>
        /// <param name="szCommParms"></param>
        /// <param name="szLogon"></param>
        /// <param name="ulRevision"></param>
        /// <param name="uchModulCode"></param>
        /// <param name="uchSubModulCode"></param>
        /// <returns></returns>
        [DllImport("FileService\\FMT_AP-PN.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int FMT_DLL_Connect(
            StringBuilder szCommParms,
            StringBuilder szLogon,
            ref uint ulRevision,
            ref uint uchModulCode,
            ref uint uchSubModulCode);

        /// <summary>
        /// DLL Import for FMT DLL
        /// </summary>
        /// <param name="UniqueDeviceId"></param>
        /// <param name="nModule"></param>
        /// <param name="ulRevision"></param>
        /// <param name="uchModulCode"></param>
        /// <param name="uchSubModulCode"></param>
        /// <returns></returns>
        [DllImport("FileService\\FMT_AP-PN.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int FMT_DLL_GetModuleEx(
            int UniqueDeviceId,
            short nModule,
            ref uint ulRevision,
            ref uint uchModulCode,
            ref uint uchSubModulCode);

        /// <summary>
        /// DLL Import for FMT DLL
        /// </summary>
        /// <param name="UniqueDeviceId"></param>
        /// <param name="Flags"></param>
        /// <param name="szPathName"></param>
        /// <param name="bWaitForConnection"></param>
        /// <returns></returns>
        [DllImport("FileService\\FMT_AP-PN.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int FMT_DLL_StartEx(
            int UniqueDeviceId,
            uint Flags,
            StringBuilder szPathName,
            bool bWaitForConnection);

        /// <summary>
        /// DLL Import for FMT DLL
        /// </summary>
        /// <param name="UniqueDeviceId"></param>
        /// <param name="dwError"></param>
        /// <param name="wStatus"></param>
        /// <param name="szStatus"></param>
        /// <param name="wPercent"></param>
        /// <returns></returns>
        [DllImport("FileService\\FMT_AP-PN.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FMT_DLL_StatusEx(
            int UniqueDeviceId,
            ref int dwError,
            ref ushort wStatus,
            StringBuilder szStatus,
            ref ushort wPercent);

        /// <summary>
        /// DLL Import for FMT DLL
        /// </summary>
        /// <param name="UniqueDeviceId"></param>
        /// <returns></returns>
        [DllImport("FileService\\FMT_AP-PN.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int FMT_DLL_Disconnect(int UniqueDeviceId);

        #endregion

        /// <summary>
        /// Packs booleans into bytes least significant bit first: element i sets bit i % 8 of byte
        /// i / 8, and the byte count is rounded up. For example {true, false, true} gives the
        /// single byte 0x05, and nine elements give two bytes with only bit 0 of the second in use.
        /// An empty array gives an empty result.
        /// </summary>
        public static byte[] encodebool(bool[] arr)
        {
            var enc = new byte[(int)Math.Ceiling(arr.Length / 8.0)];

            for (var i = 0; i < arr.Length; i++)
            {
                if (arr[i])
                {
                    enc[i / 8] |= (byte)(0xFF & (1 << (i % 8)));
                }
            }
            return enc;
        }

        /// <summary>
        /// Converts the mapped Structure to a root length (= all substructures added with offset) byte array
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static byte[] StructureToByteArray(object obj)
        {
            // Marshal.SizeOf reports the unmanaged size of the instance's layout, and that size is
            // the length of the returned array.
            int len = Marshal.SizeOf(obj);
            var arr = new byte[len];
            IntPtr ptr = Marshal.AllocHGlobal(len);
            // fDeleteOld is false because the block was just allocated and holds no earlier
            // structure to release.
            Marshal.StructureToPtr(obj, ptr, false);
            Marshal.Copy(ptr, arr, 0, len);
            Marshal.FreeHGlobal(ptr);
            return arr;
        }

        /// <summary>
        /// Converts  byte array to the target structure
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static object ByteArrayToStructure(byte[] arr, object obj)
        {
            // Any exception is swallowed and null is returned, for example when arr is shorter
            // than the structure's unmanaged size, so callers must check for null.
            try
            {
                var new_obj = new object();
                // obj serves only as a template for size and type; its field values are not read
                // and it is not changed.
                int len = Marshal.SizeOf(obj);
                IntPtr ptr = Marshal.AllocHGlobal(len);
                Marshal.Copy(arr, 0, ptr, len);
                new_obj = Marshal.PtrToStructure(ptr, obj.GetType());
                Marshal.FreeHGlobal(ptr);
                return new_obj;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Returns the ExecutablePath value of the highest registered interpreter whose version key
        /// starts with the given major number, or null when no usable registry key, matching
        /// version or InstallPath subkey is found.
        /// </summary>
        public static string GetPythonExecutablePath(int major = 3)
        {
            var keyLoc = "SOFTWARE";

            // HKCU is tried first; HKLM is used if HKCU has no SOFTWARE key or no Python registration.
            var c_key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyLoc);
            if (c_key == null)
                c_key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyLoc);

            if (c_key == null)
                return null;

            // Looks in the normal view first and then under Wow6432Node.
            var PythonCoreKey = c_key.OpenSubKey(@"Python\PythonCore");

            if (PythonCoreKey == null)
                PythonCoreKey = c_key.OpenSubKey(@"Wow6432Node\Python\PythonCore");

            if (PythonCoreKey == null)
            {
                c_key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyLoc);
                if (c_key != null)
                    PythonCoreKey = c_key.OpenSubKey(@"Python\PythonCore") ?? c_key.OpenSubKey(@"Wow6432Node\Python\PythonCore");
            }

            if (PythonCoreKey == null)
                return null;


            // Only subkey names of the form major.minor-number match, such as 3.11-64 for major 3;
            // a name without the dash part, like 3.11, is ignored.
            var pythonVersionRegex = new Regex(@"^" + major + @"\.(\d+)-(\d+)$");
            // Sorting numerically on both captured numbers ranks 3.10-32 above 3.9-64, which a
            // string sort would reverse, and among equal minors the larger second number wins;
            // Groups[0] is the whole subkey name, used to open it below.
            var rightmostPythonVersion = PythonCoreKey
                .GetSubKeyNames()
                .Select(n => pythonVersionRegex.Match(n))
                .Where(m => m.Success)
                .OrderByDescending(m => Int32.Parse(m.Groups[1].Value))
                .ThenByDescending(m => Int32.Parse(m.Groups[2].Value))
                .Select(m => m.Groups[0].Value)
                .FirstOrDefault();

            if (rightmostPythonVersion == null)
                return null;

            var InstallPathKey = PythonCoreKey.OpenSubKey(rightmostPythonVersion + @"\InstallPath");
            if (InstallPathKey == null)
                return null;

            // The cast gives null when the key has no ExecutablePath value.
            return (string)InstallPathKey.GetValue("ExecutablePath");
        }

        /// <summary>
        /// Compares if v1 is equal or later than v2
        /// if an error occures, the function returns false
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        public static bool IsVersionEqualLater(this string v1, string v2)
        {
            try
            {
                // A leading v or V is dropped and both dots and dashes split parts, so v1.2-3 and
                // 1.2.3 compare as equal.
                var v1_split = v1.TrimStart('v', 'V').Split('.', '-');
                var v2_split = v2.TrimStart('v', 'V').Split('.', '-');

                // The shorter version is padded with zeros, so 1.2 against 1.2.0 compares as equal
                // and returns true.
                var l = Math.Max(v1_split.Length, v2_split.Length);
                var num_v1 = new int[l];
                var num_v2 = new int[l];
                Array.Clear(num_v1, 0, l);
                Array.Clear(num_v2, 0, l);

                int i = 0;
                foreach (var s in v1_split)
                {
                    // A part that is not an integer is marked -1, and that position is skipped in
                    // the comparison rather than ending it.
                    if (!int.TryParse(s, out num_v1[i]))
                        num_v1[i] = -1;
                    i++;
                }

                i = 0;
                foreach (var s in v2_split)
                {
                    if (!int.TryParse(s, out num_v2[i]))
                        num_v2[i] = -1;
                    i++;
                }

                // The first position where both parts are numeric and differ decides; for 1.10
                // against 1.9, 10 > 9 gives true. When no position decides, the versions count as
                // equal and true is returned.
                for (i = 0; i < l; i++)
                {
                    if (num_v1[i] == -1 || num_v2[i] == -1)
                        continue;

                    if (num_v1[i] < num_v2[i])
                        return false;
                    else if (num_v1[i] > num_v2[i])
                        return true;
                }

            }
            catch
            {
                // Reached, for example, when v1 or v2 is null.
                return false;
            }
            return true;
        }

        /// <summary>
        /// NoInlining keeps this method in its own stack frame, so frame 1 is the method that
        /// called it and that method's name is returned.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetCurrentMethod()
        {
            var st = new System.Diagnostics.StackTrace();
            var sf = st.GetFrame(1);
            return sf.GetMethod().Name;
        }

        /// <summary>
        /// Runs a firmware update over TCP/IP on the device at ip with the file in fwPath, and
        /// reports the outcome through xFailed and msg instead of throwing; msg stays empty when
        /// the connection fails.
        /// </summary>
        public static void UpdateProfinet(string ip, StringBuilder fwPath, out bool xFailed, out string msg)
        {
            msg = "";
            xFailed = false;

            var logon = new StringBuilder(256);
            var status_bar = new StringBuilder(256);
            // The library receives its connection string as TCPIP followed by the address.
            var commParms = new StringBuilder("TCPIP " + ip);

            // The revision and module codes are filled in by the connect call and are not read
            // afterwards.
            uint ulRevision = 0 /*out*/;
            uint uchModulCode = 0;      // module control internally
            uint uchSubModulCode = 0;

            ushort wStatus = 0;  /*out*/
            ushort wPercent = 0;
            int dwError = 0;

            var bStatus = true;  // retval

            // Prepare Update
            var UniqueDeviceId = FMT_DLL_Connect(
                //connect
                commParms,
                logon,
                ref ulRevision /*out*/,
                ref uchModulCode /*out*/,
                ref uchSubModulCode /*out*/
            );

            // A negative id means the connection failed; the method returns at once without
            // calling StartEx or Disconnect.
            if (UniqueDeviceId < 0)
            {
                xFailed = true;
                return;
            }

            // Start Update
            FMT_DLL_StartEx(UniqueDeviceId, 0, fwPath, true);

            // Monitor Update
            while (bStatus && dwError == 0)
            {
                // Status is polled every two seconds; a false return with no error code means the
                // update has finished, and any non-zero error code ends the loop as a failure
                // whatever the return value.
                bStatus = FMT_DLL_StatusEx(
                    UniqueDeviceId,
                    ref dwError,
                    ref wStatus,
                    status_bar,
                    ref wPercent);

                if (!bStatus && dwError == 0)
                {
                    msg += "PROFINET (ertec) update successful.";
                    break;
                }
                else if (dwError != 0)
                {
                    // The status text filled in by the library is appended after the error code.
                    msg += "Error occured at PROFINET (ertec) update: " + dwError + ", " + status_bar;
                    xFailed = true;
                    break;
                }

                Thread.Sleep(2000);
            }

            if (dwError != 0)
                xFailed = true;

            // Disconnect runs for every outcome once the connect call has succeeded, releasing the
            // device id.
            FMT_DLL_Disconnect(UniqueDeviceId);
        }
        #region CSS


        /// <summary>
        /// CSS Helper Class
        /// </summary>

        private const string CSSGroups = @"(?<selector>(?:(?:[^,{]+),?)*?)\{(?:(?<name>[^}:]+):?(?<value>[^};]+);?)*?\}";
        private const string CSSComments = @"(?<!"")\/\*.+?\*\/(?!"")";
        /// <summary>
        /// Names of the capture groups in CSSGroups; the name and value groups repeat once per
        /// declaration, so their captures are paired by index.
        /// </summary>
        private const string SelectorKey = "selector";
        private const string NameKey = "name";
        private const string ValueKey = "value";

        /// <summary>
        /// Parses css_style into selector and declaration pairs in source order, keeping duplicate
        /// selectors and names. For a, b { color: red; } the result has one entry with selector a,
        /// b and the declaration (color, red); a null or empty input gives an empty list.
        /// </summary>
        public static List<KeyValuePair<string, List<KeyValuePair<string, string>>>> ReadCSSStyle(string css_style)
        {
            var rv = new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();

            var groupRegex = new Regex(CSSGroups, RegexOptions.IgnoreCase | RegexOptions.Compiled);

            if (!string.IsNullOrEmpty(css_style))
            {
                foreach (Match groupMatch in groupRegex.Matches(Regex.Replace(css_style, CSSComments, string.Empty)))
                {
                    // Matches whose selector text is empty are skipped entirely.
                    if (groupMatch != null
                        && groupMatch.Groups != null
                        && groupMatch.Groups[SelectorKey] != null
                        && groupMatch.Groups[SelectorKey].Captures != null
                        && groupMatch.Groups[SelectorKey].Captures[0] != null
                        && !string.IsNullOrEmpty(groupMatch.Groups[SelectorKey].Value))
                    {
                        var selectorName = groupMatch.Groups[SelectorKey].Captures[0].Value.Trim();
                        var props = new List<KeyValuePair<string, string>>();

                        // Captures[k] of the name and value groups come from the same repetition
                        // of the declaration group, which keeps each name with its own value.
                        for (var k = 0; k < groupMatch.Groups[NameKey].Captures.Count; k++)
                        {
                            var name = groupMatch.Groups[NameKey].Captures[k].Value;
                            var value = groupMatch.Groups[ValueKey].Captures[k].Value;

                            if (!string.IsNullOrEmpty(name)
                                && !string.IsNullOrEmpty(value))
                            {
                                name = name.Trim();
                                value = value.Trim();

                                // A capture made only of whitespace passes the first check but is
                                // empty after Trim, so this second check is what drops it.
                                if (!string.IsNullOrEmpty(name)
                                    && !string.IsNullOrEmpty(value))
                                {
                                    props.Add(new KeyValuePair<string, string>(name, value));
                                }
                            }
                        }

                        rv.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(selectorName, props));
                    }
                }
            }

            return rv;
        }

        #endregion
    }
}
