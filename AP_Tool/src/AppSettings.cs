/*
 * Holds the application's configuration as data objects. AppSettings gathers paths, connection
 * addresses, logging and display options, a WindowPosition and a list of SystemSettings entries;
 * ColorSettings keeps named colours, and Settings pairs a station name with an address.
 * AppSettings takes most values through its long constructor or fills defaults in its
 * parameterless one. Its WindowPosition setter moves the incoming placement so the window stays
 * inside the virtual screen before storing it. All of WindowPosition's properties and three
 * AppSettings properties raise change notifications; the rest are plain auto-properties.
 */
using System;
using System.Collections.Generic;
using AP_Tool.Helper;
using CommunityToolkit.Mvvm.ComponentModel;


namespace AP_Tool
{
    /// <summary>
    /// Plain pair of values with no change notification and no check of the address text.
    /// </summary>
    public class Settings
    {
        public string StationName { get; set; }
        public string IP { get; set; }
    }


    /// <summary>
    /// Each setter raises PropertyChanged through ObservableObject, so a bound view updates even
    /// when AppSettings clamps these values in place.
    /// </summary>
    public class WindowPosition : ObservableObject
    {
        private double _height;
        private double _width;
        private double _top;
        private double _left;

        private System.Windows.WindowState _windowState;

        public WindowPosition()
        {
            this.Height = 1150;
            this.Width = 1275;
            this.Top = 0;
            this.Left = 0;
            this.WindowState = System.Windows.WindowState.Normal;
        }
        public WindowPosition(double height, double width, double top, double left, System.Windows.WindowState window_state)
        {
            this.Height = height;
            this.Width = width;
            this.Top = top;
            this.Left = left;
            this.WindowState = window_state;
        }


        public double Height
        {
            get { return _height; }
            set { _height = value; OnPropertyChanged(nameof(Height)); }
        }


        public double Width
        {
            get { return _width; }
            set { _width = value; OnPropertyChanged(nameof(Width)); }
        }

       

        public double Top
        {
            get { return _top; }
            set { _top = value; OnPropertyChanged(nameof(Top)); }
        }


        public double Left
        {
            get { return _left; }
            set { _left = value; OnPropertyChanged(nameof(Left)); }
        }

        public System.Windows.WindowState WindowState
        {
            get { return _windowState; }
            set { _windowState = value; OnPropertyChanged(nameof(WindowState)); }
        }
    }

    public class ColorSettings
    {
        public ColorSettings() 
        {
            this.TabColors = new List<Tuple<string, System.Windows.Media.Color>>();
        }
        /// <summary>
        /// Copies the given list, so later adds or removals on the caller's list do not change
        /// TabColors; the tuples themselves are shared. A null list makes the List constructor
        /// throw ArgumentNullException.
        /// </summary>
        public ColorSettings(List<Tuple<string, System.Windows.Media.Color>> colorList)
        {
            this.TabColors = new List<Tuple<string, System.Windows.Media.Color>>(colorList);
        }

        public List<Tuple<string, System.Windows.Media.Color>> TabColors
        {
            get;
            set;
        }
    }

    public class AppSettings : ObservableObject
    {
        /// <summary>
        /// Covers most but not all settings: ExportPath, PDInterval, CRCLogInterval,
        /// CRCLogDuration, PDRepresentation, BlueBoxVariant and ActivateIOLink stay at their type
        /// defaults (null, 0 or false), while ENGTParallel and LoggingLevel keep their field
        /// initializers, true and 3. windowPosition must not be null, because assigning it runs the
        /// clamping setter, which reads its Top.
        /// </summary>
        public AppSettings(string pythonpath, string fftpath, string firmwaredirectory, int modulecount, string apdongleaddress, string apmasteraddress, bool useapmaster, 
            ushort moduleoffset, string blueboxname, bool aptunnel, bool checkUpdates, byte useENGT, string ethinterfacemac, bool disablesysinfo, string[] cihistory, WindowPosition windowPosition, List<SystemSettings> apSystems)
        {
            this.PythonPath = pythonpath;
            this.FFTPath = fftpath;
            this.FirmwareDirectory = firmwaredirectory;
            this.ModuleCount = modulecount;
            this.APDongleAddress = apdongleaddress;
            this.APMasterAddress = apmasteraddress;
            this.UseAPMaster = useapmaster;
            this.BlueBoxName = blueboxname;
            this.ModuleOffset = moduleoffset;
            this.UseAPTunnel = aptunnel;
            this.CheckUpdates = checkUpdates;
            this.ENGx = useENGT;
            this.ethInterfaceMac = ethinterfacemac;
            this.DisableSysInfo = disablesysinfo;
            this.CiHistory = cihistory;
            this.WindowPosition = windowPosition;
            this.APSystems = apSystems;
        }

        /// <summary>
        /// Sets every property except ActivateIOLink, which stays false; CiHistory and APSystems
        /// start empty rather than null, so they can be iterated without a null check.
        /// </summary>
        public AppSettings()
        {
            this.PythonPath = @"C:\";
            this.FFTPath = @"C:\Program Files (x86)\Zallevia\FFT";
            this.FirmwareDirectory = @"C:\";
            this.ExportPath = @"C:\";
            this.ModuleCount = -1;
            this.ModuleOffset = 0;
            this.BlueBoxName = "";
            this.APDongleAddress = "172.16.1.1";
            this.APMasterAddress = "192.168.1.1";
            this.ethInterfaceMac = "aa:bb:cc:dd:ee:ff";
            this.UseAPMaster = true;
            this.UseAPTunnel = true;
            this.CheckUpdates = false;
            this.ENGx = 2;
            this.DisableSysInfo = false;
            this.PDInterval = 2500;
            this.CRCLogInterval = 10;
            this.CRCLogDuration = 1;
            this.PDRepresentation = 0;
            this.BlueBoxVariant = 1;
            this.CiHistory = new string[]{};
            // Goes through the clamping setter, so on a virtual screen smaller than 1275 by 1150
            // this default placement can be shifted.
            this.WindowPosition = new WindowPosition(1150, 1275, 0, 0, System.Windows.WindowState.Normal);
            this.APSystems = new List<SystemSettings>();
            this.ENGTParallel = true;
            this.LoggingLevel = 3;
        }

        /// <summary>
        /// Initialised here as well, so objects built by the full constructor, which does not set
        /// it, still hold true.
        /// </summary>
        private bool _engt_parallel = true;
        public bool ENGTParallel 
        { 
            get
            {
                return _engt_parallel;
            }
            set
            {
                _engt_parallel = value;
                OnPropertyChanged(nameof(ENGTParallel));
            } 
        }


        /// <summary>
        /// This and the following auto-properties raise no PropertyChanged when assigned, unlike
        /// ENGTParallel, WindowPosition and LoggingLevel.
        /// </summary>
        public string PythonPath { get; set; }

        public string FFTPath { get; set; }

        public string FirmwareDirectory { get; set; }

        public int ModuleCount { get; set; }

        public ushort ModuleOffset { get; set; }

        public string BlueBoxName { get; set; }

        public string APDongleAddress { get; set; }

        public string APMasterAddress { get; set; }

        public string ExportPath { get; set; }

        public bool UseAPMaster { get; set; }

        public bool UseAPTunnel { get; set; }

        public bool CheckUpdates { get; set; }

        public byte ENGx { get; set; }

        public bool DisableSysInfo { get; set; }

        public string ethInterfaceMac { get; set; }

        public int PDInterval { get; set; }

        public double CRCLogInterval { get; set; }

        public int CRCLogDuration { get; set; }

        public byte PDRepresentation { get; set; }

        public byte BlueBoxVariant { get; set; }

        public string[] CiHistory { get; set; }

        public bool ActivateIOLink { get; set; }

        public List<SystemSettings> APSystems { get; set; }


        private WindowPosition _windowPosition;
        public WindowPosition WindowPosition
        {
            get
            {
                return _windowPosition;
            }

            // Clamps the placement to the virtual screen, the bounding box of all monitors, by
            // writing back into the passed object, so the caller's instance changes too and raises
            // its own notifications. Top and left edges are pulled in first, then the right and
            // bottom edges.
            set
            {
                if (value.Top < System.Windows.SystemParameters.VirtualScreenTop)
                {
                    value.Top = System.Windows.SystemParameters.VirtualScreenTop;
                }
                

                if (value.Left < System.Windows.SystemParameters.VirtualScreenLeft)
                {
                    value.Left = System.Windows.SystemParameters.VirtualScreenLeft;
                }
                

                // Example: virtual screen left 0 and width 1920, Left 1000, Width 1275: 1000 +
                // 1275 = 2275 exceeds 1920, so Left becomes 1920 + 0 - 1275 = 645. A window 2000
                // wide gets Left -80, left of VirtualScreenLeft, because this later check
                // overrides the earlier one.
                if (value.Left + value.Width > System.Windows.SystemParameters.VirtualScreenLeft + System.Windows.SystemParameters.VirtualScreenWidth)
                {
                    value.Left = System.Windows.SystemParameters.VirtualScreenWidth + System.Windows.SystemParameters.VirtualScreenLeft - value.Width;
                }
                
                // Same rule vertically: the bottom edge is moved to VirtualScreenTop +
                // VirtualScreenHeight; the size itself is never reduced.
                if (value.Top + value.Height > System.Windows.SystemParameters.VirtualScreenTop + System.Windows.SystemParameters.VirtualScreenHeight)
                {
                    value.Top = System.Windows.SystemParameters.VirtualScreenHeight + System.Windows.SystemParameters.VirtualScreenTop - value.Height;
                }

                _windowPosition = value;
                OnPropertyChanged(nameof(WindowPosition));
            }
        }



        /// <summary>
        /// The initializer gives 3 for objects built by the full constructor, which never sets
        /// LoggingLevel.
        /// </summary>
        private ushort _log_level = 3;
        public ushort LoggingLevel
        {
            get
            {
                return _log_level;
            }
            set
            {
                _log_level = value;
                OnPropertyChanged(nameof(LoggingLevel));
            }
        }
    }

    /// <summary>
    /// Connection settings for one system instance, with the same dongle and master address fields
    /// and two flags as AppSettings; despite the ObservableObject base none of its properties raise
    /// PropertyChanged.
    /// </summary>
    public class SystemSettings : ObservableObject
    {
        public ushort InstanceNumber { get; set; }

        public string Description { get; set; }

        public string APDongleAddress { get; set; }

        public string APMasterAddress { get; set; }

        public bool UseAPMaster { get; set; }

        public bool UseAPTunnel { get; set; }

        public bool ActiveInstance { get; set; }

        public SystemSettings(ushort instance_no, string description, string dongle_addr, string ip_addr, bool use_ap_master, bool use_ap_tunnel, bool active_instance)
        {
            this.InstanceNumber = instance_no;
            this.Description = description;
            this.APDongleAddress = dongle_addr;
            // The ip_addr argument is stored as the master address.
            this.APMasterAddress = ip_addr;
            this.UseAPMaster = use_ap_master;
            this.UseAPTunnel = use_ap_tunnel;
            this.ActiveInstance = active_instance;
        }

        /// <summary>
        /// Leaves every property at its type default: 0, null or false.
        /// </summary>
        public SystemSettings()
        { }
    }
}
