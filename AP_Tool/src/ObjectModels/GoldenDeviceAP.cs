/*
 * Wraps one AP device, reached through an ENG_Interface client, as a bindable view model: it reads
 * output and input bytes, writes input bytes, sends text commands, and turns diagnosis fields into
 * a "diag send raw" command. Every device call goes through CISend with the stored ap_index,
 * guarded by the xBlocked flag, so an overlapping call gets 20 back instead of sending. When
 * xConnected is false, each call runs Init before sending and Close afterwards; Connect sets
 * xConnected so one session stays open instead. Setting Online connects and starts a thread that
 * refreshes outputs every two seconds until Online turns false, and then that thread disconnects.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ENGPv2_Handling;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Threading;
using System.Windows.Controls;
using System.Xml.Serialization;
using Zallevia.CustomControls;
using Zallevia.CustomWindow;
using log4net;
using OxyPlot;
using System.Reflection;
using AP_Tool.ViewModels;

namespace AP_Tool.ObjectModels
{
    public partial class GoldenDeviceAP : ObservableObject, IGoldenDevice
    {
        /// <summary>
        /// Passed to every Init call in this class, both from Connect and from the per-call Init
        /// that runs when no session is held.
        /// </summary>
        private ENGPv2_Handling.ENGTOption engtOption = ENGPv2_Handling.ENGTOption.KeepALiveConnection;
        /// <summary>
        /// Client for every device call. When it is null, Connect returns -2, the Get/Exec/Set
        /// methods return 2 or -1, and InitialConnect and ExecuteCommandMethod return early.
        /// </summary>
        private ENG_Interface engx_client;
        /// <summary>
        /// First argument of every CISend, so all traffic from this instance targets the one device
        /// index given to the two-argument constructor.
        /// </summary>
        private ushort ap_index;
        /// <summary>
        /// Passed by reference to every Init call; no other code in this class reads or writes it.
        /// </summary>
        private CertificationInfo certificationInfo;
        /// <summary>
        /// Receives all log entries written here. SelectAPPD, UploadAPPD, the Online setter,
        /// SendDiag, Execute, ExecuteCommandMethod and the firmware thread all dereference it, so
        /// it must be set before any of them runs.
        /// </summary>
        private APNetworkViewModel parentModel;

        public APNetworkViewModel ParentModel { get => parentModel; set => parentModel = value; }

        /// <summary>
        /// Polling thread created by the Online setter; a new one is started only when none exists
        /// or the previous one has ended.
        /// </summary>
        private System.Threading.Thread updateThread;

        private bool xBlocked;   // if set to true, don't do any execmd or similar commands until it is false again, to avoid race conditions while external applications are active
        public bool xConnected; // if set to true, this is already connected already
        public bool xGDconnected;

        //Properties
        IPAddress _gdipaddress = new IPAddress(new byte[4]);
        private bool _online = false;
        private byte _selectedInput = 0;
        private byte _inputValue = 0;
        /// <summary>
        /// Per-input byte values, edited through SelectedInput and InputValue and sent by
        /// SetInputValues. The array is reallocated, all zeros, whenever AvailableInputs is set to
        /// a non-null list.
        /// </summary>
        private byte[] _availableInputValues;
        private string _outputvaluestext = "";
        private List<byte> _availableInputs = new List<byte>();
        /// <summary>
        /// Names reported by the device's "file list" command, filled by InitialConnect;
        /// AvailableAPDDs below holds the names found in the local Apdds folder instead.
        /// </summary>
        private List<string> _selectableAPDDs = new();
        private List<string> _availableAPDDs = new();
        private string _selectedAPDD = "";
        private string _selecteduploadAPDD = "";
        private List<APDiagnosticId> _availableDiagnosisIds = new List<APDiagnosticId>();
        private List<APDiagnosticSeverity> _availableDiagnosisSeverities = new();
        private List<ICPNotificationType> _availableICPNotifications = new();
        private List<ICPOriginType> _availableICPOrigins = new();
        /// <summary>
        /// Each diagnosis field comes as a selected list entry, a numeric value that SendDiag
        /// sends, and a string the view edits. Selecting an entry writes the string, and the string
        /// setter parses it into the number.
        /// </summary>
        private APDiagnosticId _selectedDiagnosisId;
        private uint _diagnosisID;
        private string _diagnosisIDString;
        private APDiagnosticSeverity _selectedDiagnosisSeverity;
        private byte _diagnosisSeverity;
        private string _diagnosisSeverityString;
        private ICPNotificationType _selectedICPNotification;
        private byte _iCPNotification;
        private string _selectedICPNotificationString;
        private ICPOriginType _selectedICPOrigin;
        private ushort _iCPOrigin;
        private string _selectedICPOriginString;
        private ushort _diagnosisSubmodule;
        private string _diagnosisSubmoduleString;
        private ushort _diagnosisChannel;
        private string _diagnosisChannelString;
        private List<string> _availableParameters = new();
        private string _selectedParameter = "";
        private int _connectstatus;
        private int _commandstatus;
        private int _ftpstatus;
        private int _firmwareUpdateStatus;
        /// <summary>
        /// Fixed command menu for the view. Entries with angle-bracket parts mark where arguments
        /// go, but Execute sends SelectedCommand exactly as it is held, with no substitution.
        /// </summary>
        private List<string> _availableCommands = new() { "help", "info modulecode", "ap start", "ap start delay <delay in ms>", "ap stop", "ap stop_except_physical", "ap status state", "shutdown", "reboot", "file list", "file list active",
            "status", "time", "ap devicevalid", "ap devicevalid 0", "ap devicevalid 1", "togglebit enable 0", "togglebit enable 1", "basicinfo port_type <port_type>", "basicinfo module_code <module_code>", "basicinfo valid 0", "basicinfo valid 1",
            "basicinfo delay <secdelay, nanosecdelay>", "delay nrt_address_update <delay usec>,<count>", "physical loopback force", "output length", "output read", "output read control", "input length", "input set", "input read",
            "input valid", "map uint8 all", "map enable", "map disable", "mapping outputs_to_inputs", "parameter get single <parameter_id>,<attribut>,<instance>", "parameter set single <parameter_id>,<attribute>,<instance>,<values>",
            "parameter delay", "parameter read", "parameter write", "virtual enable <x>", "virtual list <apdds>", "virtual input length", "virtual input read", "virtual input set", "virtual input valid", "virtual output read",
            "virtual output read control", "virtual output length", "virtual parameter get single", "virtual parameter set single", "physical loopback force <port>,<state>", "systemstate delay", "systemstate delay new",
            "systemstate delay delete", "systemstate delay disable", "systemstate delay enable", "data collection start", "data collection stop", "data collection progress", "data collection max_data_points", "diag send raw",
            "diag send imp", "diag send multi", "setup productkey", "setup ap_log minlevel", "setup ap_log filterfileid", "setup ap_log ignorefileid", "topology load" };
        private string _selectedcommand;

        /// <summary>
        /// Builds the lists a view binds to before any device is attached, so it needs no client.
        /// </summary>
        public GoldenDeviceAP()
        {
            // get all files with *.apdd ending from the Apdds folder. remove _startup and just write the remaining filenames
            AvailableAPDDs = new List<string>();
            try
            {
                // The folder is looked up next to the executing assembly, not in the working
                // directory, so the result does not depend on where the program was started.
                string location = Assembly.GetExecutingAssembly().Location;
                string directory = Path.GetDirectoryName(location);

                // Any exception here, such as a missing Apdds folder, is caught and ignored, and
                // AvailableAPDDs stays empty; the lists below are still filled.
                string[] files = Directory.GetFiles(Path.Combine(directory, "Apdds"));
                foreach (string file in files)
                {
                    // Files whose path contains "_startup" are skipped. The rest are listed by
                    // bare name without folder or extension, e.g. Apdds\motor.json becomes motor.
                    if (!file.Contains("_startup"))
                    {
                        AvailableAPDDs.Add(Path.GetFileNameWithoutExtension(file));
                    }
                }
            }
            catch (Exception ex)
            {

            }
        
            // Selection lists for the diagnosis form are copied from catalog classes. The
            // SelectedX setters later turn the chosen entry's ID into the matching string field.
            AvailableDiagnosisIds = new(new APDiagnosticIds().APDiagnostics);
            AvailableDiagnosisSeverities = new(new APDiagnosticSeverities().APDiagnosticSeverityList);
            AvailableICPNotifications = new(new ICPNotificationTypes().ICPNotificationTypeList);
            AvailableICPOrigins = new(new ICPOriginTypes().ICPOriginTypeList);
            // Two fixed entries in the form "<id> - <name>", which the SelectedParameter setter
            // cuts down to the id.
            AvailableParameters= new List<string>();
            AvailableParameters.Add("70 - test1");
            AvailableParameters.Add("71 - test2");

        }

        /// <summary>
        /// Chains to the parameterless constructor, so the lists exist before the client and the
        /// device index are stored.
        /// </summary>
        public GoldenDeviceAP(ENG_Interface _engx_client, ushort _ap_index) : this()
        {
            engx_client = _engx_client;
            ap_index = _ap_index;
        }

        /// <summary>
        /// Opens a persistent session. On success xConnected is set, and from then on every command
        /// method skips its own Init and Close. Returns -2 without a client and -1 when Init
        /// reports a non-zero code; the Init message is not passed on.
        /// </summary>
        public int Connect()
        {
            if (engx_client == null)
            {
                return -2;
            }

            string errmsg = null;
            if (engx_client.Init(ref errmsg, engtOption, ref certificationInfo) != 0)
            {
                return -1;
            }
            else
            {
                xConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Asks the device for its input byte count. Codes: 20 when another call holds xBlocked, -1
        /// on Init failure or on a reply that is not a decimal byte, 1 when CISend fails, 2 without
        /// a client, and 0 with length set.
        /// </summary>
        public int GetInputLength(out byte length, out string msg)
        {
            length = 0;
            msg = "";
            string strResult = "";

            // A busy instance returns 20 at once without waiting; of the device calls, only
            // SetInputs retries.
            if (xBlocked == true)
            {
                return 20;
            }

            xBlocked = true;
            msg = "";

            StringBuilder errMessage = new StringBuilder(255);
            if (engx_client != null)
            {
                // Without a persistent session each call opens its own, and every exit path after
                // this point closes it again.
                if (!xConnected)
                {
                    if (engx_client.Init(ref msg, engtOption, ref certificationInfo) != 0)
                    {
                        xBlocked = false;
                        return -1;
                    }
                }

                int iRetOperation = engx_client.CISend(ap_index, "input length", ref strResult, 500, false, ref msg);

                if (iRetOperation == 0)
                {
                    //process datalen received
                    try
                    {
                        // The reply is parsed as a decimal number, e.g. "16" gives 16. Text that
                        // is not numeric or lies outside 0..255 throws, and the catch below turns
                        // that into -1.
                        length = Convert.ToByte(strResult);
                        //disconnect
                        xBlocked = false;

                        if (!xConnected)
                        {
                            engx_client.Close();
                        }

                        return 0;
                    }
                    catch
                    {
                        //disconnect
                        xBlocked = false;
                        if (!xConnected)
                        {
                            engx_client.Close();
                        }
                        return -1;
                    }
                }
                else
                {
                    //disconnect
                    xBlocked = false;

                    if (!xConnected)
                    {
                        engx_client.Close();
                    }

                    return 1;
                }
            }
            else
            {
                //disconnect
                xBlocked = false;

                return 2;
            }
        }

        /// <summary>
        /// Reads the current input bytes. Return codes match GetInputLength, except that an
        /// unreadable reply never causes -1: bad tokens are stored as 0.
        /// </summary>
        public int GetInputs(out byte[] inputs, out string msg)
        {
            inputs = null;
            msg = "";

            if (xBlocked == true)
            {
                return 20;
            }

            xBlocked = true;
            inputs = null;
            msg = "";

            string strResult = null;
       
            if (engx_client != null)
            {
                if (!xConnected)
                {
                    if (engx_client.Init(ref msg, engtOption, ref certificationInfo) != 0)
                    {
                        xBlocked = false;
                        return -1;
                    }
                }

                int iRetOperation = engx_client.CISend(ap_index, "input read", ref strResult, 500, false, ref msg);

                if (iRetOperation == 0)
                {
                    //process data received
                    string[] strInputStringList = strResult.Split(new char[] { ',', ' ' });
                    // Replies are split on both commas and spaces, so "01,0A,FF" gives three
                    // bytes: 1, 10 and 255. Each separator ends a token, so two adjacent
                    // separators produce an empty token between them.
                    inputs = new byte[strInputStringList.Length];
                    for (int i = 0; i < strInputStringList.Length; i++)
                    {
                        try
                        {
                            inputs[i] = Convert.ToByte(strInputStringList[i], 16);
                        }
                        catch
                        {
                            // A token that does not parse as hex, including an empty one, becomes
                            // 0 instead of being dropped, so the array always has one entry per
                            // token.
                            inputs[i] = 0x00;
                        }
                    }

                    //disconnect
                    xBlocked = false;

                    if (!xConnected)
                    {
                        engx_client.Close();
                    }

                    return 0;
                }
                else
                {
                    //disconnect
                    xBlocked = false;

                    if (!xConnected)
                    {
                        engx_client.Close();
                    }

                    return 1;
                }
            }
            else
            {
                //disconnect
                xBlocked = false;

                return 2;
            }
        }

        /// <summary>
        /// Same flow and codes as GetInputs, but sends "output read". RefreshOutputs, and through
        /// it the polling thread, depends on this method.
        /// </summary>
        public int GetOutputs(out byte[] outputs, out string msg)
        {
            outputs = null;
            msg = "";

            if (xBlocked == true)
            {
                return 20;
            }

            xBlocked = true;
            outputs = null;
            msg = "";

            string strResult = null;

            if (engx_client != null)
            {
                if (!xConnected)
                {
                    if (engx_client.Init(ref msg, engtOption, ref certificationInfo) != 0)
                    {
                        xBlocked = false;
                        return -1;
                    }
                }

                int iRetOperation = engx_client.CISend(ap_index, "output read", ref strResult, 500, false, ref msg);

                if (iRetOperation == 0)
                {
                    //process data received
                    string[] strInputStringList = strResult.Split(new char[] { ',', ' ' });
                    outputs = new byte[strInputStringList.Length];
                    for (int i = 0; i < strInputStringList.Length; i++)
                    {
                        try
                        {
                            outputs[i] = Convert.ToByte(strInputStringList[i], 16);
                        }
                        catch
                        {
                            outputs[i] = 0x00;
                        }
                    }

                    //disconnect
                    xBlocked = false;

                    if (!xConnected)
                    {
                        engx_client.Close();
                    }

                    return 0;
                }
                else
                {
                    //disconnect
                    xBlocked = false;

                    if (!xConnected)
                    {
                        engx_client.Close();
                    }

                    return 1;
                }
            }
            else
            {
                //disconnect
                xBlocked = false;

                return 2;
            }
        }

        /// <summary>
        /// Sends any text command and does not hand back the reply text. After the send it returns
        /// 0 without looking at CISend's code; 20, -1 and 2 keep the meanings they have in the
        /// other methods.
        /// </summary>
        public int ExecCmd(string cmd, out string msg)
        {
            msg = "";

            if (xBlocked == true)
            {
                return 20;
            }

            xBlocked = true;

            msg = "";

            string strResult = null;
         
            if (engx_client != null)
            {
                if (!xConnected)
                {
                    if (engx_client.Init(ref msg, engtOption, ref certificationInfo) != 0)
                    {
                        xBlocked = false;
                        return -1;
                    }
                }

                int iRetOperation = engx_client.CISend(ap_index, cmd, ref strResult, 500, false, ref msg);

                xBlocked = false;

                if (!xConnected)
                {
                    engx_client.Close();
                }

                return 0;
            }
            else
            {
                //disconnect
                xBlocked = false;

                return 2;
            }
        }

        /// <summary>
        /// Like ExecCmd, but it returns the reply text and CISend's own return code, so a failed
        /// send shows up as whatever non-zero value CISend gives. Execute and InitialConnect rely
        /// on this method.
        /// </summary>
        public int ExecCmdResult(string cmd, out string strResult ,out string msg)
        {
            msg = "";
            strResult = "";

            if (xBlocked == true)
            {
                return 20;
            }

            xBlocked = true;

            msg = "";

            if (engx_client != null)
            {
                if (!xConnected)
                {
                    if (engx_client.Init(ref msg, engtOption, ref certificationInfo) != 0)
                    {
                        xBlocked = false;
                        return -1;
                    }
                }

                int output = engx_client.CISend(ap_index, cmd, ref strResult, 500, false, ref msg);

                xBlocked = false;

                if (!xConnected)
                {
                    engx_client.Close();
                }

                return output;
            }
            else
            {
                //disconnect
                xBlocked = false;

                return 2;
            }
        }


         /// <summary>
         /// Writes all input bytes in one "input set" command. A null array returns 15 with a
         /// message. Success needs both a CISend code of 0 and "OK" in the reply; otherwise the
         /// result is 1.
         /// </summary>
         public int SetInputs(byte[] values, out string msg)
        {
            msg = "";

            //make multiple attempts for blocking, maybe another thread is using this variable
            int attemptCount = 0;

            if (values == null)
            {
                msg = "Array is null.";
                return 15;
            }

            // Unlike the other calls, this waits for a busy instance: up to 10 checks 200 ms
            // apart, about 2 seconds, before giving up with 20.
            while ((xBlocked == true) && (attemptCount < 10))
            {
                //sleep 200ms
                System.Threading.Thread.Sleep(200);

                attemptCount += 1;
            }

            //no more block checks at this point
            if (attemptCount >= 10)
            {
                return 20;
            }

            xBlocked = true;

            msg = "";

        
            if (engx_client != null)
            {
                string cmdstring = "input set ";
                for (int nInputIndex = 0; nInputIndex < values.Length; nInputIndex++)
                {
                    // Each byte becomes 0x plus two uppercase hex digits and a comma, e.g. {1, 10,
                    // 255} builds "input set 0x01,0x0A,0xFF," before the trim below. An empty
                    // array leaves just "input set ".
                    cmdstring += "0x" + values[nInputIndex].ToString("X2") + ",";
                }

                cmdstring = cmdstring.TrimEnd(',');

                if (!xConnected)
                {
                    if (engx_client.Init(ref msg, engtOption, ref certificationInfo) != 0)
                    {
                        xBlocked = false;
                        return -1;
                    }
                }

                string errMsg = null;
                int iRetOperation = engx_client.CISend(ap_index, cmdstring, ref errMsg, 500, false, ref msg);

                // Here errMsg carries the reply text, not an error message, and it must contain
                // "OK" for the write to count as done.
                if (iRetOperation == 0 && errMsg.Contains("OK"))
                {
                    xBlocked = false;

                    if (!xConnected)
                    {
                        engx_client.Close();
                    }

                    return 0;
                }
                else
                {
                    //disconnect
                    xBlocked = false;

                    if (!xConnected)
                    {
                        engx_client.Close();
                    }

                    return 1;
                }
            }
            // Reached only when there is no client; the flag taken above is released before
            // returning -1.
            xBlocked = false;
            return -1;
        }


        /// <summary>
        /// Closes the client whether or not Connect ran, and clears xConnected.
        /// </summary>
        public int Disconnect()
        {
            if (engx_client != null)
            {
                //1. first close this instance
                engx_client.Close();
                // Clearing the flag makes each command method open and close its own session
                // again.
                xConnected = false;
            }
            return 0;
        }

        /// <summary>
        /// In the shown code this is used only inside log text; no command here reads it.
        /// </summary>
        public IPAddress GDIPAddress { get => _gdipaddress; set { _gdipaddress = value; OnPropertyChanged("GDIPAddress"); } }

        [RelayCommand]
        public void GoOnline() => Online = !Online;

        [RelayCommand]
        public void SelectAPPD ()
        {
            string strResult = "";
            if (ExecCmd("file activate " + SelectedAPDD + ".json", out strResult) != 0)
            {
                ParentModel.CreateLogEntry(LogLevel.Error, "Failed to load apdd file '" + SelectedAPDD + ".json" + "' for golden device with ip '" + GDIPAddress.ToString() + "'.");
            }
        }

        [RelayCommand]
        public void UploadAPPD()
        {
            ParentModel.CreateLogEntry (LogLevel.Info, "UploadAPPD not supported for AP tunnel.");

            // FtpStatus is set to 1 without any device traffic.
            FtpStatus = 1;
        }

        //Status Circle Ellipse status
        //-1 = failed, 0 = Initialised , 1 = Successfull, 2 = Loading

        public bool Online { 
            get => _online;
            // The field is written before Connect, so the polling thread started below sees Online
            // as true on its first loop check.
            set 
            {
                //save
                _online = value;

                // Setting false only stores the value and raises the change; the polling thread
                // notices on its next check and calls Disconnect itself.
                if (_online == true)
                {
                    try
                    {
                        string ERRMSG = "";
                        if (Connect() != 0)
                        {
                            // A failed connect rolls _online back to false and returns before
                            // OnPropertyChanged, so no change notification is raised for the
                            // attempt.
                            ParentModel.CreateLogEntry(LogLevel.Error, "Failed to go online: " + ERRMSG);
                            _online = false;
                            return;
                        }

                        //start thread only once
                        if ((updateThread == null) || (updateThread.IsAlive == false))
                        {
                            // A thread from an earlier online period that is still sleeping is
                            // kept, instead of starting a second poller; it keeps running because
                            // Online is true again.
                            updateThread = new System.Threading.Thread(BackgroundTaskUpdate);
                            // A background thread does not keep the process alive at exit, even
                            // while it is polling.
                            updateThread.IsBackground = true;
                            updateThread.Name = "GDUpdate";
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
        /// <summary>
        /// Background handler for polling all I/O values from the ap device
        /// </summary>
        void BackgroundTaskUpdate()
        {
            // Each pass refreshes outputs and then sleeps 2 s, so after Online is turned off, up
            // to one full sleep can pass before Disconnect runs.
            while (Online == true)
            {
                if (Online == true)
                {
                    // RefreshOutputs does nothing when GetOutputs fails or finds the instance
                    // busy, so a busy moment only skips one update.
                    RefreshOutputs();
                }
                System.Threading.Thread.Sleep(2000);
            }

            // The thread owns the final Disconnect, which closes the client and clears xConnected.
            Disconnect();
        }

        [RelayCommand]
        public void InitialConnect()
        {
            if (engx_client == null)
            {
                return;
            }

            string msg = null;

            if (!xConnected)
            {
                if (engx_client.Init(ref msg, engtOption, ref certificationInfo) != 0)
                {
                    return;
                }
            }

            byte cnt = 0;
            List<byte> availableInpus = new List<byte>();
            if (GetInputLength(out cnt, out msg) == 0)
            {
                // Inputs are offered as indexes, e.g. a length of 4 gives 0, 1, 2, 3. Assigning
                // the list also resets every stored input value to 0.
                for (int i = 0; i < cnt; i++)
                {
                    availableInpus.Add((byte)i);
                }
                AvailableInputs = availableInpus;

                ConnectStatus = 1;
            }
            else
            {
                // The AvailableInputs setter ignores null, so on failure the previous list and
                // values stay in place.
                AvailableInputs = null;
                ConnectStatus = 2;
            }
            // Get APP DDs from the ap device
            string strResult = "";
            // The return code is not checked. When ExecCmdResult returns before sending, strResult
            // stays empty and SelectableAPDDs ends up empty.
            ExecCmdResult("file list", out strResult, out msg);
            string[] files = strResult.Split(new char[] { '\n' });
            List<string> APPDDs = new List<string>();
            foreach(var file in files)
            {
                // Only lines ending in .json without "_startup" are kept, by bare name, e.g.
                // "motor.json" becomes "motor"; SelectAPPD adds ".json" back.
                if (!file.Contains("_startup") && file.EndsWith(".json"))
                {
                    APPDDs.Add(Path.GetFileNameWithoutExtension(file));
                }
            }
            SelectableAPDDs = APPDDs;

            if (!xConnected)
            {
                engx_client.Close();
            }
        }

        public string OutputValuesText
        {
            get
            {
                return _outputvaluestext;
            }
            set
            {
                _outputvaluestext = value;
                OnPropertyChanged("OutputValuesText");
            }
        }

        [RelayCommand]
        public void RefreshOutputs()
        {
            string msg = "";
            byte[] value = null;
            int iRetVal = GetOutputs(out value, out msg);
            if (iRetVal == 0)
            {
                if (value.Count() > 8)
                {
                    byte[] valueFraction;
                    String s = "";
                    // The last row holds the bytes that are left, so 12 bytes give rows of 8 and 4.
                    for (int i = 0; i < (value.Count() + 7) / 8; i++)
                    {
                        valueFraction = value.Skip(i * 8).Take(8).ToArray();
                        s += String.Join(" ", valueFraction.Select(x => x.ToString()).ToArray());

                        // A newline goes only between rows, so the text has no trailing line
                        // break; 20 bytes give (20+7)/8 = 3 rows of 8, 8 and 4.
                        if (i != (value.Count() + 7) / 8 - 1)
                            s += "\n";
                    }

                    OutputValuesText = s;
                }
                else
                    OutputValuesText = String.Join(" ", value.Select(x => x.ToString()).ToArray());
                
            }
        }

        [RelayCommand]
        public void SetInputValues()
        {
            // Nothing is sent until AvailableInputs has been set once, and the SetInputs result is
            // not checked.
            if (_availableInputValues != null)
            {
                string msg = "";
                SetInputs(_availableInputValues, out msg);
            }
        }

        #region public properties

        /// <summary>
        /// Changing the index loads that input's stored value into InputValue when the index is
        /// inside the array; otherwise InputValue keeps its old value.
        /// </summary>
        public byte SelectedInput
        {
            get
            {
                return _selectedInput;
            }
            set
            {
                _selectedInput = value;
                if (_availableInputValues != null && _availableInputValues.Count() > _selectedInput)
                {
                    InputValue = _availableInputValues[_selectedInput];
                }
                OnPropertyChanged("SelectedInput");
            }
        }

        public byte InputValue
        {
            get
            {
                return _inputValue;
            }
            set
            {
                // Writes back to the slot of the current SelectedInput, e.g. with 4 inputs and
                // index 2, a value of 7 goes into slot 2 and is sent by the next SetInputValues.
                _inputValue = value;
                if (_availableInputValues != null && _availableInputValues.Count() > _selectedInput)
                {
                    _availableInputValues[_selectedInput] = _inputValue;
                }
                OnPropertyChanged("InputValue");
            }
        }

        public List<byte> AvailableInputs
        {
            get
            {
                return _availableInputs;
            }
            // A non-null list replaces the old one and reallocates the value array at the new
            // length, all zeros. Null is ignored entirely, without notification.
            set
            {
                if (value != null)
                {
                    _availableInputs = value;
                    //reset input values
                    _availableInputValues = new byte[value.Count];
                    OnPropertyChanged("AvailableInputs");
                }
            }
        }

        public List<string> SelectableAPDDs
        {
            get
            {
                return _selectableAPDDs;
            }
            set
            {
                _selectableAPDDs = value;
                OnPropertyChanged("SelectableAPDDs");
            }
        }

        public List<string> AvailableAPDDs
        {
            get
            {
                return _availableAPDDs;
            }
            set
            {
                _availableAPDDs = value;
                OnPropertyChanged("AvailableAPDDs");
            }
        }

        public string SelectedAPDD
        {
            get
            {
                return _selectedAPDD;
            }
            set
            {
                _selectedAPDD = value;
                OnPropertyChanged("SelectedAPDD");
            }
        }

        public string SelectedUploadAPDD
        {
            get
            {
                return _selecteduploadAPDD;
            }
            set
            {
                _selecteduploadAPDD = value;
                OnPropertyChanged("SelectedUploadAPDD");
            }
        }

        [RelayCommand]
        public void SendDiag()
        {
            // Builds "diag send raw" from the six numeric fields in decimal, joined by ", ", e.g.
            // "diag send raw 42, 2, 1, 0, 0, 3". Any non-zero code from ExecuteCommandMethod is
            // logged.
            int zResult = this.ExecuteCommandMethod("diag send raw " + DiagnosisID.ToString()
                + ", " + DiagnosisSeverity.ToString()
                + ", " + ICPNotification.ToString()
                + ", " + DiagnosisSubmodule.ToString()
                + ", " + DiagnosisChannel.ToString()
                + ", " + ICPOrigin.ToString());

            if (zResult != 0)
            {
                ParentModel.CreateLogEntry(LogLevel.Error, "Failed to send diag to GD. Return code: " + zResult.ToString());
            }
        }

        public List<APDiagnosticId> AvailableDiagnosisIds
        {
            get
            {
                return _availableDiagnosisIds;
            }
            set
            {
                _availableDiagnosisIds = value;
                OnPropertyChanged("AvailableDiagnosisIds");
            }
        }

        public APDiagnosticId SelectedDiagnosisId
        {
            get
            {
                return _selectedDiagnosisId;
            }
            set
            {
                _selectedDiagnosisId = value;
                // The ID is shown as 0x plus 8 uppercase hex digits, e.g. 42 becomes "0x0000002A".
                // The DiagnosisIDString setter then parses it back into DiagnosisID.
                DiagnosisIDString = "0x" + _selectedDiagnosisId.ID.ToString("X8");
                OnPropertyChanged("SelectedDiagnosisId");
            }
        }

        public uint DiagnosisID
        {
            get
            {
                return _diagnosisID;
            }
            set
            {
                _diagnosisID = value;
                OnPropertyChanged("DiagnosisID");
            }
        }

        public string DiagnosisIDString
        {
            get
            {
                return _diagnosisIDString;
            }
            set
            {
                // Text starting with "0x" is parsed as hex and anything else as decimal, so "0x2A"
                // and "42" both give 42. Unchanged text is ignored. If parsing fails, the text is
                // still stored, but the number keeps its old value and no notification is raised.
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
            get
            {
                return _availableDiagnosisSeverities;
            }
            set
            {
                _availableDiagnosisSeverities = value;
                OnPropertyChanged("AvailableDiagnosisSeverities");
            }
        }

        public APDiagnosticSeverity SelectedDiagnosisSeverity
        {
            get
            {
                return _selectedDiagnosisSeverity;
            }
            set
            {
                _selectedDiagnosisSeverity = value;
                // Written in decimal, unlike the ID above, so the string setter takes its decimal
                // branch.
                DiagnosisSeverityString = _selectedDiagnosisSeverity.ID.ToString();
                OnPropertyChanged("SelectedDiagnosisSeverity");
            }
        }

        public byte DiagnosisSeverity
        {
            get
            {
                return _diagnosisSeverity;
            }
            set
            {
                _diagnosisSeverity = value;
                OnPropertyChanged("DiagnosisSeverity");
            }
        }

        public string DiagnosisSeverityString
        {
            get
            {
                return _diagnosisSeverityString;
            }
            set
            {
                // Same parsing as DiagnosisIDString, but into a byte, so anything above 255 or
                // 0xFF fails and leaves DiagnosisSeverity as it was.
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
            get
            {
                return _availableICPNotifications;
            }
            set
            {
                _availableICPNotifications = value;
                OnPropertyChanged("AvailableICPNotifications");
            }
        }

        public ICPNotificationType SelectedICPNotification
        {
            get
            {
                return _selectedICPNotification;
            }
            set
            {
                _selectedICPNotification = value;
                // Written in decimal and parsed back below into the ICPNotification byte.
                SelectedICPNotificationString = _selectedICPNotification.ID.ToString();
                OnPropertyChanged("SelectedICPNotification");
            }
        }

        public byte ICPNotification
        {
            get
            {
                return _iCPNotification;
            }
            set
            {
                _iCPNotification = value;
                OnPropertyChanged("ICPNotification");
            }
        }

        public string SelectedICPNotificationString
        {
            get
            {
                return _selectedICPNotificationString;
            }
            set
            {
                // Parses into a byte like the severity string does; a "0x" prefix selects hex.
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
            get
            {
                return _availableICPOrigins;
            }
            set
            {
                _availableICPOrigins = value;
                OnPropertyChanged("AvailableICPOrigins");
            }
        }

        public ICPOriginType SelectedICPOrigin
        {
            get
            {
                return _selectedICPOrigin;
            }
            set
            {
                _selectedICPOrigin = value;
                // Written in decimal and parsed back below into the ICPOrigin ushort.
                SelectedICPOriginString = _selectedICPOrigin.ID.ToString();
                OnPropertyChanged("SelectedICPOrigin");
            }
        }

        public ushort ICPOrigin
        {
            get
            {
                return _iCPOrigin;
            }
            set
            {
                _iCPOrigin = value;
                OnPropertyChanged("ICPOrigin");
            }
        }

        public string SelectedICPOriginString
        {
            get
            {
                return _selectedICPOriginString;
            }
            set
            {
                // Parses into a ushort, so accepted values run from 0 to 65535, or from 0x0 to
                // 0xFFFF in hex.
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

        public ushort DiagnosisSubmodule
        {
            get
            {
                return _diagnosisSubmodule;
            }
            set
            {
                _diagnosisSubmodule = value;
                OnPropertyChanged("DiagnosisSubmodule");
            }
        }

        /// <summary>
        /// Submodule has no selection list, so it is set only through this string, with the same
        /// 0x-or-decimal parsing into a ushort.
        /// </summary>
        public string DiagnosisSubmoduleString
        {
            get
            {
                return _diagnosisSubmoduleString;
            }
            set
            {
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

        public ushort DiagnosisChannel
        {
            get
            {
                return _diagnosisChannel;
            }
            set
            {
                _diagnosisChannel = value;
                OnPropertyChanged("DiagnosisChannel");
            }
        }

        public string DiagnosisChannelString
        {
            get
            {
                return _diagnosisChannelString;
            }
            set
            {
                // Same rules as the submodule string; the result feeds the channel argument of
                // SendDiag.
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
            get
            {
                return _availableParameters;
            }
            set
            {
                _availableParameters = value;
                OnPropertyChanged("AvailableParameters");
            }
        }

        public string SelectedParameter
        {
            get
            {
                return _selectedParameter;
            }
            set
            {
                // Keeps the text before the first space, e.g. "70 - test1" becomes "70".
                _selectedParameter = value.Split(' ')[0];
                OnPropertyChanged("SelectedParameter");
            }
        }

        /// <summary>
        /// XmlIgnore leaves these status values out when this object is serialized with
        /// XmlSerializer.
        /// </summary>
        [XmlIgnore]
        public Int32 ConnectStatus
        {
            get
            {
                return _connectstatus;
            }
            set
            {
                _connectstatus = value;
                OnPropertyChanged("ConnectStatus");
            }
        }

        [XmlIgnore]
        public Int32 CommandStatus
        {
            get
            {
                return _commandstatus;
            }
            set
            {
                _commandstatus = value;
                OnPropertyChanged("CommandStatus");
            }
        }
        [XmlIgnore]
        public Int32 FtpStatus
        {
            get
            {
                return _ftpstatus;
            }
            set
            {
                _ftpstatus = value;
                OnPropertyChanged("FtpStatus");
            }
        }

        [RelayCommand]
        public void UpdateFirmware()
        {
            // This local thread hides the polling field of the same name; the firmware thread is
            // separate and is not tracked after it starts.
            Thread updateThread = new Thread(UpdateFirmwareThread);
            updateThread.IsBackground = true;
            updateThread.Priority = ThreadPriority.Highest;
            // SetApartmentState has to be called before Start, which is why it comes first.
            updateThread.SetApartmentState(ApartmentState.STA);
            updateThread.Name = "GDFWUpdate";
            updateThread.Start();
        }

        private void UpdateFirmwareThread()
        {
            // Only sets status 1 and logs that the operation is unsupported; no device traffic
            // happens.
            FirmwareUpdateStatus = 1;
            ParentModel.CreateLogEntry(LogLevel.Info, "UpdateFirmware not supported for AP tunnel.");
        }

        [XmlIgnore]
        public Int32 FirmwareUpdateStatus
        {
            get
            {
                return _firmwareUpdateStatus;
            }
            set
            {
                _firmwareUpdateStatus = value;
                OnPropertyChanged("FirmwareUpdateStatus");
            }
        }

        /// <summary>
        /// Getter only, so the command menu stays as set when the object was constructed.
        /// </summary>
        public List<string> AvailableCommands
        {
            get
            {
                return _availableCommands;
            }
        }

        public string OutputCommand
        {
            get
            {
                return _outputcommand;
            }
            set
            {
                _outputcommand = value;
                OnPropertyChanged("OutputCommand");
            }
        }

        public string SelectedCommand
        {
            get
            {
                return _selectedcommand;
            }
            set
            {
                _selectedcommand = value;
                OnPropertyChanged("SelectedCommand");
            }
        }

        private string _outputcommand;


        [RelayCommand]
        public void Execute()
        {
            int status = -1;
            String msg = "";
            string strResult = "";

            try
            {
                status = ExecCmdResult(SelectedCommand, out strResult, out msg);
                if (status == 0)
                {
                    if (SelectedCommand.Contains("help"))
                    {
                        OutputCommand = strResult;
                    }
                    else
                    {
                        // Non-help replies are cut at the first '>', e.g. "value 5>" shows "value
                        // 5". When there is no '>', Split returns the whole string as element 0,
                        // so the reply appears unchanged.
                        OutputCommand = strResult.Split('>')[0];
                    }
                } 
                else
                {
                    OutputCommand = msg;
                }

                if (status == 0)
                {
                    CommandStatus = 1;
                }
                else
                {
                    ParentModel.CreateLogEntry(LogLevel.Error, "Failed to send command to golden device: " + msg);

                    CommandStatus = 2;
                }

            }
            catch (Exception ex)
            {
                // Any exception from the send or from handling the reply is logged and marks
                // CommandStatus as failed.
                ParentModel.CreateLogEntry(LogLevel.Error, "Exception occured at Golden Device command method: " + ex.Message);

                CommandStatus = 2;
                return;
            }
        }

        #endregion





        /// <summary>
        /// Sends a command without returning its reply. Codes: -1 without a client, 1 on Init
        /// failure, 2 when ExecCmd is non-zero, 10 on any logged exception, and 0 on success. When
        /// no session is open, it calls Disconnect afterwards, which closes the client.
        /// </summary>
        public int ExecuteCommandMethod(string cmd)
        {
            string errorMessage = "";

            
            if (engx_client == null)
            {
                return -1;
            }

            try
            {
                // Initializes and disconnects only when no persistent session is open.
                if (!xConnected && engx_client.Init(ref errorMessage, engtOption, ref certificationInfo) != 0)
                {
                    return 1;
                }
            
                if (this.ExecCmd(cmd, out errorMessage) != 0)
                {
                    if (!xConnected)
                    {
                        Disconnect();
                    }

                    return 2;
                }
                else
                {
                    if (!xConnected)
                    {
                        Disconnect();
                    }

                    return 0;
                }
            }
            catch (Exception ex)
            {
                ParentModel.CreateLogEntry(LogLevel.Error, "Exception occured at Golden Device command method: " + ex.Message);

                return 10;
            }
        }
    
    }
}
