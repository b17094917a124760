/*
 * Starts or stops a live analysis of the selected AP modules. It connects through ENGPClient and
 * reads one baseline sample per selected module, covering link and error counters per port plus
 * voltage and temperature. It then builds up to seven OxyPlot models, but only for the module that
 * is currently SelectedItem, and publishes the enabled ones in APAnalysisModelList. Finally it
 * records a start time and starts a 5 s timer whose Elapsed handler, BackgroundAPAnalysisUpdate,
 * works on the shared APAnalysisSelectedModules and the new semaphore. The same command stops a
 * running analysis, with xAPAnalysisRunning telling the two cases apart.
 */
using System;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Windows;
using AP_Tool.Helper;
using CommunityToolkit.Mvvm.ComponentModel;
using AP_Tool.ObjectModels;
using System.Collections.ObjectModel;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using System.Threading;
using Zallevia.DialogService;
using System.Windows.Controls.Primitives;
using CommunityToolkit.Mvvm.Input;
using OxyPlot.Annotations;
using AP_Tool.Views;
using System.Timers;

namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
        /// <summary>
        /// The RelayCommand attribute generates a command property for this method, so one bound
        /// button both starts and stops the analysis. Every Analysis* flag is read as it stands
        /// when the command runs, so the sample reads, the series, the models and the published
        /// list all follow one fixed set of options.
        /// </summary>
        [RelayCommand]
        private void StartAPAnalysis()
        {
            // ENGPClient.Init and ReadAPParameter fill this buffer by ref. It is reused for every
            // read, so a later log entry holds the text of the most recent failure only.
            string errorMessage = "";

            // Stop path. While an analysis is running, a second invocation only hands teardown to
            // ClearLiveAnalysisTimer and builds nothing new.
            if (xAPAnalysisRunning)
            {
                ClearLiveAnalysisTimer();
                return;
            }

            // Each ReadAPParameter call writes into this one shared buffer. Every read must
            // therefore be parsed before the next read overwrites it.
            byte[] engpData = null;

            try
            {
                // With no modules or no selection there is nothing to chart. This return comes
                // before any connection is made and before any state changes.
                if (APList == null || APList.Count == 0 || SelectedItem == null)
                {
                    return;
                }

                // The old plot list is emptied first, so the view shows no stale charts if a later
                // step returns early.
                if (APAnalysisModelList != null)
                {
                    APAnalysisModelList.Clear();
                }

                // createAndShowPlot
                var APAnalysisModel = new ViewResolvingPlotModel[7];
                // Every per-port array is indexed 0 = IN, 1 = OUT, 2 = T. An element is created
                // only when its port and metric are both enabled, so disabled slots stay null and
                // the later loops must test the same conditions before touching them.
                LineSeries[] seriesListErrorCountCRC = new LineSeries[3];  // IN, OUT, T
                LineSeries[] seriesListErrorCountInvSlot = new LineSeries[3];  // IN, OUT, T
                LineSeries[] seriesListErrorCountDecodeErrors = new LineSeries[3];  // IN, OUT, T
                LineSeries[] seriesListErrorCountProtocolErrors = new LineSeries[3];  // IN, OUT, T
                // Diag status, temperature and uptime are single series, not per-port arrays,
                // because each module reports one value for them.
                LineSeries seriesDiagStatus = (new LineSeries { Title = "Diag. Status" });
                LineSeries[] seriesPortModeChanges = new LineSeries[3];  // IN, OUT, T
                LineSeries[] seriesPortMode = new LineSeries[3];  // IN, OUT, T
                LineSeries[] seriesLinkStateChanges = new LineSeries[3];  // IN, OUT, T
                LineSeries[] seriesLinkState = new LineSeries[3];  // IN, OUT, T
                LineSeries[] seriesSoftResetCounter = new LineSeries[3];  // IN, OUT, T
                LineSeries[] seriesHardResetCounter = new LineSeries[3];  // IN, OUT, T
                LineSeries[] seriesMaxEVM = new LineSeries[3];  // IN, OUT, T
                LineSeries[] seriesAGC = new LineSeries[3];  // IN, OUT, T
                LineSeries[] seriesAGCMin = new LineSeries[3];  // IN, OUT, T
                LineSeries[] seriesAGCMax = new LineSeries[3];  // IN, OUT, T
                LineSeries[] seriesDCGain = new LineSeries[3];  // IN, OUT, T
                LineSeries[] seriesACGain = new LineSeries[3];  // IN, OUT, T
                // Index 0 holds U(elsen) and index 1 holds U(load). The plotting code further down
                // relies on this order.
                LineSeries[] seriesVoltages = new LineSeries[2] { new LineSeries { Title = "U(elsen)" }, new LineSeries { Title = "U(load)" } };
                LineSeries seriesTemperature = (new LineSeries { Title = "Temperature" });
                LineSeries seriesUptime = (new LineSeries { Title = "Uptime" });

                // A new list replaces the one from any previous run. It pairs each selected
                // module's APIndex with an APAnalysis that collects its samples, and
                // BackgroundAPAnalysisUpdate works on this same list.
                APAnalysisSelectedModules = new List<Tuple<ushort, APAnalysis>>();

                // These three flags are cleared before the adapter is opened. The 500 ms Sleep
                // then blocks the calling thread before Init runs.
                Online = false;
                CRCLog = false;
                HealthAnalysisStatus = false;
                System.Threading.Thread.Sleep(500);

                // A nonzero return from Init counts as failure. In that case the method logs the
                // error and returns before the button text, the timer or the running flag change.
                if (ENGPClient.Init(DevMode, ref errorMessage, ENGTOption, ref certificationInfo) != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + errorMessage);
                    return;
                }

                // The button text switches as soon as the connection succeeds, before any module
                // has been read.
                APAnalysisStartButton = "Stop Analysis";

                // Every module marked IsSelected gets a baseline sample, although only the module
                // matching SelectedItem is charted below.
                foreach (APModule apMod in APList)
                {
                    if (apMod.IsSelected)
                    {
                        // The tuple keeps the module's APIndex as Item1, which is the address for
                        // every read below and the key used to find the charted module later.
                        Tuple<ushort, APAnalysis> APSelectedItem = new Tuple<ushort, APAnalysis>(apMod.APIndex, new APAnalysis());

                        APAnalysis apAnalysis = APSelectedItem.Item2;

                        // Each counter array holds one ushort per port. Any port whose read fails
                        // or returns too few bytes keeps the default 0.
                        ushort[] arrCRCErrors = new ushort[3];
                        ushort[] arrDecodeErrors = new ushort[3];
                        ushort[] arrProtocolErrors = new ushort[3];
                        ushort[] arrInvalidSlotCounter = new ushort[3];
                        // Each port starts with a default LinkInformation, so a port that is never
                        // read still supplies values for the per-port arrays built below.
                        LinkInformation[] arrLinkInformation = new LinkInformation[3] { new LinkInformation(), new LinkInformation(), new LinkInformation() };

                        // t is both the port index (0 IN, 1 OUT, 2 T) and the third argument to
                        // ReadAPParameter. A break inside this loop skips the remaining ports, but
                        // the module is still recorded.
                        for (ushort t = 0; t < 3; t++)
                        {
                            // Parameter 20069 is read only when at least one of the four error
                            // counters it feeds is enabled. This saves one read per port
                            // otherwise.
                            if (AnalysisCRCError || AnalysisDecodeError || AnalysisProtocolError || AnalysisInvSlotCounter)
                            {
                                // On failure the log entry names the module index and the
                                // remaining ports are skipped. Their counters stay 0.
                                if (_engpclient.ReadAPParameter(APSelectedItem.Item1, 20069, t, ref engpData, ref errorMessage) != 0)
                                {
                                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20069 at module with index '" + APSelectedItem.Item1.ToString() + "': " + errorMessage);
                                    break;
                                }

                                // The payload is parsed as consecutive ushorts via BitConverter,
                                // which uses the machine's byte order. For example, a 2-byte reply
                                // fills only the CRC count, while a 12-byte reply also fills the
                                // decode, protocol and invalid-slot counts from offsets 2, 4 and
                                // 6.
                                if (engpData != null && engpData.Count() >= 2)
                                {
                                    arrCRCErrors[t] = BitConverter.ToUInt16(engpData, 0);
                                    // A reply that is 2 to 11 bytes long is accepted without a log
                                    // entry, and only its CRC count is used.
                                    if (engpData.Count() >= 12)
                                    {
                                        arrDecodeErrors[t] = BitConverter.ToUInt16(engpData, 2);
                                        arrProtocolErrors[t] = BitConverter.ToUInt16(engpData, 4);
                                        arrInvalidSlotCounter[t] = BitConverter.ToUInt16(engpData, 6);
                                    }
                                }
                                else
                                {
                                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20069. Output Data Length is < 2. Check module or ENGP implemenation.");
                                }
                            }

                            // Parameter 20089 is read for every port regardless of the options,
                            // because all LinkInfo, port mode, link state and reset series come
                            // from it.
                            if (_engpclient.ReadAPParameter(APSelectedItem.Item1, 20089, t, ref engpData, ref errorMessage) != 0)
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20089 at module with index '" + APSelectedItem.Item1.ToString() + "': " + errorMessage);
                                break;
                            }

                            // The whole reply buffer is handed to LinkInformation, which does the
                            // parsing. A successful read replaces the default object for this
                            // port.
                            arrLinkInformation[t] = new LinkInformation(engpData);
                        }

                        // Both voltages default to 0, which is what gets recorded when voltage
                        // analysis is off or a reply has the wrong length.
                        ushort uElsen = 0;
                        ushort uLoad = 0;

                        // Voltages are module-wide, so they are read with port argument 0 only. A
                        // read failure here breaks out of the foreach over modules, so this module
                        // and any later ones are not added to APAnalysisSelectedModules.
                        if (AnalysisVoltage)
                        {
                            if (_engpclient.ReadAPParameter(APSelectedItem.Item1, 20087, 0, ref engpData, ref errorMessage) != 0)
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20087 (U_elsen) at module with index '" + APSelectedItem.Item1.ToString() + "': " + errorMessage);
                                break;
                            }

                            // Exactly 2 bytes are accepted here. Any other length, including 0 or
                            // null, is logged and the value stays 0.
                            if (engpData != null && engpData.Count() == 2)
                            {
                                uElsen = BitConverter.ToUInt16(engpData, 0);
                            }
                            else
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20087 (U_elsen). Output Data Length is not equal to 2. Check module or ENGP implemenation.");
                            }

                            if (_engpclient.ReadAPParameter(APSelectedItem.Item1, 20088, 0, ref engpData, ref errorMessage) != 0)
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20088 (U_load) at module with index '" + APSelectedItem.Item1.ToString() + "': " + errorMessage);
                                break;
                            }

                            if (engpData != null && engpData.Count() == 2)
                            {
                                uLoad = BitConverter.ToUInt16(engpData, 0);
                            }
                            else
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20088 (U_load). Output Data Length is not equal to 2. Check module or ENGP implemenation.");
                            }
                        }

                        // Temperature is read as a signed Int16, so negative readings are kept.
                        // When the option is off or the read fails, 0 is recorded.
                        Int16 temperature = 0;

                        // Unlike the voltage reads, a failed temperature read only logs. It does
                        // not break, so the module is still recorded.
                        if (AnalysisTemperature)
                        {
                            if (_engpclient.ReadAPParameter(APSelectedItem.Item1, 20085, 0, ref engpData, ref errorMessage) != 0)
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20085 (ASIC temperature) at module with index '" + APSelectedItem.Item1.ToString() + "': " + errorMessage);
                            }
                            else if (engpData != null && engpData.Count() == 2)
                            {
                                // Two bytes are required. For example, a reply of two 0xFF bytes
                                // decodes as -1 here, whereas ToUInt16 would decode it as 65535.
                                temperature = BitConverter.ToInt16(engpData, 0);
                            }
                            else
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20085 (ASIC temperature) at module with index '" + APSelectedItem.Item1.ToString() + "'. Output Data Length is 0. Check module or ENGP implemenation.");
                            }
                        }

                        // Each metric list gains one entry per sample, a 3-element array indexed
                        // by port. These first entries form index 0 of every list, and the code
                        // below reads them back with Last().
                        apAnalysis.CRCErrors.Add(arrCRCErrors);
                        apAnalysis.DecodeErrors.Add(arrDecodeErrors);
                        apAnalysis.ProtocolErrors.Add(arrProtocolErrors);
                        apAnalysis.InvalidSlotCounter.Add(arrInvalidSlotCounter);
                        // Every LinkInformation field is gathered per port in IN, OUT, T order, so
                        // each entry matches the layout of the error-counter arrays.
                        apAnalysis.MaxEVM.Add(new ushort[3] { arrLinkInformation[0].MaxEvm, arrLinkInformation[1].MaxEvm, arrLinkInformation[2].MaxEvm });
                        apAnalysis.AgcMax.Add(new ushort[3] { arrLinkInformation[0].AGC_Max, arrLinkInformation[1].AGC_Max, arrLinkInformation[2].AGC_Max });
                        apAnalysis.AgcMin.Add(new ushort[3] { arrLinkInformation[0].AGC_Min, arrLinkInformation[1].AGC_Min, arrLinkInformation[2].AGC_Min });
                        apAnalysis.AGC.Add(new ushort[3] { arrLinkInformation[0].AGC, arrLinkInformation[1].AGC, arrLinkInformation[2].AGC });
                        apAnalysis.DCGain.Add(new ushort[3] { arrLinkInformation[0].DC_Gain, arrLinkInformation[1].DC_Gain, arrLinkInformation[2].DC_Gain });
                        apAnalysis.ACGain.Add(new ushort[3] { arrLinkInformation[0].AC_Gain, arrLinkInformation[1].AC_Gain, arrLinkInformation[2].AC_Gain });
                        // PortMode and LinkState are stored as byte arrays, while their change
                        // counters are ushort arrays. The series code reads both as numbers.
                        apAnalysis.PortMode.Add(new byte[3] { arrLinkInformation[0].PortMode, arrLinkInformation[1].PortMode, arrLinkInformation[2].PortMode });
                        apAnalysis.PortModeChanges.Add(new ushort[3] { arrLinkInformation[0].PortModeChanges, arrLinkInformation[1].PortModeChanges, arrLinkInformation[2].PortModeChanges });
                        apAnalysis.LinkState.Add(new byte[3] { arrLinkInformation[0].LinkState, arrLinkInformation[1].LinkState, arrLinkInformation[2].LinkState });
                        apAnalysis.LinkStateChanges.Add(new ushort[3] { arrLinkInformation[0].LinkStateChanges, arrLinkInformation[1].LinkStateChanges, arrLinkInformation[2].LinkStateChanges });

                        apAnalysis.SoftResetCounter.Add(new ushort[3] { arrLinkInformation[0].SoftResetCounter, arrLinkInformation[1].SoftResetCounter, arrLinkInformation[2].SoftResetCounter });
                        apAnalysis.HardResetCounter.Add(new ushort[3] { arrLinkInformation[0].HardResetCounter, arrLinkInformation[1].HardResetCounter, arrLinkInformation[2].HardResetCounter });

                        // The baseline sample is stamped 0 s. Its index in Time lines up with
                        // index 0 of every other metric list.
                        apAnalysis.Time.Add(0);

                        // Voltages
                        apAnalysis.ULoad.Add(uLoad);
                        apAnalysis.UElsen.Add(uElsen);

                        // Temperature
                        apAnalysis.Temperature.Add(temperature);

                        // Diag. State
                        apAnalysis.DiagState.Add(apMod.DiagState.Complete);

                        // A module is only added after all its reads complete without a break. A
                        // break in the voltage block leaves the loop before this line.
                        APAnalysisSelectedModules.Add(APSelectedItem);
                    }
                }

                // First per-port pass: it creates a series for each enabled port and metric. The
                // same skip condition recurs in the two later loops, and all three must stay
                // identical so those loops never hit a null slot.
                for (int i = 0; i < 3; i++)
                {
                    if ((i == 0 && !AnalysisInPort) || (i == 1 && !AnalysisOutPort) || (i == 2 && !AnalysisTPort))
                    {
                        continue;
                    }

                    // Each port has one fixed colour shared by all its series, and each metric has
                    // its own line style. The legend title is the metric prefix plus "IN", "OUT"
                    // or "T".
                    OxyColor lineColor = OxyColors.Black;
                    string lineTitle = "";
                    switch (i)
                    {
                        case 0:
                            lineTitle = "IN";
                            lineColor = OxyColor.FromArgb(0xFF, 0x4E, 0x9A, 0x06);
                            break;
                        case 1:
                            lineTitle = "OUT";
                            lineColor = OxyColor.FromArgb(0xFF, 0xC8, 0x8D, 0x00);
                            break;
                        case 2:
                            lineTitle = "T";
                            lineColor = OxyColor.FromArgb(0xFF, 0xCC, 0x00, 0x00);
                            break;
                    }
                    if (AnalysisCRCError)
                    {
                        seriesListErrorCountCRC[i] = new LineSeries { Title = "CRC " + lineTitle, Color = lineColor, MarkerSize = 2.5 };
                    }
                    // Invalid-slot series exist only when the selected module's code passes
                    // IsAPMasterModule. The point and model loops repeat this test, so a
                    // non-master module never touches these null slots.
                    if (APHelpers.IsAPMasterModule(SelectedItem.ModuleCode) && AnalysisInvSlotCounter)
                    {
                        seriesListErrorCountInvSlot[i] = new LineSeries { Title = "InvSlot " + lineTitle, LineStyle = LineStyle.DashDotDot, Color = lineColor };
                    }
                    if (AnalysisMaxEVM)
                    {
                        seriesMaxEVM[i] = new LineSeries { Title = "EVM " + lineTitle, LineStyle = LineStyle.Dot, Color = lineColor };
                    }
                    if (AnalysisAGC)
                    {
                        seriesAGC[i] = new LineSeries { Title = "AGC " + lineTitle, Color = lineColor };
                    }
                    if (AnalysisAGCMin)
                    {
                        seriesAGCMin[i] = new LineSeries { Title = "MinAGC " + lineTitle, LineStyle = LineStyle.Dash, Color = lineColor };
                    }
                    if (AnalysisAGCMax)
                    {
                        seriesAGCMax[i] = new LineSeries { Title = "MaxAGC " + lineTitle, LineStyle = LineStyle.LongDashDotDot, Color = lineColor };
                    }
                    if (AnalysisACGain)
                    {
                        seriesACGain[i] = new LineSeries { Title = "ACGain " + lineTitle, LineStyle = LineStyle.DashDashDot, Color = lineColor };
                    }
                    if (AnalysisDCGain)
                    {
                        seriesDCGain[i] = new LineSeries { Title = "DCGain " + lineTitle, LineStyle = LineStyle.DashDotDot, Color = lineColor };
                    }
                    // Decode and protocol error series need ExtendedCRC on the selected module in
                    // addition to their own option.
                    if (SelectedItem.ExtendedCRC)
                    {
                        if (AnalysisProtocolError)
                        {
                            seriesListErrorCountProtocolErrors[i] = new LineSeries { Title = "Prot " + lineTitle, LineStyle = LineStyle.Dash, Color = lineColor };
                        }
                        if (AnalysisDecodeError)
                        {
                            seriesListErrorCountDecodeErrors[i] = new LineSeries { Title = "Dec " + lineTitle, LineStyle = LineStyle.Dot, Color = lineColor };
                        }
                    }
                    // One option drives four series per port: port mode, its change count, link
                    // state and its change count. They are created together and used together
                    // below.
                    if (AnalysisPortModeLinkState)
                    {
                        seriesPortMode[i] = new LineSeries { Title = "PM " + lineTitle, LineStyle = LineStyle.Dot, Color = lineColor };
                        seriesPortModeChanges[i] = new LineSeries { Title = "λ PM " + lineTitle, LineStyle = LineStyle.Dash, Color = lineColor };
                        seriesLinkState[i] = new LineSeries { Title = "LS " + lineTitle, LineStyle = LineStyle.Solid, Color = lineColor };
                        seriesLinkStateChanges[i] = new LineSeries { Title = "λ LS " + lineTitle, LineStyle = LineStyle.DashDot, Color = lineColor };
                    }
                    if (AnalysisPhyReset)
                    {
                        seriesSoftResetCounter[i] = new LineSeries { Title = "SR " + lineTitle, LineStyle = LineStyle.Dot, Color = lineColor, ToolTip = "Soft Resets " + lineTitle + " Port" };
                        seriesHardResetCounter[i] = new LineSeries { Title = "HR " + lineTitle, LineStyle = LineStyle.Dash, Color = lineColor, ToolTip = "Hard Resets " + lineTitle + " Port" };
                    }
                }

                // Only the module whose APIndex equals SelectedItem.APIndex is charted. If
                // SelectedItem was not among the recorded modules, the method returns here, before
                // any plot, the timer or the running flag is set.
                Tuple<ushort, APAnalysis> apModData = APAnalysisSelectedModules.FirstOrDefault(e => e.Item1.Equals(SelectedItem.APIndex));
                if (apModData == null)
                {
                    return;
                }

                // Second per-port pass: it puts the baseline sample of the charted module into
                // each series at x = 0 s.
                for (int i = 0; i < 3; i++)
                {
                    if ((i == 0 && !AnalysisInPort) || (i == 1 && !AnalysisOutPort) || (i == 2 && !AnalysisTPort))
                    {
                        continue;
                    }

                    if (AnalysisCRCError)
                    {
                        uint curValueCRC = apModData.Item2.CRCErrors.Last()[i];
                        // A logarithmic axis cannot show 0, so on a log view a zero count is
                        // plotted as 0.1, matching the axis minimum. For example, 0 CRC errors are
                        // drawn at 0.1 and 3 errors at 3. Linear view plots the raw value.
                        if (SelectedAPAnalysisModuleAxisView.Equals(APAxisView.Logarithmic) && curValueCRC == 0)
                        {
                            seriesListErrorCountCRC[i].Points.Add(new DataPoint(0, curValueCRC + 0.1));
                        }
                        else
                        {
                            seriesListErrorCountCRC[i].Points.Add(new DataPoint(0, curValueCRC));
                        }
                    }

                    // This uses the same condition as the series creation, so the slot is non-null
                    // whenever it is used.
                    if (AnalysisInvSlotCounter && APHelpers.IsAPMasterModule(SelectedItem.ModuleCode))
                    {
                        uint curValueInvSlot = apModData.Item2.InvalidSlotCounter.Last()[i];
                        if (SelectedAPAnalysisModuleAxisView.Equals(APAxisView.Logarithmic) && curValueInvSlot == 0)
                        {
                            seriesListErrorCountInvSlot[i].Points.Add(new DataPoint(0, curValueInvSlot + 0.1));
                        }
                        else
                        {
                            seriesListErrorCountInvSlot[i].Points.Add(new DataPoint(0, curValueInvSlot));
                        }
                    }

                    if (SelectedItem.ExtendedCRC)
                    {
                        if (AnalysisDecodeError)
                        {
                            uint curValueDecode = apModData.Item2.DecodeErrors.Last()[i];
                            if (SelectedAPAnalysisModuleAxisView.Equals(APAxisView.Logarithmic) && curValueDecode == 0)
                            {
                                seriesListErrorCountDecodeErrors[i].Points.Add(new DataPoint(0, curValueDecode + 0.1));
                            }
                            else
                            {
                                seriesListErrorCountDecodeErrors[i].Points.Add(new DataPoint(0, curValueDecode));
                            }
                        }

                        if (AnalysisProtocolError)
                        {
                            uint curValueProt = apModData.Item2.ProtocolErrors.Last()[i];
                            if (SelectedAPAnalysisModuleAxisView.Equals(APAxisView.Logarithmic) && curValueProt == 0)
                            {
                                seriesListErrorCountProtocolErrors[i].Points.Add(new DataPoint(0, curValueProt + 0.1));
                            }
                            else
                            {
                                seriesListErrorCountProtocolErrors[i].Points.Add(new DataPoint(0, curValueProt));
                            }
                        }
                    }

                    // LinkInfo metrics are plotted raw with no log adjustment, because their model
                    // always uses a linear y axis.
                    if (AnalysisMaxEVM)
                    {
                        seriesMaxEVM[i].Points.Add(new DataPoint(0, apModData.Item2.MaxEVM.Last()[i]));
                    }

                    if (AnalysisAGC)
                    {
                        seriesAGC[i].Points.Add(new DataPoint(0, apModData.Item2.AGC.Last()[i]));
                    }

                    if (AnalysisDCGain)
                    {
                        seriesDCGain[i].Points.Add(new DataPoint(0, apModData.Item2.DCGain.Last()[i]));
                    }

                    if (AnalysisACGain)
                    {
                        seriesACGain[i].Points.Add(new DataPoint(0, apModData.Item2.ACGain.Last()[i]));
                    }

                    if (AnalysisAGCMin)
                    {
                        seriesAGCMin[i].Points.Add(new DataPoint(0, apModData.Item2.AgcMin.Last()[i]));
                    }

                    if (AnalysisAGCMax)
                    {
                        seriesAGCMax[i].Points.Add(new DataPoint(0, apModData.Item2.AgcMax.Last()[i]));
                    }

                    if (AnalysisPortModeLinkState)
                    {
                        seriesPortMode[i].Points.Add(new DataPoint(0, apModData.Item2.PortMode.Last()[i]));
                        seriesPortModeChanges[i].Points.Add(new DataPoint(0, apModData.Item2.PortModeChanges.Last()[i]));
                        seriesLinkState[i].Points.Add(new DataPoint(0, apModData.Item2.LinkState.Last()[i]));
                        seriesLinkStateChanges[i].Points.Add(new DataPoint(0, apModData.Item2.LinkStateChanges.Last()[i]));
                    }

                    if (AnalysisPhyReset)
                    {
                        seriesSoftResetCounter[i].Points.Add(new DataPoint(0, apModData.Item2.SoftResetCounter.Last()[i]));
                        seriesHardResetCounter[i].Points.Add(new DataPoint(0, apModData.Item2.HardResetCounter.Last()[i]));
                    }
                }

                // Voltages, temperature and diag state each take one module-wide point at x = 0,
                // read from the last entry of their lists.
                if (AnalysisVoltage)
                {
                    seriesVoltages[0].Points.Add(new DataPoint(0, apModData.Item2.UElsen.Last()));
                    seriesVoltages[1].Points.Add(new DataPoint(0, apModData.Item2.ULoad.Last()));
                }

                if (AnalysisTemperature)
                {
                    seriesTemperature.Points.Add(new DataPoint(0, apModData.Item2.Temperature.Last()));
                }
                
                // The diag value comes from apMod.DiagState.Complete, taken from the module list
                // when sampled, not from a parameter read.
                if (AnalysisDiagStatus)
                {
                    seriesDiagStatus.Points.Add(new DataPoint(0, apModData.Item2.DiagState.Last()));  
                }

                // Model 0 is built only when some error metric is enabled. Later code touches
                // model 0 only under these same flags, so it is never null when used.
                if (AnalysisCRCError | AnalysisDecodeError | AnalysisProtocolError | AnalysisInvSlotCounter)
                {
                    APAnalysisModel[0] = new ViewResolvingPlotModel() { Title = String.Format("Errors (Mod. {0})", apModData.Item1) };
                    APAnalysisModel[0].Legends.Add(new Legend() { LegendTitle = "", LegendPosition = LegendPosition.RightTop, IsLegendVisible = AnalysisShowLegend });
                    APAnalysisModel[0].Axes.Add(new LinearAxis()
                    {
                        Key = "xAxis",
                        Position = AxisPosition.Bottom,
                        Title = "Time [s]",
                        Maximum = 60,
                        AbsoluteMinimum = 0
                    });
                    // The y axis follows the axis view chosen at start. Log scale has a floor of
                    // 0.1, matching the zero substitution above, while linear scale starts at 0.
                    if (SelectedAPAnalysisModuleAxisView == APAxisView.Logarithmic)
                    {
                        APAnalysisModel[0].Axes.Add(new LogarithmicAxis()
                        {
                            Key = "yAxis",
                            Position = AxisPosition.Left,
                            Title = "Errors",
                            MinimumMajorStep = 1,
                            AbsoluteMinimum = 0.1,
                            Minimum = 0.1
                        });
                    }
                    else
                    {
                        APAnalysisModel[0].Axes.Add(new LinearAxis()
                        {
                            Key = "yAxis",
                            Position = AxisPosition.Left,
                            Title = "Errors",
                            AbsoluteMinimum = 0
                        });
                    }
                }

                // Models 1 to 6 are always built. Whether each one is shown is decided later, when
                // the list is filled. Every model's x axis spans 0 to 60 s at the start and cannot
                // be panned below 0.
                APAnalysisModel[1] = new ViewResolvingPlotModel() { Title = String.Format("LinkInfo (Mod. {0})", apModData.Item1) };
                APAnalysisModel[1].Legends.Add(new Legend() { LegendTitle = "", LegendPosition = LegendPosition.RightTop, IsLegendVisible = AnalysisShowLegend });
                APAnalysisModel[1].Axes.Add(new LinearAxis()
                {
                    Key = "xAxis",
                    Position = AxisPosition.Bottom,
                    Title = "Time [s]",
                    Maximum = 60,
                    AbsoluteMinimum = 0
                });
                // The LinkInfo y axis has an initial maximum of 110 and a floor of 0.
                APAnalysisModel[1].Axes.Add(new LinearAxis()
                {
                    Key = "yAxis",
                    Position = AxisPosition.Left,
                    Title = "LinkInfo values",
                    AbsoluteMinimum = 0,
                    Maximum = 110
                });

                APAnalysisModel[2] = new ViewResolvingPlotModel() { Title = String.Format("Voltages (Mod. {0})", apModData.Item1) };
                APAnalysisModel[2].Legends.Add(new Legend() { LegendTitle = "", LegendPosition = LegendPosition.RightTop, IsLegendVisible = AnalysisShowLegend });
                APAnalysisModel[2].Axes.Add(new LinearAxis()
                {
                    Key = "xAxis",
                    Position = AxisPosition.Bottom,
                    Title = "Time [s]",
                    Maximum = 60,
                    AbsoluteMinimum = 0
                });
                // Voltages are charted in mV, with the y axis fixed from 0 to 30000, that is 0 to
                // 30 V.
                APAnalysisModel[2].Axes.Add(new LinearAxis()
                {
                    Key = "yAxis",
                    Position = AxisPosition.Left,
                    Title = "U(load/elsen) [mV]",
                    Minimum = 0,
                    AbsoluteMinimum = 0,
                    Maximum = 30000
                });

                APAnalysisModel[3] = new ViewResolvingPlotModel() { Title = String.Format("Port mode/Link state (Mod. {0})", apModData.Item1) };
                APAnalysisModel[3].Legends.Add(new Legend() { LegendTitle = "", LegendPosition = LegendPosition.RightTop, IsLegendVisible = AnalysisShowLegend });
                APAnalysisModel[3].Axes.Add(new LinearAxis()
                {
                    Key = "xAxis",
                    Position = AxisPosition.Bottom,
                    Title = "Time [s]",
                    Maximum = 60,
                    AbsoluteMinimum = 0
                });
                APAnalysisModel[3].Axes.Add(new LinearAxis()
                {
                    Key = "yAxis",
                    Position = AxisPosition.Left,
                    Title = "State-/Port-(Changes)",
                    AbsoluteMinimum = 0
                });

                APAnalysisModel[4] = new ViewResolvingPlotModel() { Title = String.Format("Phy Soft-/Hard-Resets (Mod. {0})", apModData.Item1) };
                APAnalysisModel[4].Legends.Add(new Legend() { LegendTitle = "", LegendPosition = LegendPosition.RightTop, IsLegendVisible = AnalysisShowLegend });
                APAnalysisModel[4].Axes.Add(new LinearAxis()
                {
                    Key = "xAxis",
                    Position = AxisPosition.Bottom,
                    Title = "Time [s]",
                    Maximum = 60,
                    AbsoluteMinimum = 0
                });
                APAnalysisModel[4].Axes.Add(new LinearAxis()
                {
                    Key = "yAxis",
                    Position = AxisPosition.Left,
                    Title = "Soft-/Hard-Resets",
                    AbsoluteMinimum = 0
                });

                APAnalysisModel[5] = new ViewResolvingPlotModel() { Title = String.Format("Diagnosis State (Mod. {0})", apModData.Item1) };
                APAnalysisModel[5].Legends.Add(new Legend() { LegendTitle = "", LegendPosition = LegendPosition.RightTop, IsLegendVisible = AnalysisShowLegend });
                APAnalysisModel[5].Axes.Add(new LinearAxis()
                {
                    Key = "xAxis",
                    Position = AxisPosition.Bottom,
                    Title = "Time [s]",
                    Maximum = 60,
                    AbsoluteMinimum = 0
                });
                // The diag state axis has an initial maximum of 60 and a floor of 0.
                APAnalysisModel[5].Axes.Add(new LinearAxis()
                {
                    Key = "yAxis",
                    Position = AxisPosition.Left,
                    Title = "Diag State",
                    Maximum = 60,
                    AbsoluteMinimum = 0
                });

                APAnalysisModel[6] = new ViewResolvingPlotModel() { Title = String.Format("Temperature (Mod. {0})", apModData.Item1) };
                APAnalysisModel[6].Legends.Add(new Legend() { LegendTitle = "", LegendPosition = LegendPosition.RightTop, IsLegendVisible = AnalysisShowLegend });
                APAnalysisModel[6].Axes.Add(new LinearAxis()
                {
                    Key = "xAxis",
                    Position = AxisPosition.Bottom,
                    Title = "Time [s]",
                    Maximum = 60,
                    AbsoluteMinimum = 0
                });
                APAnalysisModel[6].Axes.Add(new LinearAxis()
                {
                    Key = "yAxis",
                    Position = AxisPosition.Left,
                    Title = "Temperature [°C]",
                    AbsoluteMinimum = 0
                });

                // Third per-port pass: it attaches each enabled series to its model. Error series
                // go to model 0, LinkInfo to 1, port mode and link state to 3, and resets to 4.
                for (int i = 0; i < 3; i++)
                {
                    if ((i == 0 && !AnalysisInPort) || (i == 1 && !AnalysisOutPort) || (i == 2 && !AnalysisTPort))
                    {
                        continue;
                    }

                    if (AnalysisCRCError)
                    {
                        APAnalysisModel[0].Series.Add(seriesListErrorCountCRC[i]);
                    }
                    // Same guard as before. This also ensures model 0 exists, because
                    // AnalysisInvSlotCounter is one of the flags that builds it.
                    if (AnalysisInvSlotCounter && APHelpers.IsAPMasterModule(SelectedItem.ModuleCode))
                    {
                        APAnalysisModel[0].Series.Add(seriesListErrorCountInvSlot[i]);
                    }
                    if (SelectedItem.ExtendedCRC)
                    {
                        if (AnalysisDecodeError)
                        {
                            APAnalysisModel[0].Series.Add(seriesListErrorCountDecodeErrors[i]);
                        }
                        if (AnalysisProtocolError)
                        {
                            APAnalysisModel[0].Series.Add(seriesListErrorCountProtocolErrors[i]);
                        }
                    }

                    if (AnalysisMaxEVM)
                    {
                        APAnalysisModel[1].Series.Add(seriesMaxEVM[i]);
                    }
                    if (AnalysisAGC)
                    {
                        APAnalysisModel[1].Series.Add(seriesAGC[i]);
                    }
                    if (AnalysisAGCMin)
                    {
                        APAnalysisModel[1].Series.Add(seriesAGCMin[i]);
                    }
                    if (AnalysisAGCMax)
                    {
                        APAnalysisModel[1].Series.Add(seriesAGCMax[i]);
                    }
                    if (AnalysisDCGain)
                    {
                        APAnalysisModel[1].Series.Add(seriesDCGain[i]);
                    }
                    if (AnalysisACGain)
                    {
                        APAnalysisModel[1].Series.Add(seriesACGain[i]);
                    }

                    if (AnalysisPortModeLinkState)
                    {
                        APAnalysisModel[3].Series.Add(seriesPortMode[i]);
                        APAnalysisModel[3].Series.Add(seriesPortModeChanges[i]);
                        APAnalysisModel[3].Series.Add(seriesLinkState[i]);
                        APAnalysisModel[3].Series.Add(seriesLinkStateChanges[i]);
                    }

                    if (AnalysisPhyReset)
                    {
                        APAnalysisModel[4].Series.Add(seriesSoftResetCounter[i]);
                        APAnalysisModel[4].Series.Add(seriesHardResetCounter[i]);
                    }
                }

                // A new collection is assigned instead of refilling the cleared one, so each
                // chart's index counts up from 0.
                APAnalysisModelList = new ObservableCollection<CRCModule>() { };

                // Each model is added only if at least one of its metrics is enabled.
                // InvalidatePlot(true) makes OxyPlot pick up the series and points added above.
                if (AnalysisCRCError | AnalysisDecodeError | AnalysisProtocolError | AnalysisInvSlotCounter)
                {
                    APAnalysisModel[0].InvalidatePlot(true);
                    // The first argument is the current list count, so charts are numbered in
                    // insertion order. For example, with only voltage and temperature enabled,
                    // voltage gets index 0 and temperature gets index 1.
                    APAnalysisModelList.Add(new CRCModule(APAnalysisModelList.Count, APAnalysisModel[0], AnalysisPlotHeight, APAnalysisType.APError));
                }

                // This must list the same six flags that add series to model 1. Otherwise an
                // enabled metric would never be shown, or an empty chart would be.
                if (AnalysisMaxEVM || AnalysisAGC || AnalysisDCGain || AnalysisACGain || AnalysisAGCMax || AnalysisAGCMin )
                {
                    APAnalysisModel[1].InvalidatePlot(true);
                    APAnalysisModelList.Add(new CRCModule(APAnalysisModelList.Count, APAnalysisModel[1], AnalysisPlotHeight, APAnalysisType.APLinkInfo));
                }

                // Voltage, diag and temperature series are attached here, in the same block that
                // publishes their models, instead of in the per-port loop.
                if (AnalysisVoltage)
                {
                    APAnalysisModel[2].Series.Add(seriesVoltages[0]);
                    APAnalysisModel[2].Series.Add(seriesVoltages[1]);
                    APAnalysisModel[2].InvalidatePlot(true);
                    APAnalysisModelList.Add(new CRCModule(APAnalysisModelList.Count, APAnalysisModel[2], AnalysisPlotHeight, APAnalysisType.Voltage));
                }

                if (AnalysisPortModeLinkState)
                {
                    APAnalysisModel[3].InvalidatePlot(true);
                    APAnalysisModelList.Add(new CRCModule(APAnalysisModelList.Count, APAnalysisModel[3], AnalysisPlotHeight, APAnalysisType.PortModeLinkState));
                }

                if (AnalysisPhyReset)
                {
                    APAnalysisModel[4].InvalidatePlot(true);
                    APAnalysisModelList.Add(new CRCModule(APAnalysisModelList.Count, APAnalysisModel[4], AnalysisPlotHeight, APAnalysisType.APPhyResets));
                }

                // The diag chart is published with APAnalysisType.Diagnosis.
                if (AnalysisDiagStatus)
                {
                    APAnalysisModel[5].Series.Add(seriesDiagStatus);
                    APAnalysisModel[5].InvalidatePlot(true);
                    APAnalysisModelList.Add(new CRCModule(APAnalysisModelList.Count, APAnalysisModel[5], AnalysisPlotHeight, APAnalysisType.Diagnosis));
                }

                if (AnalysisTemperature)
                {
                    APAnalysisModel[6].Series.Add(seriesTemperature);
                    APAnalysisModel[6].InvalidatePlot(true);
                    APAnalysisModelList.Add(new CRCModule(APAnalysisModelList.Count, APAnalysisModel[6], AnalysisPlotHeight, APAnalysisType.Temperature));
                }

                // remember the start time
                dateStartTime = DateTime.Now;

                // Create the update timer and a Semaphore
                evmTimer = new System.Timers.Timer();
                // System.Timers.Timer raises Elapsed on a thread pool thread every 5000 ms, so
                // BackgroundAPAnalysisUpdate runs off the UI thread every 5 s.
                evmTimer.Interval = 5000;
                // A new semaphore with initial and maximum count 1 is created for this run, so at
                // most one holder can own it at a time.
                _evm_measurement_semaphore = new Semaphore(1, 1);
                evmTimer.Enabled = true;
                // The handler is attached after the timer is enabled. The first tick comes only
                // after the 5 s interval.
                evmTimer.Elapsed += BackgroundAPAnalysisUpdate;

                // The running flag is set last. Every earlier return or exception leaves it false,
                // so the next invocation tries to start again.
                xAPAnalysisRunning = true;
            }
            catch (Exception ex)
            {
                // An exception anywhere in setup is logged by message only, and
                // ClearLiveAnalysisTimer is called to tear down whatever was started. The early
                // returns inside the try do not reach this cleanup.
                CreateLogEntry(LogLevel.Error, "Exception occured at AP analysis: " + ex.Message);
                ClearLiveAnalysisTimer();
            }
        }
    }
}
