/*
 * Rebuilds an APNetworkViewModel from an exported file and picks the reader by the file's
 * extension. The four readers are: a zip holding an XML configuration with optional CSV or binary
 * logs; a zip holding a JSON topology with binary log, diagnosis and device-information entries; a
 * bare JSON topology file; and a plain XML configuration. Each branch fills the same view model's
 * module list, master index, traces and log arrays. Both zip branches also extract an SVG topology
 * and a debug page into the temp AP_Tool folder and point the view model at them. Afterwards every
 * module is linked back to the network and its IO-Link devices, the CRC state is updated and the
 * network is returned. Any exception leaves the method as an ImportFailedException.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Serialization;
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using AP_Tool.ViewModels;
using ENGT_Handling;
using Json_Handling;
using System.Collections.ObjectModel;
using AP_Tool.ObjectModels.APBasicInformation;

namespace AP_Tool.ExportImport
{
    /// <summary>
    /// Stateless entry point: Import is the only public member, and GetHexVal only serves the CSV
    /// log parser below.
    /// </summary>
    public static class ImportAPNetwork
    {
        /// <summary>
        /// Import AP Network object
        /// </summary>
        /// <param name="exportFilePath">Target path to XML configuration file</param>
        /// <param name="toolVersion">Retrieved version of AP_Tool that exported the stored configuration</param>
        /// <returns></returns>
        public static APNetworkViewModel Import(string exportFilePath, out string toolVersion)
        {
            // Every failure in any branch ends in the catch at the bottom, which rethrows it as
            // ImportFailedException. The ImportFailedException thrown by the inner log block is
            // also caught there and wrapped again.
            try
            {
                // Default for the out value. It is kept only if the XML configuration itself
                // carries no tool version; the JSON-based branches overwrite it with fixed
                // descriptive strings.
                toolVersion = "Unknown";
                var importedApNetwork = new APNetworkViewModel();
                importedApNetwork.xOfflineMode = true;
                importedApNetwork.DebugPage = "";
                Configuration configuration = new Configuration();
                // The serializer is built for every path but only used by the .aptez and plain XML
                // branches.
                XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
                // The extension checks are case-sensitive and ordinal on the ending, so a name
                // such as "x.APTEZ" matches none of them and is read as plain XML by the final
                // branch.
                if (exportFilePath.EndsWith(".aptez"))
                {
                    using (var archive = ZipFile.Open(exportFilePath, ZipArchiveMode.Read))
                    {
                        // The configuration entry is optional; without it the network keeps an
                        // empty view model state, but log, topology and debug entries are still
                        // processed below.
                        var topologyEntry = archive.GetEntry("configuration.apte");
                        if (topologyEntry != null)
                        {
                            using (var stream = topologyEntry.Open())
                            using (var reader = new StreamReader(stream))
                            {
                                var str = reader.ReadToEnd();
                                // Characters not allowed in XML are stripped first, because
                                // XmlSerializer would otherwise stop on them.
                                if (!GenericHelpers.IsValidXmlString(str))
                                {
                                    str = GenericHelpers.RemoveInvalidXmlChars(str);
                                }

                                // NUL character references survive the cleanup above as literal
                                // text, and an XML reader rejects them, so they are removed before
                                // deserializing.
                                str = str.Replace("&#x0;", "");
                                using (TextReader textReader = new StringReader(str))
                                {
                                    configuration = serializer.Deserialize(textReader) as Configuration;
                                }

                                // Hidden processing units are resolved on the deserialized array
                                // before it is copied into the observable list, so the list sees
                                // the adjusted modules.
                                importedApNetwork.GetHiddenPUs(ref configuration!.APSystem);
                                importedApNetwork.APList = new ObservableCollection<APModule>(configuration.APSystem);
                                importedApNetwork.APIndexMaster = configuration.APIndexMaster;
                                toolVersion = configuration.APToolVersion;
                                try
                                {
                                    // A missing or malformed address makes Parse throw; the empty
                                    // catch leaves UsedIPAddress as it was, and then no ENGT
                                    // client is created at the end.
                                    importedApNetwork.UsedIPAddress = IPAddress.Parse(configuration.IPAddress);
                                }
                                catch { }

                                // Both traces are optional in older configurations; a null leaves
                                // the view model's existing collections in place.
                                if (configuration.APDiagTrace != null)
                                    importedApNetwork.DiagnosisTrace = new ObservableCollection<APDiagnosticTraceEntry>(configuration.APDiagTrace);
                                if (configuration.APHistoryTrace != null)
                                    importedApNetwork.DiagnosisHistoryTrace = new ObservableCollection<APDiagnosticTraceEntry>(configuration.APHistoryTrace);
                                importedApNetwork.UpdateImagePathsTypes();
                            }

                            // Default page for the topology view; it is replaced below when an
                            // ap_topology.svg entry is present.
                            importedApNetwork.TopologySvgPage = new Uri("about:blank");
                        }

                        //Extract and import log data, if present
                        try
                        {
                            //Clear target dir
                            if (Directory.Exists($"{Path.GetTempPath()}AP_Tool\\Import\\"))
                            {
                                // Only files are deleted, not subfolders.
                                // ZipFile.ExtractToDirectory without an overwrite flag throws when
                                // a target file already exists, so leftovers from an earlier
                                // import must go first.
                                DirectoryInfo directoryInfo = new DirectoryInfo($"{Path.GetTempPath()}AP_Tool\\Import\\");
                                foreach (FileInfo file in directoryInfo.GetFiles())
                                {
                                    file.Delete();
                                }
                            }
                            else
                            {
                                // Creating the Import folder also creates its AP_Tool parent,
                                // which the extractions of the log zip, SVG and debug page below
                                // write into.
                                Directory.CreateDirectory($"{Path.GetTempPath()}AP_Tool\\Import\\");
                            }
                            //Extract log data
                            var syslogEntry = archive.GetEntry("system_analysis.zip");
                            if (syslogEntry != null)
                            {
                                // The nested zip is written out first because ExtractToDirectory
                                // works on a file path. The doubled separator in this path still
                                // names the same file the next line opens.
                                syslogEntry.ExtractToFile($"{Path.GetTempPath()}AP_Tool\\\\system_analysis.zip", true);
                                System.IO.Compression.ZipFile.ExtractToDirectory($"{Path.GetTempPath()}AP_Tool\\system_analysis.zip", $"{Path.GetTempPath()}AP_Tool\\Import\\");
                                DirectoryInfo directoryInfo = new DirectoryInfo($"{Path.GetTempPath()}AP_Tool\\Import\\");

                                // Shared time base for all modules: filled only from the master
                                // module's log file and handed to every module after the loop. It
                                // stays null when no master file is found.
                                uint[]? syslogT = null;
                                string syslogTs = "";
                                //Foreach log file
                                foreach (FileInfo file in directoryInfo.GetFiles())
                                {
                                    //Count values that could not be parsed and incomplete lines
                                    int logParseProblems = 0;
                                    int logPrecautions = 0;
                                    // The AP index is taken from the three characters at
                                    // zero-based positions 7 to 9 of the file name; for example, a
                                    // name whose characters there are "012" maps to index 12. A
                                    // shorter name or non-digits there makes this throw and ends
                                    // the whole import through the catch below.
                                    ushort tmpAPIndex = ushort.Parse(file.Name.Substring(7, 3));
                                    // Log files whose index matches no module in APList are
                                    // skipped silently.
                                    var tmpAPLog = importedApNetwork.APList.Where(a => a.APIndex == tmpAPIndex).FirstOrDefault();
                                    if (tmpAPLog != null)
                                    {
                                        var logLines = File.ReadAllLines(file.FullName);
                                        tmpAPLog.LogDataCRCErrorCounter = new ushort[3, logLines.Length - 1];
                                        tmpAPLog.LogDataDecodeErrorCounter = new ushort[3, logLines.Length - 1];
                                        tmpAPLog.LogDataProtocolErrorCounter = new ushort[3, logLines.Length - 1];
                                        tmpAPLog.LogDataInvalidSlotCounter = new ushort[3, logLines.Length - 1];
                                        tmpAPLog.LogDataMaxEvm = new ushort[3, logLines.Length - 1];
                                        tmpAPLog.LogDataAGC = new ushort[3, logLines.Length - 1];
                                        tmpAPLog.LogDataDCGain = new ushort[3, logLines.Length - 1];
                                        tmpAPLog.LogDataACGain = new ushort[3, logLines.Length - 1];
                                        tmpAPLog.LogDataAGCMin = new ushort[3, logLines.Length - 1];
                                        tmpAPLog.LogDataAGCMax = new ushort[3, logLines.Length - 1];
                                        tmpAPLog.LogDataUelsen = new ushort[logLines.Length - 1];
                                        tmpAPLog.LogDataUload = new ushort[logLines.Length - 1];
                                        // Diag state is not part of this CSV format, so any
                                        // earlier value is cleared.
                                        tmpAPLog.LogDataDiagState = null;   //Not available in old upload logs
                                        // The IO arrays are sized only once, from the first line
                                        // that has at least 37 fields; this flag records that the
                                        // sizing is done.
                                        bool ProcessInputOutput = false;
                                        for (int i = 1; i < logLines.Length; i++)
                                        {
                                            // A line made of a long run of empty fields is counted
                                            // and skipped; its column keeps the zeros the arrays
                                            // were allocated with.
                                            if (logLines[i].Contains(";;;;;;;;;;;;;;;;;;;;;;;;;;"))
                                                logPrecautions += 1;
                                            else
                                            {
                                                // The column layout below depends on the position of
                                                // each field, so no field may be dropped from the
                                                // split, even an empty one.
                                                string[] splitLine = logLines[i].Split(';');

                                                //Extract AP CRC failures if present
                                                if (splitLine.Length >= 31)
                                                {
                                                    for (int channel = 0; channel < 3; channel++)
                                                    {
                                                        // TryParse writes straight into the array cell. On
                                                        // an empty or unparsable field the cell is forced
                                                        // back to 0 and the line counts as a parse problem;
                                                        // the same pattern repeats for each value below.
                                                        if (splitLine[5 + channel] == "" || !(ushort.TryParse(splitLine[5 + channel], out tmpAPLog.LogDataCRCErrorCounter[channel, i - 1])))
                                                        {
                                                            tmpAPLog.LogDataCRCErrorCounter[channel, i - 1] = 0;
                                                            logParseProblems += 1;
                                                        }
                                                        if (splitLine[9 + (channel * 8)] == "" || !(ushort.TryParse(splitLine[9 + (channel * 8)], out tmpAPLog.LogDataMaxEvm[channel, i - 1])))
                                                        {
                                                            tmpAPLog.LogDataMaxEvm[channel, i - 1] = 0;
                                                            logParseProblems += 1;
                                                        }
                                                        if (splitLine[8 + (channel * 8)] == "" || !(ushort.TryParse(splitLine[8 + (channel * 8)], out tmpAPLog.LogDataAGC[channel, i - 1])))
                                                        {
                                                            tmpAPLog.LogDataAGC[channel, i - 1] = 0;
                                                            logParseProblems += 1;
                                                        }
                                                        if (splitLine[11 + (channel * 8)] == "" || !(ushort.TryParse(splitLine[11 + (channel * 8)], out tmpAPLog.LogDataDCGain[channel, i - 1])))
                                                        {
                                                            tmpAPLog.LogDataDCGain[channel, i - 1] = 0;
                                                            logParseProblems += 1;
                                                        }
                                                        if (splitLine[12 + (channel * 8)] == "" || !(ushort.TryParse(splitLine[12 + (channel * 8)], out tmpAPLog.LogDataACGain[channel, i - 1])))
                                                        {
                                                            tmpAPLog.LogDataACGain[channel, i - 1] = 0;
                                                            logParseProblems += 1;
                                                        }
                                                        if (splitLine[13 + (channel * 8)] == "" || !(ushort.TryParse(splitLine[13 + (channel * 8)], out tmpAPLog.LogDataAGCMin[channel, i - 1])))
                                                        {
                                                            tmpAPLog.LogDataAGCMin[channel, i - 1] = 0;
                                                            logParseProblems += 1;
                                                        }
                                                        if (splitLine[14 + (channel * 8)] == "" || !(ushort.TryParse(splitLine[14 + (channel * 8)], out tmpAPLog.LogDataAGCMax[channel, i - 1])))
                                                        {
                                                            tmpAPLog.LogDataAGCMax[channel, i - 1] = 0;
                                                            logParseProblems += 1;
                                                        }

                                                        // Dezentral only
                                                        if (tmpAPLog.ExtendedCRC && splitLine.Length >= 43)
                                                        {
                                                            if (splitLine[37 + channel] == "" || !(ushort.TryParse(splitLine[37 + channel], out tmpAPLog.LogDataDecodeErrorCounter[channel, i - 1])))
                                                            {
                                                                tmpAPLog.LogDataDecodeErrorCounter[channel, i - 1] = 0;
                                                            }
                                                            if (splitLine[40 + channel] == "" || !(ushort.TryParse(splitLine[40 + channel], out tmpAPLog.LogDataProtocolErrorCounter[channel, i - 1])))
                                                            {
                                                                tmpAPLog.LogDataProtocolErrorCounter[channel, i - 1] = 0;
                                                            }
                                                        }
                                                        
                                                        // Only master modules carry invalid-slot counters,
                                                        // read from fields 32 to 34, which needs at least 35
                                                        // fields.
                                                        if (APHelpers.IsAPMasterModule(tmpAPLog.ModuleCode) && splitLine.Length >= 35)
                                                        {
                                                            if (splitLine[32 + channel] == "" || !(ushort.TryParse(splitLine[32 + channel], out tmpAPLog.LogDataInvalidSlotCounter[channel, i - 1])))
                                                            {
                                                                tmpAPLog.LogDataInvalidSlotCounter[channel, i - 1] = 0;
                                                            }
                                                        }
                                                    }
                                                    // Fields 2 and 3 hold the two per-line scalar
                                                    // values. Only a failure on field 2 is counted as a
                                                    // parse problem; field 3 just falls back to 0.
                                                    if (splitLine[2] == "" || !(ushort.TryParse(splitLine[2], out tmpAPLog.LogDataUelsen[i - 1])))
                                                    {
                                                        tmpAPLog.LogDataUelsen[i - 1] = 0;
                                                        logParseProblems += 1;
                                                    }
                                                    if (splitLine[3] == "" || !(ushort.TryParse(splitLine[3], out tmpAPLog.LogDataUload[i - 1])))
                                                        tmpAPLog.LogDataUload[i - 1] = 0;
                                                }
                                                else
                                                {
                                                    // Lines with fewer than 31 fields give no
                                                    // per-channel data; CRC and EVM for that column are
                                                    // set to 0 and the other arrays keep their allocated
                                                    // zeros.
                                                    for (int channel = 0; channel < 3; channel++)
                                                    {
                                                        tmpAPLog.LogDataCRCErrorCounter[channel, i - 1] = 0;
                                                        tmpAPLog.LogDataMaxEvm[channel, i - 1] = 0;
                                                    }
                                                }

                                                // Extract IO-Input/Output (added in V9.2.6)
                                                try
                                                {
                                                    // Fields 35 (outputs) and 36 (inputs) are hex
                                                    // strings with two characters per byte. Any index or
                                                    // null error here is swallowed, dropping only this
                                                    // line's IO values.
                                                    if (splitLine.Length >= 37)
                                                    {
                                                        if (!ProcessInputOutput)
                                                        {
                                                            // The row count is the byte count of the first
                                                            // line's hex string; for example, "0A1F" gives 2
                                                            // rows. A later, longer string overruns it and is
                                                            // cut off by the catch.
                                                            if (splitLine[35] != "")
                                                                tmpAPLog.LogDataOutput = new ushort[splitLine[35].Length / 2, logLines.Length - 1];
                                                            if (splitLine[36] != "")
                                                                tmpAPLog.LogDataInput = new ushort[splitLine[36].Length / 2, logLines.Length - 1];
                                                            ProcessInputOutput = true;
                                                        }

                                                        if (splitLine[35] != "")
                                                            for (int i2 = 0; i2 < (splitLine[35].Length >> 1); i2++)
                                                            {
                                                                // Each byte is the high nibble shifted by 4 plus the
                                                                // low nibble. For example, "1F" gives (1 << 4) + 15
                                                                // = 31, stored in a ushort cell.
                                                                tmpAPLog.LogDataOutput[i2, i - 1] = (byte)((GetHexVal(splitLine[35][(i2 << 1)]) << 4) + GetHexVal(splitLine[35][(i2 << 1) + 1]));
                                                            }
                                                        if (splitLine[36] != "")
                                                            for (int i2 = 0; i2 < (splitLine[36].Length >> 1); i2++)
                                                            {
                                                                tmpAPLog.LogDataInput[i2, i - 1] = (byte)((GetHexVal(splitLine[36][(i2 << 1)]) << 4) + GetHexVal(splitLine[36][(i2 << 1) + 1]));
                                                            }
                                                    }
                                                }
                                                catch { }
                                            }
                                        }

                                        //All APs share same syslogT and syslogTs
                                        if (APHelpers.IsAPMasterModule(tmpAPLog.ModuleCode))
                                        {
                                            // Counts the lines whose time field fails to parse;
                                            // those cells stay 0.
                                            int syslogTDiff = 0;
                                            // When more than one master file is present, the last
                                            // one processed replaces the time base of the earlier
                                            // ones.
                                            syslogT = new uint[logLines.Length - 1];
                                            if (logLines.Length >= 2)
                                                syslogTs = logLines[1].Split(';')[0];
                                            for (int i = 1; i < logLines.Length; i++)
                                            {
                                                if (!(uint.TryParse(logLines[i].Split(';')[1], out syslogT[i - 1])))
                                                {
                                                    syslogTDiff += 1;
                                                }
                                            }
                                        }
                                    }
                                }
                                // Every module receives the master's arrays, with uptime and time
                                // pointing to the same array object, so the logs of all modules
                                // share one time axis.
                                foreach (APModule apModuleNewLog in importedApNetwork.APList)
                                {
                                    apModuleNewLog.LogDataUptime = syslogT;
                                    apModuleNewLog.LogDataTime = syslogT;
                                    apModuleNewLog.LogDataStart = syslogTs;
                                }
                                // Set only on this CSV path; the .aptl path below leaves log
                                // availability to ImportLogData.
                                importedApNetwork.LogAvailable = true;
                            }
                            else
                            {
                                //Support based on own generated filetype .aptl
                                syslogEntry = archive.GetEntry("system_analysis.aptl");
                                if (syslogEntry != null)
                                {
                                    using (Stream fileStream = syslogEntry.Open())
                                    using (MemoryStream memStream = new MemoryStream())
                                    {
                                        fileStream.CopyTo(memStream);
                                        byte[] rtFile = memStream.ToArray();

                                        byte requestorVersion = 0;
                                        // The version reported by the importer is not used by this
                                        // method.
                                        importedApNetwork.ImportLogData(ref rtFile, out requestorVersion);
                                    }
                                }
                            }

                            //Extract and import topology file if available
                            var stopoEntry = archive.GetEntry("ap_topology.svg");
                            if (stopoEntry != null)
                            {
                                // The instance number is zero-padded to three digits in the file
                                // name; for example, instance 7 gives "ap_topology_007.svg".
                                // Networks with different instance numbers therefore write
                                // different temp files, and an existing file for the same instance
                                // is overwritten.
                                stopoEntry.ExtractToFile($"{Path.GetTempPath()}AP_Tool\\\\{string.Format("ap_topology_{0:D3}.svg", importedApNetwork.InstanceNumber)}", true);
                                // The file URI points to the file just written; the doubled
                                // separator in the extraction path resolves to the same location.
                                importedApNetwork.TopologySvgPage = new Uri($"file://" + Path.GetTempPath() + "AP_Tool\\" + string.Format("ap_topology_{0:D3}.svg", importedApNetwork.InstanceNumber));
                            }

                            //Extract debug file if it exists
                            var debugFile = archive.GetEntry("debug.htm");
                            if (debugFile != null)
                            {
                                // Same naming scheme as the SVG, for example "debug_007.htm" for
                                // instance 7.
                                debugFile.ExtractToFile($"{Path.GetTempPath()}AP_Tool\\\\{string.Format("debug_{0:D3}.htm", importedApNetwork.InstanceNumber)}", true);
                                importedApNetwork.DebugPage = $"file://" + Path.GetTempPath() + "AP_Tool\\" + string.Format("debug_{0:D3}.htm", importedApNetwork.InstanceNumber);
                            }
                            else
                            {
                                importedApNetwork.DebugPage = $"file://";
                            }
                        }
                        catch (Exception e)
                        {
                            // Every failure in the log, SVG and debug handling becomes an
                            // ImportFailedException here; the configuration read before this block
                            // is not undone.
                            throw new ImportFailedException($"Failed to import log data. Exception: {e.Message}.");
                        }
                    }
                }
                else if(exportFilePath.EndsWith(".aptlz"))
                {
                    //Further processing based on diagnosis.aptd, configuration.apti, topology.json, system_analysis.aptl
                    toolVersion = "Different Export (GD, MainDevice, FAS)";
                    // Entries are read in this order: topology first, then the binary log, the
                    // diagnosis trace and device information. The later entries look up modules by
                    // APIndex in the list built from the topology.
                    using (var archive = ZipFile.Open(exportFilePath, ZipArchiveMode.Read))
                    {
                        var topologyEntry = archive.GetEntry("topology.json");
                        if (topologyEntry != null)
                        {
                            using (var stream = topologyEntry.Open())
                            using (var reader = new StreamReader(stream))
                            {
                                string error = "";
                                Topology_Handler myTopo = new Topology_Handler();

                                // get the topology object config
                                object? topologyConfig = null;
                                int topologyVersion = -1;

                                // The parser's error text is not checked; a failed read shows up
                                // only as a null config or a negative version, and then APList is
                                // left as the view model created it.
                                myTopo.ReadTopologyText(reader.ReadToEnd(), out topologyConfig, out topologyVersion, out error);

                                //convert json to config
                                if (topologyConfig != null)
                                {
                                    // Versions 0 and 1 use the v1 topology model and 2 or higher
                                    // use v2; a negative version skips conversion.
                                    if (topologyVersion < 2 && topologyVersion >= 0)
                                    {
                                        //APModule list to fill
                                        List<APModule>? tempAPModuleList = null;

                                        APTopology_v1 tmpAPTopologyConfig = (APTopology_v1)topologyConfig;

                                        // A return of 0 from GetTopology is taken as success. Only
                                        // then are proxy modules, neighbors, cable-length
                                        // visibility and hidden processing units applied, in that
                                        // order, to the temporary list before it becomes APList.
                                        if (importedApNetwork.GetTopology(tmpAPTopologyConfig, ref tempAPModuleList) == 0)
                                        {
                                            importedApNetwork.GetProxyModules(ref tempAPModuleList);

                                            importedApNetwork.GetNeighbors(tmpAPTopologyConfig, ref tempAPModuleList);

                                            importedApNetwork.CableLengthVisible(tmpAPTopologyConfig, ref tempAPModuleList);

                                            importedApNetwork.GetHiddenPUs(ref tempAPModuleList);

                                            importedApNetwork.APList = new ObservableCollection<APModule>(tempAPModuleList);

                                            //AP Master is relevant for uploading topologie
                                            foreach (APModule apModule in importedApNetwork.APList)
                                            {
                                                if (APHelpers.IsAPMasterModule(apModule.ModuleCode))
                                                {
                                                    importedApNetwork.APIndexMaster = apModule.APIndex;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else if (topologyVersion >= 2)
                                    {
                                        List<APModule>? tempAPModuleList = null;

                                        APTopology_v2 tmpAPTopologyConfig = (APTopology_v2)topologyConfig;

                                        // Same steps as the v1 path, with the v2 topology model.
                                        if (importedApNetwork.GetTopology(tmpAPTopologyConfig, ref tempAPModuleList) == 0)
                                        {
                                            importedApNetwork.GetProxyModules(ref tempAPModuleList);

                                            importedApNetwork.GetNeighbors(tmpAPTopologyConfig, ref tempAPModuleList);

                                            importedApNetwork.CableLengthVisible(tmpAPTopologyConfig, ref tempAPModuleList);

                                            importedApNetwork.GetHiddenPUs(ref tempAPModuleList);

                                            importedApNetwork.APList = new ObservableCollection<APModule>(tempAPModuleList);

                                            //AP Master is relevant for uploading topologie
                                            foreach (APModule apModule in importedApNetwork.APList)
                                            {
                                                if (APHelpers.IsAPMasterModule(apModule.ModuleCode))
                                                {
                                                    importedApNetwork.APIndexMaster = apModule.APIndex;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }


                                // Runs whether or not the topology was converted.
                                importedApNetwork.UpdateImagePathsTypes();
                            }

                            //Extract and import log data, if present
                            var syslogEntry = archive.GetEntry("system_analysis.aptl");
                            if (syslogEntry != null)
                            {
                                using (Stream fileStream = syslogEntry.Open())
                                using (MemoryStream memStream = new MemoryStream())
                                {
                                    fileStream.CopyTo(memStream);
                                    byte[] rtFile = memStream.ToArray();

                                    byte requestorVersion = 0;
                                    importedApNetwork.ImportLogData(ref rtFile, out requestorVersion);
                                }

                                // update latest log information to APs
                                try
                                {
                                    foreach (var ap in importedApNetwork.APList)
                                    {
                                        int lastEntryIndex = 0;

                                        if (ap.LogDataCRCErrorCounter != null)
                                        {
                                            // The last column holds the newest sample. For
                                            // example, 5 columns give index 4. The > 0 check means
                                            // a log with a single column leaves the current values
                                            // untouched.
                                            lastEntryIndex = ap.LogDataCRCErrorCounter.GetLength(1) - 1;
                                            if (lastEntryIndex > 0)
                                            { 
                                                // Each of the counter blocks copies the three
                                                // channel values of that last column into a fresh
                                                // 3-element array.
                                                ap.CRCFailures = new ushort[3] { ap.LogDataCRCErrorCounter[0, lastEntryIndex], ap.LogDataCRCErrorCounter[1, lastEntryIndex], ap.LogDataCRCErrorCounter[2, lastEntryIndex] };
                                            }
                                        }

                                        if (ap.LogDataDecodeErrorCounter != null)
                                        {
                                            lastEntryIndex = ap.LogDataDecodeErrorCounter.GetLength(1) - 1;
                                            if (lastEntryIndex > 0)
                                            {
                                                ap.DecodeErrorCounter = new ushort[3] { ap.LogDataDecodeErrorCounter[0, lastEntryIndex], ap.LogDataDecodeErrorCounter[1, lastEntryIndex], ap.LogDataDecodeErrorCounter[2, lastEntryIndex] };
                                            }
                                        }

                                        if (ap.LogDataProtocolErrorCounter != null)
                                        {
                                            lastEntryIndex = ap.LogDataProtocolErrorCounter.GetLength(1) - 1;
                                            if (lastEntryIndex > 0)
                                            {
                                                ap.ProtocolErrorCounter = new ushort[3] { ap.LogDataProtocolErrorCounter[0, lastEntryIndex], ap.LogDataProtocolErrorCounter[1, lastEntryIndex], ap.LogDataProtocolErrorCounter[2, lastEntryIndex] };
                                            }
                                        }
                                        
                                        if (ap.LogDataInvalidSlotCounter != null)
                                        {
                                            lastEntryIndex = ap.LogDataInvalidSlotCounter.GetLength(1) - 1;
                                            if (lastEntryIndex > 0)
                                            {
                                                ap.InvalidApSlotCounter = new ushort[3] { ap.LogDataInvalidSlotCounter[0, lastEntryIndex], ap.LogDataInvalidSlotCounter[1, lastEntryIndex], ap.LogDataInvalidSlotCounter[2, lastEntryIndex] };
                                            }
                                        }

                                        if (ap.LogDataUptime != null)
                                        {
                                            lastEntryIndex = ap.LogDataUptime.GetLength(0) - 1;
                                            if(lastEntryIndex > 0)
                                            {
                                                // Uptime samples are treated as seconds. For
                                                // example, 93784 seconds is formatted as "1d,
                                                // 02:03:04".
                                                TimeSpan t = TimeSpan.FromSeconds(Convert.ToDouble(ap.LogDataUptime[lastEntryIndex]));
                                                ap.Uptime = t.ToString(@"d'd, 'hh\:mm\:ss");
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }

                            var diagTraceEntry = archive.GetEntry("diagtrace.aptd");
                            if (diagTraceEntry != null)
                            {
                                //Process binary file to import into diag history overview
                                using (Stream fileStream = diagTraceEntry.Open())
                                using (MemoryStream memStream = new MemoryStream())
                                {
                                    fileStream.CopyTo(memStream);
                                    byte[] rtFile = memStream.ToArray();

                                    // The entry is used only when its first four bytes read
                                    // "APTD"; anything else is ignored.
                                    if (System.Text.Encoding.UTF8.GetString(rtFile.Take(4).ToArray()).Equals("APTD"))
                                    {

                                        // Byte 4 is read as the requestor version, but parsing
                                        // below still starts at offset 4.
                                        byte requestorVersion = rtFile[4];

                                        List<TLV> dataTLV = null;

                                        //We start at index 4 in both cases
                                        uint fileParseOffset = 4;
                                        //Both files will be used with their meta data - so we will include TLVTag lenght and TLVValue length as well
                                        //We assume, that the data will be provided by the embedded device in the newer form
                                        uint bytesToParse = (uint)rtFile.Length - 4;
                                        // The parser receives 2 as TLVTag_L and 4 as TLVValue_L,
                                        // and accepts only "DIAG" tags.
                                        ushort TLVTag_L = sizeof(UInt16);
                                        ushort TLVValue_L = sizeof(UInt32);
                                        List<string> allowedTLVTags = new List<string>() { "DIAG" };

                                        TLVParser.ParseTLVArray(ref rtFile, fileParseOffset, bytesToParse, TLVTag_L, TLVValue_L, allowedTLVTags, out dataTLV);

                                        // Any diagnosis trace filled earlier is replaced by the
                                        // entries from this file.
                                        importedApNetwork.DiagnosisTrace = new ObservableCollection<APDiagnosticTraceEntry>();
                                        foreach (TLV entry in dataTLV.Where(e => e.Tag.Equals("DIAG")))
                                        {
                                            try
                                            {
                                                byte[] customdata = null;
                                                APNotificationFrame apnmessage = new APNotificationFrame();

                                                // Value layout: bytes 0 and 1 are a UInt16 read by
                                                // BitConverter, bytes 2 to 33 are a 32-byte
                                                // notification frame, and anything after byte 33 is
                                                // custom data. For example, a 40-byte value leaves 6
                                                // bytes of custom data, and a value of exactly 34
                                                // bytes leaves none.
                                                if (entry.Value.Count() - 34 > 0)
                                                {
                                                    customdata = new byte[entry.Value.Count() - 34];
                                                    Array.Copy(entry.Value, 34, customdata, 0, entry.Value.Length - 34);
                                                }
                                                else
                                                {
                                                    customdata = null;
                                                }

                                                // The 32 frame bytes are mapped onto the
                                                // APNotificationFrame struct. Any failure for one
                                                // entry is swallowed and only that entry is skipped.
                                                apnmessage = (APNotificationFrame)GenHelpers.ByteArrayToStructure(entry.Value.Skip(2).Take(32).ToArray(), apnmessage);
                                                importedApNetwork.DiagnosisTrace.Add(new APDiagnosticTraceEntry((int)BitConverter.ToUInt16(entry.Value, 0), apnmessage, customdata, (APDiagnosticIds)null));
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }
                            }

                            //Extract device_info
                            var devicInfoEntry = archive.GetEntry("configuration.apti");
                            if (devicInfoEntry != null)
                            {
                                //Process binary file to import the basic information of the modules
                                using (Stream fileStream = devicInfoEntry.Open())
                                using (MemoryStream memStream = new MemoryStream())
                                {
                                    fileStream.CopyTo(memStream);
                                    byte[] rtFile = memStream.ToArray();

                                    // Handled the same way as the diagnosis file, with the "APTI"
                                    // marker and only "BINF" tags accepted.
                                    if (System.Text.Encoding.UTF8.GetString(rtFile.Take(4).ToArray()).Equals("APTI"))
                                    {

                                        byte requestorVersion = rtFile[4];

                                        List<TLV> dataTLV = null;

                                        //We start at index 4 in both cases
                                        uint fileParseOffset = 4;
                                        //Both files will be used with their meta data - so we will include TLVTag lenght and TLVValue length as well
                                        //We assume, that the data will be provided by the embedded device in the newer form
                                        uint bytesToParse = (uint)rtFile.Length - 4;
                                        ushort TLVTag_L = sizeof(UInt16);
                                        ushort TLVValue_L = sizeof(UInt32);
                                        List<string> allowedTLVTags = new List<string>() { "BINF" };

                                        TLVParser.ParseTLVArray(ref rtFile, fileParseOffset, bytesToParse, TLVTag_L, TLVValue_L, allowedTLVTags, out dataTLV);

                                        foreach (TLV entry in dataTLV.Where(e => e.Tag.Equals("BINF")))
                                        {
                                            try
                                            {
                                                //Read back APIndex and the corresponding data
                                                ushort koka_id = BitConverter.ToUInt16(entry.Value, 0);
                                                // Entries whose index matches no imported module are
                                                // ignored.
                                                APModule apModule = importedApNetwork.APList.FirstOrDefault(f => f.APIndex == koka_id);
                                                if (apModule != null)
                                                {
                                                    APBasicInformation apInfo = default;
                                                    // Value layout: bytes 0 and 1 are the AP index,
                                                    // bytes 2 to 105 are the 104-byte APBasicInformation
                                                    // struct, and bytes 106 to 135 are a 30-byte UTF-8
                                                    // stack version padded with NULs.
                                                    apInfo = (APBasicInformation)GenHelpers.ByteArrayToStructure(entry.Value.Skip(2).Take(104).ToArray(), apInfo);
                                                    // Builds the revision as "v" plus major, minor and
                                                    // patch joined by dots; for example, 1, 2 and 3 give
                                                    // "v1.2.3".
                                                    apModule.SWRevision = $"v{apInfo.moduleIdentification.revisionData.firmware_version_major}.{apInfo.moduleIdentification.revisionData.firmware_version_minor}.{apInfo.moduleIdentification.revisionData.firmware_version_patch}";
                                                    apModule.HWVersion = apInfo.moduleIdentification.revisionData.hardware_version;
                                                    // A value shorter than 136 bytes makes this throw.
                                                    // The catch skips the rest of the entry, but the
                                                    // revision and hardware version set above stay on
                                                    // the module.
                                                    apModule.APStackVersion = System.Text.Encoding.UTF8.GetString(entry.Value, 106, 30).TrimEnd('\0');
                                                    apModule.ProductKey = apInfo.moduleIdentification.revisionData.product_key;
                                                    apModule.SerialNumber = apInfo.moduleIdentification.revisionData.fieldbus_serial_number;
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }
                            }

                            //Extract and import topology file if available
                            importedApNetwork.TopologySvgPage = new Uri("about:blank");
                            // Same SVG and debug handling as the .aptez branch, but the page is
                            // reset to about:blank first, because this branch has no configuration
                            // step that sets it.
                            var stopoEntry = archive.GetEntry("ap_topology.svg");
                            if (stopoEntry != null)
                            {
                                stopoEntry.ExtractToFile($"{Path.GetTempPath()}AP_Tool\\\\{string.Format("ap_topology_{0:D3}.svg", importedApNetwork.InstanceNumber)}", true);
                                importedApNetwork.TopologySvgPage = new Uri($"file://" + Path.GetTempPath() + "AP_Tool\\" + string.Format("ap_topology_{0:D3}.svg", importedApNetwork.InstanceNumber));
                            }

                            //Extract debug file if it exists
                            var debugFile = archive.GetEntry("debug.htm");
                            if (debugFile != null)
                            {
                                debugFile.ExtractToFile($"{Path.GetTempPath()}AP_Tool\\\\{string.Format("debug_{0:D3}.htm", importedApNetwork.InstanceNumber)}", true);
                                importedApNetwork.DebugPage = $"file://" + Path.GetTempPath() + "AP_Tool\\" + string.Format("debug_{0:D3}.htm", importedApNetwork.InstanceNumber);
                            }
                            else
                            {
                                importedApNetwork.DebugPage = $"file://";
                            }
                        }
                    }
                }
                else if (exportFilePath.EndsWith(".json"))
                {
                    //Older version of this tool - just import as topology and ignore the exchange of logging files
                    toolVersion = "Different Export (topology file only)";
                    string error = "";
                    Topology_Handler myTopo = new Topology_Handler();

                    // get the topology object config
                    object? topologyConfig = null;
                    int topologyVersion = -1;

                    // The topology is read straight from disk; no logs, traces, device information
                    // or images are handled for this format, and the parser's error text is not
                    // checked.
                    myTopo.ReadTopologyFile(exportFilePath, out topologyConfig, out topologyVersion, out error);

                    //convert json to config
                    if (topologyConfig != null)
                    {
                        if (topologyVersion < 2 && topologyVersion >= 0)
                        {
                            //APModule list to fill
                            List<APModule> tempAPModuleList = new List<APModule>();

                            APTopology_v1 tmpAPTopologyConfig = (APTopology_v1)topologyConfig;

                            if (importedApNetwork.GetTopology(tmpAPTopologyConfig, ref tempAPModuleList) == 0)
                            {
                                importedApNetwork.APList = new ObservableCollection<APModule>(tempAPModuleList);
                            }
                        }
                        else if (topologyVersion >= 2)
                        {
                            //APModule list to fill
                            List<APModule> tempAPModuleList = new List<APModule>();

                            APTopology_v2 tmpAPTopologyConfig = (APTopology_v2)topologyConfig;

                            if (importedApNetwork.GetTopology(tmpAPTopologyConfig, ref tempAPModuleList) == 0)
                            {
                                importedApNetwork.APList = new ObservableCollection<APModule>(tempAPModuleList);
                            }
                            // Neighbors are resolved on the temporary list after APList has been
                            // built, and they run even when GetTopology did not return 0.
                            importedApNetwork.GetNeighbors(tmpAPTopologyConfig, ref tempAPModuleList);
                        }
                    }
                }
                else
                {
                    // Fallback for every other extension: the file is deserialized as plain XML.
                    // It is not cleaned of invalid characters and hidden processing units are not
                    // resolved, unlike the .aptez path.
                    using (StreamReader fileReader = new StreamReader(exportFilePath))
                    {
                        configuration = serializer.Deserialize(fileReader) as Configuration;
                        // A file that deserializes to something other than a Configuration yields
                        // null here, and the resulting exception is reported through the outer
                        // catch.
                        importedApNetwork.APList = new ObservableCollection<APModule>(configuration.APSystem);
                        importedApNetwork.APIndexMaster = configuration.APIndexMaster;
                        toolVersion = configuration.APToolVersion;
                        try
                        {
                            importedApNetwork.UsedIPAddress = IPAddress.Parse(configuration.IPAddress);
                        }
                        catch { }

                        if (configuration.APDiagTrace != null)
                            importedApNetwork.DiagnosisTrace = new ObservableCollection<APDiagnosticTraceEntry>(configuration.APDiagTrace);
                        if (configuration.APHistoryTrace != null)
                            importedApNetwork.DiagnosisHistoryTrace = new ObservableCollection<APDiagnosticTraceEntry>(configuration.APHistoryTrace);
                        
                        importedApNetwork.UpdateImagePathsTypes();
                    }
                }

                // An ENGT client is created only when an address was parsed from an XML
                // configuration or was already present on the view model.
                if(importedApNetwork.UsedIPAddress != null)
                    importedApNetwork.ENGPClient = new ENGTClientv2(importedApNetwork.UsedIPAddress.ToString());

                // When APList is null the code skips to the final return, and null is returned
                // instead of the network.
                if (importedApNetwork.APList != null)
                {
                    //Link AP Index to modules
                    foreach (APModule module in importedApNetwork.APList)
                    {
                        // Each module gets a back reference to this network, and each of its
                        // IO-Link devices a reference to its module. UpdateCRC runs only after all
                        // links are set.
                        module.SetAPNetworkModel(importedApNetwork);
                        foreach (IOLDevice iolPd in module.IOLDeviceList)
                        {
                            iolPd.APModuleRef = module;
                        }
                    }
                    importedApNetwork.UpdateCRC();
                    return importedApNetwork;
                }
            }
            catch (Exception e)
            {
                // Walks to the innermost exception, so the logged output and the new message
                // describe the root cause rather than a wrapper.
                for (; e.InnerException != null; e = e.InnerException) ;
                Console.WriteLine(e.ToString());
                Console.WriteLine(e.GetBaseException().ToString());
                // Every failure, including configuration or topology errors, is reported with this
                // same log-data wording.
                throw new ImportFailedException($"Failed to import log data. Exception: {e.Message}.");
            }

            // Reached only when APList is null after a branch finished without throwing.
            return null;
        }
        /// <summary>
        /// Maps one hex character to its value by ASCII code. '0' to '9' (48 to 57) subtract 48;
        /// below 97 (upper case) subtract 55, so 'F' (70) gives 15; from 97 on (lower case)
        /// subtract 87, so 'b' (98) gives 11. Other characters are not rejected and give values
        /// outside 0 to 15.
        /// </summary>
        private static int GetHexVal(char hex)
        {
            int val = (int)hex;
            return val - (val < 58 ? 48 : (val < 97 ? 55 : 87));
        }
    }
}
