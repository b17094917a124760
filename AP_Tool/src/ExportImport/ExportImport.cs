/*
 * Saves the AP network state held by an APNetworkViewModel either as a plain XML configuration or
 * as a zip archive for analysis. ExportAPNetworkConfiguration first copies modules, master index,
 * IP address, diagnosis traces and log settings into a Configuration object for XmlSerializer. A
 * name ending in ".apte" receives that XML and the method returns. Any other name becomes a zip
 * holding a text summary, the application log, the XML staged in the temp folder, optional
 * topology and stream log files, and data read from the master module over HTTP or the ENGT
 * client. Problems are logged through the view model rather than thrown.
 */
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using AP_Tool.ViewModels;
using ENGPv2_Handling;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using static AP_Tool.Helper.GenericHelpers;

namespace AP_Tool.ExportImport
{
    /// <summary>
    /// Custom exception for export failures.
    /// </summary>
    public class ExportFailedException : Exception
    {
        /// <summary>
        /// Carries only a message to the base Exception; ExportAPNetworkConfiguration below reports
        /// its failures through log entries instead of throwing this.
        /// </summary>
        public ExportFailedException(string message) : base(message) { }
    }

    /// <summary>
    /// Provides methods for exporting configuration data to an .apte file and zipping logs (.aptl) with syslog information.
    /// </summary>
    public static class ExportAPNetwork
    {
        /// <summary>
        /// Exports the AP network configuration to XML and compresses configuration + logs into a zip archive.
        /// </summary>
        /// <param name="APNetworkModel">AP network view model providing configuration and logging helpers.</param>
        /// <param name="exportFileName">Destination file path (.apte).</param>
        /// <param name="logFilePath">Optional path of the earlier written stream log file (.aptl).</param>
        /// <param name="xGoldenDevice">Indicates whether the export was triggered via xGolden device action.</param>
        public static void ExportAPNetworkConfiguration(APNetworkViewModel APNetworkModel, string exportFileName, string logFilePath = "", bool xGoldenDevice = false)
        {
            //Wrapper for serializing configuration 
            Configuration ProgramConfiguration = new Configuration();

            // The same serializer instance writes either the final .apte file or the temporary
            // copy that is later packed into the zip.
            XmlSerializer serializer = new XmlSerializer(typeof(Configuration));

            //Adding additional information to configuration wrapper
            ProgramConfiguration.APToolVersion = APNetworkModel.AssemblyVersion;
            // ToList builds a new list from the current modules, so later additions to or removals
            // from APList do not change what is serialized here.
            ProgramConfiguration.APSystem = APNetworkModel.APList.ToList<APModule>();
            ProgramConfiguration.APIndexMaster = APNetworkModel.APIndexMaster;
            // The IP address is stored in its string form because the wrapper holds it as text.
            ProgramConfiguration.IPAddress = APNetworkModel.UsedIPAddress.ToString();
            ProgramConfiguration.APDiagTrace = APNetworkModel.DiagnosisTrace.ToList<APDiagnosticTraceEntry>();
            ProgramConfiguration.LogSettings = new LogSettings(APNetworkModel.AnalysisDuration, APNetworkModel.CrcLogDuration, APNetworkModel.CrcLogtime, APNetworkModel.PDLogging, (Int32)APNetworkModel.LimitErrorSystemAnalysis);



            // The history trace is optional; when it is null, APHistoryTrace keeps whatever value
            // the Configuration constructor gave it.
            if (APNetworkModel.DiagnosisHistoryTrace != null)
            {
                ProgramConfiguration.APHistoryTrace = APNetworkModel.DiagnosisHistoryTrace.ToList<APDiagnosticTraceEntry>();
            }
            //Try to export xml file with given name
            try
            {
                // Creates the target folder when it does not exist yet, so a new path chosen for
                // the export can be written; a null directory (a root path) skips this step.
                string? dir = Path.GetDirectoryName(exportFileName);
                if (dir != null && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                // The extension decides the output: a name ending in ".apte" (case-sensitive
                // check) gets only the XML and the method returns, so none of the archive steps
                // below run for it.
                if (exportFileName.EndsWith(".apte"))
                {
                    //Save xml to selected path
                    StreamWriter writer = new StreamWriter(exportFileName);
                    serializer.Serialize(writer, ProgramConfiguration);
                    writer.Close();

                    //Create log entry
                    APNetworkModel.CreateLogEntry(LogLevel.Info, "Configuration saved under : " + exportFileName);
                    return;
                }
                else
                {
                    //Save xml to temp path
                    StreamWriter writer = new StreamWriter(Path.GetTempPath() + "AP_Tool\\configuration.apte");
                    // For any other name the XML is staged as configuration.apte in the AP_Tool
                    // folder under the temp path; the archive step below packs that file and then
                    // deletes it.
                    serializer.Serialize(writer, ProgramConfiguration);
                    writer.Close();
                }
            }
            //Catch exception
            catch (Exception e)
            {
                // A failure in either branch is logged, not rethrown, and execution then falls
                // through to the archive creation below.
                APNetworkModel.CreateLogEntry(LogLevel.Error, "Exception occured at OnSave method: " + e.Message);

                // InnerException may be null; the null-conditional then yields null, which
                // concatenates as empty text.
                APNetworkModel.CreateLogEntry(LogLevel.Error, "Inner exception: " + e.InnerException?.Message);
            }


            // Create log archive
            string _filename = exportFileName;

            // ZipArchiveMode.Create fails when the file already exists, so any earlier file with
            // the export name is removed first.
            if (File.Exists(_filename))
            {
                File.Delete(_filename);
            }

            // Every entry below goes into this one archive, which is written out when the using
            // block disposes it.
            using (ZipArchive zip = ZipFile.Open(_filename, ZipArchiveMode.Create))
            {
                var zip_entry = zip.CreateEntry("configuration.txt");


                //Write detailed configuration into text file
                string Configuration = "--- AP Configuration ---" + "\r\n";

                // Each module contributes a block with its identity fields and three CRC failure
                // counters; CRCFailures must hold at least three entries for the indexing below.
                foreach (var item in APNetworkModel.APList)
                {
                    Configuration = Configuration + "AP-Module " + item.APIndex.ToString() + ":\r\n"
                                                  + "  Modulecode: " + item.ModuleCode.ToString() + "\r\n"
                                                  + "  Type: " + item.Type + "\r\n"
                                                  + "  Serial Number: " + item.SerialNumber.ToString() + "\r\n"
                                                  + "  Software Revision: " + item.SWRevision + "\r\n"
                                                  + "  Hardware Revision: " + item.HWVersion.ToString() + "\r\n"
                                                  + "  AP Stack Version: " + item.APStackVersion + "\r\n"
                                                  + "  Product Key: " + item.ProductKey + "\r\n"
                                                  + "  CRC Failures: " + item.CRCFailures[0].ToString() + ", "
                                                  + item.CRCFailures[1].ToString() + ", "
                                                  + item.CRCFailures[2].ToString() + "\r\n\r\n";
                }

                //Write configuration into file
                using (var writer = new StreamWriter(zip_entry.Open()))
                {
                    // The whole summary is built in memory first and written in a single call to
                    // the configuration.txt entry.
                    writer.Write(Configuration);
                }

                //Create zip from text archive
                var LogFile = zip.CreateEntry("AP_Tool.log");

                using (var log_writer = new StreamWriter(LogFile.Open()))
                {
                    // The AP_Tool.log entry receives the text returned by GetTextFlowDocument on
                    // the view model.
                    log_writer.Write(APNetworkModel.GetTextFlowDocument());
                }


                //Create zip from ap parameter file
                zip.CreateEntryFromFile(Path.GetTempPath() + "AP_Tool\\configuration.apte", "configuration.apte");

                // The staged XML is deleted once it is inside the archive, so the temp folder does
                // not keep a copy.
                File.Delete(Path.GetTempPath() + "AP_Tool\\configuration.apte");

                // The topology file name carries the instance number padded to three digits, e.g.
                // instance 7 looks for topology_007.json; inside the zip it is always named
                // topology.json.
                if (File.Exists(Path.GetTempPath() + "AP_Tool\\" + String.Format("topology_{0:D3}.json", APNetworkModel.InstanceNumber)))
                {
                    zip.CreateEntryFromFile(Path.GetTempPath() + "AP_Tool\\" + String.Format("topology_{0:D3}.json", APNetworkModel.InstanceNumber), "topology.json");
                }

                // The SVG page is packed only when its local path points to an existing file.
                if (File.Exists(APNetworkModel.TopologySvgPage.LocalPath))
                {
                    zip.CreateEntryFromFile(APNetworkModel.TopologySvgPage.LocalPath, "ap_topology.svg");
                }

                // create zip entry with aptl log
                if (logFilePath != "" && File.Exists(logFilePath))
                {
                    // The stream log is included only when a non-empty path was passed and the
                    // file exists, and is stored as system_analysis.aptl.
                    zip.CreateEntryFromFile(logFilePath, "system_analysis.aptl");
                }

                // All device-specific steps sit in this try: if the master lookup or a step
                // outside the inner handlers throws, a warning is logged and the remaining device
                // data, including the xGoldenDevice syslog, is skipped.
                try
                {
                    // The master is the module whose APIndex equals APIndexMaster; its module code
                    // selects how device data is fetched below.
                    int modulecode = APNetworkModel.APList.FirstOrDefault(p => p.APIndex == APNetworkModel.APIndexMaster).ModuleCode;
                    switch (modulecode)
                    {
                        // These four module codes provide HTML pages; each page is requested from
                        // the master address and handed with its new entry to
                        // WriteHttpToZipArchive.
                        case 8321:
                        case 12417:
                        case 12418:
                        case 12419:
                            try
                            {
                                var ap_debug = zip.CreateEntry("debug.htm");
                                WriteHttpToZipArchive(ref ap_debug, "http://" + APNetworkModel.APMasterAddress.ToString() + "/debug.htm");
                                var ap_report = zip.CreateEntry("report.htm");
                                WriteHttpToZipArchive(ref ap_report, "http://" + APNetworkModel.APMasterAddress.ToString() + "/report.htm");
                                var ap_syslog = zip.CreateEntry("syslog.htm");
                                WriteHttpToZipArchive(ref ap_syslog, "http://" + APNetworkModel.APMasterAddress.ToString() + "/syslog.htm");
                            }
                            catch (Exception ex)
                            {
                                // A failed request ends the remaining requests of this group,
                                // while the entries created so far stay in the archive.
                                APNetworkModel.CreateLogEntry(LogLevel.Warning, "Failed to get web information: " + ex.Message);
                            }
                            break;
                        // These two module codes are read through cgi-bin paths, giving debug
                        // output and a JSON system diagnosis instead of the HTML pages.
                        case 8323:
                        case 12421:
                            try
                            {
                                var ap_debug = zip.CreateEntry("debug.htm");
                                WriteHttpToZipArchive(ref ap_debug, "http://" + APNetworkModel.APMasterAddress.ToString() + "/cgi-bin/ap-debug");
                                var ap_diagnosis = zip.CreateEntry("diagnosis.json");
                                WriteHttpToZipArchive(ref ap_diagnosis, "http://" + APNetworkModel.APMasterAddress.ToString() + "/cgi-bin/system-diagnosis-json");
                                // The emergency syslog is requested only while the view model
                                // reports EmergencyOperation.
                                if (APNetworkModel.EmergencyOperation == true)
                                {
                                    var ap_syslog = zip.CreateEntry("syslog_emergency.txt");
                                    WriteHttpToZipArchive(ref ap_syslog, "http://" + APNetworkModel.APMasterAddress.ToString() + "/crash/syslog_emergency.txt");
                                }
                            }
                            catch (Exception ex)
                            {
                                APNetworkModel.CreateLogEntry(LogLevel.Warning, "Failed to get web information: " + ex.Message);
                            }
                            break;
                        // Any other module code reads the syslog through the ENGT client: Init
                        // must return 0 before ReadAPFile is called, and Close follows only a
                        // successful Init.
                        default:
                            Byte[] syslog = null;
                            string errorDescription = "";
                            CertificationInfo certificationInfo = default;
                            
                            try
                            {
                                // A non-zero result from Init is logged as a warning and no read
                                // is attempted.
                                if (APNetworkModel.ENGPClient.Init(false, ref errorDescription, APNetworkModel.ENGTOption, ref certificationInfo) != 0)
                                {
                                    APNetworkModel.CreateLogEntry(LogLevel.Warning, "Failed to initialize ENGT connection.");
                                }
                                else
                                {
                                    //Read syslog
                                    if (APNetworkModel.ENGPClient.ReadAPFile(APNetworkModel.APIndexMaster, 99, out syslog, out errorDescription, false, default) == 0)
                                    {
                                        // A null or empty buffer adds no syslog.log entry to the
                                        // archive.
                                        if (syslog != null && syslog.Length > 0)
                                        {
                                            // Filer 0x00 values from byte array
                                            syslog = syslog.Where(e => e != 0x00).ToArray();

                                            // Zero bytes were removed just above, so the decoded
                                            // text has no embedded NUL characters; a buffer of
                                            // 'A', 0, 'B' becomes "AB".
                                            var file = zip.CreateEntry("syslog.log");
                                            using (var stream = file.Open())
                                            {
                                                // leaveOpen keeps the entry stream open after the
                                                // writer is disposed, so the Flush on it below is
                                                // valid; the outer using then closes it.
                                                using (var writer = new StreamWriter(stream, Encoding.UTF8, leaveOpen: true))
                                                {
                                                    string logString = System.Text.Encoding.UTF8.GetString(syslog);
                                                    writer.Write(logString.TrimEnd('\0'));
                                                }
                                                stream.Flush();
                                            }
                                        }
                                    }

                                    // Close pairs with the successful Init above; the
                                    // xGoldenDevice block below opens its own connection with a
                                    // fresh Init.
                                    APNetworkModel.ENGPClient.Close();
                                }
                            }
                            catch{}
                            // Exceptions from the ENGT calls are swallowed here, so a failed read
                            // leaves neither a syslog entry nor a log message.
                            break;
                        }

                        // With xGoldenDevice set, a second syslog is read from index 0 instead of
                        // APIndexMaster and stored as syslog_gd.log; this runs after the switch,
                        // whichever branch was taken.
                        if (xGoldenDevice == true)
                        {
                            //Read system syslog at index 0, because it was given by xGolden

                            Byte[] syslogXG = null;
                            string errorDescriptionXG = "";
                            CertificationInfo certificationInfoXG = default;
                            // Same Init, ReadAPFile and Close sequence as the default branch, but
                            // without its own try, so an exception here reaches the outer catch
                            // and logs the device-not-found warning.
                            if (APNetworkModel.ENGPClient.Init(false, ref errorDescriptionXG, APNetworkModel.ENGTOption, ref certificationInfoXG) != 0)
                            {
                                APNetworkModel.CreateLogEntry(LogLevel.Warning, "Failed to initialize ENGT connection.");
                            }
                            else
                            {
                                //Read syslog
                                if (APNetworkModel.ENGPClient.ReadAPFile(0, 99, out syslogXG, out errorDescriptionXG, false, default) == 0)
                                {
                                    if (syslogXG != null && syslogXG.Length > 0)
                                    {
                                        // Filer 0x00 values from byte array
                                        syslogXG = syslogXG.Where(e => e != 0x00).ToArray();

                                        // The buffer is filtered and decoded exactly as for
                                        // syslog.log above, only under a different entry name.
                                        var file = zip.CreateEntry("syslog_gd.log");
                                        using (var stream = file.Open())
                                        {
                                            using (var writer = new StreamWriter(stream, Encoding.UTF8, leaveOpen: true))
                                            {
                                                string logString = System.Text.Encoding.UTF8.GetString(syslogXG);
                                                writer.Write(logString.TrimEnd('\0'));
                                            }
                                            stream.Flush();
                                        }
                                    }
                                }

                                APNetworkModel.ENGPClient.Close();
                            }
                        }
                    }
                    catch
                    {
                        // This warning is written for any exception that escapes the block above,
                        // not only when no master module matches.
                        APNetworkModel.CreateLogEntry(LogLevel.Warning, "AP Main Device not found for export.");
                    }

                //Create log entry
                APNetworkModel.CreateLogEntry(LogLevel.Info, "Configuration saved under : " + exportFileName);
                }
        }

    }
}
