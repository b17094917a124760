/*
 * Contract for a device view model that connects to a device by IP address, exchanges cyclic input
 * and output bytes, runs text commands, sends diagnoses and handles APDD selection, upload and
 * firmware update. Most query and command methods return an int status and hand back text through
 * an out msg parameter. Parameterless actions carry the toolkit's RelayCommand attribute. Many
 * settings come as an Available list paired with a Selected value.
 */
using System;
using System.Collections.Generic;
using System.Net;
using CommunityToolkit.Mvvm.Input;
using AP_Tool;
using AP_Tool.ObjectModels;

namespace AP_Tool.ObjectModels
{
    public interface IGoldenDevice
    {

        #region Connection
        public int Connect();

        [RelayCommand]
        public void GoOnline();
        [RelayCommand]
        public void UploadAPPD();
        /// <summary>
        /// The length comes back as a single byte, so it cannot exceed 255.
        /// </summary>
        public int GetInputLength(out byte length, out string msg);
        public int GetInputs(out byte[] inputs, out string msg);
        public int GetOutputs(out byte[] outputs, out string msg);
        /// <summary>
        /// Only a message comes back; ExecCmdResult also returns the command result as a separate
        /// string.
        /// </summary>
        public int ExecCmd(string cmd, out string msg);
        public int ExecCmdResult(string cmd, out string strResult, out string msg);
        public int SetInputs(byte[] values, out string msg);
        public int Disconnect();

        public IPAddress GDIPAddress { get; set; }
        public bool Online { get; set; }
        #endregion

        #region Cyclic Data

        [RelayCommand]
        public void InitialConnect();

        [RelayCommand]
        public void SetInputValues();

        [RelayCommand]
        public void RefreshOutputs();

        #endregion

        #region Diagnostics

        public string OutputValuesText { get; set; }

        /// <summary>
        /// Inputs are addressed and valued as bytes, so both index and value range from 0 to 255.
        /// </summary>
        public byte SelectedInput { get; set; }
        public byte InputValue { get; set; }
        public List<byte> AvailableInputs { get; set; }
        #endregion

        #region APPD
        public List<string> SelectableAPDDs { get; set; }
        public List<string> AvailableAPDDs { get; set; }
        [RelayCommand]
        public void SelectAPPD();

        #endregion

        #region Ftp
        public string SelectedAPDD { get; set; }
        public string SelectedUploadAPDD { get; set; }


        #endregion

        #region Diagnosis

        public List<APDiagnosticId> AvailableDiagnosisIds { get; set; }
        public APDiagnosticId SelectedDiagnosisId { get; set; }
        /// <summary>
        /// Raw diagnosis widths: the ID is 32 bits, severity and notification are 8 bits, and
        /// origin, submodule and channel are 16 bits. Each also has a string form beside it.
        /// </summary>
        public UInt32 DiagnosisID { get; set; }
        public string DiagnosisIDString { get; set; }
        public List<APDiagnosticSeverity> AvailableDiagnosisSeverities { get; set; }
        public APDiagnosticSeverity SelectedDiagnosisSeverity { get; set; }
        public byte DiagnosisSeverity { get; set; }
        public string DiagnosisSeverityString { get; set; }
        public List<ICPNotificationType> AvailableICPNotifications { get; set; }
        public ICPNotificationType SelectedICPNotification { get; set; }
        public byte ICPNotification { get; set; }
        public string SelectedICPNotificationString { get; set; }
        public List<ICPOriginType> AvailableICPOrigins { get; set; }
        public ICPOriginType SelectedICPOrigin { get; set; }
        public UInt16 ICPOrigin { get; set; }
        public string SelectedICPOriginString { get; set; }
        public UInt16 DiagnosisSubmodule { get; set; }
        public string DiagnosisSubmoduleString { get; set; }
        public UInt16 DiagnosisChannel { get; set; }
        public string DiagnosisChannelString { get; set; }

        #endregion

        #region Parameter
        public List<string> AvailableParameters { get; set; }
        public string SelectedParameter { get; set; }

        #endregion

        /// <summary>
        /// Status codes are plain ints, with no meaning fixed by this interface.
        /// </summary>
        public int ConnectStatus { get; set; }
        public int CommandStatus { get; set; }
        public int FtpStatus { get; set; }

        [RelayCommand]
        public void UpdateFirmware();
        public int FirmwareUpdateStatus { get; set; }

        #region Command
        /// <summary>
        /// Get-only, so callers can read the command list but cannot replace it.
        /// </summary>
        public List<string> AvailableCommands { get; }
        public string OutputCommand { get; set; }
        public string SelectedCommand { get; set; }
        [RelayCommand]
        public void Execute();
        /// <summary>
        /// Unlike the parameterless Execute, this takes the command text and returns an int status.
        /// </summary>
        public int ExecuteCommandMethod(string cmd);
        #endregion

        #region DiagnosisCommands

        [RelayCommand]

        public void SendDiag();
        #endregion
    }
}
