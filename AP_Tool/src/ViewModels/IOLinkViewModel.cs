/*
 * A view model for inspecting and configuring IO-Link devices on one or more AP master modules.
 * The constructor opens the given module's SMI connection, gathers every master's devices into one
 * flat list, and refreshes each device's port configuration, status and IODD. Each command works
 * on the selected master and device. It opens that master's SMI or ENGP connection with Init,
 * reads or writes port settings, port status, ISDU parameters or data storage, and closes the
 * connection again. Results are reported through the 0/1/2 status properties, through ISDU_Data
 * text and through log entries on the selected master. The ISDU editor turns index and subindex
 * text into numbers, and s_ISDU_Type converts ISDU_Data between byte array, string and decimal
 * views through a raw byte buffer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using AP_Tool.Helper;
using AP_Tool.IOLink;
using AP_Tool.ObjectModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zallevia.CustomControls;
using Zallevia.CustomWindow;
using Zallevia.DialogService;
using SMITCP_Handling;

namespace AP_Tool.ViewModels
{
    public partial class IOLinkViewModel : ObservableObject
    {
        /// <summary>
        /// Fixed list offered through UserRoles; the role that is chosen is pushed to every device
        /// by the SelectedUserRole setter.
        /// </summary>
        private readonly List<IOLinkUserRole> userRoles = new List<IOLinkUserRole>
        {
            IOLinkUserRole.Observer,
            IOLinkUserRole.Maintenance,
            IOLinkUserRole.Specialist
        };

        /// <summary>
        /// Masters handled by this view model. The constructor gathers their devices,
        /// SelectedIOLDevice searches them, and SelectedUserRole walks them. It is empty, not null,
        /// after the parameterless constructor.
        /// </summary>
        private ObservableCollection<APModule> iOLMasterList{ get; set; }
        private APModule selectedIOLMaster;
        private IOLinkUserRole selectedUserRole;

        /// <summary>
        /// Backing field of CompleteIOLDeviceList. It stays null when the view model is built
        /// without a module.
        /// </summary>
        public MvvmHelpers.ObservableRangeCollection<IOLDevice> completeIOLDeviceList;
        private IOLDevice selectedIOLDevice;
        private bool isIOLSettingsOpen;
        /// <summary>
        /// Results of the last port-settings read, port-settings write and port-status read. Each
        /// holds 0 while its command runs, 1 after success and 2 after failure.
        /// </summary>
        private int iOLPortControlReadStatus;
        private int iOLPortControlWriteStatus;
        private int iOLPortStatusReadStatus;

        /// <summary>
        /// The three view names. The same literal strings are compared in s_ISDU_Type, ISDURead and
        /// ISDUWrite, so renaming an entry here breaks those comparisons.
        /// </summary>
        private ObservableCollection<string> _isdu_type = new ObservableCollection<string>()
        {
            "byte array",
            "string",
            "decimal"
        };
        /// <summary>
        /// Numeric index and subindex used by ISDURead, ISDUWrite and the error messages. Only the
        /// two text setters below write them, through TryParse, so text that fails to parse leaves
        /// them at 0.
        /// </summary>
        private ushort _iol_isdu_index_id;
        private byte _iol_isdu_subindex_id;
        /// <summary>
        /// Starts as "byte array", so the first read is shown as hex bytes and ISDUWrite accepts
        /// input without a view change.
        /// </summary>
        private string _s_isdu_type = "byte array";
        /// <summary>
        /// Initial index text; the constructor overwrites it right away through s_ISDUIndex.
        /// </summary>
        private string _iol_isdu_index_string = "0x0000";
        private string _iol_isdu_subindex_string = "0x00";
        private string _isdu_data = "";
        private ObservableCollection<string> _isdu_index_collection;
        private string _s_isdu_index;

        /// <summary>
        /// Bytes behind ISDU_Data. ISDURead fills it with a copy of each read, and the s_ISDU_Type
        /// setter rebuilds it from the text before switching views.
        /// </summary>
        private byte[] _isdu_data_raw;

        /// <summary>
        /// Builds a view model with no masters: the master list is empty, no connection is opened,
        /// and CompleteIOLDeviceList stays null.
        /// </summary>
        public IOLinkViewModel() : this(null, null)
        {
        }

        /// <summary>
        /// Single-module form: the module becomes both the only entry of the master list and the
        /// master to select.
        /// </summary>
        public IOLinkViewModel(APModule ap_module) : this(new List<APModule> { ap_module }, ap_module)
        {
        }

        /// <summary>
        /// ap_modules supplies the masters whose devices are shown. ap_module supplies the SMI
        /// connection opened here and the master selected at the end.
        /// </summary>
        public IOLinkViewModel(List<APModule> ap_modules, APModule ap_module)
        {
            if (ap_module != null)
            {
                try
                {
                    if (ap_module.ApNetworkModelRef != null &&
                        ap_module.ApNetworkModelRef.ParentModel != null)
                    {
                        List<ObjectModels.APIODD.IODDItem> ioddItems = new List<ObjectModels.APIODD.IODDItem>(ap_module.ApNetworkModelRef.ParentModel.IOLinkDataBaseItems);
                    }

                }
                catch
                {

                }

                // ObservableCollection copies the list's elements, so later changes to the
                // caller's list are not seen here.
                iOLMasterList = new ObservableCollection<APModule>(ap_modules);

                CompleteIOLDeviceList = new MvvmHelpers.ObservableRangeCollection<IOLDevice>();
                string error_msg;
                // The device refresh runs only if ap_module's SMI connection opens (Init returns
                // 0). If it fails, the device list stays empty and no master is selected.
                if (ap_module.ApNetworkModelRef.SMIClient.Init(false, out error_msg) == 0)
                {
                    foreach (APModule item in iOLMasterList)
                    {
                        // All masters' devices go into one flat list, holding the same objects
                        // that the loop below refreshes.
                        CompleteIOLDeviceList.AddRange(item.IOLDeviceList);
                        foreach (IOLDevice device in item.IOLDeviceList)
                        {
                            bool update_iodd = false;
                            device.UpdateSMIPortConfig();
                            // The update_iodd result is ignored here; the IODD is loaded below
                            // whenever both ids are non-zero.
                            device.UpdateSMIPortStatus(out update_iodd);

                            if (device.DeviceId != 0 && device.VendorId != 0)
                            {
                                device.UpdateIODD();
                            }
                        }
                    }
                    // Equals picks the passed module out of the list; with the single-module
                    // constructor that is the only entry.
                    SelectedIOLMaster = iOLMasterList.FirstOrDefault(e => e.Equals(ap_module));
                    // The connection opened above is closed here on the success path.
                    ap_module.ApNetworkModelRef.SMIClient.Close();
                }
            }
            else
            {
                iOLMasterList = new ObservableCollection<APModule>();
            }

            // Goes through the setter, so every device of every master receives this role.
            SelectedUserRole = IOLinkUserRole.Specialist; //set intialy to highest role

            // Fills the index picker with one "Description (0xIIII)" entry per known ISDU, e.g. id
            // 16 ends in "(0x0010)". s_ISDUIndex cuts the hex id back out of this text, so the
            // entry format and that parser must stay in step.
            IOLinkISDUIds isduHelper = new IOLinkISDUIds();

            ISDUIndexCollection = new ObservableCollection<string>();
            foreach (ISDUId isduId in isduHelper.IOLISDUs)
            {
                ISDUIndexCollection.Add(isduId.Description + " (0x" + isduId.ID.ToString("X4") + ")");
            }
            // Selecting the first entry also sets IOL_ISDUIndexString and the numeric index. With
            // an empty collection the value is null, and the index falls back to "" and 0.
            s_ISDUIndex = ISDUIndexCollection.FirstOrDefault();
        }

        /// <summary>
        /// The setter writes the role into the UserRole of each device across all masters. It does
        /// so, and notifies, only when the value actually changes.
        /// </summary>
        public IOLinkUserRole SelectedUserRole
        {
            get => selectedUserRole;
            set
            {
                if (selectedUserRole != value)
                {
                    selectedUserRole = value;
                    if (iOLMasterList != null)
                    {
                        foreach (APModule ioll in this.iOLMasterList)
                        {
                            foreach (IOLDevice iol_dev in ioll.IOLDeviceList)
                            {
                                iol_dev.UserRole = selectedUserRole;
                            }
                        }
                    }
                OnPropertyChanged(nameof(SelectedUserRole));
                }
            }
        }

        public List<IOLinkUserRole> UserRoles => userRoles;

        /// <summary>
        /// Every command reaches its connection through SMIClient or ENGPClient, which are null
        /// while no master is selected. Each change recomputes the new master's image port offset
        /// from its ModuleCode.
        /// </summary>
        public APModule SelectedIOLMaster
        {
            get => this.selectedIOLMaster;
            set
            {
                if (this.selectedIOLMaster != value)
                {
                    this.selectedIOLMaster = value;
                    if (this.selectedIOLMaster != null)
                    {
                        this.selectedIOLMaster.ImageIOLPortOffset = APHelpers.GetIOLImagePortOffset(this.selectedIOLMaster.ModuleCode);
                    }
                    OnPropertyChanged(nameof(SelectedIOLMaster));
                }
            }
        }

        public ObservableCollection<APModule> IOLMasterList => this.iOLMasterList;

        /// <summary>
        /// Both clients are resolved from the selected master on every access, so switching the
        /// master switches the connection used by the next command.
        /// </summary>
        private SMIClient SMIClient => SelectedIOLMaster?.ApNetworkModelRef?.SMIClient;
        private ENGPv2_Handling.ENG_Interface ENGPClient => SelectedIOLMaster?.ApNetworkModelRef?.ENGPClient;

        public MvvmHelpers.ObservableRangeCollection<IOLDevice> CompleteIOLDeviceList
        {
            get => completeIOLDeviceList;
            set
            {
                this.completeIOLDeviceList = value;
                this.OnPropertyChanged(nameof(CompleteIOLDeviceList));
            }
        }


        /// <summary>
        /// If no master is selected, or the device belongs to another master, all masters are
        /// searched and the one whose IOLDeviceList contains the device is selected. This keeps
        /// master and device consistent for the commands. If no master contains it, the master
        /// stays as it was.
        /// </summary>
        public IOLDevice SelectedIOLDevice
        {
            get => this.selectedIOLDevice;
            set
            {
                if (this.selectedIOLDevice != value)
                {
                    this.selectedIOLDevice = value;

                    /* SelectedIOLMaster is not set (e.g. because the master did not appear before startup) */
                    if (this.SelectedIOLMaster == null || (this.selectedIOLDevice != null && !this.selectedIOLDevice.APModuleRef.Equals(this.SelectedIOLMaster)))
                    {
                        foreach (APModule m in this.iOLMasterList)
                        {
                            int index = m.IOLDeviceList.IndexOf(this.selectedIOLDevice);
                            if (index != -1)
                            {
                                this.SelectedIOLMaster = m;
                                break;
                            }
                        }
                    }
                    this.OnPropertyChanged(nameof(SelectedIOLDevice));
                }
            }
        }

        /// <summary>
        /// Toggled by the IOLSettings command; the equality check skips the notification when the
        /// value is unchanged.
        /// </summary>
        public bool IsIOLSettingsOpen
        {
            get => isIOLSettingsOpen;
            set
            {
                if (object.Equals(value, isIOLSettingsOpen))
                    return;

                isIOLSettingsOpen = value;
                this.OnPropertyChanged(nameof(IsIOLSettingsOpen));
            }
        }

        /// <summary>
        /// These status setters notify even when the value is unchanged, so resetting to 0 at the
        /// start of a command always raises an event.
        /// </summary>
        public int IOLPortControlReadStatus
        {
            get => this.iOLPortControlReadStatus;
            set
            {
                this.iOLPortControlReadStatus = value;
                this.OnPropertyChanged(nameof(IOLPortControlReadStatus));
            }
        }

        public int IOLPortControlWriteStatus
        {
            get => this.iOLPortControlWriteStatus;
            set
            {
                this.iOLPortControlWriteStatus = value;
                this.OnPropertyChanged(nameof(IOLPortControlWriteStatus));
            }
        }

        public int IOLPortStatusReadStatus
        {
            get => this.iOLPortStatusReadStatus;
            set
            {
                this.iOLPortStatusReadStatus = value;
                this.OnPropertyChanged(nameof(IOLPortStatusReadStatus));
            }
        }

        /// <summary>
        /// Accepts "0x"-prefixed hex or plain decimal, so "0x0010" and "16" both give index 16. The
        /// text is stored as typed even when parsing fails. A failed parse, including a value above
        /// 65535, leaves the numeric index at 0. A null value throws at StartsWith.
        /// </summary>
        public string IOL_ISDUIndexString
        {
            get => this._iol_isdu_index_string;
            set
            {
                if (value.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
                {
                    UInt16.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out this._iol_isdu_index_id);
                    this._iol_isdu_index_string = value;
                }
                else
                {
                    UInt16.TryParse(value, out this._iol_isdu_index_id);
                    this._iol_isdu_index_string = value;
                }
                this.OnPropertyChanged(nameof(IOL_ISDUIndexString));
            }
        }

        /// <summary>
        /// Same rules as the index text, but for a byte: "0x1F" and "31" both give 31, and anything
        /// above 255 gives 0.
        /// </summary>
        public string IOL_ISDUSubIndexString
        {
            get => this._iol_isdu_subindex_string;
            set
            {
                if (value.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
                {
                    Byte.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out this._iol_isdu_subindex_id);
                    this._iol_isdu_subindex_string = value;
                }
                else
                {
                    Byte.TryParse(value, out this._iol_isdu_subindex_id);
                    this._iol_isdu_subindex_string = value;
                }
                this.OnPropertyChanged(nameof(IOL_ISDUSubIndexString));
            }
        }

        /// <summary>
        /// Entries built in the constructor, one per known ISDU.
        /// </summary>
        public ObservableCollection<string> ISDUIndexCollection
        {
            get => this._isdu_index_collection;
            set
            {
                this._isdu_index_collection = value;
                this.OnPropertyChanged(nameof(ISDUIndexCollection));
            }
        }

        /// <summary>
        /// The hex part inside the last parentheses becomes IOL_ISDUIndexString, e.g. "Name
        /// (0x0012)" gives "0x0012" and so index 18. A null value makes Split throw; the catch then
        /// sets the text to "", which parses to 0. No notification is raised for this property
        /// itself.
        /// </summary>
        public string s_ISDUIndex
        {
            get => this._s_isdu_index;
            set
            {
                try
                {
                    this._s_isdu_index = value;
                    this.IOL_ISDUIndexString = this._s_isdu_index.Split('(').Last().TrimEnd(')', ' ');
                }
                catch
                {
                    this.IOL_ISDUIndexString = "";
                }
            }
        }

        /// <summary>
        /// RelayCommand generates a bindable command property named after the method plus
        /// "Command", here IOLSettingsCommand; the same holds for each command method below.
        /// </summary>
        [RelayCommand]
        private void IOLSettings()
        {
            IsIOLSettingsOpen = !IsIOLSettingsOpen;
        }

        /// <summary>
        /// Refreshes identity data of the selected device over SMI. Only a device in OPERATE or
        /// PREOPERATE is queried; in other states nothing is read. A text field that fails to read
        /// shows "n/a". HWIDKey and Bootmodestatus keep their old values on failure or when no data
        /// comes back.
        /// </summary>
        [RelayCommand]
        private void RefreshIOLDeviceInfo()
        {
            string error_msg = "";
            byte[] output_data = null;

            try
            {
                if (this.SelectedIOLDevice == null)
                    return;

                // With no master selected SMIClient is null, so this line throws into the catch
                // and the whole refresh is skipped.
                if (this.SMIClient.Init(false, out error_msg) != 0)
                {
                    this.ISDU_Data = "Read failed. No connection available.";
                    CreateLogEntry(LogLevel.Error, $"Failed to connect to SMI master: {error_msg}");
                    return;
                }

                // A failed direct parameter page read is only logged; DPPage keeps its old value
                // and the ISDU reads below still run.
                SMITCP_Handling.Direct_Parameter_Page direct_parameter_page = new SMITCP_Handling.Direct_Parameter_Page();

                if (SelectedIOLDevice.Status == IOLPortStatus.OPERATE ||
                    SelectedIOLDevice.Status == IOLPortStatus.PREOPERATE)
                {
                    if (this.SMIClient.ReadDirectParameterPage((uint)this.SelectedIOLMaster.APIndex, (byte)SelectedIOLDevice.Port, ref direct_parameter_page, ref error_msg) != 0)
                    {
                        CreateLogEntry(LogLevel.Error, $"Failed to read direct parameter page of APModule/IOLDevice: {this.SelectedIOLMaster.APIndex}/{this.SelectedIOLDevice.Port}.{error_msg}");
                    }
                    else
                    {
                        SelectedIOLDevice.DPPage = direct_parameter_page;
                    }

                    // output_data is refilled by every read. Each answer is decoded as UTF-8, and
                    // Trim drops NUL characters at both ends, e.g. "AB\0\0" becomes "AB".
                    if (this.SMIClient.ReadISDU((uint)this.SelectedIOLMaster.APIndex, (byte)this.SelectedIOLDevice.Port, 16, 0, ref output_data, ref error_msg) == 0)
                    {
                        SelectedIOLDevice.VendorName = Encoding.UTF8.GetString(output_data).Trim('\0');
                    }
                    else
                    {
                        SelectedIOLDevice.VendorName = "n/a";
                    }

                    if (this.SMIClient.ReadISDU((uint)this.SelectedIOLMaster.APIndex, (byte)this.SelectedIOLDevice.Port, 18, 0, ref output_data, ref error_msg) == 0)
                    {
                        SelectedIOLDevice.ProductName = Encoding.UTF8.GetString(output_data).Trim('\0');
                    }
                    else
                    {
                        SelectedIOLDevice.ProductName = "n/a";
                    }

                    if (this.SMIClient.ReadISDU((uint)this.SelectedIOLMaster.APIndex, (byte)this.SelectedIOLDevice.Port, 21, 0, ref output_data, ref error_msg) == 0)
                    {
                        SelectedIOLDevice.SerialNumber = Encoding.UTF8.GetString(output_data).Trim('\0');
                    }
                    else
                    {
                        SelectedIOLDevice.SerialNumber = "n/a";
                    }

                    if (this.SMIClient.ReadISDU((uint)this.SelectedIOLMaster.APIndex, (byte)this.SelectedIOLDevice.Port, 22, 0, ref output_data, ref error_msg) == 0)
                    {
                        SelectedIOLDevice.HWRevision = Encoding.UTF8.GetString(output_data).Trim('\0');
                    }
                    else
                    {
                        SelectedIOLDevice.HWRevision = "n/a";
                    }

                    if (this.SMIClient.ReadISDU((uint)this.SelectedIOLMaster.APIndex, (byte)this.SelectedIOLDevice.Port, 23, 0, ref output_data, ref error_msg) == 0)
                    {
                        SelectedIOLDevice.FWRevision = Encoding.UTF8.GetString(output_data).Trim('\0');
                    }
                    else
                    {
                        SelectedIOLDevice.FWRevision = "n/a";
                    }

                    // This read and the next update their property only when the call succeeds and
                    // at least one byte came back.
                    if (this.SMIClient.ReadISDU((uint)this.SelectedIOLMaster.APIndex, (byte)this.SelectedIOLDevice.Port, 0x43BE, 0x00, ref output_data, ref error_msg) == 0)
                    {
                        if (output_data != null && output_data.Length >= 1)
                        {
                            SelectedIOLDevice.HWIDKey = Encoding.UTF8.GetString(output_data).Trim('\0');
                        }
                    }

                    if (this.SMIClient.ReadISDU((uint)this.SelectedIOLMaster.APIndex, (byte)this.SelectedIOLDevice.Port, 0x43BF, 0x00, ref output_data, ref error_msg) == 0)
                    {
                        if (output_data != null && output_data.Length >= 1)
                        {
                            // Only the first byte is used, cast directly to BootmodestatusType.
                            SelectedIOLDevice.Bootmodestatus = (BootmodestatusType)output_data[0];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // Close is called only when the client exists and reports an open connection.
            if (this.SMIClient != null && this.SMIClient.Connected())
                this.SMIClient.Close();
        }

        /// <summary>
        /// Reads the selected device's extended port status over ENGP as AP parameter 20777. The
        /// read happens only when the module's SWRevision is non-empty and
        /// GenHelpers.IsVersionEqualLater accepts it against "v1.5.5"; otherwise the connection is
        /// opened and closed without a read.
        /// </summary>
        [RelayCommand]
        private void RefreshIOLPortInfo()
        {
            if (this.ENGPClient == null)
                return;

            string error_msg = "";
            byte[] output_data = null;
            ENGPv2_Handling.CertificationInfo certificationInfo = default;

            try
            {
                if (this.SelectedIOLDevice == null)
                    return;

                // The ENGTOption comes from the device's own network, reached through APModuleRef
                // rather than through SelectedIOLMaster.
                if (this.ENGPClient.Init(false, ref error_msg, SelectedIOLDevice.APModuleRef.ApNetworkModelRef.ENGTOption, ref certificationInfo) != 0)
                {
                    CreateLogEntry(LogLevel.Error, $"Failed to connect to USB adapter/AP master: {error_msg}");
                    return;
                }

                if (SelectedIOLDevice.APModuleRef.SWRevision != "" &&
                    GenHelpers.IsVersionEqualLater(SelectedIOLDevice.APModuleRef.SWRevision, "v1.5.5"))
                {

                    // The instance argument is the zero-based port, so device port 1 is sent as
                    // instance 0.
                    if (this.ENGPClient.ReadAPParameter(SelectedIOLMaster.APIndex, 20777, (ushort)(SelectedIOLDevice.Port - 1), ref output_data, ref error_msg) != 0)
                    {
                        CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20777 at module with index '{SelectedIOLMaster.APIndex}': {error_msg}");
                    }
                    else
                    {
                        // Bytes 0 to 6 and 8 to 11 are single values, and byte 7 is skipped.
                        // BitConverter reads 32-bit words in host order at offsets 12, 16 and so
                        // on up to 40. At least 28 bytes are needed to read the first four words.
                        if (output_data != null && output_data.Count() >= 28)
                        {
                            // A 44-byte answer supplies all eight words. A 28 to 43 byte answer
                            // gives four words, a fifth only if 32 bytes arrived, and zeros for
                            // the rest. For example, 30 bytes gives the words at 12, 16, 20 and
                            // 24, then four zeros.
                            if (output_data.Count() >= 44)
                            {
                                SelectedIOLDevice.PortStatusExt = new IOLPortStatusExtended(output_data[0], output_data[1],
                                    output_data[2], output_data[3], output_data[4], output_data[5], output_data[6],
                                    output_data[8], output_data[9], output_data[10], output_data[11],
                                    BitConverter.ToUInt32(output_data, 12), BitConverter.ToUInt32(output_data, 16), BitConverter.ToUInt32(output_data, 20),
                                    BitConverter.ToUInt32(output_data, 24), BitConverter.ToUInt32(output_data, 28), BitConverter.ToUInt32(output_data, 32),
                                    BitConverter.ToUInt32(output_data, 36), BitConverter.ToUInt32(output_data, 40)
                                    );
                            }
                            else
                            {
                                SelectedIOLDevice.PortStatusExt = new IOLPortStatusExtended(output_data[0], output_data[1],
                                    output_data[2], output_data[3], output_data[4], output_data[5], output_data[6],
                                    output_data[8], output_data[9], output_data[10], output_data[11],
                                    BitConverter.ToUInt32(output_data, 12), BitConverter.ToUInt32(output_data, 16), BitConverter.ToUInt32(output_data, 20),
                                    BitConverter.ToUInt32(output_data, 24), 
                                    output_data.Count() >= 32 ? BitConverter.ToUInt32(output_data, 28) : 0, 0, 0, 0
                                    );
                            }

                        }
                        else
                        {
                            CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20777. Output Data Length is < 28. Check module or ENGP implemenation.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            this.ENGPClient.Close();
        }

        /// <summary>
        /// Writes the Target* settings of the selected device as its SMI port configuration.
        /// IOLPortControlWriteStatus goes to 0 at the start. It becomes 1 on success and 2 on a
        /// connection, write or exception failure, and stays 0 if no master or device is selected.
        /// </summary>
        [RelayCommand]
        private void WriteIOLPortSettings()
        {
            this.IOLPortControlWriteStatus = 0;

            if (this.SMIClient == null)
                return;

            string error_msg = "";

            try
            {
                if (this.SelectedIOLDevice == null)
                    return;

                if (this.SMIClient.Init(false, out error_msg) != 0)
                {
                    this.IOLPortControlWriteStatus = 2;
                    CreateLogEntry(LogLevel.Error, $"Failed to connect to SMI master: {error_msg}");
                    return;
                }
                // The struct is filled field by field without initialisation, and C# refuses to
                // pass it on until every field is assigned. Any field added to
                // SMI_Standard_Port_Configuration must therefore be set here too.
                SMI_Standard_Port_Configuration port_configuration;
                port_configuration.PortMode = (byte)SelectedIOLDevice.TargetMode;
                port_configuration.ValidationBackup = (byte)SelectedIOLDevice.TargetValidationBackup;
                port_configuration.IQBehavior = (byte)SelectedIOLDevice.TargetIQBehavior;
                // When no cycle time is selected, raw value 0 is written.
                if (SelectedIOLDevice.TargetCycleTime != null)
                {
                    port_configuration.PortCycleTime = SelectedIOLDevice.TargetCycleTime.RawValue;
                }
                else
                {
                    port_configuration.PortCycleTime = 0x00;
                }
                // Vendor and device ids pass through GenericHelpers.SwapBytes here and again when
                // read back, so both directions apply the same conversion.
                port_configuration.VendorID = GenericHelpers.SwapBytes(SelectedIOLDevice.TargetVendorID);
                port_configuration.DeviceID = GenericHelpers.SwapBytes(SelectedIOLDevice.TargetDeviceID);

                if (this.SMIClient.WritePortConfiguration((uint)this.SelectedIOLMaster.APIndex, (byte)this.SelectedIOLDevice.Port, port_configuration, ref error_msg) != 0)
                {
                    CreateLogEntry(LogLevel.Error, $"Failed to write port configuration at module with index '{this.SelectedIOLMaster.APIndex}': {error_msg}");
                    this.IOLPortControlWriteStatus = 2;
                }
                else
                {
                    // A successful read also sets ConfigurationStatus, so this flag does not tell
                    // a write from a read.
                    this.SelectedIOLDevice.ConfigurationStatus = true;
                    this.IOLPortControlWriteStatus = 1;
                }
            }
            catch (Exception ex)
            {
                this.IOLPortControlWriteStatus = 2;
            }
            if (this.SMIClient != null && this.SMIClient.Connected())
                this.SMIClient.Close();
        }

        /// <summary>
        /// Reads the port configuration back into the Target* properties, the reverse of
        /// WriteIOLPortSettings. IOLPortControlReadStatus follows the same 0/1/2 pattern.
        /// </summary>
        [RelayCommand]
        private void ReadIOLPortSettings()
        {
            this.IOLPortControlReadStatus = 0;

            if (this.SMIClient == null)
                return;

            string error_msg = "";

            try
            {
                SMI_Standard_Port_Configuration port_configuration = default;

                if (this.SelectedIOLDevice == null)
                    return;

                if (this.SMIClient.Init(false, out error_msg) != 0)
                {
                    this.CreateLogEntry(LogLevel.Error, $"Failed to connect to SMI master: {error_msg}");
                    this.IOLPortControlReadStatus = 2;
                    return;
                }
                if (this.SMIClient.ReadPortConfiguration((uint)this.SelectedIOLMaster.APIndex, (byte)this.SelectedIOLDevice.Port, ref port_configuration, ref error_msg) != 0)
                {
                    this.CreateLogEntry(LogLevel.Error, $"Failed to read port configuration at module with index '{this.SelectedIOLMaster.APIndex}': {error_msg}");
                    this.IOLPortControlReadStatus = 2;
                }
                else
                {
                    SelectedIOLDevice.TargetMode = ((IOLPortMode)port_configuration.PortMode);
                    SelectedIOLDevice.TargetValidationBackup = ((IOLValidationBackup)port_configuration.ValidationBackup);
                    SelectedIOLDevice.TargetIQBehavior = ((IQBehavior)port_configuration.IQBehavior);
                    // Checks the top two bits of the raw cycle time. 0xC0 and above shifts to 3
                    // and is only logged, leaving TargetCycleTime unchanged; 0x42 shifts to 1 and
                    // passes.
                    if (((int)(port_configuration.PortCycleTime >> 6)) != 0x03)
                    {
                        // If no entry in CyleTimeCollection has this RawValue, TargetCycleTime
                        // becomes null, and a later write sends it as 0.
                        SelectedIOLDevice.TargetCycleTime = SelectedIOLDevice.CyleTimeCollection.FirstOrDefault(e => e.RawValue == port_configuration.PortCycleTime);
                    }
                    else
                    {
                        this.CreateLogEntry(LogLevel.Error, String.Format("Port configuration contains invalid value for Port Cycle Time (Raw value=0x{0}) at module with index {1}/{2}", port_configuration.PortCycleTime, this.SelectedIOLMaster.APIndex, this.SelectedIOLDevice.Port));
                    }
                    SelectedIOLDevice.TargetVendorID = GenericHelpers.SwapBytes(port_configuration.VendorID);
                    SelectedIOLDevice.TargetDeviceID = GenericHelpers.SwapBytes(port_configuration.DeviceID);
                    this.SelectedIOLDevice.ConfigurationStatus = true;
                    this.IOLPortControlReadStatus = 1;
                }
            }
            catch (Exception ex)
            {
                this.IOLPortControlReadStatus = 2;
            }
            if (this.SMIClient != null && this.SMIClient.Connected())
                this.SMIClient.Close();
        }

        /// <summary>
        /// Refreshes the port status through the device itself, not through the view model's
        /// SMIClient. A non-zero result gives status 2. If the device reports that its IODD needs
        /// updating, the IODD is reloaded before status 1 is set.
        /// </summary>
        [RelayCommand]
        private void ReadIOLPortStatus()
        {
            bool update_iodd = false;
            this.IOLPortStatusReadStatus = 0;

            if (this.SelectedIOLDevice == null)
                return;

            if (this.SelectedIOLDevice.UpdateSMIPortStatus(out update_iodd) != 0)
            {
                this.IOLPortStatusReadStatus = 2;
                return;
            }
            if (update_iodd)
            {
                this.SelectedIOLDevice.UpdateIODD();
            }
            this.IOLPortStatusReadStatus = 1;
        }

        /// <summary>
        /// Reads the ISDU at the parsed index and subindex and shows it in the current view. Port 0
        /// is used when no device is selected.
        /// </summary>
        [RelayCommand]
        private void ISDURead()
        {
            byte[] output_data = null;
            string error_msg = "";

            try
            {
                if (this.SMIClient.Init(false, out error_msg) != 0)
                {
                    this.ISDU_Data = "Read failed. No connection available.";
                    this.CreateLogEntry(LogLevel.Error, $"Failed to connect to SMI master: {error_msg}");
                    return;
                }
                if (this.SMIClient.ReadISDU((uint)this.SelectedIOLMaster.APIndex, this.SelectedIOLDevice == null ? (byte)0 : (byte)this.SelectedIOLDevice.Port, this._iol_isdu_index_id, this._iol_isdu_subindex_id, ref output_data, ref error_msg) != 0)
                {
                    this.SMIClient.Close();
                    this.ISDU_Data = "Read failed. See log for further informations.";
                    this.CreateLogEntry(LogLevel.Error, $"Failed to read ISDU Index/Subindex {this._iol_isdu_index_id}/{this._iol_isdu_subindex_id} : {error_msg}");
                    return;
                }

                // Blocks the calling thread for one second before the data is formatted.
                Thread.Sleep(1000);
                if (output_data != null)
                {
                    // The answer is copied into a new array assigned to ISDUDataRaw, which raises
                    // its notification.
                    ISDUDataRaw = new byte[output_data.Length];
                    Array.Copy(output_data, ISDUDataRaw, output_data.Length);

                    // The decimal view has two lines, value then hex, built by BitConverter in
                    // host byte order. On a little-endian host, bytes 0x34 0x12 give
                    // "4660\n0x1234". Only lengths 1, 2, 4 and 8 convert; any other length shows a
                    // message instead.
                    switch (this.s_ISDU_Type)
                    {
                        case "decimal":
                            try
                            {
                                switch (output_data.Length)
                                {
                                    case 1:
                                        ISDU_Data = output_data[0].ToString() + "\n0x" + output_data[0].ToString("X2");
                                        break;
                                    case 2:
                                        ISDU_Data = BitConverter.ToUInt16(output_data, 0).ToString() + "\n0x" + BitConverter.ToUInt16(output_data, 0).ToString("X4");
                                        break;
                                    case 4:
                                        ISDU_Data = BitConverter.ToUInt32(output_data, 0).ToString() + "\n0x" + BitConverter.ToUInt32(output_data, 0).ToString("X8");
                                        break;
                                    case 8:
                                        ISDU_Data = BitConverter.ToUInt64(output_data, 0).ToString() + "\n0x" + BitConverter.ToUInt64(output_data, 0).ToString("X16");
                                        break;
                                    default:
                                        ISDU_Data = "Length of " + output_data.Length.ToString() + " not supported for decimal view.";
                                        break;
                                }
                            }
                            catch (Exception ex)
                            {
                                ISDU_Data = "Conversion failure.";
                                CreateLogEntry(LogLevel.Error, $"Failed to convert to decimal: {ex.Message}");
                            }
                            break;
                        // Trailing NULs are dropped, and ASCII decoding turns bytes above 127 into
                        // '?'.
                        case "string":
                            ISDU_Data = new ASCIIEncoding().GetString(output_data).TrimEnd('\0');
                            break;
                        // This is the format ISDUWrite parses back: lowercase "0x" tokens
                        // separated by single spaces, e.g. "0x0a 0xff".
                        default:
                            StringBuilder sb = new StringBuilder(output_data.Length * 2);

                            foreach (byte b in output_data)
                            {
                                sb.AppendFormat("0x{0:x2} ", b);
                            }
                            ISDU_Data = sb.ToString().TrimEnd();
                            break;
                    }
                }
            }
            catch { }

            if (this.SMIClient != null && this.SMIClient.Connected())
                this.SMIClient.Close();
        }

        /// <summary>
        /// Writes ISDU_Data to the parsed index and subindex. Only the byte array view is accepted;
        /// other views log a hint and close the connection without writing.
        /// </summary>
        [RelayCommand]
        private void ISDUWrite()
        {
            string error_msg = "";
            byte[] inputBytes = null;

            if (this.SMIClient == null)
                return;

            if (this.SMIClient.Init(false, out error_msg) != 0)
            {
                this.ISDU_Data = "Write failed. No connection available.";
                this.CreateLogEntry(LogLevel.Error, $"Failed to connect to SMI master: {error_msg}");
                return;
            }

            if (s_ISDU_Type == "byte array")
            {
                try
                {
                    // Each space-separated token must have at least four characters, and the two
                    // after the first two are read as hex, so "0x1f" gives 31. A shorter token, or
                    // the empty token a double space produces, throws and reports a conversion
                    // failure. Since two hex digits are at most 0xFF, the cast to byte cannot
                    // overflow.
                    string[] hexValues = ISDU_Data.TrimEnd().Split(' ');
                    inputBytes = new byte[hexValues.Length];
                    for (int i = 0; i < hexValues.Length; i++)
                    {
                        inputBytes[i] = (byte)Convert.ToInt16(hexValues[i].Substring(2, 2), 16);
                    }
                }
                catch (Exception ex)
                {
                    this.ISDU_Data = "Write failed. Failed to convert byte array.";
                    this.CreateLogEntry(LogLevel.Error, $"Failed to convert byte array: {ex.Message}");
                    this.ISDU_Data = "Conversion failed. Please provide byte array with format '0xAA 0xBB 0xCC ...'.";
                    if (this.SMIClient != null && this.SMIClient.Connected())
                        this.SMIClient.Close();
                    return;
                }
            }
            else
            {
                this.ISDU_Data = "Write failed. Please user byte array for write access.";
                this.CreateLogEntry(LogLevel.Info, $"Please provide data of type byte array for parameter write access.");
                if (this.SMIClient != null && this.SMIClient.Connected())
                    this.SMIClient.Close();
                return;
            }

            // A successful write leaves ISDU_Data as it was; only a failure replaces it with a
            // message.
            if (this.SMIClient.WriteISDU((uint)this.SelectedIOLMaster.APIndex, this.SelectedIOLDevice == null ? (byte)0 : (byte)this.SelectedIOLDevice.Port, this._iol_isdu_index_id, this._iol_isdu_subindex_id, inputBytes, ref error_msg) != 0)
            {
                this.ISDU_Data = "Write failed.";
                this.CreateLogEntry(LogLevel.Error, $"Failed to write ISDU Index/Subindex {this._iol_isdu_index_id}/{this._iol_isdu_subindex_id} : {error_msg}");
            }
            if (this.SMIClient != null && this.SMIClient.Connected())
                this.SMIClient.Close();
        }

        /// <summary>
        /// The s_ISDU_Type setter writes the backing field directly, so its conversions raise no
        /// notification for this property.
        /// </summary>
        public byte[] ISDUDataRaw
        {
            get => this._isdu_data_raw;
            set
            {
                this._isdu_data_raw = value;
                this.OnPropertyChanged(nameof(ISDUDataRaw));
            }
        }

        /// <summary>
        /// Reads ISDU index 0x4009 and saves it as ds_module_&lt;APIndex&gt;_port_&lt;Port&gt;.ds
        /// in an AP_Tool\IOL folder under the temp path, created first if needed. Module 2, port 3
        /// gives ds_module_2_port_3.ds, and an existing file is overwritten.
        /// </summary>
        [RelayCommand]
        private void DataStorageSave()
        {

            if (!Directory.Exists(Path.GetTempPath() + @"AP_Tool\IOL\"))
            {
                Directory.CreateDirectory(Path.GetTempPath() + @"AP_Tool\IOL\");
            }

            // Path.GetTempPath ends with a directory separator, so plain concatenation forms the
            // path. It is built from SelectedIOLMaster and SelectedIOLDevice before any connection
            // is opened.
            string file_path_name = Path.GetTempPath() + @"AP_Tool\IOL\ds_module_" + this.SelectedIOLMaster.APIndex + "_port_" + this.SelectedIOLDevice.Port + ".ds";

            string error_msg = "";
            byte[] output_data = null;

            try
            {
                if (this.SMIClient.Init(false, out error_msg) != 0)
                {
                    this.ISDU_Data = "Read failed. No connection available.";
                    this.CreateLogEntry(LogLevel.Error, $"Failed to connect to SMI master: {error_msg}");
                    return;
                }
                // Port position gets 0 and subindex position gets the device port. DataStorageLoad
                // uses the same argument order, so a saved file goes back to the same place.
                if (this.SMIClient.ReadISDU((uint)this.SelectedIOLMaster.APIndex,  0, 0x4009, (byte)this.SelectedIOLDevice.Port, ref output_data, ref error_msg) != 0)
                {
                    if (this.SMIClient != null && this.SMIClient.Connected())
                        this.SMIClient.Close();
                    this.ISDU_Data = "Read failed. See log for further informations.";
                    this.CreateLogEntry(LogLevel.Error, $"Failed to read ISDU Index/Subindex 0x4009/{this.SelectedIOLDevice.Port} : {error_msg}");
                    return;
                }
                File.WriteAllBytes(file_path_name, output_data);

                CreateLogEntry(LogLevel.Info, $"Saved data storage to file: {file_path_name}");
            }
            catch { }
            if (this.SMIClient != null && this.SMIClient.Connected())
                this.SMIClient.Close();
        }

        /// <summary>
        /// Lets the user pick a .ds file and writes its whole content to ISDU index 0x4009 with the
        /// same arguments as the save. The dialog starts in the IOL folder used by DataStorageSave
        /// when it exists. Cancelling ends the command before any connection is opened.
        /// </summary>
        [RelayCommand]
        private void DataStorageLoad()
        {
            string file_path_name = "";

            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Title = "Select file for data storage upload...";
            openFileDialog.DefaultExt = "Data storage files|*.ds";
            openFileDialog.InitialDirectory = Directory.Exists(Path.GetTempPath() + @"AP_Tool\IOL\") ? Path.GetTempPath() + @"AP_Tool\IOL\" : Path.GetTempPath() + @"AP_Tool\";
            openFileDialog.Filter = openFileDialog.DefaultExt;

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                file_path_name = openFileDialog.FileName;
            }
            else
            {
                return;
            }

            // The file is read before the try, so an exception here leaves this method.
            byte[] inputBytes = File.ReadAllBytes(file_path_name);


            string error_msg = "";
            try
            {
                if (this.SMIClient.Init(false, out error_msg) != 0)
                {
                    this.ISDU_Data = "Read failed. No connection available.";
                    this.CreateLogEntry(LogLevel.Error, $"Failed to connect to SMI master: {error_msg}");
                    return;
                }
                // Success shows no message; only a failure sets ISDU_Data and logs.
                if (this.SMIClient.WriteISDU((uint)this.SelectedIOLMaster.APIndex, 0, 0x4009, (byte)this.SelectedIOLDevice.Port, inputBytes, ref error_msg) != 0)
                {
                    if (this.SMIClient != null && this.SMIClient.Connected())
                        this.SMIClient.Close();
                    this.ISDU_Data = "Write failed. See log for further informations.";
                    this.CreateLogEntry(LogLevel.Error, $"Failed to write ISDU Index/Subindex 0x4009/{this.SelectedIOLDevice.Port} : {error_msg}");
                    return;
                }
            }
            catch { }
            if (this.SMIClient != null && this.SMIClient.Connected())
                this.SMIClient.Close();

        }

        /// <summary>
        /// Choices for the view picker, taken from _isdu_type.
        /// </summary>
        public ObservableCollection<string> ISDU_Type
        {
            get => this._isdu_type;
        }


        /// <summary>
        /// Converts the current ISDU_Data from the old view into the new one through the raw
        /// buffer; the switch is on the stored old value. Choosing the view already shown only
        /// rebuilds the raw buffer. The stored value is updated afterwards even when the conversion
        /// failed and was logged.
        /// </summary>
        public string s_ISDU_Type
        {
            get => this._s_isdu_type;
            set
            {

                switch (this._s_isdu_type)
                {
                    case "byte array":
                        try
                        {
                            // Every "0x" and space is removed, and the hex digits go to
                            // GenericHelpers.StringToByteArray, so "0x41 0x42" becomes "4142".
                            this._isdu_data_raw = GenericHelpers.StringToByteArray(ISDU_Data.Replace("0x", "").Replace(" ", ""));

                            // If any byte is above 127, ISDU_Data is emptied and the buffer set to
                            // null. The UTF-8 decoding that follows then throws, and the catch
                            // logs the error.
                            if (value == "string")
                            {
                                foreach (byte b in this._isdu_data_raw)
                                {
                                    if (b > 127)
                                    {
                                        this.ISDU_Data = "";
                                        this._isdu_data_raw = null;
                                        break;
                                    }
                                }

                                this.ISDU_Data = Encoding.UTF8.GetString(this._isdu_data_raw).TrimEnd('\0');
                            }
                            else if (value == "decimal")
                            {
                                // Unsupported lengths clear the text here, while ISDURead shows a
                                // message for them instead.
                                switch (this._isdu_data_raw.Length)
                                {
                                    case 1:
                                        this.ISDU_Data = this._isdu_data_raw[0].ToString() + "\n0x" + this._isdu_data_raw[0].ToString("X2");
                                        break;
                                    case 2:
                                        this.ISDU_Data = BitConverter.ToUInt16(this._isdu_data_raw, 0).ToString() + "\n0x" + BitConverter.ToUInt16(this._isdu_data_raw, 0).ToString("X4");
                                        break;
                                    case 4:
                                        this.ISDU_Data = BitConverter.ToUInt32(this._isdu_data_raw, 0).ToString() + "\n0x" + BitConverter.ToUInt32(this._isdu_data_raw, 0).ToString("X8");
                                        break;
                                    case 8:
                                        this.ISDU_Data = BitConverter.ToUInt64(this._isdu_data_raw, 0).ToString() + "\n0x" + BitConverter.ToUInt64(this._isdu_data_raw, 0).ToString("X16");
                                        break;
                                    default:
                                        this.ISDU_Data = "";
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            this.CreateLogEntry(LogLevel.Error, "Failed to convert data: " + ex.Message);
                        }
                        break;

                    case "string":
                        try
                        {
                            // A NUL is appended before encoding, so "A" becomes 0x41 0x00. The
                            // byte view shows this as "0x41 0x00", and on a little-endian host the
                            // decimal view shows "65\n0x0041".
                            this._isdu_data_raw = Encoding.UTF8.GetBytes(this.ISDU_Data + "\0");

                            if (value == "byte array")
                            {
                                StringBuilder sb = new StringBuilder(this._isdu_data_raw.Length * 2);

                                foreach (byte b in this._isdu_data_raw)
                                {
                                    sb.AppendFormat("0x{0:x2} ", b);
                                }
                                this.ISDU_Data = sb.ToString().TrimEnd();

                            }
                            else if (value == "decimal")
                            {
                                switch (this._isdu_data_raw.Length)
                                {
                                    case 1:
                                        this.ISDU_Data = this._isdu_data_raw[0].ToString() + "\n0x" + this._isdu_data_raw[0].ToString("X2");
                                        break;
                                    case 2:
                                        this.ISDU_Data = BitConverter.ToUInt16(this._isdu_data_raw, 0).ToString() + "\n0x" + BitConverter.ToUInt16(this._isdu_data_raw, 0).ToString("X4");
                                        break;
                                    case 4:
                                        this.ISDU_Data = BitConverter.ToUInt32(this._isdu_data_raw, 0).ToString() + "\n0x" + BitConverter.ToUInt32(this._isdu_data_raw, 0).ToString("X8");
                                        break;
                                    case 8:
                                        this.ISDU_Data = BitConverter.ToUInt64(this._isdu_data_raw, 0).ToString() + "\n0x" + BitConverter.ToUInt64(this._isdu_data_raw, 0).ToString("X16");
                                        break;
                                    default:
                                        this.ISDU_Data = "";
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            this.CreateLogEntry(LogLevel.Error, "Failed to convert data: " + ex.Message);
                        }
                        break;
                    case "decimal":
                        try
                        {
                            // Only the second, hex line of the decimal view is parsed; text
                            // without a newline throws on the index and is logged.
                            this._isdu_data_raw = GenericHelpers.StringToByteArray(ISDU_Data.Split('\n')[1].Replace("0x", ""));
                            // The bytes are reversed because the hex line is written most
                            // significant first, while BitConverter produced them in host
                            // order. This gives the bytes back in the order the device sent
                            // them, e.g. "0x0201" becomes "0x01 0x02".
                            Array.Reverse(this._isdu_data_raw);
                            if (value == "byte array")
                            {
                                StringBuilder sb = new StringBuilder(this._isdu_data_raw.Length * 2);

                                foreach (byte b in this._isdu_data_raw)
                                {
                                    sb.AppendFormat("0x{0:x2} ", b);
                                }
                                this.ISDU_Data = sb.ToString().TrimEnd();
                            }
                            else if (value == "string")
                            {
                                foreach (byte b in this._isdu_data_raw)
                                {
                                    if (b > 127)
                                    {
                                        this.ISDU_Data = "";
                                        this._isdu_data_raw = null;
                                        break;
                                    }
                                }

                                // Decoded as ASCII here, while the conversion from the byte array
                                // view decodes as UTF-8.
                                this.ISDU_Data = new ASCIIEncoding().GetString(this._isdu_data_raw).TrimEnd('\0');
                            }
                        }
                        catch (Exception ex)
                        {
                            this.CreateLogEntry(LogLevel.Error, "Failed to convert data: " + ex.Message);
                        }
                        break;
                }

                this._s_isdu_type = value;
                this.OnPropertyChanged(nameof(s_ISDU_Type));
            }
        }

        /// <summary>
        /// Also carries the commands' status messages, which s_ISDU_Type then tries to convert like
        /// data.
        /// </summary>
        public string ISDU_Data
        {
            get => this._isdu_data;
            set
            {
                this._isdu_data = value;
                this.OnPropertyChanged(nameof(ISDU_Data));
            }
        }

        /// <summary>
        /// Entries go to the selected master's log and are dropped when no master is selected.
        /// </summary>
        public void CreateLogEntry(LogLevel type, String msg)
        {
            if (this.SelectedIOLMaster != null)
            {
                this.SelectedIOLMaster.CreateLogEntry(type, msg);
            }
        }

    }
}
