/*
 * Builds the PU error chart and handles the commands for the system information panel and the
 * diagnosis trace. UpdateCRCErrors_PU walks APList and turns each module's CRC, decode and
 * protocol counters into stacked bars on an OxyPlot model. Each module gives up to three x
 * positions (PU0ID, PU1ID, PUWZWID), and the result is returned as a single CRCModule. The trace
 * commands sort the trace lists and fill in the time between neighbouring entries, save the
 * current trace to a tab-separated file, or talk to the device through _engpclient. Those device
 * commands call Init first and Close afterwards, and they return early if Init fails.
 */
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using AP_Tool.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ENGPv2_Handling;
using Zallevia.Parameter.Views;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using SLMP_Client;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Binding = System.Windows.Data.Binding;
using Control = System.Windows.Controls.Control;
using DataGrid = System.Windows.Controls.DataGrid;

namespace AP_Tool.ViewModels;
public partial class APNetworkViewModel : ObservableObject
{
    /// <summary>
    /// Set chart properties of plot for crc errors and update chart with new chart
    /// </summary>
    /// <param name="crcModules"> List of new plots</param>
    private void UpdateCRCErrors_PU(out List<CRCModule> crcModules)
    {
        // The out list is assigned before anything else, so callers get an empty list when APList
        // is empty or when an exception is caught.
        crcModules = new List<CRCModule>();

        // This tracks the tallest stack over every plotted position and later sets the y-axis
        // maximum. Adding two ushort counters promotes them to int, so a sum of three counters
        // cannot overflow here.
        int maxErrorsInModules = 0;
        try
        {

            // With no modules nothing is plotted, and crcModules stays empty.
            if (APList == null || APList.Count == 0)
            {
                return;
            }

            // The legend's visibility follows APErrorsShowLegend. Only series with a Title show up
            // in it, which means only the bar series whose error type is shown.
            ViewResolvingPlotModel plotCRCError = new ViewResolvingPlotModel
            {
                Legends =
            {
                    new Legend()
                    {
                         LegendTitle="",
                         LegendPosition =LegendPosition.RightTop,

                         IsLegendVisible = APErrorsShowLegend,
                    },
                }
            };

            //fix x-axis and make it linear and add min and maxima of current ap list
            // Configure X-Axis
            plotCRCError.Axes.Add(new LinearAxis()
            {
                Key = "xAxis",
                Position = AxisPosition.Bottom,
                Title = "PU Index",
                MinimumMajorStep = 1,
                MinimumMinorStep = 1
            });

            // Configure Y-Axis
            if (SelectedAPAxisView == APAxisView.Logarithmic)
            {
                // Add logarithmic Y-Axis
                plotCRCError.Axes.Add(new LogarithmicAxis()
                {
                    Key = "yAxis",
                    Position = AxisPosition.Left,
                    Title = "Errors"
                });
            }
            else
            {
                // Add linear Y-Axis
                plotCRCError.Axes.Add(new LinearAxis()
                {
                    Key = "yAxis",
                    Position = AxisPosition.Left,
                    Title = "Errors"
                });
            }

            // Configure appropriate axis minimums
            if (SelectedAPAxisView == APAxisView.Logarithmic)
            {
                // A logarithmic axis cannot show zero or negative values, so 0.1 is its floor. The
                // bar bottoms in logarithmic mode use the same 0.1.
                plotCRCError.Axes.OfType<LogarithmicAxis>().First(a => a.Key == "yAxis").AbsoluteMinimum = 0.1;
                plotCRCError.Axes.OfType<LogarithmicAxis>().First(a => a.Key == "yAxis").Minimum = 0.1;
            }
            else
            {
                // On the linear axis, panning or zooming cannot go below zero errors.
                plotCRCError.Axes.OfType<LinearAxis>().First(a => a.Key == "yAxis").AbsoluteMinimum = 0;
            }

            // The x axis is allowed to start slightly left of position 0 so a bar at 0 is not
            // drawn on the plot edge.
            plotCRCError.Axes.OfType<LinearAxis>().First(a => a.Key == "xAxis").AbsoluteMinimum = -0.5;
            plotCRCError.Axes.OfType<LinearAxis>().First(a => a.Key == "xAxis").Minimum = -0.1;

            // The right edge comes from the module whose APIndex equals APIndexMaster. A PU1ID of
            // 12 gives a maximum of 12.1. If no module matches, the value of
            // decode_sys_errors_per_min is used instead.
            APModule lastModule = APList != null ? APList.Where(i => i.APIndex == APIndexMaster).FirstOrDefault() : null;
            plotCRCError.Axes.OfType<LinearAxis>().First(a => a.Key == "xAxis").Maximum = lastModule != null ? lastModule.PU1ID + 0.1 : decode_sys_errors_per_min;
            plotCRCError.Axes.OfType<LinearAxis>().First(a => a.Key == "xAxis").MinimumMajorStep = 1;
            plotCRCError.Axes.OfType<LinearAxis>().First(a => a.Key == "xAxis").MinimumMinorStep = 1;

            // add series for crc errors
            ScatterSeries crcSeries = new ScatterSeries();
            // The scatter markers are transparent, so the series adds a point at the top of each
            // linear-mode stack without drawing a visible dot.
            crcSeries.MarkerSize = 2.5;
            crcSeries.MarkerFill = OxyColors.Transparent;
            crcSeries.MarkerStroke = OxyColors.Transparent;

            // Each bar series gets colour, stroke and title only when its error type is shown.
            // Series for hidden types are never attached to the plot.
            RectangleBarSeries crcBarSeries = new RectangleBarSeries();
            if (ShowCRCError)
            {
                // Every RectangleBarItem below uses the same x for both corners, so each rectangle
                // has zero width. Thickness 4 on the stroke is what makes it visible as a vertical
                // bar.
                crcBarSeries.FillColor = OxyColor.FromRgb(66, 245, 230);
                crcBarSeries.Background = OxyColors.Transparent;
                crcBarSeries.StrokeColor = OxyColor.FromRgb(66, 245, 230);

                crcBarSeries.StrokeThickness = 4;
                crcBarSeries.Title = "CRC";
            }

            RectangleBarSeries decodeBarSeries = new RectangleBarSeries();
            if (ShowDecodeError)
            {
                decodeBarSeries.FillColor = OxyColor.FromRgb(66, 132, 245);
                decodeBarSeries.Background = OxyColors.Transparent;
                decodeBarSeries.StrokeColor = OxyColor.FromRgb(66, 132, 245);
                decodeBarSeries.StrokeThickness = 4;
                decodeBarSeries.Title = "Decode";
            }

            RectangleBarSeries protocolBarSeries = new RectangleBarSeries();
            if (ShowProtocolError)
            {
                protocolBarSeries.FillColor = OxyColor.FromRgb(135, 66, 245);
                protocolBarSeries.Background = OxyColors.Transparent;
                protocolBarSeries.StrokeColor = OxyColor.FromRgb(135, 66, 245);
                protocolBarSeries.StrokeThickness = 4;
                protocolBarSeries.Title = "Protocol";
            }

            // Each module can add up to three stacks: one at PU0ID if it is >= 0, one at PU1ID if
            // it is > 0, and one at PUWZWID if it is > 0. Which counter index is read depends on
            // the module code.
            foreach (APModule item in APList)
            {
                // Counters reset for each module and are assigned only when their Show flag is
                // set. A hidden error type therefore stays 0 in all three sections and adds
                // neither bars nor height.
                ushort crcErrors = 0;
                ushort decodeErrors = 0;
                ushort protocolErrors = 0;

                double xValue = item.PU0ID;

                if (item.PU0ID >= 0)
                {
                    //in case the PU0ID == 0, the module is the first AP Controller, correct the x-Value
                    if (item.PU0ID == 0)
                    {
                        APModule prevModuleInLine = null;

                        // For a master module, the x value moves to just right of the PU1ID of the
                        // module at Neighbors[1]. For other modules it uses the PU0ID of the
                        // module at Neighbors[0]. A neighbour PU1ID of 7 gives xValue 7.5. If no
                        // neighbour matches, xValue stays 0.
                        if (APHelpers.IsAPIMasterModule(item.ModuleCode))
                        {
                            prevModuleInLine = APList.FirstOrDefault(e => e.APIndex == item.Neighbors[1]);
                            if (prevModuleInLine != null)
                            {
                                xValue = prevModuleInLine.PU1ID + 0.5;
                            }
                        }
                        else
                        {
                            prevModuleInLine = APList.FirstOrDefault(e => e.APIndex == item.Neighbors[0]);
                            if (prevModuleInLine != null)
                            {
                                xValue = prevModuleInLine.PU0ID + 0.5;
                            }
                        }
                    }

                    // At the PU0 position, master modules report through counter index 1 and all
                    // other modules through index 0.
                    if (APHelpers.IsAPIMasterModule(item.ModuleCode))
                    {
                        if (ShowCRCError)
                        {
                            crcErrors = item.CRCFailures[1];
                        }

                        if (ShowDecodeError)
                        {
                            decodeErrors = item.DecodeErrorCounter[1];
                        }

                        if (ShowProtocolError)
                        {
                            protocolErrors = item.ProtocolErrorCounter[1];
                        }
                    }
                    else
                    {
                        if (ShowCRCError)
                        {
                            crcErrors = item.CRCFailures[0];
                        }

                        if (ShowDecodeError)
                        {
                            decodeErrors = item.DecodeErrorCounter[0];
                        }

                        if (ShowProtocolError)
                        {
                            protocolErrors = item.ProtocolErrorCounter[0];
                        }
                    }

                    // The maximum compares the full stack height, not any single counter.
                    if (crcErrors + decodeErrors + protocolErrors > maxErrorsInModules)
                    {
                        maxErrorsInModules = crcErrors + decodeErrors + protocolErrors;
                    }

                    if (SelectedAPAxisView == APAxisView.Logarithmic)
                    {
                        //modify this value to a slight value ofset to make zero values still viewable on a logarithmic scale
                        if (ShowCRCError && crcErrors > 0) crcBarSeries.Items.Add(new RectangleBarItem(xValue, 0.1, xValue, crcErrors == 0 ? (crcErrors) + 0.1 : (crcErrors)));
                        // Logarithmic stacks run from 0.1 to crc, then up to crc+decode, then up
                        // to crc+decode+protocol. Any zero lower edge is lifted to 0.1. With
                        // crc=0, decode=4, protocol=2 there is no CRC bar, the decode bar spans
                        // 0.1–4 and the protocol bar spans 4–6. No scatter points are added in
                        // this mode.
                        if (ShowDecodeError && decodeErrors > 0) decodeBarSeries.Items.Add(new RectangleBarItem(xValue, crcErrors == 0 ? (crcErrors) + 0.1 : (crcErrors), xValue, ((crcErrors) + (decodeErrors)) == 0 ? ((crcErrors) + 0.1 + (decodeErrors)) : ((crcErrors) + (decodeErrors))));
                        if (ShowProtocolError && protocolErrors > 0) protocolBarSeries.Items.Add(new RectangleBarItem(xValue, crcErrors + decodeErrors == 0 ? crcErrors + 0.1 + decodeErrors : crcErrors + decodeErrors, xValue, crcErrors + decodeErrors + protocolErrors == 0 ? crcErrors + decodeErrors + protocolErrors + 0.1 : crcErrors + decodeErrors + protocolErrors));
                    }
                    else // Otherwise use the normal linear flow
                    {
                        // Linear stacks start at 0. With crc=3, decode=2, protocol=1 the bars span
                        // 0–3, 3–5 and 5–6, and the scatter point sits at 6.
                        if (ShowCRCError && crcErrors > 0)
                        {
                            RectangleBarItem crcItem = new RectangleBarItem(xValue, 0, xValue, (crcErrors));
                            crcBarSeries.Items.Add(crcItem);
                        }
                        if (ShowDecodeError && decodeErrors > 0)
                        {
                            RectangleBarItem decodeItem = new RectangleBarItem(xValue, crcErrors, xValue, ((crcErrors) + (decodeErrors)));
                            decodeBarSeries.Items.Add(decodeItem);
                        }
                        if (ShowProtocolError && protocolErrors > 0)
                        {
                            RectangleBarItem protItem = new RectangleBarItem(xValue, (crcErrors + decodeErrors), xValue, ((crcErrors + decodeErrors + protocolErrors)));
                            protocolBarSeries.Items.Add(protItem);
                        }

                        //Add a position from zero to plot different bars
                        if (crcErrors + decodeErrors + protocolErrors > 0)
                        {
                            // The PU0 point carries no Tag, unlike the PU1 and PUWZWID points.
                            OxyPlot.Series.ScatterPoint crcPoint = new OxyPlot.Series.ScatterPoint(xValue, crcErrors + decodeErrors + protocolErrors);
                            object crcItemTag = crcPoint.Tag;

                            crcSeries.Points.Add(crcPoint);
                        }

                    }
                }

                // The PU1 section reuses the same counter variables. Shown types are overwritten
                // with fresh values, and hidden types are still 0.
                if (item.PU1ID > 0)
                {
                    // Master modules and the two Nearby module codes report PU1 through index 2.
                    // All other modules use index 1. IsAPMasterModule here is a different check
                    // from the IsAPIMasterModule used above.
                    if (APHelpers.IsAPMasterModule(item.ModuleCode) || item.ModuleCode == ModuleCode.NearbyTool || item.ModuleCode == ModuleCode.NearbyCPlugAdapter)
                    {
                        if (ShowCRCError)
                        {
                            crcErrors = item.CRCFailures[2];
                        }

                        if (ShowDecodeError)
                        {
                            decodeErrors = item.DecodeErrorCounter[2];
                        }

                        if (ShowProtocolError)
                        {
                            protocolErrors = item.ProtocolErrorCounter[2];
                        }
                    }
                    else
                    {
                        if (ShowCRCError)
                        {
                            crcErrors = item.CRCFailures[1];
                        }

                        if (ShowDecodeError)
                        {
                            decodeErrors = item.DecodeErrorCounter[1];
                        }

                        if (ShowProtocolError)
                        {
                            protocolErrors = item.ProtocolErrorCounter[1];
                        }
                    }

                    if (crcErrors + decodeErrors + protocolErrors > maxErrorsInModules)
                    {
                        maxErrorsInModules = crcErrors + decodeErrors + protocolErrors;
                    }

                    // These additions do not test the Show flags. Hidden counters are 0, though,
                    // so the "> 0" tests add nothing for them.
                    if (SelectedAPAxisView == APAxisView.Logarithmic)
                    {
                        if (crcErrors > 0) crcBarSeries.Items.Add(new RectangleBarItem(item.PU1ID, 0.1, item.PU1ID, crcErrors == 0 ? (crcErrors) + 0.1 : (crcErrors)));
                        if (decodeErrors > 0) decodeBarSeries.Items.Add(new RectangleBarItem(item.PU1ID, crcErrors == 0 ? (crcErrors) + 0.1 : (crcErrors), item.PU1ID, ((crcErrors) + (decodeErrors)) == 0 ? ((crcErrors) + 0.1 + (decodeErrors)) : ((crcErrors) + (decodeErrors))));
                        if (protocolErrors > 0) protocolBarSeries.Items.Add(new RectangleBarItem(item.PU1ID, crcErrors + decodeErrors == 0 ? crcErrors + 0.1 + decodeErrors : crcErrors + decodeErrors, item.PU1ID, crcErrors + decodeErrors + protocolErrors == 0 ? crcErrors + decodeErrors + protocolErrors + 0.1 : crcErrors + decodeErrors + protocolErrors));
                    }
                    else // Otherwise use the normal linear flow
                    {
                        if (crcErrors > 0)
                        {
                            RectangleBarItem crcItem = new RectangleBarItem(item.PU1ID, 0, item.PU1ID, (crcErrors));
                            crcBarSeries.Items.Add(crcItem);
                        }
                        if (decodeErrors > 0)
                        {
                            RectangleBarItem decodeItem = new RectangleBarItem(item.PU1ID, (crcErrors), item.PU1ID, ((crcErrors) + (decodeErrors)));
                            decodeBarSeries.Items.Add(decodeItem);
                        }
                        if (protocolErrors > 0)
                        {
                            RectangleBarItem protItem = new RectangleBarItem(item.PU1ID, (crcErrors + decodeErrors), item.PU1ID, ((crcErrors + decodeErrors + protocolErrors)));
                            protocolBarSeries.Items.Add(protItem);
                        }

                        //Add a position from zero to plot different bars
                        if (crcErrors + decodeErrors + protocolErrors > 0)
                        {
                            OxyPlot.Series.ScatterPoint crcPoint = new OxyPlot.Series.ScatterPoint(item.PU1ID, crcErrors + decodeErrors + protocolErrors);
                            // The Tag holds the position and every count, for example "ID=5 CRC=3
                            // Decode=2 Protocol=1 All=6".
                            crcPoint.Tag = string.Format("ID={0} CRC={1} Decode={2} Protocol={3} All={4}", item.PU1ID, crcErrors, decodeErrors, protocolErrors, crcErrors + decodeErrors + protocolErrors);
                            crcSeries.Points.Add(crcPoint);
                        }
                    }

                }

                // This position always reads index 1, whatever the module code. It uses the same
                // stacking rules as the other positions.
                if (item.PUWZWID > 0) //add crcErrors, decodeErrors and protocolErrors of PU 1 for backward compatibility
                {
                    if (ShowCRCError)
                    {
                        crcErrors = item.CRCFailures[1];
                    }

                    if (ShowDecodeError)
                    {
                        decodeErrors = item.DecodeErrorCounter[1];
                    }

                    if (ShowProtocolError)
                    {
                        protocolErrors = item.ProtocolErrorCounter[1];
                    }

                    if (crcErrors + decodeErrors + protocolErrors > maxErrorsInModules)
                    {
                        maxErrorsInModules = crcErrors + decodeErrors + protocolErrors;
                    }

                    if (SelectedAPAxisView == APAxisView.Logarithmic)
                    {
                        // Same logarithmic stacking as above, placed at PUWZWID.
                        if (crcErrors > 0) crcBarSeries.Items.Add(new RectangleBarItem(item.PUWZWID, 0.1, item.PUWZWID, crcErrors == 0 ? (crcErrors) + 0.1 : (crcErrors)));
                        if (decodeErrors > 0) decodeBarSeries.Items.Add(new RectangleBarItem(item.PUWZWID, crcErrors == 0 ? (crcErrors) + 0.1 : (crcErrors), item.PUWZWID, ((crcErrors) + (decodeErrors)) == 0 ? ((crcErrors) + 0.1 + (decodeErrors)) : ((crcErrors) + (decodeErrors))));
                        if (protocolErrors > 0) protocolBarSeries.Items.Add(new RectangleBarItem(item.PUWZWID, crcErrors + decodeErrors == 0 ? crcErrors + 0.1 + decodeErrors : crcErrors + decodeErrors, item.PUWZWID, crcErrors + decodeErrors + protocolErrors == 0 ? crcErrors + decodeErrors + protocolErrors + 0.1 : crcErrors + decodeErrors + protocolErrors));
                    }
                    else // Otherwise use the normal linear flow
                    {
                        // Same linear stacking as above, placed at PUWZWID, with a tagged scatter
                        // point at the top of the stack.
                        if (crcErrors > 0)
                        {
                            RectangleBarItem crcItem = new RectangleBarItem(item.PUWZWID, 0, item.PUWZWID, (crcErrors));
                            crcBarSeries.Items.Add(crcItem);
                        }
                        if (decodeErrors > 0)
                        {
                            RectangleBarItem decodeItem = new RectangleBarItem(item.PUWZWID, (crcErrors), ((item.PUWZWID)), ((crcErrors) + (decodeErrors)));
                            decodeBarSeries.Items.Add(decodeItem);
                        }
                        if (protocolErrors > 0)
                        {
                            RectangleBarItem protItem = new RectangleBarItem(item.PUWZWID, (crcErrors + decodeErrors), ((item.PUWZWID)), ((crcErrors + decodeErrors + protocolErrors)));
                            protocolBarSeries.Items.Add(protItem);
                        }

                        //Add a position from zero to plot different bars
                        if (crcErrors + decodeErrors + protocolErrors > 0)
                        {
                            OxyPlot.Series.ScatterPoint crcPoint = new OxyPlot.Series.ScatterPoint(item.PUWZWID, crcErrors + decodeErrors + protocolErrors);
                            crcPoint.Tag = string.Format("ID={0} CRC={1} Decode={2} Protocol={3} All={4}", item.PUWZWID, crcErrors, decodeErrors, protocolErrors, crcErrors + decodeErrors + protocolErrors);
                            crcSeries.Points.Add(crcPoint);
                        }

                    }
                }
            }



            //Update maxErrorsInModules if logarithmic scale is used
            if (SelectedAPAxisView == APAxisView.Logarithmic)
            {
                // 10% headroom is added above the tallest stack: 50 becomes 55. The minimum is set
                // to 0.1 again so the logarithmic floor matches the bar bottoms.
                plotCRCError.Axes.OfType<LogarithmicAxis>().First(a => a.Key == "yAxis").Maximum = maxErrorsInModules + (maxErrorsInModules / 10d);
                plotCRCError.Axes.OfType<LogarithmicAxis>().First(a => a.Key == "yAxis").Minimum = 0.1;
            }
            else
            {
                // Ensure the maximum is updated even for linear scale
                plotCRCError.Axes.OfType<LinearAxis>().First(a => a.Key == "yAxis").Maximum = maxErrorsInModules + (maxErrorsInModules / 10d);
            }

            //show 10% more on Y Axis ;
            plotCRCError.Title = "Errors (PU)";

            // Each bar series is attached when its error type is shown, followed by the scatter
            // series.
            if (ShowCRCError)
            {
                // Bars are attached first and the scatter series last, so the scatter points lie
                // on top of the bars. The scatter series is left out entirely when no error type
                // is shown.
                plotCRCError.Series.Add(crcBarSeries);
            }
            if (ShowDecodeError)
            {
                plotCRCError.Series.Add(decodeBarSeries);
            }
            if (ShowProtocolError)
            {
                plotCRCError.Series.Add(protocolBarSeries);
            }
            if (ShowCRCError || ShowDecodeError || ShowProtocolError)
            {
                plotCRCError.Series.Add(crcSeries);
            }


            // Passing true makes OxyPlot re-read the series data before redrawing.
            plotCRCError.InvalidatePlot(true);

            if (crcModules == null) crcModules = new List<CRCModule>();
            // The whole chart is returned as one CRCModule with index 0, the configured plot
            // height and no analysis type.
            crcModules.Add(new CRCModule(0, plotCRCError, APErrorsPlotHeight, APAnalysisType.None));

        }
        catch (Exception ex)
        {

            // Adding to crcModules is the last step in the try block, so after any exception the
            // caller receives the empty list from the start.
            CreateLogEntry(LogLevel.Error, "Exception occured at UpdateCRCErrors_PU: " + ex.Message);
        }

    }
    #region Commands for System Information
    /// <summary>
    /// The RelayCommand attribute generates a CloseSysInformationCommand for binding. This command
    /// hides the panel and clears its text, but it leaves xEnableSysInformation unchanged.
    /// </summary>
    [RelayCommand]
    private void CloseSysInformation()
    {
        xSysInformationAvailable = false;
        strSysInformationText = "";
    }
    /// <summary>
    /// Unlike CloseSysInformation, this also clears xEnableSysInformation.
    /// </summary>
    [RelayCommand]
    private void ForgetSysInformation()
    {
        xSysInformationAvailable = false;
        strSysInformationText = "";
        xEnableSysInformation = false;
    }
    #endregion
    /// <summary>
    /// Manually sorts diag trace by errors, repeat, timestamp and updated items in DiagnosisTrace
    /// </summary>
    [RelayCommand]
    public void SortDiagTrace()
    {
        try
        {
            // Entries are copied in the order DiagnosisTraceWrapper enumerates them. This method
            // does not reorder them itself; it only recomputes the relative timestamps.
            ObservableCollection<APDiagnosticTraceEntry> tempDiagTrace = new ObservableCollection<APDiagnosticTraceEntry>(DiagnosisTraceWrapper.Cast<APDiagnosticTraceEntry>().ToList());

            //Calculate relative timestamps
            for (int i = tempDiagTrace.Count - 2; i >= 0; i--)
            {
                // The loop runs backwards so each entry gets its time minus the next entry's time.
                // The "c" format prints 5 seconds as "00:00:05".
                tempDiagTrace[i].TimestampRelativePrevious = (tempDiagTrace[i].TimestampOriginal - tempDiagTrace[i + 1].TimestampOriginal).ToString("c");
            }

            // The last entry has no successor, so its text is blank. On an empty trace the index
            // is -1 and the exception is swallowed by the empty catch, leaving DiagnosisTrace
            // unchanged.
            tempDiagTrace[tempDiagTrace.Count - 1].TimestampRelativePrevious = "";

            //Update dataset in window
            DiagnosisTrace = new ObservableCollection<APDiagnosticTraceEntry>(tempDiagTrace);

        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Save diagnosis trace to file
    /// </summary>
    [RelayCommand]
    public void SaveDiagTrace()
    {
        // The file goes in an AP_Tool folder under the temp path. Its name is stamped to the
        // second, and "H" writes the hour without a leading zero.
        string filepath = Path.GetTempPath() + "AP_Tool\\diagTrace" + DateTime.Now.ToString("yyyyMMdd_Hmmss") + ".txt";
        // AppendText creates the file, or appends to an existing file with the same name.
        StreamWriter filestreamWriter = File.AppendText(filepath);
        // The header columns are in the same order as the fields written for each entry below.
        // Rows end with a bare "\n".
        filestreamWriter.Write("Entry\tSeverity\tType\tCh_Sub\tTimestamp\tModule\tDiagnosis\tEvent\n");

        foreach (APDiagnosticTraceEntry entry in DiagnosisTrace)
        {
            filestreamWriter.Write(entry.Entry.ToString() + "\t" + entry.Severity.ToString() + "\t" + entry.Type.ToString() + "\t" + entry.Channels_Submodules.ToString() + "\t" + entry.Timestamp.ToString() + "\t" + entry.Module.ToString() + "\t" + entry.Diagnosis.ToString() + "\t" + entry.Event.ToString() + "\n");
        }
        // Closing the writer flushes the buffered rows to disk.
        filestreamWriter.Close();
    }

    /// <summary>
    /// Clears the diagnosis trace
    /// </summary>
    [RelayCommand]
    public void ClearDiagTrace()
    {
        //Clear and update TraceDiag
        DiagnosisTrace.Clear();
        // The local list is cleared before the client check, so the view empties even when there
        // is no client and nothing is sent to the device.
        if (ENGPClient == null) { return; }

        string openErrorText = "";
        byte[] destpath = new byte[4];

        // Init returns nonzero on failure. In that case the method logs the error and returns
        // without calling Close.
        if (_engpclient.Init(DevMode, ref openErrorText, ENGTOption, ref certificationInfo) != 0)
        {
            CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + openErrorText);

            return;
        }

        // Writes parameter 20192 on the master at _apindexmaster. The value is 65535 when
        // ClearHistory is true and 0 otherwise, with a four-byte zero destination path. A failed
        // write is only logged.
        if (_engpclient.WriteAPParameter(_apindexmaster, 20192, ClearHistory == true ? (ushort)65535 : (ushort)0, destpath, out openErrorText) != 0)
        {
            CreateLogEntry(LogLevel.Error, "Failed to write AP Parameter 20192: " + openErrorText);
        }

        // The client is closed after the write attempt whether or not the write succeeded.
        _engpclient.Close();

    }

    /// <summary>
    /// Sorts whichever list ShowHistoryTrace selects and writes the result back to that same
    /// property.
    /// </summary>
    [RelayCommand]
    private void SortDiagTraceMilan()
    {
        try
        {
            List<APDiagnosticTraceEntry> tempDiagTrace;

            if (ShowHistoryTrace == false)
            {
                // The sort keys are Module descending, then Type ascending, then
                // Channels_Submodules descending, then Timestamp descending. This groups each
                // module's entries together, newest first.
                tempDiagTrace = DiagnosisTrace.OrderByDescending(x => x.Module).ThenBy(x => x.Type).ThenByDescending(x => x.Channels_Submodules).ThenByDescending(x => x.Timestamp).ToList();
            }
            else
            {
                tempDiagTrace = DiagnosisHistoryTrace.OrderByDescending(x => x.Module).ThenBy(x => x.Type).ThenByDescending(x => x.Channels_Submodules).ThenByDescending(x => x.Timestamp).ToList();
            }

            //Calculate relative timestamps
            for (int i = tempDiagTrace.Count - 2; i >= 0; i--)
            {
                // A relative time is filled in only between neighbours of the same module. At
                // 12:00:10 followed by 12:00:04 it gives "00:00:06". The first entry after a
                // module boundary gets a blank.
                if (tempDiagTrace[i].Module == tempDiagTrace[i + 1].Module)
                {
                    tempDiagTrace[i].TimestampRelativePrevious = (tempDiagTrace[i].TimestampOriginal - tempDiagTrace[i + 1].TimestampOriginal).ToString("c");
                }
                else
                {
                    tempDiagTrace[i].TimestampRelativePrevious = "";
                }
            }

            // On an empty list this index is -1. The exception lands in the catch, which logs a
            // warning and leaves the list unchanged.
            tempDiagTrace[tempDiagTrace.Count - 1].TimestampRelativePrevious = "";

            //Update dataset in window
            if (ShowHistoryTrace == false)
            {
                // A new collection is assigned rather than reordering in place, so the property
                // setter replaces the whole bound list.
                DiagnosisTrace = new ObservableCollection<APDiagnosticTraceEntry>(tempDiagTrace);
            }
            else
            {
                DiagnosisHistoryTrace = new ObservableCollection<APDiagnosticTraceEntry>(tempDiagTrace);
            }

        }
        catch (Exception)
        {
            CreateLogEntry(LogLevel.Warning, "Failed to sort diag trace.");
        }
    }

    /// <summary>
    /// Reads the diagnosis trace from the device, and the history as well when ShowHistoryTrace is
    /// set, then replaces the bound lists.
    /// </summary>
    [RelayCommand]
    private void UpdateDiagTraceButton()
    {
        string openErrorText = "";
        List<APDiagnosticTraceEntry>? diagEntriesNow = null;
        List<APDiagnosticTraceEntry>? diagEntriesHistory = null;

        if (ENGPClient == null) { return; }

        // The refresh is refused while CRC logging or health analysis is running, so it does not
        // compete with them for the device connection.
        if (CRCLog || HealthAnalysisStatus == true)
        {
            CreateLogEntry(LogLevel.Info, "Logging process actually running. Diagnosis trace is not updated!");
            return;
        }

        // On a failed Init the method logs the error and returns without calling Close, and the
        // displayed lists stay as they were.
        if (_engpclient.Init(DevMode, ref openErrorText, ENGTOption, ref certificationInfo) != 0)
        {
            CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + openErrorText);
            CreateLogEntry(LogLevel.Info, "Diagnosis trace is not up to date!");
            return;
        }

        // UpdateDiagTrace fills both out lists. _slow_mode and ShowHistoryTrace are passed through
        // to it.
        UpdateDiagTrace(_slow_mode, out diagEntriesNow, out diagEntriesHistory, ShowHistoryTrace);

        // Each list is replaced only when its result is non-null. A failed read keeps the previous
        // entries on screen.
        if (ShowHistoryTrace && diagEntriesHistory != null)
        {
            DiagnosisHistoryTrace = new ObservableCollection<APDiagnosticTraceEntry>(diagEntriesHistory);
        }

        if (diagEntriesNow != null)
        {
            DiagnosisTrace = new ObservableCollection<APDiagnosticTraceEntry>(diagEntriesNow);
        }

        // The connection opened through _engpclient is closed here through the ENGPClient
        // property, with a null check.
        ENGPClient?.Close();
    }
}
