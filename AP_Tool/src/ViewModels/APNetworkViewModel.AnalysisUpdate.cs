/*
 * Polls every module selected for analysis on each timer tick and appends one sample per
 * measurement to that module's APAnalysis history. For each module it reads three ports of error
 * counters and link information, two supply voltages and an ASIC temperature through _engpclient,
 * and picks out one byte from a diagnostic array read once from the master module. It then finds
 * the module whose index matches SelectedItem.APIndex and adds that module's newest sample as
 * points to each plot in APAnalysisModelList. The plot's Type picks which history lists feed it,
 * and each series is matched by its Title. _evm_measurement_semaphore guards the whole tick, so a
 * tick that arrives while the previous one is still running is dropped, not queued. Read failures
 * are logged and leave zeros so the histories stay aligned, while an exception is logged and ends
 * the tick.
 */
using AP_Tool.ObjectModels;
using Microsoft.Win32;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using System.Windows.Threading;
using SMITCP_Handling;
using System.ComponentModel.Design.Serialization;
using AP_Tool.Views;
using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Security.Cryptography;
using System.Net.Sockets;
using Zallevia.DialogService;
using SLMP_Client;

namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
        // Update AP Module with new Data (Used for logging and graphical representation)
        private void BackgroundAPAnalysisUpdate(object source, System.Timers.ElapsedEventArgs e)
        {
            // WaitOne(0) tests the semaphore without blocking. When a tick arrives while the
            // previous one is still reading or plotting, it returns at once and takes no sample,
            // and the gap is never filled later. This return comes before the try block, so
            // nothing is released for a semaphore this tick never took.
            if (_evm_measurement_semaphore.WaitOne(0) == false)
            {
                // Could not start new EVM measurement since the previous one didn't finish yet
                return;
            }

            // All work after the acquire runs inside try so that the finally block releases the
            // semaphore on every exit, including the early return when no plotted module is
            // selected and any exception. Without that release, later ticks could find the
            // semaphore taken and skip their samples.
            try
            {
                // Receives the error text from a failed ReadAPParameter call. It is shared by all
                // reads of the tick and only used in the log message right after a failure.
                var info = "";
                // Seconds from dateStartTime to the moment the timer raised this event, e.g. a
                // SignalTime 12.7 s after the start gives 12.7. The same value stamps every
                // module's sample and every plot point of this tick.
                double time_elapsed = (e.SignalTime - dateStartTime).TotalSeconds;

                // Diagnostic data
                byte[] data = null;
                // Kept apart from data because it is read once and then indexed per module inside
                // the loop, while data is overwritten by each per-port and per-module read.
                byte[] diagnostic = null;

                // Parameter 20196 is read once from APIndexMaster, not from each module. Each
                // selected module later takes the byte at its own index from this array. A nonzero
                // return counts as a failure and is only logged. If diagnostic stays null, every
                // module records 0 as its DiagState for this tick.
                if (_engpclient.ReadAPParameter(APIndexMaster, 20196, 0, ref diagnostic, ref info) != 0)
                {
                    CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20196: {info}");
                }

                // Write only to selected modules
                foreach (var ap in APAnalysisSelectedModules)
                {
                    // ap pairs a module index (Item1), used for every read of this module, with
                    // the module's APAnalysis history (Item2). Each list in that history grows by
                    // one entry per pass of this loop.
                    AP_Tool.ObjectModels.APAnalysis apData = ap.Item2;

                    // APError
                    UInt16[] data_crc = new UInt16[3];
                    // Each array has one slot per port, index 0 to 2, which the plots label IN,
                    // OUT and T. New arrays start at zero, so a port whose read fails or returns
                    // too few bytes records 0 for that counter.
                    UInt16[] data_dec = new UInt16[3];
                    UInt16[] data_prot = new UInt16[3];
                    UInt16[] data_slot = new UInt16[3];
                    // LinkInfo
                    AP_Tool.ObjectModels.LinkInformation[] linkInformationList = new AP_Tool.ObjectModels.LinkInformation[] { new AP_Tool.ObjectModels.LinkInformation(), new AP_Tool.ObjectModels.LinkInformation(), new AP_Tool.ObjectModels.LinkInformation() };

                    // Voltages and Temperature
                    ushort data_u_elsen = 0;
                    ushort data_u_load = 0;
                    // Int16 rather than ushort because parameter 20085 is decoded as signed, so a
                    // temperature below zero keeps its sign.
                    Int16 data_temperature = 0;

                    // CRC, decoding and link information
                    for (UInt16 port = 0; port < 3; port++)
                    {
                        // The loop reads 20069 and then 20089 for ports 0, 1 and 2 in order. A
                        // break leaves only this loop. For example, if the 20069 read fails at
                        // port 1, port 0 keeps its values, ports 1 and 2 keep their zero counters
                        // and default LinkInformation, and the voltage and temperature reads below
                        // still run.
                        if (_engpclient.ReadAPParameter(ap.Item1, 20069, port, ref data, ref info) != 0)
                        {
                            CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20069 at module with index '{ap.Item1.ToString()}': {info}");
                            // Stop reading parameters, if one fails.
                            // Break -> Write existing data from previous loop index to list
                            // so numbers of entries is the same in each list for EVM, link information and diagnosis
                            break;
                        }

                        // The CRC counter is taken from any reply of 2 bytes or more. For example,
                        // a 12-byte reply fills all four counters from offsets 0, 2, 4 and 6,
                        // while an 8-byte reply sets only the CRC counter.
                        if (data != null && data.Count() >= 2)
                        {
                            // BitConverter takes two bytes starting at the given offset and reads
                            // them in the platform's byte order.
                            data_crc[port] = BitConverter.ToUInt16(data, 0);

                            // The decode, protocol and invalid-slot counters are read only from
                            // replies of 12 bytes or more. A reply of 2 to 11 bytes leaves them at
                            // 0 for this port.
                            if (data.Count() >= 12)
                            {
                                data_dec[port] = BitConverter.ToUInt16(data, 2);
                                data_prot[port] = BitConverter.ToUInt16(data, 4);
                                data_slot[port] = BitConverter.ToUInt16(data, 6);
                            }
                        }
                        else
                        {
                            // A null or too short reply is logged but does not break. This port
                            // keeps zero counters, and its link information is still read below.
                            CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20069. Output Data Length is < 2. Check module or ENGP implemenation.");
                        }

                        // Parameter 20089 reuses data and overwrites the 20069 reply. A failure
                        // here breaks after this port's counters were already stored. Only this
                        // port's link information and that of the later ports stay at the
                        // default-constructed values created above.
                        if (_engpclient.ReadAPParameter(ap.Item1, 20089, port, ref data, ref info) != 0)
                        {
                            CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20089 at module with index '{ap.Item1.ToString()}': {info}");
                            break;
                        }

                        // LinkInformation decodes the raw 20089 reply itself. This loop only
                        // stores the result at the port's position, so the appends below can read
                        // each field by port index.
                        linkInformationList[port] = new AP_Tool.ObjectModels.LinkInformation(data);
                    }

                    // A failed read is only logged. The voltage stays 0, the module still gets its
                    // entry appended below, and the modules after it are still polled on this
                    // tick, so every list keeps the same number of entries.
                    if (_engpclient.ReadAPParameter(ap.Item1, 20087, 0, ref data, ref info) != 0)
                    {
                        CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20087 (U_elsen) at module with index '{ap.Item1.ToString()}': {info}");
                    }
                    else if (data != null && data.Count() == 2)
                    {
                        data_u_elsen = BitConverter.ToUInt16(data, 0);
                    }
                    else
                    {
                        // Reached when the read succeeded but data is null or not exactly 2 bytes
                        // long. Unlike 20069, a longer reply is not accepted here, and
                        // data_u_elsen stays 0.
                        CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20087 (U_elsen). Output Data Length is not equal to 2. Check module or ENGP implemenation.");
                    }

                    // A failure here is handled the same way: the load voltage stays 0 and the
                    // entry is still appended.
                    if (_engpclient.ReadAPParameter(ap.Item1, 20088, 0, ref data, ref info) != 0)
                    {
                        CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20088 (U_load) at module with index '{ap.Item1.ToString()}': {info}");
                    }
                    else if (data != null && data.Count() == 2)
                    {
                        data_u_load = BitConverter.ToUInt16(data, 0);
                    }
                    else
                    {
                        // The same exact-2-byte rule as for U_elsen applies, and on any other
                        // length data_u_load stays 0.
                        CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20088 (U_load). Output Data Length is not equal to 2. Check module or ENGP implemenation.");
                    }

                    data_temperature = 0;

                    // Like the voltage reads, a failed temperature read does not break. The
                    // module still gets its entry, with a temperature of 0.
                    if (_engpclient.ReadAPParameter(ap.Item1, 20085, 0, ref data, ref info) != 0)
                    {
                        CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20085 (ASIC temperature) at module with index '{ap.Item1.ToString()}': {info}");
                    }
                    else if (data != null && data.Count() == 2)
                    {
                        // ToInt16 keeps the sign, e.g. the bytes FF FF decode to -1, not 65535.
                        data_temperature = BitConverter.ToInt16(data, 0);
                    }
                    else
                    {
                        // Reached for a null reply or any length other than 2, and the temperature
                        // sample stays 0.
                        CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20085 (ASIC temperature) at module with index '{ap.Item1.ToString()}'. Output Data Length is 0. Check module or ENGP implemenation.");
                    }

                    #region Adding New Datapoint to existing module data  
                    // Add measured values (at given time) to each series
                    apData.CRCErrors.Add(data_crc);
                    // The counters are appended as this pass's own arrays, one array per sample,
                    // so positions 0 to 2 of each entry are the ports.
                    apData.DecodeErrors.Add(data_dec);
                    apData.ProtocolErrors.Add(data_prot);
                    apData.InvalidSlotCounter.Add(data_slot);
                    // Link information is split into one three-element array per field, in port
                    // order 0, 1, 2. A port skipped by a break contributes whatever a
                    // default-constructed LinkInformation holds.
                    apData.MaxEVM.Add(new ushort[] { linkInformationList[0].MaxEvm, linkInformationList[1].MaxEvm, linkInformationList[2].MaxEvm });
                    apData.AgcMax.Add(new ushort[] { linkInformationList[0].AGC_Max, linkInformationList[1].AGC_Max, linkInformationList[2].AGC_Max });
                    apData.AgcMin.Add(new ushort[] { linkInformationList[0].AGC_Min, linkInformationList[1].AGC_Min, linkInformationList[2].AGC_Min });
                    apData.AGC.Add(new ushort[] { linkInformationList[0].AGC, linkInformationList[1].AGC, linkInformationList[2].AGC });
                    apData.DCGain.Add(new ushort[] { linkInformationList[0].DC_Gain, linkInformationList[1].DC_Gain, linkInformationList[2].DC_Gain });
                    apData.ACGain.Add(new ushort[] { linkInformationList[0].AC_Gain, linkInformationList[1].AC_Gain, linkInformationList[2].AC_Gain });
                    // PortMode and LinkState are stored as byte arrays, and their change counters
                    // as ushort arrays.
                    apData.PortMode.Add(new byte[] { linkInformationList[0].PortMode, linkInformationList[1].PortMode, linkInformationList[2].PortMode });
                    apData.PortModeChanges.Add(new ushort[] { linkInformationList[0].PortModeChanges, linkInformationList[1].PortModeChanges, linkInformationList[2].PortModeChanges });
                    apData.LinkState.Add(new byte[] { linkInformationList[0].LinkState, linkInformationList[1].LinkState, linkInformationList[2].LinkState });
                    apData.LinkStateChanges.Add(new ushort[] { linkInformationList[0].LinkStateChanges, linkInformationList[1].LinkStateChanges, linkInformationList[2].LinkStateChanges });
                    apData.SoftResetCounter.Add(new ushort[] { linkInformationList[0].SoftResetCounter, linkInformationList[1].SoftResetCounter, linkInformationList[2].SoftResetCounter });
                    apData.HardResetCounter.Add(new ushort[] { linkInformationList[0].HardResetCounter, linkInformationList[1].HardResetCounter, linkInformationList[2].HardResetCounter });
                    // The cast truncates, so a sample taken at 12.7 s is stored as 12, while the
                    // plot points below use the unrounded 12.7.
                    apData.Time.Add((uint)time_elapsed);
                    apData.ULoad.Add(data_u_load);
                    apData.UElsen.Add(data_u_elsen);
                    apData.Temperature.Add(data_temperature);
                    // Takes the diagnostic byte at this module's own index. The length check gives
                    // 0 when the master read left diagnostic null or the array is too short. For
                    // example, module index 3 with a 3-byte array records 0, and with a 5-byte
                    // array it records diagnostic[3].
                    apData.DiagState.Add(diagnostic != null && diagnostic.Length > ap.Item1 ? diagnostic[ap.Item1] : (byte)0);
                    #endregion
                }

                // Update follower module plots on each timer elapse.
                var selected_ap_base = APAnalysisSelectedModules.FirstOrDefault(sel => sel.Item1 == SelectedItem.APIndex)?.Item2;

                // When no selected module matches SelectedItem's index, the samples for this tick
                // are already stored but no plot gets a point. The return still passes through
                // finally, which releases the semaphore.
                if (selected_ap_base == null)
                    return;

                // Update all plots in the list
                for (var i = 0; i < APAnalysisModelList.Count; i++)
                {
                    // Resetup x-axes if max. value is reached
                    if (time_elapsed >= ((Axis)(APAnalysisModelList[i].CRCModel.Axes.OfType<LinearAxis>().First(a => a.Key == "xAxis"))).Maximum)
                    {
                        ((Axis)(APAnalysisModelList[i].CRCModel.Axes.OfType<LinearAxis>().First(a => a.Key == "xAxis"))).Maximum = time_elapsed + decode_errors_per_min;
                    }

                    // Update plots
                    switch (APAnalysisModelList[i].Type)
                    {
                        // Before this switch, the loop widens the plot's "xAxis" once time_elapsed
                        // reaches its Maximum. For example, with a Maximum of 60 and
                        // decode_errors_per_min of 60, a tick at 61.2 sets it to 121.2, and it
                        // stays there until reached again. First throws if no such axis exists,
                        // which the catch below logs. Every plot keeps its chart in CRCModel
                        // whatever its Type.
                        case APAnalysisType.APError:
                            // Update plot with new data
                            foreach (var series in APAnalysisModelList[i].CRCModel.Series)
                            {
                                switch (series.Title)
                                {
                                    // A zero count cannot be drawn on a logarithmic axis, so in
                                    // that view 0 is plotted as 0.1 and nonzero counts pass
                                    // through unchanged. For example, counts of 0 and 4 plot as
                                    // 0.1 and 4, while the stored history keeps the real 0.
                                    case "CRC IN":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, (SelectedAPAnalysisModuleAxisView.Equals(APAxisView.Logarithmic) && selected_ap_base.CRCErrors.Last()[0] == 0) ? 0.1 : selected_ap_base.CRCErrors.Last()[0]));
                                        break;
                                    case "CRC OUT":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, (SelectedAPAnalysisModuleAxisView.Equals(APAxisView.Logarithmic) && selected_ap_base.CRCErrors.Last()[1] == 0) ? 0.1 : selected_ap_base.CRCErrors.Last()[1]));
                                        break;
                                    case "CRC T":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, (SelectedAPAnalysisModuleAxisView.Equals(APAxisView.Logarithmic) && selected_ap_base.CRCErrors.Last()[2] == 0) ? 0.1 : selected_ap_base.CRCErrors.Last()[2]));
                                        break;
                                    // The Dec, Prot and InvSlot series take their port from the
                                    // same position as CRC: [0] for IN, [1] for OUT and [2] for T,
                                    // each with the same 0.1 substitution.
                                    case "Dec IN":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, (SelectedAPAnalysisModuleAxisView.Equals(APAxisView.Logarithmic) && selected_ap_base.DecodeErrors.Last()[0] == 0) ? 0.1 : selected_ap_base.DecodeErrors.Last()[0]));
                                        break;
                                    case "Dec OUT":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, (SelectedAPAnalysisModuleAxisView.Equals(APAxisView.Logarithmic) && selected_ap_base.DecodeErrors.Last()[1] == 0) ? 0.1 : selected_ap_base.DecodeErrors.Last()[1]));
                                        break;
                                    case "Dec T":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, (SelectedAPAnalysisModuleAxisView.Equals(APAxisView.Logarithmic) && selected_ap_base.DecodeErrors.Last()[2] == 0) ? 0.1 : selected_ap_base.DecodeErrors.Last()[2]));
                                        break;
                                    case "Prot IN":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, (SelectedAPAnalysisModuleAxisView.Equals(APAxisView.Logarithmic) && selected_ap_base.ProtocolErrors.Last()[0] == 0) ? 0.1 : selected_ap_base.ProtocolErrors.Last()[0]));
                                        break;
                                    case "Prot OUT":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, (SelectedAPAnalysisModuleAxisView.Equals(APAxisView.Logarithmic) && selected_ap_base.ProtocolErrors.Last()[1] == 0) ? 0.1 : selected_ap_base.ProtocolErrors.Last()[1]));
                                        break;
                                    case "Prot T":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, (SelectedAPAnalysisModuleAxisView.Equals(APAxisView.Logarithmic) && selected_ap_base.ProtocolErrors.Last()[2] == 0) ? 0.1 : selected_ap_base.ProtocolErrors.Last()[2]));
                                        break;
                                    case "InvSlot IN":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, (SelectedAPAnalysisModuleAxisView.Equals(APAxisView.Logarithmic) && selected_ap_base.InvalidSlotCounter.Last()[0] == 0) ? 0.1 : selected_ap_base.InvalidSlotCounter.Last()[0]));
                                        break;
                                    case "InvSlot OUT":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, (SelectedAPAnalysisModuleAxisView.Equals(APAxisView.Logarithmic) && selected_ap_base.InvalidSlotCounter.Last()[1] == 0) ? 0.1 : selected_ap_base.InvalidSlotCounter.Last()[1]));
                                        break;
                                    case "InvSlot T":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, (SelectedAPAnalysisModuleAxisView.Equals(APAxisView.Logarithmic) && selected_ap_base.InvalidSlotCounter.Last()[2] == 0) ? 0.1 : selected_ap_base.InvalidSlotCounter.Last()[2]));
                                        break;
                                    default:
                                        // An unmatched title only produces a warning, repeated on
                                        // each tick. The other series of the same plot still get
                                        // their points.
                                        CreateLogEntry(LogLevel.Warning, $"Unknown series type for AP Analysis of type Error. Type={series.Title}");
                                        break;
                                }
                            }
                            break;
                        // Link information series are plotted as stored, with no 0.1 substitution
                        // for zero values.
                        case APAnalysisType.APLinkInfo:
                            foreach (var series in APAnalysisModelList[i].CRCModel.Series)
                            {
                                // Set new datapoint(s)
                                switch (series.Title)
                                {
                                    #region Max EVM (link information data)
                                    // Last() is this tick's entry, because every selected module,
                                    // including selected_ap_base, had one appended above before
                                    // plotting started.
                                    case "EVM IN":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.MaxEVM.Last()[0]));
                                        break;
                                    case "EVM OUT":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.MaxEVM.Last()[1]));
                                        break;
                                    case "EVM T":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.MaxEVM.Last()[2]));
                                        break;
                                    #endregion
                                    #region AGC (link information data)
                                    case "AGC IN":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.AGC.Last()[0]));
                                        break;
                                    case "AGC OUT":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.AGC.Last()[1]));
                                        break;
                                    case "AGC T":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.AGC.Last()[2]));
                                        break;
                                    #endregion
                                    #region AGC Min (link information data)
                                    case "MinAGC IN":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.AgcMin.Last()[0]));
                                        break;
                                    case "MinAGC OUT":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.AgcMin.Last()[1]));
                                        break;
                                    case "MinAGC T":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.AgcMin.Last()[2]));
                                        break;
                                    #endregion
                                    #region AGC Max (link information data)
                                    case "MaxAGC IN":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.AgcMax.Last()[0]));
                                        break;
                                    case "MaxAGC OUT":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.AgcMax.Last()[1]));
                                        break;
                                    case "MaxAGC T":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.AgcMax.Last()[2]));
                                        break;
                                    #endregion
                                    #region DC Gain (link information data)
                                    // The DC and AC gain series follow the same IN, OUT, T port
                                    // order and plot the values exactly as LinkInformation decoded
                                    // them.
                                    case "DCGain IN":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.DCGain.Last()[0]));
                                        break;
                                    case "DCGain OUT":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.DCGain.Last()[1]));
                                        break;
                                    case "DCGain T":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.DCGain.Last()[2]));
                                        break;
                                    #endregion
                                    #region AC Gain (link information data)
                                    case "ACGain IN":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.ACGain.Last()[0]));
                                        break;
                                    case "ACGain OUT":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.ACGain.Last()[1]));
                                        break;
                                    case "ACGain T":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.ACGain.Last()[2]));
                                        break;
                                    #endregion
                                    default:
                                        // As with the error plots, an unknown title gets a warning
                                        // and no point, and the loop continues with the next
                                        // series.
                                        CreateLogEntry(LogLevel.Warning, $"Unknown series type for AP Analysis of type Link Info. Type={series.Title}");
                                        break;
                                }
                            }
                            break;
                        // The voltage and temperature lists hold one value per tick, not a port
                        // array, so Last() is plotted directly.
                        case APAnalysisType.Voltage:
                            foreach (var series in APAnalysisModelList[i].CRCModel.Series)
                            {
                                // Set new datapoint(s)
                                switch (series.Title)
                                {
                                    #region U(elsen)
                                    case "U(elsen)":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.UElsen.Last()));
                                        break;
                                    #endregion
                                    #region U(load)
                                    case "U(load)":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.ULoad.Last()));
                                        break;
                                    #endregion
                                    default:
                                        CreateLogEntry(LogLevel.Warning, $"Unknown series type for AP Analysis of type Voltage. Type={series.Title}");
                                        break;
                                }
                            }
                            break;
                        // A Temperature plot expects series titled "Temperature". Any other series
                        // is logged and gets no point.
                        case APAnalysisType.Temperature:
                            foreach (var series in APAnalysisModelList[i].CRCModel.Series)
                            {
                                // Set new datapoint(s)
                                if (series.Title == "Temperature")
                                {
                                    ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.Temperature.Last()));
                                }
                                else
                                {
                                    CreateLogEntry(LogLevel.Warning, $"Unknown series type for AP Analysis of type Voltage. Type={series.Title}");
                                }
                            }
                            break;
                        // DiagState holds the byte this module took from the master's diagnostic
                        // array, plotted as its numeric value.
                        case APAnalysisType.Diagnosis:
                            foreach (var series in APAnalysisModelList[i].CRCModel.Series)
                            {
                                // Set new datapoint(s)
                                if (series.Title == "Diag. Status")
                                {
                                    ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.DiagState.Last()));
                                }
                                else
                                {
                                    CreateLogEntry(LogLevel.Warning, $"Unknown series type for AP Analysis of type Voltage. Type={series.Title}");
                                }
                            }
                            break;
                        // The PM and LS series plot the state byte itself, while the λ series plot
                        // the change counters from the same LinkInformation sample, each by port
                        // index.
                        case APAnalysisType.PortModeLinkState:
                            foreach (var series in APAnalysisModelList[i].CRCModel.Series)
                            {
                                // Set new datapoint(s)
                                switch (series.Title)
                                {
                                    #region PortMode (byte)
                                    case "PM IN":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.PortMode.Last()[0]));
                                        break;
                                    case "PM OUT":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.PortMode.Last()[1]));
                                        break;
                                    case "PM T":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.PortMode.Last()[2]));
                                        break;
                                    case "λ PM IN":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.PortModeChanges.Last()[0]));
                                        break;
                                    case "λ PM OUT":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.PortModeChanges.Last()[1]));
                                        break;
                                    case "λ PM T":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.PortModeChanges.Last()[2]));
                                        break;
                                    #endregion
                                    #region LinkState (byte)
                                    case "LS IN":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.LinkState.Last()[0]));
                                        break;
                                    case "LS OUT":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.LinkState.Last()[1]));
                                        break;
                                    case "LS T":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.LinkState.Last()[2]));
                                        break;
                                    case "λ LS IN":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.LinkStateChanges.Last()[0]));
                                        break;
                                    case "λ LS OUT":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.LinkStateChanges.Last()[1]));
                                        break;
                                    case "λ LS T":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.LinkStateChanges.Last()[2]));
                                        break;
                                    #endregion
                                    default:
                                        CreateLogEntry(LogLevel.Warning, $"Unknown series type for AP Analysis of type PortMode/LinkState. Type={series.Title}");
                                        break;
                                }
                            }
                            break;
                        // The soft and hard reset counters, one per port, use the same [0] IN, [1]
                        // OUT, [2] T order.
                        case APAnalysisType.APPhyResets:
                            foreach (var series in APAnalysisModelList[i].CRCModel.Series)
                            {
                                // Set new datapoint(s)
                                switch (series.Title)
                                {
                                    #region Phy resets
                                    case "SR IN":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.SoftResetCounter.Last()[0]));
                                        break;
                                    case "SR OUT":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.SoftResetCounter.Last()[1]));
                                        break;
                                    case "SR T":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.SoftResetCounter.Last()[2]));
                                        break;
                                    case "HR IN":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.HardResetCounter.Last()[0]));
                                        break;
                                    case "HR OUT":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.HardResetCounter.Last()[1]));
                                        break;
                                    case "HR T":
                                        ((LineSeries)series).Points.Add(new DataPoint(time_elapsed, selected_ap_base.HardResetCounter.Last()[2]));
                                        break;
                                    #endregion
                                    default:
                                        CreateLogEntry(LogLevel.Warning, $"Unknown series type for AP Analysis of type Phy Resets. Type={series.Title}");
                                        break;
                                }
                            }
                            // After the switch, InvalidatePlot(true) makes OxyPlot re-read the
                            // series data and redraw, so the points added above become visible.
                            break;
                    }

                    // Apply changes
                    APAnalysisModelList[i].CRCModel.InvalidatePlot(true);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the tick. Modules and plots not yet reached get nothing this
                // tick, samples already appended stay, and only the message is logged.
                CreateLogEntry(LogLevel.Error, $"Exception occured at evm measurement: {ex.Message}");
            }
            finally
            {
                // Runs on every path after the successful WaitOne(0), so the next tick can take
                // the semaphore and sample again.
                _evm_measurement_semaphore.Release();
            }
        }
    }
}
