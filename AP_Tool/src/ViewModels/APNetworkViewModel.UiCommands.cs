/*
 * Holds the view model's UI commands; [RelayCommand] on a method generates a command property
 * named after it for the view to bind. Most commands only set or flip a bound flag that opens,
 * closes or toggles a panel, popup or mode. Two commands talk to the device after opening the
 * client with Init. SaveActualParameters reads each module's parameter description, decompresses
 * and parses it, reads every listed parameter instance and writes one semicolon-separated CSV per
 * module to the temp AP_Tool folder. CableLength reads the master's network blob, parses it as a
 * version 1 or version 2 topology and writes cable lengths into DistancesLogic of modules that are
 * next to each other in APList; a second call resets those values.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zallevia.DialogService;
using Zallevia.CustomWindow;
using Zallevia.CustomControls;
using System.Windows.Controls;
using System.Text.Json;
using System.Threading;
using System.Drawing;
using Newtonsoft.Json;
using System.IO;
using CommunityToolkit.Mvvm.Input;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Windows.Documents;
using System.ComponentModel;
using System.Net.Sockets;
using System.Windows;
using ENGPv2_Handling;
using Json_Handling;
using AP_Tool.ObjectModels;
using System.Windows.Shapes;
using System.Windows.Forms;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Security.AccessControl;
using System.Windows.Resources;
using Path = System.IO.Path;
using Zallevia.Theme;
using System.Security.Policy;
using Zallevia.Parameter.Views;
using static System.Net.Mime.MediaTypeNames;
using Microsoft.Win32;
using System.Windows.Media.Animation;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Windows.Media.Effects;

namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
        /// <summary>
        /// Exports the live parameter values of every module in APList to CSV files. A null
        /// ENGPClient makes it a no-op. For each module it reads the OPERATING_PARAMETERS file,
        /// decompresses it into tmpFile, parses it as APDD and then reads each parameter instance
        /// from the device. A failure at any of these steps is logged and the loop moves on to the
        /// next module, so one bad module does not stop the others.
        /// </summary>
        [RelayCommand]
        public void SaveActualParameters()
        {
            if (ENGPClient == null) return;

            // Online is cleared and the calling thread pauses 300 ms before Init opens the
            // adapter. Nothing in this method sets Online back to true.
            if (Online)
            {
                Online = false;
                Thread.Sleep(300);
            }

            string error = "";
            // A non-zero result from Init means there is no connection, and the method returns
            // before touching any module. certificationInfo is passed by ref, so Init may update
            // it.
            if (ENGPClient.Init(DevMode, ref error, ENGTOption, ref certificationInfo) != 0)
            {
                CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + error);
                return;
            }

            foreach (var item in APList)
            {
                // Every module uses the same temp path, so each iteration overwrites the previous
                // module's file. WriteAllBytes needs the AP_Tool folder under the temp path to
                // already exist.
                string tmpFile = Path.GetTempPath() + "AP_Tool\\temp_apdd.json";
                byte[] apparam_data = null;
                if (_engpclient.ReadAPFile(item.APIndex, (ushort)APDD_HANDLE.OPERATING_PARAMETERS, out apparam_data, out error) != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read APPD File for module " + item.Type + "with index " + item.APIndex + "." + error);
                    continue;
                }

                // UseEngt set to 2 selects in-process decompression through DecompressFile. Any
                // other value writes the raw bytes and runs the bundled bcl-1.exe instead.
                if (UseEngt == 2) //Use Libengp
                {
                    byte[] decomp_data = null;
                    if (_engpclient.DecompressFile(apparam_data, (uint)apparam_data.Length, ref decomp_data, ref error) != 0)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to decompress AP File " + ENGP_FileID + ". " + error);
                        continue;
                    }
                    // If DecompressFile succeeds but leaves decomp_data null, nothing is written,
                    // and the parse below reads whatever tmpFile already holds.
                    if (decomp_data != null)
                        File.WriteAllBytes(tmpFile, decomp_data);
                }
                else
                {
                    if (apparam_data != null)
                        File.WriteAllBytes(tmpFile, apparam_data);

                    ProcessStartInfo start = new ProcessStartInfo();
                    start.RedirectStandardOutput = true;
                    start.UseShellExecute = false;
                    start.CreateNoWindow = true;
                    start.FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"Fileservice\bcl-1.exe");
                    start.WindowStyle = ProcessWindowStyle.Hidden;
                    // Input and output are both tmpFile, so the tool's output replaces the raw
                    // bytes in place, and that file is what gets parsed below.
                    start.Arguments = "d \"" + tmpFile + "\" \"" + tmpFile + "\"";
                    try
                    {
                        using (var process = Process.Start(start))
                        {
                            process.PriorityClass = ProcessPriorityClass.RealTime;
                            // Reading standard output to its end before WaitForExit drains the
                            // redirected pipe, so the child cannot stall on a full output buffer.
                            // WaitForExit then waits up to 100 seconds, and its return value is
                            // not checked.
                            process.StandardOutput.ReadToEnd();
                            process.WaitForExit(100000);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from starting or waiting on the tool skips this module.
                        CreateLogEntry(LogLevel.Error, "Failed to decompress APDD File." + ex.Message);
                        continue;
                    }
                }

                APDD_Handler apdd_handler = new APDD_Handler(false);
                APDD apdd = new APDD();
                // The parsed description lists which parameters exist and how many instances each
                // one has. The loop below uses it to drive the per-instance device reads.
                if (apdd_handler.ReadAPDDFile(tmpFile, out apdd, out error) != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to parse APDD File.");
                    continue;
                }

                List<APParameter> capturedValues = new List<APParameter>();
                // Iterate through all read parameters and set up the csv file
                foreach (var param in apdd.basic.Parameters.ParameterList)
                {
                    if (param.ParameterId == (long)APParameters.Health || param.ParameterId == (long)APParameters.Security)
                        continue; // Dont read health parameter for manka module because it is big and deep nested array.

                    // Instances run from FirstIndex through FirstIndex + NumberOfInstances - 1.
                    // With FirstIndex 1 and 3 instances, y takes 1, 2 and 3. A count of 0 reads
                    // nothing.
                    for (int y = param.ParameterInstances.FirstIndex; y < param.ParameterInstances.FirstIndex + param.ParameterInstances.NumberOfInstances; y++)
                    {
                        byte[] data = null;
                        // A failed read is skipped without a log entry, unlike the empty-result
                        // case below.
                        if (ENGPClient.ReadAPParameter(item.APIndex, (uint)param.ParameterId, (ushort)y, ref data, ref error) != 0)
                            continue;

                        if (data.Count() == 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Data array contains no bytes. Check parameter:" + param.ParameterId);
                            continue;
                        }

                        object val = null;

                        string captured_value_hex = "0x";

                        // Bytes are appended in reverse, so little-endian data prints with the
                        // most significant byte first. For example, data {0x34, 0x12} gives
                        // "0x1234", which BitConverter below reads as 4660 on a little-endian
                        // machine.
                        foreach (byte b in data.Reverse())
                        {
                            captured_value_hex += b.ToString("X2");
                        }

                        // ArraySize 0 and 1 are both treated as a single value decoded from the
                        // start of data, and any further bytes are ignored. CHAR is the exception:
                        // it decodes the whole buffer as UTF-8.
                        if (param.DataDefinition.ArraySize == 1 || param.DataDefinition.ArraySize == 0)
                        {
                            switch (param.DataDefinition.DataType)
                            {
                                case "UINT8":
                                    val = data[0];
                                    break;
                                case "INT16":
                                    val = BitConverter.ToInt16(data, 0);
                                    break;
                                case "INT32":
                                    val = BitConverter.ToInt32(data, 0);
                                    break;
                                case "INT64":
                                    val = BitConverter.ToInt64(data, 0);
                                    break;
                                case "UINT16":
                                    val = BitConverter.ToUInt16(data, 0);
                                    break;
                                case "UINT32":
                                    val = BitConverter.ToUInt32(data, 0);
                                    break;
                                case "UINT64":
                                    val = BitConverter.ToUInt64(data, 0);
                                    break;
                                case "CHAR":
                                    val = Encoding.UTF8.GetString(data, 0, data.Count());
                                    break;
                                case "BOOL":
                                    val = Convert.ToBoolean(data[0]);
                                    break;
                                case "ENUM_ID":
                                    // For ENUM_ID, the byte count sets the width: 1, 2 or 4 bytes
                                    // give a byte, ushort or uint. Any other length leaves val
                                    // null, which is logged below as "Value is null".
                                    switch (data.Count())
                                    {
                                        case 1:
                                            val = data[0]; break;
                                        case 2:
                                            val = BitConverter.ToUInt16(data, 0);
                                            break;
                                        case 4:
                                            val = BitConverter.ToUInt32(data, 0);
                                            break;
                                    }
                                    break;
                                default:
                                    // An unknown type also leaves val null, so the parameter gets
                                    // this entry and the null entry below.
                                    CreateLogEntry(LogLevel.Error, "Unknown datatype for parameter export. DataType:" + param.DataDefinition.DataType);
                                    break;
                            }
                        }
                        else
                        {
                            // Arrays are rendered as a brace-wrapped, space-separated string.
                            // Element i is read at offset i times the element width, so UINT16
                            // with ArraySize 2 and data {1, 0, 2, 0} gives "{1 2}". data must hold
                            // at least ArraySize elements, or BitConverter throws.
                            switch (param.DataDefinition.DataType)
                            {
                                case "UINT8":
                                    val = "{";
                                    for (int i = 0; i < param.DataDefinition.ArraySize; i++)
                                    {
                                        val += data[i] + " ";
                                    }
                                    // TrimEnd drops the trailing space left by the last element
                                    // before the closing brace is added.
                                    val = val.ToString().TrimEnd() + "}";
                                    break;
                                case "UINT16":
                                    val = "{";
                                    for (int i = 0; i < param.DataDefinition.ArraySize; i++)
                                    {
                                        val += BitConverter.ToUInt16(data, i * 2) + " ";
                                    }
                                    val = val.ToString().TrimEnd() + "}";
                                    break;
                                case "UINT32":
                                    val = "{";
                                    for (int i = 0; i < param.DataDefinition.ArraySize; i++)
                                    {
                                        val += BitConverter.ToUInt32(data, i * 4) + " ";
                                    }
                                    val = val.ToString().TrimEnd() + "}";
                                    break;
                                case "UINT64":
                                    val = "{";
                                    for (int i = 0; i < param.DataDefinition.ArraySize; i++)
                                    {
                                        val += BitConverter.ToUInt64(data, i * 8) + " ";
                                    }
                                    val = val.ToString().TrimEnd() + "}";
                                    break;
                                case "INT16":
                                    val = "{";
                                    for (int i = 0; i < param.DataDefinition.ArraySize; i++)
                                    {
                                        val += BitConverter.ToInt16(data, i * 2) + " ";
                                    }
                                    val = val.ToString().TrimEnd() + "}";
                                    break;
                                case "INT32":
                                    val = "{";
                                    for (int i = 0; i < param.DataDefinition.ArraySize; i++)
                                    {
                                        val += BitConverter.ToInt32(data, i * 4) + " ";
                                    }
                                    val = val.ToString().TrimEnd() + "}";
                                    break;
                                case "INT64":
                                    val = "{";
                                    for (int i = 0; i < param.DataDefinition.ArraySize; i++)
                                    {
                                        val += BitConverter.ToInt64(data, i * 8) + " ";
                                    }
                                    val = val.ToString().TrimEnd() + "}";
                                    break;
                                case "CHAR":
                                    // CHAR arrays are decoded as one UTF-8 string instead of an
                                    // element list.
                                    val = Encoding.UTF8.GetString(data, 0, data.Count());
                                    break;
                                case "ENUM_ID":
                                    val = "{";
                                    // ENUM_ID arrays list every byte of data, ignoring ArraySize
                                    // and any element width.
                                    foreach (var d in data)
                                    {
                                        val += d + " ";
                                    }
                                    val = val.ToString().TrimEnd() + "}";
                                    break;
                                case "BOOL":
                                    val = "{";
                                    for (int i = 0; i < param.DataDefinition.ArraySize; i++)
                                    {
                                        val += Convert.ToBoolean(data[i]) + " ";
                                    }
                                    val = val.ToString().TrimEnd() + "}";
                                    break;
                                default:
                                    CreateLogEntry(LogLevel.Error, "Unknown datatype for parameter export. DataType:" + param.DataDefinition.DataType);
                                    break;
                            }
                        }

                        // Only non-null values reach the CSV. The hex string keeps the raw bytes
                        // next to the decoded value.
                        if (val != null)
                            capturedValues.Add(new APParameter(new APParameterId((uint)param.ParameterId, param.DataDefinition.Name), y, param.DataDefinition.DataType, val, captured_value_hex, param.ParameterInstances.Type));
                        else
                            CreateLogEntry(LogLevel.Error, "Value is null. Check parameter:" + param.ParameterId);
                    }
                }

                // The file name combines module type, AP index and a month-to-second timestamp.
                // Two exports of the same module within the same second therefore write to one
                // file, and the later one overwrites the earlier.
                var capturedParametersPath = Path.GetTempPath() + "AP_Tool\\" + item.Type.ToString() + "_" + item.APIndex + "_Parameters_" + DateTime.Now.ToString("MMddHHmmss") + ".csv";

                // Each captured value becomes one row, in the order its parameters and instances
                // were read.
                string csv = "ParamId;ParamName;Instance;DataType;Value;HexValue" + Environment.NewLine;

                foreach (var cv in capturedValues)
                {
                    csv += cv.ID.ID + ";" + cv.ID.Description + ";" + cv.Instance + ";" + cv.DataType + ";" + cv.Value + ";" + cv.HexValue + Environment.NewLine;
                }

                // One file is written per module that got this far, even when no values were
                // captured, which gives a header-only file.
                File.WriteAllText(capturedParametersPath, csv);
            }

            // Close is reached after all modules have been handled, including those skipped after
            // errors.
            ENGPClient.Close();
        }

        [RelayCommand]
        private void CloseType2InfoBox()
        {
            xSafetyType2InfoCollapsed = false;
        }

        [RelayCommand]
        private void CloseLogPopup()
        {
            xDataAnalysisInfoCollapsed = true;
        }

        [RelayCommand]
        private void Closel5xPopup()
        {
            xl5xExportOpen = false;
        }

        /// <summary>
        /// Works in two steps. While HealthAnalysisStatus is true, a call only turns it off and
        /// leaves the popup open. A call with it already off collapses the popup.
        /// </summary>
        [RelayCommand]
        private void CloseHealthAnalysisPopup()
        {
            if (HealthAnalysisStatus)
            {
                HealthAnalysisStatus = false;
                return;
            }
            xHealthAnalysisInfoCollapsed = true;
        }

        /// <summary>
        /// Each of the three settings commands flips its own open flag, so the same command both
        /// opens and closes its panel.
        /// </summary>
        [RelayCommand]
        private void APErrorSettings()
        {
            APErrorSettingsOpen = !APErrorSettingsOpen;
        }

        [RelayCommand]
        private void APImportSettings()
        {
            APImportSettingsOpen = !APImportSettingsOpen;
        }

        [RelayCommand]
        private void APAnalysisSettings()
        {
            APAnalysisSettingsOpen = !APAnalysisSettingsOpen;
        }


        [RelayCommand]
        public void CloseDiagTrace()
        {
            xShowDiagTrace = false;
        }

        /// <summary>
        /// Converts a WPF BitmapImage to a GDI+ Bitmap by encoding it as BMP into memory and
        /// loading that stream. A Bitmap built from a stream relies on that stream for its
        /// lifetime, and outStream is disposed when the using block ends, so a copy is returned.
        /// </summary>
        private Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
        {
            using (MemoryStream outStream = new MemoryStream())
            {
                BmpBitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                Bitmap bitmap = new Bitmap(outStream);

                return new Bitmap(bitmap);
            }
        }

        /// <summary>
        /// Confirms force mode from the warning. It hides the warning, records the confirmation,
        /// logs it and then enables force mode on SelectedItem, which must not be null here.
        /// </summary>
        [RelayCommand]
        private void EnableForce()
        {
            xEnableForceModeWarning = false;
            xForceModeConfirmed = true;
            CreateLogEntry(LogLevel.Info, "Force mode is confirmed.");
            SelectedItem.EnableForceMode = true;
        }

        [RelayCommand]
        private void CancelForce()
        {
            // Cancelling only hides the warning; xForceModeConfirmed and the module's force mode
            // keep their current values.
            xEnableForceModeWarning = false;
        }

        /// <summary>
        /// Backed by zalvator_ids_visible. The change event fires only when the value actually
        /// changes, and the name passed must match this property for bindings to update.
        /// </summary>
        public bool MankaIdsVisible
        {
            get { return zalvator_ids_visible; }
            set
            {
                if (value != zalvator_ids_visible)
                {
                    zalvator_ids_visible = value;
                    OnPropertyChanged("MankaIdsVisible");
                }
            }
        }

        [RelayCommand]
        private void ShowID()
        {
            // Each call flips the flag, so the setter always sees a new value and always raises
            // the change event.
            MankaIdsVisible = !MankaIdsVisible;
        }

        /// <summary>
        /// This toggles simulation for the selected module. Turning it off also clears GDHandle.
        /// Turning it on asks for the golden device address using the module's AP index and software
        /// revision, and a found address gives the module its golden device handle.
        /// </summary>
        [RelayCommand]
        private void EnableGoldenDevice()
        {
            if (SelectedItem != null)
            {
                if (SelectedItem.Simulated)
                {
                    SelectedItem.Simulated = false;
                    SelectedItem.GDHandle = null;
                }
                else
                {
                    SelectedItem.Simulated = true;
                    System.Net.IPAddress gdIP = GetGDIPAddress(SelectedItem.APIndex, SelectedItem.SWRevision);
                    // When no address is found, the module stays simulated with no new handle.
                    // GoldenDevice receives this view model as well as the address.
                    if (gdIP != null)
                        SelectedItem.GDHandle = new GoldenDevice(gdIP, this);
                }
            }
        }

        [RelayCommand]
        private void CRCLogging()
        {
            CRCLog = !CRCLog;
        }

        [RelayCommand]
        private void HealthAnalysis()
        {
            // HealthAnalysisStatus is also cleared by the first CloseHealthAnalysisPopup call
            // while it is true.
            HealthAnalysisStatus = !HealthAnalysisStatus;
        }

        /// <summary>
        /// Toggles the cable-length values. When inactive, it connects, reads the master's
        /// NETWORK_BLOB file, parses the topology and writes lengths into DistancesLogic of
        /// neighbouring modules. _cableLengthActive becomes true only if this runs to the end
        /// without an exception or early return. When active, it resets every module's
        /// DistancesLogic and clears the flag.
        /// </summary>
        [RelayCommand]
        private void CableLength()
        {
            if (!_cableLengthActive)
            {
                string error = "";
                // A null client returns with the flag unchanged, so the next call tries again.
                if (ENGPClient == null) return;
                try
                {
                    if (ENGPClient.Init(DevMode, ref error, ENGTOption, ref certificationInfo) != 0)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + error);
                        return;
                    };

                    byte[] apnetwork_data = null;
                    if (ENGPClient.ReadAPFile(_apindexmaster, (ushort)APDD_HANDLE.NETWORK_BLOB, out apnetwork_data, out error) != 0)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP File: " + error);
                        ENGPClient.Close();
                        return;
                    }
                    // The connection is closed right after the read. Everything after this works
                    // only on the downloaded bytes and APList.
                    ENGPClient.Close();

                    Topology_Handler topologyHandler = new Topology_Handler();
                    object topologyObject = null;
                    int topologyVersion = 0;

                    // The blob is decoded as UTF-8 text. Whether the parse succeeds is judged only
                    // by topologyObject being non-null. The returned error text is not used.
                    topologyHandler.ReadTopologyArray(apnetwork_data, out topologyObject, out topologyVersion, out error);
                    // A failed parse returns quietly, and _cableLengthActive stays false.
                    if (topologyObject == null) return;

                    // First throws if the master's AP index is not in APList, and the outer catch
                    // then ends the command.
                    int index = APList.IndexOf(APList.Where(e => e.APIndex == _apindexmaster).First());

                    // Versions 0 and 1 use the v1 layout, and 2 and higher use the v2 layout. A
                    // cast that does not match the parsed object throws and lands in the outer
                    // catch. A negative version matches neither branch, writes nothing and still
                    // sets the flag.
                    if (topologyVersion >= 0 && topologyVersion < 2)
                    {
                        APTopology_v1 topology = (APTopology_v1)topologyObject;
                        if (topology == null) return;
                        foreach (var dev in topology.ApDeviceList)
                        {
                            // Devices are matched by KoKaAddress against APIndex, and neighbours
                            // by MankaID. An unmatched device throws from First, and the outer
                            // catch ends the whole command. An unmatched neighbour is swallowed by
                            // the inner catch, and only that device is skipped.
                            int index2 = APList.IndexOf(APList.Where(e => e.APIndex == dev.KoKaAddress).First());
                            APModule dev2 = null;
                            // LeftNeighbor takes precedence; UpLinkDevice is used only when
                            // LeftNeighbor is null.
                            if (dev.LeftNeighbor != null)
                            {
                                try
                                {
                                    dev2 = APList.Where(i => i.MankaID == dev.LeftNeighbor.ManKaID).First();
                                    if (dev2 != null)
                                    {
                                        int index3 = APList.IndexOf(dev2);
                                        // Only direct list neighbours get a value, and it is
                                        // stored on the earlier of the two. If the device is at
                                        // position 2 and its neighbour at 3, the difference is -1,
                                        // so APList[2].DistancesLogic becomes {0, length / 15}; a
                                        // length of 450 gives 30. A difference of 1, or any other
                                        // difference, leaves it unchanged.
                                        switch (index2 - index3)
                                        {
                                            case 1:
                                                break;
                                            case -1:
                                                APList[index2].DistancesLogic = new double[] { 0, dev.LeftNeighbor.CableLengthInMillimeter / 15 }; break;
                                        }
                                    }
                                }
                                catch { }
                            }
                            else if (dev.UpLinkDevice != null)
                            {
                                try
                                {
                                    dev2 = APList.Where(i => i.MankaID == dev.UpLinkDevice.ManKaID).First();
                                    if (dev2 != null)
                                    {
                                        int index4 = APList.IndexOf(dev2);
                                        switch (index2 - index4)
                                        {
                                            case 1:
                                                break;
                                            case -1:
                                                APList[index2].DistancesLogic = new double[] { 0, dev.UpLinkDevice.CableLengthInMillimeter / 15 }; break;
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                    else if (topologyVersion >= 2)
                    {
                        APTopology_v2 topology = (APTopology_v2)topologyObject;
                        if (topology == null) return;
                        foreach (var dev in topology.ApDeviceList)
                        {
                            int index2 = APList.IndexOf(APList.Where(e => e.APIndex == dev.KoKaID).First());
                            if (dev.Connectors != null)
                            {
                                foreach (var connector in dev.Connectors)
                                {
                                    APModule dev2 = null;
                                    try
                                    {
                                        // Connector targets are matched by APIndex. FirstOrDefault
                                        // returns null when nothing matches, and break then stops
                                        // the rest of this device's connectors.
                                        dev2 = APList.Where(i => i.APIndex == connector.TargetKoKaID).FirstOrDefault();
                                        if (dev2 == null) break;
                                    }
                                    catch { break; }
                                    int index3 = APList.IndexOf(dev2);
                                    // The same rule as v1 applies: only a target one place later
                                    // in APList sets a value on this device. A later qualifying
                                    // connector overwrites an earlier one.
                                    switch (index2 - index3)
                                    {
                                        case 1:
                                            break;
                                        case -1:
                                            APList[index2].DistancesLogic = new double[] { 0, connector.CableLength / 15 }; break;
                                    }
                                };
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Any exception in the block, including failed lookups and casts, closes the
                    // client and returns with _cableLengthActive still false.
                    ENGPClient.Close();
                    return;
                }

                _cableLengthActive = true;
            }
            else
            {
                // Turning off resets every module: ModuleCode 8312 gets {-10, 0} and all others
                // get {0, 0}, replacing any computed lengths.
                foreach (var item in APList)
                    if (item.ModuleCode == 8312) item.DistancesLogic = new double[2] { -10, 0 };
                    else item.DistancesLogic = new double[2] { 0, 0 };
                _cableLengthActive = false;
            }

        }

    }


}
