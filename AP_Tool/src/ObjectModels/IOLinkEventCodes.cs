/*
 * Builds fixed lookup tables that pair IO-Link numeric codes with display text: device event
 * codes, port event codes, ISDU index names and ISDU error codes. Each table is a public List
 * filled in its class's constructor, so every new instance rebuilds it from scratch and callers
 * can add to or change it afterwards. IOLinkEventCode and ISDUId are the plain ID and description
 * pairs stored in these lists, and ISDUId serves for error codes as well as indices. The lists are
 * not kept in ID order, and nothing here builds an index over them.
 */
using System.Collections.Generic;

namespace AP_Tool.ObjectModels
{
    public class IOLinkEventCodes
    {
        /// <summary>
        /// Port and device codes are kept apart because one number can mean different things in
        /// each: 0x1800 is "No Device(communication)" in the port list but falls in the device
        /// list's vendor-specific range.
        /// </summary>
        public List<IOLinkEventCode> IOLinkPortEventCodes;
        public List<IOLinkEventCode> IOLinkDeviceEventCodes;

        /// <summary>
        /// Fills the device list with 652 entries and the port list with 287, in the order written.
        /// Device: 29 named codes, 15 generated wire-break codes, 352 vendor codes from 0x8CA0 and
        /// 256 from 0x1800. Port: 20 named codes, 256 vendor codes, then 11 more named codes.
        /// </summary>
        public IOLinkEventCodes()
        {
            IOLinkDeviceEventCodes = new List<IOLinkEventCode>();
            IOLinkPortEventCodes = new List<IOLinkEventCode>();

            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x0000, "No malfunction"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x1000, "General malfunction – unknown error"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x4000, "Temperature fault – Overload"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x4210, "Device temperature overrun – Clear source of heat"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x4220, "Device temperature underrun – Insulate Device"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x5000, "Device hardware fault – Device exchange"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x5010, "Component malfunction – Repair or exchange"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x5011, "Non volatile memory loss – Check batteries"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x5012, "Batteries low – Exchange batteries"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x5100, "General power supply fault – Check availability"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x5101, "Fuse blown/ open – Exchange fuse"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x5110, "Primary supply voltage overrun – Check tolerance"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x5111, "Primary supply voltage underrun – Check tolerance"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x5112, "Secondary supply voltage fault(Port Class B) – Check tolerance"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x6000, "Device software fault – Check firmware revision"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x6320, "Parameter error – Check data sheet and values"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x6321, "Parameter missing – Check data sheet"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x7700, "Wire break of a subordinate device – Check installation"));
            // Generates 0x7701 through 0x770F, 15 entries, each numbered by its offset from
            // 0x7700. The subtraction is done in int and printed in decimal, so 0x7705 gives
            // "device 5" and 0x770F gives "device 15".
            for(ushort i = 0x7701; i <= 0x770F; i++)
            {
                IOLinkDeviceEventCodes.Add(new IOLinkEventCode(i, "Wire break of subordinate device " + (i - 0x7700).ToString() + " – Check installation"));
            }
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x7710, "Short circuit – Check installation"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x7711, "Ground fault – Check installation"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x8C00, "Technology specific application fault – Reset Device"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x8C01, "Simulation active – Check operational mode"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x8C10, "Process variable range overrun – Process Data uncertain"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x8C20, "Measurement range exceeded – Check application"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x8C30, "Process variable range underrun – Process Data uncertain"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x8C40, "Maintenance required – Cleaning"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x8C41, "Maintenance required – Refill"));
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0x8C42, "Maintenance required – Exchange wear and tear parts"));
            // 0xFF91 comes before the vendor ranges that follow, so the device list is not in
            // ascending ID order.
            IOLinkDeviceEventCodes.Add(new IOLinkEventCode((ushort)0xFF91, "Data Storage upload request(\"DS_UPLOAD_REQ\") – internal, not visible to user"));
            // 0x8CA0 to 0x8DFF inclusive adds 352 entries with identical text. The ushort counter
            // cannot wrap because the upper bound is far below 0xFFFF.
            for (ushort i = 0x8CA0; i <= 0x8DFF; i++)
            {
                IOLinkDeviceEventCodes.Add(new IOLinkEventCode(i, "Vendor specific"));
            }
            // 0x1800 to 0x18FF adds 256 more entries after the 0x8CA0 block, again out of numeric
            // order. In the port list these same numbers carry their own meanings.
            for (ushort i = 0x1800; i <= 0x18FF; i++)
            {
                IOLinkDeviceEventCodes.Add(new IOLinkEventCode(i, "Vendor specific"));
            }

            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0x1800, "No Device(communication)"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0x1801, "Startup parametrization error – check parameter"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0x1802, "Incorrect VendorID – Inspection Level mismatch"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0x1803, "Incorrect DeviceID – Inspection Level mismatch"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0x1804, "Short circuit at C/ Q – check wire connection"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0x1805, "PHY overtemperature – check Master temperature and load"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0x1806, "Short circuit at L+ – check wire connection"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0x1807, "Overcurrent at L + – check power supply(e.g.L1 +)"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0x1808, "Device Event overflow"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0x1809, "Backup inconsistency – memory out of range(2048 octets)"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0x180A, "Backup inconsistency – identity fault"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0x180B, "Backup inconsistency – Data Storage unspecific error"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0x180C, "Backup inconsistency – upload fault"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0x180D, "Parameter inconsistency – download fault"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0x180E, "P24(Class B) missing or undervoltage"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0x180F, "Short circuit at P24(Class B) – check wire connection(e.g.L2 +)"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0x1810, "Short circuit at I/ Q – check wiring"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0x1811, "Short circuit at C/ Q(if digital output) – check wiring"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0x1812, "Overcurrent at I / Q – check load"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0x1813, "Overcurrent at C / Q(if digital output) – check load"));
            // 0x1F00 to 0x1FFF adds 256 vendor-specific port entries between the 0x18xx group and
            // the 0x6000 group.
            for (ushort i = 0x1F00; i <= 0x1FFF; i++)
            {
                IOLinkPortEventCodes.Add(new IOLinkEventCode(i, "Vendor specific"));
            }
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0x6000, "Invalid cycle time"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0x6001, "Revision fault – incompatible protocol version"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0x6002, "ISDU batch failed – parameter inconsistency?"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0xFF21, "DL: Device plugged in (\"NEW_SLAVE\") – PD stop"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0xFF22, "Device communication lost(\"DEV_COM_LOST\")"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0xFF23, "Data Storage identification mismatch(\"DS_IDENT_MISMATCH\""));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0xFF24, "Data Storage buffer overflow(\"DS_BUFFER_OVERFLOW\")"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0xFF25, "Data Storage parameter access denied(\"DS_ACCESS_DENIED\")"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0xFF26, "Port status changed ‒ Use \"SMI_PortStatus\" service for port status in detail"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0xFF27, "Data Storage upload completed and new data object available"));
            IOLinkPortEventCodes.Add(new IOLinkEventCode((ushort)0xFF31, "DL: Incorrect Event signalling(\"EVENT\")"));

        }
    }

    /// <summary>
    /// One code and text pair. The constructor takes a ushort that widens into the uint field, so
    /// every code built through it fits in 16 bits, while the ID setter accepts the full uint
    /// range.
    /// </summary>
    public class IOLinkEventCode
    {
        private uint _id;
        /// <summary>
        /// Public, and also exposed through Description, so both read and write the same string.
        /// </summary>
        public string _description;

        public IOLinkEventCode(ushort id, string description)
        {
            _id = id;
            _description = description;
        }

        public uint ID
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                _description = value;
            }
        }
    }

    /// <summary>
    /// Maps ISDU index values to parameter names: 25 entries, with gaps where no name is listed,
    /// such as 0x0004 to 0x000B and 0x001B to 0x001F.
    /// </summary>
    public class IOLinkISDUIds
    {
        public List<ISDUId> IOLISDUs;

        public IOLinkISDUIds()
        {
            IOLISDUs = new List<ISDUId>();

            // These hex literals are int constants within ushort range, so they convert implicitly
            // to the constructor's ushort parameter. A literal above 0xFFFF would not compile
            // here.
            IOLISDUs.Add(new ISDUId(0x0000, "Direct Parameter Page 1"));
            IOLISDUs.Add(new ISDUId(0x0001, "Direct Parameter Page 2"));
            IOLISDUs.Add(new ISDUId(0x0002, "SystemCommand"));
            IOLISDUs.Add(new ISDUId(0x0003, "DataStorageIndex"));
            IOLISDUs.Add(new ISDUId(0x000C, "DeviceAccessLocks"));
            IOLISDUs.Add(new ISDUId(0x000D, "ProfileCharacteristic"));
            IOLISDUs.Add(new ISDUId(0x000E, "PDInputDescriptor"));
            IOLISDUs.Add(new ISDUId(0x000F, "PDOutputDescriptor"));
            IOLISDUs.Add(new ISDUId(0x0010, "VendorName"));
            IOLISDUs.Add(new ISDUId(0x0011, "VendorText"));
            IOLISDUs.Add(new ISDUId(0x0012, "ProductName"));
            IOLISDUs.Add(new ISDUId(0x0013, "ProductID"));
            IOLISDUs.Add(new ISDUId(0x0014, "ProductText"));
            IOLISDUs.Add(new ISDUId(0x0015, "SerialNumber"));
            IOLISDUs.Add(new ISDUId(0x0016, "HardwareRevision"));
            IOLISDUs.Add(new ISDUId(0x0017, "FirmwareRevision"));
            IOLISDUs.Add(new ISDUId(0x0018, "ApplicationSpecificTag"));
            IOLISDUs.Add(new ISDUId(0x0019, "FunctionTag"));
            IOLISDUs.Add(new ISDUId(0x001A, "LocationTag"));
            IOLISDUs.Add(new ISDUId(0x0020, "ErrorCount"));
            IOLISDUs.Add(new ISDUId(0x0024, "DeviceStatus"));
            IOLISDUs.Add(new ISDUId(0x0025, "DetailedDeviceStatus"));
            IOLISDUs.Add(new ISDUId(0x0028, "ProcessDataInput"));
            IOLISDUs.Add(new ISDUId(0x0029, "ProcessDataOutput"));
            IOLISDUs.Add(new ISDUId(0x0030, "OffsetTime"));
        }
    }

    /// <summary>
    /// Same shape as IOLinkEventCode, but it keeps the ID as a ushort, so every value it holds is
    /// limited to 16 bits, whether it is an index or an error code.
    /// </summary>
    public class ISDUId
    {
        private ushort _id;
        /// <summary>
        /// Public field shared with the Description property, as in IOLinkEventCode.
        /// </summary>
        public string _description;

        public ISDUId(ushort id, string description)
        {
            _id = id;
            _description = description;
        }

        public ushort ID
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                _description = value;
            }
        }
    }

    /// <summary>
    /// Maps 16-bit ISDU error codes to short symbolic names: 19 entries, reusing ISDUId as the pair
    /// type. 0x0000 is the no-error code, and the rest sit in the 0x8000 block.
    /// </summary>
    public class IOLinkISDUErrorCodes
    {
        public List<ISDUId> IOLISDUErrorCodes;

        public IOLinkISDUErrorCodes()
        {
            IOLISDUErrorCodes = new List<ISDUId>();

            IOLISDUErrorCodes.Add(new ISDUId(0x0000, "NO_ERR"));
            IOLISDUErrorCodes.Add(new ISDUId(0x8000, "APP_DEV"));
            IOLISDUErrorCodes.Add(new ISDUId(0x8011, "IDX_NOTAVAIL"));
            IOLISDUErrorCodes.Add(new ISDUId(0x8012, "SUBIDX_NOTAVAIL"));
            IOLISDUErrorCodes.Add(new ISDUId(0x8020, "SERV_NOTAVAIL"));
            IOLISDUErrorCodes.Add(new ISDUId(0x8021, "SERV_NOTAVAIL_LOCCTRL"));
            IOLISDUErrorCodes.Add(new ISDUId(0x8022, "SERV_NOTAVAIL_DEVCTRL"));
            IOLISDUErrorCodes.Add(new ISDUId(0x8023, "IDX_NOT_ACCESSIBLE"));
            IOLISDUErrorCodes.Add(new ISDUId(0x8030, "PAR_VALOUTOFRNG"));
            IOLISDUErrorCodes.Add(new ISDUId(0x8031, "PAR_VALGTLIM"));
            IOLISDUErrorCodes.Add(new ISDUId(0x8032, "PAR_VALLTLIM"));
            IOLISDUErrorCodes.Add(new ISDUId(0x8033, "VAL_LENOVRRUN"));
            IOLISDUErrorCodes.Add(new ISDUId(0x8034, "VAL_LENUNDRUN"));
            IOLISDUErrorCodes.Add(new ISDUId(0x8035, "FUNC_NOTAVAIL"));
            IOLISDUErrorCodes.Add(new ISDUId(0x8036, "FUNC_UNAVAILTEMP"));
            IOLISDUErrorCodes.Add(new ISDUId(0x8040, "PAR_SETINVALID"));
            IOLISDUErrorCodes.Add(new ISDUId(0x8041, "PAR_SETINCONSIST"));
            IOLISDUErrorCodes.Add(new ISDUId(0x8082, "APP_DEVNOTRDY"));
            IOLISDUErrorCodes.Add(new ISDUId(0x8100, "UNSPECIFIC"));
            
        }
    }
}
