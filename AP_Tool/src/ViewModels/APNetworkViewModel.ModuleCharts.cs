/*
 * Builds the OxyPlot charts for the selected module's imported log and publishes them as the
 * CRCModule entries in CRCModuleModelList. The data flows from the SelectedItem log arrays into
 * LineSeries objects, then into a fixed array of plot models, and then into a new observable
 * collection. Slot 0 holds the error counters, slot 1 the EVM values and slot 2 the voltages. The
 * per-port input charts follow from slot 3, and the output charts come after them. The port
 * switches (LogInPort, LogOutPort, LogTPort), the axis view and the time settings (LogTimeRef,
 * LogTimeAdaption, offsets and duration) are read from view-model state. The time-window
 * properties are also written back, so each run feeds the comparisons of the next.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Windows;
using System.Diagnostics;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Compression;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zallevia.DialogService;
using Zallevia.CustomWindow;
using AP_Tool.ObjectModels;
using AP_Tool.Helper;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot;
using OxyPlot.Legends;
using System.Windows.Documents;
using System.Windows.Threading;

namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
        #region RelayCommands
        /// <summary>
        /// The CommunityToolkit source generator turns this method into an UpdateCRCModuleCommand
        /// ICommand that the view can bind to. It takes no parameter and reads everything from
        /// SelectedItem and the view-model's log display settings.
        /// </summary>
        [RelayCommand]
        private void UpdateCRCModule()
        {
            // Holds the largest error-type counter seen across the enabled ports and cycles. It
            // stays 0 when nothing is enabled or every counter is zero. It sets the upper bound of
            // the error chart's y axis.
            int MaxDataValue = 0;
            // Captures LogPlotHeight once, so every CRCModule built in this run gets the same
            // height even if the property changes partway through.
            int plotHeight = LogPlotHeight;
            try
            {
                // Nothing is rebuilt unless there is at least one AP, a selection, and every
                // LinkInfo array that is indexed without further checks is present. The CRC
                // counter must also hold at least one element. If this guard fails, the existing
                // CRCModuleModelList is left untouched, not cleared.
                if (APList != null && APList.Count > 0 && SelectedItem != null && SelectedItem.LogDataCRCErrorCounter != null && SelectedItem.LogDataMaxEvm != null && SelectedItem.LogDataAGC != null && SelectedItem.LogDataDCGain != null && SelectedItem.LogDataACGain != null && SelectedItem.LogDataAGCMax != null && SelectedItem.LogDataAGCMin != null && SelectedItem.LogDataCRCErrorCounter.Length > 0)
                {
                    // Clears the current charts first. If an exception is thrown later, the catch
                    // block leaves this cleared list in place, because the replacement collection
                    // is only assigned near the end.
                    if (CRCModuleModelList != null)
                        CRCModuleModelList.Clear();

                    // Fixed slot layout: 0 holds errors, 1 holds LinkInfo/EVM and 2 holds
                    // voltages. The input charts start at 3, and the output charts start at 3 +
                    // inputModuleCount. With four input and four output ports the highest slot
                    // used is 10, so fifteen slots leave room to spare.
                    ViewResolvingPlotModel[] plotmodel = new ViewResolvingPlotModel[15];
                    // Each of these arrays has one entry per port index, where 0 is IN, 1 is OUT
                    // and 2 is T. An entry stays null when its port is switched off or its feature
                    // flag is not set.
                    LineSeries[] crcErrorValues = new LineSeries[3];
                    LineSeries[] invSlotValues = new LineSeries[3];
                    LineSeries[] decEvErrorValues = new LineSeries[3];
                    LineSeries[] protErrorValues = new LineSeries[3];
                    LineSeries[] PUAlignValues = new LineSeries[3];
                    LineSeries[] maxEVMValue = new LineSeries[3];
                    LineSeries[] AGCValue = new LineSeries[3];
                    LineSeries[] MinAGCValue = new LineSeries[3];
                    LineSeries[] MaxAGCValue = new LineSeries[3];
                    LineSeries[] ACGainValue = new LineSeries[3];
                    LineSeries[] DCGainValue = new LineSeries[3];
                    LineSeries[] UelsenValue = new LineSeries[2];
                    LineSeries[] DiagStateValue = new LineSeries[1];
                    LineSeries[] TemperatureValue = new LineSeries[1];
                    LineSeries[] UptimeValue = new LineSeries[1];
                    // Each list gets one LineSeries array per port, with one series per logged
                    // byte and an optional status series. The lists stay null when the matching
                    // log array is missing, and the later loops only touch them behind the same
                    // null checks.
                    List<LineSeries[]> logInputData = null;
                    List<LineSeries[]> logOutputData = null;

                    // Both counts default to a single port. Each becomes 4 when the module is
                    // treated as IO-Link. The counts decide how the log rows are split into
                    // per-port blocks and how many chart slots are used.
                    int inputModuleCount = 1;
                    int outputModuleCount = 1;

                    #region Input / Process Data
                    // LogDataInput is indexed as [row, cycle]. GetLength(0) gives the byte rows
                    // and GetLength(1) gives the logged cycles.
                    if (SelectedItem.LogDataInput != null)
                    {
                        // Unlike the output block, the input side also counts as IO-Link when the
                        // item reports IOLinkSupport, not only when the module code says so.
                        if (APHelpers.IsIOLModule(SelectedItem.ModuleCode) || SelectedItem.IOLinkSupport)
                        {
                            inputModuleCount = 4;
                        }

                        // A new list is created on every run, so series from a previous call are
                        // never reused. Entries are appended in port order, which lets
                        // logInputData[module] line up with the loop index.
                        logInputData = new List<LineSeries[]>();

                        for (int module = 0; module < inputModuleCount; module++)
                        {
                            #region IOL
                            if (APHelpers.IsIOLModule(SelectedItem.ModuleCode) || SelectedItem.IOLinkSupport)
                            {
                                // Ports whose IO-Link device matches this exact vendor and device
                                // ID pair are decoded as two floats plus two status bytes, instead
                                // of as raw bytes. Other ports fall through to the generic byte
                                // layout below.
                                if (SelectedItem.IOLDeviceList[module].VendorId == 1291 && SelectedItem.IOLDeviceList[module].DeviceId == 1346500)
                                {
                                    // Four series per port, in the order pressure, temperature,
                                    // Status_K and Status_IOL. The indices 0 to 3 used in the
                                    // point loop below rely on this order.
                                    logInputData.Add(new LineSeries[4]);

                                    logInputData[module][0] = new LineSeries();
                                    logInputData[module][0].Title = "Pressure [kPa]";

                                    logInputData[module][1] = new LineSeries();
                                    logInputData[module][1].Title = "Temperature [°C]";

                                    logInputData[module][2] = new LineSeries();
                                    logInputData[module][2].Title = "Status_K";

                                    logInputData[module][3] = new LineSeries();
                                    logInputData[module][3].Title = "Status_IOL";

                                    // The input chart for port n lives at slot 3 + n. The later
                                    // axis-range and series-attachment loops look it up by that
                                    // same index.
                                    plotmodel[3 + module] = new ViewResolvingPlotModel();
                                    plotmodel[3 + module].Legends.Add(new Legend { LegendTitle = "", LegendPosition = LegendPosition.RightTop, IsLegendVisible = LogImportShowLegend });
                                    plotmodel[3 + module].Axes.Add(new OxyPlot.Axes.LinearAxis { Key = "xAxis", Position = AxisPosition.Bottom, Title = "Uptime [s]" });
                                    plotmodel[3 + module].Axes.Add(new OxyPlot.Axes.LinearAxis { Key = "yAxis", Position = AxisPosition.Left, Title = "Input value" });
                                    // AbsoluteMinimum 0 on both axes stops zooming or panning
                                    // below zero. The axes are found by their Key, so the keys set
                                    // just above must stay "xAxis" and "yAxis".
                                    plotmodel[3 + module].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "yAxis").AbsoluteMinimum = 0;
                                    plotmodel[3 + module].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "xAxis").AbsoluteMinimum = 0;

                                    // Walks every logged cycle, which is a column of LogDataInput.
                                    for (int cycle = 0; cycle < SelectedItem.LogDataInput.GetLength(1); cycle++)
                                    {
                                        // When a time array exists, stops at its end, so no cycle
                                        // beyond the recorded timestamps is read.
                                        if ((SelectedItem.LogDataTime != null) && (cycle >= SelectedItem.LogDataTime.Length))
                                        {
                                            break;
                                        }
                                        // A timestamp of 0 marks a cycle that is skipped entirely.
                                        // No point is added for it in any series, so the lines
                                        // jump over it.
                                        if (SelectedItem.LogDataTime != null && SelectedItem.LogDataTime[cycle] == 0)
                                        {
                                            continue;
                                        }

                                        // Scratch buffers for the four bytes of each float value.
                                        byte[] pressureInput = new byte[4];
                                        byte[] temperatureInput = new byte[4];

                                        // The rows are split into equal per-port blocks after
                                        // removing the four trailing status rows. For example,
                                        // with 36 rows the block size is (36 - 4) / 4 = 8. Port 2
                                        // then reads pressure from rows 16 to 19, temperature from
                                        // rows 20 to 23 and Status_K from row 24.
                                        for (int num = 0; num < 4; num++)
                                        {
                                            pressureInput[num] = (byte)SelectedItem.LogDataInput[num + module * ((SelectedItem.LogDataInput.GetLength(0) - 4) / inputModuleCount), cycle];
                                            temperatureInput[num] = (byte)SelectedItem.LogDataInput[4 + num + module * ((SelectedItem.LogDataInput.GetLength(0) - 4) / inputModuleCount), cycle];
                                        }

                                        // Real timestamps are used on the x axis only when the
                                        // time array covers every cycle column. Otherwise the
                                        // plain cycle index is used, so the chart still shows data
                                        // without time information.
                                        if (SelectedItem.LogDataTime != null && SelectedItem.LogDataTime.Length >= SelectedItem.LogDataInput.GetLength(1))
                                        {
                                            // The four bytes are reversed before
                                            // BitConverter.ToSingle, which reads in machine byte
                                            // order. On a little-endian PC this treats the logged
                                            // bytes as big-endian. Pressure is divided by 1000.
                                            // With LogTimeRef set, x is relative to the first
                                            // timestamp: times 1000 and 1005 become 0 and 5.
                                            logInputData[module][0].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), BitConverter.ToSingle(pressureInput.Reverse().ToArray(), 0) / 1000));
                                            logInputData[module][1].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), BitConverter.ToSingle(temperatureInput.Reverse().ToArray(), 0)));
                                            logInputData[module][2].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), SelectedItem.LogDataInput[8 + module * ((SelectedItem.LogDataInput.GetLength(0) - 4) / inputModuleCount), cycle]));
                                            // The Status_IOL row is taken from the trailing status
                                            // block, one row per port. With 36 rows and 8-byte
                                            // blocks, port 2 reads row 2 + 4 * 8 = 34.
                                            logInputData[module][3].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), SelectedItem.LogDataInput[module + 4 * ((SelectedItem.LogDataInput.GetLength(0) - 4) / inputModuleCount), cycle]));
                                        }
                                        else
                                        {
                                            // This fallback uses the cycle index as x. The values
                                            // are decoded exactly as in the timed branch.
                                            logInputData[module][0].Points.Add(new DataPoint(cycle, BitConverter.ToSingle(pressureInput.Reverse().ToArray(), 0) / 1000));
                                            logInputData[module][1].Points.Add(new DataPoint(cycle, BitConverter.ToSingle(temperatureInput.Reverse().ToArray(), 0)));
                                            logInputData[module][2].Points.Add(new DataPoint(cycle, SelectedItem.LogDataInput[8 + module * ((SelectedItem.LogDataInput.GetLength(0) - 4) / inputModuleCount), cycle]));
                                            logInputData[module][3].Points.Add(new DataPoint(cycle, SelectedItem.LogDataInput[module + 4 * ((SelectedItem.LogDataInput.GetLength(0) - 4) / inputModuleCount), cycle]));
                                        }
                                    }
                                    // Skips the generic byte handling below, because this port's
                                    // series are already complete.
                                    continue;
                                }
                                else
                                {
                                    // Generic IO-Link layout: every byte of the port block becomes
                                    // its own series "Bn". An extra "Status" series is read from
                                    // the shared trailing status rows.
                                    int length = SelectedItem.LogDataInput.GetLength(0);
                                    if (APHelpers.IsIOLModule(SelectedItem.ModuleCode) || SelectedItem.IOLinkSupport)
                                    {
                                        // The array size is taken before the four status rows are
                                        // subtracted. With 36 rows it holds 36 / 4 + 1 = 10 slots,
                                        // while only B0 to B7 (32 / 4 = 8) and Status at index 8
                                        // are filled. The unfilled slot stays null and is skipped
                                        // when series are attached to the chart.
                                        logInputData.Add(new LineSeries[(length / inputModuleCount) + 1]);
                                        length -= 4;
                                    }
                                    else
                                    {
                                        logInputData.Add(new LineSeries[length / inputModuleCount]);
                                    }

                                    // length now excludes the status rows on IO-Link modules, so
                                    // length / inputModuleCount is the per-port byte count. This
                                    // value is used for naming, for row offsets and as the Status
                                    // index.
                                    for (int signal = 0; signal < (length / inputModuleCount); signal++)
                                    {
                                        logInputData[module][signal] = new LineSeries();
                                        logInputData[module][signal].Title = "B" + signal.ToString();
                                    }
                                    // The Status series sits directly after the last byte series,
                                    // at index length / inputModuleCount.
                                    if (APHelpers.IsIOLModule(SelectedItem.ModuleCode) || SelectedItem.IOLinkSupport)
                                    {
                                        logInputData[module][(length / inputModuleCount)] = new LineSeries();
                                        logInputData[module][(length / inputModuleCount)].Title = "Status";
                                    }

                                    plotmodel[3 + module] = new ViewResolvingPlotModel();
                                    plotmodel[3 + module].Legends.Add(new Legend { LegendTitle = "", LegendPosition = LegendPosition.RightTop, IsLegendVisible = LogImportShowLegend });
                                    plotmodel[3 + module].Axes.Add(new OxyPlot.Axes.LinearAxis { Key = "xAxis", Position = AxisPosition.Bottom, Title = "Uptime [s]" });
                                    plotmodel[3 + module].Axes.Add(new OxyPlot.Axes.LinearAxis { Key = "yAxis", Position = AxisPosition.Left, Title = "Input value" });
                                    plotmodel[3 + module].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "yAxis").AbsoluteMinimum = 0;
                                    plotmodel[3 + module].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "xAxis").AbsoluteMinimum = 0;

                                    // Same cycle walk and skip rules as the float branch. A
                                    // missing time array allows every column, and a zero timestamp
                                    // drops the cycle.
                                    for (int cycle = 0; cycle < SelectedItem.LogDataInput.GetLength(1); cycle++)
                                    {
                                        if ((SelectedItem.LogDataTime != null) && (cycle >= SelectedItem.LogDataTime.Length))
                                        {
                                            break;
                                        }
                                        if (SelectedItem.LogDataTime != null && SelectedItem.LogDataTime[cycle] == 0)
                                        {
                                            continue;
                                        }

                                        // Port n's byte "signal" is read from row signal + n *
                                        // blockSize. For example, with a block size of 8, port 3's
                                        // B5 is row 29.
                                        for (int signal = 0; signal < (length / inputModuleCount); signal++)
                                        {
                                            if (SelectedItem.LogDataTime != null && SelectedItem.LogDataTime.Length >= SelectedItem.LogDataInput.GetLength(1))
                                            { logInputData[module][signal].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), SelectedItem.LogDataInput[signal + module * (length / inputModuleCount), cycle])); }
                                            else
                                            { logInputData[module][signal].Points.Add(new DataPoint(cycle, SelectedItem.LogDataInput[signal + module * (length / inputModuleCount), cycle])); }
                                        }
                                        // Each port's status byte is read from row module + 4 *
                                        // blockSize. With a block size of 8 the four ports use
                                        // rows 32 to 35.
                                        if (APHelpers.IsIOLModule(SelectedItem.ModuleCode) || SelectedItem.IOLinkSupport)
                                        {
                                            if (SelectedItem.LogDataTime != null && SelectedItem.LogDataTime.Length >= SelectedItem.LogDataInput.GetLength(1))
                                            { logInputData[module][(length / inputModuleCount)].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), SelectedItem.LogDataInput[module + 4 * (length / inputModuleCount), cycle])); }
                                            else
                                            { logInputData[module][(length / inputModuleCount)].Points.Add(new DataPoint(cycle, SelectedItem.LogDataInput[module + 4 * (length / inputModuleCount), cycle])); }
                                        }
                                    }
                                }

                            }
                            #endregion
                            else
                            {
                                #region standard
                                // Standard path, reached when the module is not treated as
                                // IO-Link. inputModuleCount is then 1 and the IO-Link checks below
                                // are false, so every row becomes one series "B0" to "Bn-1" of a
                                // single chart.
                                int length = SelectedItem.LogDataInput.GetLength(0);
                                if (APHelpers.IsIOLModule(SelectedItem.ModuleCode) || SelectedItem.IOLinkSupport)
                                {
                                    logInputData.Add(new LineSeries[(length / inputModuleCount) + 1]);
                                    length -= 4;
                                }
                                else
                                {
                                    logInputData.Add(new LineSeries[length / inputModuleCount]);
                                }

                                for (int signal = 0; signal < (length / inputModuleCount); signal++)
                                {
                                    logInputData[module][signal] = new LineSeries();
                                    logInputData[module][signal].Title = "B" + signal.ToString();
                                }
                                if (APHelpers.IsIOLModule(SelectedItem.ModuleCode) || SelectedItem.IOLinkSupport)
                                {
                                    logInputData[module][(length / inputModuleCount)] = new LineSeries();
                                    logInputData[module][(length / inputModuleCount)].Title = "Status";
                                }

                                // A single input chart is built at slot 3, with the same axes,
                                // keys and legend setting as the IO-Link charts.
                                plotmodel[3 + module] = new ViewResolvingPlotModel();
                                plotmodel[3 + module].Legends.Add(new Legend { LegendTitle = "", LegendPosition = LegendPosition.RightTop, IsLegendVisible = LogImportShowLegend });
                                plotmodel[3 + module].Axes.Add(new OxyPlot.Axes.LinearAxis { Key = "xAxis", Position = AxisPosition.Bottom, Title = "Uptime [s]" });
                                plotmodel[3 + module].Axes.Add(new OxyPlot.Axes.LinearAxis { Key = "yAxis", Position = AxisPosition.Left, Title = "Input value" });
                                plotmodel[3 + module].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "yAxis").AbsoluteMinimum = 0;
                                plotmodel[3 + module].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "xAxis").AbsoluteMinimum = 0;

                                // Cycle filtering matches the other chart loops. This keeps the
                                // input, output and error charts aligned on the same set of
                                // cycles.
                                for (int cycle = 0; cycle < SelectedItem.LogDataInput.GetLength(1); cycle++)
                                {
                                    if ((SelectedItem.LogDataTime != null) && (cycle >= SelectedItem.LogDataTime.Length))
                                    {
                                        break;
                                    }
                                    if (SelectedItem.LogDataTime != null && SelectedItem.LogDataTime[cycle] == 0)
                                    {
                                        continue;
                                    }

                                    // With one port the offset term is 0, so series B5 plots row 5
                                    // directly.
                                    for (int signal = 0; signal < (length / inputModuleCount); signal++)
                                    {
                                        if (SelectedItem.LogDataTime != null && SelectedItem.LogDataTime.Length >= SelectedItem.LogDataInput.GetLength(1))
                                        { logInputData[module][signal].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), SelectedItem.LogDataInput[signal + module * (length / inputModuleCount), cycle])); }
                                        else
                                        { logInputData[module][signal].Points.Add(new DataPoint(cycle, SelectedItem.LogDataInput[signal + module * (length / inputModuleCount), cycle])); }
                                    }
                                    // Kept for parity with the IO-Link path. It only adds a Status
                                    // series when the IO-Link condition holds.
                                    if (APHelpers.IsIOLModule(SelectedItem.ModuleCode) || SelectedItem.IOLinkSupport)
                                    {
                                        if (SelectedItem.LogDataTime != null && SelectedItem.LogDataTime.Length >= SelectedItem.LogDataInput.GetLength(1))
                                        { logInputData[module][(length / inputModuleCount)].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), SelectedItem.LogDataInput[module + 4 * (length / inputModuleCount), cycle])); }
                                        else
                                        { logInputData[module][(length / inputModuleCount)].Points.Add(new DataPoint(cycle, SelectedItem.LogDataInput[module + 4 * (length / inputModuleCount), cycle])); }
                                    }
                                }
                                #endregion
                            }
                        }
                    }
                    #endregion

                    #region Output/ Devide Data
                    // Output data uses the same [row, cycle] layout as the input data. The IO-Link
                    // decision here depends only on the module code, through the out parameter.
                    if (SelectedItem.LogDataOutput != null)
                    {
                        bool isIOL;
                        // isIOL is whatever IsIOLModule reports through its out parameter. It is
                        // used as 0 or 1 below through Convert.ToByte, so it drives both the
                        // status-row subtraction and the extra "OE" slot.
                        if (APHelpers.IsIOLModule(SelectedItem.ModuleCode, out isIOL))
                        {
                            outputModuleCount = 4;
                        }

                        // As on the input side, the list is rebuilt on every run and holds one
                        // series array per output port.
                        logOutputData = new List<LineSeries[]>();

                        for (int module = 0; module < outputModuleCount; module++)
                        {
                            // The size is (rows - 4 * isIOL) / ports + isIOL. For example, 36 rows
                            // on IO-Link give (36 - 4) / 4 + 1 = 9 series: B0 to B7 plus OE. Eight
                            // rows without IO-Link give 8 series.
                            logOutputData.Add(new LineSeries[(SelectedItem.LogDataOutput.GetLength(0) - 4 * Convert.ToByte(isIOL)) / outputModuleCount + Convert.ToByte(isIOL)]);

                            for (int signal = 0; signal < (SelectedItem.LogDataOutput.GetLength(0) - 4 * Convert.ToByte(isIOL)) / outputModuleCount; signal++)
                            {
                                logOutputData[module][signal] = new LineSeries();
                                logOutputData[module][signal].Title = "B" + signal.ToString();
                            }
                            // The OE series takes the last slot, (rows - 4) / ports, so it follows
                            // directly after the byte series.
                            if (isIOL)
                            {
                                logOutputData[module][(SelectedItem.LogDataOutput.GetLength(0) - 4) / outputModuleCount] = new LineSeries();
                                logOutputData[module][(SelectedItem.LogDataOutput.GetLength(0) - 4) / outputModuleCount].Title = "OE";
                            }

                            // Output charts come after all input charts. With four input ports,
                            // output port 0 is slot 7. With one input port it is slot 4.
                            plotmodel[3 + inputModuleCount + module] = new ViewResolvingPlotModel();
                            plotmodel[3 + inputModuleCount + module].Legends.Add(new Legend { LegendTitle = "", LegendPosition = LegendPosition.RightTop, IsLegendVisible = LogImportShowLegend });
                            plotmodel[3 + inputModuleCount + module].Axes.Add(new OxyPlot.Axes.LinearAxis { Key = "xAxis", Position = AxisPosition.Bottom, Title = "Uptime [s]" });
                            plotmodel[3 + inputModuleCount + module].Axes.Add(new OxyPlot.Axes.LinearAxis { Key = "yAxis", Position = AxisPosition.Left, Title = "Output value" });
                            plotmodel[3 + inputModuleCount + module].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "yAxis").AbsoluteMinimum = 0;
                            plotmodel[3 + inputModuleCount + module].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "xAxis").AbsoluteMinimum = 0;

                            // The cycle loop runs over the output array's own column count. The
                            // same timestamp stop and zero-skip rules apply as for inputs.
                            for (int cycle = 0; cycle < SelectedItem.LogDataOutput.GetLength(1); cycle++)
                            {
                                if ((SelectedItem.LogDataTime != null) && (cycle >= SelectedItem.LogDataTime.Length))
                                {
                                    break;
                                }
                                if (SelectedItem.LogDataTime != null && SelectedItem.LogDataTime[cycle] == 0)
                                {
                                    continue;
                                }

                                // Port n's byte "signal" is read from row signal + n * blockSize,
                                // where blockSize excludes the four trailing OE rows on IO-Link
                                // modules.
                                for (int signal = 0; signal < (SelectedItem.LogDataOutput.GetLength(0) - 4 * Convert.ToByte(isIOL)) / outputModuleCount; signal++)
                                {
                                    if (SelectedItem.LogDataTime != null && SelectedItem.LogDataTime.Length >= SelectedItem.LogDataOutput.GetLength(1))
                                    {
                                        logOutputData[module][signal].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), SelectedItem.LogDataOutput[signal + module * ((SelectedItem.LogDataOutput.GetLength(0) - 4 * Convert.ToByte(isIOL)) / outputModuleCount), cycle]));
                                    }
                                    else
                                    {
                                        logOutputData[module][signal].Points.Add(new DataPoint(cycle, SelectedItem.LogDataOutput[signal + module * ((SelectedItem.LogDataOutput.GetLength(0) - 4 * Convert.ToByte(isIOL)) / outputModuleCount), cycle]));
                                    }
                                }
                                // Each port's OE value comes from trailing row module + 4 *
                                // blockSize. With 36 rows that is rows 32 to 35.
                                if (isIOL)
                                {
                                    if (SelectedItem.LogDataTime != null && SelectedItem.LogDataTime.Length >= SelectedItem.LogDataOutput.GetLength(1))
                                    {
                                        logOutputData[module][(SelectedItem.LogDataOutput.GetLength(0) - 4) / outputModuleCount].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), SelectedItem.LogDataOutput[module + 4 * ((SelectedItem.LogDataOutput.GetLength(0) - 4) / outputModuleCount), cycle]));
                                    }
                                    else
                                    {
                                        logOutputData[module][(SelectedItem.LogDataOutput.GetLength(0) - 4) / outputModuleCount].Points.Add(new DataPoint(cycle, SelectedItem.LogDataOutput[module + 4 * ((SelectedItem.LogDataOutput.GetLength(0) - 4) / outputModuleCount), cycle]));
                                    }

                                }
                            }
                        }
                    }
                    #endregion

                    #region CRC-Errors
                    // Creates the LinkInfo series only for ports whose display switch is on. Ports
                    // left off keep null entries, and every later loop filters on the same
                    // switches before touching them.
                    for (int module = 0; module < 3; module++)
                    {
                        // A continue inside this switch skips to the next port of the enclosing
                        // for loop; it does not leave the switch. This is how a disabled port is
                        // skipped.
                        switch (module)
                        {
                            case 0:
                                if (!LogInPort)
                                    continue;
                                break;
                            case 1:
                                if (!LogOutPort)
                                    continue;
                                break;
                            case 2:
                                if (!LogTPort)
                                    continue;
                                break;
                        }

                        // Each port gets one colour shared by all its series, and a suffix ("IN",
                        // "OUT" or "T") appended to every series title. Line style is what
                        // separates the different measurements of a port.
                        OxyColor color = OxyColors.Black;
                        string title = "";
                        switch (module)
                        {
                            case 0:
                                title = "IN";
                                color = OxyColor.FromArgb(0xFF, 0x4E, 0x9A, 0x06);
                                break;
                            case 1:
                                title = "OUT";
                                color = OxyColor.FromArgb(0xFF, 0xC8, 0x8D, 0x00);
                                break;
                            case 2:
                                title = "T";
                                color = OxyColor.FromArgb(0xFF, 0xCC, 0x00, 0x00);
                                break;
                        }

                        // The CRC, EVM, AGC, min/max AGC and gain series are created for every
                        // enabled port, because the timed loop below writes to all of them without
                        // further checks.
                        crcErrorValues[module] = new LineSeries() { Color = color, MarkerSize = 2.5, Title = "CRC " + title };
                        maxEVMValue[module] = new LineSeries() { LineStyle = LineStyle.Dot, Color = color, Title = "EVM " + title };
                        AGCValue[module] = new LineSeries() { Color = color, Title = "AGC " + title };
                        MinAGCValue[module] = new LineSeries() { LineStyle = LineStyle.Dash, Color = color, Title = "MinAGC " + title };
                        MaxAGCValue[module] = new LineSeries() { LineStyle = LineStyle.LongDashDotDot, Color = color, Title = "MaxAGC " + title };
                        ACGainValue[module] = new LineSeries() { LineStyle = LineStyle.DashDashDot, Color = color, Title = "ACGain " + title };
                        DCGainValue[module] = new LineSeries() { LineStyle = LineStyle.DashDotDot, Color = color, Title = "DCGain " + title };
                        // Invalid-slot series exist only for AP master modules. Every point-adding
                        // path checks the same condition.
                        if (APHelpers.IsAPMasterModule(SelectedItem.ModuleCode))
                        { invSlotValues[module] = new LineSeries() { LineStyle = LineStyle.DashDotDot, Color = color, Title = "InvSlot " + title }; }
                        // Protocol, decode and alignment series exist only when the item logs
                        // extended CRC data. Their point-adding code is gated by ExtendedCRC as
                        // well.
                        if (SelectedItem.ExtendedCRC)
                        {
                            protErrorValues[module] = new LineSeries() { LineStyle = LineStyle.Dash, Color = color, Title = "Prot " + title };
                            decEvErrorValues[module] = new LineSeries() { LineStyle = LineStyle.Dot, Color = color, Title = "Dec " + title };
                            PUAlignValues[module] = new LineSeries() { LineStyle = LineStyle.DashDot, Color = color, Title = "PUAlign " + title };
                        }
                    }
                    #endregion

                    #region TidyUp
                    //CRC
                    plotmodel[0] = new ViewResolvingPlotModel();
                    // Error chart at slot 0. Its y axis type depends on the selected axis view, so
                    // all later lookups of this axis must use the matching axis class.
                    plotmodel[0].Legends.Add(new Legend { LegendTitle = "", LegendPosition = LegendPosition.RightTop, IsLegendVisible = LogImportShowLegend });
                    plotmodel[0].Axes.Add(new OxyPlot.Axes.LinearAxis { Key = "xAxis", Position = AxisPosition.Bottom, Title = "Uptime [s]" });
                    // A logarithmic axis cannot show zero. Zero counts are therefore drawn at 0.1
                    // further down, and the axis floor is pinned to 0.1. MinimumMajorStep 1 keeps
                    // the major ticks at least one decade apart.
                    if (SelectedAPModuleAxisView == APAxisView.Logarithmic)
                    {
                        plotmodel[0].Axes.Add(new OxyPlot.Axes.LogarithmicAxis { Key = "yAxis", Position = AxisPosition.Left, Title = "Errors", MinimumMajorStep = 1 });
                    }
                    else
                    {
                        plotmodel[0].Axes.Add(new OxyPlot.Axes.LinearAxis { Key = "yAxis", Position = AxisPosition.Left, Title = "Errors" });
                    }
                    if (SelectedAPModuleAxisView == APAxisView.Logarithmic)
                    {
                        plotmodel[0].Axes.OfType<OxyPlot.Axes.LogarithmicAxis>().First(a => a.Key == "yAxis").AbsoluteMinimum = 0.1;
                        plotmodel[0].Axes.OfType<OxyPlot.Axes.LogarithmicAxis>().First(a => a.Key == "yAxis").Minimum = 0.1;
                    }
                    else
                    {
                        plotmodel[0].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "yAxis").AbsoluteMinimum = 0;
                    }
                    // The x axis of the error chart is always linear, whatever the y view.
                    plotmodel[0].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "xAxis").AbsoluteMinimum = 0;
                    //EVM, AGC and Gain
                    plotmodel[1] = new ViewResolvingPlotModel();
                    plotmodel[1].Legends.Add(new Legend { LegendTitle = "", LegendPosition = LegendPosition.RightTop, IsLegendVisible = LogImportShowLegend });
                    plotmodel[1].Axes.Add(new OxyPlot.Axes.LinearAxis { Key = "xAxis", Position = AxisPosition.Bottom, Title = "Uptime [s]" });
                    // LinkInfo chart at slot 1. Its y range is later fixed to 0 to 110.
                    plotmodel[1].Axes.Add(new OxyPlot.Axes.LinearAxis { Key = "yAxis", Position = AxisPosition.Left, Title = "LinkInfo values" });
                    plotmodel[1].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "yAxis").AbsoluteMinimum = 0;
                    plotmodel[1].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "xAxis").AbsoluteMinimum = 0;
                    //Voltage Values
                    plotmodel[2] = new ViewResolvingPlotModel();
                    plotmodel[2].Legends.Add(new Legend { LegendTitle = "", LegendPosition = LegendPosition.RightTop, IsLegendVisible = LogImportShowLegend });
                    plotmodel[2].Axes.Add(new OxyPlot.Axes.LinearAxis { Key = "xAxis", Position = AxisPosition.Bottom, Title = "Uptime [s]" });
                    // Voltage chart at slot 2, labelled in millivolts. Its y range is later fixed
                    // to 0 to 30000.
                    plotmodel[2].Axes.Add(new OxyPlot.Axes.LinearAxis { Key = "yAxis", Position = AxisPosition.Left, Title = "U(load/elsen) [mV]" });
                    plotmodel[2].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "yAxis").AbsoluteMinimum = 0;
                    plotmodel[2].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "xAxis").AbsoluteMinimum = 0;



                    // The main LinkInfo loop. Its columns come from the CRC counter array, and the
                    // other per-port arrays are indexed with the same [port, cycle] pair.
                    for (int cycle = 0; cycle < SelectedItem.LogDataCRCErrorCounter.GetLength(1); cycle++)
                    {
                        if ((SelectedItem.LogDataTime != null) && (cycle >= SelectedItem.LogDataTime.Length))
                        {
                            break;
                        }
                        if (SelectedItem.LogDataTime != null && SelectedItem.LogDataTime[cycle] == 0)
                        {
                            continue;
                        }

                        // Per cycle, each enabled port first updates MaxDataValue and then adds
                        // its points.
                        for (int module = 0; module < 3; module++)
                        {
                            switch (module)
                            {
                                case 0:
                                    if (!LogInPort)
                                        continue;
                                    break;
                                case 1:
                                    if (!LogOutPort)
                                        continue;
                                    break;
                                case 2:
                                    if (!LogTPort)
                                        continue;
                                    break;
                            }

                            // Only counters whose display flag is on raise MaxDataValue, so hidden
                            // counters cannot stretch the y axis.
                            if (LogCRCError)
                            {
                                if (SelectedItem.LogDataCRCErrorCounter[module, cycle] > MaxDataValue)
                                {
                                    MaxDataValue = SelectedItem.LogDataCRCErrorCounter[module, cycle];
                                }
                            }
                            // The invalid-slot counter is included in the maximum for extended-CRC
                            // items as well as for master modules.
                            if (SelectedItem.ExtendedCRC || APHelpers.IsAPMasterModule(SelectedItem.ModuleCode))
                            {
                                if (LogInvSlotCounter)
                                {
                                    if (SelectedItem.LogDataInvalidSlotCounter[module, cycle] > MaxDataValue)
                                    {
                                        MaxDataValue = SelectedItem.LogDataInvalidSlotCounter[module, cycle];
                                    }
                                }
                            }
                            if (SelectedItem.ExtendedCRC)
                            {
                                if (LogDecodeError)
                                {
                                    if (SelectedItem.LogDataDecodeErrorCounter[module, cycle] > MaxDataValue)
                                    {
                                        MaxDataValue = SelectedItem.LogDataDecodeErrorCounter[module, cycle];
                                    }
                                }
                                if (LogProtocolError)
                                {
                                    if (SelectedItem.LogDataProtocolErrorCounter[module, cycle] > MaxDataValue)
                                    {
                                        MaxDataValue = SelectedItem.LogDataProtocolErrorCounter[module, cycle];
                                    }
                                }
                            }

                            // Timed branch: every point uses the real or relative timestamp. The
                            // display flags decide which counters get points.
                            if (SelectedItem.LogDataTime != null && SelectedItem.LogDataTime.Length >= SelectedItem.LogDataCRCErrorCounter.GetLength(1))
                            {
                                if (LogCRCError)
                                {
                                    UInt16 crcvalue = SelectedItem.LogDataCRCErrorCounter[module, cycle];
                                    // On the logarithmic view only zero counts are lifted to 0.1,
                                    // so they sit on the axis floor. Any non-zero count is plotted
                                    // as it is.
                                    if (SelectedAPModuleAxisView.Equals(APAxisView.Logarithmic) && crcvalue == 0)
                                        crcErrorValues[module].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), crcvalue + 0.1));
                                    else
                                        crcErrorValues[module].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), crcvalue));
                                }
                                // The invalid-slot series exists only on master modules, so both
                                // the display flag and the module type are checked.
                                if (LogInvSlotCounter)
                                {
                                    if (APHelpers.IsAPMasterModule(SelectedItem.ModuleCode))
                                    {
                                        UInt16 invslotvalue = SelectedItem.LogDataInvalidSlotCounter[module, cycle];
                                        if (SelectedAPModuleAxisView.Equals(APAxisView.Logarithmic) && invslotvalue == 0)
                                            invSlotValues[module].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), invslotvalue + 0.1));
                                        else
                                            invSlotValues[module].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), invslotvalue));
                                    }
                                }
                                if (SelectedItem.ExtendedCRC)
                                {
                                    if (LogDecodeError)
                                    {
                                        UInt16 decErrvalue = SelectedItem.LogDataDecodeErrorCounter[module, cycle];
                                        if (SelectedAPModuleAxisView.Equals(APAxisView.Logarithmic) && decErrvalue == 0)
                                            decEvErrorValues[module].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), decErrvalue + 0.1));
                                        else
                                            decEvErrorValues[module].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), decErrvalue));
                                    }
                                    if (LogProtocolError)
                                    {
                                        UInt16 protErrvalue = SelectedItem.LogDataProtocolErrorCounter[module, cycle];
                                        if (SelectedAPModuleAxisView.Equals(APAxisView.Logarithmic) && protErrvalue == 0)
                                            protErrorValues[module].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), protErrvalue + 0.1));
                                        else
                                            protErrorValues[module].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), protErrvalue));
                                    }
                                    // Alignment data is optional even on extended-CRC items, so
                                    // its array is null-checked before indexing.
                                    if (LogPUAlignment && SelectedItem.LogDataPUAlignment != null)
                                    {
                                        byte alignvalue = SelectedItem.LogDataPUAlignment[module, cycle];
                                        if (SelectedAPModuleAxisView.Equals(APAxisView.Logarithmic) && alignvalue == 0)
                                            PUAlignValues[module].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), alignvalue + 0.1));
                                        else
                                            PUAlignValues[module].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), alignvalue));
                                    }
                                }
                                // EVM, AGC, gain and min/max AGC points are added on every timed
                                // cycle of an enabled port, with no display flag.
                                maxEVMValue[module].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), SelectedItem.LogDataMaxEvm[module, cycle]));
                                AGCValue[module].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), SelectedItem.LogDataAGC[module, cycle]));
                                DCGainValue[module].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), SelectedItem.LogDataDCGain[module, cycle]));
                                ACGainValue[module].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), SelectedItem.LogDataACGain[module, cycle]));
                                MinAGCValue[module].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), SelectedItem.LogDataAGCMin[module, cycle]));
                                MaxAGCValue[module].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), SelectedItem.LogDataAGCMax[module, cycle]));
                            }
                            else
                            {
                                // Untimed branch: x is the cycle index. The per-counter display
                                // flags are not consulted here.
                                UInt16 crcvalue = SelectedItem.LogDataCRCErrorCounter[module, cycle];
                                // Here every CRC value, including non-zero ones, is offset by 0.1
                                // when the view is logarithmic. For example, a count of 3 is drawn
                                // at 3.1.
                                if (SelectedAPModuleAxisView.Equals(APAxisView.Logarithmic))
                                    crcErrorValues[module].Points.Add(new DataPoint(cycle, crcvalue + 0.1));
                                else
                                    crcErrorValues[module].Points.Add(new DataPoint(cycle, crcvalue));

                                // Invalid-slot points are added for master modules. Zero values
                                // are lifted to 0.1 on the log view, as in the timed branch.
                                if (APHelpers.IsAPMasterModule(SelectedItem.ModuleCode))
                                {
                                    UInt16 invslotvalue = SelectedItem.LogDataInvalidSlotCounter[module, cycle];
                                    if (SelectedAPModuleAxisView.Equals(APAxisView.Logarithmic) && invslotvalue == 0)
                                        invSlotValues[module].Points.Add(new DataPoint(cycle, invslotvalue + 0.1));
                                    else
                                        invSlotValues[module].Points.Add(new DataPoint(cycle, invslotvalue));
                                }

                                if (SelectedItem.ExtendedCRC)
                                {
                                    UInt16 decErrvalue = SelectedItem.LogDataDecodeErrorCounter[module, cycle];
                                    if (SelectedAPModuleAxisView.Equals(APAxisView.Logarithmic) && decErrvalue == 0)
                                        decEvErrorValues[module].Points.Add(new DataPoint(cycle, decErrvalue + 0.1));
                                    else
                                        decEvErrorValues[module].Points.Add(new DataPoint(cycle, decErrvalue));

                                    UInt16 protErrvalue = SelectedItem.LogDataProtocolErrorCounter[module, cycle];
                                    if (SelectedAPModuleAxisView.Equals(APAxisView.Logarithmic) && protErrvalue == 0)
                                        protErrorValues[module].Points.Add(new DataPoint(cycle, protErrvalue + 0.1));
                                    else
                                        protErrorValues[module].Points.Add(new DataPoint(cycle, protErrvalue));
                                    // Alignment is optional here as well.
                                    if (SelectedItem.LogDataPUAlignment != null)
                                    {
                                        byte alignvalue = SelectedItem.LogDataPUAlignment[module, cycle];
                                        if (SelectedAPModuleAxisView.Equals(APAxisView.Logarithmic) && alignvalue == 0)
                                            PUAlignValues[module].Points.Add(new DataPoint(cycle, alignvalue + 0.1));
                                        else
                                            PUAlignValues[module].Points.Add(new DataPoint(cycle, alignvalue));
                                    }
                                }
                                // Only the EVM series receives points in this branch.
                                maxEVMValue[module].Points.Add(new DataPoint(cycle, SelectedItem.LogDataMaxEvm[module, cycle]));
                            }
                        }
                    }

                    // The U(load) series is created up front because both the Uelsen and the
                    // Uload-only branches append to it.
                    UelsenValue[1] = new LineSeries() { Title = "U(load)" };
                    // When Uelsen data exists it drives the loop. Uload points are then added only
                    // for cycles that also exist in Uload, so any extra Uload entries beyond the
                    // Uelsen length are not plotted.
                    if (SelectedItem.LogDataUelsen != null)
                    {
                        UelsenValue[0] = new LineSeries() { Title = "U(elsen)" };
                        for (int cycle = 0; cycle < SelectedItem.LogDataUelsen.Length; cycle++)
                        {
                            if (SelectedItem.LogDataTime != null && SelectedItem.LogDataTime.Length >= SelectedItem.LogDataUelsen.Length)
                            {
                                UelsenValue[0].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), SelectedItem.LogDataUelsen[cycle]));

                                // The length check guards against a Uload array shorter than the
                                // Uelsen array.
                                if (SelectedItem.LogDataUload != null && SelectedItem.LogDataUload.Length > cycle)
                                {
                                    UelsenValue[1].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), SelectedItem.LogDataUload[cycle]));
                                }
                            }
                            else
                            {
                                UelsenValue[0].Points.Add(new DataPoint(cycle, SelectedItem.LogDataUelsen[cycle]));
                                if (SelectedItem.LogDataUload != null && SelectedItem.LogDataUload.Length > cycle)
                                {
                                    UelsenValue[1].Points.Add(new DataPoint(cycle, SelectedItem.LogDataUload[cycle]));
                                }
                            }
                        }
                    }
                    else if (SelectedItem.LogDataUload != null)
                    {
                        // Uload-only case: every Uload entry is plotted. Timestamps are used when
                        // the time array is at least as long as the Uload array.
                        for (int cycle = 0; cycle < SelectedItem.LogDataUload.Length; cycle++)
                        {
                            if (SelectedItem.LogDataTime != null && SelectedItem.LogDataTime.Length >= SelectedItem.LogDataUload.Length)
                                UelsenValue[1].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), SelectedItem.LogDataUload[cycle]));
                            else
                                UelsenValue[1].Points.Add(new DataPoint(cycle, SelectedItem.LogDataUload[cycle]));
                        }
                    }

                    // The diagnostic-state series is filled only when timestamps cover every
                    // entry, and then always with timestamp x values.
                    if (SelectedItem.LogDataDiagState != null)
                    {
                        DiagStateValue[0] = new LineSeries() { LineStyle = LineStyle.Dot, Color = OxyColors.Black, Title = "Diag Status" };
                        if (SelectedItem.LogDataTime != null && SelectedItem.LogDataTime.Length >= SelectedItem.LogDataDiagState.Length)
                        {
                            for (int cycle = 0; cycle < SelectedItem.LogDataDiagState.Length; cycle++)
                            {
                                if (SelectedItem.LogDataTime != null && SelectedItem.LogDataTime.Length >= SelectedItem.LogDataDiagState.Length)
                                {
                                    DiagStateValue[0].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), SelectedItem.LogDataDiagState[cycle]));
                                }
                                else
                                {
                                    DiagStateValue[0].Points.Add(new DataPoint(cycle, SelectedItem.LogDataDiagState[cycle]));
                                }

                            }
                        }
                    }

                    // The temperature series is built only when timestamps cover every entry. When
                    // the time array is missing or shorter, it stays null.
                    if (SelectedItem.LogDataTemperature != null && SelectedItem.LogDataTime != null && SelectedItem.LogDataTime.Length >= SelectedItem.LogDataTemperature.Length)
                    {
                        TemperatureValue[0] = new LineSeries() { LineStyle = LineStyle.Dot, Color = OxyColors.Black, Title = "Temperature" };
                        for (int cycle = 0; cycle < SelectedItem.LogDataTemperature.Length; cycle++)
                        {
                            if (SelectedItem.LogDataTime != null && SelectedItem.LogDataTime.Length >= SelectedItem.LogDataTemperature.Length)
                            {
                                TemperatureValue[0].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), SelectedItem.LogDataTemperature[cycle]));
                            }
                            else
                            {
                                TemperatureValue[0].Points.Add(new DataPoint(cycle, SelectedItem.LogDataTemperature[cycle]));
                            }
                        }
                    }

                    // The uptime series follows the same rule as temperature: it is filled only
                    // when timestamps cover it.
                    if (SelectedItem.LogDataUptime != null && SelectedItem.LogDataTime != null && SelectedItem.LogDataTime.Length >= SelectedItem.LogDataUptime.Length)
                    {
                        UptimeValue[0] = new LineSeries() { LineStyle = LineStyle.Dot, Color = OxyColors.Black, Title = "Uptime" };
                        for (int cycle = 0; cycle < SelectedItem.LogDataUptime.Length; cycle++)
                        {
                            if (SelectedItem.LogDataTime != null && SelectedItem.LogDataTime.Length >= SelectedItem.LogDataUptime.Length)
                            {
                                UptimeValue[0].Points.Add(new DataPoint((LogTimeRef ? SelectedItem.LogDataTime[cycle] - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime[cycle]), SelectedItem.LogDataUptime[cycle]));
                            }
                            else
                            {
                                UptimeValue[0].Points.Add(new DataPoint(cycle, SelectedItem.LogDataUptime[cycle]));
                            }
                        }
                    }

                    // Adds 10% headroom above the highest counter, for example 40 gives 44.0. If
                    // every counter is zero the maximum stays 0. The log axis floor is pinned
                    // again to 0.1.
                    if (SelectedAPModuleAxisView.Equals(APAxisView.Logarithmic))
                    {
                        plotmodel[0].Axes.OfType<OxyPlot.Axes.LogarithmicAxis>().First(a => a.Key == "yAxis").Maximum = MaxDataValue + MaxDataValue / 10.0;
                        plotmodel[0].Axes.OfType<OxyPlot.Axes.LogarithmicAxis>().First(a => a.Key == "yAxis").Minimum = 0.1;
                    }
                    else
                    {
                        plotmodel[0].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "yAxis").Maximum = MaxDataValue + MaxDataValue / 10.0;
                    }
                    plotmodel[0].Title = "Errors - Start: " + SelectedItem.LogDataStart;
                    // EVM and LinkInfo values are drawn on a fixed 0 to 110 scale, and the
                    // voltages on a fixed 0 to 30000 mV scale. These ranges are not derived from
                    // the data.
                    plotmodel[1].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "yAxis").Maximum = 110.0;
                    plotmodel[1].Title = "LinkInfo values - Start: " + SelectedItem.LogDataStart;
                    plotmodel[2].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "yAxis").Maximum = 30000;
                    plotmodel[2].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "yAxis").Minimum = 0;
                    plotmodel[2].Title = "Voltage values - Start: " + SelectedItem.LogDataStart;

                    // The x window of the three LinkInfo charts is set only when real timestamps
                    // cover every CRC cycle. Otherwise OxyPlot's automatic range is left in place.
                    if (SelectedItem.LogDataTime != null && SelectedItem.LogDataTime.Length >= SelectedItem.LogDataCRCErrorCounter.GetLength(1))
                    {
                        if (SelectedAPModuleAxisView.Equals(APAxisView.Logarithmic))
                            plotmodel[0].Axes.OfType<OxyPlot.Axes.LogarithmicAxis>().First(a => a.Key == "yAxis").Minimum = 0.1;

                        // The window starts at 0 in relative mode, or at the first timestamp
                        // otherwise. It moves to the user's LogTimeOffset only when adaption is on
                        // and that offset is non-zero and differs from the minimum stored on the
                        // previous run.
                        uint startTime = LogTimeRef ? 0 : SelectedItem.LogDataTime[0];
                        if (LogTimeAdaption && LogTimeOffset != 0)
                        {
                            if (!LogTimeOffset.Equals(LogTimeMinOffset))
                            {
                                startTime = LogTimeOffset;
                            }
                        }
                        // The default span is the full log. For example, timestamps 100 to 700
                        // give 600, so the axis runs from 100 to 700. With adaption and an offset
                        // of 250 it runs from 250 to 850. A custom LogTimeDuration is used only if
                        // it differs from the last stored maximum.
                        uint duration = SelectedItem.LogDataTime.Last() - SelectedItem.LogDataTime[0];
                        if (LogTimeAdaption && LogTimeDuration != 0)
                        {
                            if (!LogTimeDuration.Equals(LogTimeMaxDuration))
                            {
                                duration = LogTimeDuration;
                            }
                        }
                        // A zero duration, or one equal to the previous maximum, is reset to the
                        // full span. This keeps the user's window selection at "everything" until
                        // it is narrowed.
                        if (LogTimeDuration == 0 || LogTimeDuration.Equals(LogTimeMaxDuration))
                        {
                            LogTimeDuration = SelectedItem.LogDataTime.Last() - SelectedItem.LogDataTime[0];
                        }

                        // All three LinkInfo charts share the same x window, so their cycles line
                        // up when stacked.
                        plotmodel[0].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "xAxis").Minimum = startTime;
                        plotmodel[1].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "xAxis").Minimum = startTime;
                        plotmodel[2].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "xAxis").Minimum = startTime;

                        plotmodel[0].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "xAxis").Maximum = startTime + duration;
                        plotmodel[1].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "xAxis").Maximum = startTime + duration;
                        plotmodel[2].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "xAxis").Maximum = startTime + duration;

                        // Stores the limits of the time window for the window controls. They are
                        // written after they are compared, so the checks above always see the
                        // values from the previous run.
                        LogTimeMinOffset = LogTimeRef ? 0 : SelectedItem.LogDataTime[0];
                        LogTimeMaxOffset = LogTimeRef ? SelectedItem.LogDataTime.Last() - SelectedItem.LogDataTime[0] : SelectedItem.LogDataTime.Last();
                        LogTimeMaxDuration = SelectedItem.LogDataTime.Last() - SelectedItem.LogDataTime[0];
                    }

                    // Finishes the input charts: sets the x start, fixes the y top, sets the title
                    // and attaches the series.
                    if (SelectedItem.LogDataInput != null)
                    {
                        for (int module = 0; module < inputModuleCount; module++)
                        {
                            if (SelectedItem.LogDataTime != null)
                            {
                                // Only the x minimum is set here. The maximum is left to OxyPlot,
                                // unlike on the LinkInfo charts.
                                plotmodel[3 + module].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "xAxis").Minimum = LogTimeRef ? 0 : SelectedItem.LogDataTime[0];
                            }
                            // A fixed y top of 260 sits just above the largest byte value, 255.
                            plotmodel[3 + module].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "yAxis").Maximum = 260.0;
                            plotmodel[3 + module].Title = "Input values Port " + module.ToString() + " - Start: " + SelectedItem.LogDataStart;

                            // Null slots are skipped. These include the unused extra slot in the
                            // generic IO-Link arrays and any series that were never created.
                            for (int signal = 0; signal < logInputData[module].GetLength(0); signal++)
                            {
                                if (logInputData[module][signal] != null)
                                    plotmodel[3 + module].Series.Add(logInputData[module][signal]);
                            }
                        }
                    }

                    // Output charts get the same axis, title and series treatment, at slots 3 +
                    // inputModuleCount onward.
                    if (SelectedItem.LogDataOutput != null)
                    {
                        for (int module = 0; module < outputModuleCount; module++)
                        {
                            if (SelectedItem.LogDataTime != null)
                            {
                                plotmodel[3 + inputModuleCount + module].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "xAxis").Minimum = LogTimeRef ? 0 : SelectedItem.LogDataTime[0];
                            }
                            plotmodel[3 + inputModuleCount + module].Axes.OfType<OxyPlot.Axes.LinearAxis>().First(a => a.Key == "yAxis").Maximum = 260.0;
                            plotmodel[3 + inputModuleCount + module].Title = "Output values Port " + module.ToString() + "- Start: " + SelectedItem.LogDataStart;
                            // Attaches the byte series and, on IO-Link modules, the OE series.
                            // Null entries are skipped.
                            for (int signal = 0; signal < logOutputData[module].GetLength(0); signal++)
                            {
                                if (logOutputData[module][signal] != null)
                                    plotmodel[3 + inputModuleCount + module].Series.Add(logOutputData[module][signal]);
                            }
                        }
                    }

                    // Only enabled ports are attached, which matches the ports that received
                    // series. This keeps null entries out of the charts.
                    for (int module = 0; module < 3; module++)
                    {
                        switch (module)
                        {
                            case 0:
                                if (!LogInPort)
                                    continue;
                                break;
                            case 1:
                                if (!LogOutPort)
                                    continue;
                                break;
                            case 2:
                                if (!LogTPort)
                                    continue;
                                break;
                        }

                        // Only the CRC series go onto the error chart. EVM goes onto the LinkInfo
                        // chart, and only when LogMaxEVM is set.
                        plotmodel[0].Series.Add(crcErrorValues[module]);
                        if (LogMaxEVM)
                        {
                            plotmodel[1].Series.Add(maxEVMValue[module]);
                        }
                    }

                    // Each voltage series is attached only when its source array exists. The
                    // U(load) series is always created, but it is not shown without Uload data.
                    if (SelectedItem.LogDataUelsen != null)
                    {
                        plotmodel[2].Series.Add(UelsenValue[0]);
                    }
                    if (SelectedItem.LogDataUload != null)
                    {
                        plotmodel[2].Series.Add(UelsenValue[1]);
                    }

                    // A new collection replaces the old one instead of being filled in place, so
                    // bindings to CRCModuleModelList see a new instance.
                    CRCModuleModelList = new ObservableCollection<CRCModule>();
                    plotmodel[0].InvalidatePlot(true);
                    // Each chart is invalidated with data refresh before it is wrapped. The
                    // current Count is passed as the index, which numbers the entries 0, 1, 2 and
                    // so on in the order they are added.
                    CRCModuleModelList.Add(new CRCModule(CRCModuleModelList.Count, plotmodel[0], plotHeight, APAnalysisType.None));
                    plotmodel[1].InvalidatePlot(true);
                    CRCModuleModelList.Add(new CRCModule(CRCModuleModelList.Count, plotmodel[1], plotHeight, APAnalysisType.None));
                    // The voltage chart is listed only when some voltage data exists. Because of
                    // this, the indices of the following input and output entries shift down by
                    // one when it is absent.
                    if (SelectedItem.LogDataUload != null || SelectedItem.LogDataUelsen != null)
                    {
                        plotmodel[2].InvalidatePlot(true);
                        CRCModuleModelList.Add(new CRCModule(CRCModuleModelList.Count, plotmodel[2], plotHeight, APAnalysisType.None));
                    }
                    // Input charts are appended in port order, and the output charts follow after
                    // them.
                    if (SelectedItem.LogDataInput != null)
                    {
                        for (int module = 0; module < inputModuleCount; module++)
                        {
                            plotmodel[3 + module].InvalidatePlot(true);
                            CRCModuleModelList.Add(new CRCModule(CRCModuleModelList.Count, plotmodel[3 + module], plotHeight, APAnalysisType.None));
                        }
                    }
                    // Output charts are read from the slots after the input charts, matching the
                    // layout used while they were built.
                    if (SelectedItem.LogDataOutput != null)
                    {
                        for (int module = 0; module < outputModuleCount; module++)
                        {
                            plotmodel[3 + module + inputModuleCount].InvalidatePlot(true);
                            CRCModuleModelList.Add(new CRCModule(CRCModuleModelList.Count, plotmodel[3 + module + inputModuleCount], plotHeight, APAnalysisType.None));
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Any failure in the whole build is logged as an error with the method name and
                // message, and is not rethrown.
                CreateLogEntry(LogLevel.Error, "Exception occured at " + GenHelpers.GetCurrentMethod() + ": " + ex.Message);
            }
        }
        #endregion
    }
}
