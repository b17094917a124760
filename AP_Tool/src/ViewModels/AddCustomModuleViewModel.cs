using AP_Tool.ObjectModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zallevia.CustomWindow;
using Zallevia.CustomWindow.BackstageViewModels;
using Zallevia.DialogService;
using Zallevia.Theme.Icons;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Security.Policy;
using System.ComponentModel.DataAnnotations;

namespace AP_Tool.ViewModels
{
    public partial class AddCustomModuleViewModel : BackstageItemViewModel
    {

        /// <summary>
        /// Standard ctor
        /// </summary>
        public AddCustomModuleViewModel()
        {
            this.Caption = "Add Custom AP Module";
            this.Icon = ControlIcons.GetIcon("upload");
        }

        /// <summary>
        /// Custom constructor with parameter passing for needed references
        /// </summary>
        /// <param name="main_window_model">MainWindow ViewModel reference</param>
        public AddCustomModuleViewModel(MainWindowViewModel main_window_model)
        {
            this.Caption = "Add Custom AP Module";
            this.Icon = ControlIcons.GetIcon("upload");
            this.mainWindowViewModelRef = main_window_model;
        }

        /// <summary>
        /// Main window view model back link
        /// </summary>
        private MainWindowViewModel mainWindowViewModelRef;

        // Public Properties

        /// <summary>
        /// Main window view model back link
        /// </summary>
        public MainWindowViewModel MainWindowViewModelRef
        {
            get { return this.mainWindowViewModelRef; }
            set { this.mainWindowViewModelRef = value; }
        }
                

        /// <summary>
        /// Custom modules of the additional module configuration
        /// </summary>
        public ObservableCollection<AdditionalModule> AdditionalModulesV1
        {
            // Returns null when the back link or its configuration is unset, so the commands below
            // would throw on it.
            get { return this.MainWindowViewModelRef?.AdditionalModuleConfiguration?.AdditionalModulesV1; }
        }

        /// <summary>
        /// Selectable AP system types
        /// </summary>
        private List<APSystemType> aPSystemTypes = new List<APSystemType> { APSystemType.AP_I, APSystemType.AP_A, APSystemType.AP_L, APSystemType.Pneumatics, APSystemType.Controller, APSystemType.Engineering_Production, APSystemType.Unknown };
        public List<APSystemType> APSystemTypes
        {
            get { return this.aPSystemTypes; }
        }

        /// <summary>
        /// Selected from combo box in GUI is put into this variable.
        /// </summary>
        private AdditionalModule selectedModule;
        public AdditionalModule SelectedModule
        {
            get { return this.selectedModule; }
            set 
            { 
                this.selectedModule = value;
                // Working on a clone keeps edits in the form from touching the list entry until
                // the add command replaces it.
                if(this.selectedModule!=null)
                    ModuleToAddEdit = (AdditionalModule)this.selectedModule.Clone(); //deep copy to avoid changing items of the combo box!
                
                OnPropertyChanged("SelectedModule");
            }
        }


        /// <summary>
        /// AdditionalModule to consider while adding to AdditionalModulesV1 list. Has to be set manually by the user.
        /// </summary>
        private AdditionalModule moduleToAddEdit = new AdditionalModule();
        public AdditionalModule ModuleToAddEdit
        {
            get { return this.moduleToAddEdit; }
            set 
            { 
                this.moduleToAddEdit = value;
                OnPropertyChanged("ModuleToAddEdit");
            }
        }


        /// <summary>
        /// Try add or edit AdditionalModule found in moduleToEdit
        /// </summary>
        [RelayCommand]
        private void AddCustomModule()
        {
            // Entries are matched by ModuleCode only, so adding with an existing code acts as an
            // edit: all older entries with that code are removed first.
            if (ModuleToAddEdit != null)
            {
                // 1. Search and remove item if moduleId already exists
                for (int iterator = AdditionalModulesV1.Count - 1; iterator >= 0; --iterator)
                {
                    if (AdditionalModulesV1[iterator].ModuleCode == ModuleToAddEdit.ModuleCode)
                    {
                        AdditionalModulesV1.RemoveAt(iterator);
                    }
                }

                // 2. Copy image and json to new location: appdata/roaming/AP_Tool/AdaptedModules
                try
                {
                    // Each module gets its own folder under roaming app data named by its
                    // ModuleCode, e.g. ...\AP_Tool\AdaptedModules\42\.
                    String folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"AP_Tool\AdaptedModules\" + ModuleToAddEdit.ModuleCode.ToString() + @"\");
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }

                    // Existing target files are overwritten, and files already in the target
                    // folder are not copied onto themselves.
                    String imageTarget = Path.Combine(new string[] { folderPath + Path.GetFileName(ModuleToAddEdit.ImagePath) });
                    String apddTarget = Path.Combine(new string[] { folderPath + Path.GetFileName(ModuleToAddEdit.APDDPath) });
                    if (!string.Equals(Path.GetFullPath(ModuleToAddEdit.ImagePath), Path.GetFullPath(imageTarget), StringComparison.OrdinalIgnoreCase))
                        File.Copy(ModuleToAddEdit.ImagePath, imageTarget, true);
                    if (!string.Equals(Path.GetFullPath(ModuleToAddEdit.APDDPath), Path.GetFullPath(apddTarget), StringComparison.OrdinalIgnoreCase))
                        File.Copy(ModuleToAddEdit.APDDPath, apddTarget, true);

                    // 3. Update source path to new location
                    ModuleToAddEdit.ImagePath = Path.Combine(new string[] { folderPath + Path.GetFileName(ModuleToAddEdit.ImagePath) });
                    // Paths are repointed only after both copies succeed, so the stored entry
                    // refers to the copied files.
                    ModuleToAddEdit.APDDPath = Path.Combine(new string[] { folderPath + Path.GetFileName(ModuleToAddEdit.APDDPath) });

                    // 4. Add to list
                    AdditionalModulesV1.Add((AdditionalModule)ModuleToAddEdit.Clone()); //deep copy to avoid changing items of the combo box!

                    // 5. Write to xml file
                    String path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"AP_Tool\AdaptedModules\modules.xml");
                    // Persists the whole list, including the removal from step 1, even if later
                    // steps are skipped by an exception.
                    this.MainWindowViewModelRef?.AdditionalModuleConfiguration.WriteConfig();
                }
                catch (Exception ex)
                {
                    this.MainWindowViewModelRef?.CreateLogEntry(0, LogLevel.Error, string.Format("Failed to add module. Exception occured {0}", ex.Message));
                }
            }
        }


        /// <summary>
        /// Removes selected custom AdditionalModule
        /// </summary>
        [RelayCommand]
        private void RemoveCustomModule()
        {
            try
            {
                // Only the description file is deleted; a failure is logged and removal from the
                // list still goes ahead.
                File.Delete(SelectedModule.APDDPath);
            }
            catch (Exception ex)
            {
                this.MainWindowViewModelRef?.CreateLogEntry(0, LogLevel.Error, $"Failed to delete module files. Exception occured {ex.Message}");
            }
            this.AdditionalModulesV1.Remove(SelectedModule);
            this.MainWindowViewModelRef?.AdditionalModuleConfiguration.WriteConfig();
        }

        /// <summary>
        /// Last filepath used when selecting APDD config
        /// </summary>
        private String lastAPDDPath = @"C:\";

        /// <summary>
        /// Last filepath used when selecting product image
        /// </summary>
        private String lastImagePath = @"C:\";

        /// <summary>
        /// Loads an APDD from a file
        /// </summary>
        [RelayCommand]
        private void SelectAPDD()
        {
            // Remembers the folder of the last pick so the next dialog opens there.
            this.OnLoadAppd();
        }

        /// <summary>
        /// Open explorer window to let user select a file with .json extension.
        /// </summary>
        public async void OnLoadAppd()
        {
            IDialogService dialogService = new ZalleviaDialogService();
            try
            {
                FileDialogViewModel vm = new FileDialogViewModel()
                {
                    Title = "Select .json file for apdd filepath",
                    InitialDirectory = "c",
                    Filter = "APDD file|*.json",
                    CheckFileExists = false,
                };
                // Falls back to the "c" initial directory when the remembered folder no longer
                // exists.
                if (Directory.Exists(lastAPDDPath))
                {
                    vm.InitialDirectory = lastAPDDPath;
                }
                
                DialogResult result = await dialogService.ShowOpenFileDialogAsync(vm);
                if (result != DialogResult.OK)
                {
                    return;
                }

                // Cancel or any exception leaves the current path and remembered folder unchanged.
                ModuleToAddEdit.APDDPath = vm.FileName;
                lastAPDDPath = Path.GetDirectoryName(vm.FileName);
            }

            catch
            {
            }
        }
        

        /// <summary>
        /// Open explorer window to let user select a file with .jpeg/.png/.jpg extension.
        /// </summary>
        [RelayCommand]
        public async void SelectImage()   //Select the picture
        {
            IDialogService dialogService = new ZalleviaDialogService();
            try
            {
                FileDialogViewModel vm = new FileDialogViewModel()
                {
                    Title = "Select image file for apdd filepath",
                    InitialDirectory = "c",
                    Filter = "Image file|*.jpeg;*.png;*.jpg",
                    CheckFileExists = false,
                };
                // Same folder memory as for the description file, kept separately for images.
                if (Directory.Exists(lastImagePath))
                {
                    vm.InitialDirectory = lastImagePath;
                }
                
                DialogResult result = await dialogService.ShowOpenFileDialogAsync(vm);
                if (result != DialogResult.OK)
                {
                    return;
                }

                ModuleToAddEdit.ImagePath = vm.FileName;
                lastImagePath = Path.GetDirectoryName(vm.FileName);
            }

            catch
            {
            }
        }
    }
}
