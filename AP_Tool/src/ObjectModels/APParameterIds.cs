/*
 * Builds a fixed table of numeric parameter IDs paired with display names and exposes it through
 * the public APParameters field. The constructor fills the list in two stages. A base set is
 * always added, and a further set inside an if block is added only when the caller passes true.
 * Five base IDs are computed by adding 1 through 5 to a private constant, and they are the five
 * highest IDs in the table. The last statement replaces the list with a copy sorted ascending by
 * ID, which merges the second set into gaps in the base set. Each instance builds and sorts its
 * own list, and no state is shared between instances.
 */
using System.Collections.Generic;
using System.Linq;

namespace AP_Tool.ObjectModels
{
    /// <summary>
    /// Enthält eine Liste der für AP verfügbaren IO-Link Parameter
    /// </summary>
    public class APParameterIds
    {
        /// <summary>
        /// Private uint constant used as the base for five IDs further down: adding 1 through 5
        /// gives 11295001 to 11295005. Both operands are constants, so each sum is fixed at compile
        /// time. These five values are larger than any literal ID in this class, the highest of
        /// which is 1130125. After the final sort they are therefore the last five entries, whether
        /// or not the internal set is added.
        /// </summary>
        private const uint PROFINET_REGISTER_OFFSET = 11295000;
        /// <summary>
        /// Public field rather than a property, so callers can read it, replace it or change its
        /// contents directly. Right after construction it refers to a list sorted ascending by ID.
        /// Only the constructor's last statement produces that order, so entries a caller adds
        /// later are appended at the end and are not sorted in. The field is null only until the
        /// constructor's first statement runs.
        /// </summary>
        public List<APParameterId> APParameters;

        /// <summary>
        /// The only member that does work. Each instance builds its own list from scratch, so two
        /// instances never share entries and changing one list leaves the other untouched. The
        /// optional flag defaults to false: new APParameterIds() yields only the base entries,
        /// while new APParameterIds(true) also adds the block inside the if statement near the end,
        /// before the sort.
        /// </summary>
        public APParameterIds(bool xInternal = false)
        {
            // This must run before any Add call, because a reference-type field starts as null and
            // calling Add on it would throw a NullReferenceException. The target-typed new creates
            // an empty list of the field's declared type.
            APParameters = new();

            //Allways Avaible
            APParameters.Add(new APParameterId(246, "Fieldbus Serial Number"));
            // The base entries are added in rising order, from 246 up to the offset-based IDs, but
            // the constructor does not rely on that. The OrderBy call at the end sets the final
            // order however the lines here are arranged.
            APParameters.Add(new APParameterId(791, "Product key"));
            // With the flag set, five internal entries sort in right after this one, so the result
            // starts 246, 791, 960, 1411, 1893, 2229, 6691, 6692, 8130. Without the flag, 960 is
            // followed directly by 8130.
            APParameters.Add(new APParameterId(960, "Firmware Version"));

            //Profinet Stuff
            APParameters.Add(new APParameterId(8130, "Target position CiA402"));
            // No ID between 8130 and 8137 is added anywhere in the constructor, so 8130 and this
            // entry stay adjacent in the sorted list in both modes.
            APParameters.Add(new APParameterId(8137, "Target velocity CiA402"));
            // IDs 12000 through 12007 form a run of eight consecutive entries. The internal block
            // adds nothing in that range, so these eight keep the same neighbours after sorting
            // with or without the flag.
            APParameters.Add(new APParameterId(12000, "DHCP enable"));
            APParameters.Add(new APParameterId(12001, "IP address"));
            APParameters.Add(new APParameterId(12002, "Subnet mask"));
            APParameters.Add(new APParameterId(12003, "Gateway address"));
            APParameters.Add(new APParameterId(12004, "Active IP address"));
            APParameters.Add(new APParameterId(12005, "Active subnet mask"));
            APParameters.Add(new APParameterId(12006, "Active gateway address"));
            // The next ID after this 12007 in the sorted list is 20000 in both modes, since the
            // internal block adds nothing between 6692 and 20004.
            APParameters.Add(new APParameterId(12007, "MAC address"));

            //Allways Avaible
            APParameters.Add(new APParameterId(20000, "Module Code"));
            // 20002 is added in neither mode, so in the sorted result this 20001 is followed by
            // 20003.
            APParameters.Add(new APParameterId(20001, "AP Module Count"));
            // With the flag set, internal IDs 20004 and 20005 sort in right after this entry, so
            // the result runs 20003, 20004, 20005, 20006, 20007, 20008, 20009, 20010. Without the
            // flag, 20003 is followed directly by 20006 and then 20010.
            APParameters.Add(new APParameterId(20003, "Firmware Version PL controller"));
            APParameters.Add(new APParameterId(20006, "Highest visible device address"));
            APParameters.Add(new APParameterId(20010, "AP-ASIC Hardware Version"));
            APParameters.Add(new APParameterId(20011, "libAP Version"));
            // With the flag set, internal IDs 20016 and 20020 fall between this 20014 and 20021,
            // so the sorted list continues 20014, 20016, 20020, 20021. Without it, 20014 is
            // followed directly by 20021.
            APParameters.Add(new APParameterId(20014, "Input Debounce Time"));
            APParameters.Add(new APParameterId(20021, "Enable diagnosis for defect valve"));
            APParameters.Add(new APParameterId(20022, "Setup monitoring load supply (PL) 24 V DC"));
            APParameters.Add(new APParameterId(20026, "Enable diagnosis of overload short circuit"));
            APParameters.Add(new APParameterId(20027, "Enable diagnosis of open load"));
            // Internal ID 20029 sorts between 20027 and this entry, 20030, when the flag is true.
            APParameters.Add(new APParameterId(20030, "Enable monitoring of parameter errors"));
            APParameters.Add(new APParameterId(20032, "Temperature unit"));
            APParameters.Add(new APParameterId(20033, "Monitor Vout/Vval"));
            // Internal ID 20036 sorts between this entry, 20035, and 20038 when the flag is true.
            APParameters.Add(new APParameterId(20035, "Enable wire fracture diagnosis for inputs"));
            // 20038 and the next entry, 20039, are adjacent, and no ID between them is added in
            // either mode.
            APParameters.Add(new APParameterId(20038, "Input signal range"));
            APParameters.Add(new APParameterId(20039, "Output signal range"));
            APParameters.Add(new APParameterId(20040, "Enable wire fracture diagnosis for outputs"));
            APParameters.Add(new APParameterId(20041, "Enable lower threshold violation diagnosis"));
            APParameters.Add(new APParameterId(20042, "Enable upper threshold violation diagnosis"));
            APParameters.Add(new APParameterId(20043, "Signalrange"));
            APParameters.Add(new APParameterId(20044, "Upper threshold value"));
            APParameters.Add(new APParameterId(20045, "Lower threshold value"));
            APParameters.Add(new APParameterId(20046, "Hysteresis for measured value monitoring"));
            APParameters.Add(new APParameterId(20047, "Output upper limit"));
            APParameters.Add(new APParameterId(20048, "Output lower limit"));
            APParameters.Add(new APParameterId(20049, "Nominal Cycle Time"));
            // Internal ID 20051 lands between this entry and 20052 after the sort, so with the
            // flag set the run 20050, 20051, 20052 has no gap.
            APParameters.Add(new APParameterId(20050, "Enable diagnosis of IO-Link device lost"));
            // The text on this entry is repeated word for word on 20054, so names in this list are
            // not unique keys and code that looks up an entry should go by ID. A name-based First
            // on the sorted list would return this 20052 entry, because it comes before 20054.
            APParameters.Add(new APParameterId(20052, "Behavior in fail state"));
            APParameters.Add(new APParameterId(20054, "Behavior in fail state"));
            // With the flag set, internal IDs 20056, 20057 and 20059 through 20062 sort between
            // this entry and 20063. 20058 is added in neither mode.
            APParameters.Add(new APParameterId(20055, "Fail state output value"));
            APParameters.Add(new APParameterId(20063, "Operation Hours Counter"));
            APParameters.Add(new APParameterId(20064, "Power Cycles"));
            APParameters.Add(new APParameterId(20065, "IO Cycles"));
            APParameters.Add(new APParameterId(20069, "CRC Error Counter"));
            APParameters.Add(new APParameterId(20071, "Port Mode"));
            APParameters.Add(new APParameterId(20072, "Validation & Backup"));
            APParameters.Add(new APParameterId(20073, "Nominal Vendor ID"));
            APParameters.Add(new APParameterId(20074, "Port status information"));
            APParameters.Add(new APParameterId(20075, "Revision ID"));
            APParameters.Add(new APParameterId(20076, "Port transmission rate"));
            APParameters.Add(new APParameterId(20077, "Actual cycle time in 100 us"));
            APParameters.Add(new APParameterId(20078, "Actual VendorID"));
            APParameters.Add(new APParameterId(20079, "Actual DeviceID"));
            APParameters.Add(new APParameterId(20080, "DeviceID"));
            // Internal IDs 20083 and 20084 fall between this entry and 20085 when the flag is
            // true.
            APParameters.Add(new APParameterId(20081, "Output force mask"));
            APParameters.Add(new APParameterId(20082, "Output force value"));
            APParameters.Add(new APParameterId(20085, "Temperature Value AP-ASIC"));
            APParameters.Add(new APParameterId(20086, "Enable of load supply"));
            APParameters.Add(new APParameterId(20087, "Current value UElsen"));
            // The same text is used again for internal ID 20106. With the flag set, two entries
            // carry this name and only the ID tells them apart.
            APParameters.Add(new APParameterId(20088, "Current value ULoad"));
            APParameters.Add(new APParameterId(20089, "Channel quality"));
            APParameters.Add(new APParameterId(20090, "Variant Switch"));
            // Internal ID 20091 sorts between 20090 and this entry, 20092, when the flag is true.
            APParameters.Add(new APParameterId(20092, "Uptime"));
            APParameters.Add(new APParameterId(20093, "Hardware Version"));
            APParameters.Add(new APParameterId(20094, "Condition counter set point"));
            APParameters.Add(new APParameterId(20095, "Condition counter actual value"));
            APParameters.Add(new APParameterId(20096, "Processdata value outputs"));
            APParameters.Add(new APParameterId(20097, "Enable of Sensor supply"));
            APParameters.Add(new APParameterId(20098, "Processdata value inputs"));
            // 20100 is added in neither mode. Internal ID 20099 sorts between 20098 and this
            // entry, 20101, when the flag is true.
            APParameters.Add(new APParameterId(20101, "APDeviceCount"));
            APParameters.Add(new APParameterId(20102, "ApMaster device address"));
            APParameters.Add(new APParameterId(20103, "AP Asic Software Version"));
            APParameters.Add(new APParameterId(20104, "Process data watch dog time"));
            APParameters.Add(new APParameterId(20105, "Process data toggle check time"));
            // Internal ID 20106 sorts between 20105 and this entry, 20107, when the flag is true.
            APParameters.Add(new APParameterId(20107, "Smoothing"));
            APParameters.Add(new APParameterId(20108, "InputDataLength"));
            APParameters.Add(new APParameterId(20109, "OutputDataLength"));
            APParameters.Add(new APParameterId(20110, "Enable output linear scaling"));
            APParameters.Add(new APParameterId(20111, "Enable linear scaling"));
            // The text on this entry appears again on 20251, so with or without the flag the
            // sorted list holds two entries with this name. This one comes first.
            APParameters.Add(new APParameterId(20112, "Pressure unit"));
            APParameters.Add(new APParameterId(20115, "Switching logic for outputs"));
            APParameters.Add(new APParameterId(20116, "Lifecycle counter set point"));
            APParameters.Add(new APParameterId(20118, "Application specific Tag"));
            APParameters.Add(new APParameterId(20120, "Enable the webserver"));
            APParameters.Add(new APParameterId(20121, "Webserver write access"));
            APParameters.Add(new APParameterId(20122, "Enable of SNMP"));
            APParameters.Add(new APParameterId(20124, "Startup done"));
            APParameters.Add(new APParameterId(20125, "Stored Startup Parameter"));
            APParameters.Add(new APParameterId(20126, "Stored Startup Parameter Status"));
            // IDs 20127 through 20139 are added in neither mode, so in the sorted list 20126 is
            // followed directly by this 20140.
            APParameters.Add(new APParameterId(20140, "Current value ILoad"));
            APParameters.Add(new APParameterId(20141, "Current value IElsen"));
            // This name ends in a space, and so does the one on the next line. The strings are
            // stored exactly as written, so an exact string comparison against them must include
            // that space.
            APParameters.Add(new APParameterId(20142, "Current value of Power at Uload "));
            APParameters.Add(new APParameterId(20143, "Current value of Power at Uelsen "));
            // With the flag set, internal ID 20146 follows this entry and internal IDs 20150
            // through 20154 come before 20155. The sorted run is then 20145, 20146, 20150, 20151,
            // 20152, 20153, 20154, 20155.
            APParameters.Add(new APParameterId(20145, "Port Direction"));
            APParameters.Add(new APParameterId(20155, "Counter type for process data mapping"));
            APParameters.Add(new APParameterId(20156, "Positive edge counter"));
            // Internal IDs 20158 and 20159 sort between this entry and 20160 when the flag is
            // true.
            APParameters.Add(new APParameterId(20157, "Negative edge counter"));
            // IDs 20160 through 20174 are fifteen consecutive entries, grouped in threes by their
            // names: minimum, maximum and average for each of five measured times. No internal ID
            // falls in this range, so the run stays unbroken in both modes.
            APParameters.Add(new APParameterId(20160, "Set process data minimum time"));
            APParameters.Add(new APParameterId(20161, "Set process data maximum time"));
            APParameters.Add(new APParameterId(20162, "Set process data average time"));
            APParameters.Add(new APParameterId(20163, "Get process data minimum time"));
            APParameters.Add(new APParameterId(20164, "Get process data maximum time"));
            APParameters.Add(new APParameterId(20165, "Get process data average time"));
            APParameters.Add(new APParameterId(20166, "AP main task minimum execution time"));
            APParameters.Add(new APParameterId(20167, "AP main task maximum execution time"));
            APParameters.Add(new APParameterId(20168, "AP main task average execution time"));
            APParameters.Add(new APParameterId(20169, "Minimum time between two SYNC interrupts"));
            APParameters.Add(new APParameterId(20170, "Maximum time between two SYNC interrupts"));
            APParameters.Add(new APParameterId(20171, "Average time between two SYNC interrupts"));
            APParameters.Add(new APParameterId(20172, "Minimum time between two output process-data interrupts"));
            APParameters.Add(new APParameterId(20173, "Maximum time between two output process-data interrupts"));
            APParameters.Add(new APParameterId(20174, "Average time between two output process-data interrupts"));
            // IDs 20175 through 20187 are thirteen consecutive entries with nothing from the
            // internal block mixed in. The run ends just before internal ID 20188, which sorts
            // between 20187 and 20189.
            APParameters.Add(new APParameterId(20175, "Enable of impulse monitoring unit"));
            APParameters.Add(new APParameterId(20176, "Get last impulse timestamp"));
            APParameters.Add(new APParameterId(20177, "Minimum impulse time"));
            APParameters.Add(new APParameterId(20178, "Maximum impulse time"));
            APParameters.Add(new APParameterId(20179, "Set minimum allowed impulse time"));
            APParameters.Add(new APParameterId(20180, "Set maximum allowed impulse time"));
            APParameters.Add(new APParameterId(20181, "Startevent for impulse measuring"));
            APParameters.Add(new APParameterId(20182, "Stopevent for impulse measuring"));
            APParameters.Add(new APParameterId(20183, "Startchannel for impulse measuring"));
            APParameters.Add(new APParameterId(20184, "Stopchannel for impulse measuring"));
            APParameters.Add(new APParameterId(20185, "Select channel source for start impulse measuring"));
            APParameters.Add(new APParameterId(20186, "Set external channels"));
            APParameters.Add(new APParameterId(20187, "Select channel source for stop impulse measuring"));
            APParameters.Add(new APParameterId(20189, "Remanent Device Datastorage on the Master"));
            // With the flag set, internal IDs 20191, 20192, 20195, 20196 and 20197 sort between
            // this entry and 20198. 20193 and 20194 are added in neither mode.
            APParameters.Add(new APParameterId(20190, "Actual Communication Link Speed"));
            APParameters.Add(new APParameterId(20198, "PROFIBUS address"));
            APParameters.Add(new APParameterId(20199, "ID number"));
            APParameters.Add(new APParameterId(20200, "Jitter of impulse measuring"));
            // This name holds two spaces before the word Digital. The string is kept as written,
            // so an exact text match must use both spaces.
            APParameters.Add(new APParameterId(20201, "Type of  Digital Input module"));
            APParameters.Add(new APParameterId(20203, "B10 Value"));
            APParameters.Add(new APParameterId(20204, "Revision Valve"));
            APParameters.Add(new APParameterId(20205, "Valve function"));
            APParameters.Add(new APParameterId(20206, "Lifecycle counter actual value"));
            APParameters.Add(new APParameterId(20207, "Location Tag"));
            APParameters.Add(new APParameterId(20208, "Setup diagnosis wrong valve connected"));
            APParameters.Add(new APParameterId(20209, "Enable diagnosis on B10 overflow"));
            APParameters.Add(new APParameterId(20210, "Operating Mode"));
            APParameters.Add(new APParameterId(20211, "Process Diagnosis"));
            APParameters.Add(new APParameterId(20212, "Interlock ejector pulse"));
            // This name and five of the six that follow it, all but 20217, reappear word for word
            // on 20245 through 20250. So Switching point A1, Hysteresis A, Switching Point B1,
            // Hysteresis B, Switching Point A2 and Switching Point B2 each map to two IDs, and
            // only the ID separates the two groups.
            APParameters.Add(new APParameterId(20213, "Switching point A1"));
            APParameters.Add(new APParameterId(20214, "Hysteresis A"));
            APParameters.Add(new APParameterId(20215, "Switching Point B1"));
            APParameters.Add(new APParameterId(20216, "Hysteresis B"));
            APParameters.Add(new APParameterId(20217, "Air saving function"));
            APParameters.Add(new APParameterId(20218, "Switching Point A2"));
            APParameters.Add(new APParameterId(20219, "Switching Point B2"));
            APParameters.Add(new APParameterId(20220, "Supported Network Protocols"));
            APParameters.Add(new APParameterId(20221, "Threshold process quality"));
            APParameters.Add(new APParameterId(20222, "Threshold evacuation time"));
            APParameters.Add(new APParameterId(20223, "Threshold air supply time"));
            APParameters.Add(new APParameterId(20224, "Teach Mode"));
            APParameters.Add(new APParameterId(20225, "Start Teach"));
            APParameters.Add(new APParameterId(20226, "Set Teachpoint 1"));
            APParameters.Add(new APParameterId(20227, "Set Teachpoint 2"));
            APParameters.Add(new APParameterId(20228, "Save Teach"));
            // IDs 20229 through 20239 are added in neither mode, so 20228 is followed directly by
            // this 20240 in the sorted list.
            APParameters.Add(new APParameterId(20240, "Limit Evacuation Time"));
            APParameters.Add(new APParameterId(20241, "Limit Venting Time"));
            APParameters.Add(new APParameterId(20242, "Auto-Drop Time"));
            APParameters.Add(new APParameterId(20243, "Automatic Drop Impulse"));
            APParameters.Add(new APParameterId(20244, "Air-Save Function"));
            // First of the six names repeated from 20213 through 20219. A name-based First finds
            // the lower ID, 20213, not this one.
            APParameters.Add(new APParameterId(20245, "Switching point A1"));
            APParameters.Add(new APParameterId(20246, "Hysteresis A"));
            APParameters.Add(new APParameterId(20247, "Switching Point B1"));
            APParameters.Add(new APParameterId(20248, "Hysteresis B"));
            APParameters.Add(new APParameterId(20249, "Switching Point A2"));
            APParameters.Add(new APParameterId(20250, "Switching Point B2"));
            // Second entry named Pressure unit, after 20112. In the sorted list 20112 comes first,
            // so a name-based First returns that entry, not this one.
            APParameters.Add(new APParameterId(20251, "Pressure unit"));
            APParameters.Add(new APParameterId(20252, "Lock code"));
            APParameters.Add(new APParameterId(20253, "Switchpoint logic"));
            APParameters.Add(new APParameterId(20254, "Switchpoint mode"));
            APParameters.Add(new APParameterId(20255, "Nozzle size"));
            APParameters.Add(new APParameterId(20258, "Pressure supply lower limit"));
            APParameters.Add(new APParameterId(20259, "Pressure supply upper limit"));
            // With the flag set, internal IDs 20261, 20262 and 20263 sort between this entry and
            // 20264.
            APParameters.Add(new APParameterId(20260, "Operation Mode"));
            APParameters.Add(new APParameterId(20264, "Setpoint TC traveltime"));
            APParameters.Add(new APParameterId(20265, "Setpoint TC force in final position"));
            // With the flag set, internal IDs 20267, 20268 and 20271 through 20287 sort between
            // this entry, 20266, and 20288. In that mode this entry and the next are seventeen or
            // more positions apart. 20269 and 20270 are added in neither mode.
            APParameters.Add(new APParameterId(20266, "Setpoint direction of moving"));
            // With the flag set, the sorted run here becomes 20288, 20289, 20290, 20291, 20294,
            // with base and internal entries alternating.
            APParameters.Add(new APParameterId(20288, "Timeout counter value"));
            APParameters.Add(new APParameterId(20290, "Device Variant List"));
            APParameters.Add(new APParameterId(20294, "Input condition counter set point"));
            APParameters.Add(new APParameterId(20295, "Input condition counter actual value "));
            APParameters.Add(new APParameterId(20296, "Control mode sensor / actuator supply"));
            // Internal IDs 20300 and 20301 sort between this entry, 20297, and 20320 when the flag
            // is true.
            APParameters.Add(new APParameterId(20297, "Allow overdrive"));
            // IDs 20320 through 20343 are twenty-four consecutive entries with nothing from the
            // internal block inside them, so their order and neighbours are the same in both
            // modes.
            APParameters.Add(new APParameterId(20320, "Target pressure port 2"));
            APParameters.Add(new APParameterId(20321, "Mode of operation"));
            APParameters.Add(new APParameterId(20322, "Hysteresis"));
            APParameters.Add(new APParameterId(20323, "Target pressure port 4"));
            APParameters.Add(new APParameterId(20324, "Leakage threshold"));
            APParameters.Add(new APParameterId(20325, "Flow indicator"));
            APParameters.Add(new APParameterId(20326, "Last pressure chart"));
            APParameters.Add(new APParameterId(20327, "Last flow chart"));
            APParameters.Add(new APParameterId(20328, "Cycle Summary"));
            APParameters.Add(new APParameterId(20329, "Health values"));
            APParameters.Add(new APParameterId(20330, "Health Values Subbase"));
            APParameters.Add(new APParameterId(20331, "Performance values per channel"));
            APParameters.Add(new APParameterId(20332, "Air saving percent "));
            APParameters.Add(new APParameterId(20333, "Air saving indicator "));
            APParameters.Add(new APParameterId(20334, "Leakage sum "));
            APParameters.Add(new APParameterId(20335, "Consumption per block"));
            APParameters.Add(new APParameterId(20336, "Reference pressure chart"));
            APParameters.Add(new APParameterId(20337, "Reference flow chart"));
            APParameters.Add(new APParameterId(20338, "System volume "));
            APParameters.Add(new APParameterId(20339, "System identification status"));
            APParameters.Add(new APParameterId(20340, "Cycle index"));
            APParameters.Add(new APParameterId(20341, "System elements"));
            APParameters.Add(new APParameterId(20342, "Reset valve"));
            // With the flag set, internal IDs 20350 through 20353, 20358 and 20359 sort between
            // this entry and 20370.
            APParameters.Add(new APParameterId(20343, "Resolve blocking error"));
            APParameters.Add(new APParameterId(20370, "Thermocouple Sensor Input "));
            APParameters.Add(new APParameterId(20371, "Coldjunction Compensation"));
            // This name is used again for 20425, so two entries share it in both modes.
            APParameters.Add(new APParameterId(20380, "Diagnostic Delay"));
            // Internal IDs 20383, 20400 and 20401 sort between this entry and 20419 when the flag
            // is true.
            APParameters.Add(new APParameterId(20382, "Condition of the outputs to be forced"));
            // IDs 20419 through 20423 are consecutive. 20424 is added in neither mode, so 20423 is
            // followed by 20425.
            APParameters.Add(new APParameterId(20419, "Evacuation time limit"));
            APParameters.Add(new APParameterId(20420, "Inhibit time pressure diagnosis"));
            APParameters.Add(new APParameterId(20421, "Supply air evacuation time"));
            APParameters.Add(new APParameterId(20422, "Pilot air evacuation time"));
            APParameters.Add(new APParameterId(20423, "Monitor limit values"));
            // Second entry named Diagnostic Delay, after 20380. Only the ID separates the two.
            APParameters.Add(new APParameterId(20425, "Diagnostic Delay"));
            APParameters.Add(new APParameterId(20426, "Measured value smoothing"));
            APParameters.Add(new APParameterId(20427, "Controller setting"));
            APParameters.Add(new APParameterId(20428, "Input data content"));
            // Internal ID 20430 sorts right after this entry, 20429, and before 20600 when the
            // flag is true.
            APParameters.Add(new APParameterId(20429, "Serial number valve"));
            // IDs 20600 through 20611 are consecutive. 20612 is added in neither mode, so 20611 is
            // followed by 20613.
            APParameters.Add(new APParameterId(20600, "Parameter Set Identification"));
            APParameters.Add(new APParameterId(20601, "Parameter Set Selection"));
            APParameters.Add(new APParameterId(20602, "Contact Pressure Standard Operation"));
            APParameters.Add(new APParameterId(20603, "Travel Time Adjustment"));
            APParameters.Add(new APParameterId(20604, "time shift reduced speed"));
            APParameters.Add(new APParameterId(20605, "Relative change of speed in slow section"));
            APParameters.Add(new APParameterId(20606, "Force gain"));
            APParameters.Add(new APParameterId(20607, "Force offset"));
            APParameters.Add(new APParameterId(20608, "time - pressure based"));
            APParameters.Add(new APParameterId(20609, "time - position based"));
            APParameters.Add(new APParameterId(20610, "Input source selection"));
            APParameters.Add(new APParameterId(20611, "Function generator period"));
            APParameters.Add(new APParameterId(20613, "Adjustment of the reduced speed duration"));
            APParameters.Add(new APParameterId(20614, "Enforce Exhaust of opposite chamber"));
            // Highest base entry in the 20000s. No internal ID falls between 20615 and 40040, so
            // in both modes the next entry in the sorted list is 40040.
            APParameters.Add(new APParameterId(20615, "Switching logic for inputs"));

            //FSU
            APParameters.Add(new APParameterId(40040, "FDevice Destination Address"));
            // 40040 and this 40041 stay adjacent in both modes, and 40400 follows them.
            APParameters.Add(new APParameterId(40041, "FDevice Source Address"));
            APParameters.Add(new APParameterId(40400, "F-Parameter"));
            // With the flag set, internal IDs from 100011 to 100207 sort before this entry and
            // internal IDs from 100241 upward follow 100231. The entries under the FSU heading
            // then no longer sit together in the result. Without the flag, 40400 is followed
            // directly by this 100223.
            APParameters.Add(new APParameterId(100223, "CRC1"));
            APParameters.Add(new APParameterId(100231, "Active CRC1"));
            // With the flag set, this entry sorts between internal IDs 100959 and 100965.
            APParameters.Add(new APParameterId(100962, "Safety Address switch"));

            //MQTT
            APParameters.Add(new APParameterId(102942, "MQTTAuthUsernamePasswordEnable"));
            // The IDs under the MQTT heading run from 102942 to 102955, skipping 102944 and
            // 102945, which are added in neither mode. The highest internal ID below this range is
            // 102885, so these entries stay together after sorting whatever the flag.
            APParameters.Add(new APParameterId(102943, "MQTTUsername"));
            APParameters.Add(new APParameterId(102946, "MQTTTLSVerifyCertificate"));
            APParameters.Add(new APParameterId(102947, "MQTTQoSValue"));
            APParameters.Add(new APParameterId(102948, "MQTTLastWillMsg"));
            APParameters.Add(new APParameterId(102949, "MQTTLastWillTopic"));
            APParameters.Add(new APParameterId(102950, "MQTTPublishIntervalAssetData"));
            APParameters.Add(new APParameterId(102951, "MQTTPublishIntervalProcessDataAllModules"));
            APParameters.Add(new APParameterId(102952, "MQTTPublishIntervalProcessDataSingleModule"));
            APParameters.Add(new APParameterId(102953, "MQTTModuleListWithSinglePublishInterval"));
            APParameters.Add(new APParameterId(102954, "MQTTModuleListWithAddtionalChannelDescriptionInProcessData"));
            APParameters.Add(new APParameterId(102955, "MQTTClientConnectedStatus"));

            //Scaled Pressure
            APParameters.Add(new APParameterId(123063, "Pressure P1 scaled"));
            // Each scaled entry has a matching internal raw entry, by name, three IDs below it:
            // 123060, 123070, 123080, 123090. With the flag set, the sorted list alternates raw
            // and scaled entries, as in 123060, 123063, 123070, 123073. Without it, only the four
            // scaled entries appear.
            APParameters.Add(new APParameterId(123073, "Pressure P2 scaled"));
            APParameters.Add(new APParameterId(123083, "Pressure P3 scaled"));
            APParameters.Add(new APParameterId(123093, "Pressure P4 scaled"));

            //Bootloader
            APParameters.Add(new APParameterId(1130125, "Bootloader version"));

            //PROFIError, just to show correct name
            APParameters.Add(new APParameterId(PROFINET_REGISTER_OFFSET + 1, "Name of Station"));
            // Evaluates to 11295002. With the other four offset entries it forms a run of five
            // consecutive IDs, 11295001 to 11295005, which are the highest in the list.
            APParameters.Add(new APParameterId(PROFINET_REGISTER_OFFSET + 2, "I&M 1 System identification"));
            APParameters.Add(new APParameterId(PROFINET_REGISTER_OFFSET + 3, "I&M 1 location marking"));
            APParameters.Add(new APParameterId(PROFINET_REGISTER_OFFSET + 4, "I&M 2 installation date"));
            APParameters.Add(new APParameterId(PROFINET_REGISTER_OFFSET + 5, "I&M 3 additional name"));

            // Entered only when the caller passed true. Otherwise the constructor goes straight to
            // the sort, and the result holds just the base entries.
            if (xInternal)
            {
                // The internal entries are appended after all base entries but do not stay at the
                // end. The sort below moves this one, 1411, to sit right after 960.
                APParameters.Add(new APParameterId(1411, "mileageCounter"));

                APParameters.Add(new APParameterId(1893, "Calibration Value Check"));

                APParameters.Add(new APParameterId(2229, "loadMass"));

                // 6691 and 6692 are consecutive. In the sorted list they are the last entries
                // before 8130.
                APParameters.Add(new APParameterId(6691, "acceleration"));
                APParameters.Add(new APParameterId(6692, "jerk"));

                // From here the sort merges the internal IDs in the 20000s into gaps in the base
                // list. For example, this 20004 lands between base IDs 20003 and 20006.
                APParameters.Add(new APParameterId(20004, "Maximum Input Processing Time"));
                APParameters.Add(new APParameterId(20005, "Maximum Output Processing Time"));
                APParameters.Add(new APParameterId(20007, "Ap Ring Latency"));
                APParameters.Add(new APParameterId(20008, "Ap Sync Time Input"));
                APParameters.Add(new APParameterId(20009, "Ap Sync Time Output"));
                APParameters.Add(new APParameterId(20016, "AP Addressing Mode Highest Allowed Address"));
                APParameters.Add(new APParameterId(20020, "AP preferred address"));
                APParameters.Add(new APParameterId(20029, "Ap Cycle Time"));
                APParameters.Add(new APParameterId(20036, "Start calibration"));
                APParameters.Add(new APParameterId(20051, "Suppress all diagnostic alarms"));
                APParameters.Add(new APParameterId(20056, "KapKop Cyclic Transfer Container"));
                APParameters.Add(new APParameterId(20057, "KapKop Lifetime Condition Counter Transfer"));
                APParameters.Add(new APParameterId(20059, "AP Sync Mode"));
                APParameters.Add(new APParameterId(20060, "AP Input Delay Time"));
                APParameters.Add(new APParameterId(20061, "AP Output Delay Time"));
                APParameters.Add(new APParameterId(20062, "AP DelayTime from Sync-Output to Sync-Input"));
                APParameters.Add(new APParameterId(20083, "Force LED states"));
                APParameters.Add(new APParameterId(20084, "Current drain of sensor supply"));
                APParameters.Add(new APParameterId(20091, "ApMaster Freeze Mode"));
                APParameters.Add(new APParameterId(20099, "Unlock Testcommands"));
                // Repeats the text of base ID 20088, so with the flag set the name Current value
                // ULoad maps to both 20088 and 20106.
                APParameters.Add(new APParameterId(20106, "Current value ULoad"));
                APParameters.Add(new APParameterId(20146, "Firmware Update Status"));
                APParameters.Add(new APParameterId(20150, "AP Processing Time"));
                APParameters.Add(new APParameterId(20151, "Processdata Input processing time"));
                APParameters.Add(new APParameterId(20152, "Processdata Output processing time"));
                APParameters.Add(new APParameterId(20153, "Parameter read time"));
                APParameters.Add(new APParameterId(20154, "Parameter write time"));
                APParameters.Add(new APParameterId(20158, "Output calibration value Gain"));
                APParameters.Add(new APParameterId(20159, "Output calibration value Offset"));
                APParameters.Add(new APParameterId(20188, "Unlock ENGP service"));
                APParameters.Add(new APParameterId(20191, "PU Counter Values"));
                APParameters.Add(new APParameterId(20192, "Local Diagnosis Trace"));
                APParameters.Add(new APParameterId(20195, "AP Diagnostic Image"));
                APParameters.Add(new APParameterId(20196, "AP Diagnostic Status"));
                APParameters.Add(new APParameterId(20197, "Tunnel for CI commands"));
                APParameters.Add(new APParameterId(20261, "Order Code of Drive"));
                APParameters.Add(new APParameterId(20262, "Tube length "));
                APParameters.Add(new APParameterId(20263, "Tube diameter"));
                APParameters.Add(new APParameterId(20267, "Setpoint Standard throttle supply air"));
                APParameters.Add(new APParameterId(20268, "Setpoint Standard throttle exhaust air "));
                APParameters.Add(new APParameterId(20271, "Enable of the modul buttons"));
                APParameters.Add(new APParameterId(20272, "Reference air consumption / double stroke standard"));
                APParameters.Add(new APParameterId(20273, "Air Consumption per minute"));
                APParameters.Add(new APParameterId(20274, "Air Consumption per double stroke"));
                APParameters.Add(new APParameterId(20275, "Orientation of the device"));
                APParameters.Add(new APParameterId(20276, "Ambient Pressure"));
                APParameters.Add(new APParameterId(20277, "Ambient Humidity "));
                APParameters.Add(new APParameterId(20278, "Ambient Temperature"));
                APParameters.Add(new APParameterId(20279, "Humidity Medium"));
                APParameters.Add(new APParameterId(20280, "Stroke Count"));
                APParameters.Add(new APParameterId(20281, "Grade of Dimensioning"));
                APParameters.Add(new APParameterId(20282, "Actual force extended position"));
                APParameters.Add(new APParameterId(20283, "Actual force retracted position "));
                APParameters.Add(new APParameterId(20284, "Actual travel time extend"));
                APParameters.Add(new APParameterId(20285, "Actual travel time retract"));
                APParameters.Add(new APParameterId(20286, "Systemtime"));
                APParameters.Add(new APParameterId(20287, "Sets Ap Uload led state"));
                APParameters.Add(new APParameterId(20289, "ASIC Transfer Service Value"));
                APParameters.Add(new APParameterId(20291, "Hardfault Information"));
                // This text is shared by 20300 and 20301, so the two entries differ only by ID.
                APParameters.Add(new APParameterId(20300, "Unused, reserved for AP"));
                APParameters.Add(new APParameterId(20301, "Unused, reserved for AP"));
                APParameters.Add(new APParameterId(20350, "Hardware revision external PCB"));
                APParameters.Add(new APParameterId(20351, "Productkey external PCB"));
                APParameters.Add(new APParameterId(20352, "SAP Firmware Release"));
                APParameters.Add(new APParameterId(20353, "SAP Partnumber Hardware Release"));
                APParameters.Add(new APParameterId(20358, "Input calibration value Gain"));
                APParameters.Add(new APParameterId(20359, "Input calibration value Offset"));
                // Repeats the name of 20083 above, and both entries are added only with the flag.
                APParameters.Add(new APParameterId(20383, "Force LED states"));

                // 20400 and 20401 are consecutive. They sort right after 20383 and before base ID
                // 20419.
                APParameters.Add(new APParameterId(20400, "CPX Classic Module Code"));
                APParameters.Add(new APParameterId(20401, "CPX Classic Module Subcode"));
                APParameters.Add(new APParameterId(20430, "Valve operating counter"));

                // This is the lowest internal ID above 40400. With the flag set, it is the first
                // entry after 40400 in the sorted list, ahead of base ID 100223.
                APParameters.Add(new APParameterId(100011, "Last received frame number channel A"));
                APParameters.Add(new APParameterId(100014, "Number of CRC errors channel A"));
                APParameters.Add(new APParameterId(100015, "Number of header errors channel A"));
                APParameters.Add(new APParameterId(100016, "Number of sequence errors channel A"));
                APParameters.Add(new APParameterId(100017, "Last received frame number channel B"));
                APParameters.Add(new APParameterId(100018, "Number of CRC errors channel B"));
                APParameters.Add(new APParameterId(100019, "Number of Header Errors channel B"));
                APParameters.Add(new APParameterId(100020, "Number of sequence errors channel B"));
                APParameters.Add(new APParameterId(100053, "Actual voltage on channel A"));
                APParameters.Add(new APParameterId(100065, "Actual voltage on channel B"));
                APParameters.Add(new APParameterId(100069, "State of 1-Ch input channel A"));
                APParameters.Add(new APParameterId(100071, "Validity of 1-Ch input channel A"));
                APParameters.Add(new APParameterId(100073, "State of digital input channel A filtered"));
                APParameters.Add(new APParameterId(100075, "State of digital input channel B filtered"));
                APParameters.Add(new APParameterId(100080, "State of 1-Ch input channel B"));
                APParameters.Add(new APParameterId(100081, "Validity of 1-Ch input channel B"));
                APParameters.Add(new APParameterId(100083, "Error response channel A"));
                APParameters.Add(new APParameterId(100087, "Maximum number of errors channel A"));
                APParameters.Add(new APParameterId(100088, "Error response channel B"));
                APParameters.Add(new APParameterId(100089, "Maximum number of errors channel B"));
                APParameters.Add(new APParameterId(100090, "Counter Error queue channel A"));
                APParameters.Add(new APParameterId(100092, "Counter Error queue channel B"));
                APParameters.Add(new APParameterId(100149, "Current firmware version channel A"));
                APParameters.Add(new APParameterId(100151, "Current firmware version channel B"));
                APParameters.Add(new APParameterId(100153, "Firmware channel A"));
                APParameters.Add(new APParameterId(100155, "Firmware channel B"));
                APParameters.Add(new APParameterId(100193, "Sync Time channel A"));
                APParameters.Add(new APParameterId(100207, "Sync Time channel B"));
                APParameters.Add(new APParameterId(100241, "Force digital LED outputs"));
                APParameters.Add(new APParameterId(100249, "Force digital M channel outputs"));
                APParameters.Add(new APParameterId(100253, "Current temperature on channel A"));
                APParameters.Add(new APParameterId(100269, "Current temperature on channel B"));
                APParameters.Add(new APParameterId(100279, "Status ReInit channel A"));
                APParameters.Add(new APParameterId(100287, "Status ReInit channel B"));
                APParameters.Add(new APParameterId(100331, "Activation FIT Flash Test channel A"));
                APParameters.Add(new APParameterId(100347, "Activation FIT Flash Test channel B"));
                APParameters.Add(new APParameterId(100363, "Activation FIT General Purpose Register channel A"));
                APParameters.Add(new APParameterId(100568, "Status FSU channel A"));
                APParameters.Add(new APParameterId(100578, "Status FSU channel B"));
                APParameters.Add(new APParameterId(100592, "Status Activation FSU channel A"));
                APParameters.Add(new APParameterId(100596, "Status Activation FSU channel B"));
                APParameters.Add(new APParameterId(100617, "Feedback FSU Mainswitch channel A"));
                APParameters.Add(new APParameterId(100621, "Feedback FSU Mainswitch channel B"));
                APParameters.Add(new APParameterId(100629, "Test pulse requested channel A"));
                APParameters.Add(new APParameterId(100633, "Test pulse requested channel B"));
                APParameters.Add(new APParameterId(100805, "CPU load channel A"));
                APParameters.Add(new APParameterId(100809, "CPU load channel B"));
                APParameters.Add(new APParameterId(100813, "Maximum CPU utilization channel A"));
                APParameters.Add(new APParameterId(100817, "Maximum CPU utilization channel B"));
                APParameters.Add(new APParameterId(100833, "Active filter time constant Test pulse"));
                // Named as the channel B counterpart of 100363. The two IDs are far apart, so
                // after sorting the A and B entries do not sit together.
                APParameters.Add(new APParameterId(100837, "Activation FIT General Purpose Register channel B"));
                APParameters.Add(new APParameterId(100839, "Activation FIT Arithmetic Functions channel A."));
                APParameters.Add(new APParameterId(100841, "Activation FIT Arithmetic Functions channel B."));
                APParameters.Add(new APParameterId(100843, "Activation FIT Multiplier Functions channel A."));
                APParameters.Add(new APParameterId(100847, "Activation FIT Multiplier Functions channel B."));
                APParameters.Add(new APParameterId(100851, "Activation FIT Control Flow Instructions channel A."));
                APParameters.Add(new APParameterId(100853, "Activation FIT Control Flow Instructions channel B."));
                APParameters.Add(new APParameterId(100854, "Activation FIT Load Store Unit channel A."));
                APParameters.Add(new APParameterId(100855, "Activation FIT Load Store Unit channel B."));
                APParameters.Add(new APParameterId(100856, "Activation FIT Shift Rotate Functions channel A."));
                APParameters.Add(new APParameterId(100857, "Activation FIT Shift Rotate Functions channel B."));
                APParameters.Add(new APParameterId(100858, "Activation FIT Stack Pointer channel A."));
                APParameters.Add(new APParameterId(100859, "Activation FIT Stack Pointer channel B."));
                APParameters.Add(new APParameterId(100861, "Process Sync Deviation channel A"));
                APParameters.Add(new APParameterId(100862, "Activate FIT Pipeline Functions channel A."));
                APParameters.Add(new APParameterId(100863, "Activate FIT Pipeline Functions channel B."));
                APParameters.Add(new APParameterId(100866, "Activation FIT DSP Functions channel A."));
                APParameters.Add(new APParameterId(100867, "Activation FIT DSP Functions channel B."));
                APParameters.Add(new APParameterId(100868, "Activate FIT FPU Register channel A."));
                APParameters.Add(new APParameterId(100869, "Activation FIT FPU Register channel B."));
                APParameters.Add(new APParameterId(100870, "Activation FIT FPU Functions channel A."));
                APParameters.Add(new APParameterId(100871, "Activation FIT FPU Functions channel B."));
                APParameters.Add(new APParameterId(100872, "Activate FIT Ram Test channel A"));
                APParameters.Add(new APParameterId(100873, "Activate FIT Ram Test channel B"));
                APParameters.Add(new APParameterId(100874, "Activation FIT Cross Comparison channel A."));
                APParameters.Add(new APParameterId(100875, "Activation FIT Cross Comparison channel B."));
                APParameters.Add(new APParameterId(100876, "Activation Fit Test Monitor channel A"));
                APParameters.Add(new APParameterId(100877, "Activation Fit Test Monitor channel B"));
                APParameters.Add(new APParameterId(100878, "Activation FIT Program Flow Observer channel A."));
                APParameters.Add(new APParameterId(100879, "Activation FIT Program Flow Observer channel B."));
                APParameters.Add(new APParameterId(100880, "Activation FIT Invariable Memory Monitor Crc channel A"));
                APParameters.Add(new APParameterId(100881, "Activation FIT Invariable Memory Monitor Crc channel B"));
                APParameters.Add(new APParameterId(100884, "Activation FIT Overtemperature channel A"));
                APParameters.Add(new APParameterId(100885, "Activation FIT Overtemperature channel B"));
                APParameters.Add(new APParameterId(100886, "Activation FIT Undertemperature channel A"));
                APParameters.Add(new APParameterId(100887, "Activation FIT Undertemperature channel B"));
                APParameters.Add(new APParameterId(100888, "Activation FIT Overvoltage channel A"));
                APParameters.Add(new APParameterId(100889, "Activation FIT Overvoltage channel B"));
                APParameters.Add(new APParameterId(100890, "Activation FIT Undervoltage channel A"));
                APParameters.Add(new APParameterId(100891, "Activation FIT Undervoltage channel B"));
                APParameters.Add(new APParameterId(100892, "Activation FIT Command Handler Local max retries channel A"));
                APParameters.Add(new APParameterId(100893, "Activation FIT Command Handler Local max retries channel B"));
                // Named as the channel B counterpart of 100861. Any pairing between A and B
                // entries exists only in the text, not in the IDs or the list order.
                APParameters.Add(new APParameterId(100895, "Process Sync Deviation channel B"));
                APParameters.Add(new APParameterId(100899, "Compare Data ID channel A"));
                APParameters.Add(new APParameterId(100903, "Compare Data ID channel B"));
                APParameters.Add(new APParameterId(100915, "Compare data type channel A"));
                APParameters.Add(new APParameterId(100919, "Compare data type channel B"));
                APParameters.Add(new APParameterId(100925, "Counter Tx Command Buffer channel A"));
                APParameters.Add(new APParameterId(100927, "Counter Tx Command Buffer channel B"));
                APParameters.Add(new APParameterId(100929, "Counter Rx Command Buffer channel A"));
                APParameters.Add(new APParameterId(100930, "Activation FIT CRC Safety Com Protocol channel A"));
                APParameters.Add(new APParameterId(100931, "Activation FIT CRC Safety Com Protocol channel B"));
                APParameters.Add(new APParameterId(100932, "Activation FIT Error State Manager channel A"));
                APParameters.Add(new APParameterId(100933, "Current error reaction on channel A"));
                APParameters.Add(new APParameterId(100934, "Activation FIT Error State Manager channel B"));
                APParameters.Add(new APParameterId(100935, "Current error reaction on channel B"));
                APParameters.Add(new APParameterId(100936, "Activation FIT Sync Clock channel A"));
                APParameters.Add(new APParameterId(100937, "Activation FIT Sync Clock channel B"));
                // Named as the channel B counterpart of 100929. Its ID comes after the A and B
                // entries numbered 100930 to 100937.
                APParameters.Add(new APParameterId(100938, "Counter Rx Command Buffer channel B"));
                // With the flag set, this 100958 and the next entry, 100959, sort right before
                // base ID 100962.
                APParameters.Add(new APParameterId(100958, "Channel input mode"));
                APParameters.Add(new APParameterId(100959, "Active error reaction: Safety Overtemperature channel A/B"));
                APParameters.Add(new APParameterId(100965, "Use of PAA Parameters"));
                APParameters.Add(new APParameterId(100967, "Parameter active"));
                APParameters.Add(new APParameterId(100969, "Output channel mode"));
                APParameters.Add(new APParameterId(100971, "Channelwise passivation"));
                APParameters.Add(new APParameterId(100976, "Error acknowledgement"));
                APParameters.Add(new APParameterId(100978, "Execution Time L0 channel A"));
                APParameters.Add(new APParameterId(100979, "Execution Time L0 channel B"));
                APParameters.Add(new APParameterId(100980, "Execution Time L1 channel A"));
                APParameters.Add(new APParameterId(100981, "Execution Time L1 channel B"));
                APParameters.Add(new APParameterId(100982, "Execution Time L2 channel A"));
                APParameters.Add(new APParameterId(100983, "Execution Time L2 channel B"));
                APParameters.Add(new APParameterId(100984, "Max execution time L0 channel A"));
                APParameters.Add(new APParameterId(100985, "Max execution time L0 channel B"));
                APParameters.Add(new APParameterId(100986, "Max execution time L1 channel A"));
                APParameters.Add(new APParameterId(100987, "Max execution time L1 channel B"));
                APParameters.Add(new APParameterId(100988, "Max execution time L2 channel A"));
                APParameters.Add(new APParameterId(100989, "Max execution time L2 channel B"));
                APParameters.Add(new APParameterId(101005, "Active error reaction: Safety Undertemperature channel A/B"));
                APParameters.Add(new APParameterId(101013, "Active error reaction: Safety Overvoltage channel A/B"));
                APParameters.Add(new APParameterId(101021, "Active error reaction: Safety Undervoltage channel A/B"));
                APParameters.Add(new APParameterId(101029, "Active error reaction: Safety Error memory threshold reached channel A/B"));
                APParameters.Add(new APParameterId(101041, "Error reaction: Communication error between FSU and LA"));
                APParameters.Add(new APParameterId(101043, "Active error reaction: Safety Error FSU Mainswitch channel A/B"));
                APParameters.Add(new APParameterId(101044, "Error reaction: Invalid safety input configuration"));
                APParameters.Add(new APParameterId(101061, "Active error reaction: Safety Error communication channel A/B and FSU"));
                APParameters.Add(new APParameterId(101065, "Frame Tx channel A"));
                APParameters.Add(new APParameterId(101066, "Frame Tx channel B"));
                APParameters.Add(new APParameterId(101067, "Frame Rx channel A"));
                APParameters.Add(new APParameterId(101068, "Frame Rx channel B"));
                APParameters.Add(new APParameterId(101083, "Error reaction: Communication error between FSU and LB"));
                APParameters.Add(new APParameterId(101118, "Force digital P channel outputs"));
                APParameters.Add(new APParameterId(101119, "Read back digital inputs"));
                APParameters.Add(new APParameterId(101121, "Read back analog inputs"));
                APParameters.Add(new APParameterId(101143, "Error reaction: Failed safety addressing procedure"));
                APParameters.Add(new APParameterId(101148, "Error reaction: Overcurrent shutdown error P-channel"));
                APParameters.Add(new APParameterId(101156, "Activation FIT frame sequence Safety Com Protocol channel A"));
                APParameters.Add(new APParameterId(101162, "Activation FIT frame sequence Safety Com Protocol channel B"));
                APParameters.Add(new APParameterId(101164, "Error reaction: Resting potential test error P-channel (high)"));
                APParameters.Add(new APParameterId(101166, "Activation FIT header Safety Com Protocol channel A"));
                APParameters.Add(new APParameterId(101170, "Activation FIT header Safety Com Protocol channel B"));
                APParameters.Add(new APParameterId(101183, ""));
                APParameters.Add(new APParameterId(101185, "Error reaction: Resting potential test error P-channel (low)"));
                APParameters.Add(new APParameterId(101186, "Error reaction: Undervoltage error P24V_L"));
                APParameters.Add(new APParameterId(101188, "Error reaction: cross-circuit error channel P"));
                APParameters.Add(new APParameterId(101207, "Error reaction: cross-circuit error channel M"));
                APParameters.Add(new APParameterId(101212, "Active error reaction: Safety Incompatible software/hardware versions channel A/B and FSU"));
                APParameters.Add(new APParameterId(101223, "Error reaction: Overvoltage error P24V_L"));
                APParameters.Add(new APParameterId(101235, "Error reaction: Overcurrent shutdown error M-channel"));
                APParameters.Add(new APParameterId(101247, "Error reaction: input short circuit high signal"));
                APParameters.Add(new APParameterId(101259, "Error reaction: input unknown clock"));
                APParameters.Add(new APParameterId(101271, "Error reaction: No input signal"));
                APParameters.Add(new APParameterId(101283, "Error reaction: discrepancy error"));
                APParameters.Add(new APParameterId(101288, "FIT_PSD_001 call psd_SetFInData() with larger instance no."));
                APParameters.Add(new APParameterId(101292, "Active error reaction: Safety Self-test failed channel A/B"));
                APParameters.Add(new APParameterId(101294, "FIT_PSD_002 call psd_SetFInData() with longer data length."));
                APParameters.Add(new APParameterId(101298, "FIT_PSD_003 call psd_SetFInData() is terminated early."));
                APParameters.Add(new APParameterId(101300, "FIT_PSD_005 call psd_GetInputBuffer() with returned length to low."));
                APParameters.Add(new APParameterId(101302, "FIT_PSD_006 call psd_SendFInTele() with input data CRC false."));
                APParameters.Add(new APParameterId(101304, "FIT_PSD_011 call psd_SendFInTele() is terminated early."));
                APParameters.Add(new APParameterId(101306, "FIT_PSD_013 call psd_GetSIOutData() with false CRC."));
                APParameters.Add(new APParameterId(101308, "FIT_PSD_017 call psd_RecvFOutTele() is terminated early."));
                // The text after the FIT_PSD prefix matches that of 101288, but the prefixes
                // differ, so the full names are distinct.
                APParameters.Add(new APParameterId(101310, "FIT_PSD_024 call psd_SetFInData() with larger instance no."));
                APParameters.Add(new APParameterId(101312, "FIT_PSD_025 call psd_FParBuild() with wrong F-source address"));
                APParameters.Add(new APParameterId(101314, "FIT_PSD_102 call psd_InTransfer() with incorrect return value."));
                APParameters.Add(new APParameterId(101316, "FIT_PSD_104 call psd_INSync() with false return value."));
                APParameters.Add(new APParameterId(101318, "FIT_PSD_106 call psd_OutTransfer() with false return value."));
                APParameters.Add(new APParameterId(101320, "FIT_PSD_108 call psd_OutSync() with false return value."));
                APParameters.Add(new APParameterId(101388, "Active error reaction channel A"));
                APParameters.Add(new APParameterId(101392, "Active error reaction channel B"));
                APParameters.Add(new APParameterId(101485, "Actual operating mode channel A"));
                APParameters.Add(new APParameterId(101487, "Actual operating mode channel B"));
                APParameters.Add(new APParameterId(101543, "Active error reaction: Safety Timeout Operating mode change channel A/B"));
                APParameters.Add(new APParameterId(102012, "Hysteresis load supply monitoring"));
                APParameters.Add(new APParameterId(102016, "Last value of load supply"));
                APParameters.Add(new APParameterId(102018, "Error reaction: Parameter access invalid"));
                APParameters.Add(new APParameterId(102028, "Active error reaction: Safety Invalid firmware channel A/B"));
                APParameters.Add(new APParameterId(102030, "Safety Compatibility Index HW"));
                APParameters.Add(new APParameterId(102031, "Error reaction: F parameter not writable"));
                APParameters.Add(new APParameterId(102032, "Set Safety Compatibility Index HW"));
                APParameters.Add(new APParameterId(102036, "Trigger Safety Compatibility Index HW"));
                APParameters.Add(new APParameterId(102043, "Error reaction: Safety parameter not writable"));
                APParameters.Add(new APParameterId(102059, "Actual cross comparison channel A"));
                APParameters.Add(new APParameterId(102063, "Actual cross comparison channel "));
                APParameters.Add(new APParameterId(102077, "Activation Fit Cache Management Logic channel A"));
                APParameters.Add(new APParameterId(102081, "Activation Fit Cache Management Logic channel B"));
                APParameters.Add(new APParameterId(102452, "Active error reaction: Safety Mismatch of safety destination address (F_Dest_Add) channel A/B"));
                APParameters.Add(new APParameterId(102462, "Active error reaction: Safety destination address not valid (F_Dest_Add) channel A/B"));
                APParameters.Add(new APParameterId(102465, "Active error reaction: Safety F_Block_ID not supported channel A/B"));
                APParameters.Add(new APParameterId(102469, "Active error reaction: Safety source address not valid (F_Source_Add) channel A/B"));
                APParameters.Add(new APParameterId(102470, "Active error reaction: Safety watchdog time value is 0 ms (F_WD_Time) channel A/B"));
                APParameters.Add(new APParameterId(102473, "Active error reaction: Safety Parameter F_SIL exceeds SIL from specific device application channel A/B"));
                APParameters.Add(new APParameterId(102480, "Active error reaction: Safety Version of F parameter set incorrect channel A/B"));
                APParameters.Add(new APParameterId(102488, "Active error reaction: Safety Parameter F_CRC_Length does not match the generated values channel A/B"));
                APParameters.Add(new APParameterId(102496, "Active error reaction: Safety Data inconsistent in received F-Parameter block (CRC1 error) channel A/B"));
                APParameters.Add(new APParameterId(102500, "Active error reaction: Safety Device specific or unspecified diagnosis information channel A/B"));
                APParameters.Add(new APParameterId(102520, "Active error reaction: Safety Inconsistent iParameters (iParCRC error) channel A/B"));
                APParameters.Add(new APParameterId(102528, "Active error reaction: Safety Transmission error: data inconsistent (CRC2 error) channel A/B"));
                APParameters.Add(new APParameterId(102532, "Active error reaction: Safety Transmission error: timeout (F_WD_Time or F_WD_Time_2 elapsed) channel A/B"));
                APParameters.Add(new APParameterId(102612, "Process Sync Reload Value Slave"));
                APParameters.Add(new APParameterId(102638, "Activation Fit Product Safe Digital Input channel A"));
                APParameters.Add(new APParameterId(102639, "Activation Fit Product Safe Digital Input channel B"));
                APParameters.Add(new APParameterId(102640, "Activation Fit Parameter Exchange Invalid State channel A"));
                APParameters.Add(new APParameterId(102734, "FIT Board Support Package Channel A"));
                APParameters.Add(new APParameterId(102736, "FIT Board Support Package Channel B"));
                APParameters.Add(new APParameterId(102738, "Activation FIT Level0 Overflow channel A"));
                APParameters.Add(new APParameterId(102742, "Activation FIT Level0 Overflow channel B"));
                APParameters.Add(new APParameterId(102746, "Activation FIT Level1 Overflow channel A"));
                APParameters.Add(new APParameterId(102750, "Activation FIT Level1 Overflow channel B"));
                APParameters.Add(new APParameterId(102754, "Activation FIT Level2 Overflow channel A"));
                APParameters.Add(new APParameterId(102757, "Activation FIT Level2 Overflow channel B"));
                APParameters.Add(new APParameterId(102758, "Activation FIT Psync Handler channel A"));
                APParameters.Add(new APParameterId(102759, "Activation FIT Psync Handler channel B"));
                APParameters.Add(new APParameterId(102767, "Safety ID certified device"));
                APParameters.Add(new APParameterId(102774, "Active error response: Safety Non-certified device"));
                APParameters.Add(new APParameterId(102775, "Safety Index ReInit error channel A"));
                APParameters.Add(new APParameterId(102776, "Safety Index ReInit error channel B"));
                APParameters.Add(new APParameterId(102851, "Error reaction: sensor supply short circuit"));
                APParameters.Add(new APParameterId(102862, "FIT Soft Error Safe Bool Channel A"));
                APParameters.Add(new APParameterId(102863, "FIT Soft Error Safe Bool Channel B"));
                APParameters.Add(new APParameterId(102864, "FIT Soft Error Double Inverse Storage Channel A"));
                APParameters.Add(new APParameterId(102865, "FIT Soft Error Double Inverse Storage Channel B"));
                APParameters.Add(new APParameterId(102868, "Error reaction: Resting potential test error M-channel (high)"));
                APParameters.Add(new APParameterId(102884, "Activate FIT Address via Switch LB"));
                // Highest internal ID in the 102000s. The base MQTT IDs start at 102942, so no
                // internal entry sorts among them.
                APParameters.Add(new APParameterId(102885, "Activate FIT Address via Switch LA"));

                // Each raw ID here is three below the matching scaled base ID, so after sorting
                // each raw entry sits directly before its scaled one.
                APParameters.Add(new APParameterId(123060, "Pressure P1 raw value"));
                APParameters.Add(new APParameterId(123070, "Pressure P2 raw value"));
                APParameters.Add(new APParameterId(123080, "Pressure P3 raw value"));
                // Last entry of the internal block. After it the sort runs, whatever the flag.
                APParameters.Add(new APParameterId(123090, "Pressure P4 raw value"));
            }
            // Builds a new list ordered ascending by ID and assigns it to the field, replacing the
            // list filled above. OrderBy is a stable sort, so if two entries ever had the same ID,
            // both would stay in insertion order and nothing would be removed. For example, if
            // only 960, 8130 and then 1411 had been added, the field would end as 960, 1411, 8130.
            // The sort runs once, so the order stays fixed unless a caller later changes the list.
            APParameters = APParameters.OrderBy(p => p.ID).ToList();
        }
    }
}
