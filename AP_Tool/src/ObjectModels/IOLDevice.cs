/*
 * Models one IO-Link device on a port of an AP module as an observable object whose property
 * changes are announced to bindings. It carries identification and direct-parameter-page data, the
 * wanted port configuration, IODD-derived process data, parameters and role menus, and
 * firmware-update state. Device access goes through APModuleRef.ApNetworkModelRef.SMIClient:
 * operations open the link with Init, make their ISDU or configuration calls, and close it with
 * Close. IODD data arrives from a picked file, the local database or a download, and each path
 * fills the process data layout, both parameter lists and the three role menu sets, from which
 * setting UserRole derives the four displayed menus. Setting Online starts a thread that once a
 * second decodes process data, polls port status and reloads the IODD when the reported ids
 * change, while a firmware update needs ImportIOLFWPackage to load the package before
 * FirmwareUpdate streams it on its own thread.
 */
using AP_Tool.Helper;
using AP_Tool.IOLink;
using AP_Tool.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zallevia.CustomWindow;
using Zallevia.DialogService;
using SMITCP_Handling;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using AP_Tool.ObjectModels.APIODD;

namespace AP_Tool.ObjectModels
{
    public partial class IOLDevice : ObservableObject
    {
        #region ObjectPointers
        /// <summary>
        /// Pointer to corresponding module object, that holds the instance of an object
        /// </summary>
        [XmlIgnore]
        public APModule APModuleRef
        {
            get
            {
                return aPModuleRef;
            }
            set
            {
                aPModuleRef = value;
                OnPropertyChanged("APModuleRef");
            }
        }

        /// <summary>
        /// Backing field of APModuleRef. The property is [XmlIgnore], so XML deserialization leaves
        /// it null. The device operations below reach the SMI client through it, so it has to be
        /// assigned before they run.
        /// </summary>
        private APModule aPModuleRef;
        #endregion

        #region Constructors
        /// <summary>
        /// XmlSerializer uses this parameterless constructor. Field initializers have run before
        /// this body, so ParamWriteMode already holds its two entries and FirstOrDefault picks
        /// DirectParameterMode. The object starts as a deactivated port with no device and no
        /// module link.
        /// </summary>
        public IOLDevice()
        {
            Port = 0;
            Mode = IOLPortMode.DEACTIVATED;
            Status = IOLPortStatus.NO_DEVICE;
            Baudrate = IOLBaudrate.NOT_DETECTED;
            VendorId = 0;
            DeviceId = 0;
            DeviceName = "";
            CycleTime = 0;
            SelectedParamWriteMode = ParamWriteMode.FirstOrDefault();
        }

        /// <summary>
        /// Same starting state as the parameterless constructor, plus the link to the owning module
        /// that every SMI operation goes through.
        /// </summary>
        public IOLDevice(APModule ap_module)
        {
            Port = 0;
            Mode = IOLPortMode.DEACTIVATED;
            Status = IOLPortStatus.NO_DEVICE;
            Baudrate = IOLBaudrate.NOT_DETECTED;
            VendorId = 0;
            DeviceId = 0;
            DeviceName = "";
            CycleTime = 0;
            SelectedParamWriteMode = ParamWriteMode.FirstOrDefault();
            APModuleRef = ap_module;
        }

        /// <summary>
        /// Builds the object from a port scan result. Mode, status and baudrate arrive as raw bytes
        /// and are cast straight to their enums, so an unknown byte becomes an unnamed enum value
        /// rather than an error. The direct parameter page is copied field by field into the
        /// individual byte properties but is not stored, so DPPage keeps its default.
        /// </summary>
        public IOLDevice(int port, byte _mode, byte _status, byte _baudrate, ushort _vendorid, uint _deviceid, ushort _cycletime, Direct_Parameter_Page dp_page, string vendor_name, string device_name, string product_name, string serial_number, string hw_revision, string fw_revision, IOLPortStatusExtended port_status_ext, APModule ap_module)
        {
            Port = port;
            Mode = (IOLPortMode)_mode;
            Status = (IOLPortStatus)_status;
            Baudrate = (IOLBaudrate)_baudrate;
            VendorId = _vendorid;
            DeviceId = _deviceid;
            DeviceName = device_name;
            // The target id setters clear ConfigurationStatus whenever the new value differs from
            // the stored one. Both targets start at 0, so any nonzero id seeded here leaves
            // ConfigurationStatus false.
            TargetVendorID = _vendorid;
            TargetDeviceID = _deviceid;
            // The raw cycle time is scaled by 100, so 10 becomes 1000. The product is computed as
            // int and then cast to ushort, so raw values above 655 wrap: 656 gives 65600 - 65536 =
            // 64.
            CycleTime = (ushort)(_cycletime * 100);
            MasterCommand = dp_page.MasterCommand;
            MasterCycleTime = dp_page.MasterCycleTime;
            MinCycleTime = dp_page.MinCycleTime;
            MSequenceCapability = dp_page.MSequenceCapability;
            RevisionID = dp_page.RevisionID;
            ProcessDataIn = dp_page.PDIn;
            ProcessDataOut = dp_page.PDOut;
            // Trim('\0') removes NUL characters at both ends, so "ABC\0\0" becomes "ABC". This
            // matters for the VendorName == "" test in the IODD loaders, which a NUL-padded empty
            // name would not pass. device_name is stored as given, without trimming.
            VendorName = vendor_name.Trim('\0');
            ProductName = product_name.Trim('\0');
            SerialNumber = serial_number.Trim('\0');
            HWRevision = hw_revision.Trim('\0');
            FWRevision = fw_revision.Trim('\0');
            PortStatusExt = port_status_ext;
            SelectedParamWriteMode = ParamWriteMode.FirstOrDefault();
            APModuleRef = ap_module;
        }
        #endregion

        #region Properties

        #region IODD/DeviceProperties
        /// <summary>
        /// Direct parameter page 1 (first 16 bytes of DP)
        /// </summary>
        public Direct_Parameter_Page DPPage
        {
            get
            {
                return _dp_page;
            }
            // The setter copies the page into the seven byte properties, each raising its own
            // notification, before announcing DPPage itself. The copy is one-way: setting one of
            // those byte properties later leaves the stored page unchanged.
            set
            {
                _dp_page = value;
                MasterCommand = _dp_page.MasterCommand;
                MasterCycleTime = _dp_page.MasterCycleTime;
                MinCycleTime = _dp_page.MinCycleTime;
                MSequenceCapability = _dp_page.MSequenceCapability;
                RevisionID = _dp_page.RevisionID;
                ProcessDataIn = _dp_page.PDIn;
                ProcessDataOut = _dp_page.PDOut;
                OnPropertyChanged("DPPage");
            }
        }

        private Direct_Parameter_Page _dp_page;

        public string VendorName
        {
            get
            {
                return _vendor_name;
            }
            set
            {
                // Notifies only on an actual change. String comparison here is by content, so
                // reassigning equal text from a repeated read raises nothing. The other identity
                // strings below follow the same pattern.
                if (_vendor_name != value)
                {
                    _vendor_name = value;
                    OnPropertyChanged("VendorName");
                }
            }
        }

        private string _vendor_name = "";

        public string ProductName
        {
            get
            {
                return _product_name;
            }
            set
            {
                if (_product_name != value)
                {
                    _product_name = value;
                    OnPropertyChanged("ProductName");
                }
            }
        }

        private string _product_name = "";

        public string SerialNumber
        {
            get
            {
                return _serial_number;
            }
            set
            {
                if (_serial_number != value)
                {
                    _serial_number = value;
                    OnPropertyChanged("SerialNumber");
                }
            }
        }

        private string _serial_number = "";

        public string HWRevision
        {
            get
            {
                return _hw_revision;
            }
            set
            {
                if (_hw_revision != value)
                {
                    _hw_revision = value;
                    OnPropertyChanged("HWRevision");
                }
            }
        }

        private string _hw_revision = "";

        public string FWRevision
        {
            get
            {
                return _fw_revision;
            }
            set
            {
                if (_fw_revision != value)
                {
                    _fw_revision = value;
                    OnPropertyChanged("FWRevision");
                }
            }
        }

        private string _fw_revision = "";

        public byte MasterCommand
        {
            get
            {
                return master_command;
            }
            set
            {
                // The direct-parameter-page byte properties store and notify on every assignment,
                // even when the value is unchanged.
                master_command = value;
                OnPropertyChanged("MasterCommand");
            }
        }

        private byte master_command = 0x00;

        public byte MasterCycleTime
        {
            get
            {
                return master_cycle_time;
            }
            set
            {
                master_cycle_time = value;
                OnPropertyChanged("MasterCycleTime");
            }
        }

        private byte master_cycle_time = 0x00;

        public byte MinCycleTime
        {
            get
            {
                return min_cycle_time;
            }
            set
            {
                min_cycle_time = value;
                OnPropertyChanged("MinCycleTime");
            }
        }

        private byte min_cycle_time = 0x00;

        public byte MSequenceCapability
        {
            get
            {
                return m_sequence_capability;
            }
            set
            {
                m_sequence_capability = value;
                OnPropertyChanged("MSequenceCapability");
            }
        }

        private byte m_sequence_capability = 0x00;

        public byte RevisionID
        {
            get
            {
                return revision_id;
            }
            set
            {
                revision_id = value;
                OnPropertyChanged("RevisionID");
            }
        }

        private byte revision_id = 0x00;

        public byte ProcessDataIn
        {
            get
            {
                return process_data_in;
            }
            set
            {
                process_data_in = value;
                OnPropertyChanged("ProcessDataIn");
            }
        }

        private byte process_data_in = 0x00;

        public byte ProcessDataOut
        {
            get
            {
                return process_data_out;
            }
            set
            {
                process_data_out = value;
                OnPropertyChanged("ProcessDataOut");
            }
        }

        private byte process_data_out = 0x00;

        public ushort VendorId
        {
            get
            {
                return vendor_id;
            }
            set
            {
                // Only a real change notifies and rebuilds VendorCombined from the looked-up
                // vendor name and the id as four uppercase hex digits, so id 0x00AB gives "<name>
                // (0x00AB)". The field starts at 0, so assigning 0 changes nothing and
                // VendorCombined keeps its initial "-".
                if (!value.Equals(vendor_id))
                {
                    vendor_id = value;
                    OnPropertyChanged("VendorId");

                    VendorCombined = string.Format("{0} (0x{1:X4})", IOLinkHelpers.GetIOLinkVendorName(vendor_id), vendor_id);
                }
            }
        }

        private ushort vendor_id = 0x00;

        public string VendorCombined

        {
            get
            {
                return vendor_combined;
            }
            set
            {
                vendor_combined = value;
                OnPropertyChanged("VendorCombined");
            }
        }
        /// <summary>
        /// Placeholder shown until VendorId first changes to a nonzero value.
        /// </summary>
        private string vendor_combined = "-";
        public uint DeviceId
        {
            get
            {
                return device_id;
            }
            set
            {
                // Unlike VendorId, DeviceId notifies on every set and has no derived text.
                device_id = value;
                OnPropertyChanged("DeviceId");
            }
        }

        private uint device_id = 0x00;

        public string DeviceName
        {
            get
            {
                return deviceName;
            }
            set
            {
                deviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }

        /// <summary>
        /// Null until a constructor sets it to "" or to a device name. Each IODD loader overwrites
        /// it with the device name found in the IODD.
        /// </summary>
        string deviceName;


        public ushort CycleTime
        {
            get
            {
                return cycle_time;
            }
            set
            {
                cycle_time = value;
                OnPropertyChanged("CycleTime");
            }
        }

        private ushort cycle_time;

        public BootmodestatusType Bootmodestatus
        {
            get
            {
                return boot_mode_status;
            }
            set
            {
                boot_mode_status = value;
                OnPropertyChanged("Bootmodestatus");
            }
        }

        private BootmodestatusType boot_mode_status;

        public string HWIDKey
        {
            get
            {
                return hw_id_key;
            }
            set
            {
                hw_id_key = value;
                OnPropertyChanged("HWIDKey");
            }
        }

        private string hw_id_key;

        public string IOLFWPackageString
        {
            get
            {
                return iol_fw_package_string;
            }
            set
            {
                iol_fw_package_string = value;
                OnPropertyChanged("IOLFWPackageString");
            }
        }
        /// <summary>
        /// Status line written by FirmwareUpdateTask as it moves through Idle, Bootloader active,
        /// Transferring, Finished or Error. A run that reaches the end of the method sets it back
        /// to Idle. An early return leaves the Error text visible.
        /// </summary>
        public string IOLFWStatusString
        {
            get
            {
                return iOLFWStatusString;
            }
            set
            {
                iOLFWStatusString = value;
                OnPropertyChanged("IOLFWStatusString");
            }
        }
        private string iol_fw_package_string;
        private string iOLFWStatusString = "Status - Idle";

        /// <summary>
        /// [XmlIgnore] leaves the password out of XML-serialized device data. FirmwareUpdateTask
        /// sends it ASCII-encoded to index 0x0001 only when the package's fwPasswordRequired flag
        /// is set. An empty string is sent as a zero-length value.
        /// </summary>
        [XmlIgnore]
        public string FirmwarePassword
        {
            get
            {
                return firmwarePassword;
            }
            set
            {
                firmwarePassword = value;
                OnPropertyChanged("FirmwarePassword");
            }
        }
        private string firmwarePassword = "";

        /// <summary>
        /// Numeric outcome set by FirmwareUpdateTask: 3 at start (also the initial value), 2 on an
        /// error, 1 on success, 4 after a CRC mismatch warning. A later 1 or 2 replaces the 4. It
        /// stays only when the run ends without reaching either, for example when the BLOB info
        /// reply has an unexpected length.
        /// </summary>
        [XmlIgnore]
        public int FirmwareUpdateStatus
        {
            get
            {
                return firmwareUpdateStatus;
            }
            set
            {
                firmwareUpdateStatus = value;
                OnPropertyChanged("FirmwareUpdateStatus");
            }
        }
        private int firmwareUpdateStatus = 3;

        /// <summary>
        /// Step log of the last update run. It is cleared when the task starts, and each step then
        /// appends one line prefixed with Info, Warning or Error.
        /// </summary>
        public string IOLFWUpdateString
        {
            get
            {
                return iol_fw_update_string;
            }
            set
            {
                iol_fw_update_string = value;
                OnPropertyChanged("IOLFWUpdateString");
            }
        }
        /// <summary>
        /// Overall progress in percent, with fixed milestones: 4 after reading boot mode, 10 at
        /// BLOB start, 10 to 90 during the transfer, then 94, 96, 98 and 100 on success.
        /// </summary>
        public float IOLFWProgress
        {
            get
            {
                return iOLFWProgress;
            }
            set
            {
                iOLFWProgress = value;
                OnPropertyChanged("IOLFWProgress");
            }
        }

        /// <summary>
        /// Share of the binary sent so far, in percent; 300 of 1200 bytes gives 25.
        /// </summary>
        public float IOLFWTransferProgress
        {
            get
            {
                return iOLFWTransferProgress;
            }
            set
            {
                iOLFWTransferProgress = value;
                OnPropertyChanged("IOLFWTransferProgress");
            }
        }

        private string iol_fw_update_string;
        private float iOLFWProgress = 0.0f;
        private float iOLFWTransferProgress = 0.0f;
        #endregion


        #region IO-Link / PortProperties
        public IOLPortMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                mode = value;
                OnPropertyChanged("Mode");
            }
        }

        private IOLPortMode mode;

        public IOLBaudrate Baudrate
        {
            get
            {
                return baudrate;
            }
            set
            {
                baudrate = value;
                OnPropertyChanged("Baudrate");
            }
        }

        private IOLBaudrate baudrate;

        public IOLPortStatus Status
        {
            get
            {
                return status;
            }
            set
            {
                // Setting DEACTIVATED also sets FullImage to "", replacing the device picture
                // path. Other states leave the image unchanged. The empty string is stored as it
                // is, because the FullImage setter maps only null to "-".
                status = value;
                OnPropertyChanged("Status");

                if (status.Equals(IOLPortStatus.DEACTIVATED))
                {
                    FullImage = "";
                }
            }
        }

        private IOLPortStatus status;

        /// <summary>
        /// Port number on the module. Each SMI call below casts it to byte, so values above 255
        /// wrap.
        /// </summary>
        public int Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
                OnPropertyChanged("Port");
            }
        }

        private int _port;

        public IOLPortStatusExtended PortStatusExt
        {
            get
            {
                return _port_status_ext;
            }
            set
            {
                if (_port_status_ext != value)
                {
                    _port_status_ext = value;
                    OnPropertyChanged("PortStatusExt");
                }
            }
        }

        private IOLPortStatusExtended _port_status_ext;

        public SMIPortStatus SmiPortStatus
        {
            get
            {
                return smiPortStatus;
            }
            set
            {
                if (smiPortStatus != value)
                {
                    smiPortStatus = value;
                    OnPropertyChanged("SmiPortStatus");
                }
            }
        }

        /// <summary>
        /// Starts as a fresh instance, so UpdateSMIPortStatus can parse into it straight away. That
        /// method calls ParseRawDataContent on the existing instance instead of assigning a new
        /// one, so its updates raise no SmiPortStatus notification.
        /// </summary>
        private SMIPortStatus smiPortStatus = new SMIPortStatus();

        public string DiagnosisText
        {
            get
            {
                return _diagnosistext;
            }
            set
            {
                if (_diagnosistext != value)
                {
                    _diagnosistext = value;
                    OnPropertyChanged("DiagnosisText");
                }
            }
        }

        private string _diagnosistext = "";


        /// <summary>
        /// Raw process data supplied from elsewhere. UpdateSingleIO decodes these two arrays only
        /// when called with use_engp set to true.
        /// </summary>
        public byte[] ProcessDataInRawValue
        {
            get
            {
                return _processdatainrawvalue;
            }
            set
            {
                _processdatainrawvalue = value;
                OnPropertyChanged("ProcessDataInRawValue");
            }
        }

        public byte[] ProcessDataOutRawValue
        {
            get
            {
                return _processdataoutrawvalue;
            }
            set
            {
                _processdataoutrawvalue = value;
                OnPropertyChanged("ProcessDataOutRawValue");
            }
        }

        private byte[] _processdatainrawvalue;
        private byte[] _processdataoutrawvalue;

        /// <summary>
        /// Filled by UpdateSingleIO from its own read of ISDU 0x400F, holding the data bytes only,
        /// without each block's length and status bytes. When the connection fails, the same arrays
        /// are decoded again unchanged.
        /// </summary>
        public byte[] ProcessDataInRawValueIOL
        {
            get
            {
                return _processdatainrawvalueIOL;
            }
            set
            {
                _processdatainrawvalueIOL = value;
                OnPropertyChanged("ProcessDataInRawValueIOL");
            }
        }

        public byte[] ProcessDataOutRawValueIOL
        {
            get
            {
                return _processdataoutrawvalueIOL;
            }
            set
            {
                _processdataoutrawvalueIOL = value;
                OnPropertyChanged("ProcessDataOutRawValueIOL");
            }
        }

        private byte[] _processdatainrawvalueIOL;
        private byte[] _processdataoutrawvalueIOL;


        public string ProcessDataInText
        {
            get
            {
                return _processdataintext;
            }
            set
            {
                _processdataintext = value;
                OnPropertyChanged("ProcessDataInText");
            }
        }

        private string _processdataintext = "";

        public string ProcessDataOutText
        {
            get
            {
                return _processdataouttext;
            }
            set
            {
                _processdataouttext = value;
                OnPropertyChanged("ProcessDataOutText");
            }
        }

        private string _processdataouttext = "";
        #endregion

        #region IODD
        /// <summary>
        /// Process data layout parsed from the IODD. UpdateSingleIO returns at once while it is
        /// null; otherwise it writes each decoded value into the data items of its PDIn and PDOut
        /// entries.
        /// </summary>
        public IOLinkProcessData ProcessDataIODD
        {
            get
            {
                return _process_data_iodd;
            }
            set
            {
                _process_data_iodd = value;
                OnPropertyChanged("ProcessDataIODD");
            }
        }

        private IOLinkProcessData _process_data_iodd;

        #region Parameters
        public ObservableCollection<IOLParameter> IOLParameters
        {
            get
            {
                return _iol_parameters;
            }
            // ObservableCollection does not override Equals, so this compares references: only a
            // different instance is stored and announced. The IODD loaders in this class pass a
            // newly built collection each time, so every load notifies.
            set
            {
                if (value.Equals(_iol_parameters)) return;
                _iol_parameters = value;
                OnPropertyChanged("IOLParameters");
            }
        }

        private ObservableCollection<IOLParameter> _iol_parameters;

        /// <summary>
        /// Default-value parameters from the IODD parser, handled by ReadAllDefaultParams and
        /// WriteAllDefaultParams. The ReadAllDeviceParams and WriteAllDeviceParams commands use the
        /// list above instead.
        /// </summary>
        public ObservableCollection<IOLParameter> IOLDefaultParameters
        {
            get
            {
                return _iol_default_parameters;
            }
            set
            {
                if (value.Equals(_iol_default_parameters)) return;
                _iol_default_parameters = value;
                OnPropertyChanged("IOLDefaultParameters");
            }
        }

        private ObservableCollection<IOLParameter> _iol_default_parameters;

        /// <summary>
        /// Two choices in fixed order, with DirectParameterMode first. The constructors pick the
        /// first entry, so direct mode is the default.
        /// </summary>
        private ObservableCollection<WriteParameterMode> _param_write_mode = new ObservableCollection<WriteParameterMode> { WriteParameterMode.DirectParameterMode, WriteParameterMode.BlockParameterMode };

        public ObservableCollection<WriteParameterMode> ParamWriteMode => _param_write_mode;

        /// <summary>
        /// Read by the write-all commands. In BlockParameterMode they surround their writes with
        /// system commands 0x03 and 0x04 on index 0x0002, which the log texts call
        /// ParamDownloadStart and ParamDownloadEnd.
        /// </summary>
        public WriteParameterMode SelectedParamWriteMode
        {
            get
            {
                return _selected_param_write_mode;
            }
            set
            {
                if (value.Equals(_selected_param_write_mode)) return;
                _selected_param_write_mode = value;
                OnPropertyChanged("SelectedParamWriteMode");
            }
        }

        private WriteParameterMode _selected_param_write_mode;
        #endregion

        #region MenuData
        /// <summary>
        /// Complete observer-role menu set from the IODD. Assigning it does not refresh the
        /// displayed menus; UserRole has to be set afterwards, which FindIODD and UpdateIODD do by
        /// assigning UserRole to itself.
        /// </summary>
        public ObservableCollection<IOLMenu> IOLObservationData
        {
            get
            {
                return _iol_observation_data;
            }
            set
            {
                if (value == _iol_observation_data) return;
                _iol_observation_data = value;
                OnPropertyChanged("IOLObservationData");
            }
        }

        private ObservableCollection<IOLMenu> _iol_observation_data;

        /// <summary>
        /// Maintenance-role counterpart, used when UserRole is Maintenance and when the read or
        /// write commands get role_model 1.
        /// </summary>
        public ObservableCollection<IOLMenu> IOLMaintenanceData
        {
            get
            {
                return _iol_maintenance_data;
            }
            set
            {
                if (value == _iol_maintenance_data) return;
                _iol_maintenance_data = value;
                OnPropertyChanged("IOLMaintenanceData");
            }
        }

        private ObservableCollection<IOLMenu> _iol_maintenance_data;

        /// <summary>
        /// Specialist-role counterpart, used for role_model 2. It feeds the displayed menus under
        /// the default role.
        /// </summary>
        public ObservableCollection<IOLMenu> IOLSpecialistData
        {
            get
            {
                return _iol_specialist_data;
            }
            set
            {
                if (value == _iol_specialist_data) return;
                _iol_specialist_data = value;
                OnPropertyChanged("IOLSpecialistData");
            }
        }

        private ObservableCollection<IOLMenu> _iol_specialist_data;

        public IOLinkUserRole UserRole
        {
            get
            {
                return userRole;
            }
            // Each set rebuilds the four displayed menus by filtering the role's data set on
            // IOLMenuType. For example, Maintenance with three identification menus and one
            // parameter menu in IOLMaintenanceData gives IOLIdentificationMenu three items,
            // IOLParameterMenu one, and empty observation and diagnosis lists. A null data set, or
            // a role outside the three named cases, sets all four to null. There is no equality
            // check, so assigning the same role again reruns the filter.
            set
            {
                userRole = value;

                switch (userRole)
                {
                    case IOLinkUserRole.Observer:
                        if (IOLObservationData != null)
                        {
                            IOLIdentificationMenu = new ObservableCollection<IOLMenu>(from e in IOLObservationData where e.IOLMenuType == IOLMenuSetType.IdentificationMenu select e);
                            IOLParameterMenu = new ObservableCollection<IOLMenu>(from e in IOLObservationData where e.IOLMenuType == IOLMenuSetType.ParameterMenu select e);
                            IOLObservationMenu = new ObservableCollection<IOLMenu>(from e in IOLObservationData where e.IOLMenuType == IOLMenuSetType.ObservationMenu select e);
                            IOLDiagnosisMenu = new ObservableCollection<IOLMenu>(from e in IOLObservationData where e.IOLMenuType == IOLMenuSetType.DiagnosisMenu select e);
                        }
                        else
                        {
                            IOLIdentificationMenu = null;
                            IOLParameterMenu = null;
                            IOLObservationMenu = null;
                            IOLDiagnosisMenu = null;
                        }

                        break;
                    case IOLinkUserRole.Maintenance:
                        if (IOLMaintenanceData != null)
                        {
                            IOLIdentificationMenu = new ObservableCollection<IOLMenu>(from e in IOLMaintenanceData where e.IOLMenuType == IOLMenuSetType.IdentificationMenu select e);
                            IOLParameterMenu = new ObservableCollection<IOLMenu>(from e in IOLMaintenanceData where e.IOLMenuType == IOLMenuSetType.ParameterMenu select e);
                            IOLObservationMenu = new ObservableCollection<IOLMenu>(from e in IOLMaintenanceData where e.IOLMenuType == IOLMenuSetType.ObservationMenu select e);
                            IOLDiagnosisMenu = new ObservableCollection<IOLMenu>(from e in IOLMaintenanceData where e.IOLMenuType == IOLMenuSetType.DiagnosisMenu select e);
                        }
                        else
                        {
                            IOLIdentificationMenu = null;
                            IOLParameterMenu = null;
                            IOLObservationMenu = null;
                            IOLDiagnosisMenu = null;
                        }

                        break;
                    case IOLinkUserRole.Specialist:
                        if (IOLSpecialistData != null)
                        {
                            IOLIdentificationMenu = new ObservableCollection<IOLMenu>(from e in IOLSpecialistData where e.IOLMenuType == IOLMenuSetType.IdentificationMenu select e);
                            IOLParameterMenu = new ObservableCollection<IOLMenu>(from e in IOLSpecialistData where e.IOLMenuType == IOLMenuSetType.ParameterMenu select e);
                            IOLObservationMenu = new ObservableCollection<IOLMenu>(from e in IOLSpecialistData where e.IOLMenuType == IOLMenuSetType.ObservationMenu select e);
                            IOLDiagnosisMenu = new ObservableCollection<IOLMenu>(from e in IOLSpecialistData where e.IOLMenuType == IOLMenuSetType.DiagnosisMenu select e);
                        }
                        else
                        {
                            IOLIdentificationMenu = null;
                            IOLParameterMenu = null;
                            IOLObservationMenu = null;
                            IOLDiagnosisMenu = null;
                        }
                        break;
                    default:
                        IOLIdentificationMenu = null;
                        IOLParameterMenu = null;
                        IOLObservationMenu = null;
                        IOLDiagnosisMenu = null;
                        break;
                }

                OnPropertyChanged("UserRole");
            }
        }

        /// <summary>
        /// Specialist by default, so the first rebuild takes its menus from IOLSpecialistData.
        /// </summary>
        private IOLinkUserRole userRole = IOLinkUserRole.Specialist;

        /// <summary>
        /// Filtered list produced by the UserRole setter. It is a new collection each time, but its
        /// IOLMenu items are the same objects as in the role data set, so a change to a menu shows
        /// in both.
        /// </summary>
        public ObservableCollection<IOLMenu> IOLIdentificationMenu
        {
            get
            {
                return iOLIdentificationMenu;
            }
            set
            {
                iOLIdentificationMenu = value;
                OnPropertyChanged("IOLIdentificationMenu");
            }
        }

        private ObservableCollection<IOLMenu> iOLIdentificationMenu;

        public ObservableCollection<IOLMenu> IOLParameterMenu
        {
            get
            {
                return iOLParameterMenu;
            }
            set
            {
                iOLParameterMenu = value;
                OnPropertyChanged("IOLParameterMenu");
            }
        }

        private ObservableCollection<IOLMenu> iOLParameterMenu;

        public ObservableCollection<IOLMenu> IOLObservationMenu
        {
            get
            {
                return iOLObservationMenu;
            }
            set
            {
                iOLObservationMenu = value;
                OnPropertyChanged("IOLObservationMenu");
            }
        }

        private ObservableCollection<IOLMenu> iOLObservationMenu;

        public ObservableCollection<IOLMenu> IOLDiagnosisMenu
        {
            get
            {
                return iOLDiagnosisMenu;
            }
            set
            {
                iOLDiagnosisMenu = value;
                OnPropertyChanged("IOLDiagnosisMenu");
            }
        }

        private ObservableCollection<IOLMenu> iOLDiagnosisMenu;
        #endregion

        #region IODD
        public string FullIODD
        {
            get
            {
                return fullIODD;
            }
            // The path setters here map null to "-" and notify even if "-" is already stored. A
            // non-null repeat of the stored value is ignored; any other value is stored and
            // announced. "-" is also the initial value, so it stands for no file.
            set
            {
                if (value == null)
                {
                    fullIODD = "-";
                }
                else if (value.Equals(fullIODD)) return;
                else
                {
                    fullIODD = value;
                }

                OnPropertyChanged("FullIODD");
            }
        }

        private string fullIODD = "-";

        public string FullImage
        {
            get
            {
                return fullImage;
            }
            set
            {
                if (value == null)
                {
                    fullImage = "-";
                }
                else if (value.Equals(fullImage)) return;
                else
                {
                    fullImage = value;
                }

                OnPropertyChanged("FullImage");
            }
        }

        /// <summary>
        /// Starts at a placeholder image resource. Status DEACTIVATED changes it to "", and each
        /// IODD load replaces it with a path in the IODD database folder.
        /// </summary>
        private string fullImage = "pack://application:,,,/Images/dummy_iol.png";

        public string FullIcon
        {
            get
            {
                return fullIcon;
            }
            set
            {
                if (value == null)
                {
                    fullIcon = "-";
                }
                else if (value.Equals(fullIcon)) return;
                else
                {
                    fullIcon = value;
                }

                OnPropertyChanged("FullIcon");
            }
        }

        private string fullIcon = "-";

        public string FullLogo
        {
            get
            {
                return fullLogo;
            }
            set
            {
                if (value == null)
                {
                    fullLogo = "-";
                }
                else if (value.Equals(fullLogo)) return;
                else
                {
                    fullLogo = value;
                }

                OnPropertyChanged("FullLogo");
            }
        }

        private string fullLogo = "-";

        /// <summary>
        /// File name of the IODD last loaded, without its folder.
        /// </summary>
        public string UsedIODD
        {
            get
            {
                return _used_iodd;
            }
            set
            {
                if (value == null)
                {
                    _used_iodd = "-";
                }
                else if (value.Equals(_used_iodd)) return;
                else
                {
                    _used_iodd = value;
                }

                OnPropertyChanged("UsedIODD");
            }
        }

        private string _used_iodd = "-";

        public APIODD.IODDItem IODD
        {
            get
            {
                return iODD;
            }
            set
            {
                if (value.Equals(iODD)) return;

                iODD = value;

                OnPropertyChanged("IODD");
            }
        }

        private APIODD.IODDItem iODD;
        #endregion
        #endregion
        #endregion

        #region Fields

        /// <summary>
        /// Port modes offered for selection, in display order. UpdateSMIPortConfig casts the raw
        /// byte it reads, so TargetMode can still hold a value outside this list.
        /// </summary>
        private readonly ObservableCollection<IOLPortMode> _port_mode_collection = new ObservableCollection<IOLPortMode> { IOLPortMode.DEACTIVATED,
                                                                                                            IOLPortMode.IOL_MANUAL,
                                                                                                            IOLPortMode.IOL_AUTOSTART,
                                                                                                            IOLPortMode.DI_CQ,
                                                                                                            IOLPortMode.PREOPERATE};
        public ObservableCollection<IOLPortMode> PortModeCollection => _port_mode_collection;

        public IOLPortMode TargetMode
        {
            get
            {
                return _target_mode;
            }
            // A changed target clears ConfigurationStatus, marking the target settings as
            // differing from what UpdateSMIPortConfig last read. That method sets it back to true
            // once all targets have been copied.
            set
            {
                try
                {
                    if (value.Equals(_target_mode)) return;
                }
                catch { }

                _target_mode = value;
                ConfigurationStatus = false;
                OnPropertyChanged("TargetMode");
            }
        }

        private IOLPortMode _target_mode;

        private readonly ObservableCollection<IOLValidationBackup> _validation_backup_collection = new ObservableCollection<IOLValidationBackup> {IOLValidationBackup.NO_CHECK,
                                                                                                                        IOLValidationBackup.VALIDATION_TYPE_COMPATIBLE,
                                                                                                                        IOLValidationBackup.VALIDATION_TYPE_IDENTICAL,
                                                                                                                        IOLValidationBackup.BACKUP_TYPE_COMPATIBLE,
                                                                                                                        IOLValidationBackup.BACKUP_TYPE_IDENTICAL};
        public ObservableCollection<IOLValidationBackup> ValidationBackupCollection => _validation_backup_collection;

        public IOLValidationBackup TargetValidationBackup
        {
            get
            {
                return _target_validation_backup;
            }
            // Same pattern as TargetMode: a change clears ConfigurationStatus before the
            // notification.
            set
            {
                try
                {
                    if (value.Equals(_target_validation_backup)) return;
                }
                catch { }

                _target_validation_backup = value;
                ConfigurationStatus = false;
                OnPropertyChanged("TargetValidationBackup");
            }
        }

        private IOLValidationBackup _target_validation_backup;

        private readonly ObservableCollection<IQBehavior> _iq_behavior_collection = new ObservableCollection<IQBehavior> {IQBehavior.DI,
                                                                                                               IQBehavior.DO,
                                                                                                               IQBehavior.NO_SENSOR,
                                                                                                               IQBehavior.I_AND_Q_BEHAVIOR};

        public ObservableCollection<IQBehavior> IQBehaviorCollection => _iq_behavior_collection;

        public IQBehavior TargetIQBehavior
        {
            get
            {
                return _target_iq_behavior;
            }
            set
            {
                try
                {
                    if (value.Equals(_target_iq_behavior)) return;
                }
                catch { }

                _target_iq_behavior = value;
                ConfigurationStatus = false;
                OnPropertyChanged("TargetIQBehavior");
            }
        }

        private IQBehavior _target_iq_behavior;

        /// <summary>
        /// Built once per instance from IOLCycleTimes.GetIOLCycleTimes(). UpdateSMIPortConfig looks
        /// up TargetCycleTime in it by RawValue.
        /// </summary>
        private readonly ObservableCollection<IOLCycleTime> _cycle_time_collection = new ObservableCollection<IOLCycleTime>(IOLCycleTimes.GetIOLCycleTimes());

        public ObservableCollection<IOLCycleTime> CyleTimeCollection => _cycle_time_collection;

        public IOLCycleTime TargetCycleTime
        {
            get
            {
                return _target_cycle_time;
            }
            set
            {
                // If value is a null reference, value.Equals throws and the empty catch lets the
                // assignment go ahead. A FirstOrDefault miss in UpdateSMIPortConfig therefore
                // still stores null here.
                try
                {
                    if (value.Equals(_target_cycle_time)) return;
                }
                catch { }

                _target_cycle_time = value;
                ConfigurationStatus = false;
                OnPropertyChanged("TargetCycleTime");
            }
        }

        private IOLCycleTime _target_cycle_time;

        public ushort TargetVendorID
        {
            get
            {
                return _target_vendor_id;
            }
            // Compared before storing, so only a real change notifies and clears
            // ConfigurationStatus. TakeVendorId feeds this setter with the detected id.
            set
            {
                if (!value.Equals(_target_vendor_id))
                {
                    _target_vendor_id = value;
                    OnPropertyChanged("TargetVendorID");
                    ConfigurationStatus = false;
                }
            }
        }

        private ushort _target_vendor_id;

        public uint TargetDeviceID
        {
            get
            {
                return _target_device_id;
            }
            set
            {
                if (_target_device_id != value)
                {
                    _target_device_id = value;
                    ConfigurationStatus = false;
                    OnPropertyChanged("TargetDeviceID");
                }
            }
        }

        private uint _target_device_id;

        public bool ConfigurationStatus
        {
            get
            {
                return _configuration_status;
            }
            set
            {
                _configuration_status = value;
                OnPropertyChanged("ConfigurationStatus");
            }
        }

        /// <summary>
        /// Starts true. A change to any target property sets it false, and within this class only
        /// UpdateSMIPortConfig sets it true again, after a successful read.
        /// </summary>
        private bool _configuration_status = true;

        /// <summary>
        /// Header bytes of the BLOB transfer over ISDU 0x0032, as FirmwareUpdateTask uses them.
        /// START opens the transfer; SEGMENT, carrying a counter in its low four bits, or LAST
        /// heads each data chunk; CRC carries the checksum; FINISH closes the transfer; ABORT
        /// cancels it after a failure. The BLOB info reply is checked against 0x11, the value of
        /// IOL_BLOB_INFO_WRITE.
        /// </summary>
        private const byte IOL_BLOB_INFO_READ = 0x10;
        private const byte IOL_BLOB_INFO_WRITE = 0x11;
        private const byte IOL_BLOB_SEGMENT = 0x20;
        private const byte IOL_BLOB_LAST = 0x30;
        private const byte IOL_BLOB_CRC = 0x40;
        private const byte IOL_BLOB_ABORT = 0xF0;
        private const byte IOL_BLOB_START = 0xF1;
        private const byte IOL_BLOB_FINISH = 0xF2;

        /// <summary>
        /// Firmware binary named in the package, loaded by ImportIOLFWPackage and streamed by
        /// FirmwareUpdateTask. The import therefore has to have run before an update.
        /// </summary>
        private byte[] fwData;
        /// <summary>
        /// Exact bytes of the package XML file. The CRC is checked over these raw bytes, not over
        /// re-serialized XML, so the file's own formatting counts.
        /// </summary>
        private byte[] fwXmlRawData;
        /// <summary>
        /// The package XML with the crc attribute value cut out, joined with fwData for the CRC
        /// check. It is null when no crc attribute was found.
        /// </summary>
        private byte[] fwXmlRawDataWithoutCRC;
        private string binaryFile = "";
        /// <summary>
        /// Parsed package, an empty instance until an import replaces it.
        /// </summary>
        private IOLinkFWData fwDataXml = new IOLinkFWData();

        #region IODD
        /// <summary>
        /// Lets the user pick an IODD XML file and loads it into this device. File names ending in
        /// IODD1.0.1.xml go to ParseIODD101File, all others to ParseIODDFile. Both return the
        /// process data layout, the two parameter lists, three role menu sets and a database item
        /// whose folder and file names form the image, logo, icon and IODD paths. The vendor name
        /// from the IODD is taken only when the device reported none ("" or "n/a"), while
        /// DeviceName is replaced in either case.
        /// </summary>
        [RelayCommand]
        private void ParseIODD()
        {
            string file = "";

            System.Windows.Forms.OpenFileDialog ob = new System.Windows.Forms.OpenFileDialog();
            ob.Title = "Select .xml file for IO-Link Test-Device...";
            ob.DefaultExt = "IODD files|*.xml";
            ob.Filter = ob.DefaultExt;

            // Cancelling the dialog returns before anything is changed.
            if (ob.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                file = ob.FileName;
            }
            else
            {
                return;
            }

            string rawdata = "";
            IOLinkProcessData iolinkprocessdata;
            List<IOLParameter> parameters_m;
            List<IOLParameter> parameters_m_default;
            List<IOLMenu> iOLMenuSetObservator = null;
            List<IOLMenu> iOLMenuSetMaintenance = null;
            List<IOLMenu> iOLMenuSetSpecialist = null;
            IODDItem iodditem_read;

            if (file.EndsWith("IODD1.0.1.xml"))
            {
                IOLinkHelpers.ParseIODD101File(this, file, true, false, out rawdata, out iolinkprocessdata, out parameters_m, out parameters_m_default, out iOLMenuSetObservator, out iOLMenuSetMaintenance, out iOLMenuSetSpecialist, out iodditem_read);

                // The database folder, the item's folder and its file name are joined by plain
                // concatenation, with a backslash added only between folder and file. Folder "X"
                // and image "Y.png" give IODDDBFolderPath + "X\Y.png".
                FullImage = APIODD.IODDDBFile.IODDDBFolderPath + iodditem_read.FolderName + "\\" + iodditem_read.FileImageName;
                FullLogo = APIODD.IODDDBFile.IODDDBFolderPath + iodditem_read.FolderName + "\\" + iodditem_read.FileVendorLogo;
                FullIcon = APIODD.IODDDBFile.IODDDBFolderPath + iodditem_read.FolderName + "\\" + iodditem_read.FileIconName;
                FullIODD = APIODD.IODDDBFile.IODDDBFolderPath + iodditem_read.FolderName + "\\" + iodditem_read.FileName;
                UsedIODD = iodditem_read.FileName;

                if (VendorName == "" || VendorName == "n/a") VendorName = iodditem_read.VendorName;
                DeviceName = iodditem_read.DeviceName;
            }
            else
            {
                IOLinkHelpers.ParseIODDFile(this, file, true, false, out rawdata, out iolinkprocessdata, out parameters_m, out parameters_m_default, out iOLMenuSetObservator, out iOLMenuSetMaintenance, out iOLMenuSetSpecialist, out iodditem_read);

                FullImage = APIODD.IODDDBFile.IODDDBFolderPath + iodditem_read.FolderName + "\\" + iodditem_read.FileImageName;
                FullLogo = APIODD.IODDDBFile.IODDDBFolderPath + iodditem_read.FolderName + "\\" + iodditem_read.FileVendorLogo;
                FullIcon = APIODD.IODDDBFile.IODDDBFolderPath + iodditem_read.FolderName + "\\" + iodditem_read.FileIconName;
                FullIODD = APIODD.IODDDBFile.IODDDBFolderPath + iodditem_read.FolderName + "\\" + iodditem_read.FileName;
                UsedIODD = iodditem_read.FileName;

                if (VendorName == "" || VendorName == "n/a") VendorName = iodditem_read.VendorName;
                DeviceName = iodditem_read.DeviceName;
            }

            //Update IODD database
            APModuleRef.ApNetworkModelRef.ParentModel.RefreshIODDDatabase();

            // The data sets are replaced here, but UserRole is not reassigned, so the displayed
            // role menus are rebuilt only at the next UserRole assignment.
            ProcessDataIODD = iolinkprocessdata;
            IOLParameters = new ObservableCollection<IOLParameter>(parameters_m);
            IOLDefaultParameters = new ObservableCollection<IOLParameter>(parameters_m_default);

            // A null menu set from the parser stays null here, and UserRole then shows null menus
            // for that role.
            if (iOLMenuSetObservator != null)
                IOLObservationData = new ObservableCollection<IOLMenu>(iOLMenuSetObservator);
            else IOLObservationData = null;
            if (iOLMenuSetMaintenance != null)
                IOLMaintenanceData = new ObservableCollection<IOLMenu>(iOLMenuSetMaintenance);
            else IOLMaintenanceData = null;
            if (iOLMenuSetSpecialist != null)
                IOLSpecialistData = new ObservableCollection<IOLMenu>(iOLMenuSetSpecialist);
            else IOLSpecialistData = null;
        }

        /// <summary>
        /// Address of the IODD finder service that FindIODD downloads IODD archives from
        /// </summary>
        public static string IODDFinderAddress { get; set; } = "https://ioddfinder.io-link.com/api/ioddarchive";

        /// <summary>
        /// Downloads the IODD archive for the current VendorId and DeviceId from the finder
        /// service. It asks for IO-Link revision 1.1 first and, only if that returns no bytes, for
        /// 1.0; in that case the IODD1.0.1.xml file is taken from the archive and parsed with
        /// ParseIODD101File. The archive is saved as iodd_&lt;vendor&gt;_&lt;device&gt;.zip in
        /// AP_Tool\IOL under the temp folder, with the ids in decimal (vendor 310, device 1234 give
        /// iodd_310_1234.zip), and extracted to a folder of the same name. Exceptions are logged,
        /// not rethrown.
        /// </summary>
        [RelayCommand]
        private void FindIODD()
        {
            try
            {
                bool use_iodd_version_1_0_1 = false;
                byte[] result;

                WebHelpers.HttpRequest(IODDFinderAddress, "GET", out result, new Tuple<string, string>[] { new Tuple<string, string>("vendorId", VendorId.ToString()),
                                                                                     new Tuple<string, string>("deviceId", DeviceId.ToString()),
                                                                                     new Tuple<string, string>("ioLinkRev", "1.1") }
                                                                                    , new string[] { "X-API-KEY:YOUR_API_KEY" }
                    );

                // Same temp base folder that ImportIOLFWPackage uses for its DeviceUpdate
                // subfolder.
                string folderIODD = Path.GetTempPath() + "AP_Tool\\IOL\\";

                // A null or empty response counts as no IODD for this revision.
                if (result != null && result.Length > 0)
                {
                    File.WriteAllBytes(folderIODD + "iodd_" + vendor_id.ToString() + "_" + device_id.ToString() + ".zip", result);
                }
                else//try to find iodd file v1.0
                {
                    WebHelpers.HttpRequest(IODDFinderAddress, "GET", out result, new Tuple<string, string>[] { new Tuple<string, string>("vendorId", VendorId.ToString()),
                                                                                     new Tuple<string, string>("deviceId", DeviceId.ToString()),
                                                                                     new Tuple<string, string>("ioLinkRev", "1.0") }
                                                                                    , new string[] { "X-API-KEY:YOUR_API_KEY" }
                    );

                    if (result != null && result.Length > 0)
                    {
                        File.WriteAllBytes(folderIODD + "iodd_" + vendor_id.ToString() + "_" + device_id.ToString() + ".zip", result);
                        // This flag switches both the file chosen from the archive and the parser
                        // to the 1.0.1 variant.
                        use_iodd_version_1_0_1 = true;
                    }
                    else
                    {
                        // If neither revision returns data, a warning naming both ids in hex is
                        // logged (when a module is linked) and the device keeps its current IODD.
                        if(APModuleRef != null)
                            APModuleRef.CreateLogEntry(LogLevel.Warning, string.Format("No IODD found for IODD version 1.1 and 1.0 for vendor id 0x{0:X4} and device id 0x{1:X8}", VendorId, DeviceId));
                        return;
                    }
                }

                //Delete older iodd files
                try
                {
                    // Removes the previous extraction, because ExtractToDirectory throws when a
                    // target file already exists. The empty catch covers the first run, when the
                    // folder does not exist yet.
                    System.IO.Directory.Delete(folderIODD + "iodd_" + vendor_id.ToString() + "_" + device_id.ToString() + "\\", true);
                }
                catch { }

                //Extract zip file 
                System.IO.Compression.ZipFile.ExtractToDirectory(folderIODD + "iodd_" + vendor_id.ToString() + "_" + device_id.ToString() + ".zip",
                                                                  folderIODD + "iodd_" + vendor_id.ToString() + "_" + device_id.ToString() + "\\");

                if (Directory.Exists(folderIODD + "iodd_" + vendor_id.ToString() + "_" + device_id.ToString() + "\\"))
                {
                    string selectedIODDFile = null;

                    // Searches only the top level of the extracted folder and takes the first file
                    // whose name contains the revision-specific suffix.
                    if (use_iodd_version_1_0_1)
                        selectedIODDFile = Directory.GetFiles(folderIODD + "iodd_" + vendor_id.ToString() + "_" + device_id.ToString() + "\\").
                            FirstOrDefault(e => Path.GetFileName(e).Contains("IODD1.0.1.xml"));
                    else
                        selectedIODDFile = Directory.GetFiles(folderIODD + "iodd_" + vendor_id.ToString() + "_" + device_id.ToString() + "\\").
                            FirstOrDefault(e => Path.GetFileName(e).Contains("IODD1.1.xml"));

                    // File.Exists returns false for null, so an archive without a matching file
                    // ends here with no change to the device.
                    if (File.Exists(selectedIODDFile))
                    {
                        string rawdata = "";
                        IOLinkProcessData iolinkprocessdata;
                        List<IOLParameter> parameters_m;
                        List<IOLParameter> parameters_m_default;
                        List<IOLMenu> iOLMenuSetObservator = null;
                        List<IOLMenu> iOLMenuSetMaintenance = null;
                        List<IOLMenu> iOLMenuSetSpecialist = null;
                        IODDItem iodditem_read;

                        if (use_iodd_version_1_0_1)
                        {
                            IOLinkHelpers.ParseIODD101File(this, selectedIODDFile, true, false, out rawdata, out iolinkprocessdata, out parameters_m, out parameters_m_default, out iOLMenuSetObservator, out iOLMenuSetMaintenance, out iOLMenuSetSpecialist, out iodditem_read);
                        }
                        else
                        {
                            IOLinkHelpers.ParseIODDFile(this, selectedIODDFile, true, false, out rawdata, out iolinkprocessdata, out parameters_m, out parameters_m_default, out iOLMenuSetObservator, out iOLMenuSetMaintenance, out iOLMenuSetSpecialist, out iodditem_read);
                        }

                        //Update IODD database
                        APModuleRef.ApNetworkModelRef.ParentModel.RefreshIODDDatabase();

                        FullImage = APIODD.IODDDBFile.IODDDBFolderPath + iodditem_read.FolderName + "\\" + iodditem_read.FileImageName;
                        FullLogo = APIODD.IODDDBFile.IODDDBFolderPath + iodditem_read.FolderName + "\\" + iodditem_read.FileVendorLogo;
                        FullIcon = APIODD.IODDDBFile.IODDDBFolderPath + iodditem_read.FolderName + "\\" + iodditem_read.FileIconName;
                        FullIODD = APIODD.IODDDBFile.IODDDBFolderPath + iodditem_read.FolderName + "\\" + iodditem_read.FileName;
                        UsedIODD = iodditem_read.FileName;

                        if (VendorName == "" || VendorName == "n/a") VendorName = iodditem_read.VendorName;
                        DeviceName = iodditem_read.DeviceName;

                        ProcessDataIODD = iolinkprocessdata;
                        IOLParameters = new ObservableCollection<IOLParameter>(parameters_m);
                        IOLDefaultParameters = new ObservableCollection<IOLParameter>(parameters_m_default);

                        if (iOLMenuSetObservator != null)
                            IOLObservationData = new ObservableCollection<IOLMenu>(iOLMenuSetObservator);
                        else IOLObservationData = null;
                        if (iOLMenuSetMaintenance != null)
                            IOLMaintenanceData = new ObservableCollection<IOLMenu>(iOLMenuSetMaintenance);
                        else IOLMaintenanceData = null;
                        if (iOLMenuSetSpecialist != null)
                            IOLSpecialistData = new ObservableCollection<IOLMenu>(iOLMenuSetSpecialist);
                        else IOLSpecialistData = null;
                        // Assigning UserRole to itself reruns its setter, rebuilding the four
                        // displayed menus from the data sets just loaded.
                        UserRole = UserRole;
                    }
                }
            }
            catch (Exception ex)
            {
                APModuleRef?.CreateLogEntry(LogLevel.Error, "Failed to get iodd: " + ex.Message);
            }
        }

        /// <summary>
        /// Copies the detected vendor id into the configuration target; if the two differ,
        /// ConfigurationStatus turns false.
        /// </summary>
        [RelayCommand]
        private void TakeVendorId()
        {
            TargetVendorID = VendorId;
        }

        /// <summary>
        /// Same for the device id.
        /// </summary>
        [RelayCommand]
        private void TakeDeviceId()
        {
            TargetDeviceID = DeviceId;
        }

        /// <summary>
        /// Flips Online; its setter connects and starts the polling thread, or stops it and closes
        /// the client.
        /// </summary>
        [RelayCommand]
        private void UpdateIO()
        {
            Online = !Online;
        }
        #endregion

        #region IODD Updater
        /// <summary>
        /// Loads a firmware package for a later FirmwareUpdate. An .iolfw file is extracted into
        /// AP_Tool\IOL\DeviceUpdate under the temp folder; an .xml file is used in place from its
        /// own folder. The package XML, named like the chosen file with .iolfw replaced by .xml
        /// (fw.iolfw gives fw.xml), is deserialized into fwDataXml. Its Blob file name picks the
        /// binary read into fwData, and a text summary goes to IOLFWPackageString. Any exception is
        /// swallowed, so a failed import keeps whatever fields it had already set.
        /// </summary>
        [RelayCommand]
        public async void ImportIOLFWPackage()
        {
            IDialogService dialogService = new ZalleviaDialogService();

            try
            {
                FileDialogViewModel vm = new FileDialogViewModel
                {
                    Title = "Select .iolfw/.xml file for IO-Link fw package",
                    InitialDirectory = "c",
                    Filter = "IO-Link FW package|*.iolfw;*.xml"
                };

                // The dialog is awaited, so the caller gets control back at this point. Because
                // the method is async void, the catch below is the only handler for exceptions
                // raised after the await.
                var result2 = await dialogService.ShowOpenFileDialogAsync(vm);

                if (result2 == Zallevia.DialogService.DialogResult.OK)
                {
                    string folderIOLDeviceUpdate = Path.GetTempPath() + "AP_Tool\\IOL\\DeviceUpdate\\";

                    // The extraction folder is created first so the archive extraction below can
                    // write into it.
                    if (!Directory.Exists(Path.GetTempPath() + "AP_Tool\\IOL\\DeviceUpdate\\"))
                        Directory.CreateDirectory(Path.GetTempPath() + "AP_Tool\\IOL\\DeviceUpdate\\");

                    // The extension test ignores case. For an .xml file, the folder becomes the
                    // file's own directory plus a separator, so the binary named inside the XML
                    // has to sit next to it.
                    if (Path.GetExtension(vm.FileName).Equals(".xml", StringComparison.OrdinalIgnoreCase))
                        folderIOLDeviceUpdate = Path.GetDirectoryName(vm.FileName) + Path.DirectorySeparatorChar;
                    else
                    using (FileStream fs = File.OpenRead(vm.FileName))
                    {
                        using (ZipArchive archive = new ZipArchive(fs))
                        {
                            // Two passes over the archive. Entries with an empty Name are
                            // directory entries and are created first; file entries are then
                            // extracted with overwrite. Each target goes through
                            // GetExtractionPath, which throws for an entry resolving outside the
                            // folder, ending the import in the catch.
                            archive.Entries.Where(o => o.Name == string.Empty && !System.IO.Directory.Exists(GetExtractionPath(folderIOLDeviceUpdate, o.FullName))).ToList().ForEach(o => Directory.CreateDirectory(GetExtractionPath(folderIOLDeviceUpdate, o.FullName)));
                            archive.Entries.Where(o => o.Name != string.Empty).ToList().ForEach(e => e.ExtractToFile(GetExtractionPath(folderIOLDeviceUpdate, e.FullName), true));
                        }
                    }

                    // Only the chosen file's name is used. The XML is read from
                    // folderIOLDeviceUpdate, which is either the extraction folder or the .xml
                    // file's own folder.
                    string file = Path.GetFileName(vm.FileName).Replace(".iolfw", ".xml");
                    fwDataXml = new IOLinkFWData();

                    var serializerIOLinkFWData = new XmlSerializer(typeof(IOLinkFWData));

                    using (var reader = new StreamReader(folderIOLDeviceUpdate + file))
                    {
                        fwDataXml = (serializerIOLinkFWData.Deserialize(reader) as IOLinkFWData);
                    }

                    // Blob.fileName is resolved relative to the package folder.
                    binaryFile = folderIOLDeviceUpdate + fwDataXml.Blob.fileName;
                    fwData = File.ReadAllBytes(binaryFile);

                    fwXmlRawData = File.ReadAllBytes(folderIOLDeviceUpdate + file);
                    // Reset first, so a package without a crc attribute does not keep the CRC-free
                    // bytes of a previously imported package.
                    fwXmlRawDataWithoutCRC = null;

                    // Cuts the crc attribute value out of the raw XML. The scan starts 5 bytes
                    // past the first position PatternAt reports (the pattern's length) and stops
                    // at the first byte 34 that is followed by byte 32 or 62. The result keeps
                    // everything before the scan start plus everything from that byte on. A match
                    // at 100 with the stop byte at 112 keeps bytes 0 to 104 and 112 onward,
                    // dropping the seven bytes 105 to 111.
                    var positions = GenericHelpers.PatternAt(fwXmlRawData, Encoding.ASCII.GetBytes("crc=\""));
                    if (positions != null)
                    {
                        for (int i = positions.First() + 5; i < fwXmlRawData.Length - 1; i++)
                        {
                            if (fwXmlRawData[i] == 34)
                            {
                                if (fwXmlRawData[i + 1] == 32 || fwXmlRawData[i + 1] == 62)
                                {
                                    fwXmlRawDataWithoutCRC = GenericHelpers.ConcatArrays(fwXmlRawData.Take(positions.First() + 5).ToArray(), fwXmlRawData.Skip(i).ToArray());
                                    break;
                                }
                            }
                        }
                    }

                    string hw_key_collection = "";
                    int index = 0;
                    // Hardware keys are numbered from 0 in the summary, one three-line block per
                    // key.
                    foreach (var e in fwDataXml.MetaInfo.HardwareIdKeyCollection)
                    {
                        hw_key_collection += "    Hardware ID Key " + index.ToString() + "\n" +
                        "      ID Pattern\t\t " + e.idPattern + "\n" +
                        "      Product Name\t\t " + e.productName + "\n" +
                        "      Product ID\t\t " + e.productId + "\n";
                        index++;
                    }

                    // Display text with tabs and newlines. It reflects only the package file; the
                    // device is not contacted during import.
                    IOLFWPackageString = "IOLink FW Data\n" +
                                         "  CRC\t " + fwDataXml.crc.ToString() + "\n\n" +
                                         "DocumentInfo\n" +
                                         "  Version\t\t " + fwDataXml.DocumentInfo.version + "\n" +
                                         "  Release Date\t " + fwDataXml.DocumentInfo.releaseDate.ToString() + "\n" +
                                         "  Copyright\t\t " + fwDataXml.DocumentInfo.copyright + "\n\n" +
                                         "MetaInfo\n" +
                                         "  Vendor ID\t\t\t " + fwDataXml.MetaInfo.vendorId.ToString() + "\n" +
                                         "  Vendor Name\t\t " + fwDataXml.MetaInfo.vendorName + "\n" +
                                         "  FW Revision\t\t " + fwDataXml.MetaInfo.fwRevision + "\n" +
                                         "  FW Password Required\t " + fwDataXml.MetaInfo.fwPasswordRequired.ToString() + "\n" +
                                         "  FW Activation Ret. Cnt\t " + fwDataXml.MetaInfo.fwActivationRetryCount.ToString() + "\n" +
                                         "  Hardware ID Key Collection\n" + hw_key_collection +
                                         "\nBlob\n" +
                                         "  FileName\t\t " + fwDataXml.Blob.fileName;
                }
            }
            catch { }
        }

        /// <summary>
        /// Resolves an archive entry name against the base folder and returns the full path,
        /// throwing IOException when the result lies outside that folder. The base gets a trailing
        /// separator first, so a sibling whose name merely starts the same fails the prefix test:
        /// base ...\DeviceUpdate\ rejects ...\DeviceUpdate2\a.bin. An entry "..\a.bin" resolves one
        /// level up and is rejected as well. The comparison ignores case.
        /// </summary>
        private static string GetExtractionPath(string baseFolder, string entryName)
        {
            string basePath = Path.GetFullPath(baseFolder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;

            string fullPath = Path.GetFullPath(Path.Combine(basePath, entryName));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Archive entry is outside the target directory: " + entryName);

            return fullPath;
        }

        /// <summary>
        /// Runs FirmwareUpdateTask on a new background STA thread at highest priority and returns
        /// at once. As a background thread, it does not keep the process alive. Progress and
        /// outcome are reported only through the notifying firmware properties.
        /// </summary>
        [RelayCommand]
        private void FirmwareUpdate()
        {
            Thread myThread = new Thread(() => FirmwareUpdateTask());
            myThread.IsBackground = true;
            myThread.Priority = ThreadPriority.Highest;
            myThread.SetApartmentState(ApartmentState.STA);
            myThread.Name = "IOLDeviceFWUpdate";
            myThread.Start();
        }

        /// <summary>
        /// Performs the update in a fixed order. It connects, reads the hardware id key (0x43FE)
        /// and requires a matching idPattern in the package, checks the package CRC (warning only)
        /// and reads boot mode status (0x43FF). It then enters the bootloader if needed, opens a
        /// BLOB over 0x0032, streams the binary, sends the checksum and FINISH, sends 0x53
        /// (BM_ACTIVATE in the log) and waits for boot mode to end. Most failing steps log, append
        /// to IOLFWUpdateString, set status 2 and return; failures after the BLOB is started also
        /// attempt a device reset with system command 0x80.
        /// </summary>
        void FirmwareUpdateTask()
        {
            // Clears the visible results of a previous run before anything else.
            IOLFWUpdateString = "";
            IOLFWProgress = 0.0f;
            IOLFWTransferProgress = 0.0f;
            IOLFWStatusString = "Status - Idle";
            FirmwareUpdateStatus = 3;

            var sw = new Stopwatch();

            // Without a module or network model there is no client to use, so the run ends as an
            // error before touching the device.
            if (APModuleRef == null || APModuleRef.ApNetworkModelRef == null)
            {
                IOLFWStatusString = "Status - Error";
                FirmwareUpdateStatus = 2;
                return;
            }

            // Module index and port are captured once, so the whole run addresses the same port
            // even if Port changes meanwhile.
            ushort ap_addr = APModuleRef.APIndex;
            int port_nr = Port;
            int error_code;
            string error_msg;

            try
            {
                sw.Start();

                // Same CRC-stripping scan as in ImportIOLFWPackage, repeated on the stored raw
                // XML.
                var positions = GenericHelpers.PatternAt(fwXmlRawData, Encoding.ASCII.GetBytes("crc=\""));
                if (positions != null)
                {
                    for (int i = positions.First() + 5; i < fwXmlRawData.Length - 1; i++)
                    {
                        if (fwXmlRawData[i] == 34)
                        {
                            if (fwXmlRawData[i + 1] == 32 || fwXmlRawData[i + 1] == 62)
                            {
                                fwXmlRawDataWithoutCRC = GenericHelpers.ConcatArrays(fwXmlRawData.Take(positions.First() + 5).ToArray(), fwXmlRawData.Skip(i).ToArray());
                                break;
                            }
                        }
                    }
                }

                error_msg = "";

                try
                {
                    // A nonzero Init result means no connection, and the run ends before any ISDU
                    // access.
                    if (APModuleRef.ApNetworkModelRef.SMIClient.Init(false, out error_msg) != 0)
                    {
                        APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, "Failed to connect to SMI master: " + error_msg);
                        IOLFWStatusString = "Status - Error";
                        FirmwareUpdateStatus = 2;
                        return;
                    }

                    byte[] tmpData = null;
                    // Check if fw matches hw

                    error_code = APModuleRef.ApNetworkModelRef.SMIClient.ReadISDU(ap_addr, 0, 0x43FE, (byte)port_nr, ref tmpData, ref error_msg);

                    if (error_code != 0)
                    {
                        APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, string.Format("IOLDeviceFirmwareUpdate: Failed to read HWIDKey. ISDU=0x{0:X4} result=0x{1:X4}", 0x43FE, error_code));
                        IOLFWUpdateString += string.Format("Error: Failed to read HWIDKey. ISDU=0x{0:X4} result=0x{1:X4}\n", 0x43FE, error_code);
                        APModuleRef.ApNetworkModelRef.SMIClient.Close();
                        FirmwareUpdateStatus = 2;
                        IOLFWStatusString = "Status - Error";
                        return;
                    }


                    // The device's key is decoded as UTF-8 and compared as plain text with each
                    // idPattern, after trailing NULs are removed from both. A 16-byte reply
                    // holding a 10-character key padded with zeros therefore matches that
                    // 10-character pattern. The first match is taken; no match ends the run.
                    HardwareIdKeyT tmphw = fwDataXml.MetaInfo.HardwareIdKeyCollection.FirstOrDefault(e => e.idPattern.TrimEnd('\0') == Encoding.UTF8.GetString(tmpData).TrimEnd('\0'));
                    if (tmphw == null)
                    {
                        APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, string.Format("IOLDeviceFirmwareUpdate: HWIDKey does not match. ISDU={0:X4} HWKey={1}", 0x43FE, Encoding.UTF8.GetString(tmpData)));
                        IOLFWUpdateString += string.Format("Error: HWIDKey does not match. ISDU={0:X4} HWKey={1}\n", 0x43FE, Encoding.UTF8.GetString(tmpData));
                        APModuleRef.ApNetworkModelRef.SMIClient.Close();
                        FirmwareUpdateStatus = 2;
                        IOLFWStatusString = "Status - Error";
                        return;
                    }

                    //Just a warning somethings wrong if crc is not matching - continue anyway
                    
                    if (fwDataXml.crc != GenericHelpers.Crc32.Get(GenericHelpers.ConcatArrays(fwXmlRawDataWithoutCRC, fwData)))
                    {
                        // The expected value is GenericHelpers.Crc32.Get over the CRC-free XML
                        // bytes followed by the binary, compared with the crc stored in the
                        // package.
                        APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Warning, string.Format("IOLDeviceFirmwareUpdate: CRC checksum does not match. CRC(xml)={0} CRC(bin)={1}. Try to continue as there maybe some fw files with incorrect crc...", fwDataXml.crc, GenericHelpers.Crc32.Get(GenericHelpers.ConcatArrays(fwXmlRawDataWithoutCRC, fwData))));
                        IOLFWUpdateString += string.Format("Warning: CRC checksum does not match. CRC(xml)={0} CRC(bin)={1}. Try to continue as there maybe some fw files with incorrect crc...\n", fwDataXml.crc, GenericHelpers.Crc32.Get(GenericHelpers.ConcatArrays(fwXmlRawDataWithoutCRC, fwData)));
                        FirmwareUpdateStatus = 4;
                    }

                    //Check BootMode status
                    error_code = APModuleRef.ApNetworkModelRef.SMIClient.ReadISDU(ap_addr, 0, 0x43FF, (byte)port_nr, ref tmpData, ref error_msg);
                    if (error_code != 0)
                    {
                        APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, string.Format("IOLDeviceFirmwareUpdate: Failed to check bootmode status. ISDU=0x{0:X4} result=0x{1:X4}", 0x43FF, error_code));
                        IOLFWUpdateString += string.Format("Error: Failed to check bootmode status. ISDU=0x{0:X4} result=0x{1:X4}\n", 0x43FF, error_code);
                        APModuleRef.ApNetworkModelRef.SMIClient.Close();
                        IOLFWStatusString = "Status - Error";
                        FirmwareUpdateStatus = 2;
                        return;
                    }

                    IOLFWProgress = 4.0f;

                    // The first status byte decides. 0 means the bootloader still has to be
                    // entered, 1 means it is already active. Any other value, or an empty reply,
                    // ends in an error branch without a device reset.
                    if (tmpData != null && tmpData.Length > 0)
                    {
                        if (tmpData[0] == 0 || tmpData[0] == 1)
                        {
                            if (tmpData[0] == 0)
                            {
                                //Enter Bootloader
                                if (fwDataXml.MetaInfo.fwPasswordRequired)
                                {
                                    error_code = APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(ap_addr, 0, 0x0001, (byte)port_nr, Encoding.ASCII.GetBytes(FirmwarePassword), ref error_msg);
                                    if (error_code != 0)
                                    {
                                        APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, string.Format("IOLDeviceFirmwareUpdate: Failed to write FW-Password. ISDU=0x{0:X4} result=0x{1:X4}", 0x0001, error_code));
                                        IOLFWUpdateString += string.Format("Error: Failed to write FW-Password. ISDU=0x{0:X4} result=0x{1:X4}\n", 0x0001, error_code);
                                        APModuleRef.ApNetworkModelRef.SMIClient.Close();
                                        FirmwareUpdateStatus = 2;
                                        IOLFWStatusString = "Status - Error";
                                        FirmwareUpdateStatus = 2;
                                        return;
                                    }
                                    else
                                    {
                                        APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Info, string.Format("IOLDeviceFirmwareUpdate: Password successful transmitted"));
                                        IOLFWUpdateString += string.Format("Info: Password successful transmitted\n");
                                    }
                                }

                                // Fixed sequence of command bytes, written one at a time as system
                                // commands to index 0x02. A failing byte is logged, but the
                                // remaining bytes are still sent. Whether the bootloader started
                                // is decided only by the poll that follows.
                                List<byte> cmds = new List<byte>();
                                cmds.Add(0x50);
                                cmds.Add(0x51);
                                cmds.Add(0x52);
                                cmds.Add(0x51);
                                cmds.Add(0x51);
                                cmds.Add(0x51);
                                cmds.Add(0x51);
                                cmds.Add(0x52);
                                cmds.Add(0x51);

                                foreach (byte cmd in cmds)
                                {
                                    error_code = APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(ap_addr, 0, 0x02, (byte)port_nr, new byte[] { cmd }, ref error_msg);
                                    if (error_code != 0)
                                    {
                                        APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, string.Format("IOLDeviceFirmwareUpdate: Unlock Bootmode failed. ISDU=0x{0:X4} CmdArg=0x{1:X2} result=0x{2:X4}", 0x02, cmd, error_code));
                                        IOLFWUpdateString += string.Format("Error: Unlock Bootmode failed. ISDU=0x{0:X4} CmdArg=0x{1:X2} result=0x{2:X4}\n", 0x02, cmd, error_code);
                                    }
                                }

                                //Check BootMode status
                                bool bootloader_activation = false;
                                // Polls boot mode once a second, at most five times, so about five
                                // seconds in all. A failed read is only logged, because the device
                                // may be restarting.
                                int loops = 5;
                                while (!bootloader_activation && loops > 0)
                                {
                                    Thread.Sleep(1000);
                                    error_code = APModuleRef.ApNetworkModelRef.SMIClient.ReadISDU(ap_addr, 0, 0x43FF, (byte)port_nr, ref tmpData, ref error_msg);
                                    if (error_code != 0)
                                    {
                                        APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Info, string.Format("IOLDeviceFirmwareUpdate: Read Bootmode Status. ISDU=0x{0:X4} result=0x{1:X4}. Try again because Device could be rebooting...", 0x43FF, error_code));
                                        IOLFWUpdateString += string.Format("Info: Read Bootmode Status. ISDU=0x{0:X4} result=0x{1:X4}. Try again because Device could be rebooting...\n", 0x43FF, error_code);
                                    }

                                    if (tmpData != null && tmpData.Length > 0)
                                    {
                                        if (tmpData[0] == 1)
                                        {
                                            bootloader_activation = true;
                                            break;
                                        }
                                    }

                                    loops--;
                                }

                                if (!bootloader_activation)
                                {
                                    APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, string.Format("IOLDeviceFirmwareUpdate: Device failed to activate Bootloader"));
                                    IOLFWUpdateString += string.Format("Error: Device failed to activate Bootloader\n");
                                    FirmwareUpdateStatus = 2;
                                    IOLFWStatusString = "Status - Error";
                                    FirmwareUpdateStatus = 2;
                                    return;
                                }
                                else
                                {
                                    APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Info, string.Format("IOLDeviceFirmwareUpdate: Bootloader activated"));
                                    IOLFWUpdateString += string.Format("Info: Bootloader activated\n");
                                }
                            }
                            else
                            {
                                APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Info, string.Format("IOLDeviceFirmwareUpdate: Bootloader already active - No need to activate."));
                                IOLFWUpdateString += string.Format("IOLDeviceFirmwareUpdate: Bootloader already active - No need to activate.\n");
                            }
                            // Reached with the bootloader active on both paths; the status text
                            // changes before the transfer begins.
                            IOLFWStatusString = "Status - Bootloader active";

                            //Start BLOB transfer
                            IOLFWProgress = 10.0f;
                            // START is followed by the two bytes 0x00 0x01, and the id read back
                            // from 0x0031 must then equal 1.
                            error_code = APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(ap_addr, 0, 0x0032, (byte)port_nr, new byte[] { IOL_BLOB_START, 0x00, 0x01 }, ref error_msg);

                            if (error_code != 0)
                            {
                                APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, string.Format("IOLDeviceFirmwareUpdate: Failed to write BLOB Id. ISDU=0x{0} result=0x{1}", 0x0032, error_code));
                                APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Info, "Try to reset IOL device...");
                                IOLFWUpdateString += string.Format("Error: Failed to write BLOB Id. ISDU=0x{0} result=0x{1} --> Try to reset IOL device\n", 0x0032, error_code);
                                // The reset's own result is ignored; the run ends as an error
                                // either way.
                                APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(ap_addr, 0, 0x0002, (byte)port_nr, new byte[] { 0x80 }, ref error_msg);
                                APModuleRef.ApNetworkModelRef.SMIClient.Close();
                                IOLFWStatusString = "Status - Error";
                                FirmwareUpdateStatus = 2;
                                return;
                            }

                            error_code = APModuleRef.ApNetworkModelRef.SMIClient.ReadISDU(ap_addr, 0, 0x0031, (byte)port_nr, ref tmpData, ref error_msg);
                            if (error_code != 0)
                            {
                                APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, string.Format("IOLDeviceFirmwareUpdate: Failed to read BLOB Id. ISDU=0x{0:X4} result=0x{1:X4}", 0x0031, error_code));
                                APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Info, "Try to abort BLOB transfer...");
                                // Once the BLOB has been opened, a failure sends ABORT first,
                                // pauses 100 ms, then tries the reset.
                                APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(ap_addr, 0, 0x0032, (byte)port_nr, new byte[] { IOL_BLOB_ABORT }, ref error_msg);
                                Thread.Sleep(100);
                                APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Info, "Try to reset IOL device...");
                                IOLFWUpdateString += string.Format("Error: Failed to read BLOB Id. ISDU=0x{0:X4} result=0x{1:X4} --> Try to reset IOL device\n", 0x0031, error_code);
                                APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(ap_addr, 0, 0x0002, (byte)port_nr, new byte[] { 0x80 }, ref error_msg);
                                APModuleRef.ApNetworkModelRef.SMIClient.Close();
                                FirmwareUpdateStatus = 2;
                                IOLFWStatusString = "Status - Error";
                                return;
                            }

                            // A reply that is not exactly two bytes skips the rest without a log
                            // entry or status change, and the run continues to the Idle reset at
                            // the end of the method.
                            if (tmpData != null && tmpData.Length == 2)
                            {
                                // The id arrives most significant byte first. Reversing it before
                                // BitConverter, which reads little-endian on a little-endian host,
                                // turns 00 01 into 1.
                                ushort id = BitConverter.ToUInt16(tmpData.Reverse().ToArray(), 0);

                                if (id == 1)
                                {
                                    error_code = APModuleRef.ApNetworkModelRef.SMIClient.ReadISDU(ap_addr, 0, 0x0032, (byte)port_nr, ref tmpData, ref error_msg);
                                    if (error_code != 0)
                                    {
                                        APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, string.Format("IOLDeviceFirmwareUpdate: Check BLOB Info failed. ISDU=0x{0:X4} result=0x{1:X4}", 0x0032, error_code));
                                        APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Info, "Try to abort BLOB transfer...");
                                        APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(ap_addr, 0, 0x0032, (byte)port_nr, new byte[] { IOL_BLOB_ABORT }, ref error_msg);
                                        Thread.Sleep(100);
                                        APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Info, "Try to reset IOL device...");
                                        IOLFWUpdateString += string.Format("Error: Check BLOB Info failed. ISDU=0x{0:X4} result=0x{1:X4} --> Try to reset IOL device...\n", 0x0032, error_code);
                                        APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(ap_addr, 0, 0x0002, (byte)port_nr, new byte[] { 0x80 }, ref error_msg);
                                        APModuleRef.ApNetworkModelRef.SMIClient.Close();
                                        FirmwareUpdateStatus = 2;
                                        IOLFWStatusString = "Status - Error";
                                        return;
                                    }

                                    // The info reply must be six bytes: a command byte, the
                                    // maximum BLOB size in four bytes most significant first, and
                                    // the maximum ISDU content size in one byte.
                                    if (tmpData != null && tmpData.Length == 6)
                                    {
                                        // remain, pos and cnt track the bytes left, the bytes sent
                                        // and the segment counter for the loop below.
                                        int remain = fwData.Length;
                                        int pos = 0;
                                        int cnt = 0;
                                        byte cmd = tmpData[0];
                                        // Reversing all six bytes puts the four size bytes, still
                                        // at positions 1 to 4, in little-endian order. For
                                        // example, 11 00 01 00 00 40 reverses to 40 00 00 01 00
                                        // 11, whose bytes 1 to 4 read as 0x00010000 = 65536.
                                        // maxContent comes from the unreversed array, here 0x40 =
                                        // 64.
                                        uint maxBlob = BitConverter.ToUInt32(tmpData.Reverse().ToArray(), 1);
                                        byte maxContent = tmpData[5];

                                        if (cmd != 0x11)
                                        {
                                            APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, string.Format("IOLDeviceFirmwareUpdate: Check BLOB Info failed. Cmd=0x{0:X2}. Should be 0x11", cmd));
                                            APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Info, "Try to abort BLOB transfer...");
                                            APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(ap_addr, 0, 0x0032, (byte)port_nr, new byte[] { IOL_BLOB_ABORT }, ref error_msg);
                                            Thread.Sleep(100);
                                            APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Info, "Try to reset IOL device...");
                                            IOLFWUpdateString += string.Format("Error: Check BLOB Info failed. Cmd=0x{0:X2}. Should be 0x11 --> Try to reset IOL device...\n", cmd);
                                            APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(ap_addr, 0, 0x0002, (byte)port_nr, new byte[] { 0x80 }, ref error_msg);
                                            APModuleRef.ApNetworkModelRef.SMIClient.Close();
                                            FirmwareUpdateStatus = 2;
                                            IOLFWStatusString = "Status - Error";
                                            return;
                                        }

                                        APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Info, string.Format("IOLDeviceFirmwareUpdate: Check BLOB Info. MaxBlobSize={0} MaxISDUSize={1}", maxBlob, maxContent));
                                        IOLFWUpdateString += string.Format("Info: Check BLOB Info. MaxBlobSize={0} MaxISDUSize={1}\n", maxBlob, maxContent);

                                        // Retry budget for the whole transfer: three failed writes
                                        // in total, not per chunk, end the loop.
                                        int errorcounting = 3;

                                        IOLFWStatusString = "Status - Transferring";

                                        //Write data in blob
                                        while (remain > 0 && errorcounting > 0)
                                        {
                                            // Each write carries one header byte plus up to
                                            // maxContent - 1 data bytes. With maxContent 64 and a
                                            // 200-byte binary, the chunks are 63, 63, 63 and 11.
                                            // The first three carry SEGMENT|0, |1 and |2; the last
                                            // carries LAST because remain no longer exceeds chunk.
                                            int chunk = Math.Min(remain, maxContent - 1);
                                            error_code = APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(ap_addr, 0, 0x0032, (byte)port_nr, GenericHelpers.ConcatArrays(new byte[] { remain > chunk ? (byte)(IOL_BLOB_SEGMENT | cnt) : IOL_BLOB_LAST }, fwData.Skip(pos).Take(chunk).ToArray()), ref error_msg);
                                            if (error_code != 0)
                                            {
                                                APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, string.Format("IOLDeviceFirmwareUpdate: Write BLOB of binary failed. ISDU=0x{0:X4} Offset={1} result=0x{2:X4}", 0x0032, pos, error_code));
                                                IOLFWUpdateString += string.Format("Error: Write BLOB of binary failed. ISDU=0x{0:X4} Offset={1} result=0x{2:X4}\n", 0x0032, pos, error_code);
                                                // A failed write leaves pos, remain and cnt
                                                // unchanged, so the same chunk is sent again with
                                                // the same header.
                                                errorcounting--;
                                            }
                                            else
                                            {
                                                // The counter wraps from 15 back to 0, so after 16
                                                // segments it restarts at SEGMENT|0 and stays within
                                                // the header's low four bits.
                                                cnt = (++cnt) % 16;
                                                remain -= chunk;
                                                pos += chunk;
                                                // 100 of 200 bytes sent gives transfer progress 50
                                                // and overall progress 10 + 50 * 0.8 = 50.
                                                IOLFWTransferProgress = (float)((float)pos / (float)fwData.Length * 100.0f);
                                                IOLFWProgress = 10.0f + (IOLFWTransferProgress * 0.8f);
                                            }
                                        }

                                        IOLFWProgress = 94.0f;

                                        // Only a complete transfer continues to the checksum. If
                                        // data is left after three failures, the else branch
                                        // resets the device.
                                        if (remain <= 0)
                                        {
                                            // The CRC command carries the bytes
                                            // GenericHelpers.ComputeIOLChecksumBytes returns for
                                            // the whole binary, separate from the package CRC
                                            // checked earlier.
                                            error_code = APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(ap_addr, 0, 0x0032, (byte)port_nr, GenericHelpers.ConcatArrays(new byte[] { IOL_BLOB_CRC }, GenericHelpers.ComputeIOLChecksumBytes(fwData)), ref error_msg);
                                            if (error_code != 0)
                                            {
                                                APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, string.Format("IOLDeviceFirmwareUpdate: Write BLOB_CRC failed. ISDU={0} result={1}", 0x0032, error_code));
                                                APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Info, "Try to abort BLOB transfer...");
                                                APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(ap_addr, 0, 0x0032, (byte)port_nr, new byte[] { IOL_BLOB_ABORT }, ref error_msg);
                                                Thread.Sleep(100);
                                                APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Info, "Try to reset IOL device...");
                                                IOLFWUpdateString += string.Format("Error: Write BLOB_CRC failed. ISDU={0} result={1} --> Try to reset IOL device...\n", 0x0032, error_code);
                                                APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(ap_addr, 0, 0x0002, (byte)port_nr, new byte[] { 0x80 }, ref error_msg);
                                                APModuleRef.ApNetworkModelRef.SMIClient.Close();
                                                FirmwareUpdateStatus = 2;
                                                IOLFWStatusString = "Status - Error";
                                                return;
                                            }

                                            // FINISH closes the BLOB after the checksum write
                                            // succeeded.
                                            error_code = APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(ap_addr, 0, 0x0032, (byte)port_nr, new byte[] { IOL_BLOB_FINISH }, ref error_msg);
                                            if (error_code != 0)
                                            {
                                                APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, string.Format("IOLDeviceFirmwareUpdate: Write BLOB_Finish. ISDU=0x{0:X4} result=0x{1:X4}", 0x0032, error_code));
                                                APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Info, "Try to reset IOL device...");
                                                IOLFWUpdateString += string.Format("Error: Write BLOB_Finish. ISDU=0x{0:X4} result=0x{1:X4} --> Try to reset IOL device...\n", 0x0032, error_code);
                                                APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(ap_addr, 0, 0x0002, (byte)port_nr, new byte[] { 0x80 }, ref error_msg);
                                                APModuleRef.ApNetworkModelRef.SMIClient.Close();
                                                FirmwareUpdateStatus = 2;
                                                IOLFWStatusString = "Status - Error";
                                                return;
                                            }

                                            IOLFWProgress = 96.0f;

                                            // System command 0x53, called BM_ACTIVATE in the log,
                                            // is written after FINISH; the poll below then waits
                                            // for boot mode to end.
                                            error_code = APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(ap_addr, 0, 0x02, (byte)port_nr, new byte[] { 0x53 }, ref error_msg);
                                            if (error_code != 0)
                                            {
                                                APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, string.Format("IOLDeviceFirmwareUpdate: BM_ACTIVATE failed. ISDU=0x{0:X4} result=0x{1:X4}", 0x02, error_code));
                                                APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Info, "Try to reset IOL device...");
                                                IOLFWUpdateString += string.Format("Error: BM_ACTIVATE failed. ISDU=0x{0:X4} result=0x{1:X4} --> Try to reset IOL device...\n", 0x02, error_code);
                                                APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(ap_addr, 0, 0x0002, (byte)port_nr, new byte[] { 0x80 }, ref error_msg);
                                                APModuleRef.ApNetworkModelRef.SMIClient.Close();
                                                FirmwareUpdateStatus = 2;
                                                IOLFWStatusString = "Status - Error";
                                                return;
                                            }

                                            //Check bootmode deactivation
                                            bool bootloader_deactivation = true;
                                            // errorcounting is reused as the poll budget: five
                                            // reads one second apart, stopping as soon as the
                                            // first status byte is 0.
                                            errorcounting = 5;
                                            IOLFWProgress = 98.0f;
                                            while (bootloader_deactivation && errorcounting > 0)
                                            {
                                                Thread.Sleep(1000);
                                                error_code = APModuleRef.ApNetworkModelRef.SMIClient.ReadISDU(ap_addr, 0, 0x43FF, (byte)port_nr, ref tmpData, ref error_msg);
                                                if (error_code != 0)
                                                {
                                                    APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Info, string.Format("IOLDeviceFirmwareUpdate: Read Bootmode status failed. ISDU=0x{0:X4} result=0x{1:X4}. Try again because Device could be rebooting...", 0x43FF, error_code));
                                                    IOLFWUpdateString += string.Format("Info: Read Bootmode status failed. ISDU=0x{0:X4} result=0x{1:X4}. Try again because Device could be rebooting...\n", 0x43FF, error_code);
                                                }

                                                if (tmpData != null && tmpData.Length > 0)
                                                {
                                                    if (tmpData[0] == 0)
                                                    {
                                                        bootloader_deactivation = false;
                                                        break;
                                                    }
                                                }

                                                errorcounting--;
                                            }

                                            if (bootloader_deactivation)
                                            {
                                                APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, string.Format("IOLDeviceFirmwareUpdate: Device failed to deactivate Bootloader"));
                                                APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Info, "Try to reset IOL device...");
                                                IOLFWUpdateString += string.Format("Error: Device failed to deactivate Bootloader --> Try to reset IOL device...\n");
                                                APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(ap_addr, 0, 0x0002, (byte)port_nr, new byte[] { 0x80 }, ref error_msg);
                                                APModuleRef.ApNetworkModelRef.SMIClient.Close();
                                                FirmwareUpdateStatus = 2;
                                                IOLFWStatusString = "Status - Error";
                                                return;
                                            }
                                            else
                                            {
                                                IOLFWProgress = 100.0f;
                                                APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Info, string.Format("IOLDeviceFirmwareUpdate: Device deactivated Bootloader."));
                                                IOLFWUpdateString += string.Format("Info: Device deactivated Bootloader.\n");
                                                IOLFWStatusString = "Status - Finished";
                                                // The duration format gives minutes, seconds and
                                                // hundredths, so 83.45 seconds shows as 01:23.45.
                                                // The Finished text set just above is replaced by
                                                // Idle at the end of the method.
                                                APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Info, string.Format("IOLDeviceFirmwareUpdate: Successful - Duration: {0:mm\\:ss\\.ff} min", sw.Elapsed));
                                                IOLFWUpdateString += string.Format("Info: FirmwareUpdate successful. Duration: {0:mm\\:ss\\.ff} min\n", sw.Elapsed);
                                                FirmwareUpdateStatus = 1;
                                                sw.Stop();
                                            }
                                        }
                                        else
                                        {
                                            // Reached when the transfer loop stopped with data
                                            // still remaining.
                                            APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Info, "Try to reset IOL device...");
                                            IOLFWUpdateString += "Try to reset IOL device...\n";
                                            APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(ap_addr, 0, 0x0002, (byte)port_nr, new byte[] { 0x80 }, ref error_msg);
                                            APModuleRef.ApNetworkModelRef.SMIClient.Close();
                                            FirmwareUpdateStatus = 2;
                                            IOLFWStatusString = "Status - Error";
                                            return;
                                        }
                                    }
                                }
                                else
                                {
                                    APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, string.Format("IOLDeviceFirmwareUpdate: Read BLOB Id is {0}. Should be 1.", id));
                                    APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Info, "Try to reset IOL device...");
                                    IOLFWUpdateString += string.Format("Error: Read BLOB Id is {0}. Should be 1. --> Try to reset IOL device\n", id);
                                    APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(ap_addr, 0, 0x0002, (byte)port_nr, new byte[] { 0x80 }, ref error_msg);
                                    APModuleRef.ApNetworkModelRef.SMIClient.Close();
                                    FirmwareUpdateStatus = 2;
                                    IOLFWStatusString = "Status - Error";
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // The wrong-state and no-data branches neither return nor reset; they
                            // continue to the Close and Idle reset at the end of the method.
                            APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, string.Format("IOLDeviceFirmwareUpdate: Bootmode status in wrong state. Status={0}", tmpData[0]));
                            IOLFWUpdateString += string.Format("Error: Bootmode status in wrong state.. Status={0}\n", tmpData[0]);
                            IOLFWStatusString = "Status - Error";
                            FirmwareUpdateStatus = 2;
                        }
                    }
                    else
                    {
                        APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, string.Format("IOLDeviceFirmwareUpdate: Read Bootmode status failed. No data available."));
                        IOLFWUpdateString += string.Format("Error: Read Bootmode status failed. No data available.\n");
                        IOLFWStatusString = "Status - Error";
                        FirmwareUpdateStatus = 2;
                    }
                }
                catch { throw; }
            }
            catch (Exception ex)
            {
                // The inner catch rethrows, so exceptions from the device steps arrive here, where
                // they are logged and recorded and status 2 is set; the status text then goes back
                // to Idle below.
                APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, "IOLDeviceFirmwareUpdate - Exception occured:" + ex.Message);
                IOLFWUpdateString += "Exception occured:" + ex.Message;
                FirmwareUpdateStatus = 2;
            }

            // The early returns above skip these final lines, so after one of them the status text
            // stays as that branch left it.
            if (APModuleRef.ApNetworkModelRef.SMIClient != null)
            {
                APModuleRef.ApNetworkModelRef.SMIClient.Close();
            }
            IOLFWStatusString = "Status - Idle";
        }
        #endregion

        #region Parameter access
        /// <summary>
        /// Reads every default parameter whose AccessRights is not wo through its own ReadIOLParam,
        /// inside one Init/Close bracket. Without a module, network model or client it returns at
        /// once. A connect failure is logged and nothing is read. Exceptions are swallowed.
        /// </summary>
        [RelayCommand]
        public void ReadAllDefaultParams()
        {
            if (APModuleRef == null ||
                APModuleRef.ApNetworkModelRef == null ||
                APModuleRef.ApNetworkModelRef.SMIClient == null) return;

            try
            {
                string errormsg = "";

                // DevMode is passed to Init here, whereas the firmware, port-status and
                // process-data paths pass false.
                if (APModuleRef.ApNetworkModelRef.SMIClient.Init(APModuleRef.ApNetworkModelRef.DevMode, out errormsg) != 0)
                {
                    APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + errormsg);
                    return;
                }

                foreach (var e in IOLDefaultParameters)
                {
                    if (e.AccessRights != IOLAccessRights.wo)
                    {
                        e.ReadIOLParam(this);
                    }
                }

                APModuleRef.ApNetworkModelRef.SMIClient.Close();
            }
            catch { }
        }

        /// <summary>
        /// Same as ReadAllDefaultParams, but over IOLParameters.
        /// </summary>
        [RelayCommand]
        public void ReadAllDeviceParams()
        {
            if (APModuleRef == null ||
                APModuleRef.ApNetworkModelRef == null ||
                APModuleRef.ApNetworkModelRef.SMIClient == null) return;

            try
            {
                string errormsg = "";

                if (APModuleRef.ApNetworkModelRef.SMIClient.Init(APModuleRef.ApNetworkModelRef.DevMode, out errormsg) != 0)
                {
                    APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + errormsg);
                    return;
                }

                foreach (var e in IOLParameters)
                {
                    if (e.AccessRights != IOLAccessRights.wo)
                    {
                        e.ReadIOLParam(this);
                    }
                }

                APModuleRef.ApNetworkModelRef.SMIClient.Close();
            }
            catch { }
        }

        /// <summary>
        /// Writes each default parameter whose AccessRights is not wo through its own
        /// WriteIOLParam. In block mode the writes sit between system commands 0x03 and 0x04 on
        /// index 0x0002. A failed start or end command is only logged, and the writes still run.
        /// </summary>
        [RelayCommand]
        public void WriteAllDefaultParams()
        {
            if (APModuleRef == null ||
                APModuleRef.ApNetworkModelRef == null ||
                APModuleRef.ApNetworkModelRef.SMIClient == null) return;

            bool BlockParamMode = false;

            // The write mode is read once, before connecting, so changing it during a run does not
            // affect that run.
            if (SelectedParamWriteMode.Equals(WriteParameterMode.BlockParameterMode))
            {
                BlockParamMode = true;
            }

            try
            {
                string errormsg = "";

                if (APModuleRef.ApNetworkModelRef.SMIClient.Init(APModuleRef.ApNetworkModelRef.DevMode, out errormsg) != 0)
                {
                    APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + errormsg);
                    return;
                }

                if (BlockParamMode)
                {

                    // The system commands logged as ParamDownloadStart and ParamDownloadEnd frame
                    // the writes, so the device receives the parameters between them as one set.
                    if (APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(APModuleRef.APIndex, (byte)Port, 0x0002, 0, new byte[] { 0x03 }, ref errormsg) != 0)
                    {
                        APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, "Failed to send SystemCommand ParamDownloadStart: " + errormsg);
                    }
                }

                foreach (var e in IOLDefaultParameters)
                {
                    if (e.AccessRights != IOLAccessRights.wo)
                    {
                        e.WriteIOLParam(this);
                    }
                }

                if (BlockParamMode)
                {

                    if (APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(APModuleRef.APIndex, (byte)Port, 0x0002, 0, new byte[] { 0x04 }, ref errormsg) != 0)
                    {
                        APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, "Failed to send SystemCommand ParamDownloadEnd: " + errormsg);
                    }
                }

                APModuleRef.ApNetworkModelRef.SMIClient.Close();
            }
            catch { }
        }

        /// <summary>
        /// Same as WriteAllDefaultParams, but over IOLParameters.
        /// </summary>
        [RelayCommand]
        public void WriteAllDeviceParams()
        {
            if (APModuleRef == null ||
                APModuleRef.ApNetworkModelRef == null ||
                APModuleRef.ApNetworkModelRef.SMIClient == null) return;

            bool BlockParamMode = false;

            if (SelectedParamWriteMode.Equals(WriteParameterMode.BlockParameterMode))
            {
                BlockParamMode = true;
            }

            try
            {
                string errormsg = "";

                if (APModuleRef.ApNetworkModelRef.SMIClient.Init(APModuleRef.ApNetworkModelRef.DevMode, out errormsg) != 0)
                {
                    APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + errormsg);
                    return;
                }

                if (BlockParamMode)
                {

                    if (APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(APModuleRef.APIndex, (byte)Port, 0x0002, 0, new byte[] { 0x03 }, ref errormsg) != 0)
                    {
                        APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, "Failed to send SystemCommand ParamDownloadStart: " + errormsg);
                    }
                }

                foreach (var e in IOLParameters)
                {
                    if (e.AccessRights != IOLAccessRights.wo)
                    {
                        e.WriteIOLParam(this);
                    }
                }

                if (BlockParamMode)
                {
                    if (APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(APModuleRef.APIndex, (byte)Port, 0x0002, 0, new byte[] { 0x04 }, ref errormsg) != 0)
                    {
                        APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, "Failed to send SystemCommand ParamDownloadEnd: " + errormsg);
                    }
                }

                APModuleRef.ApNetworkModelRef.SMIClient.Close();
            }
            catch { }
        }

        /// <summary>
        /// role_model 0, 1 or 2 picks the observer, maintenance or specialist menu set; any other
        /// value returns before connecting. Every menu's MenuParameters are read one by one,
        /// skipping write-only ones, inside a single Init/Close bracket.
        /// </summary>
        [RelayCommand]
        public void ReadAllParams(byte role_model)
        {
            if (APModuleRef == null ||
                APModuleRef.ApNetworkModelRef == null ||
                APModuleRef.ApNetworkModelRef.SMIClient == null) return;

            try
            {
                string errormsg = "";

                ObservableCollection<IOLMenu> TmpIOLMenu = null;

                switch (role_model)
                {
                    case 0:
                        TmpIOLMenu = IOLObservationData;
                        break;

                    case 1:
                        TmpIOLMenu = IOLMaintenanceData;
                        break;

                    case 2:
                        TmpIOLMenu = IOLSpecialistData;
                        break;

                    default: return;
                }

                if (APModuleRef.ApNetworkModelRef.SMIClient.Init(APModuleRef.ApNetworkModelRef.DevMode, out errormsg) != 0)
                {
                    APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + errormsg);
                    return;
                }


                foreach (var e in TmpIOLMenu)
                {
                    foreach (var p in e.MenuParameters)
                    {
                        if (p.AccessRights != IOLAccessRights.wo)
                        {
                            p.ReadIOLParam(this);
                        }
                    }
                }

                APModuleRef.ApNetworkModelRef.SMIClient.Close();
            }
            catch { }
        }

        /// <summary>
        /// Selects the role menu set the same way as ReadAllParams, then writes its parameters,
        /// skipping write-only ones and those marked IsButton. In block mode the writes are framed
        /// by the download start and end commands.
        /// </summary>
        [RelayCommand]
        public void WriteAllParams(byte role_model)
        {
            if (APModuleRef == null ||
                APModuleRef.ApNetworkModelRef == null ||
                APModuleRef.ApNetworkModelRef.SMIClient == null) return;

            bool BlockParamMode = false;

            if (SelectedParamWriteMode.Equals(WriteParameterMode.BlockParameterMode))
            {
                BlockParamMode = true;
            }

            try
            {
                string errormsg = "";

                ObservableCollection<IOLMenu> TmpIOLMenu = null;

                switch (role_model)
                {
                    case 0:
                        TmpIOLMenu = IOLObservationData;
                        break;

                    case 1:
                        TmpIOLMenu = IOLMaintenanceData;
                        break;

                    case 2:
                        TmpIOLMenu = IOLSpecialistData;
                        break;

                    default: return;
                }


                if (APModuleRef.ApNetworkModelRef.SMIClient.Init(APModuleRef.ApNetworkModelRef.DevMode, out errormsg) != 0)
                {
                    APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + errormsg);
                    return;
                }

                if (BlockParamMode)
                {
                    if (APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(APModuleRef.APIndex, (byte)Port, 0x0002, 0, new byte[] { 0x03 }, ref errormsg) != 0)
                    {
                        APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, "Failed to send SystemCommand ParamDownloadStart: " + errormsg);
                    }
                }

                foreach (var e in TmpIOLMenu)
                {
                    foreach (var p in e.MenuParameters)
                    {
                        if (p.AccessRights != IOLAccessRights.wo && !p.IsButton)
                        {
                            p.WriteIOLParam(this);
                        }
                    }
                }

                if (BlockParamMode)
                {
                    if (APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(APModuleRef.APIndex, (byte)Port, 0x0002, 0, new byte[] { 0x04 }, ref errormsg) != 0)
                    {
                        APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, "Failed to send SystemCommand ParamDownloadEnd: " + errormsg);
                    }
                }

                APModuleRef.ApNetworkModelRef.SMIClient.Close();
            }
            catch { }
        }

        /// <summary>
        /// Takes a menu collection from the binding; it must be an
        /// ObservableCollection&lt;IOLMenu&gt;, or the cast throws before connecting. Each menu
        /// then writes its own parameters in DirectParameterMode, while the block framing, when
        /// selected, is sent from here. Init is outside the try and Close follows it, so Close runs
        /// even if a write throws. A null argument passes the cast and fails inside the try.
        /// </summary>
        [RelayCommand]
        public void WriteAllParameter(object iol_menu)
        {
            if (APModuleRef == null ||
                APModuleRef.ApNetworkModelRef == null ||
                APModuleRef.ApNetworkModelRef.SMIClient == null) return;

            ObservableCollection<IOLMenu> TmpIOLMenu = (ObservableCollection<IOLMenu>)iol_menu;

            bool BlockParamMode = false;

            if (SelectedParamWriteMode.Equals(WriteParameterMode.BlockParameterMode))
            {
                BlockParamMode = true;
            }

            string errormsg = "";

            if (APModuleRef.ApNetworkModelRef.SMIClient.Init(APModuleRef.ApNetworkModelRef.DevMode, out errormsg) != 0)
            {
                APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + errormsg);
                return;
            }

            try
            {
                if (BlockParamMode)
                {
                    if (APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(APModuleRef.APIndex, (byte)Port, 0x0002, 0, new byte[] { 0x03 }, ref errormsg) != 0)
                    {
                        APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, "Failed to send SystemCommand ParamDownloadStart: " + errormsg);
                    }
                }

                foreach (var e in TmpIOLMenu)
                {
                    // Each menu is given DirectParameterMode whatever the selection; in block mode
                    // the start and end commands are sent around this loop.
                    e.WriteAllParameter(WriteParameterMode.DirectParameterMode);
                }

                if (BlockParamMode)
                {
                    if (APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU(APModuleRef.APIndex, (byte)Port, 0x0002, 0, new byte[] { 0x04 }, ref errormsg) != 0)
                    {
                        APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, "Failed to send SystemCommand ParamDownloadEnd: " + errormsg);
                    }
                }
            }
            catch { }

            APModuleRef.ApNetworkModelRef.SMIClient.Close();
        }

        /// <summary>
        /// Reads through each menu's own ReadAllParameter. A null argument returns before
        /// connecting, and Close runs after the try however the loop ended.
        /// </summary>
        [RelayCommand]
        public void ReadAllParameter(object iol_menu)
        {
            if (APModuleRef == null ||
                APModuleRef.ApNetworkModelRef == null ||
                APModuleRef.ApNetworkModelRef.SMIClient == null ||
                iol_menu == null) return;

            string errormsg = "";

            ObservableCollection<IOLMenu> TmpIOLMenu = (ObservableCollection<IOLMenu>)iol_menu;

            if (APModuleRef.ApNetworkModelRef.SMIClient.Init(APModuleRef.ApNetworkModelRef.DevMode, out errormsg) != 0)
            {
                APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, "Failed to connect to SMI server: " + errormsg);
                return;
            }

            try
            {
                foreach (var e in TmpIOLMenu)
                {
                    e.ReadAllParameter();
                }

            }
            catch { }

            APModuleRef.ApNetworkModelRef.SMIClient.Close();
        }
        #endregion

        #region GettingProcessData

        /// <summary>
        /// Token source of the running polling thread. A new one is created each time Online goes
        /// true, and it is cancelled when Online goes false.
        /// </summary>
        private CancellationTokenSource onlineTokenSource;

        private CancellationToken onlineToken;

        private Thread onlineThread;

        public bool Online
        {
            get
            {
                return online;
            }
            // Assigning the current value again only re-raises the notification, so bindings read
            // the stored state back.
            set
            {
                if (value.Equals(online))
                {
                    OnPropertyChanged("Online");
                    return;
                }

                online = value;

                // Going online checks the client, connects with Init and starts the IOLOnline
                // thread with a fresh token. On any failure online is reset to false, and the
                // setter returns without a notification.
                if (online)
                {
                    try
                    {
                        if (APModuleRef == null || APModuleRef.ApNetworkModelRef == null || APModuleRef.ApNetworkModelRef.SMIClient == null)
                        {
                            APModuleRef.CreateLogEntry(LogLevel.Error, "No SMI client specified. Rescan system first...");
                            online = false;
                            return;
                        }

                        string error = "";

                        if (APModuleRef.ApNetworkModelRef.SMIClient.Init(false, out error) != 0)
                        {
                            APModuleRef.CreateLogEntry(LogLevel.Error, "Failed to go online with SMI client: " + error);
                            online = false;
                            return;
                        }

                        onlineTokenSource = new CancellationTokenSource();
                        onlineToken = onlineTokenSource.Token;
                        onlineThread = new Thread(() => threadOnline(onlineToken));
                        onlineThread.Name = "IOLOnline";
                        onlineThread.Start();
                    }
                    catch (Exception ex)
                    {
                        APModuleRef.CreateLogEntry(LogLevel.Error, "Failed to go online: " + ex.Message);
                        online = false;

                        // If the thread had already started before the failure, its token is
                        // cancelled so the loop stops at its next check.
                        if(onlineThread != null && onlineThread.IsAlive)
                            onlineTokenSource.Cancel();
                        return;
                    }
                }
                else
                {
                    // Going offline waits 200 ms, cancels the token and closes the client. The
                    // thread ends at its next loop check, at most one second later, because both
                    // Online and the token now signal it to stop.
                    Thread.Sleep(200);

                    if (onlineTokenSource != null)
                    {
                        onlineTokenSource.Cancel();
                    }

                    if (APModuleRef.ApNetworkModelRef.SMIClient != null)
                        APModuleRef.ApNetworkModelRef.SMIClient.Close();
                }

                OnPropertyChanged("Online");
            }
        }

        private bool online;

        /// <summary>
        /// Polling loop. Each pass decodes process data, refreshes the port status and, when the
        /// reported ids changed, reloads the IODD, then sleeps one second. Online and the token are
        /// each checked once per pass. On leaving, the thread sets Online to false, which only
        /// re-raises the notification when Online is already false.
        /// </summary>
        private void threadOnline(CancellationToken token)
        {
            bool device_changed = false;

            while (Online)
            {
                if (token.IsCancellationRequested)
                {
                    break;
                }

                UpdateSingleIO();

                // UpdateSMIPortStatus sets device_changed only after a successful read whose ids
                // differ from the current ones; on any failure it stays false.
                UpdateSMIPortStatus(out device_changed);

                if(device_changed)
                {
                    // UpdateIODD runs on this polling thread, so the IODD reload and its property
                    // notifications happen off the UI thread.
                    UpdateIODD();
                }

                Thread.Sleep(1000);
            }

            Online = false;
        }

        /// <summary>
        /// Decodes the current process data into the data items of ProcessDataIODD. With use_engp
        /// false it reads ISDU 0x400F and splits the reply into the In and Out IOL arrays. With
        /// use_engp true it decodes ProcessDataInRawValue and ProcessDataOutRawValue as given.
        /// Exceptions are logged with the method name, and values decoded before the failure are
        /// kept.
        /// </summary>
        [RelayCommand]
        public void UpdateSingleIO(bool use_engp = false)
        {
            byte[] tmpData_raw_in;
            byte[] tmpData_raw_out;

            try
            {
                if (ProcessDataIODD == null) return;

                byte[] tmpData = null;
                string error;

                if (!use_engp)
                {
                    error = "";

                    if (APModuleRef.ApNetworkModelRef.SMIClient.Init(false, out error) == 0)
                    {
                        if (APModuleRef.ApNetworkModelRef.SMIClient.ReadISDU(APModuleRef.APIndex, 0, 0x400F, (byte)Port, ref tmpData, ref error) == 0)
                        {
                            if (tmpData != null && tmpData.Length > 0)
                            {
                                // The reply holds two blocks. Each starts with a length byte that
                                // also counts itself and the status byte, then the status byte,
                                // then the data. For example, 05 00 A B C 04 00 D E gives In data
                                // A B C and Out data D E, with the Out block starting at index
                                // pdIn_len.
                                byte pdIn_len = tmpData[0];

                                byte pdIn_status = tmpData[1];

                                // start of variable values
                                ProcessDataInRawValueIOL = new byte[pdIn_len - 2]; // -2 because one byte is length, one is status
                                Array.Copy(tmpData, 2, ProcessDataInRawValueIOL, 0, pdIn_len - 2);

                                byte pdOut_len = tmpData[pdIn_len];

                                byte pdOut_status = tmpData[1 + pdIn_len];

                                // start of variable values
                                ProcessDataOutRawValueIOL = new byte[pdOut_len - 2]; // -2 because one byte is length, one is status
                                Array.Copy(tmpData, 2 + pdIn_len, ProcessDataOutRawValueIOL, 0, pdOut_len - 2);
                            }
                        }

                        APModuleRef.ApNetworkModelRef.SMIClient.Close();

                        tmpData_raw_in = ProcessDataInRawValueIOL;
                        tmpData_raw_out = ProcessDataOutRawValueIOL;
                    }
                    else
                    {
                        tmpData_raw_in = ProcessDataInRawValueIOL;
                        tmpData_raw_out = ProcessDataOutRawValueIOL;
                    }
                }
                else
                {
                    tmpData_raw_in = ProcessDataInRawValue;
                    tmpData_raw_out = ProcessDataOutRawValue;
                }

                //Read process data
                //PD-In (Data from AP to PLC)
                ushort bitlength;
                // Offsets count bits from the least significant end of the padded data, so a
                // field's last byte sits at floor((bitlength - 1 - offset) / 8) from the front.
                // bitlength is first rounded up to whole bytes, so 12 becomes 16.
                foreach (var pdin in ProcessDataIODD.PDIn)
                {
                    bitlength = pdin.BitLength;

                    while (bitlength % 8 != 0)
                        bitlength++;

                    // A null In array returns from the method, so PDOut is not decoded either.
                    if (tmpData_raw_in == null) return;
                    foreach (var data in pdin.DataCollection)
                    {
                        switch (data.Type)
                        {
                            case IOLinkSimpleDataTypeE.BooleanT:
                                // With bitlength 16, offset 3 reads bit 3 of byte floor(12 / 8) =
                                // 1, and offset 9 reads bit 1 of byte floor(6 / 8) = 0.
                                data.Value = ((tmpData_raw_in[(int)Math.Floor((bitlength - 1 - data.Offset) / 8.0)] >> (data.Offset % 8)) & 0x01) > 0;
                                if (data.IsSingleValue)
                                {
                                    foreach (var singlevalue in data.SingleValues)
                                    {
                                        // The first single value whose boolean equals the bit is
                                        // selected; if none matches, the previous selection is
                                        // kept.
                                        if (Convert.ToBoolean(singlevalue.Value).Equals(Convert.ToBoolean(data.Value)))
                                        {
                                            data.SelectedSingleValue = singlevalue;
                                            break;
                                        }
                                    }
                                }
                                break;

                            case IOLinkSimpleDataTypeE.UIntegerT:
                                // Unaligned field: the whole padded In data is copied, passed
                                // through GenericHelpers.ShiftArrayRight with Offset, reversed for
                                // BitConverter, and masked to Length bits. Length 4, for example,
                                // masks with 2^4 - 1 = 0x0F.
                                if (data.Offset % 8 != 0)
                                {
                                    int tmp_len = (int)Math.Ceiling((bitlength / 8.0));
                                    byte[] tmparray = new byte[tmp_len];
                                    Array.Copy(tmpData_raw_in, tmparray, tmp_len);

                                    GenericHelpers.ShiftArrayRight(tmparray, (int)data.Offset, false);

                                    tmparray = tmparray.Reverse().ToArray();

                                    if (data.Length <= 8)
                                    {
                                        data.Value = (byte)(tmparray[0] & ((byte)Math.Pow(2, data.Length) - 1));
                                    }
                                    else if (data.Length <= 16)
                                    {
                                        data.Value = (ushort)(BitConverter.ToUInt16(tmparray, 0) & ((ushort)Math.Pow(2, data.Length) - 1));
                                    }
                                    else if (data.Length <= 32)
                                    {
                                        data.Value = (uint)(BitConverter.ToUInt32(tmparray, 0) & ((uint)Math.Pow(2, data.Length) - 1));
                                    }
                                    else if (data.Length <= 64)
                                    {
                                        data.Value = (ulong)(BitConverter.ToUInt64(tmparray, 0) & ((ulong)Math.Pow(2, data.Length) - 1));
                                    }

                                    if (data.IsSingleValue)
                                    {
                                        // FirstOrDefault yields null when no single value matches,
                                        // which clears the selection. Both sides are compared as
                                        // UInt64.
                                        data.SelectedSingleValue = data.SingleValues.FirstOrDefault(e => Convert.ToUInt64(e.Value).Equals(Convert.ToUInt64(data.Value)));
                                    }
                                }
                                else
                                {
                                    // Byte-aligned field: Length / 8 bytes, rounded up, are copied
                                    // walking backward from the field's last byte, so
                                    // most-significant-first data ends up in little-endian order.
                                    // A 16-bit field at offset 0 of 32-bit data copies byte 3,
                                    // then byte 2.
                                    byte[] tmparray = new byte[(int)(Math.Ceiling(data.Length / 8.0))];

                                    int dp = (int)Math.Floor((bitlength - 1 - data.Offset) / 8.0);

                                    for (int j = 0; j < tmparray.Length; j++)
                                    {
                                        tmparray[j] = tmpData_raw_in[dp - j];
                                    }

                                    if (data.Length <= 8)
                                    {
                                        data.Value = tmparray[0];
                                    }
                                    else if (data.Length <= 16)
                                    {
                                        data.Value = BitConverter.ToUInt16(tmparray, 0);
                                    }
                                    else if (data.Length <= 32)
                                    {
                                        data.Value = BitConverter.ToUInt32(tmparray, 0);
                                    }
                                    else if (data.Length <= 64)
                                    {
                                        data.Value = BitConverter.ToUInt64(tmparray, 0);
                                    }

                                    if (data.IsSingleValue)
                                    {
                                        data.SelectedSingleValue = data.SingleValues.FirstOrDefault(e => Convert.ToUInt64(e.Value).Equals(Convert.ToUInt64(data.Value)));
                                    }
                                }
                                break;

                            case IOLinkSimpleDataTypeE.IntegerT:
                                if (data.Offset % 8 != 0)
                                {
                                    int tmp_len = (int)Math.Ceiling((bitlength / 8.0));
                                    byte[] tmparray = new byte[tmp_len];
                                    Array.Copy(tmpData_raw_in, tmparray, tmp_len);

                                    GenericHelpers.ShiftArrayRight(tmparray, (int)data.Offset, false);

                                    tmparray = tmparray.Reverse().ToArray();

                                    if (data.Length <= 8)
                                    {
                                        // Sign extension: the field is shifted to the top of the
                                        // type and arithmetic-shifted back. Length 4 with low bits
                                        // 1110 gives 0xE0, which is -32 as sbyte, and -32 >> 4 =
                                        // -2. Bits above the field are discarded by the left shift
                                        // or the narrowing cast, so no mask is needed.
                                        data.Value = (sbyte)((sbyte)(tmparray[0] << (8 - (int)data.Length)) >> (8 - (int)data.Length));
                                    }
                                    else if (data.Length <= 16)
                                    {
                                        data.Value = (short)((short)(BitConverter.ToInt16(tmparray, 0) << (16 - (int)data.Length)) >> (16 - (int)data.Length));
                                    }
                                    else if (data.Length <= 32)
                                    {
                                        data.Value = (int)((BitConverter.ToInt32(tmparray, 0) << (32 - (int)data.Length)) >> (32 - (int)data.Length));
                                    }
                                    else if (data.Length <= 64)
                                    {
                                        data.Value = (long)((BitConverter.ToInt64(tmparray, 0) << (64 - (int)data.Length)) >> (64 - (int)data.Length));
                                    }

                                    if (data.IsSingleValue)
                                    {
                                        // Signed matching converts both sides with
                                        // Convert.ToInt64, so the selection compares numeric
                                        // values whatever integer type each side holds.
                                        data.SelectedSingleValue = data.SingleValues.FirstOrDefault(e => Convert.ToInt64(e.Value).Equals(Convert.ToInt64(data.Value)));
                                    }
                                }
                                else
                                {
                                    byte[] tmparray = new byte[(int)(Math.Ceiling(data.Length / 8.0))];

                                    int dp = (int)Math.Floor((bitlength - 1 - data.Offset) / 8.0);

                                    for (int j = 0; j < tmparray.Length; j++)
                                    {
                                        tmparray[j] = tmpData_raw_in[dp - j];
                                    }

                                    if (data.Length <= 8)
                                    {
                                        // An aligned 8-bit field is reinterpreted as sbyte, so
                                        // 0xFF gives -1. Wider fields are read as two's complement
                                        // by BitConverter.
                                        data.Value = (sbyte)tmparray[0];
                                    }
                                    else if (data.Length <= 16)
                                    {
                                        data.Value = BitConverter.ToInt16(tmparray, 0);
                                    }
                                    else if (data.Length <= 32)
                                    {
                                        data.Value = BitConverter.ToInt32(tmparray, 0);
                                    }
                                    else if (data.Length <= 64)
                                    {
                                        data.Value = BitConverter.ToInt64(tmparray, 0);
                                    }

                                    if (data.IsSingleValue)
                                    {
                                        data.SelectedSingleValue = data.SingleValues.FirstOrDefault(e => Convert.ToInt64(e.Value).Equals(Convert.ToInt64(data.Value)));
                                    }
                                }
                                break;

                            // Only 32-bit floats are decoded; any other length logs a warning and
                            // keeps the item's previous value.
                            case IOLinkSimpleDataTypeE.Float32T:

                                if (data.Offset % 8 != 0)
                                {
                                    int tmp_len = (int)Math.Ceiling((bitlength / 8.0));
                                    byte[] tmparray = new byte[tmp_len];
                                    Array.Copy(tmpData_raw_in, tmparray, tmp_len);

                                    GenericHelpers.ShiftArrayRight(tmparray, (int)data.Offset, false);

                                    tmparray = tmparray.Reverse().ToArray();

                                    if (data.Length == 32)
                                    {
                                        data.Value = BitConverter.ToSingle(tmparray, 0);
                                    }
                                    else
                                    {
                                        APModuleRef.CreateLogEntry(LogLevel.Warning, string.Format("Unsupported float length at {0}. Length={1}", GenHelpers.GetCurrentMethod(), data.Length));
                                    }

                                    if (data.IsSingleValue)
                                    {
                                        // Matching converts the float with Convert.ToUInt64, which
                                        // rounds, so 2.6 is compared as 3.
                                        data.SelectedSingleValue = data.SingleValues.FirstOrDefault(e => Convert.ToUInt64(e.Value).Equals(Convert.ToUInt64(data.Value)));
                                    }
                                }
                                else
                                {
                                    byte[] tmparray = new byte[(int)(Math.Ceiling(data.Length / 8.0))];

                                    int dp = (int)Math.Floor((bitlength - 1 - data.Offset) / 8.0);

                                    for (int j = 0; j < tmparray.Length; j++)
                                    {
                                        tmparray[j] = tmpData_raw_in[dp - j];
                                    }

                                    if (data.Length == 32)
                                    {
                                        data.Value = BitConverter.ToSingle(tmparray, 0);
                                    }
                                    else
                                    {
                                        APModuleRef.CreateLogEntry(LogLevel.Warning, string.Format("Unsupported float length at {0}. Length={1}", GenHelpers.GetCurrentMethod(), data.Length));
                                    }

                                    if (data.IsSingleValue)
                                    {
                                        data.SelectedSingleValue = data.SingleValues.FirstOrDefault(e => Convert.ToUInt64(e.Value).Equals(Convert.ToUInt64(data.Value)));
                                    }
                                }

                                break;

                            // Types other than boolean, unsigned, signed and 32-bit float are
                            // logged as unknown and left undecoded.
                            default:
                                APModuleRef.CreateLogEntry(LogLevel.Warning, string.Format("Unknown data type at {0}. Datatype={1}", GenHelpers.GetCurrentMethod(), data.Type));
                                break;
                        }
                    }
                }

                //PD-Out (Data from PLC to AP)
                foreach (var pdOut in ProcessDataIODD.PDOut)
                {
                    // The Out check sits inside the loop, so a null Out array returns at the first
                    // PDOut entry; with no PDOut entries nothing is checked.
                    if (tmpData_raw_out == null) return;
                    bitlength = pdOut.BitLength;

                    while (bitlength % 8 != 0)
                        bitlength++;

                    foreach (var data in pdOut.DataCollection)
                    {
                        switch (data.Type)
                        {
                            case IOLinkSimpleDataTypeE.BooleanT:
                                // Same bit addressing as the In side; with bitlength 8, offset 0
                                // reads bit 0 of byte 0.
                                data.Value = ((tmpData_raw_out[(int)Math.Floor((bitlength - 1 - data.Offset) / 8.0)] >> (data.Offset % 8)) & 0x01) > 0;

                                if (data.IsSingleValue)
                                {
                                    // Unlike the In side, the Out boolean match uses
                                    // FirstOrDefault, so no match clears the selection instead of
                                    // keeping it.
                                    data.SelectedSingleValue = data.SingleValues.FirstOrDefault(e => Convert.ToBoolean(e.Value).Equals(Convert.ToBoolean(data.Value)));
                                }
                                break;

                            case IOLinkSimpleDataTypeE.UIntegerT:
                                // Same unaligned and aligned decoding as the In side, applied to
                                // tmpData_raw_out.
                                if (data.Offset % 8 != 0)
                                {
                                    int tmp_len = (int)Math.Ceiling((bitlength / 8.0));
                                    byte[] tmparray = new byte[tmp_len];
                                    Array.Copy(tmpData_raw_out, tmparray, tmp_len);

                                    GenericHelpers.ShiftArrayRight(tmparray, (int)data.Offset, false);

                                    tmparray = tmparray.Reverse().ToArray();

                                    if (data.Length <= 8)
                                    {
                                        data.Value = (byte)(tmparray[0] & ((byte)Math.Pow(2, data.Length) - 1));
                                    }
                                    else if (data.Length <= 16)
                                    {
                                        data.Value = (ushort)(BitConverter.ToUInt16(tmparray, 0) & ((ushort)Math.Pow(2, data.Length) - 1));
                                    }
                                    else if (data.Length <= 32)
                                    {
                                        data.Value = (uint)(BitConverter.ToUInt32(tmparray, 0) & ((uint)Math.Pow(2, data.Length) - 1));
                                    }
                                    else if (data.Length <= 64)
                                    {
                                        data.Value = (ulong)(BitConverter.ToUInt64(tmparray, 0) & ((ulong)Math.Pow(2, data.Length) - 1));
                                    }

                                    if (data.IsSingleValue)
                                    {
                                        data.SelectedSingleValue = data.SingleValues.FirstOrDefault(e => Convert.ToUInt64(e.Value).Equals(Convert.ToUInt64(data.Value)));
                                    }
                                }
                                else
                                {
                                    byte[] tmparray = new byte[(int)(Math.Ceiling(data.Length / 8.0))];

                                    int dp = (int)Math.Floor((bitlength - 1 - data.Offset) / 8.0);

                                    for (int j = 0; j < tmparray.Length; j++)
                                    {
                                        tmparray[j] = tmpData_raw_out[dp - j];
                                    }

                                    if (data.Length <= 8)
                                    {
                                        data.Value = tmparray[0];
                                    }
                                    else if (data.Length <= 16)
                                    {
                                        data.Value = BitConverter.ToUInt16(tmparray, 0);
                                    }
                                    else if (data.Length <= 32)
                                    {
                                        data.Value = BitConverter.ToUInt32(tmparray, 0);
                                    }
                                    else if (data.Length <= 64)
                                    {
                                        data.Value = BitConverter.ToUInt64(tmparray, 0);
                                    }

                                    if (data.IsSingleValue)
                                    {
                                        data.SelectedSingleValue = data.SingleValues.FirstOrDefault(e => Convert.ToUInt64(e.Value).Equals(Convert.ToUInt64(data.Value)));
                                    }
                                }
                                break;

                            case IOLinkSimpleDataTypeE.IntegerT:

                                if (data.Offset % 8 != 0)
                                {
                                    int tmp_len = (int)Math.Ceiling((bitlength / 8.0));
                                    byte[] tmparray = new byte[tmp_len];
                                    Array.Copy(tmpData_raw_out, tmparray, tmp_len);

                                    GenericHelpers.ShiftArrayRight(tmparray, (int)data.Offset, false);

                                    tmparray = tmparray.Reverse().ToArray();

                                    if (data.Length <= 8)
                                    {
                                        data.Value = (sbyte)((sbyte)(tmparray[0] << (8 - (int)data.Length)) >> (8 - (int)data.Length));
                                    }
                                    else if (data.Length <= 16)
                                    {
                                        data.Value = (short)((short)(BitConverter.ToInt16(tmparray, 0) << (16 - (int)data.Length)) >> (16 - (int)data.Length));
                                    }
                                    else if (data.Length <= 32)
                                    {
                                        data.Value = (int)((BitConverter.ToInt32(tmparray, 0) << (32 - (int)data.Length)) >> (32 - (int)data.Length));
                                    }
                                    else if (data.Length <= 64)
                                    {
                                        data.Value = (long)((BitConverter.ToInt64(tmparray, 0) << (64 - (int)data.Length)) >> (64 - (int)data.Length));
                                    }

                                    if (data.IsSingleValue)
                                    {
                                        data.SelectedSingleValue = data.SingleValues.FirstOrDefault(e => Convert.ToInt64(e.Value).Equals(Convert.ToInt64(data.Value)));
                                    }
                                }
                                else
                                {
                                    byte[] tmparray = new byte[(int)(Math.Ceiling(data.Length / 8.0))];

                                    int dp = (int)Math.Floor((bitlength - 1 - data.Offset) / 8.0);

                                    for (int j = 0; j < tmparray.Length; j++)
                                    {
                                        tmparray[j] = tmpData_raw_out[dp - j];
                                    }

                                    if (data.Length <= 8)
                                    {
                                        data.Value = (sbyte)tmparray[0];
                                    }
                                    else if (data.Length <= 16)
                                    {
                                        data.Value = BitConverter.ToInt16(tmparray, 0);
                                    }
                                    else if (data.Length <= 32)
                                    {
                                        data.Value = BitConverter.ToInt32(tmparray, 0);
                                    }
                                    else if (data.Length <= 64)
                                    {
                                        data.Value = BitConverter.ToInt64(tmparray, 0);
                                    }

                                    if (data.IsSingleValue)
                                    {
                                        data.SelectedSingleValue = data.SingleValues.FirstOrDefault(e => Convert.ToInt64(e.Value).Equals(Convert.ToInt64(data.Value)));
                                    }
                                }
                                break;

                            // Out floats follow the In rules: only 32 bits are decoded, and the
                            // single-value match rounds.
                            case IOLinkSimpleDataTypeE.Float32T:
                                if (data.Offset % 8 != 0)
                                {
                                    int tmp_len = (int)Math.Ceiling((bitlength / 8.0));
                                    byte[] tmparray = new byte[tmp_len];
                                    Array.Copy(tmpData_raw_out, tmparray, tmp_len);

                                    GenericHelpers.ShiftArrayRight(tmparray, (int)data.Offset, false);

                                    tmparray = tmparray.Reverse().ToArray();

                                    if (data.Length == 32)
                                    {
                                        data.Value = BitConverter.ToSingle(tmparray, 0);
                                    }
                                    else
                                    {
                                        APModuleRef.CreateLogEntry(LogLevel.Warning, string.Format("Unsupported float length at {0}. Length={1}", GenHelpers.GetCurrentMethod(), data.Length));
                                    }

                                    if (data.IsSingleValue)
                                    {
                                        data.SelectedSingleValue = data.SingleValues.FirstOrDefault(e => Convert.ToUInt64(e.Value).Equals(Convert.ToUInt64(data.Value)));
                                    }
                                }
                                else
                                {
                                    byte[] tmparray = new byte[(int)(Math.Ceiling(data.Length / 8.0))];

                                    int dp = (int)Math.Floor((bitlength - 1 - data.Offset) / 8.0);

                                    for (int j = 0; j < tmparray.Length; j++)
                                    {
                                        tmparray[j] = tmpData_raw_out[dp - j];
                                    }

                                    if (data.Length == 32)
                                    {
                                        data.Value = BitConverter.ToSingle(tmparray, 0);
                                    }
                                    else
                                    {
                                        APModuleRef.CreateLogEntry(LogLevel.Warning, string.Format("Unsupported float length at {0}. Length={1}", GenHelpers.GetCurrentMethod(), data.Length));
                                    }

                                    if (data.IsSingleValue)
                                    {
                                        data.SelectedSingleValue = data.SingleValues.FirstOrDefault(e => Convert.ToUInt64(e.Value).Equals(Convert.ToUInt64(data.Value)));
                                    }
                                }
                                break;

                            default:
                                APModuleRef.CreateLogEntry(LogLevel.Warning, string.Format("Unknown data type at {0}. Datatype={1}", GenHelpers.GetCurrentMethod(), data.Type));
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception lands here, such as an index past the end of a raw array shorter
                // than the IODD layout. It is logged, and values decoded before it are kept.
                APModuleRef.CreateLogEntry(LogLevel.Error, string.Format("Exception at {0}. Exception: {1}", GenHelpers.GetCurrentMethod(), ex.Message));
            }
        }

        /// <summary>
        /// Reads port status ISDU 0x400C and parses it into SmiPortStatus. If the reported device
        /// or vendor id differs from the current one, it adopts both and sets device_changed, which
        /// makes the polling thread reload the IODD. Returns -1 without a client, 1 on a connect or
        /// read failure, 2 on a parse failure, 0 on success and 5 after an exception.
        /// </summary>
        public int UpdateSMIPortStatus(out bool device_changed)
        {
            device_changed = false;

            if (APModuleRef.ApNetworkModelRef.SMIClient == null)
            {
                return -1;
            }

            string error = "";
            byte[] read_result = null;

            try
            {
                // Each poll opens and closes its own connection.
                if (APModuleRef.ApNetworkModelRef.SMIClient.Init(false, out error) != 0)
                {
                    APModuleRef.CreateLogEntry(LogLevel.Error, "Failed to connect to SMI master: " + error);
                    return 1;
                }

                if (APModuleRef.ApNetworkModelRef.SMIClient.ReadISDU(APModuleRef.APIndex, 0, 0x400C, (byte)Port, ref read_result, ref error) != 0)
                {
                    APModuleRef.CreateLogEntry(LogLevel.Error, "Failed to read port status at module with index '" + APModuleRef.APIndex.ToString() + "': " + error);
                    APModuleRef.ApNetworkModelRef.SMIClient.Close();
                    return 1;
                }

                // ParseRawDataContent fills the existing SmiPortStatus. A nonzero result closes
                // the client and returns 2.
                if (SmiPortStatus.ParseRawDataContent(read_result) != 0)
                {
                    APModuleRef.CreateLogEntry(LogLevel.Error, "Failed to parse data for port status at module with index '" + APModuleRef.APIndex.ToString() + "': " + error);
                    APModuleRef.ApNetworkModelRef.SMIClient.Close();
                    return 2;
                }

                // A device still holding ids 0 counts as changed on its first successful read of a
                // device reporting other ids, which triggers the first IODD load. Adopting the ids
                // through the setters also refreshes VendorCombined.
                if(SmiPortStatus.DeviceID != DeviceId || SmiPortStatus.VendorID != VendorId)
                {
                    DeviceId = SmiPortStatus.DeviceID;
                    VendorId = SmiPortStatus.VendorID;
                    device_changed = true;
                }

                APModuleRef.ApNetworkModelRef.SMIClient.Close();

                return 0;
            }
            catch { }

            return 5;
        }

        #endregion

        #region context related methods

        /// <summary>
        /// Updating port configuration from device
        /// </summary>
        /// <returns>result of operation</returns>
        public int UpdateSMIPortConfig()
        {
            // return_value 2 marks a failed read while still letting the client be closed below.
            int return_value = 0;
            if (APModuleRef.ApNetworkModelRef.SMIClient == null)
            {
                return -1;
            }

            string error = "";

            try
            {
                SMITCP_Handling.SMI_Standard_Port_Configuration port_configuration = new SMITCP_Handling.SMI_Standard_Port_Configuration();

                if (APModuleRef.ApNetworkModelRef.SMIClient.Init(false, out error) != 0)
                {
                    APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, "Failed to connect to SMI master: " + error);
                    return 1;
                }

                // The stored configuration is copied into the Target properties, whose setters
                // clear ConfigurationStatus on every change. ConfigurationStatus is therefore set
                // true only after all of them, since setting it earlier would be undone by the
                // copies.
                if (APModuleRef.ApNetworkModelRef.SMIClient.ReadPortConfiguration(APModuleRef.APIndex, (byte)Port, ref port_configuration, ref error) != 0)
                {
                    APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, "Failed to read port configuration at module with index '" + APModuleRef.APIndex.ToString() + "': " + error);
                    return_value = 2;
                }
                else
                {
                    TargetMode = (IOLPortMode)port_configuration.PortMode;
                    TargetValidationBackup = (IOLValidationBackup)port_configuration.ValidationBackup;
                    TargetIQBehavior = (IQBehavior)port_configuration.IQBehavior;

                    // The top two bits of the raw cycle time are checked. A value of 3 there is
                    // logged as invalid, and TargetCycleTime keeps its value. For example, raw
                    // 0x58 >> 6 = 1 is looked up by RawValue, while raw 0xC8 >> 6 = 3 is rejected.
                    if ((port_configuration.PortCycleTime >> 6) != 3)
                    {
                        TargetCycleTime = CyleTimeCollection.FirstOrDefault(e => e.RawValue == port_configuration.PortCycleTime);
                    }
                    else
                    {
                        APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, string.Format("Port configuration contains invalid value for Port Cycle Time (Raw value=0x{0}) at module with index {1}/{2}", port_configuration.PortCycleTime, APModuleRef.APIndex, Port));
                    }

                    TargetVendorID = GenericHelpers.SwapBytes(port_configuration.VendorID);
                    TargetDeviceID = GenericHelpers.SwapBytes(port_configuration.DeviceID);

                    ConfigurationStatus = true;
                    return_value = 0;
                }

                // Close runs after both a successful and a failed read; a return of 5 means an
                // exception occurred.
                APModuleRef.ApNetworkModelRef.SMIClient.Close();

                return return_value;
            }
            catch { }

            return 5;
        }




        /// <summary>
        /// Update IODD for device - used e.g. after loading actual configuration from device to get correct IODD-File
        /// </summary>
        public void UpdateIODD()
        {
            if (APModuleRef != null)
            {
                if (APModuleRef.ApNetworkModelRef != null)
                {
                    if (APModuleRef.ApNetworkModelRef.ParentModel != null)
                    {
                        // The database list is copied before filtering, so the query runs on a
                        // snapshot. Entries must match both ids, and after ordering the newest
                        // ReleaseDate comes first.
                        IEnumerable<APIODD.IODDItem> iodds = new List<APIODD.IODDItem>(APModuleRef.ApNetworkModelRef.ParentModel.IOLinkDataBaseItems).Where(e => e.DeviceId == DeviceId && e.VendorId == VendorId);

                        if (iodds != null && iodds.Count() > 0)
                        {
                            iodds = iodds.OrderByDescending(e => e.ReleaseDate);

                            string rawdata = "";
                            IOLinkProcessData iolinkprocessdata;
                            List<IOLParameter> parameters_m;
                            List<IOLParameter> parameters_m_default;
                            List<IOLMenu> iOLMenuSetObservator = null;
                            List<IOLMenu> iOLMenuSetMaintenance = null;
                            List<IOLMenu> iOLMenuSetSpecialist = null;
                            IODDItem iodditem_read;

                            if (iodds.First().FileName.EndsWith("IODD1.0.1.xml"))
                            {
                                IOLinkHelpers.ParseIODD101File(this, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\AP_Tool\\IODDs\\" + 
                                     (APModuleRef.ApNetworkModelRef.ParentModel.IOLinkDataBaseVersion >= 2 ? iodds.First().FolderName + "\\" : "") + iodds.First().FileName, false, false, out rawdata, out iolinkprocessdata,
                                                             out parameters_m, out parameters_m_default, out iOLMenuSetObservator, out iOLMenuSetMaintenance, out iOLMenuSetSpecialist, out iodditem_read);

                                FullImage = APIODD.IODDDBFile.IODDDBFolderPath + iodditem_read.FolderName + "\\" + iodditem_read.FileImageName;
                                FullLogo = APIODD.IODDDBFile.IODDDBFolderPath + iodditem_read.FolderName + "\\" + iodditem_read.FileVendorLogo;
                                FullIcon = APIODD.IODDDBFile.IODDDBFolderPath + iodditem_read.FolderName + "\\" + iodditem_read.FileIconName;
                                FullIODD = APIODD.IODDDBFile.IODDDBFolderPath + iodditem_read.FolderName + "\\" + iodditem_read.FileName;
                                UsedIODD = iodditem_read.FileName;

                                if (VendorName == "" || VendorName == "n/a") VendorName = iodditem_read.VendorName;
                                DeviceName = iodditem_read.DeviceName;
                            }
                            else
                            {
                                IOLinkHelpers.ParseIODDFile(this, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\AP_Tool\\IODDs\\" +
                                     (APModuleRef.ApNetworkModelRef.ParentModel.IOLinkDataBaseVersion >= 2 ? iodds.First().FolderName + "\\" : "") + iodds.First().FileName, false, false, out rawdata, out iolinkprocessdata,
                                                             out parameters_m, out parameters_m_default, out iOLMenuSetObservator, out iOLMenuSetMaintenance, out iOLMenuSetSpecialist, out iodditem_read);

                                FullImage = APIODD.IODDDBFile.IODDDBFolderPath + iodditem_read.FolderName + "\\" + iodditem_read.FileImageName;
                                FullLogo = APIODD.IODDDBFile.IODDDBFolderPath + iodditem_read.FolderName + "\\" + iodditem_read.FileVendorLogo;
                                FullIcon = APIODD.IODDDBFile.IODDDBFolderPath + iodditem_read.FolderName + "\\" + iodditem_read.FileIconName;
                                FullIODD = APIODD.IODDDBFile.IODDDBFolderPath + iodditem_read.FolderName + "\\" + iodditem_read.FileName;
                                UsedIODD = iodditem_read.FileName;

                                if (VendorName == "" || VendorName == "n/a") VendorName = iodditem_read.VendorName;
                                DeviceName = iodditem_read.DeviceName;
                            }
                                

                            ProcessDataIODD = iolinkprocessdata;
                            IOLParameters = new ObservableCollection<IOLParameter>(parameters_m);
                            IOLDefaultParameters = new ObservableCollection<IOLParameter>(parameters_m_default);

                            if (iOLMenuSetObservator != null)
                                IOLObservationData = new ObservableCollection<IOLMenu>(iOLMenuSetObservator);
                            else IOLObservationData = null;
                            if (iOLMenuSetMaintenance != null)
                                IOLMaintenanceData = new ObservableCollection<IOLMenu>(iOLMenuSetMaintenance);
                            else IOLMaintenanceData = null;
                            if (iOLMenuSetSpecialist != null)
                                IOLSpecialistData = new ObservableCollection<IOLMenu>(iOLMenuSetSpecialist);
                            else IOLSpecialistData = null;
                            // Assigning UserRole to itself rebuilds the displayed menus from the
                            // freshly loaded data sets.
                            UserRole = UserRole;
                        }
                        else
                        {
                            // With no local match it falls back to FindIODD, which downloads the
                            // IODD and refreshes the database.
                            FindIODD();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads an ISDU of the device at this port
        /// </summary>
        /// <returns>result of operation</returns>
        public int ReadISDU(ushort index, byte subindex, out byte[] data)
        {
            // data starts as null, so a failure before the read leaves null. Returns -1 without a
            // client, 1 after a logged connect or read failure, 0 on success and 10 after an
            // exception.
            data = null;

            if (APModuleRef.ApNetworkModelRef.SMIClient == null)
            {
                return -1;
            }

            string error = "";

            try
            {
                if (APModuleRef.ApNetworkModelRef.SMIClient.Init(false, out error) != 0)
                {
                    APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, "Failed to connect to SMI master: " + error);
                    return 1;
                }

                if (APModuleRef.ApNetworkModelRef.SMIClient.ReadISDU(APModuleRef.APIndex, (byte)Port, index, subindex, ref data, ref error) != 0)
                {
                    APModuleRef.ApNetworkModelRef.CreateLogEntry(LogLevel.Error, string.Format("Failed to read ISDU with index 0x{0:X} and subindex 0x{1:X} at module with index '{2}': {3}", index, subindex, APModuleRef.APIndex, error));
                    APModuleRef.ApNetworkModelRef.SMIClient.Close();
                    return 1;
                }

                APModuleRef.ApNetworkModelRef.SMIClient.Close();

                return 0;
            }
            catch { }

            return 10;
        }
        #endregion
        #endregion
    }
}
