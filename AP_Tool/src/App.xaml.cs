/*
 * Starts and stops the WPF application and captures crashes. Startup installs the crash handlers,
 * creates the temp and AppData folders and parses the command line. It then opens the main window
 * and publishes its view model through the static Helper.APHelpers.viewModel. It also loads the
 * adapted-module configuration and, when a PID file is given, builds and adds a network model for
 * the selected device. The exit handler reads that same static field to shut the view model down.
 * Crash handling appends the exception text to a log in the temp folder and then shuts the
 * application down.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using TCI_Handling;

namespace AP_Tool
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The view model is only set once startup has got past window creation, so an exit before
        /// that point skips Shutdown.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (Helper.APHelpers.viewModel != null)
            {
                Helper.APHelpers.viewModel.Shutdown();
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Thread.CurrentThread.Name = "Main";
            string pidFilePath = null;
            // The time logged below covers folder creation, argument parsing and main window
            // construction; the work after that log entry is not included.
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            MainWindow? wnd = null;

            // The handlers are installed before any other startup work, so an exception in the
            // steps below is still written to a crash log.
            SetupUnhandledExceptionHandling();

            // The temp AP_Tool folder receives the crash logs written by ShowUnhandledException.
            if (!Directory.Exists(Path.GetTempPath() + "AP_Tool"))
            {
                Directory.CreateDirectory(Path.GetTempPath() + "AP_Tool");
            }
            if (!Directory.Exists(Path.GetTempPath() + "AP_Tool" + "\\" + "IOL"))
            {
                Directory.CreateDirectory(Path.GetTempPath() + "AP_Tool" + "\\" + "IOL");
            }
            if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AP_Tool")))
            {
                Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AP_Tool"));
            }
            // modules.xml is read from this AdaptedModules folder further down.
            if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AP_Tool" + "\\" + "AdaptedModules")))
            {
                Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AP_Tool" + "\\" + "AdaptedModules"));
            }

            if (e.Args != null && e.Args.Count() > 0)
            {
                string? fileToOpen = null;
                bool showLog = false;
                bool gotPidFilePath = false;
                // Only arguments with one of the listed extensions, "-log" or "-pid" count, and
                // any other argument is ignored; with several file arguments the last one wins.
                // Example: "-pid sys.xml proj.aptez -log" sets pidFilePath to sys.xml, fileToOpen
                // to proj.aptez and showLog to true.
                foreach (string arg in e.Args)
                {
                    if (Path.GetExtension(arg) == ".json"
                        || Path.GetExtension(arg) == ".apte"
                        || Path.GetExtension(arg) == ".xml"
                        || Path.GetExtension(arg) == ".aptez"
                        || Path.GetExtension(arg) == ".aptlz")
                    {
                        // "-pid" marks the next argument with a listed extension as the PID file,
                        // even when other arguments come between them. The flag is then cleared,
                        // so later files go back to fileToOpen.
                        if (gotPidFilePath == true)
                        {
                            pidFilePath = arg;
                            gotPidFilePath = false;
                        }
                        else
                        {
                            fileToOpen = arg;
                        }
                    }
                    else if (arg == "-log")
                    {
                        showLog = true;
                    }
                    else if (arg == "-pid")
                    {
                        gotPidFilePath = true;
                    }
                }
                // The flag is stored in the application-wide Properties bag, to be read wherever
                // startup logging is decided.
                Current.Properties["LogStartup"] = showLog;
                // fileToOpen can still be null here, for example with only "-log"; the MainWindow
                // constructor then skips loading an export.
                wnd = new MainWindow(fileToOpen);
                wnd.Show();
            }
            else
            {
                Current.Properties["LogStartup"] = false;
                wnd = new MainWindow();
                wnd.Show();
            }

            MainWindowViewModel? mwvm = wnd.DataContext as MainWindowViewModel;
            // The exit handler and the PID import below both reach the view model through this
            // static field.
            Helper.APHelpers.viewModel = mwvm;
            mwvm.CreateLogEntry(mwvm.APNetworkModel.InstanceNumber, LogLevel.Info, String.Format("AP_Tool Version={0} Startup time={1} ms", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version, sw.ElapsedMilliseconds), null);

            try
            {
                // The file is optional. Any read or deserialization error is swallowed, which
                // leaves AdditionalModuleConfiguration as the view model set it.
                if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AP_Tool\\AdaptedModules\\modules.xml")))
                {
                    var sPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AP_Tool\\AdaptedModules\\modules.xml");
                    var serializerAseSettings = new System.Xml.Serialization.XmlSerializer(typeof(ObjectModels.AdditionalModuleConfiguration));
                    using (TextReader reader = new StreamReader(sPath))
                    {
                        mwvm.AdditionalModuleConfiguration = (ObjectModels.AdditionalModuleConfiguration)serializerAseSettings.Deserialize(reader);
                    }
                }
            }
            catch (System.Exception) { }

            if (pidFilePath != null)
            {
                try
                {
                    mwvm.CreateLogEntry(mwvm.APNetworkModel.InstanceNumber, LogLevel.Info, string.Format("PID File {0} given as argument. Try to find system...", pidFilePath), null);
                    TCITPF1_1.InvocationInterface? tempIf = null;
                    TCITPF_Parser.Parse_TCIFile(pidFilePath, out tempIf);
                    // The address comes from the first subsystem, its first device with IsSelected
                    // set, and that device's "IPAddress" parameter. If any of these is missing, or
                    // the text is not an address, the exception ends up in the catch below and is
                    // logged.
                    System.Net.IPAddress? ip1 = System.Net.IPAddress.Parse(tempIf.SubsystemList.FirstOrDefault().DeviceList.FirstOrDefault(dev => dev.IsSelected).ParameterList.FirstOrDefault(par => par.Name == "IPAddress").Value);
                    // The post-increment passes the current counter value to the new model, then
                    // advances the counter for the next model.
                    Helper.APHelpers.viewModel.APNetworkModel = new ViewModels.APNetworkViewModel(mwvm.APNetworkModelInstanceNumber++, Helper.APHelpers.viewModel);
                    Helper.APHelpers.viewModel.APNetworkModel.APMasterAddress = ip1;
                    Helper.APHelpers.viewModel.APNetworkModel.UsedIPAddress = ip1;
                    Helper.APHelpers.viewModel.APNetworkModel.UseAPMaster = true;
                    Helper.APHelpers.viewModel.APNetworkModel.UseEngt = 2;
                    if (Helper.APHelpers.viewModel.APNetworkModel.UsedIPAddress != null)
                    {
                        // The ENGT client is constructed from the address in string form.
                        Helper.APHelpers.viewModel.APNetworkModel.ENGPClient = new ENGT_Handling.ENGTClientv2(Helper.APHelpers.viewModel.APNetworkModel.UsedIPAddress.ToString());
                    }
                    Helper.APHelpers.viewModel.APNetworkModel.UpdateAPSystem();
                    // The imported model becomes the current APNetworkModel and is also added to
                    // the collection of models.
                    mwvm.APNetworkModels.Add(Helper.APHelpers.viewModel.APNetworkModel);
                }
                catch (Exception ex)
                {
                    // This failure is logged under instance number 0, not under the current
                    // model's instance number.
                    mwvm.CreateLogEntry(0, LogLevel.Error, "Failed to import and load system from pdi schema. Exception:" + ex.Message, null);
                }
            }

            sw.Stop();
        }

        private void SetupUnhandledExceptionHandling()
        {
            // Exceptions from all three sources take the same path. An ExceptionObject that is not
            // an Exception arrives as null.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => ShowUnhandledException(args.ExceptionObject as Exception, "AppDomain.CurrentDomain.UnhandledException", false);

            TaskScheduler.UnobservedTaskException += (sender, args) => ShowUnhandledException(args.Exception, "TaskScheduler.UnobservedTaskException", false);

            Current.Dispatcher.UnhandledException += (sender, args) =>
            {
                // With a debugger attached the dispatcher exception is left unhandled, so the
                // debugger stops on it and no crash log is written.
                if (!System.Diagnostics.Debugger.IsAttached)
                {
                    args.Handled = true;
                    ShowUnhandledException(args.Exception, "Dispatcher.UnhandledException", true);
                }
            };
        }
        private void ShowUnhandledException(Exception e, string unhandledExceptionType, bool promptUserForShutdown)
        {
            // The file name carries the local time down to the second. Two crashes in the same
            // second append to the same log.
            DateTime chash = DateTime.Now;

            Application.Current.Dispatcher.Invoke(() =>
            {
                // The write is marshalled onto the dispatcher thread, including when the exception
                // was raised on a worker or finalizer thread.
                File.AppendAllText(Path.GetTempPath() + "AP_Tool" + "\\" + "crashlog_" + chash.ToString("yyyyMMddHHmmss") + ".log", e.ToString());
            });

            Application.Current.Shutdown();
        }
    }
}
