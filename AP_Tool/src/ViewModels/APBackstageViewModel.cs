/*
 * Builds the application's backstage menu and carries out its configuration file commands. The
 * constructor fills BackstageItems with buttons bound to OnSave, OnLoad, OnNew and OnClose, plus
 * item view models that share the same MainWindowViewModel. Saving asks for a target file,
 * refreshes the active network model's diagnostic traces and exports that model. Loading asks for
 * a file, turns it into a new APNetworkViewModel through ImportAPNetwork, overlays the current
 * application settings, then registers it as the active instance and in AppSettings_I. lastPath is
 * shared by both dialogs so each starts where the other last finished. LogSettings and
 * Configuration are plain holders with public fields.
 */
using AP_Tool.ExportImport;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zallevia.CustomWindow;
using Zallevia.CustomWindow.BackstageViewModels;
using Zallevia.DialogService;
using Zallevia.Theme.Icons;
using Zallevia.Theme.Infrastructure;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using AP_Tool.ObjectModels;

namespace AP_Tool.ViewModels
{
    /// <summary>
    /// Plain holder for logging settings: four numeric values and one string, exposed as public
    /// fields rather than properties.
    /// </summary>
    public class LogSettings
    {
        public int AnalysisDuration;
        public int LogDuration;
        public double LogInterval;
        public string ProcessDataLoggingList;
        public int ErrorThreshold;

        /// <summary>
        /// Leaves every field at its default: zero for the numbers and null for
        /// ProcessDataLoggingList.
        /// </summary>
        public LogSettings() { }
        /// <summary>
        /// Copies each argument into the field of the same name, one to one, with no checks or
        /// conversion.
        /// </summary>
        public LogSettings(int _analysisDuration, int _logDuration, double _logInterval, string _processDataLoggingList, int _errorThreshold)
        {
            AnalysisDuration = _analysisDuration;
            LogDuration = _logDuration;
            LogInterval = _logInterval;
            ProcessDataLoggingList = _processDataLoggingList;
            ErrorThreshold = _errorThreshold;
        }
    }

    /// <summary>
    /// Plain holder grouping a tool version, the module list, the master index, an IP address
    /// string, two trace lists and a LogSettings object; its parameterless constructor sets
    /// nothing, so all fields start as null or zero.
    /// </summary>
    public class Configuration
    {
        public string APToolVersion;
        public List<APModule> APSystem;
        public UInt16 APIndexMaster;
        public string IPAddress;
        public List<APDiagnosticTraceEntry> APDiagTrace;
        public List<APDiagnosticTraceEntry> APHistoryTrace;
        public LogSettings LogSettings;

        public Configuration()
        {
        }
    }

    public partial class APBackstageViewModel : BackstageViewModel
    {
        /// <summary>
        /// Main window view model back link
        /// </summary>
        private MainWindowViewModel parentModel;
        /// <summary>
        /// Every command in this class dereferences ParentModel without a null check, so it must be
        /// set before any item is clicked; the constructor does this first.
        /// </summary>
        public MainWindowViewModel ParentModel
        {
            get { return this.parentModel; }
            set { this.parentModel = value; }
        }


        /// <summary>
        /// Shared by OnSave and OnLoad: each dialog opens here if the folder still exists, and each
        /// overwrites it with the folder of the chosen file.
        /// </summary>
        public string lastPath = @"C:\";


        /// <summary>
        /// Items are appended in display order; the IOLink database item and the About item set
        /// IsLastInGroup, so moving an item across them changes which group it appears in.
        /// </summary>
        public APBackstageViewModel(MainWindowViewModel model)
        {
            this.ParentModel = model;

            // create backstage items view models
            BackstageItems.Add(new BackstageItemViewModel()
            {
                Caption = "Save Actual Configuration As",
                Icon = ControlIcons.GetIcon("floppy-disk2"),
                ClickCommand = new Zallevia.Theme.Infrastructure.RelayCommand(OnSave),
                IsButton = true,
                AutomationId = "BackstageItemViewModelOnSave"
            });

            // Load, New and Close follow the same pattern as Save, each binding a RelayCommand to
            // the matching handler below.
            BackstageItems.Add(new BackstageItemViewModel()
            {
                Caption = "Load Configuration",
                Icon = ControlIcons.GetIcon("folder-open"),
                ClickCommand = new Zallevia.Theme.Infrastructure.RelayCommand(OnLoad),
                IsButton = true,
                AutomationId = "BackstageItemViewModelOnLoad"
            });

            BackstageItems.Add(new BackstageItemViewModel()
            {
                Caption = "New Configuration",
                Icon = ControlIcons.GetIcon("file-empty2"),
                ClickCommand = new Zallevia.Theme.Infrastructure.RelayCommand(OnNew),
                IsButton = true,
                AutomationId = "BackstageItemViewModelOnNew"
            });

            BackstageItems.Add(new BackstageItemViewModel()
            {
                Caption = "Close Configuration",
                Icon = ControlIcons.GetIcon("folder-remove"),
                ClickCommand = new Zallevia.Theme.Infrastructure.RelayCommand(OnClose),
                IsButton = true,
                AutomationId = "BackstageItemViewModelOnClose"
            });

            // This item and the IOLink database item get the main window model directly rather
            // than this backstage, so they work on the same instance data.
            AddCustomModuleViewModel addCustomModuleVM = new AddCustomModuleViewModel(model);
            addCustomModuleVM.AutomationId = "AddCustomModuleViewModel";
            BackstageItems.Add(addCustomModuleVM);

            IOLinkDataBaseViewModel ioLinkDbVM = new IOLinkDataBaseViewModel(model);
            ioLinkDbVM.IsLastInGroup = true;
            ioLinkDbVM.Icon = ControlIcons.GetIcon("upload");
            ioLinkDbVM.AutomationId = "IOLinkDataBaseViewModel";
            BackstageItems.Add(ioLinkDbVM);

            // close backstage items
            BackstageItems.Add(new APCloseViewModel()
            {
                BackstageViewModel = this,
                AutomationId = "APCloseViewModel"
            });

            // third group
            BackstageItems.Add(new AboutToolViewModel()
            {
                BackstageViewModel = this,
                IsLastInGroup = true,
                AutomationId = "AboutToolViewModel"
            });

            // Logging and the exit item are added after the About item that closes its group.
            LoggingViewModel loggingVM = new LoggingViewModel(model);
            loggingVM.IsLastInGroup = false;
            loggingVM.Icon = ControlIcons.GetIcon("file-text2");
            loggingVM.AutomationId = "LoggingViewModel";
            BackstageItems.Add(loggingVM);

            CloseProgramViewModel closeProgramVM = new CloseProgramViewModel(this);
            closeProgramVM.AutomationId = "CloseProgramViewModel";
            closeProgramVM.Caption = "Exit AP_Tool";
            BackstageItems.Add(closeProgramVM);
        }


        /// <summary>
        /// The toolkit attribute generates an ExportSystemCommand property that runs this method,
        /// giving bindings the same path as the Save button.
        /// </summary>
        [RelayCommand]
        private void ExportSystem()
        {
            // OnSave ignores its argument, so null is enough here.
            OnSave(null);
        }

        public void AddExportTargetTopologyItem()
        {
            //need to insert element at front, because else settings item has grouping bug
            BackstageItems.Insert(0,new BackstageItemViewModel()
            {
                Caption = "Export Target Topology",
                Icon = ControlIcons.GetIcon("floppy-disk2"),
                ClickCommand = new Zallevia.Theme.Infrastructure.RelayCommand(OnTargetTopologyExport),
                IsButton = true
            });
        }

        /// <summary>
        /// Open explorer window to let user select a file with .apte/.aptez extension.
        /// </summary>
        public async void OnSave(object obj)
        {
            // A new dialog service is created on every call; nothing is kept between saves.
            IDialogService dialogService = new ZalleviaDialogService();
            try
            {
                FileDialogViewModel vm = new FileDialogViewModel()
                {
                    Title = "Select .apte/.aptez file for saving offline configuration",
                    InitialDirectory = "c",
                    Filter = "AP configuration|*.apte;*.aptez",
                    CheckFileExists = false,
                };

                // If lastPath no longer exists, the dialog falls back to the "c" directory set
                // just above.
                if (Directory.Exists(lastPath))
                {
                    vm.InitialDirectory = lastPath;
                }
                // The suggested name has the pattern
                // configuration_i<instance>_<yyyy>_<MM>_<dd>_<HHmm>.aptez; the invariant culture
                // keeps the digits the same on every locale.
                vm.FileName = "configuration_i" + ParentModel.APNetworkModel.InstanceNumber.ToString() + "_" + DateTime.Now.ToString("yyyy_MM_dd_HHmm", CultureInfo.InvariantCulture) + ".aptez";

                // A cancelled dialog returns before anything is changed, so lastPath and the
                // stored export path keep their old values.
                DialogResult result = await dialogService.ShowSaveFileDialogAsync(vm);
                if (result != DialogResult.OK)
                {
                    return;
                }
                // The chained assignment stores the chosen folder twice, in lastPath and in the
                // persisted ExportPath; a file such as D:\cfg\a.aptez yields D:\cfg for both.
                ParentModel.AppSettings_I.ExportPath = lastPath = Path.GetDirectoryName(vm.FileName);
                ParentModel.WriteAppSettings();

                try
                {
                    List<APDiagnosticTraceEntry> traces = null, historyTraces = null;
                    // The trace lists come back through out parameters; each is copied into the
                    // model only when non-null, so a null result keeps the traces the model
                    // already holds.
                    ParentModel.APNetworkModel.UpdateDiagTrace(false, out traces, out historyTraces, true);
                    if (traces != null)
                        ParentModel.APNetworkModel.DiagnosisTrace = new(traces);
                    if (historyTraces != null)
                        ParentModel.APNetworkModel.DiagnosisHistoryTrace = new(historyTraces);
                }
                catch
                { }
                // Any exception from the trace refresh above is discarded, so export continues
                // with the existing traces.
                try
                {
                    // An export failure is logged here, and the backstage stays open.
                    ExportAPNetwork.ExportAPNetworkConfiguration(ParentModel.APNetworkModel, vm.FileName, "", false);
                }
                catch (ExportImport.ExportFailedException ex)
                {
                    // Returning here skips the line that hides the backstage.
                    ParentModel.CreateLogEntry(ParentModel.APNetworkModel.InstanceNumber, LogLevel.Error, "Export of configuration failed: " + ex.Message);
                    return;
                }

                // Reached only after a successful export.
                this.IsBackstageVisible = false;
            }
            catch (Exception e)
            {
                // The outer handler logs failures from the dialog, the settings write or anything
                // else that is not an ExportFailedException.
                ParentModel.CreateLogEntry(ParentModel.APNetworkModel.InstanceNumber, LogLevel.Error, "Exception occured at OnSave method: " + e.Message);
            }
        }

        /// <summary>
        /// Logs that the target topology export is not supported.
        /// </summary>
        public async void OnTargetTopologyExport(object obj)
        {
            // Writes an info entry for the active instance and does nothing else.
            ParentModel.CreateLogEntry(ParentModel.APNetworkModel.InstanceNumber, LogLevel.Info, "Target topology not supported for this kind of AP_Tool version. Please contact Contoso, if you need this.");
        }

        /// <summary>
        /// Open explorer window to let user select a .json/.xml/.apte/.aptez/.aptlz file.
        /// </summary>
        public async void OnLoad(object obj)
        {
            // Built the same way as the save dialog, but the filter also accepts json, xml and
            // aptlz files.
            IDialogService dialogService = new ZalleviaDialogService();
            try
            {
                FileDialogViewModel vm = new FileDialogViewModel()
                {
                    Title = "Select .json/.xml/.apte/.aptez/.aptlz file for offline configuration",
                    InitialDirectory = "c",
                    Filter = "AP configuration|*.json;*.xml;*.apte;*.aptez;*.aptlz"
                };
                if (Directory.Exists(lastPath))
                {
                    vm.InitialDirectory = lastPath;
                }

                // As in OnSave, a cancel leaves lastPath and ExportPath untouched.
                DialogResult result = await dialogService.ShowOpenFileDialogAsync(vm);
                if (result != DialogResult.OK)
                {
                    return;
                }


                // The folder is stored before the import runs, so it is kept even if LoadExport
                // then fails.
                ParentModel.AppSettings_I.ExportPath = lastPath = Path.GetDirectoryName(vm.FileName);
                ParentModel.WriteAppSettings();

                // If the import throws, the empty handler below discards it: nothing is logged and
                // the backstage stays open.
                LoadExport(vm.FileName);
                this.IsBackstageVisible = false;
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Current import index as it has no difference to created instance
        /// </summary>
        private uint imports = 0;


        /// <summary>
        /// Imports the file, fills in tool-wide values, makes the result the active instance and
        /// records it in the application settings.
        /// </summary>
        public void LoadExport(string filePath)
        {
            string importToolVersion;
            // Returns the tool version recorded in the file through the out parameter; it is only
            // used in the final log message.
            APNetworkViewModel importModel = ImportAPNetwork.Import(filePath, out importToolVersion);

            // These assignments replace whatever the importer set with the application's current
            // settings, so an imported configuration always runs with the local module count,
            // offsets, intervals and variants.
            importModel.APModuleCount = ParentModel.AppSettings_I.ModuleCount;
            importModel.APModuleOffset = ParentModel.AppSettings_I.ModuleOffset;
            importModel.BlueBoxName = ParentModel.AppSettings_I.BlueBoxName;
            //uses port 2 or 3 on SMI master
            importModel.UseEngt = 2;
            importModel.xEnableSysInformation = !ParentModel.AppSettings_I.DisableSysInfo;
            // engineering production options
            importModel.ENGxParallel = ParentModel.AppSettings_I.ENGTParallel;
            importModel.PdTime = ParentModel.AppSettings_I.PDInterval;
            importModel.CrcLogtime = ParentModel.AppSettings_I.CRCLogInterval;
            importModel.CrcLogDuration = ParentModel.AppSettings_I.CRCLogDuration;
            importModel.ActivateIOLink = ParentModel.AppSettings_I.ActivateIOLink;
            importModel.PDRepresentation = (PDRepresentation)ParentModel.AppSettings_I.PDRepresentation;
            importModel.BlueBoxVariant = (BlueBoxVariant)ParentModel.AppSettings_I.BlueBoxVariant;
            // set description
            string importRemoteSystemType = "-";
            // FirstOrDefault returns null when no module has the master index, in which case the
            // type shown stays "-".
            APModule masterModuleOfProject = importModel.APList.Where(e => e.APIndex == importModel.APIndexMaster).FirstOrDefault();
            if (masterModuleOfProject != null)
            {
                importRemoteSystemType = masterModuleOfProject.Type;
            }

            // The counter is read before it is incremented, so the first import of a session is
            // labelled "Import 0: " followed by the master type and the used IP address in
            // parentheses.
            importModel.ReadableText = $"Import {imports}: {importRemoteSystemType} ({importModel.UsedIPAddress.ToString()})";
            importModel.ToolStatus = string.Format("AP_Tool {0} - [Import: {1}]", importModel.AssemblyVersion, filePath);
            importModel.ParentModel = ParentModel;
            // The counter belongs to this view model, so numbering restarts only when a new
            // backstage is built.
            imports++;

            // add instance
            ParentModel.APNetworkModels.Add(importModel);
            // Adding first and then assigning makes the import both listed and the active
            // instance.
            ParentModel.APNetworkModel = importModel;

            // update settings
            if (ParentModel.AppSettings_I.APSystems == null)
            {
                // Created lazily so the first import works even when the settings hold no system
                // list.
                ParentModel.AppSettings_I.APSystems = new List<SystemSettings>();
            }

            // The entry reuses the model's instance number and readable text, linking the saved
            // settings to the instance just added.
            ParentModel.AppSettings_I.APSystems.Add(new SystemSettings(importModel.InstanceNumber, (string)importModel.ReadableText, importModel.APDongleAddress.ToString(), importModel.UsedIPAddress.ToString(), importModel.UseAPMaster, importModel.CIAPTunnel, true));

            // show log entry
            importModel.CreateLogEntry(LogLevel.Info, $"Import finished. Tool version used: {importToolVersion}");
        }

        /// <summary>
        /// Creates a new AP instance, that will be shown onto the next client
        /// </summary>
        /// <param name="obj"></param>
        public void OnNew(object obj)
        {
            // create new instance
            ParentModel.CreateNewInstance();

            // close backstage
            this.IsBackstageVisible = false;
        }

        /// <summary>
        /// Closes the current AP instance
        /// </summary>
        /// <param name="obj"></param>
        public void OnClose(object obj)
        {
            // delete current instance
            ParentModel.DeleteInstance();

            // close backstage
            this.IsBackstageVisible = false;
        }
    }
}
