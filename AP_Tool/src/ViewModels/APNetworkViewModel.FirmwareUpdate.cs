/*
 * Runs a firmware update across the AP modules in APList, with the user choosing the folder that
 * holds the firmware files. Each non-master module is matched to the first file whose parsed image
 * fits its module code and HW version. Compatible later modules join the same transfer. Each group
 * goes through set state, reset, send metadata, stream the file in chunks, poll until the device
 * reports success or failure, then fetch the device log. The master module goes last, and the
 * system is restarted only if nothing set the shared failure flag. A mutex blocks a second
 * concurrent run, and basePercent carries the overall progress from one group to the next.
 */
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using AP_Tool.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zallevia.CustomWindow;
using Zallevia.DialogService;
using libFFWP.Image;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading;
using System.Windows;

namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
        /// <summary>
        /// Being async void, the caller cannot await this method or see its exceptions, so
        /// everything runs inside the outer try and failures only reach the log. Progress and state
        /// go to the bound properties FWUpdateProgress, FWTransferProgress, FWTransferActualState,
        /// FWTransferActualModule and WaitingFWUpdate. Per-module results go to each module's
        /// FirmwareUpdateStatus: 1 means successful and 2 means failed.
        /// </summary>
        public async void FirmwareUpdateMethod()
        {
            try
            {
                try
                {
                    // WaitOne with a zero timeout does not block: it returns false at once when
                    // the mutex is already held, so a second start while an update runs only logs
                    // and leaves. An exception from the wait itself is swallowed by the empty
                    // catch, and the update goes on.
                    if (!firmwareUpdateMutex.WaitOne(0))
                    {
                        CreateLogEntry(AP_Tool.LogLevel.Info, "Firmware update already in progress. Skip...");
                        return;
                    }
                }
                catch (Exception ex) { }

                // Reused for both the per-module search and the master search; it holds the
                // candidate firmware file paths that APHelpers.GetFirmwareFiles returns for one
                // module code and type, or null when there are none.
                string[] files;

                FWTransferActualModule = "";
                // Share of the whole run already finished, in percent. Each module counted in
                // maxImageCount is worth 100 / maxImageCount, split 30 for the transfer and 70 for
                // the on-device update. The value is moved forward on success and on every skip or
                // failure, so the bar keeps advancing.
                float basePercent = 0;
                // Set whenever any module is skipped or fails. At the end it decides whether the
                // system restart is attempted, and a single true value is enough to suppress the
                // restart.
                bool bIMPU = false;
                string strRet = "";
                System.Diagnostics.Stopwatch fwDU = new System.Diagnostics.Stopwatch();
                // Both are filled by the ENGPClient request and write calls through ref. During
                // the polling phase, type is used as the starting percentage of the module
                // progress formula.
                ushort recvdSize = 0;
                byte type = 0;
                var result = Zallevia.DialogService.DialogResult.Cancel;
                bool bCompatImageFound = false;
                // Despite the name, this becomes true when more than one module is selected. In
                // that case only the selected entries in bAPIToUpdate are processed; otherwise
                // every module is.
                bool bSingleUpdate = false;
                // One flag per APList position, telling whether that module takes part. The flags
                // are also checked when companions are grouped and when statuses are propagated,
                // so unselected modules are never pulled into a group.
                bool[] bAPIToUpdate = null;

                // remember initial selected index and selected module
                // retrieve previous selected item as update does create new objects
                var iIndex = APList.IndexOf(SelectedItem);

                IDialogService ds = new ZalleviaDialogService();
                // Pairs of (module code, HW version) that are already covered by a transfer or a
                // failure. Each outer iteration checks it first, so a module whose pair is present
                // is not updated a second time.
                List<Tuple<int, byte>> lstUpdatedMods = new List<Tuple<int, byte>>();
                FolderBrowserDialogViewModel openFolderDialog = new FolderBrowserDialogViewModel
                {
                    Title = "Select a folder",
                    InitialDirectory = @"c"
                };
                // The dialog opens at the folder stored in the app settings; the InitialDirectory
                // set above is not what decides the starting folder.
                openFolderDialog.SelectedPath = ParentModel.AppSettings_I.FirmwareDirectory;
                result = await ds.ShowFolderBrowserDialogAsync(openFolderDialog);
                if (result != Zallevia.DialogService.DialogResult.OK)
                {
                    // This early exit has no other release point, so the mutex taken above is
                    // released here before returning.
                    firmwareUpdateMutex.ReleaseMutex();
                    return;
                }

                var strPath = openFolderDialog.SelectedPath;
                // The chosen folder is written back to the settings object, and WriteAppSettings
                // persists it near the end of a run that completes.
                ParentModel.AppSettings_I.FirmwareDirectory = strPath;

                // A nonzero return means the connection could not be initialized, and nothing is
                // sent to the devices. DevMode, ENGTOption and certificationInfo are passed
                // through as they are; certificationInfo may be updated by the call.
                if (ENGPClient.Init(DevMode, ref strRet, ENGTOption, ref certificationInfo) != 0)
                {
                    CreateLogEntry(AP_Tool.LogLevel.Warning, "Failed to initialize ENGT connection.");
                    return;
                }

                FWUpdateProgress = 0;
                // Started before the module loop and stopped after the master step, so the logged
                // duration covers every transfer, every poll and the restart request.
                fwDU.Start();

                string strFWFileToUse = "";
                WaitingFWUpdate = true;
                bSingleUpdate = false;
                // The flag array and maxImageCount are sized from the full list first; both are
                // narrowed below when a multi-selection is active.
                bAPIToUpdate = new bool[APList.Count()];
                int maxImageCount = APList.Count();
                int currentImageCount = 0;

                // Example: with 6 modules and 2 selected, only those 2 get true flags and
                // maxImageCount is 2, so each is worth 50 percent. With 0 or 1 selected, the else
                // branch below updates all 6, and each is worth 100 / 6 percent.
                if (APList.Where(x => x.IsSelected).Count() > 1)
                {
                    bSingleUpdate = true;
                    for (int i = 0;i<bAPIToUpdate.Count();i++)
                    {
                        bAPIToUpdate[i] = APList[i].IsSelected;
                    }
                    maxImageCount = APList.Where(x => x.IsSelected).Count();
                    CreateLogEntry(AP_Tool.LogLevel.Info, $"Try to update {bAPIToUpdate.Count()} modules ...");
                }
                else
                {
                    // Without a multi-selection, every position is flagged, so the per-module
                    // selection checks further down never skip anything.
                    for(int i = 0; i<bAPIToUpdate.Count(); i++)
                    {
                        bAPIToUpdate[i] = true;
                    }
                    maxImageCount = APList.Count();
                    CreateLogEntry(AP_Tool.LogLevel.Info, $"Try to update all modules ...");
                }

                // Handles every non-master module; the master is excluded by the IsAPMasterModule
                // check below and is updated after this loop. A single pass may cover several
                // modules, because companions are grouped into one transfer.
                for (int iMod = 0; iMod < APList.Count(); iMod++)
                {
                    // Each iteration starts from the accumulated base, so progress lost by an
                    // earlier aborted module is not carried over.
                    FWTransferProgress = 0;
                    FWUpdateProgress = basePercent;

                    // provide percentage that all images together can be handled in the given percentage range
                    float imagePercentRange = 0;
                
                    // skip updating already updated modules - can happen for CMC or IOL_AMA/AMI
                    if (lstUpdatedMods.Exists(item => item.Item1 == (APList[iMod].Simulated ? 0x82 : APList[iMod].ModuleCode) && item.Item2 == APList[iMod].HWVersion)) continue;

                    // skip update if selected
                    if (bSingleUpdate == true && bAPIToUpdate[iMod] == false) continue;
                    // Moving the selection to the module being worked on is why the original
                    // selection index was saved at the start.
                    SelectedItem = APList[iMod];
                    // Simulated modules are looked up under the fixed code 0x82 instead of their
                    // own ModuleCode. The same substitution is used for the coverage check and for
                    // the image lookup, so those stay consistent.
                    files = APHelpers.GetFirmwareFiles(APList[iMod].Simulated ? 0x82 : APList[iMod].ModuleCode, APList[iMod].Type, strPath);
                    // Only non-master modules are handled inside this loop; a master met here
                    // falls through without changing progress or status.
                    if (APHelpers.IsAPMasterModule(APList[iMod].ModuleCode) == false)
                    {
                        // Modules without firmware update support are skipped before they are
                        // recorded in lstUpdatedMods. A later module with the same code and HW
                        // version is therefore still checked on its own.
                        if (APList[iMod].FirmwareUpdateSupport == false)
                        {
                            // module will not be updated
                            CreateLogEntry(AP_Tool.LogLevel.Info, $"Module {APList[iMod].APIndex} with type {APList[iMod].Type} does not support firmware update.");
                            continue;
                        }

                        // start module update
                        // add current module to list or updated modules (prevent double fw img images)
                        if (APList[iMod].Simulated == false && APHelpers.IsIOLAPIModule(APList[iMod].ModuleCode) == true)
                        {
                            // add all IOLAPI module types in case of IOLA-PI
                            lstUpdatedMods.Add(new Tuple<int, byte>(0x2009, APList[iMod].HWVersion));
                            // Together with the entry above, ten module codes of this family are
                            // recorded with this module's HW version. Any later family member with
                            // the same HW version is then skipped at the top of the loop, because
                            // this group's transfer or status propagation already covers it.
                            lstUpdatedMods.Add(new Tuple<int, byte>(0x200D, APList[iMod].HWVersion));
                            lstUpdatedMods.Add(new Tuple<int, byte>(0x200E, APList[iMod].HWVersion));
                            lstUpdatedMods.Add(new Tuple<int, byte>(0x200F, APList[iMod].HWVersion));
                            lstUpdatedMods.Add(new Tuple<int, byte>(0x2010, APList[iMod].HWVersion));
                            lstUpdatedMods.Add(new Tuple<int, byte>(0x2011, APList[iMod].HWVersion));
                            lstUpdatedMods.Add(new Tuple<int, byte>(0x2012, APList[iMod].HWVersion));
                            lstUpdatedMods.Add(new Tuple<int, byte>(0x2013, APList[iMod].HWVersion));
                            lstUpdatedMods.Add(new Tuple<int, byte>(0x2014, APList[iMod].HWVersion));
                            lstUpdatedMods.Add(new Tuple<int, byte>(0x2015, APList[iMod].HWVersion));
                        }
                        else if (APList[iMod].Simulated == false && APHelpers.IsIOLAPAModule(APList[iMod].ModuleCode) == true)
                        {
                            // add all IOLAPA module types in case of IOLA-PA
                            lstUpdatedMods.Add(new Tuple<int, byte>(0x300C, APList[iMod].HWVersion));
                            // Same pattern for the other family: ten codes are marked with the
                            // current HW version, so later members sharing it are not handled
                            // again.
                            lstUpdatedMods.Add(new Tuple<int, byte>(0x300D, APList[iMod].HWVersion));
                            lstUpdatedMods.Add(new Tuple<int, byte>(0x300E, APList[iMod].HWVersion));
                            lstUpdatedMods.Add(new Tuple<int, byte>(0x300F, APList[iMod].HWVersion));
                            lstUpdatedMods.Add(new Tuple<int, byte>(0x3010, APList[iMod].HWVersion));
                            lstUpdatedMods.Add(new Tuple<int, byte>(0x3011, APList[iMod].HWVersion));
                            lstUpdatedMods.Add(new Tuple<int, byte>(0x3012, APList[iMod].HWVersion));
                            lstUpdatedMods.Add(new Tuple<int, byte>(0x3013, APList[iMod].HWVersion));
                            lstUpdatedMods.Add(new Tuple<int, byte>(0x3014, APList[iMod].HWVersion));
                            lstUpdatedMods.Add(new Tuple<int, byte>(0x3015, APList[iMod].HWVersion));
                        }
                        else
                        {
                            // add current module type
                            lstUpdatedMods.Add(new Tuple<int, byte>(APList[iMod].Simulated ? 0x82 : APList[iMod].ModuleCode, APList[iMod].HWVersion));
                        }
                        // The search state is reset for each module. The parser instance created
                        // here is kept for the companion search, which calls GetImage on it again
                        // for modules with a different HW version.
                        strFWFileToUse = "";
                        cFFWPImage image = null;
                        byte[] filedata = null;
                        FFWPHandling ffwpparser = new FFWPHandling();
                        // A null list means no candidate files for this module, and that case is
                        // handled by the failure branch near the end of this block.
                        if (files != null)
                        {
                            // The first file that parses without error and contains an image for
                            // this code and HW version wins; later files are not read.
                            foreach (var file in files)
                            {
                                // The bytes are read before parsing. Because the loop breaks in
                                // the same iteration that finds an image, filedata still holds the
                                // chosen file when the transfer starts. The whole file is sent,
                                // not just the matching image.
                                filedata = File.ReadAllBytes(file);
                                var conv = new ASCIIEncoding();
                                libFFWP.FFWP_Types.libFFWPErrors retCode = ffwpparser.parseFFWP(file);

                                if (retCode == libFFWP.FFWP_Types.libFFWPErrors.err_NoError)
                                {
                                    // xDisableFwCheck is passed through to the image lookup and,
                                    // later, to UpdateFirmware; what it relaxes is decided inside
                                    // those calls.
                                    image = ffwpparser.GetImage((uint)(APList[iMod].Simulated ? 0x82 : APList[iMod].ModuleCode), APList[iMod].HWVersion, xDisableFwCheck);
                                }
                                else
                                {
                                    CreateLogEntry(AP_Tool.LogLevel.Warning, $"Error at ParseFFWP: {retCode}");
                                }
                                // A file that fails to parse leaves image as null, so it is only
                                // logged and the next file is tried.
                                if (image == null)
                                {
                                    CreateLogEntry(AP_Tool.LogLevel.Debug, $"No compatible image found for FW File {file} for type {(APList[iMod].Simulated ? "CPX-AP-x-GD" : APList[iMod].Type)} with index {APList[iMod].APIndex}");
                                }
                                else
                                {
                                    strFWFileToUse = file;
                                    break;
                                }
                            }
                            // No file matched, so the module is marked failed and its share of
                            // progress is still added. Example: with maxImageCount 4, basePercent
                            // moves from 25 to 50.
                            if (strFWFileToUse == "")
                            {
                                // nothing found
                                bIMPU = true;
                                
                                // as we skip module we have to update the progress value
                                basePercent = Math.Min(100, basePercent + 100.0f / maxImageCount);
                                CreateLogEntry(AP_Tool.LogLevel.Warning, "No compatible image found in all FW files. Skip fw update for module.");
                                // Only this module is marked failed here; unlike the branch for a
                                // missing file list, same-family modules are not marked.
                                APList[iMod].FirmwareUpdateStatus = 2;//Failed
                            }
                            else
                            {
                                CreateLogEntry(AP_Tool.LogLevel.Info, $"Try to update firmware of type {(APList[iMod].Simulated ? "CPX-AP-x-GD" : APList[iMod].Type)} with firmware file: {strFWFileToUse}");
                                List<FirmwareIdent> idents = new List<FirmwareIdent>();
                                // Adding 32768 to APIndex sets bit 15 of the 16-bit logic address;
                                // for example, APIndex 5 becomes 32773, or 0x8005. The second
                                // value is the offset of the matching image inside the file, and
                                // the device receives it as the firmware identification.
                                idents.Add(new FirmwareIdent(Convert.ToUInt16(APList[iMod].APIndex + 32768), image.pImageMeta.iImageOffset));

                                // search for compatible modules
                                for (int i = iMod+1; i < APList.Count(); i++)
                                {
                                    // A simulated module is never grouped: every companion
                                    // candidate is skipped, so its transfer carries one ident.
                                    if (APList[iMod].Simulated == true) continue;
                                    // Grouping depends on the current module. Each family accepts
                                    // any later selected member of the same family, and any other
                                    // code accepts only later selected modules with exactly the
                                    // same code.
                                    if (APHelpers.IsIOLAPIModule(APList[iMod].ModuleCode) == true)
                                    {
                                        // Later modules that are outside the family, or not
                                        // selected, stay out of this transfer.
                                        if (APHelpers.IsIOLAPIModule(APList[i].ModuleCode) == false || bAPIToUpdate[i] == false) continue;

                                        // same HW version we don't have to load it again for IOL-PI
                                        if (APList[iMod].HWVersion == APList[i].HWVersion)
                                        {
                                            // Same HW version means the same image, so the
                                            // companion reuses the offset already found.
                                            idents.Add(new FirmwareIdent(Convert.ToUInt16(APList[i].APIndex + 32768), image.pImageMeta.iImageOffset));
                                        }
                                        else
                                        {
                                            // different one, need its own binary  
                                            var image2 = ffwpparser.GetImage((uint)APList[i].ModuleCode, APList[i].HWVersion, xDisableFwCheck);
                                            // If the parsed file has no image for the companion's
                                            // HW version, the companion is left out of this
                                            // transfer and not marked as covered, so it can be
                                            // handled later on its own pass.
                                            if (image2 != null)
                                            {
                                                idents.Add(new FirmwareIdent(Convert.ToUInt16(APList[i].APIndex + 32768), image2.pImageMeta.iImageOffset));
                                                // The pair is recorded only if it is not already
                                                // present, which keeps duplicates out of the
                                                // coverage list. FirstOrDefault gives null when
                                                // nothing matches.
                                                var tpl = (from e in lstUpdatedMods where e.Item1.Equals(APList[i].ModuleCode) == true && e.Item2.Equals(APList[i].HWVersion) == true select e).FirstOrDefault();
                                                if (tpl == null || tpl.Equals(default(Tuple<int, byte>)))
                                                    lstUpdatedMods.Add(new Tuple<int, byte>(APList[i].ModuleCode, APList[i].HWVersion));
                                            }
                                        }
                                    }
                                    else if (APHelpers.IsIOLAPAModule(APList[iMod].ModuleCode) == true)
                                    {
                                        // Same grouping rule as the first family, applied to the
                                        // second family's codes.
                                        if (APHelpers.IsIOLAPAModule(APList[i].ModuleCode) == false || bAPIToUpdate[i] == false) continue;

                                        // same HW version we don't have to load it again for IOL-PA
                                        if (APList[iMod].HWVersion == APList[i].HWVersion)
                                            idents.Add(new FirmwareIdent(Convert.ToUInt16(APList[i].APIndex + 32768), image.pImageMeta.iImageOffset));
                                        else
                                        {
                                            // different one, need its own binary
                                            var image2 = ffwpparser.GetImage((uint)APList[i].ModuleCode, APList[i].HWVersion, xDisableFwCheck);
                                            if (image2 != null)
                                            {
                                                idents.Add(new FirmwareIdent(Convert.ToUInt16(APList[i].APIndex + 32768), image2.pImageMeta.iImageOffset));
                                                var tpl = (from e in lstUpdatedMods where e.Item1.Equals(APList[i].ModuleCode) == true && e.Item2.Equals(APList[i].HWVersion) == true select e).FirstOrDefault();
                                                if (tpl == null || tpl.Equals(default(Tuple<int, byte>)))
                                                    lstUpdatedMods.Add(new Tuple<int, byte>(APList[i].ModuleCode, APList[i].HWVersion));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // For modules outside both families, grouping needs an
                                        // identical module code; HW version only decides which
                                        // image offset is used.
                                        if (APList[iMod].ModuleCode != APList[i].ModuleCode || bAPIToUpdate[i] == false) continue;

                                        // same HW version we don't have to load it again
                                        if (APList[iMod].HWVersion == APList[i].HWVersion)
                                            idents.Add(new FirmwareIdent(Convert.ToUInt16(APList[i].APIndex + 32768), image.pImageMeta.iImageOffset));
                                        else
                                        {
                                            // different one, need its own binary
                                            var image2 = ffwpparser.GetImage((uint)APList[i].ModuleCode, APList[i].HWVersion, xDisableFwCheck);
                                            if (image2 != null)
                                            {
                                                idents.Add(new FirmwareIdent(Convert.ToUInt16(APList[i].APIndex + 32768), image2.pImageMeta.iImageOffset));
                                                var tpl = (from e in lstUpdatedMods where e.Item1.Equals(APList[i].ModuleCode) == true && e.Item2.Equals(APList[i].HWVersion) == true select e).FirstOrDefault();
                                                if (tpl == null || tpl.Equals(default(Tuple<int, byte>)))
                                                    lstUpdatedMods.Add(new Tuple<int, byte>(APList[i].ModuleCode, APList[i].HWVersion));
                                            }
                                        }
                                    }
                                }

                                // get module count to update
                                uint modcount = (uint)idents.Count;

                                // The label lists the low byte of each logic address. Example:
                                // addresses 0x8005 and 0x8007 display as "Mod.:5,7".
                                FWTransferActualModule = $"Mod.:" + string.Join(",",idents.Select(m => m.logicAddress & 0xFF).ToArray());

                                // check if we are in a ready state
                                ushort ap_system_state = 0;
                                // The first argument, 0, is used for every device call in this
                                // method. A failed read leaves ap_system_state at 0, so the loop
                                // below still tries to force the state.
                                int retval = ENGPClient.GetAPSystemState(0, ref ap_system_state, ref strRet);

                                if (retval != 0)
                                {
                                    CreateLogEntry(AP_Tool.LogLevel.Error, $"GetAPSystemState: {strRet}");
                                    CreateLogEntry(AP_Tool.LogLevel.Info, $"Try to force system state to FirmwareUpdate state ...");
                                }

                                int loopCount = 3;
                                // Up to three attempts are made to switch into state 0x0004, which
                                // the log text above calls the FirmwareUpdate state. Each attempt
                                // re-reads the state after a 20 ms pause. The update goes on even
                                // if the state never reaches 0x0004.
                                while (ap_system_state != 0x0004 && loopCount > 0)
                                {
                                    // try to set state up to 3x
                                    retval = ENGPClient.SetAPSystemState(0, 0x04, ref strRet);
                                    if (retval != 0)
                                    {
                                        CreateLogEntry(AP_Tool.LogLevel.Error, $"Failed to set FW Update state: {strRet}");
                                    }
                                    Thread.Sleep(20);

                                    ENGPClient.GetAPSystemState(0, ref ap_system_state, ref strRet);
                                    loopCount--;
                                }

                                // reset previous update states
                                retval = ENGPClient.ResetFirmwareUpdateState(0, ref strRet);
                                // A failed reset is only logged; the transfer still starts.
                                if (retval != 0)
                                {
                                    CreateLogEntry(AP_Tool.LogLevel.Error, $"Failed to reset firmware update state for next module. Idx={APList[iMod].APIndex} Code={APList[iMod].ModuleCode} Ret={retval} Msg={strRet}");
                                }

                                // transfer meta data to devices
                                byte[] meta = new byte[modcount * 6];

                                // The metadata holds 6 bytes per module: the low 2 bytes of the
                                // logic address, then the 4-byte firmware identification.
                                // BitConverter writes them in the machine's byte order. Example:
                                // two idents give 12 bytes, with the second entry at offset 6.
                                for (int i = 0; i < modcount; i++)
                                {
                                    Array.Copy(BitConverter.GetBytes(idents[i].logicAddress), 0, meta, 6 * i, 2);
                                    Array.Copy(BitConverter.GetBytes(idents[i].firmwareIdentification), 0, meta, (6 * i) + 2, 4);
                                }


                                FWUpdateProgress = basePercent;
                                ENGPv2_Handling.engp_firmware_update_states update_state = 0;
                                // This announces the metadata and the module count to the device.
                                // On failure, the whole group's share is added to basePercent; for
                                // example, modcount 2 of 4 adds 50. The statuses of these modules
                                // are left unchanged.
                                retval = ENGPClient.UpdateFirmware(0, (ushort)modcount, 0, meta, (ushort)meta.Length, xDisableFwCheck, ref update_state, ref strRet);
                                if (retval != 0)
                                {
                                    basePercent = Math.Min(100, basePercent + 100.0f / maxImageCount * modcount);
                                    CreateLogEntry(AP_Tool.LogLevel.Error, "Failed to update firmware for modules with code " + APList[iMod].ModuleCode + " at UpdateFirmwareMethod. " + strRet);
                                    bIMPU = true;
                                    continue;
                                }


                                byte percent = 0;
                                ulong result_data_length = 0;
                                uint result_bufferSize = 0;

                                // The first request reports the current offset, in
                                // result_data_length, and the largest buffer the device accepts,
                                // in result_bufferSize. The transfer loop relies on both values.
                                retval = ENGPClient.GetFirmwareFileDataRequest(0, ref update_state, ref type, ref percent, ref recvdSize,
                                                                              ref result_data_length, ref result_bufferSize, 2, ref strRet);
                                if (retval != 0)
                                {
                                    basePercent = Math.Min(100, basePercent + 100.0f / maxImageCount * modcount);
                                    CreateLogEntry(AP_Tool.LogLevel.Error, "Failed to update firmware for modules with code " + APList[iMod].ModuleCode + " at GetFirmwareFileDataRequest. " + strRet);
                                    bIMPU = true;
                                    continue;
                                }

                                // The chunk is the smaller of the device buffer and the client's
                                // maximum, and one array of that size is reused for every write.
                                uint chunkSize = Math.Min(result_bufferSize, ENGPClient.GetMaxBufferSize());
                                byte[] data = new byte[chunkSize];
                                bool bError = false;
                                uint bytesTransferred = 0;
                                FWTransferActualState = "Transferring...";
                                // The position advances by the offset the device reports after
                                // each write, not by the chunk length, so the device decides how
                                // far the transfer has got.
                                while (bytesTransferred < filedata.Length)
                                {
                                    // Transfer is shown as 30 percent of this group's share.
                                    // Example: halfway through, with modcount 2 and maxImageCount
                                    // 4, this gives 50 * 0.3 * 2 / 4 = 7.5 points above
                                    // basePercent.
                                    FWTransferProgress = (float)(bytesTransferred / (float)filedata.Length * 100f);
                                    // image transfer max. 30 percent of total progress
                                    FWUpdateProgress = basePercent + (FWTransferProgress * 0.3f * modcount / maxImageCount);
                                    // For the last, shorter piece, only the remaining bytes are
                                    // copied and their count is given as the length. Bytes left
                                    // from the previous chunk further on in the buffer are not
                                    // counted.
                                    if (bytesTransferred + chunkSize > filedata.Length)
                                    {
                                        Array.Copy(filedata, bytesTransferred, data, 0, filedata.Length - bytesTransferred);
                                        retval = ENGPClient.WriteFirmwareFileData(0, result_data_length, (uint)filedata.Length - bytesTransferred, data,
                                                                                  ref update_state, ref type, ref percent, ref recvdSize, ref result_data_length,
                                                                                  ref result_bufferSize, 5, ref strRet);
                                        // result_data_length is both the offset sent with the
                                        // write and the offset the device returns, so each call
                                        // continues where the device reports it stopped.
                                        bytesTransferred = (uint)result_data_length;
                                        // A failed write leaves the device-reported offset where
                                        // it was, so the loop is left here.
                                        if (retval != 0)
                                        {
                                            CreateLogEntry(AP_Tool.LogLevel.Error, "Failed to update firmware for modules with code " + APList[iMod].ModuleCode + " at WriteFirmwareFileDataMethod. " + strRet);
                                            bError = true;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // Full chunks are sent with exactly chunkSize bytes,
                                        // starting at the device-reported offset.
                                        Array.Copy(filedata, bytesTransferred, data, 0, chunkSize);
                                        retval = ENGPClient.WriteFirmwareFileData(0, result_data_length, chunkSize, data,
                                                          ref update_state, ref type, ref percent, ref recvdSize,
                                                          ref result_data_length, ref result_bufferSize, 5, ref strRet);
                                        // As in the last-piece case, the position comes from the
                                        // device's answer, which drives the loop condition.
                                        bytesTransferred = (uint)result_data_length;
                                        if (retval != 0)
                                        {
                                            CreateLogEntry(AP_Tool.LogLevel.Error, "Failed to update firmware for modules with code " + APList[iMod].ModuleCode + " at WriteFirmwareFileDataMethod. " + strRet);
                                            bIMPU = true;
                                            bError = true;
                                            break;
                                        }
                                    }
                                }

                                // reset transfer stuff
                                FWTransferActualState = "";
                                FWTransferProgress = 0;

                                // A broken transfer skips the finishing steps and the log fetch
                                // for this group. It adds the group's full share to progress and
                                // leaves the module statuses unchanged.
                                if (bError == true)
                                {
                                    bIMPU = true;
                                    basePercent = Math.Min(100, basePercent + 100.0f * modcount / maxImageCount);
                                    continue;
                                }

                                // A write of length zero at the final offset ends the
                                // transmission, and the device then moves on to installing the
                                // firmware.
                                retval = ENGPClient.WriteFirmwareFileData(0, result_data_length, 0, data,
                                                                  ref update_state, ref type, ref percent, ref recvdSize,
                                                                  ref result_data_length, ref result_bufferSize, 5, ref strRet);

                                if (retval != 0)
                                {
                                    // This specific return code is accepted when update_state
                                    // already reports TRANSMISION_FINISHED; any other failure
                                    // counts as failed for the group.
                                    if (retval == 0xFF01 && update_state == ENGPv2_Handling.engp_firmware_update_states.TRANSMISION_FINISHED)
                                    {
                                        // According to the spec this is allowed.
                                        CreateLogEntry(AP_Tool.LogLevel.Info, "Missing response for state transition from TRANSMISSION->DOWNLOAD for module with code " + APList[iMod].ModuleCode + ". As we are in correct state we move forward...");
                                    }
                                    else
                                    {
                                        CreateLogEntry(AP_Tool.LogLevel.Error, "Failed to update firmware for modules with code " + APList[iMod].ModuleCode + " at WriteFirmwareFileDataMethod. " + strRet);
                                        bIMPU = true;
                                        basePercent = Math.Min(100, basePercent + 100.0f * modcount / maxImageCount);
                                        continue;
                                    }
                                }


                                // update in progress
                                // but first reset time watch as we will the 30&70 distribution
                                int timeout = 0;
                                // Up to five failed polls are tolerated. The first five failures
                                // only decrement the counter, and the sixth ends the wait.
                                ushort errors = 5;
                                FWTransferActualState = "Updating ...";                            
                                FWTransferProgress = 0;
                                // Reference point for stall detection; only a rise of more than
                                // one point counts as progress.
                                float lastProgress = FWUpdateProgress;
                                // The transfer share, 30 percent of the group's weight, is now
                                // booked, so the 70 percent update phase builds on top of it.
                                basePercent += 100.0f * 0.3f * modcount / maxImageCount;
                                // Polls until the device reports DOWNLOAD_SUCCESS or
                                // DOWNLOAD_FAILED. Leaving by error or timeout keeps some other
                                // state, and that state later counts as failure.
                                while ((update_state != ENGPv2_Handling.engp_firmware_update_states.DOWNLOAD_SUCCESS)
                                        && (update_state != ENGPv2_Handling.engp_firmware_update_states.DOWNLOAD_FAILED))
                                {

                                    // A 100 ms pause between polls sets the pace of the stall
                                    // timeout below.
                                    Thread.Sleep(100);
                                    retval = ENGPClient.GetFirmwareFileDataRequest(0, ref update_state, ref type, ref percent, ref recvdSize,
                                                                                      ref result_data_length, ref result_bufferSize, 2, ref strRet);
                                    if (retval != 0)
                                    {
                                        // After a failed poll with retries left, the progress
                                        // below is still computed from the values returned last.
                                        if (errors > 0)
                                        {
                                            errors--;
                                        }
                                        else
                                        {
                                            CreateLogEntry(AP_Tool.LogLevel.Error, "Multiple fails on GetFirmwareFileDataRequest: " + strRet);
                                            CreateLogEntry(AP_Tool.LogLevel.Info, "Abort fw update");
                                            bIMPU = true;
                                            break;
                                        }
                                    }
                                    // Module progress starts at type and scales percent over the
                                    // remaining range, divided by modcount. Example: type 20,
                                    // percent 50, modcount 2 gives 20 + 0.8 * 50 / 2 = 40. With
                                    // maxImageCount 4, overall progress is basePercent + 40 * 0.7
                                    // * 2 / 4 = basePercent + 14.
                                    FWTransferProgress = Math.Min(type + ((100 - type) / 100.0f * percent / modcount), 100.0f);
                                    FWUpdateProgress = basePercent + (FWTransferProgress * 0.7f * modcount / maxImageCount);

                                    // Any rise of more than one point in overall progress restarts
                                    // the stall counter.
                                    if (FWUpdateProgress > (lastProgress + 1.0))
                                    {
                                        timeout = 0;
                                        lastProgress = FWUpdateProgress;
                                    }
                                    else
                                    {
                                        timeout++;
                                    }
                                    // 3000 polls without progress, at 100 ms each, means at least
                                    // 300 seconds of waiting before giving up. The device's log is
                                    // still fetched afterwards.
                                    if (timeout > 3000)
                                    {
                                        CreateLogEntry(AP_Tool.LogLevel.Error, $"Timeout occured at FW Update. Get ffwp log file and proceed ...");
                                        break;
                                    }
                                }
                                // The update share, 70 percent of the group's weight, is booked
                                // whatever the result. Example: modcount 2 of 4 adds 35, which
                                // with the 15 booked earlier makes 50.
                                basePercent += 70.0f * modcount / maxImageCount;

                                // reset progress bars
                                FWTransferActualState = "";
                                FWTransferProgress = 0;

                                // get log file 
                                uint logFileSize = 0;
                                // The log is fetched after each group, success or failure, and
                                // saved locally for inspection.
                                ushort fileHandle = 0;
                                byte[] recvBuffer = null;
                                // The path is sent as ASCII with a trailing null byte, and the
                                // length given to the device includes that terminator.
                                byte[] logPath = Encoding.ASCII.GetBytes("/var/tmp/ffwp_log.json\0");
                                retval = ENGPClient.GetFileSize(0, (ushort)logPath.Length, logPath, ref logFileSize, ref strRet);
                                // The buffer is sized from the reported size; if GetFileSize
                                // failed and left 0, the read loop below does not run and an empty
                                // file is written.
                                byte[] logFileData = new byte[logFileSize];
                                retval = ENGPClient.FileOpen(0, 0, 0, (ushort)logPath.Length, logPath, out fileHandle, out strRet);

                                int bytesRead = 0;
                                ushort addinfo = 0;
                                // The log is read in blocks with addinfo as a running block
                                // counter. readLenRet bytes are copied each time until the
                                // reported size is reached, or until a read fails or returns
                                // nothing; the handle is closed below either way.
                                while (bytesRead < logFileSize)
                                {
                                    ushort readLenRet = 0;
                                    // recvBuffer starts as null and is provided by FileRead
                                    // through ref, so the copy below depends on a successful read
                                    // having filled it.
                                    retval = ENGPClient.FileRead(0, fileHandle, addinfo, ref readLenRet, ref recvBuffer, ref strRet);
                                    if (retval != 0 || readLenRet == 0) break;
                                    addinfo++;
                                    Array.Copy(recvBuffer, 0, logFileData, bytesRead, readLenRet);
                                    bytesRead += readLenRet;
                                }
                                // The handle is closed even when reading stopped early.
                                retval = ENGPClient.FileClose(0, fileHandle, out strRet);
                                // The local copy goes to an AP_Tool subfolder of the temp
                                // directory, named by module code. A later group with the same
                                // code overwrites it.
                                File.WriteAllBytes(Path.Combine(Path.GetTempPath() + "AP_Tool\\", "ffwp_log_" + APList[iMod].ModuleCode + ".json"), logFileData);

                                // Anything other than DOWNLOAD_SUCCESS, including a timeout or
                                // abort, marks the module and every selected same-family or
                                // same-code module from here on as failed.
                                if (update_state != ENGPv2_Handling.engp_firmware_update_states.DOWNLOAD_SUCCESS)
                                {
                                    APList[iMod].FirmwareUpdateStatus = 2;//Failed
                                    // The range starts at iMod, so the module itself is included;
                                    // matching follows the same family and code rules as the
                                    // grouping.
                                    for (int j = iMod; j < APList.Count(); j++)
                                    {
                                        if (APHelpers.IsIOLAPIModule(APList[iMod].ModuleCode) == true)
                                        {
                                            if (APHelpers.IsIOLAPIModule(APList[j].ModuleCode) == false || bAPIToUpdate[j] == false) continue;
                                            APList[j].FirmwareUpdateStatus = 2;
                                        }
                                        else if (APHelpers.IsIOLAPAModule(APList[iMod].ModuleCode) == true)
                                        {
                                            if (APHelpers.IsIOLAPAModule(APList[j].ModuleCode) == false || bAPIToUpdate[j] == false) continue;
                                            APList[j].FirmwareUpdateStatus = 2;
                                        }
                                        else
                                        {
                                            if (APList[iMod].ModuleCode != APList[j].ModuleCode || bAPIToUpdate[j] == false) continue;
                                            APList[j].FirmwareUpdateStatus = 2;//Failed
                                        }
                                    }
                                    CreateLogEntry(AP_Tool.LogLevel.Error, "Failed to update firmware for modules with type " + (APList[iMod].Simulated ? "CPX-AP-x-GD" : APList[iMod].Type) + ". See file: " + Path.GetTempPath() + "AP_Tool\\ffwp_log_" + APList[iMod].ModuleCode + ".json");
                                    bIMPU = true;
                                }
                                else
                                {
                                    // On success, every selected module from here on that matches
                                    // by family or code is marked successful.
                                    APList[iMod].FirmwareUpdateStatus = 1;//Successful                                    
                                    for (int j = iMod; j < APList.Count(); j++)
                                    {
                                        if (APHelpers.IsIOLAPIModule(APList[iMod].ModuleCode) == true)
                                        {
                                            if (APHelpers.IsIOLAPIModule(APList[j].ModuleCode) == false || bAPIToUpdate[j] == false) continue;

                                            // for IOL-PI there are different modules systems, but same image handles all types on the same HW revision...
                                            APList[j].FirmwareUpdateStatus = 1;
                                        }
                                        else if (APHelpers.IsIOLAPAModule(APList[iMod].ModuleCode) == true)
                                        {
                                            if (APHelpers.IsIOLAPAModule(APList[j].ModuleCode) == false || bAPIToUpdate[j] == false) continue;

                                            // for IOL-PA there are different modules systems, but same image handles all types on the same HW revision...
                                            APList[j].FirmwareUpdateStatus = 1;
                                        }
                                        else
                                        {
                                            if (APList[iMod].ModuleCode != APList[j].ModuleCode || bAPIToUpdate[j] == false) continue;
                                            APList[j].FirmwareUpdateStatus = 1;//Successful        
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // No firmware file list exists for this module, so it and every
                            // selected matching module after it are marked failed without any
                            // device traffic.
                            bIMPU = true;
                            
                            CreateLogEntry(AP_Tool.LogLevel.Info, $"No suitable firmware file found for module {(APList[iMod].Simulated ? "CPX-AP-x-GD" : APList[iMod].Type)} with index {APList[iMod].APIndex}");
                            APList[iMod].FirmwareUpdateStatus = 2;//Failed
                            // adjust number of modules to update (IOL_PA and IOL_PI)
                            int iHandledMods = 0;
                            // adjust list - in case of IOLA-PI / IOLA-PA
                            for (int j = iMod; j < APList.Count(); j++)
                            {
                                if (APHelpers.IsIOLAPIModule(APList[iMod].ModuleCode) == true)
                                {
                                    if (APHelpers.IsIOLAPIModule(APList[j].ModuleCode) == false || bAPIToUpdate[j] == false) continue;
                                    APList[j].FirmwareUpdateStatus = 2;
                                    iHandledMods++;
                                }
                                else if (APHelpers.IsIOLAPAModule(APList[iMod].ModuleCode) == true)
                                {
                                    if (APHelpers.IsIOLAPAModule(APList[j].ModuleCode) == false || bAPIToUpdate[j] == false) continue;
                                    APList[j].FirmwareUpdateStatus = 2;
                                    iHandledMods++;
                                }
                                else
                                {
                                    if (APList[iMod].ModuleCode != APList[j].ModuleCode || bAPIToUpdate[j] == false) continue;
                                    APList[j].FirmwareUpdateStatus = 2;//Failed
                                    iHandledMods++;
                                }
                            }
                            // Progress moves by the share of every module marked here. Example:
                            // maxImageCount 5 and iHandledMods 2 add 40. imagePercentRange stays
                            // 0, so it adds nothing.
                            basePercent += Math.Min(100, imagePercentRange + 100.0f / maxImageCount * iHandledMods);

                            FWUpdateProgress = basePercent;

                        }
                    }

                }
                // AP Master update at the end - will reset all
                strFWFileToUse = "";
                // The master is located by its index, not by list position; its own position is
                // looked up only for the selection check.
                AP_Tool.ObjectModels.APModule masterModule = null;
                try
                {
                    // FirstOrDefault yields null when no module has the master index, and that
                    // case is logged further down.
                    masterModule = (from e in APList where e.APIndex == _apindexmaster select e).FirstOrDefault();
                    if (masterModule != null && APHelpers.IsAPMasterModule(masterModule.ModuleCode) == true)
                    {
                        // In a multi-selection, an unselected master is neither updated nor
                        // marked, but the restart decision below still runs.
                        if (bSingleUpdate == true && bAPIToUpdate[APList.IndexOf(masterModule)] == false)
                        {
                            // do nothing
                        }
                        else
                        {
                            SelectedItem = masterModule;
                            var masterModuleCode = masterModule.ModuleCode;

                            // The master uses its own ModuleCode directly; no simulated
                            // substitution is applied.
                            files = APHelpers.GetFirmwareFiles(masterModule.ModuleCode, masterModule.Type, strPath);


                            strFWFileToUse = "";
                            cFFWPImage image = null;
                            byte[] filedata = null;
                            FFWPHandling ffwpparser = new FFWPHandling();
                            if (files != null)
                            {
                                // Same first-match search as for the other modules, except that
                                // the whole update runs inside the matching iteration, which then
                                // breaks out.
                                foreach (var file in files)
                                {
                                    filedata = File.ReadAllBytes(file);
                                    var conv = new ASCIIEncoding();
                                    libFFWP.FFWP_Types.libFFWPErrors retCode = ffwpparser.parseFFWP(file);

                                    if (retCode == libFFWP.FFWP_Types.libFFWPErrors.err_NoError)
                                    {
                                        image = ffwpparser.GetImage((uint)masterModule.ModuleCode, masterModule.HWVersion, xDisableFwCheck);
                                    }
                                    else
                                    {
                                        CreateLogEntry(AP_Tool.LogLevel.Warning, $"Error at ParseFFWP: {retCode}");
                                    }
                                    if (image == null)
                                    {
                                        CreateLogEntry(AP_Tool.LogLevel.Debug, $"No compatible image found for FW File {file} for type {masterModule.Type} with index {masterModule.APIndex}");
                                    }
                                    else
                                    {
                                        // Unlike the grouped path, this is a single transfer with
                                        // no companion modules.
                                        CreateLogEntry(AP_Tool.LogLevel.Info, $"Try to update main device firmware of type {masterModule.Type} with firmware file: {file}");
                                        strFWFileToUse = file;

                                        ushort ap_system_state = 0;
                                        var retval = ENGPClient.GetAPSystemState(0, ref ap_system_state, ref strRet);

                                        if (retval != 0)
                                        {
                                            CreateLogEntry(AP_Tool.LogLevel.Error, $"Cannot read system state. Try to force system state to FirmwareUpdate state...");
                                        }

                                        // Only one attempt is made to switch into state 0x0004,
                                        // with no re-read, and a failure is logged before carrying
                                        // on.
                                        if (ap_system_state != 0x0004)
                                        {
                                            retval = ENGPClient.SetAPSystemState(0, 0x04, ref strRet);
                                            if (retval != 0)
                                            {
                                                CreateLogEntry(AP_Tool.LogLevel.Error, $"SetAPSystemState: {strRet}");
                                                CreateLogEntry(AP_Tool.LogLevel.Info, $"Try to go on...");
                                            }
                                        }

                                        // reset previous update states
                                        retval = ENGPClient.ResetFirmwareUpdateState(0, ref strRet);
                                        if (retval != 0)
                                        {
                                            CreateLogEntry(AP_Tool.LogLevel.Error, $"Failed to reset firmware update state for next module. Idx={masterModule.APIndex} Code={masterModule.ModuleCode} Ret={retval} Msg={strRet}");
                                        }

                                        // transfer meta data to device
                                        byte[] meta = new byte[6];
                                        // The metadata has one 6-byte entry: the low 2 bytes of
                                        // APIndex + 32768, then the 4-byte image offset. Example:
                                        // master index 0 gives address 0x8000.
                                        Array.Copy(BitConverter.GetBytes(masterModule.APIndex + 32768), 0, meta, 0, 2);
                                        Array.Copy(BitConverter.GetBytes(image.pImageMeta.iImageOffset), 0, meta, 2, 4);


                                        ENGPv2_Handling.engp_firmware_update_states update_state = 0;
                                        // On failure, FWUpdateProgress jumps to 100. The log fetch
                                        // below still runs, and because update_state is not
                                        // DOWNLOAD_SUCCESS, the master is then marked failed.
                                        retval = ENGPClient.UpdateFirmware(0, 1, 0, meta, (ushort)meta.Length, xDisableFwCheck, ref update_state, ref strRet);
                                        if (retval != 0)
                                        {
                                            FWUpdateProgress = 100;
                                            CreateLogEntry(AP_Tool.LogLevel.Error, "Failed to update firmware for modules with code " + masterModule.ModuleCode + " at UpdateFirmwareMethod. " + strRet);
                                        }
                                        else
                                        {
                                            byte percent = 0;
                                            ulong result_data_length = 0;
                                            uint result_bufferSize = 0;
                                            // The initial request passes 3 where the grouped path
                                            // passes 2.
                                            retval = ENGPClient.GetFirmwareFileDataRequest(0, ref update_state, ref type, ref percent, ref recvdSize,
                                                                            ref result_data_length, ref result_bufferSize, 3, ref strRet);
                                            if (retval != 0)
                                            {
                                                FWUpdateProgress = 100;
                                                CreateLogEntry(AP_Tool.LogLevel.Error, "Failed to update firmware for modules with code " + masterModule.ModuleCode + " at GetFirmwareFileDataRequest. " + strRet);
                                            }
                                            else
                                            {
                                                uint chunkSize = Math.Min(result_bufferSize, ENGPClient.GetMaxBufferSize());
                                                byte[] data = new byte[chunkSize];
                                                bool bError = false;
                                                uint bytesTransferred = 0;
                                                FWTransferActualState = "Transferring...";
                                                while (bytesTransferred < filedata.Length)
                                                {
                                                    FWTransferProgress = (float)(bytesTransferred / (float)filedata.Length * decode_sys_errors_per_min);
                                                    // For the master, the transfer share is 30 percent
                                                    // of one module's weight, with no modcount factor,
                                                    // because exactly one module is sent.
                                                    FWUpdateProgress = basePercent + (FWTransferProgress * 0.3f / maxImageCount);
                                                    if (bytesTransferred + chunkSize > filedata.Length)
                                                    {
                                                        Array.Copy(filedata, bytesTransferred, data, 0, filedata.Length - bytesTransferred);
                                                        retval = ENGPClient.WriteFirmwareFileData(0, result_data_length, (uint)filedata.Length - bytesTransferred, data,
                                                                                                ref update_state, ref type, ref percent, ref recvdSize, ref result_data_length,
                                                                                                ref result_bufferSize, 5, ref strRet);
                                                        bytesTransferred = (uint)result_data_length;
                                                        if (retval != 0)
                                                        {
                                                            CreateLogEntry(AP_Tool.LogLevel.Error, "Failed to update firmware for modules with code " + masterModule.ModuleCode + " at WriteFirmwareFileDataMethod. Error code: " + retval);
                                                            bError = true;
                                                            break;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Array.Copy(filedata, bytesTransferred, data, 0, chunkSize);
                                                        retval = ENGPClient.WriteFirmwareFileData(0, result_data_length, chunkSize, data,
                                                                        ref update_state, ref type, ref percent, ref recvdSize,
                                                                        ref result_data_length, ref result_bufferSize, 5, ref strRet);
                                                        bytesTransferred = (uint)result_data_length;
                                                        if (retval != 0)
                                                        {
                                                            CreateLogEntry(AP_Tool.LogLevel.Error, "Failed to update firmware for modules with code " + masterModule.ModuleCode + " at WriteFirmwareFileDataMethod. " + strRet);
                                                            bError = true;
                                                            break;
                                                        }
                                                    }
                                                }

                                                // reset transfer stuff
                                                FWTransferActualState = "";
                                                // The transfer share is booked before checking
                                                // bError, so it is added whether the transfer
                                                // completed or broke.
                                                basePercent += 100.0f * 0.3f / maxImageCount;
                                                if (bError == true)
                                                {
                                                    bIMPU = true;
                                                    FWUpdateProgress = 100;
                                                }
                                                else
                                                {
                                                    // The closing zero-length write runs only after a
                                                    // complete transfer.
                                                    retval = ENGPClient.WriteFirmwareFileData(0, result_data_length, 0, data,
                                                                            ref update_state, ref type, ref percent, ref recvdSize,
                                                                            ref result_data_length, ref result_bufferSize, 5, ref strRet);

                                                    if (retval != 0)
                                                    {
                                                        if (retval == 0xFF01 && update_state == ENGPv2_Handling.engp_firmware_update_states.TRANSMISION_FINISHED)
                                                        {
                                                            // According to the spec this is allowed.
                                                            CreateLogEntry(AP_Tool.LogLevel.Info, "Missing response for state transition from TRANSMISSION->DOWNLOAD for module with code " + masterModule.ModuleCode + ". As we are in correct state we move forward...");
                                                            // Clearing retval lets the accepted case enter the
                                                            // polling loop below.
                                                            retval = 0;
                                                        }
                                                        else
                                                        {
                                                            bIMPU = true;
                                                            CreateLogEntry(AP_Tool.LogLevel.Error, "Failed to update firmware for modules with code " + masterModule.ModuleCode + " at WriteFirmwareFileDataMethod. " + strRet);
                                                            bError = true;
                                                            FWUpdateProgress += 100;
                                                        }                                            
                                                    }

                                                    // Polling runs only after a clean or accepted end of
                                                    // transmission; otherwise update_state is left as it
                                                    // is and decides the status below.
                                                    if (retval == 0)
                                                    {
                                                        // update in progress
                                                        int timeout = 0;
                                                        float lastProgress = FWUpdateProgress;
                                                        FWTransferActualState = "Updating ...";
                                                        var errors = (byte)5;
                                                        // The stall limit is part of the loop condition
                                                        // here, so running out ends the wait without a log
                                                        // entry.
                                                        while (update_state != ENGPv2_Handling.engp_firmware_update_states.DOWNLOAD_SUCCESS
                                                                && update_state != ENGPv2_Handling.engp_firmware_update_states.DOWNLOAD_FAILED
                                                                && timeout < 3000)
                                                        {

                                                            Thread.Sleep(100);
                                                            retval = ENGPClient.GetFirmwareFileDataRequest(0, ref update_state, ref type, ref percent, ref recvdSize,
                                                                                                          ref result_data_length, ref result_bufferSize, 2, ref strRet);
                                                            if (retval != 0)
                                                            {
                                                                if (errors > 0)
                                                                {
                                                                    errors--;
                                                                    // A tolerated failure skips the progress update and
                                                                    // the stall counter, so retries do not count toward
                                                                    // the timeout.
                                                                    continue;
                                                                }
                                                                CreateLogEntry(AP_Tool.LogLevel.Error, "Multiple fails on GetFirmwareFileDataRequest: " + strRet);
                                                                CreateLogEntry(AP_Tool.LogLevel.Info, "Abort fw update");
                                                                bIMPU = true;
                                                                break;
                                                            }
                                                            // Same formula as the grouped path, without the
                                                            // division by modcount.
                                                            FWTransferProgress = Math.Min(type + ((100 - type) / 100.0f * percent), 100.0f);
                                                            FWUpdateProgress = basePercent + (FWTransferProgress * 0.7f / maxImageCount);

                                                            if (FWUpdateProgress > (lastProgress + 1.0))
                                                            {
                                                                timeout = 0;
                                                                lastProgress = FWUpdateProgress;
                                                            }
                                                            else
                                                            {
                                                                timeout++;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // get log file 
                                        uint logFileSize = 0;
                                        ushort fileHandle = 0;
                                        // Unlike the grouped path, recvBuffer starts as an empty
                                        // array rather than null.
                                        byte[] recvBuffer = new byte[0];
                                        byte[] logPath = Encoding.ASCII.GetBytes("/var/tmp/ffwp_log.json\0");
                                        retval = ENGPClient.GetFileSize(0, (ushort)logPath.Length, logPath, ref logFileSize, ref strRet);
                                        byte[] logFileData = new byte[logFileSize];
                                        retval = ENGPClient.FileOpen(0, 0, 0, (ushort)logPath.Length, logPath, out fileHandle, out strRet);

                                        // Unlike the non-master pass, the log is read only if the
                                        // file was opened, and more than 3 read errors, or an
                                        // empty read, stop the reading.
                                        if (retval == 0)
                                        {
                                            int bytesRead = 0;
                                            ushort addinfo = 0;
                                            int error = 0;
                                            // A failed read still increments addinfo and copies
                                            // readLenRet bytes, which stays 0 after a failure.
                                            while (bytesRead < logFileSize)
                                            {
                                                ushort readLenRet = 0;
                                                retval = ENGPClient.FileRead(0, fileHandle, addinfo, ref readLenRet, ref recvBuffer, ref strRet);
                                                if(retval != 0)
                                                {
                                                    error++;
                                                    if (error > 3) break;
                                                }
                                                else if (readLenRet == 0) break;
                                                addinfo++;
                                                Array.Copy(recvBuffer, 0, logFileData, bytesRead, readLenRet);
                                                bytesRead += readLenRet;
                                            }
                                            retval = ENGPClient.FileClose(0, fileHandle, out strRet);

                                            File.WriteAllBytes(Path.Combine(Path.GetTempPath() + "AP_Tool\\", "ffwp_log_" + masterModule.ModuleCode + ".json"), logFileData);
                                        }
                                        

                                        // The master's status depends only on the final
                                        // update_state. A transfer that broke before the polling
                                        // phase leaves the state from the last call, so it is
                                        // marked failed.
                                        if (update_state == ENGPv2_Handling.engp_firmware_update_states.DOWNLOAD_SUCCESS)
                                        {
                                            masterModule.FirmwareUpdateStatus = 1; //Successful
                                        }
                                        else
                                        {
                                            bIMPU = true;
                                            masterModule.FirmwareUpdateStatus = 2;//Failed
                                            CreateLogEntry(AP_Tool.LogLevel.Error, "Failed to update firmware for modules with type " + masterModule.Type + ". See file: " + Path.GetTempPath() + "AP_Tool\\ffwp_log_" + masterModule.ModuleCode + ".json");
                                        }
                                        // Once a compatible file is found, the search ends
                                        // whatever the outcome, so a failed master update does not
                                        // try the next file.
                                        break;
                                    }
                                }
                            }
                            // Reached both when the file list was null and when no file held a
                            // matching image.
                            if (strFWFileToUse == "")
                            {

                                CreateLogEntry(AP_Tool.LogLevel.Error, "No suitable fw file found for module with type " + masterModule.Type.ToString());
                                // module not found
                                masterModule.FirmwareUpdateStatus = 2;//Failed
                                bIMPU = true;
                            }
                        }
                    }
                    else if (masterModule == null)
                    {
                        CreateLogEntry(AP_Tool.LogLevel.Error, "AP Master not found in list. Check ?");
                    }
                    else if (masterModule.ModuleCode < 0x2081 || masterModule.ModuleCode > 0x3086)
                    {
                        CreateLogEntry(AP_Tool.LogLevel.Info, "AP Master not supported for firmware update. Use another tool...");
                    }

                    // restart system to get new firmware loaded everywhere
                    if (bIMPU == true)
                    {
                        CreateLogEntry(AP_Tool.LogLevel.Error, $"Minimum one module failed to update. System is not restarted. Try your luck.");
                    }
                    else
                    {
                        // special case of AP Master which has to configure all modules!
                        int iDly = 10;
                        if (bIMPU == true)
                            iDly = 10000;
                        else
                            iDly = 1000;
                        // Only reached when nothing set bIMPU, so the delay passed is always 1000.
                        // The restart is sent through the master's index, with 10 as the second
                        // argument.
                        int retval = RestartSystem(masterModule.APIndex, 10, iDly, out strRet);
                        if (retval != 0)
                        {
                            CreateLogEntry(AP_Tool.LogLevel.Info, "FW update successful, but maybe failed to restart system." + strRet);
                        }
                    }
                }
                catch (Exception ex)
                {
                    CreateLogEntry(AP_Tool.LogLevel.Error, "Exception occured at Master Update method: " + ex.Message);
                }
                // The progress UI is reset to a finished state whether or not modules failed, so
                // the bar ends at 100.
                FWTransferActualModule = "";
                fwDU.Stop();
                CreateLogEntry(AP_Tool.LogLevel.Info, $"FW Update Duration: {fwDU.Elapsed:mm\\:ss\\.ff} min");
                FWTransferActualState = "";
                FWTransferProgress = 0;
                FWUpdateProgress = 100;
                WaitingFWUpdate = false;
                
                // Puts the selection back to the index saved at the start, because the list may
                // now hold new objects; with none selected at the start, none is selected again.
                // If the list has become shorter this throws, and the outer catch logs it.
                SelectedItem = iIndex >= 0 ? APList[iIndex] : null;

                // store app settings after all tasks are done
                ParentModel?.WriteAppSettings();
                // These references are set to null at the end of a run that got this far; an
                // exception before this point skips them.
                fwDU = null;
                bAPIToUpdate = null;
                lstUpdatedMods = null;
                files = null;
                openFolderDialog = null;
            }
            catch (Exception ex)
            {
                CreateLogEntry(AP_Tool.LogLevel.Error, "Exception occured at Firmware Update method: " + ex.Message);
            }

            // The ENGP connection is closed after any run that reaches this point, including runs
            // that ended in an exception.
            ENGPClient?.Close();
            // The mutex taken at the start is released here for runs that reach the end or throw.
            firmwareUpdateMutex.ReleaseMutex();
            
            // Cleared again here because an exception may have skipped the earlier reset inside
            // the try.
            WaitingFWUpdate = false;
        }
    }
}
