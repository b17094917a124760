/*
 * Drives the firmware update of one AP module through the ENGx client, and also provides the
 * module's identify, error-reset and export commands plus small status accessors.
 * UpdateFirmwareENGT first takes the network model's firmwareUpdateMutex without waiting, asks the
 * user for a file and opens the client with Init. A .bin file for a listed module code is then
 * either written directly to the module or handed to UpdateProfinet. Any other file is parsed as
 * an ffwp package and streamed in chunks whose size and position the device sets, then polled
 * until the module reports finished or error. Progress, transfer state and the waiting flag live
 * on the shared network model so the UI can follow them, and each device operation in this code
 * begins with Init on the client.
 */
using AP_Tool.Helper;
using AP_Tool.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ENGPv2_Handling;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;

namespace AP_Tool.ObjectModels
{
	/// <summary>
	/// Represents an AP module within the network, including its configuration, status, and firmware information.
	/// </summary>
	public partial class APModule : ObservableObject
    {

		/// <summary>
		/// Runs one complete firmware update for this module and reports the outcome through
		/// FirmwareUpdateStatus and log entries, not a return value. When another update holds the
		/// mutex it returns at once. When no client exists, the dialog is cancelled, Init fails or
		/// no ffwp image matches, it releases the mutex itself and returns. Exceptions from the
		/// update are logged by the inner catch so the client is still closed, and anything thrown
		/// outside that is swallowed by the outer catch before the shared flags are reset.
		/// </summary>
		private void UpdateFirmwareENGT()
		{            
			CertificationInfo xCertInfo = new CertificationInfo();
            
            try
            {
                // WaitOne(0) tests the mutex without blocking, so a second request while an update
                // runs is logged and dropped instead of queued. Any exception from this call is
                // swallowed by the separate catch below and execution continues into the update.
                if (!apNetworkModelRef.firmwareUpdateMutex.WaitOne(0))
                {
                    CreateLogEntry(LogLevel.Info, "Firmware update already in progress. Skip...");
                    return;
                }
            }
            catch { } //Do nothing, just separate catch for WaitOne method

            try
            {
                // Checked after the mutex has been taken, so this return must release it itself;
                // the same holds for every early return further down.
                if (_engx_client == null)
                {
                    CreateLogEntry(LogLevel.Error, "No ENGx connection available.");
                    apNetworkModelRef.firmwareUpdateMutex.ReleaseMutex();
                    return;
                }

                string strErrorMsg = "";
                Stopwatch swTaskTC = new Stopwatch();
                // Resets the shared overall progress to 0 and marks this module as updating before
                // the file dialog is shown.
                apNetworkModelRef.FWUpdateProgress = 0;
                FirmwareUpdateStatus = (int)AP_Tool.ViewModels.FirmwareStates.fw_update_in_progress;

                string path = "";
                OpenFileDialog xDialog = new OpenFileDialog();
                xDialog.Title = "Select .ffwp file for AP module...";
                // DefaultExt holds a filter string here and is copied into Filter below, so the
                // dialog lists .ffwp files under that label.
                xDialog.DefaultExt = "AP firmware files|*.ffwp";

                // The last used firmware directory becomes the starting folder only when the
                // network model, its parent and that directory all exist.
                if ((ApNetworkModelRef != null) && (ApNetworkModelRef.ParentModel != null) && Directory.Exists(ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory))
                {
                    xDialog.InitialDirectory = ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory; //Reuse default firmware directory
                }

                xDialog.Filter = xDialog.DefaultExt;

                // ShowDialog blocks until the user closes the dialog; on OK the chosen folder is
                // stored in the app settings, which are written out at the end of the method.
                if (xDialog.ShowDialog() == DialogResult.OK)
                {
                    if ((ApNetworkModelRef != null) && (ApNetworkModelRef.ParentModel != null))
                    {
                        ApNetworkModelRef.ParentModel.AppSettings_I.FirmwareDirectory = System.IO.Path.GetDirectoryName(xDialog.FileName); //Save not only filename but also path to firmware directory
                    }
                    path = xDialog.FileName;
                }
                else
                {
                    // On cancel nothing has been sent to the device, so only the dialog is
                    // disposed and the mutex released.
                    xDialog.Dispose();
                    apNetworkModelRef.firmwareUpdateMutex.ReleaseMutex();
                    return;
                }

                try
                {
                    // Times the whole run from connection to Close; the duration is logged at the
                    // end.
                    swTaskTC.Start();

                    //Establish connection to usb adapter,  master scanning is rel. time consuming (0.8s for 33 modules)
                    int ret = _engx_client.Init(apNetworkModelRef.DevMode, ref strErrorMsg, ApNetworkModelRef.ENGTOption, ref xCertInfo);

                    if (ret != 0)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + strErrorMsg);

                        apNetworkModelRef.firmwareUpdateMutex.ReleaseMutex();
                        return;                        
                    }

                    // Module codes whose .bin files bypass ffwp parsing: 152 is written as a file
                    // onto the module, the other four go through UpdateProfinet.
                    int[] iCodesENGX = { 152, 8321, 12417, 12418, 12419 };

                    // Both conditions are needed: a .bin file for any other module code, or a
                    // non-.bin file for these codes, takes the ffwp path below.
                    if ((Path.GetExtension(path) == ".bin") && Array.Exists(iCodesENGX, e => e == ModuleCode) )
                    {
                        // Raised on the shared model before any transfer starts and cleared in the
                        // common cleanup at the end.
                        apNetworkModelRef.WaitingFWUpdate = true;
                        bool bError = false;
                        switch (ModuleCode)
                        {
                            case 152:

                                ushort filehandle = 0;
                                // Each chunk is 40 bytes smaller than the client's maximum buffer
                                // size; the result is cast to ushort.
                                ushort chunkSize = (ushort)(_engx_client.GetMaxBufferSize() - 40); //v1.97.2
                                // The target path is sent NUL-terminated, and the length passed
                                // counts that terminating byte.
                                ushort procFilePathLen = (ushort)Encoding.ASCII.GetBytes("/var/tmp/FIDOapp.signed.bin\0").Length;

                                // Opens the file on module APIndex with 1 as the second argument
                                // and the chunk size; the returned handle is needed for every
                                // write and for the close.
                                int result = _engx_client.FileOpen(APIndex, 1, chunkSize, procFilePathLen, Encoding.ASCII.GetBytes("/var/tmp/FIDOapp.signed.bin\0"), out filehandle, out strErrorMsg);

                                if (result == 0)
                                {
                                    int ifile_pos = 0;
                                    ushort file_offset = 0;
                                    byte[] dataPayload = new byte[chunkSize];
                                    byte[] apFileReadout = File.ReadAllBytes(path);

                                    // Writes the file in chunk-size pieces, and file_offset counts
                                    // chunks, not bytes. For a 1000-byte file and a chunk size of
                                    // 400, three writes go out with offsets 0, 1 and 2 and sizes
                                    // 400, 400 and 200, moving ifile_pos to 400, 800 and 1000.
                                    while (ifile_pos < apFileReadout.Length)
                                    {
                                        ushort writePayloadSize = (ushort)Math.Min((int)chunkSize, (apFileReadout.Length - ifile_pos));

                                        // dataPayload is reused across chunks; only its first
                                        // writePayloadSize bytes are refreshed on each pass, and
                                        // that count goes with the write call.
                                        Array.Copy(apFileReadout, ifile_pos, dataPayload, 0, writePayloadSize);

                                        result = _engx_client.FileWrite(APIndex, filehandle, file_offset, writePayloadSize, dataPayload, out strErrorMsg);

                                        // A failed write stops the loop, but the file is still
                                        // closed below.
                                        if (result != 0)
                                        {
                                            bError = true;

                                            CreateLogEntry(LogLevel.Error, "Failed to write FW File " + path + ": " + strErrorMsg);
                                            FirmwareUpdateStatus = (int)AP_Tool.ViewModels.FirmwareStates.fw_update_failed;
                                            break;
                                        }
                                        file_offset++;
                                        ifile_pos += writePayloadSize;
                                    }

                                    // Called after both a completed loop and a failed write, so
                                    // the handle is handed back in either case.
                                    result = _engx_client.FileClose(APIndex, filehandle, out strErrorMsg);

                                    if (result != 0)
                                    {
                                        bError = true;

                                        CreateLogEntry(LogLevel.Error, "Failed to close FW File " + path + ": " + strErrorMsg);
                                        FirmwareUpdateStatus = (int)AP_Tool.ViewModels.FirmwareStates.fw_update_failed;
                                    }
                                    else
                                    {
                                        CreateLogEntry(LogLevel.Info, "Successfully transfered FW File " + path + ". Now start update routine...");                                    

                                        // Writes the single byte 0x01 to parameter 0x000055F1
                                        // after the log entry announcing the update routine; the
                                        // success status set next does not depend on this call's
                                        // result.
                                        result = _engx_client.WriteAPParameter(APIndex, 0x000055F1, 0, [0x01], out strErrorMsg);

                                        FirmwareUpdateStatus = (int)AP_Tool.ViewModels.FirmwareStates.fw_update_successful;
                                    }
                                }
                                else
                                {
                                    CreateLogEntry(LogLevel.Error, "Failed to open FW File " + path + ": " + strErrorMsg);
                                    FirmwareUpdateStatus = (int)AP_Tool.ViewModels.FirmwareStates.fw_update_failed;
                                    bError = true;
                                }
                                break;

                            case 8321:
                            case 12417:
                            case 12418:
                            case 12419:
                                // UpdateProfinet receives the folder of the selected file, not the
                                // file itself, together with the master address as text, and
                                // reports failure through its out parameter.
                                StringBuilder sbPath = new StringBuilder(Path.GetDirectoryName(path));

                                bError = false;
                                UpdateProfinet(apNetworkModelRef.APMasterAddress.ToString(), sbPath, out bError);

                                if (bError)
                                {
                                    CreateLogEntry(LogLevel.Error, "Failed to update firmware for module with code " + ModuleCode + " at UpdateProfinet Method.");
                                    FirmwareUpdateStatus = (int)AP_Tool.ViewModels.FirmwareStates.fw_update_failed;
                                }
                                else
                                {
                                    FirmwareUpdateStatus = (int)AP_Tool.ViewModels.FirmwareStates.fw_update_successful;
                                }
                                break;
                        }
                    }
                    else if (path != "")
                    {
                        // Base of the overall progress bar: 0 while data is transferred, raised to
                        // 30 before the update phase is polled.
                        float fOffsetProcent = 0;
                        apNetworkModelRef.WaitingFWUpdate = true;

                        // Simulated modules are logged with a fixed type name instead of Type.
                        CreateLogEntry(LogLevel.Info, "Try to update firmware of type " + (Simulated ? "CPX-AP-x-GD" : Type) + " with firmware file: " + path);

                        // Shows this module's index as the one currently being transferred;
                        // cleared in the common cleanup at the end.
                        apNetworkModelRef.FWTransferActualModule = "Module: " + APIndex.ToString();

                        // The whole ffwp file is read and later streamed as is; the parsed image
                        // only supplies the offset sent in the update request.
                        byte[] data = File.ReadAllBytes(path);

                        ASCIIEncoding encoding = new ASCIIEncoding();
                        FFWPHandling oFFWPHandling = new FFWPHandling();
                        libFFWP.FFWP_Types.libFFWPErrors xErrCode = oFFWPHandling.parseFFWP(path);

                        if (xErrCode != libFFWP.FFWP_Types.libFFWPErrors.FFWP_FILE_OK)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to parse FW File. Error Code=" + (xErrCode).ToString());

                            //Continue parsing even if there is an error. Maybe there are matching images anyway.
                        }


                        // FFWP FW Check shall be disabled from UI, if Disable FW Version Check is activated in 2.0.9.3
                        bool bDisableFWCheck = false;

                        if (apNetworkModelRef != null)
                            bDisableFWCheck = apNetworkModelRef.xDisableFwCheck;

                        // Simulated modules request the image for code 0x82 instead of ModuleCode;
                        // a null result means no image in the package fits this module.
                        var oImage = oFFWPHandling.GetImage(Simulated ? (uint)0x82 : (uint)ModuleCode, HWVersion, bDisableFWCheck);

                        // This return runs its own cleanup because it skips the shared one at the
                        // end: it clears WaitingFWUpdate, saves the settings and releases the
                        // mutex.
                        if (oImage == null)
                        {
                            CreateLogEntry(LogLevel.Error, "No compatible image found for FW File " + path + ". Check ffwp file or module code/hw rev.");
                            FirmwareUpdateStatus = (int)AP_Tool.ViewModels.FirmwareStates.fw_update_failed;
                            swTaskTC.Stop();

                            apNetworkModelRef.WaitingFWUpdate = false;

                            if ((ApNetworkModelRef != null) && (ApNetworkModelRef.ParentModel != null))
                                ApNetworkModelRef.ParentModel.WriteAppSettings();
                            apNetworkModelRef.firmwareUpdateMutex.ReleaseMutex();
                            return;
                        }

                        // Updates list contains ENGT+ and AP coil to start update, now add ident of file
                        List<FirmwareIdent> updates = new List<FirmwareIdent>
                        {
                            new FirmwareIdent(Convert.ToUInt16(APIndex + 0x8000), oImage.pImageMeta.iImageOffset)
                        };

                        // The list holds one entry, the logical address APIndex + 0x8000 paired
                        // with the image offset; for APIndex 3 the address is 0x8003.
                        int updatesSize = updates.Count;

                        ushort state = 0;
                        // state starts at 0, so if this query fails the retry loop below still
                        // tries to set the state.
                        int result = _engx_client.GetAPSystemState(0, ref state, ref strErrorMsg);

                        if (result != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "GetAPSystemState: " + strErrorMsg);
                            CreateLogEntry(LogLevel.Info, "Try to force system state ...");
                        }

                        int retries;
						// Up to three attempts to move the system to state 4, each followed by a
						// 20 ms wait and a fresh query. The loop ends early once the query returns
						// 4, and the update continues even if it never does.
						for (retries = 3; state != 4 && retries > 0; retries--)
						{
                            result = _engx_client.SetAPSystemState(0, 4, ref strErrorMsg);

                            if (result != 0)
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to set FW Update state: " + strErrorMsg);
                            }

                            Thread.Sleep(20);

                            _engx_client.GetAPSystemState(0, ref state, ref strErrorMsg); // Query again
                        }

                        // Cleared before this module's update; a failure is only logged and the
                        // update still proceeds.
                        result = _engx_client.ResetFirmwareUpdateState(0, ref strErrorMsg);

                        if (result != 0)
                        {
                            CreateLogEntry(LogLevel.Error, $"Failed to reset firmware update state for next module. Idx={APIndex} Code={ModuleCode} Ret={result} Msg={strErrorMsg}");
                        }
						
						// Packs each entry into 6 bytes: the first 2 bytes of the address, then
						// the first 4 bytes of the identification, in BitConverter's host byte
						// order. One entry gives a 6-byte buffer, with address 0x8003 stored as 03
						// 80 on a little-endian host.
						byte[] fw = new byte[updatesSize * 6];

                        for (int i = 0; i < updatesSize; i++)
                        {
                            Array.Copy(BitConverter.GetBytes(updates[i].logicAddress), 0, fw, 6 * i, 2);
                            Array.Copy(BitConverter.GetBytes(updates[i].firmwareIdentification), 0, fw, 6 * i + 2, 4);
                        }

                        engp_firmware_update_states status = 0;
                        // Sends the packed list with its entry count; status comes back by
                        // reference and is carried through the transfer and polling below.
                        result = _engx_client.UpdateFirmware(0, (ushort)(updatesSize), 0, fw, (ushort)fw.Length, apNetworkModelRef.xDisableFwCheck, ref status, ref strErrorMsg);

                        if (result != 0)
                        {
                            FirmwareUpdateStatus = (int)AP_Tool.ViewModels.FirmwareStates.fw_update_failed;

                            CreateLogEntry(LogLevel.Error, "Failed to update firmware for module with index " + APIndex.ToString() +
                                " with module code " + ModuleCode + " at UpdateFirmwareMethod. " + strErrorMsg);
                        }
                        else
                        {
                            ushort ui16BufferSize = 0;
                            byte progress = 0, @event = 0;
                            ulong hostOffset = 0;
                            uint ui32NextDataChunk = 0;

                            // The first data request returns the device's starting hostOffset and
                            // the size of the next chunk it wants; both drive the transfer loop.
                            result = _engx_client.GetFirmwareFileDataRequest(0, ref status, ref progress, ref @event, ref ui16BufferSize, ref hostOffset, ref ui32NextDataChunk, 2, ref strErrorMsg);

                            if (result != 0)
                            {
                                FirmwareUpdateStatus = (int)AP_Tool.ViewModels.FirmwareStates.fw_update_failed;

                                CreateLogEntry(LogLevel.Error, "Failed to update firmware for module with index " + APIndex.ToString() +
                                    " with module code " + ModuleCode + " at GetFirmwareFileDataRequest. " + strErrorMsg);
                            }
                            else
                            {
                                // The chunk size is fixed once here from the first request, capped
                                // at the client's maximum buffer size.
                                uint chunkSize = Math.Min(ui32NextDataChunk, _engx_client.GetMaxBufferSize());
                                
                                byte[] dataPayload = new byte[chunkSize];

                                bool abortFwUpd = false;

                                uint ifile_pos = 0;

                                apNetworkModelRef.FWTransferActualState = "Transferring...";

                                // ifile_pos follows the hostOffset the device returns after each
                                // write instead of adding the bytes sent, so the device decides
                                // where the next chunk starts and when the loop ends.
                                while (ifile_pos < data.Length) // Transfer FW data
                                {
                                    // Transfer counts for 30% of the overall bar: at 40%
                                    // transferred, FWUpdateProgress is 0 + 40 × 0.3 = 12.
                                    apNetworkModelRef.FWTransferProgress = (float)((float)ifile_pos / (data.Length) * 100.0f);
                                    apNetworkModelRef.FWUpdateProgress = fOffsetProcent + apNetworkModelRef.FWTransferProgress * 0.3f;

                                    // The last piece is shorter than the chunk size, so only the
                                    // remaining bytes are copied and their count is sent. For a
                                    // 1000-byte file, a chunk size of 400 and ifile_pos 800, 200
                                    // bytes go out.
                                    if (ifile_pos + chunkSize > data.Length)
                                    {
                                        Array.Copy(data, (int)ifile_pos, dataPayload, 0, (int)(data.Length - ifile_pos));

                                        result = _engx_client.WriteFirmwareFileData(0, (uint)hostOffset, (uint)(data.Length - ifile_pos), dataPayload, ref status, ref progress, ref @event, ref ui16BufferSize, ref hostOffset, ref ui32NextDataChunk, 5, ref strErrorMsg);

                                        ifile_pos = (uint)hostOffset; //v1.85.2 In case of PS, AL, ET206
                                        // the ifile_pos is not the same as the hostOffset, because it is always full buffer even when not fully transfered,
                                        // which is paddled by device in additional transfer attempt (Get Data to transfer with ui16BufferSize=0)
                                        // Cmds (Open or Update) shall return the length that needs to be transfered! Not to padded data.

                                        if (result != 0)
                                        {
                                            CreateLogEntry(LogLevel.Error, "Failed to update firmware for modules with code " + ModuleCode + " at WriteFirmwareFileDataMethod. " + strErrorMsg);
                                            abortFwUpd = true;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        Array.Copy(data, (int)ifile_pos, dataPayload, 0, (int)chunkSize);

                                        result = _engx_client.WriteFirmwareFileData(0, (uint)hostOffset, chunkSize, dataPayload, ref status, ref progress, ref @event, ref ui16BufferSize, ref hostOffset, ref ui32NextDataChunk, 5, ref strErrorMsg);

                                        ifile_pos = (uint)hostOffset;

                                        if (result != 0)
                                        {
                                            CreateLogEntry(LogLevel.Error, "Failed to update firmware for modules with code " + ModuleCode + " at WriteFirmwareFileDataMethod. " + strErrorMsg);
                                            abortFwUpd = true;
                                            break;
                                        }
                                    }

                                }

                                // 0.006 × 5000 gives 30, the share already covered by the transfer
                                // phase, so the update phase maps onto 30 to 100.
                                apNetworkModelRef.FWTransferActualState = "";
                                fOffsetProcent = (float)0.006 * 5000;

                                if (abortFwUpd)
                                {
                                    FirmwareUpdateStatus = (int)AP_Tool.ViewModels.FirmwareStates.fw_update_failed;
                                }
                                else
                                {
                                    // A zero-length write after the last chunk ends the
                                    // transmission; it goes out only when no chunk write failed.
                                    result = _engx_client.WriteFirmwareFileData(0, (uint)hostOffset, 0, dataPayload, ref status, ref progress, ref @event, ref ui16BufferSize, ref hostOffset, ref ui32NextDataChunk, 5, ref strErrorMsg);

                                    if (result != 0)
                                    {
                                        // Error code 0xFF01 is accepted only together with the
                                        // TRANSMISSION_FINISHED status; any other failure is
                                        // logged as an error.
                                        if ((result == 0xFF01) && (status == engp_firmware_update_states.FIRMWARE_UPDATE_STATUS_TRANSMISSION_FINISHED))
                                        {
                                            CreateLogEntry(LogLevel.Warning, "Missing response for state transition from TRANSMISSION->DOWNLOAD for module with code " + ModuleCode + ". As we are in correct state we move forward...");
                                        }
                                        else
                                        {
                                            CreateLogEntry(LogLevel.Error, "Failed to update firmware for modules with code " + ModuleCode + " at WriteFirmwareFileDataMethod. " + strErrorMsg);
                                            abortFwUpd = true;
                                        }
                                        
                                    }

                                    Stopwatch swTaskFWUpd = new Stopwatch();
                                    swTaskFWUpd.Start();
                                    apNetworkModelRef.FWTransferActualState = "Updating...";

                                    // fOldProgress holds the last progress level that earned extra
                                    // timeout. attempts allows five failed polls in total over the
                                    // whole wait, not five in a row.
                                    float fOldProgress = apNetworkModelRef.FWUpdateProgress;

                                    uint uiExtendedTimeout = 0;
                                    byte attempts = 5; //Allow few attempts on GetFirmwareFileDataRequest

                                    // Polls every 100 ms until the device reports FINISHED or
                                    // ERROR, a sixth failed poll occurs, or the timeout passes;
                                    // the outcome is then judged from status alone.
                                    while (status != engp_firmware_update_states.FIRMWARE_UPDATE_STATUS_ERROR && status != engp_firmware_update_states.FIRMWARE_UPDATE_STATUS_FINISHED)
                                    {
                                        Thread.Sleep(100); // v1.96 Added thread sleep to prevent high load on firmware update.
                                                           // Before the fw update was so slow (00:06:44,19 min) because of the so many get firmware update request in falty firmware version

                                        result = _engx_client.GetFirmwareFileDataRequest(0, ref status, ref progress, ref @event, ref ui16BufferSize, ref hostOffset, ref ui32NextDataChunk, 2, ref strErrorMsg);

                                        if (result != 0)
                                        {
                                            if (attempts > 0)
                                            {
                                                attempts--;
                                                //Do not return here. Give c++ module chance
                                                continue;
                                            }
                                            CreateLogEntry(LogLevel.Error, "Multiple fails on GetFirmwareFileDataRequest: " + strErrorMsg);
                                            CreateLogEntry(LogLevel.Info, "Abort fw update");
                                            break;
                                        }

                                        // Adds the remaining share scaled by @event to progress,
                                        // capped at 100. With progress 99 and @event 50 the result
                                        // is 99 + 0.01 × 50 = 99.5, and the overall bar becomes 30
                                        // + 0.7 × 99.5 = 99.65.
                                        apNetworkModelRef.FWTransferProgress = Math.Min(progress + ((100 - progress) / 100.0f) * @event, 100.0f); //We reached already 99%. Additional increase so it never goes backwards.
                                        apNetworkModelRef.FWUpdateProgress = fOffsetProcent + 0.7f * apNetworkModelRef.FWTransferProgress;

                                        // Each rise of more than one point in overall progress
                                        // adds 5 s to the allowed time.
                                        if (apNetworkModelRef.FWUpdateProgress > (fOldProgress + 1.0))
                                        {
                                            uiExtendedTimeout += 5000;
                                            fOldProgress = apNetworkModelRef.FWUpdateProgress;
                                        }


                                        // The base limit is 300 000 ms, or 5 minutes. After 20
                                        // qualifying rises the limit is 300 000 + 20 × 5000 = 400
                                        // 000 ms.
                                        if (swTaskFWUpd.ElapsedMilliseconds > 300000 + uiExtendedTimeout) // 1,5 kB/s 4MB 2650s -> 44Min
                                        {
                                            CreateLogEntry(LogLevel.Error, "Timeout occured at FW Update. Get ffwp log file and proceed ...");
                                            break;
                                        }

                                    }

                                    swTaskFWUpd.Stop();

                                    apNetworkModelRef.FWTransferActualState = "";
                                    uint fileSize = 0;
                                    ushort FileHandle;
                                    byte[] fileData;

                                    // The device log path is sent NUL-terminated like the firmware
                                    // path, and the size reported for it decides the length of the
                                    // read-out buffer.
                                    byte[] log_path = Encoding.ASCII.GetBytes("/var/tmp/ffwp_log.json\0");
                                    result = _engx_client.GetFileSize(0, (ushort)log_path.Length, log_path, ref fileSize, ref strErrorMsg);
                                    fileData = new byte[fileSize];

                                    // The log is read out whether the update finished or failed,
                                    // so the file named in the failure message below exists in
                                    // both cases.
                                    result = _engx_client.FileOpen(0, 0, 0, (ushort)log_path.Length, log_path, out FileHandle, out strErrorMsg);
                                    if (result == 0)
                                    {
                                        int iPos = 0;
                                        ushort offs = 0;
                                        ushort retryCnt = 0;
                                        ushort procSize = 0;
                                        byte[] payLoad = null;

                                        // Reads the log in consecutive blocks indexed by offs;
                                        // each block's size comes back in procSize and its bytes
                                        // are appended at iPos. The fourth failed read in total
                                        // ends the loop.
                                        while (iPos < fileSize)
                                        {
                                            result = _engx_client.FileRead(0, FileHandle, offs, ref procSize, ref payLoad, ref strErrorMsg);

                                            if (result != 0)
                                            {
                                                retryCnt++;
                                                if (retryCnt > 3)
                                                {
                                                    break;
                                                }
                                            }
                                            offs ++;


                                            Array.Copy(payLoad, 0, fileData, iPos, procSize);

                                            iPos += procSize;
                                        }
                                        
                                        // After the handle is closed, the collected bytes are
                                        // saved as AP_Tool\ffwp_log_<code>.json in the user's temp
                                        // folder, the same path named in the failure log below.
                                        result = _engx_client.FileClose(0, FileHandle, out strErrorMsg);

                                        // Save the stream to a single file (binary file).
                                        File.WriteAllBytes(Path.GetTempPath() + "AP_Tool\\ffwp_log_" + ModuleCode + ".json", fileData);
                                    }
                                    
                                    // Success is decided by the final status alone, and only on
                                    // FINISHED is the system restarted.
                                    if (status == engp_firmware_update_states.FIRMWARE_UPDATE_STATUS_FINISHED)
                                    {
                                        FirmwareUpdateStatus = (int)AP_Tool.ViewModels.FirmwareStates.fw_update_successful;

                                        bool specialDelay = false;

                                        // These module codes get 15000 instead of 500 as the third
                                        // argument to RestartSystem.
                                        switch (ModuleCode)
                                        {
                                            case 8323:
                                            case 8324:
                                            case 8325:
                                            case 12421:
                                            case 12422:
                                                specialDelay = true;
                                                break;
                                        }

                                        apNetworkModelRef.RestartSystem(0, 10, specialDelay ? 15000 : 500, out strErrorMsg);
									}
                                    else
                                    {
                                        FirmwareUpdateStatus = (int)AP_Tool.ViewModels.FirmwareStates.fw_update_failed;

                                        CreateLogEntry(LogLevel.Error, "Failed to update firmware for module at index " + APIndex.ToString() +
                                            " with type " + (Simulated ? "CPX-AP-x-GD" : Type) + ". See file: " + Path.GetTempPath() + "AP_Tool\\ffwp_log_" + ModuleCode + ".json");
                                    }
                                }
                            }
                        }
                    }                    
                }
                catch (Exception ex)
                {
                    // Logs any exception from connection, transfer or log read-out and falls
                    // through to Close, so the client is closed even after an exception.
                    CreateLogEntry(LogLevel.Error, "Exeption occured at FW Update: " + ex.Message);
                }

                _engx_client.Close();

                swTaskTC.Stop();
                // The custom format prints the elapsed TimeSpan as minutes, seconds and
                // hundredths, for example 02:05.37.
                CreateLogEntry(LogLevel.Info, string.Format("FW Update Duration: {0:mm\\:ss\\.ff} min", swTaskTC.Elapsed)); //TimeSpan
            }
            catch { }
            
            // Shared cleanup for every path that reaches the end: clears the waiting flag and
            // module label on the network model, releases the mutex, then saves the app settings,
            // including the firmware directory chosen above.
            apNetworkModelRef.WaitingFWUpdate = false;            
            apNetworkModelRef.FWTransferActualModule = "";
            apNetworkModelRef.firmwareUpdateMutex.ReleaseMutex();

            if ((ApNetworkModelRef != null) && (ApNetworkModelRef.ParentModel != null))
                ApNetworkModelRef.ParentModel.WriteAppSettings();
        }

        /// <summary>
        /// Exposed as ResetErrorCommand by the toolkit's RelayCommand generator. For subindices 0
        /// to 2 it reads parameter 0x00004E65, which is 20069 in decimal, and writes a zero-filled
        /// array of the same length back to 20069. For master modules without ExtendedCRC it also
        /// writes two zero bytes to parameter 20070. A failed read skips only the zeroing of that
        /// subindex, and exceptions are swallowed.
        /// </summary>
        [RelayCommand]
        private void ResetError()
        {
            string strErrorMsg = "";

            if (_engx_client == null)
            {
                CreateLogEntry(LogLevel.Error, "No ENGx connection available.");
                return;
            }

            CertificationInfo xCertInfo = new CertificationInfo();

            try
            {
                int ret = _engx_client.Init(apNetworkModelRef.DevMode, ref strErrorMsg, apNetworkModelRef.ENGTOption, ref xCertInfo);

                if (ret != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to connect to usb adapter:" + strErrorMsg);
                    return;
                }

                ushort i;

                for (i = 0; i <= 2; i++)
                {
                    byte[] outData = null;
                    ret = _engx_client.ReadAPParameter(APIndex, 0x00004E65, i, ref outData, ref strErrorMsg);

                    if (ret == 0)
                    {
                        Array.Clear(outData, 0, outData.Length);
                        _engx_client.WriteAPParameter(APIndex, 20069, i, outData, out strErrorMsg);
                    }
                    if (APHelpers.IsAPMasterModule(ModuleCode) && !ExtendedCRC)   //v1.87
						_engx_client.WriteAPParameter(APIndex, 20070, i, [0, 0], out strErrorMsg);
				}
            }
            catch (Exception)
            {                
            }
        }

		/// <summary>
		/// Toggles the module's identify indication based on IdentifyOn, after selecting this
		/// module in the network model; nothing else happens for a negative APIndex. Stacks at
		/// v1.96.2 or later get a direct Identify command with 1 to start and 0 to stop, while
		/// older stacks get a background thread that toggles parameter 20083. A missing client or a
		/// failed Init returns before IdentifyOn changes.
		/// </summary>
		[RelayCommand]
		private void Identify()
		{
            //Select the module in FW Update tab
            apNetworkModelRef.SelectedItem = this;


            if (APIndex >= 0)
			{
				if (IdentifyOn == false)
				{
					if (GenHelpers.IsVersionEqualLater(APStackVersion, "v1.96.2"))
					{
						// Handle Identify with Command instead of parameter
						String strErrorMsg = "";

						if (_engx_client == null)
						{
							return;
						}

						CertificationInfo xCertInfo = new CertificationInfo();

						int result3 = _engx_client.Init(apNetworkModelRef.DevMode, ref strErrorMsg, apNetworkModelRef.ENGTOption, ref xCertInfo);

						if (result3 != 0)
						{
							CreateLogEntry(LogLevel.Error, "Failed to connect to usb adapter:" + strErrorMsg);
							return;
						}
                        if (_engx_client.Identify(APIndex, 1, out strErrorMsg) != 0)
                            CreateLogEntry(LogLevel.Error, "Failed to activate Identify cmd: " + strErrorMsg);

                        _engx_client.Close();
					}
					else
					{
						// handle identify with parameter below v1.96.2
						identifyThread = new Thread(BackgroundTaskIdentify)
						{
							IsBackground = true,
							Name = "Identify"
						};
						// The thread is a background thread, so it does not keep the process
						// alive, and it reads IdentifyOn to know when to stop.
						identifyThread.Start();
					}

					IdentifyOn = true;
				}
				else
				{ 					
					string strErrorMsg = "";

					if (GenHelpers.IsVersionEqualLater(APStackVersion, "v1.96.2"))
					{
						// Handle Identify with Command instead of parameter

						if (_engx_client == null)
						{
							return;
						}

						CertificationInfo xCertInfo = new CertificationInfo();

						int result3 = _engx_client.Init(apNetworkModelRef.DevMode, ref strErrorMsg, apNetworkModelRef.ENGTOption, ref xCertInfo);

						if (result3 != 0)
						{
							CreateLogEntry(LogLevel.Error, "Failed to connect to usb adapter:" + strErrorMsg);
							return;
						}

						if (_engx_client.Identify(APIndex, 0, out strErrorMsg) != 0)
							CreateLogEntry(LogLevel.Error, "Failed to activate Identify cmd: " + strErrorMsg);

                        _engx_client.Close();
					}

					// For stacks below v1.96.2 only this flag changes; the background thread sees
					// it after its next off write and exits.
					IdentifyOn = false;
				}
			}
		}

        /// <summary>
        /// Blinks by writing 0xFFFF and 0x0000 alternately to parameter 20083, sleeping 200 ms
        /// after each write. It stops after 1000 writes (500 on/off cycles, about 200 s plus call
        /// time), on the first failed write, or when IdentifyOn is false after an off write. A stop
        /// through the flag or the count therefore happens right after 0x0000 was written.
        /// </summary>
        private void BackgroundTaskIdentify()
        {
            string strErrorMsg = "";

            if (_engx_client == null)
            {
                return;
            }

            CertificationInfo xCertInfo = new CertificationInfo();
            
            try
            {   
                int result3 = _engx_client.Init(apNetworkModelRef.DevMode, ref strErrorMsg, apNetworkModelRef.ENGTOption, ref xCertInfo);

                if (result3 != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to connect to usb adapter:" + strErrorMsg);
                    return;
                }

                byte[] byte2Set = { 0xFF, 0xFF };

                for (int i = 0; i < 1000; i++)
                {
                    if (i % 2 == 0)
                    {
                        byte2Set[0] = byte2Set[1] = 0xFF;

                        if (_engx_client.WriteAPParameter(APIndex, 20083, 0, byte2Set, out strErrorMsg) != 0)
                        {
                            _engx_client.Close();
                            CreateLogEntry(LogLevel.Error, "Failed to write AP Parameter 20083: " + strErrorMsg);
                            return;
                        }
                    }
                    else
                    {
                        byte2Set[0] = byte2Set[1] = 0x00;

                        if (_engx_client.WriteAPParameter(APIndex, 20083, 0, byte2Set, out strErrorMsg) != 0)
                        {
                            _engx_client.Close();
                            CreateLogEntry(LogLevel.Error, "Failed to write AP Parameter 20083: " + strErrorMsg);
                            return;
                        }

                        if (IdentifyOn == false)
                        {
                            break;
                        }
                    }

                    Thread.Sleep(200);
                }

            }
            catch (Exception ex)
            {
                CreateLogEntry(LogLevel.Error, "Exception occured at BackgroundTaskIdentify method: " + ex.Message);
            }

            // Closes the client after a normal end or an exception; the failed-write paths above
            // close it themselves before returning.
            _engx_client.Close();
        }

		/// <summary>
		/// Command to perform LX5 Export from topology
		/// </summary>
		[RelayCommand]
		private void LX5Export()
		{
            // Delegates to the network model's L5XExport.
            apNetworkModelRef.L5XExport();
		}

		/// <summary>
		/// Command to show the CC-Link mapping of the topology
		/// </summary>
		[RelayCommand]
		private void CCLinkMapping()
		{
			apNetworkModelRef.ShowCCLinkMapping();
		}

		/// <summary>
		/// Raises the change notification on every set, even when the value is unchanged, because
		/// it does not go through SetProperty.
		/// </summary>
		public int VariantChangeStatus
		{
			get
			{
				return variantChangeStatus;
			}
			set
			{
				variantChangeStatus = value;
				OnPropertyChanged("VariantChangeStatus");
			}
		}

		public override string ToString()
		{
			try
			{
				// Fixed-width columns for a text table, where negative widths left-align and
				// positive ones right-align; APIndex 5 prints as two spaces followed by 5.
				return string.Format("{0,3} | {1,-33} | {2,5} | {3,-12} | {4,3} | {5,12} | {6,-35} | {7, -15}", APIndex, Type, ModuleCode, ProductKey, HWVersion, SerialNumber, SWRevision, APStackVersion);
			}
			catch { }

			// Reached only if formatting throws, in which case the caller gets null instead of
			// text.
			return null;
		}

		public int GetPortChanges(out ushort[] uiPortChanges)
		{
			// One entry per LinkInformation item in the same order, and an empty list gives an
			// empty array; the return value is 0 in every case.
			uiPortChanges = new ushort[LinkInformation.Count];

			for (int i = 0; i < LinkInformation.Count; i++)
			{
				uiPortChanges[i] = LinkInformation[i].PortModeChanges;
			}

			return 0;
		}

		public int GetLinkChanges(out ushort[] uiLinkChanges)
		{
			// Same shape as GetPortChanges, but copies the link-state change counters.
			uiLinkChanges = new ushort[LinkInformation.Count];

			for (int i = 0; i < LinkInformation.Count; i++)
			{
				uiLinkChanges[i] = LinkInformation[i].LinkStateChanges;
			}

			return 0;
		}

        public void ReadInfoMemory(out byte[] data) 
        { 
            // Hands back 2048 zero bytes without any call to the module.
            data = new byte[2048];         
        }

        public void EraseInfoMemory() { }

        public void WriteInfoMemory(byte[] data) { }

		public void WriteInfoMemory(byte[] data, ushort offset, ushort length) { }
	}
}
