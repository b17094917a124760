/*
 * Wraps the functions of the native APGoldenDevice.dll library so that a UI can drive one golden
 * device at a known address: opening and closing a connection, reading input and output data,
 * writing inputs, sending text commands, uploading APDD files and starting a firmware update. The
 * handle that Create returns is held in a field and used by every wrapper, and a busy flag keeps
 * the wrappers from running native calls over each other. Most commands check xConnected first, so
 * they can open a connection for their own call and close it again afterwards; the Online property
 * instead keeps a connection open while a background thread refreshes the outputs every 2 seconds.
 * Each diagnosis value is held twice, as text and as a number: the text setters parse into the
 * numeric properties, and SendDiag builds one command from those numbers.
 */
using AP_Tool.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

namespace AP_Tool.ObjectModels
{
    public partial class GoldenDevice : ObservableObject, IGoldenDevice
    {
        /// <summary>
        /// Device address used by Connect, UploadAPPD and UpdateFirmwareThread. It is a fixed
        /// default until a constructor that takes an address, or the GDIPAddress setter, replaces
        /// it.
        /// </summary>
        private IPAddress _gdipaddress = IPAddress.Parse("192.168.1.1");
        /// <summary>
        /// Native connection handle, filled by Create through a ref argument. The wrappers check it
        /// against 0 and report an invalid handle, without calling the library, while it is still
        /// 0.
        /// </summary>
        private byte handle = 0;
        private string _outputvaluestext = "";

        private List<byte> _availableInputs = new List<byte>();
        private byte _selectedInput = new byte();
        private byte _inputValue = new byte();
        /// <summary>
        /// Edit buffer for input values, one byte per entry of AvailableInputs. It is recreated,
        /// all zero, whenever AvailableInputs receives a non-null list. InputValue writes into it,
        /// and SetInputValues sends it to the device as a whole.
        /// </summary>
        private byte[]? _availableInputValues;
        private List<string> _selectableAPDDs = new List<string>();
        private List<string> _availableAPDDs = new List<string>();
        private string _selectedAPDD = "";
        /// <summary>
        /// Owning network view model, used for log entries and, through its own ParentModel, for
        /// application settings. The parameterless constructor leaves it null.
        /// </summary>
        private APNetworkViewModel parentModel;
        private string _selecteduploadAPDD = "";

        private List<APDiagnosticId> _availableDiagnosisIds = new List<APDiagnosticId>();
        private List<APDiagnosticSeverity> _availableDiagnosisSeverities= new List<APDiagnosticSeverity>();
        private List<ICPNotificationType> _availableICPNotifications= new List<ICPNotificationType>();
        private List<ICPOriginType> _availableICPOrigins= new List<ICPOriginType>();
        private List<string> _availableParameters = new List<string>();

        private APDiagnosticId _selectedDiagnosisId;
        private UInt32 _diagnosisID;
        private string _diagnosisIDString;
        private APDiagnosticSeverity _selectedDiagnosisSeverity;
        private byte _diagnosisSeverity;
        private string _diagnosisSeverityString;
        private ICPNotificationType _selectedICPNotification;
        private byte _iCPNotification;
        private string _selectedICPNotificationString;
        private ICPOriginType _selectedICPOrigin;
        private UInt16 _iCPOrigin;
        private string _selectedICPOriginString;
        private UInt16 _diagnosisSubmodule;
        private string _diagnosisSubmoduleString;
        private UInt16 _diagnosisChannel;
        private string _diagnosisChannelString;
        private string _selectedParameter = "";

        /// <summary>
        /// Busy flag shared by the wrappers around the native calls. GetInputLength, GetInputs,
        /// GetOutputs, ExecCmd and ExecCmdResult return 20 at once while it is set, and each of
        /// them clears it again before returning after setting it. SetInputs waits for it instead
        /// of returning at once.
        /// </summary>
        private bool xBlocked = false;
        /// <summary>
        /// Set by a successful Connect and cleared by a successful Disconnect. Command methods read
        /// it first, so they can open a connection only for their own call and close it again
        /// afterwards while leaving an already open connection alone.
        /// </summary>
        public bool xConnected = false;
        public bool xGDconnected = false;
        public APNetworkViewModel ParentModel { get => parentModel; set => parentModel = value; }

        /// <summary>
        /// Status codes for the UI. They are 0 until first set, then 1 after success and 2 after
        /// failure, as assigned by InitialConnect, Execute and UploadAPPD. ConnectStatus also
        /// becomes 2 whenever a native call returns 11.
        /// </summary>
        private int _connectstatus = 0;
        private int _commandstatus = 0;
        private int _ftpstatus = 0;
        /// <summary>
        /// Polling thread started by the Online setter to run BackgroundTaskUpdate. A new one is
        /// created only once this one has finished.
        /// </summary>
        private Thread updateThread;
        private int _firmwareUpdateStatus = 0;

        /// <summary>
        /// Each setter raises a change notification on every assignment, even when the value is
        /// unchanged. XmlIgnore keeps these run-time states out of XML serialization.
        /// </summary>
        [XmlIgnore] public int ConnectStatus { get => _connectstatus; set { _connectstatus = value; OnPropertyChanged("ConnectStatus"); } }
        [XmlIgnore] public int CommandStatus { get => _commandstatus; set { _commandstatus = value; OnPropertyChanged("CommandStatus"); } }
        [XmlIgnore] public int FtpStatus { get => _ftpstatus; set { _ftpstatus = value; OnPropertyChanged("FtpStatus"); } }

        /// <summary>
        /// Command templates offered for selection. Entries with angle-bracket placeholders such as
        /// &lt;delay in ms&gt; are meant to be edited, because Execute sends SelectedCommand
        /// exactly as it stands.
        /// </summary>
        private List<string> _availableCommands = new List<string>() { "help", "info modulecode", "ap start", "ap start delay <delay in ms>", "ap stop", "ap stop_except_physical",
        "ap status state", "shutdown", "reboot", "file list", "file list active", "status", "time", "ap devicevalid", "ap devicevalid 0", "ap devicevalid 1", "togglebit enable 0",
        "togglebit enable 1", "basicinfo port_type <port_type>", "basicinfo module_code <module_code>", "basicinfo valid 0", "basicinfo valid 1",
        "basicinfo delay <secdelay, nanosecdelay>", "delay nrt_address_update <delay usec>,<count>", "physical loopback force", "output length", "output read", "output read control",
        "input length", "input set", "input read", "input valid", "map uint8 all", "map enable", "map disable", "mapping outputs_to_inputs",
        "parameter get single <parameter_id>,<attribut>,<instance>", "parameter set single <parameter_id>,<attribute>,<instance>,<values>", "parameter delay", "parameter read",
        "parameter write", "virtual enable <x>", "virtual list <apdds>", "virtual input length", "virtual input read", "virtual input set", "virtual input valid",
        "virtual output read", "virtual output read control", "virtual output length", "virtual parameter get single", "virtual parameter set single",
        "physical loopback force <port>,<state>", "systemstate delay", "systemstate delay new", "systemstate delay delete", "systemstate delay disable", "systemstate delay enable",
        "data collection start", "data collection stop", "data collection progress", "data collection max_data_points", "diag send raw", "diag send imp", "diag send multi",
        "setup productkey", "setup ap_log minlevel", "setup ap_log filterfileid", "setup ap_log ignorefileid","topology load"};

        /// <summary>
        /// Reply text or error message of the last command run by Execute.
        /// </summary>
        private string _outputcommand;
        private string _selectedcommand;

        /// <summary>
        /// Creates a connection to Gateway using Smi Toolkit dll. 
        /// </summary>
        [DllImport("APGoldenDevice.dll", EntryPoint = "Create")]
        private static extern int Create(string destination, ref byte handle, StringBuilder msg);

        /// <summary>
        /// Disconnects from Gateway and destroys the handle, freeing the memory.
        /// </summary>
        [DllImport("APGoldenDevice.dll", EntryPoint = "Destroy")]
        private static extern int Destroy(byte handle, StringBuilder msg);

        /// <summary>
        /// Disconnects all connected Gateway destroying their handles.
        /// </summary>
        [DllImport("APGoldenDevice.dll", EntryPoint = "DestroyAll")]
        private static extern int DestroyAll(StringBuilder msg);

        /// <summary>
        /// Retrieves the input data length from the golden device
        /// </summary>
        [DllImport("APGoldenDevice.dll", EntryPoint = "GetInputDataLength")]
        public static extern int GetInputDataLength(byte handle, ref byte length, StringBuilder msg);

        /// <summary>
        /// Reads the input data from the golden device
        /// </summary>
        [DllImport("APGoldenDevice.dll", EntryPoint = "GetInputs")]
        public static extern int GetInputs(byte handle, byte[] inputs, ref byte length, StringBuilder msg);

        /// <summary>
        /// Writes the input data to the golden device
        /// </summary>
        [DllImport("APGoldenDevice.dll", EntryPoint = "SetInputs")]
        public static extern int SetInputs(byte handle, byte[] inputs, ref byte length, StringBuilder msg);

        /// <summary>
        /// Reads the output data from the golden device
        /// </summary>
        [DllImport("APGoldenDevice.dll", EntryPoint = "GetOutputs")]
        public static extern int GetOutputs(byte handle, byte[] outputs, ref byte length, StringBuilder msg);

        /// <summary>
        /// Uploads a file to the golden device
        /// </summary>
        [DllImport("APGoldenDevice.dll", EntryPoint = "uploadFTPFile")]
        public static extern int uploadFTPFile(string destination, string localFilePath, string remoteFileName, StringBuilder msg);

        /// <summary>
        /// Executes a command on the golden device
        /// </summary>
        [DllImport("APGoldenDevice.dll", EntryPoint = "ExecuteCmd")]
        public static extern int ExecuteCmd(byte Handle, string cmd, StringBuilder msg);

        /// <summary>
        /// Works like ExecuteCmd but also has a result buffer. strResultLength is passed by
        /// reference, and ExecCmdResult sets it to the same capacity it gives the result
        /// StringBuilder.
        /// </summary>
        [DllImport("APGoldenDevice.dll", EntryPoint = "ExecuteCmdResult")]
        public static extern int ExecuteCmdResult(byte Handle, string cmd, StringBuilder result, ref ushort strResultLength, StringBuilder msg);

        /// <summary>
        /// Leaves ParentModel null and every list at its empty field initializer, so methods that
        /// log through ParentModel need it assigned first.
        /// </summary>
        public GoldenDevice()
        {

        }

        /// <summary>
        /// Fills the APDD choices from embedded resources and copies the diagnosis catalogs into
        /// fresh lists. The address constructors chain to this one before they set GDIPAddress.
        /// </summary>
        public GoldenDevice(APNetworkViewModel ap_network_model)
        {
            this.ParentModel = ap_network_model;

            AvailableAPDDs = new List<string>();
            // Any exception while listing the resources is swallowed, so AvailableAPDDs keeps
            // whatever names were added before it.
            try
            {
                foreach (var resource_name in Assembly.GetExecutingAssembly().GetManifestResourceNames())
                {
                    // Only resources under the AP_Tool.Apdds. prefix count, and _startup variants
                    // are skipped because UploadAPPD derives them from the chosen name. For
                    // example, "AP_Tool.Apdds.demo.json" becomes "demo".
                    if (resource_name.StartsWith("AP_Tool.Apdds.") && !resource_name.Contains("_startup"))
                    {
                        AvailableAPDDs.Add(resource_name.Replace("AP_Tool.Apdds.", "").Replace(".json", ""));

                    }
                }
            }
            catch (Exception ex) { }

            // Each catalog object is created only to copy its list into a new List for binding.
            AvailableDiagnosisIds = new List<APDiagnosticId>(new APDiagnosticIds().APDiagnostics);
            AvailableDiagnosisSeverities = new List<APDiagnosticSeverity>(new APDiagnosticSeverities().APDiagnosticSeverityList);
            AvailableICPNotifications= new List<ICPNotificationType>(new ICPNotificationTypes().ICPNotificationTypeList);
            AvailableICPOrigins= new List<ICPOriginType>(new ICPOriginTypes().ICPOriginTypeList);
            // Two fixed parameter entries; SelectedParameter stores only their leading number.
            AvailableParameters = new List<string>();
            AvailableParameters.Add("70 - test1");
            AvailableParameters.Add("71 - test2");
        }

        /// <summary>
        /// IPAddress.Parse throws a FormatException for text that is not an address. The chained
        /// constructor has already run by then, but construction still fails.
        /// </summary>
        public GoldenDevice(string ip, APNetworkViewModel ap_network_model) : this(ap_network_model)
        {
            this.GDIPAddress = IPAddress.Parse(ip);
        }

        public GoldenDevice(IPAddress ip, APNetworkViewModel ap_network_model) : this(ap_network_model)
        {
            this.GDIPAddress = ip;
        }

        /// <summary>
        /// Opens the native connection to GDIPAddress and stores the handle in the field. It
        /// returns 0 on success and -1 on any native error, and the message written into sb is
        /// discarded. It does not itself check whether a connection is already open, so callers
        /// test xConnected first.
        /// </summary>
        public int Connect()
        {
            //Initialize StringBuilder object to catch funcion messages
            StringBuilder sb = new StringBuilder(255);

            //Connect to Gateway and get back the handle
            int retVal = Create(this.GDIPAddress.ToString(), ref handle, sb);

            if (retVal == 0)
            {
                xConnected = true;

                // get a in invalid status command to keep connection open
                string answer = "";
                // This goes through ExecCmd, so it is skipped with code 20 if another wrapper
                // holds xBlocked. Its result is ignored either way.
                ExecCmd("status", out answer);

                return 0;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Retrieves the input data length from the golden device
        /// </summary>
        /// <returns></returns>
        public int GetInputLength(out byte length, out string msg)
        {
            // Return codes: 0 with length set; 20 while another call holds xBlocked; 11 passed
            // through from the library after ConnectStatus is set to 2; 1 for any other native
            // error, with its message in msg; and 2 when no handle exists. GetInputs, GetOutputs,
            // ExecCmd and ExecCmdResult use the same codes.
            length = 0;
            msg = "";

            if (xBlocked)
            {
                return 20;
            }

            xBlocked = true;

            //Initialize StringBuilder object to catch funcion messages
            msg = "";
            StringBuilder sb = new StringBuilder(255);
            byte len = 0;

            if (handle != 0)
            {
                int retVal = GetInputDataLength(handle, ref len, sb);

                if (retVal == 0)
                {
                    length = len;
                    xBlocked = false;
                    return 0;
                }
                else if (retVal == 11)
                {
                    ConnectStatus = 2;
                    xBlocked = false;
                    return retVal;
                }
                else
                {
                    msg = sb.ToString();
                    xBlocked = false;
                    return 1;
                }
            }
            else
            {
                msg = "Invalid handle.";
                xBlocked = false;
                return 2;
            }
        }

        /// <summary>
        /// Retrieves the input data from the golden device
        /// </summary>
        /// <returns></returns>
        public int GetInputs(out byte[]? inputs, out string? msg)
        {
            // inputs stays null on every failure path, so callers must check the return code
            // before using it.
            inputs = null;
            msg = "";

            if (xBlocked)
            {
                return 20;
            }

            xBlocked = true;

            //Initialize StringBuilder object to catch funcion messages
            inputs = null;
            msg = "";
            StringBuilder sb = new StringBuilder(255);

            if (handle != 0)
            {
                // A 64-byte buffer is offered, and len tells the library its size. The library
                // reports the real count back through len, and only that many bytes are copied
                // into a new array. For example, a reply count of 10 gives a 10-byte inputs array.
                byte len = (byte)64;
                inputs = null;
                byte[] data = new byte[len];
                int retVal = GetInputs(handle, data, ref len, sb);
                if (retVal == 0)
                {
                    inputs = new byte[len];
                    Array.Copy(data, inputs, len);
                    xBlocked = false;
                    return 0;
                }
                else if (retVal == 11)
                {
                    ConnectStatus = 2;
                    xBlocked = false;
                    return retVal;
                }
                else
                {
                    msg = sb.ToString();
                    xBlocked = false;
                    return 1;
                }
            }
            else
            {
                msg = "Invalid handle.";
                xBlocked = false;
                return 2;
            }
        }

        /// <summary>
        /// Retrieves the output data from the golden device
        /// </summary>
        /// <returns></returns>
        public int GetOutputs(out byte[]? outputs, out string? msg)
        {
            // Mirrors GetInputs for the output data, including the null result on failure.
            outputs = null;
            msg = "";

            if (xBlocked)
            {
                return 20;
            }

            xBlocked = true;

            //Initialize StringBuilder object to catch funcion messages
            outputs = null;
            msg = "";
            StringBuilder sb = new StringBuilder(255);

            if (handle != 0)
            {
                // The same 64-byte buffer and length exchange as GetInputs. RefreshOutputs formats
                // the trimmed array it returns.
                byte len = (byte)64;
                outputs = null;
                byte[] data = new byte[len];
                int retVal = GetOutputs(handle, data, ref len, sb);
                if (retVal == 0)
                {
                    outputs = new byte[len];
                    Array.Copy(data, outputs, len);
                    xBlocked = false;
                    return 0;
                }
                else if (retVal == 11)
                {
                    ConnectStatus = 2;
                    xBlocked = false;
                    return retVal;
                }
                else
                {
                    msg = sb.ToString();
                    xBlocked = false;
                    return 1;
                }
            }
            else
            {
                msg = "Invalid handle.";
                xBlocked = false;
                return 2;
            }
        }

        /// <summary>
        /// Sends command ot the device
        /// </summary>
        /// <returns></returns>
        public int ExecCmd(string cmd, out string? msg)
        {
            // Sends cmd without collecting a reply text, so only success or failure comes back.
            // Connect, SelectAPPD and ExecuteCommandMethod rely on it.
            msg = "";

            if (xBlocked)
            {
                return 20;
            }

            xBlocked = true;

            //Initialize StringBuilder object to catch funcion messages
            msg = "";
            StringBuilder sb = new StringBuilder(255);

            if (handle != 0)
            {
                int retVal = -1;
                retVal = ExecuteCmd(handle, cmd, sb);
                if (retVal == 0)
                {
                    xBlocked = false;
                    return 0;
                }
                else if (retVal == 11)
                {
                    ConnectStatus = 2;
                    xBlocked = false;
                    return retVal;
                }
                else
                {
                    msg = sb.ToString();
                    xBlocked = false;
                    return 1;
                }
            }
            else
            {
                msg = "Invalid handle.";
                xBlocked = false;
                return 2;
            }
        }

        /// <summary>
        /// Sends command ot the device and returns result
        /// </summary>
        /// <returns></returns>
        public int ExecCmdResult(string cmd, out string? strResult, out string? msg)
        {
            // Works like ExecCmd but also returns the command's text reply in strResult. strResult
            // stays empty on every failure, including busy and missing handle.
            msg = "";
            strResult = "";

            if (xBlocked)
            {
                return 20;
            }

            xBlocked = true;

            //Initialize StringBuilder object to catch funcion messages
            msg = "";
            StringBuilder sb = new StringBuilder(255);
            StringBuilder sb_result = null;
            // Capacity, in characters, of the reply buffer. It is given both to the StringBuilder
            // and, by reference, to the library.
            ushort length = 8192;

            if (handle != 0)
            {
                int retVal = -1;
                sb_result = new StringBuilder(length);
                retVal = ExecuteCmdResult(handle, cmd, sb_result, ref length, sb);
                if (retVal == 0)
                {
                    xBlocked = false;
                    strResult = sb_result.ToString();
                    return 0;
                }
                else if (retVal == 11)
                {
                    ConnectStatus = 2;
                    xBlocked = false;
                    return retVal;
                }
                else
                {
                    msg = sb.ToString();
                    xBlocked = false;
                    return 1;
                }
            }
            else
            {
                msg = "Invalid handle.";
                xBlocked = false;
                return 2;
            }
        }

        /// <summary>
        /// Unlike the other wrappers, this one waits for the busy flag and returns the library's
        /// own code on failure instead of mapping it to 1. Its other codes are 15 for a null array,
        /// 20 when the wait runs out and -1 without a handle.
        /// </summary>
        public int SetInputs(byte[] values, out string? msg)
        {
            msg = "";

            int timeOutCounter = 0;
            if (values is null)
            {
                msg = "Array is null.";
                return 15;
            }

            // Waits at most 10 times 200 ms, about 2 seconds, for a concurrent call to release
            // xBlocked before giving up with 20.
            while (xBlocked && timeOutCounter < 10)
            {
                Thread.Sleep(200);
                timeOutCounter++;
            }

            if (timeOutCounter >= 10)
            {
                return 20;
            }

            xBlocked = true;

            //Initialize StringBuilder object to catch funcion messages
            msg = "";
            StringBuilder sb = new StringBuilder(255);

            int retVal = 0;

            if (handle != 0)
            {
                // The count is cast to byte, so it can only represent arrays of up to 255 entries.
                // For example, a 4-byte buffer sends length 4.
                byte len = (byte)values.Count();
                retVal = SetInputs(handle, values, ref len, sb);
                // xBlocked is cleared right after the native call, before the result is checked.
                // So code 11 does not leave it set.
                xBlocked = false;
                if (retVal == 0)
                {
                    return 0;
                }
                else if (retVal == 11)
                {
                    ConnectStatus = 2;
                    return retVal;
                }
                else
                {
                    msg = sb.ToString();
                    return retVal;
                }
            }
            else
            {
                msg = "TCP handle invalid.";
                return -1;
            }
        }

        /// <summary>
        /// Retrieves the input data length from the golden device
        /// </summary>
        /// <returns></returns>
        public int GetInputDataLength()
        {
            //Initialize StringBuilder object to catch funcion messages
            StringBuilder sb = new StringBuilder(255);
            // Returns the length itself, or -1 for any failure including a missing handle. It
            // neither checks nor sets xBlocked and does not touch ConnectStatus.
            byte len = 0;

            if (handle != 0)
            {
                int retVal = GetInputDataLength(handle, ref len, sb);

                if (retVal == 0)
                {
                    return len;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Disconnects from the Gateway and destroys the handle
        /// </summary>
        /// <returns></returns>
        public int Disconnect()
        {
            //Initialize StringBuilder object to catch funcion messages
            StringBuilder sb = new StringBuilder(255);

            //Disconnect the device
            int retVal = Destroy(handle, sb);
            // Only a successful Destroy clears xConnected. On failure -1 is returned and the flag
            // keeps its value.
            if (retVal == 0)
            {
                xConnected = false;
                return 0;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Nullable, but Connect, UploadAPPD, SelectAPPD and the firmware update all call ToString
        /// on it without a null check.
        /// </summary>
        public IPAddress? GDIPAddress 
        { 
            get => _gdipaddress; 
            set 
            {
                _gdipaddress = value;
                OnPropertyChanged("GDIPAddress");
            }
        }

        /// <summary>
        /// Toggles Online; that setter does the connecting and starts the polling thread.
        /// </summary>
        [RelayCommand]
        public void GoOnline()
        {
            Online = !Online;
        }

        [RelayCommand]
        public void SelectAPPD()
        {
            // Remembers whether a connection was already open, so that a connection opened here is
            // closed again at the end.
            bool connected = xConnected;
            if (!xConnected)
            {
                this.Connect();
            }

            string answer = "";
            // Asks the device to activate the chosen file under its name plus .json. Any non-zero
            // code from ExecCmd is logged as a load failure, and the result of Connect is not
            // checked separately.
            if (this.ExecCmd("file activate " + SelectedAPDD + ".json", out answer) != 0)
            {
                ParentModel.CreateLogEntry(LogLevel.Error, "Failed to load apdd file '" + SelectedAPDD + ".json' for golden device with ip '" + this.GDIPAddress.ToString() + "'.");
            }

            if (!connected)
            {
                this.Disconnect();
            }
        }

        [RelayCommand]
        public void UploadAPPD()
        {
            // Uploads two files for SelectedUploadAPDD, both taken from embedded resources: first
            // the main .json, then its _startup.json companion. The second upload starts only
            // after the first succeeds, and FtpStatus becomes 1 only when both have gone through.
            try
            {
                StringBuilder sb = new StringBuilder(256);
                // Each resource is first written to a file under an AP_Tool folder in the temp
                // directory, because the upload function takes a local path. File.Create needs
                // that folder to exist. Any exception, such as a missing folder or resource, ends
                // in FtpStatus 2 without a log entry.
                string json_path = Path.GetTempPath() + "AP_Tool\\" + SelectedUploadAPDD + ".json";
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("AP_Tool.Apdds." + SelectedUploadAPDD + ".json");
                FileStream file = File.Create(json_path);
                stream.Seek(0, 0);
                stream.CopyTo(file);
                file.Close();

                if (uploadFTPFile(GDIPAddress.ToString(), json_path, SelectedUploadAPDD + ".json", sb) != 0)
                {
                    FtpStatus = 2;
                    ParentModel.CreateLogEntry(LogLevel.Error, "Failed to upload 1st apdd file. Try again or check connection.");
                }
                else
                {
                    // The local copy of the first file is deleted only after its upload succeeds;
                    // the _startup copy stays in the temp folder.
                    File.Delete(json_path);

                    json_path = Path.GetTempPath() + "AP_Tool\\" + SelectedUploadAPDD + "_startup.json";
                    Stream stream2 = Assembly.GetExecutingAssembly().GetManifestResourceStream("AP_Tool.Apdds." + SelectedUploadAPDD + "_startup.json");
                    file = File.Create(json_path);
                    stream2.Seek(0, 0);
                    stream2.CopyTo(file);
                    file.Close();

                    // If the copied startup file is missing, only a log entry is made and
                    // FtpStatus keeps its value.
                    if (!File.Exists(json_path))
                    {
                        ParentModel.CreateLogEntry(LogLevel.Error, "File '" + json_path + "' doesn't exist.");
                        return;
                    }

                    if (uploadFTPFile(GDIPAddress.ToString(), json_path, SelectedUploadAPDD + "_startup.json", sb) != 0)
                    {
                        FtpStatus = 2;
                        ParentModel.CreateLogEntry(LogLevel.Error, "Failed to upload 2nd apdd file. Try again or check connection.");
                    }
                    else
                    {
                        ParentModel.CreateLogEntry(LogLevel.Info, "Golden Device reboots for apdd file change.");
                        FtpStatus = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                FtpStatus = 2;
            }
        }

        /// <summary>
        /// Setting true connects and starts the polling thread. If Connect fails or throws, the
        /// flag falls back to false and the setter returns before OnPropertyChanged. Setting false
        /// only stores the value and notifies; the polling loop notices it, stops and disconnects.
        /// </summary>
        public bool Online
        {
            get => _online;
            set
            {
                _online = value;
                if (_online)
                {
                    try
                    {
                        string answer = "";
                        if (Connect() != 0)
                        {
                            ParentModel.CreateLogEntry(LogLevel.Error, "Failed to go online: " + answer);
                            _online = false;

                            return;
                        }

                        // A new thread is created only when none exists or the old one has ended.
                        // After a quick off and on within one sleep, the old loop simply sees
                        // Online true again and keeps running, so no second poller appears.
                        if (updateThread == null || !updateThread.IsAlive)
                        {
                            updateThread = new(new ThreadStart(BackgroundTaskUpdate));
                            updateThread.IsBackground = true;
                            updateThread.Name = "Update";
                            updateThread.Start();
                        }
                    }
                    catch (Exception ex)
                    {
                        ParentModel.CreateLogEntry(LogLevel.Error, "Failed to go online: " + ex.Message);
                        _online = false;

                        return;
                    }
                }

                OnPropertyChanged("Online");
            }
        }

        private bool _online;

        /// <summary>
        /// Polls the outputs every 2 seconds while Online is true. RefreshOutputs finds xConnected
        /// already set by the Online setter and leaves the connection open. Once Online turns
        /// false, the loop ends after its current sleep and the thread closes the connection
        /// itself.
        /// </summary>
        void BackgroundTaskUpdate()
        {
            while (Online == true)
            {
                if (Online)
                {
                    RefreshOutputs();
                }
                Thread.Sleep(2000);
            }
            this.Disconnect();
        }

        [RelayCommand]
        public void InitialConnect()
        {
            // Connects, builds the input index list and the list of APDD files on the device, then
            // always disconnects, whatever the results. A failed Connect sets ConnectStatus to 2,
            // but the later calls still run and report their own failures.
            if (Connect() != 0)
            {
                ConnectStatus = 2;
            }

            byte len = 0;
            string msg = "";
            List<byte> inputs = new List<byte>();
            // Input indices run from 0 to len-1, so a length of 4 gives [0, 1, 2, 3], and the
            // AvailableInputs setter then creates a 4-byte value buffer. On failure null is
            // assigned, which that setter ignores, so the previous list stays.
            if (GetInputLength(out len, out msg) == 0)
            {
                for (int i = 0; i < len; i++)
                {
                    inputs.Add((byte)i);
                }

                AvailableInputs = inputs;

                ConnectStatus = 1;
            }
            else
            {
                AvailableInputs = null;
                ConnectStatus = 2;
            }

            string result = "";
            // The file list reply is split at line feeds. Lines ending in .json and not containing
            // _startup are kept without their extension, so "demo.json" becomes "demo". If the
            // command fails, result stays empty and the list becomes empty.
            ExecCmdResult("file list", out result, out msg);
            string[] apdds = result.Split('\n');
            List<string> availApdds = new List<string>();
            foreach (var apdd in apdds)
            {
                if (!apdd.Contains("_startup") && apdd.EndsWith(".json"))
                {
                    availApdds.Add(Path.GetFileNameWithoutExtension(apdd));
                }
            }

            SelectableAPDDs = availApdds;

            Disconnect();
        }

        public string OutputValuesText 
        { 
            get => _outputvaluestext; 
            set
            {
                _outputvaluestext = value;
                OnPropertyChanged("OutputValuesText");
            }
        
        }

        [RelayCommand]
        public void RefreshOutputs()
        {
            // Connects only if needed and does not check the result of Connect; a missing handle
            // then shows up as a failed GetOutputs.
            bool connected = xConnected;
            if (!xConnected)
            {
                this.Connect();
            }    
            
            string msg = "";
            byte[] outputs = null;
            int retVal = GetOutputs(out outputs, out msg);
            // OutputValuesText changes only after a successful read; on any failure the previous
            // text stays on display.
            if (retVal == 0)
            {
                // More than 8 bytes are shown as rows of 8 values separated by spaces. The last
                // row holds the bytes that are left, so 20 bytes give rows of 8, 8 and 4.
                if (outputs.Count() > 8)
                {
                    byte[] chunk;
                    string outputValuesText = "";
                    // (count + 7) / 8 rounds up. For example, 16 bytes give 2 full rows, and 9
                    // bytes give 2 rows with a single value in the second. No line feed follows
                    // the last row.
                    for (int i = 0; i < (outputs.Count() + 7) / 8; i++)
                    {
                        chunk = outputs.Skip(i * 8).Take(8).ToArray();
                        outputValuesText += String.Join(" ", chunk.Select(x => x.ToString()).ToArray());
                        if (i != (outputs.Count() + 7) / 8 - 1)
                        {
                            outputValuesText += "\n";
                        }

                    }

                    OutputValuesText = outputValuesText;
                }
                else
                {
                    // Eight or fewer bytes go on one line in decimal, for example "1 2 3".
                    OutputValuesText = String.Join(" ", outputs.Select(x => x.ToString()).ToArray());
                }
            }

            if (!connected)
            {
                this.Disconnect(); 
            }
        }

        [RelayCommand]
        public void SetInputValues()
        {
            // Sends the whole edit buffer built through AvailableInputs and InputValue. Nothing
            // happens before AvailableInputs has been filled, a failed Connect ends the method
            // silently, and the result of SetInputs is not reported.
            if (_availableInputValues != null)
            {
                string msg = "";

                bool connected = xConnected;
                if (!xConnected && Connect() != 0)
                {
                    return;
                }

                int retVal = SetInputs(_availableInputValues, out msg);

                if (!connected)
                {
                    this.Disconnect();
                }
            }
        }

        public byte SelectedInput
        {
            get => _selectedInput;
            set
            {
                _selectedInput = value;
                // Loads the stored value of the newly selected index into InputValue, whose setter
                // writes the same value back into the same slot. An index beyond the buffer
                // changes only the selection.
                if (_availableInputValues != null && _availableInputValues.Count() > _selectedInput)
                {
                    InputValue = _availableInputValues[_selectedInput];
                }

                OnPropertyChanged("SelectedInput");
            }
        }

        public byte InputValue
        {
            get => _inputValue;
            set
            {
                _inputValue = value;
                // Writes into the slot of the current selection. For example, with 4 inputs,
                // selecting 2 and entering 255 stores 255 at index 2. With an out-of-range
                // selection, the value is kept only in _inputValue.
                if (_availableInputValues != null && _availableInputValues.Count() > _selectedInput)
                {
                    _availableInputValues[_selectedInput] = _inputValue;
                }
                OnPropertyChanged("InputValue");
            }
        }

        public List<byte> AvailableInputs
        {
            get => _availableInputs;
            set
            {
                // A null list is ignored. A new list always replaces the value buffer with zeros,
                // so values entered before are lost.
                if (value != null)
                {
                    _availableInputs = value;
                    _availableInputValues = new byte[_availableInputs.Count];
                    OnPropertyChanged("AvailableInputs");
                }
            }     
        }
        /// <summary>
        /// APDD files found on the device by InitialConnect. AvailableAPDDs, by contrast, lists the
        /// files embedded in this program for upload.
        /// </summary>
        public List<string> SelectableAPDDs
        {
            get => _selectableAPDDs;
            set
            {
                _selectableAPDDs = value;
                OnPropertyChanged("SelectableAPDDs");
            }
        }

        public List<string> AvailableAPDDs
        {
            get => _availableAPDDs;
            set
            {
                _availableAPDDs = value;
                OnPropertyChanged("AvailableAPDDs");
            }
        }

        /// <summary>
        /// Name without extension; SelectAPPD appends .json.
        /// </summary>
        public string? SelectedAPDD
        {
            get => _selectedAPDD; 
            set
            { 
                _selectedAPDD = value;
                OnPropertyChanged("SelectedAPDD");
            }
        }

        /// <summary>
        /// Name without extension; UploadAPPD derives both resource names and both remote file
        /// names from it.
        /// </summary>
        public string? SelectedUploadAPDD
        {
            get => _selecteduploadAPDD;
            set
            {
                _selecteduploadAPDD = value;
                OnPropertyChanged("SelectedUploadAPDD");
            }
        }

        [RelayCommand]
        public void SendDiag()
        {
            // Builds "diag send raw" with six numbers in decimal, separated by a comma and a
            // space, in the order ID, severity, notification, submodule, channel, origin. An ID
            // entered as 0x1A is sent as 26. ExecuteCommandMethod returns 1 if Connect fails, 2 if
            // the command fails and 10 on an exception.
            int returnCode = this.ExecuteCommandMethod("diag send raw " + this.DiagnosisID.ToString() + ", " + this.DiagnosisSeverity.ToString() + ", " + this.ICPNotification.ToString() + ", " + this.DiagnosisSubmodule.ToString() + ", " + this.DiagnosisChannel.ToString() + ", " + this.ICPOrigin.ToString());

            if(returnCode != 0)
            {
                ParentModel.CreateLogEntry(LogLevel.Error, "Failed to send diag to GD. Return code: " + returnCode.ToString());
            }
        }

        public List<APDiagnosticId> AvailableDiagnosisIds
        {
            get => _availableDiagnosisIds;
            set
            {
                _availableDiagnosisIds = value;
                OnPropertyChanged("AvailableDiagnosisIds");
            }
        }

        public APDiagnosticId SelectedDiagnosisId
        {
            get => _selectedDiagnosisId;
            set
            {
                _selectedDiagnosisId = value;
                // Fills the text field with eight hex digits, so ID 26 gives "0x0000001A". The
                // text setter then parses it back into DiagnosisID.
                DiagnosisIDString = "0x" + _selectedDiagnosisId.ID.ToString("X8");
                OnPropertyChanged("SelectedDiagnosisId");
            }
        }

        public UInt32 DiagnosisID
        {
            get => _diagnosisID;
            set
            {
                _diagnosisID = value;
                OnPropertyChanged("DiagnosisID");
            }
        }

        public string DiagnosisIDString
        {
            get => _diagnosisIDString;
            set
            {
                // Only changed text is parsed. Text starting with lowercase 0x is read as
                // hexadecimal and any other text as decimal, so "0x1A" and "26" both give 26. If
                // parsing fails or overflows, the text is stored but DiagnosisID keeps its old
                // value and no change is raised for the text.
                if (!value.Equals(_diagnosisIDString))
                {
                    try
                    {
                        _diagnosisIDString = value;
                        if (_diagnosisIDString.StartsWith("0x"))
                        {
                            DiagnosisID = Convert.ToUInt32(_diagnosisIDString, 16);
                        }
                        else
                        {
                            DiagnosisID = Convert.ToUInt32(_diagnosisIDString);
                        }
                        OnPropertyChanged("DiagnosisIDString");
                    }
                    catch
                    {
                    }

                }

            }
        }

        public List<APDiagnosticSeverity> AvailableDiagnosisSeverities
        {
            get => _availableDiagnosisSeverities;
            set
            {
                _availableDiagnosisSeverities = value;
                OnPropertyChanged("AvailableDiagnosisSeverities");
            }
        }

        public APDiagnosticSeverity SelectedDiagnosisSeverity
        {
            get => _selectedDiagnosisSeverity;
            set
            {
                _selectedDiagnosisSeverity = value;
                // Writes the catalog ID as decimal text, and the text setter then turns it into
                // DiagnosisSeverity.
                DiagnosisSeverityString = _selectedDiagnosisSeverity.ID.ToString();
                OnPropertyChanged("SelectedDiagnosisSeverity");
            }
        }

        public byte DiagnosisSeverity
        {
            get => _diagnosisSeverity;
            set
            {
                _diagnosisSeverity = value;
                OnPropertyChanged("DiagnosisSeverity");
            }
        }

        public string DiagnosisSeverityString
        {
            get => _diagnosisSeverityString;
            set
            {
                // Same parsing as DiagnosisIDString but into a byte, so text such as "300" or
                // "0x100" overflows and leaves DiagnosisSeverity unchanged.
                if (!value.Equals(_diagnosisSeverityString))
                {
                    try
                    {
                        _diagnosisSeverityString = value;
                        if (_diagnosisSeverityString.StartsWith("0x"))
                        {
                            DiagnosisSeverity = Convert.ToByte(_diagnosisSeverityString, 16);
                        }
                        else
                        {
                            DiagnosisSeverity = Convert.ToByte(_diagnosisSeverityString);
                        }
                        OnPropertyChanged("DiagnosisSeverityString");
                    }
                    catch
                    {
                    }

                }

            }
        }

        public List<ICPNotificationType> AvailableICPNotifications
        {
            get => _availableICPNotifications;
            set
            {
                _availableICPNotifications = value;
                OnPropertyChanged("AvailableICPNotifications");
            }
        }

        public ICPNotificationType SelectedICPNotification
        {
            get => _selectedICPNotification;
            set
            {
                _selectedICPNotification = value;
                // Writes the catalog ID as decimal text, which the text setter parses into
                // ICPNotification.
                SelectedICPNotificationString = _selectedICPNotification.ID.ToString();
                OnPropertyChanged("SelectedICPNotification");
            }
        }

        public byte ICPNotification
        {
            get => _iCPNotification;
            set
            {
                _iCPNotification = value;
                OnPropertyChanged("ICPNotification");
            }
        }

        public string SelectedICPNotificationString
        {
            get => _selectedICPNotificationString;
            set
            {
                // Byte parsing as in DiagnosisSeverityString; for example, "0x05" and "5" both
                // give 5.
                if (!value.Equals(_selectedICPNotificationString))
                {
                    try
                    {
                        _selectedICPNotificationString = value;
                        if (_selectedICPNotificationString.StartsWith("0x"))
                        {
                            ICPNotification = Convert.ToByte(_selectedICPNotificationString, 16);
                        }
                        else
                        {
                            ICPNotification = Convert.ToByte(_selectedICPNotificationString);
                        }
                        OnPropertyChanged("SelectedICPNotificationString");
                    }
                    catch
                    {
                    }

                }

            }
        }

        public List<ICPOriginType> AvailableICPOrigins
        {
            get => _availableICPOrigins;
            set
            {
                _availableICPOrigins = value;
                OnPropertyChanged("AvailableICPOrigins");
            }
        }

        public ICPOriginType SelectedICPOrigin
        {
            get => _selectedICPOrigin;
            set
            {
                _selectedICPOrigin = value;
                // Writes the catalog ID as decimal text, which the text setter parses into
                // ICPOrigin.
                SelectedICPOriginString = _selectedICPOrigin.ID.ToString();
                OnPropertyChanged("SelectedICPOrigin");
            }
        }

        public UInt16 ICPOrigin
        {
            get => _iCPOrigin;
            set
            {
                _iCPOrigin = value;
                OnPropertyChanged("ICPOrigin");
            }
        }

        public string SelectedICPOriginString
        {
            get => _selectedICPOriginString;
            set
            {
                // Parses into 16 bits, so values from 0 to 65535 are accepted. "0xFFFF" gives
                // 65535, while "70000" is rejected and ICPOrigin stays as before.
                if (!value.Equals(_selectedICPOriginString))
                {
                    try
                    {
                        _selectedICPOriginString = value;
                        if (_selectedICPOriginString.StartsWith("0x"))
                        {
                            ICPOrigin = Convert.ToUInt16(_selectedICPOriginString, 16);
                        }
                        else
                        {
                            ICPOrigin = Convert.ToUInt16(_selectedICPOriginString);
                        }
                        OnPropertyChanged("SelectedICPOriginString");
                    }
                    catch
                    {
                    }

                }

            }
        }

        public UInt16 DiagnosisSubmodule
        {
            get => _diagnosisSubmodule;
            set
            {
                _diagnosisSubmodule = value;
                OnPropertyChanged("DiagnosisSubmodule");
            }
        }

        public string DiagnosisSubmoduleString
        {
            get => _diagnosisSubmoduleString;
            set
            {
                // No catalog selection feeds this text; the 16-bit parsing rules are the same as
                // for SelectedICPOriginString.
                if (!value.Equals(_diagnosisSubmoduleString))
                {
                    try
                    {
                        _diagnosisSubmoduleString = value;
                        if (_diagnosisSubmoduleString.StartsWith("0x"))
                        {
                            DiagnosisSubmodule = Convert.ToUInt16(_diagnosisSubmoduleString, 16);
                        }
                        else
                        {
                            DiagnosisSubmodule = Convert.ToUInt16(_diagnosisSubmoduleString);
                        }
                        OnPropertyChanged("DiagnosisSubmoduleString");
                    }
                    catch
                    {
                    }

                }

            }
        }

        public UInt16 DiagnosisChannel
        {
            get => _diagnosisChannel;
            set
            {
                _diagnosisChannel = value;
                OnPropertyChanged("DiagnosisChannel");
            }
        }

        public string DiagnosisChannelString
        {
            get => _diagnosisChannelString;
            set
            {
                // No catalog selection feeds this text either; the same 16-bit parsing rules
                // apply.
                if (!value.Equals(_diagnosisChannelString))
                {
                    try
                    {
                        _diagnosisChannelString = value;
                        if (_diagnosisChannelString.StartsWith("0x"))
                        {
                            DiagnosisChannel = Convert.ToUInt16(_diagnosisChannelString, 16);
                        }
                        else
                        {
                            DiagnosisChannel = Convert.ToUInt16(_diagnosisChannelString);
                        }
                        OnPropertyChanged("DiagnosisChannelString");
                    }
                    catch
                    {
                    }

                }

            }
        }

        public List<string> AvailableParameters
        {
            get => _availableParameters;
            set
            {
                _availableParameters = value;
                OnPropertyChanged("AvailableParameters");
            }
        }

        public string SelectedParameter
        {
            get => _selectedParameter;
            set
            {
                // Keeps only the text before the first space, so "70 - test1" stores "70".
                _selectedParameter = value.Split(' ')[0];
                OnPropertyChanged("SelectedParameter");
            }
        }


        [RelayCommand]
        public void UpdateFirmware()
        {
            // The update runs on its own background thread so the caller returns at once. The
            // thread is STA because the Windows Forms file dialog is shown from it.
            Thread loadFFTThread = new Thread(UpdateFirmwareThread);
            loadFFTThread.IsBackground = true;
            loadFFTThread.Priority = ThreadPriority.Highest;
            loadFFTThread.SetApartmentState(ApartmentState.STA);
            loadFFTThread.Name = "UpdateFirmware";
            loadFFTThread.Start();
        }

        private void UpdateFirmwareThread()
        {
            // Lets the user pick a .ffwu file and sends an ap stop command. It then runs an
            // external tool from the configured FFT path with the device address and the file, and
            // judges success by a fixed phrase in the tool's standard output. Cancelling the
            // dialog does nothing, and a missing tool only logs an error.
            string log = "";
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Title = "Select .ffwu file for GD-AP firmware...";
            // The filter text is stored in DefaultExt and then copied into Filter, where the part
            // after the pipe limits the listing to *.ffwu files.
            dialog.DefaultExt = "AP-GD firmware files|*.ffwu";
            if (Directory.Exists(this.ParentModel?.ParentModel?.AppSettings_I.FirmwareDirectory))
            {
                dialog.InitialDirectory = this.ParentModel?.ParentModel?.AppSettings_I.FirmwareDirectory;
            }

            dialog.Filter = dialog.DefaultExt;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (this.ParentModel?.ParentModel != null)
                {
                    // The folder of the chosen file is saved back as FirmwareDirectory, so the
                    // next dialog opens there.
                    this.ParentModel.ParentModel.AppSettings_I.FirmwareDirectory = Path.GetDirectoryName(dialog.FileName);
                }

                string fileNameAbsolute = dialog.FileName;
                ProcessStartInfo start = new ProcessStartInfo();
                start.CreateNoWindow = false;
                start.UseShellExecute = false;

                // The executable name is appended to FFTPath after any trailing backslashes are
                // trimmed. If that file does not exist, the method returns before any command is
                // sent or WaitingFWUpdate is set.
                if (File.Exists(this.ParentModel?.ParentModel?.AppSettings_I.FFTPath.TrimEnd('\\') + "\\ZalleviaFieldDeviceTool.exe"))
                {
                    start.FileName = this.ParentModel?.ParentModel?.AppSettings_I.FFTPath.TrimEnd('\\') + "\\ZalleviaFieldDeviceTool.exe";
                    start.WindowStyle = ProcessWindowStyle.Hidden;
                    start.CreateNoWindow = true;
                    start.RedirectStandardOutput = true;
                    start.RedirectStandardInput = true;
                    start.RedirectStandardError = true;
                    start.UseShellExecute = false;

                    // The device address and the chosen file follow the switches, and the file
                    // path is quoted so that a path with spaces stays one argument.
                    start.Arguments = "/DisableWay /DisableFirmwareCheck /FirmwareDownload " + GDIPAddress.ToString() + " \"" + fileNameAbsolute + "\"";
                }
                else
                {
                    this.ParentModel.CreateLogEntry(LogLevel.Error, "FFT path not found. Check settings...");
                    return;
                }

                try
                {
                    this.ExecuteCommandMethod("ap stop"); // Probably not needed for resetting ... No answer from CoRe Fw (some sync problems between hosting CoRe and device connection of CoRe)
                    if (this.ParentModel != null)
                    {
                        // WaitingFWUpdate stays true while the tool runs. It is cleared after the
                        // tool ends or when an exception is caught.
                        this.ParentModel.WaitingFWUpdate = true;
                    }
                    using (Process myProcess = Process.Start(start))
                    { 
                        try
                        {
                            // Raising the tool to real-time priority can throw
                            // InvalidOperationException, for example once the process has already
                            // exited; that case is ignored and the update continues.
                            myProcess.PriorityClass = ProcessPriorityClass.RealTime;
                        }
                        catch (InvalidOperationException)
                        {
                        }
                        // Both redirected streams are read to the end before WaitForExit, stderr
                        // in the background. So the 3-minute timeout only starts counting once the
                        // tool has closed its output.
                        var errTask = myProcess.StandardError.ReadToEndAsync();
                        string output = myProcess.StandardOutput.ReadToEnd();
                        string err = errTask.Result;
                        if (myProcess.WaitForExit(180000))
                        {
                            // On exit within the limit, the output goes to the log view and to
                            // updateGoldenDevice.log in the temp AP_Tool folder. Only output
                            // containing the success phrase sets FirmwareUpdateStatus to 1; any
                            // other output sets it to 2.
                            log += output;
                            ParentModel.CreateLogEntry(LogLevel.Info, "\n" + output);
                            File.WriteAllText(Path.GetTempPath() + "AP_Tool\\updateGoldenDevice.log", log);

                            if (output.Contains("Successfully downloaded the firmware"))
                            {
                                FirmwareUpdateStatus = 1;
                            }
                            else
                            {
                                FirmwareUpdateStatus = 2;
                            }
                        }
                        else
                        {
                            // On timeout the collected error text is logged and the status becomes
                            // 2. The log file is not written on this path.
                            ParentModel.CreateLogEntry(LogLevel.Info, "\n" + err);
                            ParentModel.CreateLogEntry(LogLevel.Error, "Timeout at FFT (did not finish within 3 minutes...");
                            FirmwareUpdateStatus = 2;
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Any exception, such as a failed process start, clears WaitingFWUpdate, logs
                    // the message, writes the log text gathered so far and sets the status to 2.
                    if (this.ParentModel != null)
                    {
                        this.ParentModel.WaitingFWUpdate = false;
                        this.ParentModel.CreateLogEntry(LogLevel.Error, "Exception occured at UpdateFirmware (GoldenDevice) method: " + ex.Message);
                    }

                    File.WriteAllText(Path.GetTempPath() + "AP_Tool\\updateGoldenDevice.log", log);

                    FirmwareUpdateStatus = 2;
                    return;
                }

                if (this.ParentModel != null)
                {
                    this.ParentModel.WaitingFWUpdate = false;
                }
            }
        }

        /// <summary>
        /// 1 after a confirmed download and 2 after any failure. It is assigned on the update
        /// thread, so its change notifications are raised from that thread.
        /// </summary>
        [XmlIgnore] 
        public int FirmwareUpdateStatus { get => _firmwareUpdateStatus; set { _firmwareUpdateStatus = value; OnPropertyChanged("FirmwareUpdateStatus"); } }

        /// <summary>
        /// Read-only view of the template list; it has no setter and raises no change notification.
        /// </summary>
        public List<string> AvailableCommands
        {
            get => _availableCommands;
        }
        
        public string OutputCommand 
        { 
            get => _outputcommand;
            set
            {
                 _outputcommand = value;
                OnPropertyChanged("OutputCommand");
            }
        }
        
        /// <summary>
        /// The command Execute sends, passed to the device exactly as it stands.
        /// </summary>
        public string SelectedCommand
        { 
            get => _selectedcommand;
            set
            {
                _selectedcommand = value;
                OnPropertyChanged("SelectedCommand");
            }
        }

        [RelayCommand]
        public void Execute()
        {
            // Runs SelectedCommand and shows its reply, connecting only for this call when needed.
            // A failed Connect returns at once without changing CommandStatus or OutputCommand.
            int retVal = -1;
            string msg = "";
            string res = "";
            bool connected = false;
            try
            {
                connected = xConnected;
                if (!xConnected)
                {
                    if (Connect() != 0)
                    {
                        return;
                    }
                }

                retVal = this.ExecCmdResult(SelectedCommand, out res, out msg);
                if (retVal == 0)
                {
                    // Only the reply text before the first '>' is shown, so a reply of "ok\n> "
                    // shows "ok\n". On failure, the native error message is shown instead.
                    OutputCommand = res.Split('>')[0];
                }
                else
                {
                    OutputCommand = msg;
                }

                if (retVal == 0)
                {
                    CommandStatus = 1;
                }
                else
                {
                    ParentModel.CreateLogEntry(LogLevel.Error, "Failed to send command to golden device: " + msg);
                    CommandStatus = 2;
                }

                if (!connected)
                {
                    Disconnect();
                }
            }
            catch (Exception ex)
            {
                ParentModel.CreateLogEntry(LogLevel.Error, "Exception occured at Golden Device command method: " + ex.Message);
                CommandStatus = 2;
            }
        }

        /// <summary>
        /// Method for other methods. No set of command status here, sets status in calling method later to denote the whole current procedure...
        /// </summary>
        /// <returns></returns>
        public int ExecuteCommandMethod(string cmd)
        {
            // Returns 0 on success, 1 if a needed Connect fails, 2 if ExecCmd fails (busy, no
            // handle or native error) and 10 on an exception, which is also logged. A connection
            // opened here is closed again on the 0 and 2 paths.
            string msg = "";
            bool connected = false;
            try
            {
                connected = xConnected;
                if (!xConnected)
                {
                    if (Connect() != 0)
                    {
                        return 1;
                    }
                }

                if (this.ExecCmd(cmd, out msg) != 0)
                {
                    if (!connected)
                    {
                        Disconnect();
                    }

                    return 2;
                }

                if (!connected)
                {
                    Disconnect();
                }

                return 0;
            }
            catch (Exception ex)
            {
                ParentModel.CreateLogEntry(LogLevel.Error, "Exception occured at Golden Device command method: " + ex.Message);
                return 10;
            }
        }
    }
}
