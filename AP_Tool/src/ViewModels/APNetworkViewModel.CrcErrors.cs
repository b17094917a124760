/*
 * Builds the module-based error charts that the CRC error view shows. UpdateCRC picks a builder
 * from SelectedAPErrorView: this module-based builder or the per-unit builder UpdateCRCErrors_PU.
 * Either way, it publishes the resulting CRCModule list as a new CRCModelList. The module-based
 * builder reads APList, the axis view, the three Show*Error flags, APErrorsShowLegend and
 * APErrorsPlotHeight. From them it makes one chart per port index 0, 1 and 2, titled IN, OUT and
 * T. Each visible module's CRC, decode and protocol counters become stacked vertical bars, plus an
 * invisible point at their total.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Dynamic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Media;
using AP_Tool;
using AP_Tool.ObjectModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zallevia.CustomWindow;
using Zallevia.DialogService;
using Zallevia.Theme;
using ICSharpCode.AvalonEdit.Document;
using IODD_Parser;
using log4net;
using log4net.Appender;
using log4net.Core;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using SLMP_Client;
using static System.Net.Mime.MediaTypeNames;
using Application = System.Windows.Application;
using Binding = System.Windows.Data.Binding;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Clipboard = System.Windows.Clipboard;
using DataObject = System.Windows.DataObject;
using Image = System.Windows.Controls.Image;
using IPAddress = System.Net.IPAddress;
using LineSeries = OxyPlot.Series.LineSeries;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;
using RichTextBox = System.Windows.Controls.RichTextBox;

namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
        /// <summary>
        /// Rebuilds the charts from the current APList and display settings. The axis type, the
        /// error-type flags and the legend flag are read only while building. A change to them
        /// shows only after this command runs again.
        /// </summary>
        [RelayCommand]
        public void UpdateCRC()
        {
            // This null is never read, because both builders assign their out parameter before
            // they do anything else.
            List<CRCModule> crcModules = null;

            // The module based view uses the combined per-port charts. Every other view goes to the
            // per-unit builder. Either way the list is replaced, never changed in place.
            if (SelectedAPErrorView == APErrorView.Module_Based_Error_View)
            {
                UpdateCRCErrors(out crcModules);
                CRCModelList = new ObservableCollection<CRCModule>(crcModules);
            }
            else
            {
                UpdateCRCErrors_PU(out crcModules);
                CRCModelList = new ObservableCollection<CRCModule>(crcModules);
            }
        }

        /// <summary>
        /// Returns exactly three CRCModule entries, one per port, on success. It returns an empty
        /// list when APList is null or empty, and it may also return an empty list when an
        /// exception occurs. Each chart stacks up to three bar series per module and adds a scatter
        /// series of totals. The y-axis is scaled to the tallest stack on that port.
        /// </summary>
        private void UpdateCRCErrors(out List<CRCModule> crcModules)
        {
            // This is assigned before the try so that the early return and the exception path hand
            // back an empty list rather than null. UpdateCRC wraps the list without a null check.
            crcModules = new List<CRCModule>();
            // These hold the tallest stacked total seen so far on port 0, 1 and 2. They are not
            // coordinates.
            int max_x = 0;
            int max_y = 0;
            int max_z = 0;

            try
            {
                // With no modules there is nothing to plot, so the caller ends up with an empty
                // CRCModelList.
                if (APList == null || APList.Count == 0)
                {
                    return;
                }

                // In both arrays, the index is the port: 0 is IN, 1 is OUT and 2 is T, matching
                // the titles set near the end.
                ScatterSeries[] errorPlotsSeries = new ScatterSeries[3];
                ViewResolvingPlotModel[] new_1d_errors_plotmodel = new ViewResolvingPlotModel[3];

                //1st graph initalizing
                for (int p_one = 0; p_one < 3; p_one++)
                {
                    // Transparent markers mean this series draws nothing visible. It still holds
                    // one data point per module, at that module's stacked total.
                    errorPlotsSeries[p_one] = new ScatterSeries();
                    errorPlotsSeries[p_one].MarkerSize = 2.5;
                    errorPlotsSeries[p_one].MarkerFill = OxyColors.Transparent;
                    errorPlotsSeries[p_one].MarkerStroke = OxyColors.Transparent;
                }

                // There are nine series, named by port (mx00, mx01, mx02) and by error type (PU1
                // CRC, PU2 decode, PU3 protocol). When an error type is turned off, its unstyled,
                // empty series stays in place and is still added to the chart. Series.Add
                // therefore never receives null.
                RectangleBarSeries mx00_PU1Errors = new RectangleBarSeries();
                RectangleBarSeries mx00_PU2Errors = new RectangleBarSeries();
                RectangleBarSeries mx00_PU3Errors = new RectangleBarSeries();

                RectangleBarSeries mx01_PU1Errors = new RectangleBarSeries();
                RectangleBarSeries mx01_PU2Errors = new RectangleBarSeries();
                RectangleBarSeries mx01_PU3Errors = new RectangleBarSeries();

                RectangleBarSeries mx02_PU1Errors = new RectangleBarSeries();
                RectangleBarSeries mx02_PU2Errors = new RectangleBarSeries();
                RectangleBarSeries mx02_PU3Errors = new RectangleBarSeries();

                // "Logarithmic" axis: only show data from 0.1 and up, 0.1 AP-modules have 0 errors
                for (int p_one = 0; p_one < 3; p_one++)
                {
                    // Each chart gets its own legend and axes. The keys "xAxis" and "yAxis" are
                    // used to find the axes again later with First. First throws if a key is
                    // absent, and the catch below handles that.
                    new_1d_errors_plotmodel[p_one] = new ViewResolvingPlotModel();
                    new_1d_errors_plotmodel[p_one].Legends.Add(new Legend { LegendTitle = "", LegendPosition = LegendPosition.RightTop, IsLegendVisible = APErrorsShowLegend });
                    new_1d_errors_plotmodel[p_one].Axes.Add(new LinearAxis
                    {
                        Key = "xAxis", 
                        Position = AxisPosition.Bottom, 
                        Title = "Module ID", 
                        MinimumMajorStep = 1, 
                        MinimumMinorStep = 1, 
                        MajorStep = 1, 
                        MinorStep = 1
                    });
                    // Every later lookup of the y-axis repeats this same test, so it searches for
                    // the axis type created here.
                    if (SelectedAPAxisView == APAxisView.Logarithmic)
                    {
                        new_1d_errors_plotmodel[p_one].Axes.Add(new LogarithmicAxis
                        { 
                            Key = "yAxis", 
                            Position = AxisPosition.Left, 
                            Title = "Errors", 
                            MinimumMajorStep = 1 
                        });
                    }
                    else
                    {
                        new_1d_errors_plotmodel[p_one].Axes.Add(new LinearAxis
                        {
                            Key = "yAxis",
                            Position = AxisPosition.Left,
                            Title = "Errors",
                            MinimumMajorStep = 1
                        });
                    }

                    // "Logarithmic" axis: only show data from 0.1 and up, 0.1 AP-modules have 0 errors
                    if (SelectedAPAxisView == APAxisView.Logarithmic)
                    {
                        // A log axis cannot show zero, so pan and zoom are stopped at 0.1. A
                        // linear axis stops at 0 instead.
                        new_1d_errors_plotmodel[p_one].Axes.OfType<LogarithmicAxis>().First(a => a.Key == "yAxis").AbsoluteMinimum = 0.1;
                    }
                    else
                    {
                        new_1d_errors_plotmodel[p_one].Axes.OfType<LinearAxis>().First(a => a.Key == "yAxis").AbsoluteMinimum = 0;
                    }
                    // The x range runs from 0.1 to the highest visible APIndex plus 0.9. For
                    // example, a highest visible index of 12 gives 0.1 to 12.9.
                    new_1d_errors_plotmodel[p_one].Axes.OfType<LinearAxis>().First(a => a.Key == "xAxis").Minimum = 0.1;
                    new_1d_errors_plotmodel[p_one].Axes.OfType<LinearAxis>().First(a => a.Key == "xAxis").AbsoluteMinimum = 0;
                    // Aggregate has no seed, so it throws InvalidOperationException when no module
                    // is visible. The catch logs that, and the caller gets an empty list. A hidden
                    // module with a higher index does not widen the axis.
                    new_1d_errors_plotmodel[p_one].Axes.OfType<LinearAxis>().First(a => a.Key == "xAxis").Maximum = APList.Where(e => e.Visible == true).Aggregate((max, next) => next.APIndex > max.APIndex ? next : max).APIndex + 0.9;

                    // Each case replaces the three placeholder series for its port with styled
                    // ones, but only for the error types that are turned on.
                    switch (p_one)
                    {
                        case 0:
                            // When a flag is false, the placeholder stays. The module loop checks
                            // the same flag, so that placeholder never gets items.
                            if (ShowCRCError == true)
                            {
                                mx00_PU1Errors = new RectangleBarSeries();
                                // Each error type uses the same colour and title on all three
                                // charts, so the legends match.
                                mx00_PU1Errors.FillColor = OxyColor.FromRgb(66, 245, 230);
                                mx00_PU1Errors.Background = OxyColors.Transparent;
                                mx00_PU1Errors.StrokeColor = OxyColor.FromRgb(66, 245, 230);
                                mx00_PU1Errors.Title = "CRC";
                                mx00_PU1Errors.StrokeThickness = 4;
                            }
                            if (ShowDecodeError == true)
                            {
                                mx00_PU2Errors = new RectangleBarSeries();
                                mx00_PU2Errors.FillColor = OxyColor.FromRgb(66, 132, 245);
                                mx00_PU2Errors.Background = OxyColors.Transparent;
                                mx00_PU2Errors.StrokeColor = OxyColor.FromRgb(66, 132, 245);
                                mx00_PU2Errors.Title = "Decode";
                                mx00_PU2Errors.StrokeThickness = 4;
                            }
                            if (ShowProtocolError == true)
                            {
                                mx00_PU3Errors = new RectangleBarSeries();
                                mx00_PU3Errors.FillColor = OxyColor.FromRgb(135, 66, 245);
                                mx00_PU3Errors.Background = OxyColors.Transparent;
                                mx00_PU3Errors.StrokeColor = OxyColor.FromRgb(135, 66, 245);
                                mx00_PU3Errors.Title = "Protocol";
                                mx00_PU3Errors.StrokeThickness = 4;
                            }
                        break;
                        case 1:
                            if (ShowCRCError == true)
                            {
                                mx01_PU1Errors = new RectangleBarSeries();
                                mx01_PU1Errors.FillColor = OxyColor.FromRgb(66, 245, 230);
                                mx01_PU1Errors.Background = OxyColors.Transparent;
                                mx01_PU1Errors.StrokeColor = OxyColor.FromRgb(66, 245, 230);
                                mx01_PU1Errors.Title = "CRC";
                                mx01_PU1Errors.StrokeThickness = 4;
                            }
                            if (ShowDecodeError == true)
                            {
                                mx01_PU2Errors = new RectangleBarSeries();
                                mx01_PU2Errors.FillColor = OxyColor.FromRgb(66, 132, 245);
                                mx01_PU2Errors.Background = OxyColors.Transparent;
                                mx01_PU2Errors.StrokeColor = OxyColor.FromRgb(66, 132, 245);
                                mx01_PU2Errors.Title = "Decode";
                                mx01_PU2Errors.StrokeThickness = 4;
                            }
                            if (ShowProtocolError == true)
                            {
                                mx01_PU3Errors = new RectangleBarSeries();
                                mx01_PU3Errors.FillColor = OxyColor.FromRgb(135, 66, 245);
                                mx01_PU3Errors.Background = OxyColors.Transparent;
                                mx01_PU3Errors.StrokeColor = OxyColor.FromRgb(135, 66, 245);
                                mx01_PU3Errors.Title = "Protocol";
                                mx01_PU3Errors.StrokeThickness = 4;
                            }
                        break;
                        case 2:
                            if (ShowCRCError == true)
                            {
                                mx02_PU1Errors = new RectangleBarSeries();
                                mx02_PU1Errors.FillColor = OxyColor.FromRgb(66, 245, 230);
                                mx02_PU1Errors.Background = OxyColors.Transparent;
                                mx02_PU1Errors.StrokeColor = OxyColor.FromRgb(66, 245, 230);
                                mx02_PU1Errors.Title = "CRC";
                                mx02_PU1Errors.StrokeThickness = 4;
                            }
                            if (ShowDecodeError == true)
                            {
                                mx02_PU2Errors = new RectangleBarSeries();
                                mx02_PU2Errors.FillColor = OxyColor.FromRgb(66, 132, 245);
                                mx02_PU2Errors.Background = OxyColors.Transparent;
                                mx02_PU2Errors.StrokeColor = OxyColor.FromRgb(66, 132, 245);
                                mx02_PU2Errors.Title = "Decode";
                                mx02_PU2Errors.StrokeThickness = 4;
                            }
                            if (ShowProtocolError == true)
                            {
                                mx02_PU3Errors = new RectangleBarSeries();
                                mx02_PU3Errors.FillColor = OxyColor.FromRgb(135, 66, 245);
                                mx02_PU3Errors.Background = OxyColors.Transparent;
                                mx02_PU3Errors.StrokeColor = OxyColor.FromRgb(135, 66, 245);
                                mx02_PU3Errors.Title = "Protocol";
                                mx02_PU3Errors.StrokeThickness = 4;
                            }
                        break;
                    }
                }

                // This loop covers only the visible modules, so hidden modules add no bars and
                // do not count toward the maxima.
                foreach (APModule apModule in APList.Where(e => e.Visible == true))
                {
                    // These scratch arrays start at zero for each module. An error type that is
                    // turned off keeps its zeros, so the layers above it start lower. For example,
                    // with CRC hidden, decode bars start at the baseline.
                    ushort[] crcErr_PU1 = new ushort[3];
                    ushort[] decErr_PU2 = new ushort[3];
                    ushort[] proErr_PU3 = new ushort[3];

                    if (ShowCRCError)
                    {
                        if (apModule.CRCFailures[0] > 0)
                        {
                            // With x0 equal to x1, the rectangle has zero width. What shows is its
                            // thickness-4 stroke, as a vertical line at the module's index. Only
                            // counts above zero add a bar.
                            mx00_PU1Errors.Items.Add(new RectangleBarItem(apModule.APIndex, 
                                SelectedAPAxisView == APAxisView.Logarithmic ? 0.1 : 0, 
                                apModule.APIndex, 
                                apModule.CRCFailures[0])); 
                                // baseline: 0.1 (log axis), 0 (linear axis)
                        }
                        if (apModule.CRCFailures[1] > 0)
                        {
                            mx01_PU1Errors.Items.Add(new RectangleBarItem(apModule.APIndex, 
                                SelectedAPAxisView == APAxisView.Logarithmic ? 0.1 : 0, 
                                apModule.APIndex, 
                                apModule.CRCFailures[1]));
                        }
                        if (apModule.CRCFailures[2] > 0)
                        {
                            mx02_PU1Errors.Items.Add(new RectangleBarItem(apModule.APIndex, 
                                SelectedAPAxisView == APAxisView.Logarithmic ? 0.1 : 0, 
                                apModule.APIndex,
                                apModule.CRCFailures[2]));
                        }

                        // stack bars
                        for (int i_counter = 0; i_counter < 3; i_counter++)
                        {
                            // These copies serve as the offsets for the decode and protocol layers
                            // and for the totals. A zero count adds nothing to them.
                            crcErr_PU1[i_counter] = apModule.CRCFailures[i_counter];
                        }
                    }
                    if (ShowDecodeError)
                    {
                        if (apModule.DecodeErrorCounter[0] > 0)
                        {
                            // Decode bars sit on top of the CRC count. For example, CRC 3 and
                            // decode 2 give a bar from 3 to 5. In log mode, Math.Max lifts a zero
                            // CRC baseline to 0.1, which the log axis can show.
                            mx00_PU2Errors.Items.Add(new RectangleBarItem(apModule.APIndex, 
                                SelectedAPAxisView == APAxisView.Logarithmic ? Math.Max(0.1, crcErr_PU1[0]) : crcErr_PU1[0], 
                                apModule.APIndex, 
                                apModule.DecodeErrorCounter[0] + crcErr_PU1[0]));
                        }
                        if (apModule.DecodeErrorCounter[1] > 0)
                        {
                            mx01_PU2Errors.Items.Add(new RectangleBarItem(apModule.APIndex, 
                                SelectedAPAxisView == APAxisView.Logarithmic ? Math.Max(0.1, crcErr_PU1[1]) : crcErr_PU1[1], 
                                apModule.APIndex, 
                                apModule.DecodeErrorCounter[1] + crcErr_PU1[1]));
                        }
                        if (apModule.DecodeErrorCounter[2] > 0)
                        {
                            mx02_PU2Errors.Items.Add(new RectangleBarItem(apModule.APIndex, 
                                SelectedAPAxisView == APAxisView.Logarithmic ? Math.Max(0.1, crcErr_PU1[2]) : crcErr_PU1[2],
                                apModule.APIndex, 
                                apModule.DecodeErrorCounter[2] + crcErr_PU1[2]));
                        }

                        // stack bars
                        for (int i_counter = 0; i_counter < 3; i_counter++)
                        {
                            // These copies feed the protocol offset and the totals used for the
                            // maximum.
                            decErr_PU2[i_counter] = apModule.DecodeErrorCounter[i_counter];
                        }
                    }
                    if (ShowProtocolError)
                    {
                        if (apModule.ProtocolErrorCounter[0] > 0)
                        {
                            // Protocol bars sit on top of CRC plus decode. For example, CRC 3,
                            // decode 2 and protocol 4 give a bar from 5 to 9.
                            mx00_PU3Errors.Items.Add(new RectangleBarItem(apModule.APIndex, 
                                SelectedAPAxisView == APAxisView.Logarithmic ? Math.Max(0.1, crcErr_PU1[0] + decErr_PU2[0]) : crcErr_PU1[0] + decErr_PU2[0],
                                apModule.APIndex, 
                                apModule.ProtocolErrorCounter[0] + crcErr_PU1[0] + decErr_PU2[0]));
                        }
                        if (apModule.ProtocolErrorCounter[1] > 0)
                        {
                            mx01_PU3Errors.Items.Add(new RectangleBarItem(apModule.APIndex, 
                                SelectedAPAxisView == APAxisView.Logarithmic ? Math.Max(0.1, crcErr_PU1[1] + decErr_PU2[1]) : crcErr_PU1[1] + decErr_PU2[1], 
                                apModule.APIndex, 
                                apModule.ProtocolErrorCounter[1] + crcErr_PU1[1] + decErr_PU2[1]));
                        }
                        if (apModule.ProtocolErrorCounter[2] > 0)
                        {
                            mx02_PU3Errors.Items.Add(new RectangleBarItem(apModule.APIndex, 
                                SelectedAPAxisView == APAxisView.Logarithmic ? Math.Max(0.1, crcErr_PU1[2] + decErr_PU2[2]) : crcErr_PU1[2] + decErr_PU2[2], 
                                apModule.APIndex, 
                                apModule.ProtocolErrorCounter[2] + crcErr_PU1[2] + decErr_PU2[2]));
                        }

                        // stack bars
                        for (int i_counter = 0; i_counter < 3; i_counter++)
                        {
                            proErr_PU3[i_counter] = apModule.ProtocolErrorCounter[i_counter];
                        }
                    }

                    // find max values of observed errors at all x locations
                    if (crcErr_PU1[0] + decErr_PU2[0] + proErr_PU3[0] > max_x)
                    {
                        // The ushort values are promoted to int before adding, so three large
                        // counters cannot wrap in this sum.
                        max_x = crcErr_PU1[0] + decErr_PU2[0] + proErr_PU3[0];
                    }
                    if (crcErr_PU1[1] + decErr_PU2[1] + proErr_PU3[1] > max_y)
                    {
                        max_y = crcErr_PU1[1] + decErr_PU2[1] + proErr_PU3[1];
                    }
                    if (crcErr_PU1[2] + decErr_PU2[2] + proErr_PU3[2] > max_z)
                    {
                        max_z = crcErr_PU1[2] + decErr_PU2[2] + proErr_PU3[2];
                    }

                    // combined error series
                    for (int i = 0; i < 3; i++)
                    {
                        // Continuing the example, a module with 3, 2 and 4 adds a point at
                        // (APIndex, 9). Modules with a zero total add no point, so the log axis
                        // never receives a zero value.
                        if (crcErr_PU1[i] + decErr_PU2[i] + proErr_PU3[i] > 0)
                        {
                            ScatterPoint p = new ScatterPoint(apModule.APIndex, crcErr_PU1[i] + decErr_PU2[i] + proErr_PU3[i]);
                            errorPlotsSeries[i].Points.Add(p);
                        }
                    }
                }

                // adjust max Y-value of plot model
                if (SelectedAPAxisView == APAxisView.Logarithmic)
                {
                    // This gives 10% headroom above the tallest stack. Dividing by 10.0 keeps
                    // fractions: a maximum of 9 gives 9.9, and 5 gives 5.5.
                    new_1d_errors_plotmodel[0].Axes.OfType<LogarithmicAxis>().First(a => a.Key == "yAxis").Maximum = max_x + (max_x / 10.0);
                    new_1d_errors_plotmodel[1].Axes.OfType<LogarithmicAxis>().First(a => a.Key == "yAxis").Maximum = max_y + (max_y / 10.0);
                    new_1d_errors_plotmodel[2].Axes.OfType<LogarithmicAxis>().First(a => a.Key == "yAxis").Maximum = max_z + (max_z / 10.0);

                    // "Logarithmic" axis: only show data from 0.1 and up, 0.1 AP-modules have 0 errors
                    new_1d_errors_plotmodel[0].Axes.OfType<LogarithmicAxis>().First(a => a.Key == "yAxis").Minimum = 0.1;
                    new_1d_errors_plotmodel[1].Axes.OfType<LogarithmicAxis>().First(a => a.Key == "yAxis").Minimum = 0.1;
                    new_1d_errors_plotmodel[2].Axes.OfType<LogarithmicAxis>().First(a => a.Key == "yAxis").Minimum = 0.1;
                }
                else
                {
                    // On the linear axis only the maximum is fixed. The minimum is left to the
                    // axis, bounded by the AbsoluteMinimum of 0 set earlier.
                    new_1d_errors_plotmodel[0].Axes.OfType<LinearAxis>().First(a => a.Key == "yAxis").Maximum = max_x + (max_x / 10.0);
                    new_1d_errors_plotmodel[1].Axes.OfType<LinearAxis>().First(a => a.Key == "yAxis").Maximum = max_y + (max_y / 10.0);
                    new_1d_errors_plotmodel[2].Axes.OfType<LinearAxis>().First(a => a.Key == "yAxis").Maximum = max_z + (max_z / 10.0);
                }

                // add bar series to plot model
                new_1d_errors_plotmodel[0].Title = "Errors - IN port (AP system-wide)";
                // Series are added in the order CRC, decode, protocol, then totals. OxyPlot draws
                // them in collection order, and the legend lists them in the same order.
                new_1d_errors_plotmodel[0].Series.Add(mx00_PU1Errors);
                new_1d_errors_plotmodel[0].Series.Add(mx00_PU2Errors);
                new_1d_errors_plotmodel[0].Series.Add(mx00_PU3Errors);
                new_1d_errors_plotmodel[0].Series.Add(errorPlotsSeries[0]);

                new_1d_errors_plotmodel[1].Title = "Errors - OUT port (AP system-wide)";
                new_1d_errors_plotmodel[1].Series.Add(mx01_PU1Errors);
                new_1d_errors_plotmodel[1].Series.Add(mx01_PU2Errors);
                new_1d_errors_plotmodel[1].Series.Add(mx01_PU3Errors);
                new_1d_errors_plotmodel[1].Series.Add(errorPlotsSeries[1]);

                new_1d_errors_plotmodel[2].Title = "Errors - T port (AP system-wide)";
                new_1d_errors_plotmodel[2].Series.Add(mx02_PU1Errors);
                new_1d_errors_plotmodel[2].Series.Add(mx02_PU2Errors);
                new_1d_errors_plotmodel[2].Series.Add(mx02_PU3Errors);
                new_1d_errors_plotmodel[2].Series.Add(errorPlotsSeries[2]);

                // This is a fresh list with entries in port order 0, 1, 2. The loop index is also
                // passed as the first argument of each CRCModule.
                crcModules = new List<CRCModule>();
                for (int i = 0; i < 3; i++)
                {
                    // InvalidatePlot(true) makes OxyPlot re-read the series data before the next
                    // render.
                    new_1d_errors_plotmodel[i].InvalidatePlot(true);
                    crcModules.Add(new CRCModule(i, new_1d_errors_plotmodel[i], APErrorsPlotHeight, APAnalysisType.None));
                }
            }
            catch (Exception e)
            {
                // The exception is only logged. UpdateCRC still replaces CRCModelList with
                // whatever crcModules holds, which is an empty list when the failure came before
                // the final list was built.
                CreateLogEntry(LogLevel.Error, "Exception occured at UpdateCRCErrors: " + e.Message);
            }
        }
    }
}
