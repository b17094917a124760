/*
 * Runs a firmware update for one module by asking the user for firmware files through Windows
 * Forms dialogs and handing them to external programs. The module's code and type string pick
 * which file dialog, if any, appears first. A package file (.ffwp) goes straight on; any other
 * choice leads to a second dialog for a chip firmware file, and an .elf chosen there is first
 * converted to .bin by a bundled flash programmer tool. A Python interpreter, taken from app
 * settings or a dialog and cached on the network model, then runs a fwupdate.py script whose mode
 * and folder depend on the file kind and module code. Certain module codes with an AP master in
 * use get a second stage through UpdateProfinet. WaitingFWUpdate on the network model is raised
 * while a script runs and lowered at the normal end and on several early exits, and chosen folders
 * are saved through WriteAppSettings at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.ComponentModel;
using AP_Tool.ViewModels;
using Newtonsoft.Json.Bson;

namespace AP_Tool.ObjectModels
{
    public partial class APModule : ObservableObject
    {
        /// <summary>
        /// Function for updating the firmware of the module.
        /// </summary>
        private void UpdateFirmwareWorker()
        {
            bool bootmode = false;
            // Simulated modules are only logged, and the method returns before
            // FirmwareUpdateStatus or WaitingFWUpdate are touched.
            if (Simulated)
            {
                CreateLogEntry(LogLevel.Info, "No support for golden device update atm. Module: " + APIndex);
                return;
            }
            // Paths that later return without reaching a status assignment, such as a cancelled
            // Python lookup, leave this value in place; elsewhere 2 is written on failure and 1 on
            // success.
            FirmwareUpdateStatus = 3;
            // aerr records a failed first stage, so the second-stage block near the end can stop
            // before asking for its file.
            bool aerr = false;
            bool filefound = false;
            // ffile stays empty when no module branch matches or the first dialog is cancelled; an
            // empty string contains no ".ffwp", so both cases lead to the chip-file dialog below.
            string ffile = "";
            System.Windows.Forms.DialogResult fresult = System.Windows.Forms.DialogResult.None;
            string output = "";
            string error = "";
            // Declared here because it is created only on the non-package route, and its FileName
            // is read later under the same test.
            System.Windows.Forms.OpenFileDialog findffile = null;
            // && binds tighter than ||, so the accepted codes are 8201, 8205 through 8213, 12300
            // through 12309 and 135, plus the named type string; for example 8210 matches and 8204
            // does not. Each branch of this chain builds the same kind of dialog and differs only
            // in titles and filters.
            if (ModuleCode == 8201 || ModuleCode >= 8205 && ModuleCode <= 8213 || ModuleCode >= 12300 && ModuleCode <= 12309 || Type == "CPX-AP-I-4IOL-M12" || ModuleCode == 135)
            {
                System.Windows.Forms.OpenFileDialog fd = new System.Windows.Forms.OpenFileDialog();
                if (!bootmode)
                {
                    fd.Title = "Select .ffwp file for AP-I-4IOL-M12/-PT-...";
                    // DefaultExt carries a whole "description|pattern" filter string here, which
                    // is copied into Filter once the branch's text is set.
                    fd.DefaultExt = "4IOL/PT firmware files|*.ffwp";
                }
                else
                {
                    fd.Title = "Select .img file for AP-X-4IOL-M12/-PT-...";
                    fd.DefaultExt = "4IOL/PT firmware files|*.img;*.ffwp";
                }
                // The last used firmware folder becomes the start folder only when the network
                // model, its parent and that folder all exist; otherwise the dialog keeps its own
                // default.
                if (ApNetworkModelRef != null && ApNetworkModelRef.ParentModel != null && Directory.Exists(ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory)) { fd.InitialDirectory = ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory; }
                fd.Filter = fd.DefaultExt;
                fresult = fd.ShowDialog();
                if (fresult == System.Windows.Forms.DialogResult.OK)
                {
                    // On OK the file's folder is written back into the settings, so later dialogs
                    // in this run open there and, after WriteAppSettings at the end, so do later
                    // runs.
                    if (ApNetworkModelRef != null && ApNetworkModelRef.ParentModel != null) { ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory = Path.GetDirectoryName(fd.FileName); }
                    ffile = fd.FileName;
                }
            }
            else if (ModuleCode == 8202)
            {
                System.Windows.Forms.OpenFileDialog fd = new System.Windows.Forms.OpenFileDialog();
                if (!bootmode)
                {
                    fd.Title = "Select .ffwp file for analog module...";
                    fd.DefaultExt = "4AI firmware files|*.ffwp";
                }
                else
                {
                    fd.Title = "Select .img/.ffwp file for analog module...";
                    fd.DefaultExt = "4AI firmware files|*.img;*.ffwp";
                }
                if (ApNetworkModelRef != null && ApNetworkModelRef.ParentModel != null && Directory.Exists(ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory)) { fd.InitialDirectory = ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory; }
                fd.Filter = fd.DefaultExt;
                fresult = fd.ShowDialog();
                if (fresult == System.Windows.Forms.DialogResult.OK)
                {
                    if (ApNetworkModelRef != null && ApNetworkModelRef.ParentModel != null) { ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory = Path.GetDirectoryName(fd.FileName); }
                    ffile = fd.FileName;
                }
            }
            else if (ModuleCode == 129 || Type == "CPX-AP-I-USB-ADAPTER")
            {
                System.Windows.Forms.OpenFileDialog fd = new System.Windows.Forms.OpenFileDialog();
                if (!bootmode)
                {
                    fd.Title = "Select .ffwp file for CPX-AP-I-USB-ADAPTER...";
                    fd.DefaultExt = "USB-Adapter firmware files|*.ffwp";
                }
                else
                {
                    fd.Title = "Select .img/.ffwp file for CPX-AP-I-USB-ADAPTER...";
                    fd.DefaultExt = "USB-Adapter firmware files|*.img;*.ffwp";
                }
                if (ApNetworkModelRef != null && ApNetworkModelRef.ParentModel != null && Directory.Exists(ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory)) { fd.InitialDirectory = ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory; }
                fd.Filter = fd.DefaultExt;
                fresult = fd.ShowDialog();
                if (fresult == System.Windows.Forms.DialogResult.OK)
                {
                    if (ApNetworkModelRef != null && ApNetworkModelRef.ParentModel != null) { ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory = Path.GetDirectoryName(fd.FileName); }
                    ffile = fd.FileName;
                }
            }
            else if (ModuleCode == 8322 || ModuleCode == 12420 || Type == "CPX-AP-I-PB")
            {
                System.Windows.Forms.OpenFileDialog fd = new System.Windows.Forms.OpenFileDialog();
                if (!bootmode)
                {
                    fd.Title = "Select .ffwp file for CPX-AP-I-PB...";
                    fd.DefaultExt = "PB firmware files|*.ffwp";
                }
                else
                {
                    fd.Title = "Select .img/.ffwp file for CPX-AP-X-PB...";
                    fd.DefaultExt = "PB firmware files|*.img;*.ffwp";
                }
                fd.Title = "Select .img file for CPX-AP-I-PB...";
                fd.DefaultExt = "PB firmware files|*.img";
                if (ApNetworkModelRef != null && ApNetworkModelRef.ParentModel != null && Directory.Exists(ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory)) { fd.InitialDirectory = ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory; }
                fd.Filter = fd.DefaultExt;
                fresult = fd.ShowDialog();
                if (fresult == System.Windows.Forms.DialogResult.OK)
                {
                    if (ApNetworkModelRef != null && ApNetworkModelRef.ParentModel != null) { ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory = Path.GetDirectoryName(fd.FileName); }
                    ffile = fd.FileName;
                }
            }
            else if (ModuleCode == 8323 || Type == "CPX-AP-I-EP")
            {
                // Only a package file is offered for this module; if the user cancels, ffile stays
                // empty and the chip-file dialog below opens instead.
                System.Windows.Forms.OpenFileDialog fd = new System.Windows.Forms.OpenFileDialog();
                fd.Title = "Select .ffwp file for CPX-AP-I-EP...";
                fd.DefaultExt = "EP firmware files|*.ffwp";
                if (ApNetworkModelRef != null && ApNetworkModelRef.ParentModel != null && Directory.Exists(ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory)) { fd.InitialDirectory = ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory; }
                fd.Filter = fd.DefaultExt;
                fresult = fd.ShowDialog();
                if (fresult == System.Windows.Forms.DialogResult.OK)
                {
                    if (ApNetworkModelRef != null && ApNetworkModelRef.ParentModel != null) { ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory = Path.GetDirectoryName(fd.FileName); }
                    ffile = fd.FileName;
                }
            }
            else if (ModuleCode == 8324 || Type == "CPX-AP-I-EC")
            {
                // For code 8324 the script step below refuses any file that is not a .ffwp
                // package.
                System.Windows.Forms.OpenFileDialog fd = new System.Windows.Forms.OpenFileDialog();
                fd.Title = "Select .ffwp file for CPX-AP-I-EC...";
                fd.DefaultExt = "EC firmware files|*.ffwp";
                if (ApNetworkModelRef != null && ApNetworkModelRef.ParentModel != null && Directory.Exists(ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory)) { fd.InitialDirectory = ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory; }
                fd.Filter = fd.DefaultExt;
                fresult = fd.ShowDialog();
                if (fresult == System.Windows.Forms.DialogResult.OK)
                {
                    if (ApNetworkModelRef != null && ApNetworkModelRef.ParentModel != null) { ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory = Path.GetDirectoryName(fd.FileName); }
                    ffile = fd.FileName;
                }
            }
            output = "";
            error = "";
            // IndexOf with CurrentCultureIgnoreCase matches anywhere in the path and ignores case,
            // so "D:\fw\Unit.FFWP" counts as a package, while an empty ffile gives -1 and opens
            // the chip-file dialog.
            if (ffile.IndexOf(".ffwp", 0, StringComparison.CurrentCultureIgnoreCase) == -1)
            {
                findffile = new System.Windows.Forms.OpenFileDialog();
                // An .img first file means the chip firmware is requested as .elf or .bin;
                // otherwise only .ffwp is offered, and a package picked here later takes the
                // single-mode route through instfile.
                if (ffile.IndexOf(".img", 0, StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    findffile.Title = "Select .bin/.elf file for AP-ASIC firmware (EXT_MCU... for external)...";
                    findffile.DefaultExt = "AP firmware files|*.elf;*.bin";
                }
                else if (bootmode)
                {
                    findffile.Title = "Select .bin/.elf/.ffwp file for AP-ASIC firmware (EXT_MCU... for external)...";
                    findffile.DefaultExt = "AP firmware files|*.elf;*.bin;*.ffwp";
                }
                else
                {
                    findffile.Title = "Select .ffwp file for AP-ASIC firmware ...";
                    findffile.DefaultExt = "AP firmware files|*.ffwp";
                }
                if (ApNetworkModelRef != null && ApNetworkModelRef.ParentModel != null && Directory.Exists(ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory)) { findffile.InitialDirectory = ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory; }
                findffile.Filter = findffile.DefaultExt;
                // fresult now reflects this second dialog; cancelling it skips both conversion and
                // the script run, though the logging after the block still runs with empty texts.
                fresult = findffile.ShowDialog();
            }
            else
            {
                // A package needs no second file, so the dialog step counts as accepted.
                fresult = System.Windows.Forms.DialogResult.OK;
            }
            if (fresult == System.Windows.Forms.DialogResult.OK)
            {
                string asicfile = "";
                string instfile = "";
                // This is the same test that created findffile above, so findffile is not null
                // whenever this branch runs.
                if (ffile.IndexOf(".ffwp", 0, StringComparison.CurrentCultureIgnoreCase) == -1)
                {
                    if (ApNetworkModelRef != null && ApNetworkModelRef.ParentModel != null) { ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory = Path.GetDirectoryName(findffile.FileName); }
                    asicfile = findffile.FileName;
                }
                var process = new System.Diagnostics.ProcessStartInfo();
                // On the package route asicfile is empty and gives -1, so conversion runs only for
                // a chosen .elf file.
                if (asicfile.IndexOf(".elf", 0, StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    process.CreateNoWindow = false;
                    process.UseShellExecute = false;
                    // The converter is expected in a subfolder of the application's own folder; if
                    // it is absent, Process.Start throws and the catch below records the failure.
                    process.FileName = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "apasic_cce4100_flash_programmer_tool\\CCE4100_flashprogrammer.exe");
                    process.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    process.CreateNoWindow = true;
                    process.RedirectStandardOutput = true;
                    process.RedirectStandardInput = true;
                    process.UseShellExecute = false;
                    // The output .bin is named from the first seven characters of ProductKey, e.g.
                    // "ABCDEFGHIJ" gives ...\AP_Tool\ABCDEFG.bin, while a five-character key gives
                    // unknown.bin.
                    if (ProductKey.Length < 7)
                    {
                        instfile = Path.GetTempPath() + "AP_Tool\\" + "unknown" + ".bin";
                    }
                    else
                    {
                        instfile = Path.GetTempPath() + "AP_Tool\\" + ProductKey.Substring(0, 7) + ".bin";
                    }
                    // Paths are quoted so folders with spaces stay single arguments; convonly asks
                    // the tool only to convert the .elf into the given .bin path.
                    process.Arguments = "-action=convonly -elf=\"" + asicfile + "\" -binout=\"" + instfile + "\"";
                    try
                    {
                        using (var process1 = System.Diagnostics.Process.Start(process))
                        {
                            process1.PriorityClass = System.Diagnostics.ProcessPriorityClass.RealTime;
                            // Stdout is read to its end before waiting, so the tool cannot stall
                            // on a full pipe; the timeout result of WaitForExit is not checked,
                            // and success is judged only by whether the .bin file exists
                            // afterwards.
                            string errorf = process1.StandardOutput.ReadToEnd();
                            process1.WaitForExit(30000);
                            output += errorf;
                            CreateLogEntry(LogLevel.Info, errorf);
                            File.WriteAllText(Path.GetTempPath() + "AP_Tool\\convertSingle.log", output);
                            // File.WriteAllText does not create folders, so this log and the
                            // converted file both rely on the AP_Tool folder under the temp path;
                            // a missing .bin ends the update with status 2.
                            if (!File.Exists(instfile))
                            {
                                apNetworkModelRef.WaitingFWUpdate = false;
                                CreateLogEntry(LogLevel.Error, "Failed to convert elf file.");
                                FirmwareUpdateStatus = 2;
                                return;
                            }
                        }
                    }
                    catch (Exception ex)

                    {
                        // Any exception while starting or reading the converter lands here, and
                        // the update ends with status 2 after the collected output is saved.
                        apNetworkModelRef.WaitingFWUpdate = false;
                        CreateLogEntry(LogLevel.Error, "Exception occured at UpdateFirmware method: " + ex.Message);
                        File.WriteAllText(Path.GetTempPath() + "AP_Tool\\convertSingle.log", output);
                        FirmwareUpdateStatus = 2;
                        return;
                    }
                }
                else if (ffile.IndexOf(".ffwp", 0, StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    // A package is handed to the script unchanged.
                    instfile = ffile;
                }
                else
                {
                    // A .bin, or a package picked in the second dialog, is passed on as is.
                    instfile = asicfile;
                }
                // The interpreter is looked up only while the network model has none cached, so
                // later updates skip this block.
                if (ApNetworkModelRef != null && ApNetworkModelRef.ParentModel != null && ApNetworkModelRef.PythonPath == null)
                {
                    // The settings hold a folder, so "\\python.exe" is appended; a folder C:\Py
                    // gives C:\Py\python.exe.
                    if (File.Exists(ApNetworkModelRef.ParentModel.AppSettings_I.PythonPath + "\\python.exe"))
                    {
                        ApNetworkModelRef.PythonPath = ApNetworkModelRef.ParentModel.AppSettings_I.PythonPath + "\\python.exe";
                    }
                    else
                    {
                        findffile = new System.Windows.Forms.OpenFileDialog();
                        findffile.DefaultExt = "python.exe";
                        if (Directory.Exists(ApNetworkModelRef.ParentModel.AppSettings_I.PythonPath)) { findffile.InitialDirectory = ApNetworkModelRef.ParentModel.AppSettings_I.PythonPath; }
                        findffile.Filter = "python executables | " + findffile.DefaultExt;
                        findffile.Title = "Lookup python executable...";
                        fresult = findffile.ShowDialog();
                        // The chosen file's folder goes into settings and its full path is cached
                        // on the network model; cancelling ends the update before any script
                        // starts.
                        if (fresult == System.Windows.Forms.DialogResult.OK)
                        {
                            ApNetworkModelRef.ParentModel.AppSettings_I.PythonPath = Path.GetDirectoryName(findffile.FileName);
                            ApNetworkModelRef.PythonPath = findffile.FileName;
                        }
                        else
                        {
                            ApNetworkModelRef.WaitingFWUpdate = false;
                            return;
                        }
                    }
                }

                // Raised just before the script is prepared and cleared again at the end of the
                // method.
                ApNetworkModelRef.WaitingFWUpdate = true;


                process = new System.Diagnostics.ProcessStartInfo();
                process.RedirectStandardOutput = true;
                process.RedirectStandardError = true;
                process.UseShellExecute = false;
                process.CreateNoWindow = true;
                process.FileName = ApNetworkModelRef.PythonPath;
                process.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                // This engpy working folder is kept only on the package route; every other branch
                // below switches to Fileservice.
                process.WorkingDirectory = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "engpy");

                // The package route is taken when either dialog produced a .ffwp; it sets
                // filefound, which bars the second stage at the end, and only this mode passes -d.
                if (ffile.IndexOf(".ffwp", 0, StringComparison.CurrentCultureIgnoreCase) != -1 || instfile.IndexOf(".ffwp", 0, StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    process.Arguments = "\"" + Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "engpy\\fwupdate.py") + "\" -m single -ip " + ApNetworkModelRef.UsedIPAddress + " -a " + APIndex + " -f \"" + instfile + "\" -sp -d";
                    filefound = true;
                }

                else if (ModuleCode == 8201 || Type == "CPX-AP-I-4IOL-M12" || ModuleCode == 135)
                {
                    // Two-file modes pass the first dialog's file with -f and the chip file or
                    // converted .bin with -fasic. Only 8201, 135 and the type string are listed
                    // here, so the other codes accepted by the first dialog's ranges reach the
                    // asiconly branch.
                    process.WorkingDirectory = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Fileservice");
                    process.Arguments = "\"" + Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Fileservice\\fwupdate.py") + "\" -m iolink -ip " + apNetworkModelRef.UsedIPAddress + " -a " + APIndex + " -f \"" + ffile + "\" -fasic \"" + instfile + "\" -sp";
                }
                else if (ModuleCode == 8202)
                {
                    process.WorkingDirectory = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Fileservice");
                    process.Arguments = "\"" + Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Fileservice\\fwupdate.py") + "\" -m analog -ip " + apNetworkModelRef.UsedIPAddress + " -a " + APIndex + " -f \"" + ffile + "\" -fasic \"" + instfile + "\" -sp";
                }
                else if (ModuleCode == 129 || Type == "CPX-AP-I-USB-ADAPTER")
                {
                    process.WorkingDirectory = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Fileservice");
                    process.Arguments = "\"" + Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Fileservice\\fwupdate.py") + "\" -m usb-adapter -ip " + apNetworkModelRef.UsedIPAddress + " -a " + APIndex + " -f \"" + ffile + "\" -fasic \"" + instfile + "\" -sp";
                }
                else if (ModuleCode == 8322 || ModuleCode == 12420 || Type == "CPX-AP-I-PB")
                {
                    process.WorkingDirectory = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Fileservice");
                    process.Arguments = "\"" + Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Fileservice\\fwupdate.py") + "\" -m profibus -ip " + apNetworkModelRef.UsedIPAddress + " -a " + APIndex + " -f \"" + ffile + "\" -fasic \"" + instfile + "\" -sp";
                }
                else if (ModuleCode == 8321 || ModuleCode >= 12417 && ModuleCode <= 12419)
                {
                    // These codes run extasic with the chip file alone, and they are the same
                    // codes that can get the second stage below.
                    process.WorkingDirectory = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Fileservice");
                    process.Arguments = "\"" + Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Fileservice\\fwupdate.py") + "\" -m extasic -ip " + apNetworkModelRef.UsedIPAddress + " -a " + APIndex + " -f \"" + instfile + "\" -sp";
                }
                else
                {
                    // Code 8324 returns here, before the script is started, whenever no package is
                    // involved.
                    if (ModuleCode == 8324)
                    {
                        CreateLogEntry(LogLevel.Info, "Module with module code '" + ModuleCode + "' does not support firmware update without ffwp file.");
                        return;
                    }
                    // Each remaining module runs asiconly mode with the chip file alone.
                    process.WorkingDirectory = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Fileservice");
                    process.Arguments = "\"" + Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Fileservice\\fwupdate.py") + "\" -m asiconly -ip " + apNetworkModelRef.UsedIPAddress + " -a " + APIndex + " -f \"" + instfile + "\" -sp";

                }
                try
                {
                    using (var process2 = System.Diagnostics.Process.Start(process))
                    {
                        process2.PriorityClass = System.Diagnostics.ProcessPriorityClass.RealTime;
                        // Stderr is read in the background while stdout is read to the end. Both
                        // must be redirected, as set above, or the reads throw.
                        var errorTask = process2.StandardError.ReadToEndAsync();
                        output = process2.StandardOutput.ReadToEnd();
                        error = errorTask.Result;
                        // The 100-second wait's result is not checked; success is decided only
                        // from stdout below.
                        process2.WaitForExit(100000);
                        // Success is recognised only by this exact substring, letter for letter,
                        // in the script's stdout; any other output counts as failure whatever the
                        // exit code.
                        if (!output.Contains("sucessfully updated"))
                        {
                            FirmwareUpdateStatus = 2;
                            aerr = true;
                        }
                        else
                        {
                            // For extasic codes with an AP master, a successful first stage leaves
                            // the status alone so the second stage decides it; every other success
                            // sets 1.
                            if (!(ModuleCode == 8321 || ModuleCode >= 12417 && ModuleCode <= 12419) || !apNetworkModelRef.UseAPMaster)
                            {
                                FirmwareUpdateStatus = 1;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure to start the interpreter, such as a wrong PythonPath, ends here
                    // with status 2 and aerr set, so the second stage is skipped.
                    apNetworkModelRef.WaitingFWUpdate = false;
                    CreateLogEntry(LogLevel.Error, "Exception occured at UpdateFirmware method: " + ex.Message);
                    FirmwareUpdateStatus = 2;
                    aerr = true;
                }
            }
            // These run on every path that reaches this point, including a cancelled chip-file
            // dialog, where output and error are still empty.
            CreateLogEntry(LogLevel.Info, output);
            CreateLogEntry(LogLevel.Error, error);
            // Stdout and stderr are joined into one file in the temp AP_Tool folder, replacing the
            // previous run's log.
            File.WriteAllText(Path.GetTempPath() + "AP_Tool\\updateSingle.log", output + error);

            // The second stage applies to extasic codes when an AP master is used and the package
            // route was not taken; code 12418 with a .bin chip file enters, the same code with a
            // .ffwp does not.
            if ((ModuleCode == 8321 || ModuleCode >= 12417 && ModuleCode <= 12419) && apNetworkModelRef.UseAPMaster && !filefound)
            {
                // A failed first stage ends the update here and keeps status 2.
                if (aerr) { CreateLogEntry(LogLevel.Info, "AP Asic update failed. Skip ertec update."); apNetworkModelRef.WaitingFWUpdate = false; return; }
                string pnfile = "";
                System.Windows.Forms.OpenFileDialog fdp = new System.Windows.Forms.OpenFileDialog();
                fdp.Title = "Select .bin file for CPX-AP-I-PN (ertec µc) ...";
                fdp.DefaultExt = "PN ertec files|*.bin";
                if (ApNetworkModelRef != null && ApNetworkModelRef.ParentModel != null && Directory.Exists(ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory)) { fdp.InitialDirectory = ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory; }
                fdp.Filter = fdp.DefaultExt;
                fresult = fdp.ShowDialog();
                if (fresult == System.Windows.Forms.DialogResult.OK)
                {
                    pnfile = fdp.FileName;
                    apNetworkModelRef.WaitingFWUpdate = true;
                }
                else
                {
                    apNetworkModelRef.WaitingFWUpdate = false;
                    return;
                }
                // Only the folder of the chosen .bin is passed to UpdateProfinet, wrapped in a
                // StringBuilder, together with the master address turned to a string.
                var checkstring = new System.Text.StringBuilder(Path.GetDirectoryName(pnfile));
                bool pnerror = false;
                UpdateProfinet(apNetworkModelRef.APMasterAddress.ToString(), checkstring, out pnerror);
                // The ertec result sets the status; a failed first stage returned above and
                // keeps its failure status.
                if (pnerror) { FirmwareUpdateStatus = 2; }
                else { FirmwareUpdateStatus = 1; }
            }
            // Cleared on the normal end of every route that reaches here, including cancelled
            // dialogs in the first part.
            apNetworkModelRef.WaitingFWUpdate = false;
            // Saving here keeps the folder and interpreter choices made in this run; the early
            // returns above skip this save.
            if (ApNetworkModelRef.ParentModel != null) { ApNetworkModelRef.ParentModel.WriteAppSettings(); }
        }

    }
}
