/*
 * Builds an in-memory lookup table of diagnostic codes, where each entry pairs a numeric ID with a
 * short message. The bool constructor chooses between two forms of the table, and the
 * parameterless constructor always picks the short form. The short form stores only the ID and
 * message. The extended form, filled by the public APDiagnosticIdsExt method, also passes two more
 * strings for most entries: an explanation and newline-separated remedy steps. Both forms put 259
 * entries into the public APDiagnostics list, and a readonly field records a fixed update stamp.
 * Nothing in the class searches the list, so callers look entries up themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AP_Tool.ObjectModels
{
    /// <summary>
    /// Each instance owns its own table. Every constructor call allocates a fresh List and 259 new
    /// APDiagnosticId objects, so two instances never share entries, and editing one list does not
    /// change another. APDiagnostics is a public field that is not readonly, so callers may add,
    /// remove or replace entries, or even set it to null. The class does nothing afterwards to keep
    /// the table consistent.
    /// </summary>
    public class APDiagnosticIds
    {
        /// <summary>
        /// The APDiagnostics List.
        /// </summary>
        public List<APDiagnosticId> APDiagnostics;

        /// <summary>
        /// Initializes a new instance of the <see cref="APDiagnosticIds"/> class.
        /// </summary>
        public APDiagnosticIds() : this(false)
        {

        }

        /// <summary>
        /// The date of the last update to this list of Diagnostic Ids.
        /// </summary>
        public readonly DateTime libAPDiagnosticUpdate = new DateTime(2023, 9, 14);

        /// <summary>
        /// Initializes a new instance of the <see cref="APDiagnosticIds"/> class.
        /// </summary>
        public APDiagnosticIds(bool extended)
        {
            // Field initializers, including the readonly update stamp, run before this body
            // whichever constructor is used, so the stamp is set on both paths. With extended true
            // the table comes from APDiagnosticIdsExt. With false, which is what the parameterless
            // constructor passes, control falls through to the short table below. Example: new
            // APDiagnosticIds() goes through this(false), skips this branch and ends with 259
            // two-argument entries. new APDiagnosticIds(true) ends with 259 entries, most of which
            // were built with four strings.
            if (extended)
            {
                // APDiagnosticIdsExt assigns APDiagnostics itself rather than returning a list, so
                // the constructor relies on that side effect. Once the call returns, the field
                // holds the extended table.
                APDiagnosticIdsExt();
                // This early return is what keeps the extended table. Without it, execution would
                // reach the assignment below, which puts a new short-form list in the same field.
                // The entries built by APDiagnosticIdsExt, with their explanation and remedy
                // strings, would then be dropped.
                return;
            }

            // The short form uses the two-argument APDiagnosticId constructor for its entries, so
            // only an ID and a message are stored. The field has no initializer, so on this path
            // it is null until this assignment, and a new List is created rather than an existing
            // one being cleared.
            APDiagnostics = new List<APDiagnosticId>();
            // Entries are appended in source order and List keeps insertion order, so index 0
            // holds 16843019 and the last index, 258, holds 134318335. Any code that addresses
            // entries by index depends on this ordering. Inserting or moving a line shifts every
            // later index.
            APDiagnostics.Add(new APDiagnosticId(16843019, "Short circuit / Overload sensor supply"));
            APDiagnostics.Add(new APDiagnosticId(16843020, "Short circuit / Overload output signal"));
            // This message and the next contain an en dash (–), not an ASCII hyphen. Under ordinal
            // comparison the two are different characters, so "Short circuit - Check installation"
            // typed with a hyphen does not equal this stored message. Several later messages use
            // the en dash too.
            APDiagnostics.Add(new APDiagnosticId(16843105, "Short circuit – Check installation"));
            APDiagnostics.Add(new APDiagnosticId(16843106, "Ground fault – Check installation"));
            APDiagnostics.Add(new APDiagnosticId(16843129, "Short circuit / Overload load supply"));
            APDiagnostics.Add(new APDiagnosticId(16843130, "Short circuit at I/Q"));
            // Messages that differ only by a suffix make prefix and substring searches ambiguous.
            // A Contains search for "Short circuit at C/Q" matches this entry, 16843131, and also
            // 134873472 further down, whose message is exactly that text. Only the numeric ID
            // picks one entry for certain.
            APDiagnostics.Add(new APDiagnosticId(16843131, "Short circuit at C/Q (if digital output)"));
            APDiagnostics.Add(new APDiagnosticId(16843132, "Overcurrent at I/Q"));
            APDiagnostics.Add(new APDiagnosticId(16843133, "Overcurrent at C/Q (if digital output)"));
            APDiagnostics.Add(new APDiagnosticId(16843332, "Overload / Short circuit to 0V (GND) P channel"));
            APDiagnostics.Add(new APDiagnosticId(16843333, "Overload / Short circuit to 24V M channel"));
            APDiagnostics.Add(new APDiagnosticId(33619990, "Undervoltage in logic supply (PS) 24 V DC"));
            // The logic-supply overvoltage text reappears later with a channel suffix, under
            // 151323077 "(LA)" and 151323078 "(LB)". A StartsWith search on this message therefore
            // returns three entries: this one and the two suffixed ones. An exact Equals returns
            // only 33619991.
            APDiagnostics.Add(new APDiagnosticId(33619991, "Overvoltage in logic supply (PS) 24 V DC"));
            APDiagnostics.Add(new APDiagnosticId(33620229, "Undervoltage in load supply (PL) 24 V DC"));
            APDiagnostics.Add(new APDiagnosticId(33620230, "Load supply (PL) 24 V DC switched off"));
            APDiagnostics.Add(new APDiagnosticId(33620287, "Overvoltage in load supply (PL) 24 V DC"));
            APDiagnostics.Add(new APDiagnosticId(33620297, "General power supply fault"));
            // The two powerforwarding entries sit at adjacent IDs 33620528 and 33620529 and differ
            // only in the final token, PL versus PS. Their extended explanation and remedy strings
            // are likewise identical apart from that token.
            APDiagnostics.Add(new APDiagnosticId(33620528, "Overload shut off powerforwarding PL"));
            APDiagnostics.Add(new APDiagnosticId(33620529, "Overload shut off powerforwarding PS"));
            APDiagnostics.Add(new APDiagnosticId(33620664, "Fault in actuator supply"));
            // These ID literals are int constants under C# rules. The largest in the table,
            // 268566880, is far below Int32.MaxValue (2,147,483,647), so none of them overflow,
            // and they convert without loss to any wider integer parameter type.
            APDiagnostics.Add(new APDiagnosticId(33882439, "Non volatile memory loss"));
            APDiagnostics.Add(new APDiagnosticId(33882440, "Batteries low"));
            // The undertemperature and overtemperature warnings sit two IDs apart, 50397229 and
            // 50397231, with no entry for 50397230. A search for an ID that is not listed, such as
            // that one, finds nothing: FirstOrDefault yields the element type's default rather
            // than throwing. Callers therefore need a fallback for unknown IDs.
            APDiagnostics.Add(new APDiagnosticId(50397229, "Warning threshold: Device undertemperature"));
            APDiagnostics.Add(new APDiagnosticId(50397231, "Warning threshold: Device overtemperature"));
            APDiagnostics.Add(new APDiagnosticId(50397506, "Temperature fault – Overload"));
            APDiagnostics.Add(new APDiagnosticId(50397569, "PHY overtemperature"));
            APDiagnostics.Add(new APDiagnosticId(67174947, "Supply pressure diagnostic"));
            APDiagnostics.Add(new APDiagnosticId(67174982, "Vacuum not reached"));
            APDiagnostics.Add(new APDiagnosticId(67174983, "Fault in controlling function or fault in air saving function"));
            APDiagnostics.Add(new APDiagnosticId(67175182, "Supply pressure range violated"));
            APDiagnostics.Add(new APDiagnosticId(67175183, "Supply pressure drops"));
            APDiagnostics.Add(new APDiagnosticId(67175184, "Supply pressure missing"));
            APDiagnostics.Add(new APDiagnosticId(67175186, "Pilot air level not suitable for Pressure Optimizer Function"));
            APDiagnostics.Add(new APDiagnosticId(67175237, "Supply pressure above threshold"));
            APDiagnostics.Add(new APDiagnosticId(67175238, "Supply pressure below threshold"));
            APDiagnostics.Add(new APDiagnosticId(67240484, "Working pressure leakage"));
            APDiagnostics.Add(new APDiagnosticId(67240723, "Leakage above setpoint detected"));
            APDiagnostics.Add(new APDiagnosticId(67240724, "Leakage inside actuator"));
            APDiagnostics.Add(new APDiagnosticId(67240725, "Leakage inside valve"));
            APDiagnostics.Add(new APDiagnosticId(67306252, "Pressure above threshold"));
            APDiagnostics.Add(new APDiagnosticId(67306253, "Pressure below threshold"));
            APDiagnostics.Add(new APDiagnosticId(67371793, "Exhaust back pressure"));
            // Messages keep their own casing, as this lowercase "rough movement quality" shows. A
            // case-sensitive lookup for "Rough movement quality" finds nothing here. A comparison
            // with StringComparison.OrdinalIgnoreCase matches it.
            APDiagnostics.Add(new APDiagnosticId(84017943, "rough movement quality"));
            APDiagnostics.Add(new APDiagnosticId(84017944, "End position probably not reached"));
            // This message ends with a space after the full stop, and the extended table stores it
            // the same way. A lookup that trims only the input text fails against it. 117769021
            // and 134218359 also end in a trailing space.
            APDiagnostics.Add(new APDiagnosticId(84017945, "Could not maintain hysteresis. "));
            APDiagnostics.Add(new APDiagnosticId(84017946, "Actuator stopped before end position"));
            APDiagnostics.Add(new APDiagnosticId(100663561, "Startup parameter rejected by device"));
            APDiagnostics.Add(new APDiagnosticId(100663562, "Mismatch in startup parameter size"));
            APDiagnostics.Add(new APDiagnosticId(100663631, "Parameter error"));
            APDiagnostics.Add(new APDiagnosticId(100663632, "Parameter missing"));
            // These adjacent IDs share the word "Modulidentification", so a Contains search on
            // that word returns both entries. Only the last word or the ID separates the skipped
            // check from the failed one.
            APDiagnostics.Add(new APDiagnosticId(100663688, "Modulidentification check skipped"));
            APDiagnostics.Add(new APDiagnosticId(100663689, "Modulidentification check failed"));
            APDiagnostics.Add(new APDiagnosticId(100663825, "Parameter changed"));
            APDiagnostics.Add(new APDiagnosticId(100663831, "Pairing Button pressed"));
            // This message keeps a closing full stop, which most of its neighbours do not. An
            // exact comparison must include the stop, and text built by appending punctuation to
            // messages ends up with two stops for this entry.
            APDiagnostics.Add(new APDiagnosticId(100663914, "Invalid Safety Input Configuration."));
            APDiagnostics.Add(new APDiagnosticId(100664119, "Invalid fieldbus selection"));
            APDiagnostics.Add(new APDiagnosticId(100794678, "Higher threshold exceeded"));
            APDiagnostics.Add(new APDiagnosticId(100794679, "Lower threshold underflow"));
            APDiagnostics.Add(new APDiagnosticId(100794680, "Value out of range"));
            APDiagnostics.Add(new APDiagnosticId(100795158, "Pressure target value too low"));
            // "Parameter" appears in many messages across the table, including 100663631
            // "Parameter error" and this 100991074 "Parameter set invalid". A single-word Contains
            // search therefore returns a broad set, not one entry.
            APDiagnostics.Add(new APDiagnosticId(100991074, "Parameter set invalid"));
            APDiagnostics.Add(new APDiagnosticId(100991801, "Teach-In active"));
            APDiagnostics.Add(new APDiagnosticId(117441345, "System identification initialized"));
            APDiagnostics.Add(new APDiagnosticId(117441346, "System identification missing"));
            APDiagnostics.Add(new APDiagnosticId(117637704, "Evacuation or ventilation time exceeded"));
            APDiagnostics.Add(new APDiagnosticId(117637705, "Process quality below limit"));
            APDiagnostics.Add(new APDiagnosticId(117637805, "Error in outlet pressure"));
            APDiagnostics.Add(new APDiagnosticId(117768550, "Measurement range over-run"));
            // Here the trailing space follows "reached". Worked case: String.Equals("Pressure
            // sensor limit reached", stored) is false, and it becomes true only after TrimEnd is
            // applied to the stored text.
            APDiagnostics.Add(new APDiagnosticId(117769021, "Pressure sensor limit reached "));
            APDiagnostics.Add(new APDiagnosticId(117834021, "Coil not connected"));
            APDiagnostics.Add(new APDiagnosticId(117834344, "Valve defect"));
            APDiagnostics.Add(new APDiagnosticId(117834525, "Port did not pressurize"));
            APDiagnostics.Add(new APDiagnosticId(117899621, "Process variable range over-run – Process Data uncertain"));
            APDiagnostics.Add(new APDiagnosticId(117899623, "Process variable range under-run – Process Data uncertain"));
            APDiagnostics.Add(new APDiagnosticId(117965598, "Input signal not correlated with valve actuation"));
            APDiagnostics.Add(new APDiagnosticId(118096293, "Minimum impulse width underrun"));
            APDiagnostics.Add(new APDiagnosticId(118096294, "Maximum impulse width overrun"));
            APDiagnostics.Add(new APDiagnosticId(118096298, "New minimum impulse detected"));
            APDiagnostics.Add(new APDiagnosticId(118096299, "New maximum impulse detected"));
            // IDs are sparse and large, so they cannot serve as list indexes. Finding an entry by
            // ID means searching the list, for example with List.Find or LINQ FirstOrDefault. On a
            // miss, or for an entry near the end, that costs up to 259 comparisons.
            APDiagnostics.Add(new APDiagnosticId(134217868, "Failure of fieldbus synchronisation signal"));
            APDiagnostics.Add(new APDiagnosticId(134218030, "Device address invalid"));
            APDiagnostics.Add(new APDiagnosticId(134218037, "Wirefracture detected"));
            // The message "Invalid cycle time" also belongs to 134873420 further on. A first-match
            // search on this text returns this entry, 134218130, because it comes earlier in the
            // list, so the later ID can never be reached through the message alone.
            APDiagnostics.Add(new APDiagnosticId(134218130, "Invalid cycle time"));
            APDiagnostics.Add(new APDiagnosticId(134218258, "Transmission failed"));
            APDiagnostics.Add(new APDiagnosticId(134218262, "IMA Timeout"));
            APDiagnostics.Add(new APDiagnosticId(134218314, "Unknown module"));
            APDiagnostics.Add(new APDiagnosticId(134218315, "Too many modules connected"));
            // This is the third message with a trailing space, after 84017945 and 117769021. Any
            // text lookup that trims only its input misses all three.
            APDiagnostics.Add(new APDiagnosticId(134218359, "Violation of Parameter Write Rate-Limit "));
            APDiagnostics.Add(new APDiagnosticId(134218418, "Parameter access invalid"));
            // 134283556 to 134283813 form a dense run of AP system messages. The IDs are close but
            // not contiguous: for example, 134283572 is followed by 134283578. A numeric range
            // test covers the run, but stepping by one from an ID does not reliably reach the next
            // entry.
            APDiagnostics.Add(new APDiagnosticId(134283556, "AP master lost"));
            APDiagnostics.Add(new APDiagnosticId(134283559, "AP Module Disconnected"));
            // These four watchdog messages at 134283568 to 134283571 differ only in module versus
            // master and output versus input. In the extended table, the module pair's remedies
            // begin with restarting the AP master. The master pair's remedies add adjusting cycle
            // time and the watchdog parameter. So the remedy strings carry a difference that the
            // messages barely show.
            APDiagnostics.Add(new APDiagnosticId(134283568, "AP module process data output watchdog timed out"));
            APDiagnostics.Add(new APDiagnosticId(134283569, "AP module process data input watchdog timed out"));
            APDiagnostics.Add(new APDiagnosticId(134283570, "AP master process data output watchdog timed out"));
            APDiagnostics.Add(new APDiagnosticId(134283571, "AP master process data input watchdog timed out"));
            APDiagnostics.Add(new APDiagnosticId(134283572, "AP master toggle bit error"));
            APDiagnostics.Add(new APDiagnosticId(134283578, "Multiple AP Master detected"));
            APDiagnostics.Add(new APDiagnosticId(134283579, "System Startup failed (emergency mode)"));
            APDiagnostics.Add(new APDiagnosticId(134283580, "Topology detection failed"));
            APDiagnostics.Add(new APDiagnosticId(134283682, "System State Emergency Operation mode"));
            APDiagnostics.Add(new APDiagnosticId(134283683, "Filetransfer failed"));
            APDiagnostics.Add(new APDiagnosticId(134283684, "Device variant mismatch"));
            APDiagnostics.Add(new APDiagnosticId(134283693, "System state change to Operation failed"));
            APDiagnostics.Add(new APDiagnosticId(134283694, "AP device invalid detected"));
            APDiagnostics.Add(new APDiagnosticId(134283697, "AP Startup delayed"));
            APDiagnostics.Add(new APDiagnosticId(134283716, "AP Module(s) detected"));
            APDiagnostics.Add(new APDiagnosticId(134283775, "Device not ready"));
            APDiagnostics.Add(new APDiagnosticId(134283797, "Device forced to communication loopback"));
            APDiagnostics.Add(new APDiagnosticId(134283813, "Invalid Topology"));
            APDiagnostics.Add(new APDiagnosticId(134284086, "AP device port communication failure"));
            // 134318095 sits here between 134284086 and 134480273. Its numeric neighbours,
            // 134318082 to 134318335, are added only at the end of the list. The table as a whole
            // is therefore not sorted by ID, and List.BinarySearch or any sorted-merge step over
            // it gives wrong answers unless the list is sorted first.
            APDiagnostics.Add(new APDiagnosticId(134318095, "AP process data internal error"));
            // Four of the next five messages start with "Sync Manager" or carry the same kind of
            // wording. In the extended table, the explanations for the entries from 134480273 to
            // 134480277 hold %d placeholders. The short message stored here is the only text for
            // them that reads complete without substitution.
            APDiagnostics.Add(new APDiagnosticId(134480273, "State change request"));
            APDiagnostics.Add(new APDiagnosticId(134480275, "Sync Manager invalid address"));
            APDiagnostics.Add(new APDiagnosticId(134480276, "Sync Manager invalid size"));
            APDiagnostics.Add(new APDiagnosticId(134480277, "Sync Manager invalid settings"));
            APDiagnostics.Add(new APDiagnosticId(134480278, "DC activation register invalid"));
            APDiagnostics.Add(new APDiagnosticId(134480279, "SyncType not supported"));
            APDiagnostics.Add(new APDiagnosticId(134742431, "General CBUS Error"));
            APDiagnostics.Add(new APDiagnosticId(134742604, "CPX-Classic Diagnosis"));
            APDiagnostics.Add(new APDiagnosticId(134873352, "IO-Link event"));
            // This repeats the message of 134218130. Building a Dictionary keyed by message text,
            // for example with LINQ ToDictionary, throws ArgumentException when it reaches this
            // second "Invalid cycle time". Keying by ID avoids that clash.
            APDiagnostics.Add(new APDiagnosticId(134873420, "Invalid cycle time"));
            APDiagnostics.Add(new APDiagnosticId(134873421, "Revision fault – incompatible protocol version"));
            APDiagnostics.Add(new APDiagnosticId(134873422, "ISDU batch failed – parameter inconsistency?"));
            // This entry and 134873512 share the suffix "Inspection Level mismatch". An EndsWith
            // search on that suffix returns both, and only the first word, VendorID or DeviceID,
            // tells them apart.
            APDiagnostics.Add(new APDiagnosticId(134873451, "Incorrect VendorID – Inspection Level mismatch"));
            APDiagnostics.Add(new APDiagnosticId(134873463, "Backup inconsistency – upload fault"));
            APDiagnostics.Add(new APDiagnosticId(134873464, "Parameter inconsistency – download fault"));
            APDiagnostics.Add(new APDiagnosticId(134873471, "Process data mismatch"));
            APDiagnostics.Add(new APDiagnosticId(134873472, "Short circuit at C/Q"));
            APDiagnostics.Add(new APDiagnosticId(134873474, "Device Event overflow"));
            APDiagnostics.Add(new APDiagnosticId(134873475, "Backup inconsistency – memory out of range (2048 octets)"));
            APDiagnostics.Add(new APDiagnosticId(134873476, "Backup inconsistency – DataStorageIndex not available"));
            APDiagnostics.Add(new APDiagnosticId(134873477, "Backup inconsistency – Data Storage unspecific error"));
            APDiagnostics.Add(new APDiagnosticId(134873512, "Incorrect DeviceID – Inspection Level mismatch"));
            APDiagnostics.Add(new APDiagnosticId(134873513, "No Device connected"));
            // Many safety entries from 150995413 onward come in A/B pairs at consecutive IDs, such
            // as 150995413 for channel A and 150995414 for channel B. Nothing in the class links
            // the two members of a pair, so finding one from the other means a separate search.
            APDiagnostics.Add(new APDiagnosticId(150995413, "Invalid safety version channel A"));
            APDiagnostics.Add(new APDiagnosticId(150995414, "Invalid safety version channel B"));
            APDiagnostics.Add(new APDiagnosticId(150995544, "Reached threshold value of error memory on channel A"));
            APDiagnostics.Add(new APDiagnosticId(150995545, "Reached threshold value of error memory on channel B"));
            APDiagnostics.Add(new APDiagnosticId(150995579, "Operating Mode Change Timeout La"));
            APDiagnostics.Add(new APDiagnosticId(150995580, "Operating Mode Change Timeout Lb"));
            APDiagnostics.Add(new APDiagnosticId(151191960, "Short circuit to 24V"));
            APDiagnostics.Add(new APDiagnosticId(151191961, "Short circiut to external clock pulse"));
            APDiagnostics.Add(new APDiagnosticId(151191962, "No signal at the input"));
            APDiagnostics.Add(new APDiagnosticId(151191963, "Input signal discrepancy"));
            APDiagnostics.Add(new APDiagnosticId(151192154, "Failed Test of digital input on LA"));
            APDiagnostics.Add(new APDiagnosticId(151192155, "Failed Test of digital input on LB"));
            // The cross-circuit pair covers P and M at 151257500 and 151257501. The
            // resting-potential entries that follow give high and low for the P channel but only
            // high for M, at 151257912. So three of the four channel and level combinations are
            // present and a search for "low M" finds nothing.
            APDiagnostics.Add(new APDiagnosticId(151257500, "Error cross circuit P channel"));
            APDiagnostics.Add(new APDiagnosticId(151257501, "Error cross circuit M channel"));
            APDiagnostics.Add(new APDiagnosticId(151257666, "Error resting potential high P channel"));
            APDiagnostics.Add(new APDiagnosticId(151257667, "Error resting potential low P channel"));
            APDiagnostics.Add(new APDiagnosticId(151257912, "Error resting potential high M channel"));
            // These four supply messages add a (LA) or (LB) suffix to the texts of 33619990 and
            // 33619991. Here the order is overvoltage LA, overvoltage LB, then undervoltage LA and
            // LB. In the earlier pair, undervoltage comes first. In both places the list follows
            // ascending ID, not wording.
            APDiagnostics.Add(new APDiagnosticId(151323077, "Overvoltage in logic supply (PS) 24 V DC (LA)"));
            APDiagnostics.Add(new APDiagnosticId(151323078, "Overvoltage in logic supply (PS) 24 V DC (LB)"));
            APDiagnostics.Add(new APDiagnosticId(151323079, "Undervoltage in logic supply (PS) 24 V DC (LA)"));
            APDiagnostics.Add(new APDiagnosticId(151323080, "Undervoltage in logic supply (PS) 24 V DC (LB)"));
            APDiagnostics.Add(new APDiagnosticId(151323136, "Over temperature safety channel A"));
            APDiagnostics.Add(new APDiagnosticId(151323137, "Over temperature safety channel B"));
            APDiagnostics.Add(new APDiagnosticId(151323138, "Under temperature safety channel A"));
            APDiagnostics.Add(new APDiagnosticId(151323139, "Under temperature safety channel B"));
            APDiagnostics.Add(new APDiagnosticId(151388619, "Error main switch channel A"));
            APDiagnostics.Add(new APDiagnosticId(151388620, "Error main switch channel B"));
            APDiagnostics.Add(new APDiagnosticId(151388754, "Failed Selftest on logic channel A"));
            APDiagnostics.Add(new APDiagnosticId(151388755, "Failed Selftest on logic channel B"));
            APDiagnostics.Add(new APDiagnosticId(151388756, "Failed Communication between LA and FSU"));
            APDiagnostics.Add(new APDiagnosticId(151388757, "Failed Communication between LB and FSU"));
            APDiagnostics.Add(new APDiagnosticId(151388758, "Mismatch of software/hardware versions of LA and FSU"));
            APDiagnostics.Add(new APDiagnosticId(151388759, "Mismatch of software/hardware versions of LB and FSU"));
            APDiagnostics.Add(new APDiagnosticId(151388764, "Applicationspecific FSUCom-Error concerning LA"));
            APDiagnostics.Add(new APDiagnosticId(151388765, "Applicationspecific FSUCom-Error concerning LB"));
            // The run from 151519710 to 151519725 is contiguous: sixteen IDs with no gaps, one per
            // line. In runs like this, adding one to an ID reaches the next entry, which does not
            // hold across the table as a whole.
            APDiagnostics.Add(new APDiagnosticId(151519710, "Mismatch of safety destination address"));
            APDiagnostics.Add(new APDiagnosticId(151519711, "Safety destination address not valid"));
            APDiagnostics.Add(new APDiagnosticId(151519712, "Safety source address not valid or mismatch"));
            APDiagnostics.Add(new APDiagnosticId(151519713, "Safety watchdog time value is 0 ms"));
            // The backslash-quote pairs are C# escape sequences, so the stored message contains
            // plain double-quote characters around F_SIL. The next entry does the same around
            // F_CRC_Length. Writing these strings into JSON, CSV or HTML needs escaping again for
            // that format.
            APDiagnostics.Add(new APDiagnosticId(151519714, "Parameter \"F_SIL\" exceeds SIL from specific device application"));
            APDiagnostics.Add(new APDiagnosticId(151519715, "Parameter \"F_CRC_Length\" does not match the generated values"));
            APDiagnostics.Add(new APDiagnosticId(151519716, "Version of F-Parameter set incorrect"));
            APDiagnostics.Add(new APDiagnosticId(151519717, "Data inconsistent in received F-Parameter block (CRC1 error)"));
            APDiagnostics.Add(new APDiagnosticId(151519718, "Device specific or unspecified diagnosis information"));
            APDiagnostics.Add(new APDiagnosticId(151519719, "Save iParameter watchdog time exceeded"));
            APDiagnostics.Add(new APDiagnosticId(151519720, "Restore iParameter watchdog time exceeded"));
            APDiagnostics.Add(new APDiagnosticId(151519721, "Inconsistent iParameters (iParCRC error)"));
            APDiagnostics.Add(new APDiagnosticId(151519722, "F_Block_ID not supported"));
            APDiagnostics.Add(new APDiagnosticId(151519723, "Transmission error: data inconsistent (CRC2 error)"));
            APDiagnostics.Add(new APDiagnosticId(151519724, "Transmission error: timeout"));
            APDiagnostics.Add(new APDiagnosticId(151519725, "Acknowledge required to enable the channel(s)"));
            APDiagnostics.Add(new APDiagnosticId(151519822, "Safety Addressing Procedure Failure"));
            APDiagnostics.Add(new APDiagnosticId(151519923, "F Parameters could not be written"));
            APDiagnostics.Add(new APDiagnosticId(151519924, "Safety Parameters can not be written"));
            APDiagnostics.Add(new APDiagnosticId(167772490, "Fuse blown/open"));
            APDiagnostics.Add(new APDiagnosticId(167772583, "Non-volatile memory defect"));
            APDiagnostics.Add(new APDiagnosticId(167837945, "Error RTE module watchdog monitoring"));
            APDiagnostics.Add(new APDiagnosticId(184549646, "General software failure"));
            APDiagnostics.Add(new APDiagnosticId(184549696, "Systemstart"));
            APDiagnostics.Add(new APDiagnosticId(184549731, "Technology specific application fault"));
            APDiagnostics.Add(new APDiagnosticId(184550014, "Countdown Timer Expired"));
            APDiagnostics.Add(new APDiagnosticId(184550070, "AddressMapper Add failed"));
            // The AddressMapper Add and Apply failures sit at adjacent IDs 184550070 and
            // 184550071. In the extended table, both give "- None" as their remedy string.
            APDiagnostics.Add(new APDiagnosticId(184550071, "AddressMapper Apply failed"));
            APDiagnostics.Add(new APDiagnosticId(184746160, "CRC error in user file"));
            APDiagnostics.Add(new APDiagnosticId(184811703, "Firmware invalid"));
            APDiagnostics.Add(new APDiagnosticId(185008332, "Initialization failed"));
            // These two messages at 185074063 and 185074064 share the prefix "Unsupported Version
            // of". Their extended remedy strings are identical, so the messages and explanations
            // are all that separate them.
            APDiagnostics.Add(new APDiagnosticId(185074063, "Unsupported Version of full diagnostic image"));
            APDiagnostics.Add(new APDiagnosticId(185074064, "Unsupported Version of diagnosis"));
            APDiagnostics.Add(new APDiagnosticId(185139496, "Invalid APDD"));
            APDiagnostics.Add(new APDiagnosticId(185139497, "Invalid startup APDD"));
            APDiagnostics.Add(new APDiagnosticId(185139791, "Device inconsistency detected"));
            APDiagnostics.Add(new APDiagnosticId(201326909, "Firmware Update mode"));
            APDiagnostics.Add(new APDiagnosticId(201326953, "Maintenance required – Refill"));
            APDiagnostics.Add(new APDiagnosticId(201392488, "Maintenance required – Cleaning"));
            APDiagnostics.Add(new APDiagnosticId(201392490, "Maintenance required – Exchange wear and tear parts"));
            // "Lifecycle Counter Limit reached" and 201392825 "Application Condition Counter Limit
            // reached" both end in "Counter Limit reached". An EndsWith search on that phrase
            // returns those two. It misses 201392565, whose message "Condition counter reached"
            // differs in case and has no "Limit".
            APDiagnostics.Add(new APDiagnosticId(201392563, "Lifecycle Counter Limit reached"));
            APDiagnostics.Add(new APDiagnosticId(201392564, "Wrong valve connected"));
            APDiagnostics.Add(new APDiagnosticId(201392565, "Condition counter reached"));
            APDiagnostics.Add(new APDiagnosticId(201392825, "Application Condition Counter Limit reached"));
            APDiagnostics.Add(new APDiagnosticId(218104129, "General malfunction IO-Link Device"));
            APDiagnostics.Add(new APDiagnosticId(218104164, "Simulation active"));
            APDiagnostics.Add(new APDiagnosticId(218104644, "Set valve output until end of movement"));
            APDiagnostics.Add(new APDiagnosticId(218169821, "Diagnosis Trace resetted"));
            APDiagnostics.Add(new APDiagnosticId(218170145, "End Position Not Reliable"));
            APDiagnostics.Add(new APDiagnosticId(218235675, "Single channel detected"));
            // Three "Modified internal target" messages sit at consecutive IDs 218235683 to
            // 218235685 and differ only in the reason in parentheses. A StartsWith search on the
            // shared prefix returns all three.
            APDiagnostics.Add(new APDiagnosticId(218235683, "Modified internal target (bad accuracy)"));
            APDiagnostics.Add(new APDiagnosticId(218235684, "Modified internal target (rough movement)"));
            APDiagnostics.Add(new APDiagnosticId(218235685, "Modified internal target (to reach end position)"));
            APDiagnostics.Add(new APDiagnosticId(218301212, "Valve not suitable for Pressure Optimizer function"));
            APDiagnostics.Add(new APDiagnosticId(218301215, "System size out of spec"));
            APDiagnostics.Add(new APDiagnosticId(218301216, "Incomplete pressurization"));
            APDiagnostics.Add(new APDiagnosticId(218301218, "Use adequate internal restrictors"));
            APDiagnostics.Add(new APDiagnosticId(218301251, "Pressure Control not available"));
            APDiagnostics.Add(new APDiagnosticId(268566853, "Device hardware fault"));
            APDiagnostics.Add(new APDiagnosticId(268566854, "Component malfunction"));
            // Fifteen wire-break entries follow at consecutive IDs. The counter in the text steps
            // with the ID, from device 1 at 268566866 to device 15 at 268566880. The counter
            // exists only inside the message string, so nothing exposes it as a number.
            APDiagnostics.Add(new APDiagnosticId(268566866, "Wire break of subordinate device 1"));
            APDiagnostics.Add(new APDiagnosticId(268566867, "Wire break of subordinate device 2"));
            APDiagnostics.Add(new APDiagnosticId(268566868, "Wire break of subordinate device 3"));
            APDiagnostics.Add(new APDiagnosticId(268566869, "Wire break of subordinate device 4"));
            APDiagnostics.Add(new APDiagnosticId(268566870, "Wire break of subordinate device 5"));
            APDiagnostics.Add(new APDiagnosticId(268566871, "Wire break of subordinate device 6"));
            APDiagnostics.Add(new APDiagnosticId(268566872, "Wire break of subordinate device 7"));
            APDiagnostics.Add(new APDiagnosticId(268566873, "Wire break of subordinate device 8"));
            APDiagnostics.Add(new APDiagnosticId(268566874, "Wire break of subordinate device 9"));
            APDiagnostics.Add(new APDiagnosticId(268566875, "Wire break of subordinate device 10"));
            APDiagnostics.Add(new APDiagnosticId(268566876, "Wire break of subordinate device 11"));
            APDiagnostics.Add(new APDiagnosticId(268566877, "Wire break of subordinate device 12"));
            APDiagnostics.Add(new APDiagnosticId(268566878, "Wire break of subordinate device 13"));
            APDiagnostics.Add(new APDiagnosticId(268566879, "Wire break of subordinate device 14"));
            APDiagnostics.Add(new APDiagnosticId(268566880, "Wire break of subordinate device 15"));
            // This closing block of fifteen entries has IDs 134318082 to 134318335, all smaller
            // than the 268566880 added just before it. From here list order and ID order part
            // ways. A scan that stops once the current ID exceeds the target misses these entries.
            APDiagnostics.Add(new APDiagnosticId(134318082, "Flag data invalid detected"));
            APDiagnostics.Add(new APDiagnosticId(134318083, "ParaHandler, session does not match to context->session"));
            APDiagnostics.Add(new APDiagnosticId(134318085, "Could not retrieve FullDiag"));
            APDiagnostics.Add(new APDiagnosticId(134318088, "Device inconsistent"));
            APDiagnostics.Add(new APDiagnosticId(134318089, "Device error 9"));
            APDiagnostics.Add(new APDiagnosticId(134318090, "AP module I/O size mismatch"));
            APDiagnostics.Add(new APDiagnosticId(134318091, "AP system differs from stored configuration"));
            APDiagnostics.Add(new APDiagnosticId(134318092, "AP new system configuration stored"));
            APDiagnostics.Add(new APDiagnosticId(134318093, "AP I/O cycletime reduction"));
            APDiagnostics.Add(new APDiagnosticId(134318094, "AP system state did not change"));
            APDiagnostics.Add(new APDiagnosticId(134318096, "Device error 16"));
            APDiagnostics.Add(new APDiagnosticId(134318097, "Fiber optic maintenance"));
            APDiagnostics.Add(new APDiagnosticId(134318098, "Device error 18"));
            APDiagnostics.Add(new APDiagnosticId(134318099, "Device error 19"));
            // This is the last Add of the short form. The list now holds 259 entries, and the
            // constructor ends with APDiagnostics non-null, the same end state as the extended
            // path.
            APDiagnostics.Add(new APDiagnosticId(134318335, "System diagnosis broken"));
        }

        //! extended stuff
        public void APDiagnosticIdsExt()
        {
            // A new List is assigned rather than the old one being cleared. Calling this method on
            // an existing instance, for example one built by the parameterless constructor, swaps
            // in a fresh extended table. Any reference a caller kept to the old list still sees
            // the old short entries. Calling the method twice allocates the whole table twice.
            APDiagnostics = new List<APDiagnosticId>();
            // Extended entries pass four strings: the same message as the short form, a longer
            // explanation, then remedy steps separated by \n. Splitting this entry's fourth string
            // on '\n' gives two lines: "- Check the connected sensors for proper function,
            // especially current consumption." and "- Check sensor cable.".
            APDiagnostics.Add(new APDiagnosticId(16843019, "Short circuit / Overload sensor supply", "A short circuit/overload of the sensor supply was detected", "- Check the connected sensors for proper function, especially current consumption.\n- Check sensor cable."));
            // Worked split: this remedy gives three lines after splitting on '\n', and the last
            // says the output must be reset after the fault is resolved. Most remedy lines start
            // with "- ", but the entries below show that this prefix is not uniform.
            APDiagnostics.Add(new APDiagnosticId(16843020, "Short circuit / Overload output signal", "Connected output load exceeds allowed power consumption.", "- Check the connected load for proper function, especially current consumption.\n- Check cable.\n- The output must be reset after the fault is resolved."));
            // Here the third string simply repeats the message, as it does for many entries below.
            // A view that shows message and explanation side by side displays the same text twice
            // for such IDs.
            APDiagnostics.Add(new APDiagnosticId(16843105, "Short circuit – Check installation", "Short circuit – Check installation", "- Check installation"));
            APDiagnostics.Add(new APDiagnosticId(16843106, "Ground fault – Check installation", "Ground fault – Check installation", "- Check installation"));
            APDiagnostics.Add(new APDiagnosticId(16843129, "Short circuit / Overload load supply", "The connected load is defect or exceeds allowed power consumption", "- Check the connected load for proper function, especially current consumption.\n- Check cable"));
            APDiagnostics.Add(new APDiagnosticId(16843130, "Short circuit at I/Q", "Short Circuit at I/Q signal (IO-Link)", "- Check wiring"));
            APDiagnostics.Add(new APDiagnosticId(16843131, "Short circuit at C/Q (if digital output)", "Short circuit at C/Q (if digital output)", "- Check wiring"));
            APDiagnostics.Add(new APDiagnosticId(16843132, "Overcurrent at I/Q", "Overcurrent at I/Q", "- Check load"));
            APDiagnostics.Add(new APDiagnosticId(16843133, "Overcurrent at C/Q (if digital output)", "Overcurrent at C/Q (if digital output)", "- Check load"));
            APDiagnostics.Add(new APDiagnosticId(16843332, "Overload / Short circuit to 0V (GND) P channel", "Short circuit to 0V (GND) / Overload on P channel detected.", "- Check correct function and current consumption of actuator\n- Check for short circuit\n- Check wiring"));
            APDiagnostics.Add(new APDiagnosticId(16843333, "Overload / Short circuit to 24V M channel", "Short circuit to 24V / Overload on M channel detected.", "- Check correct function and current consumption of actuator\n- Check for short circuit\n- Check wiring"));
            APDiagnostics.Add(new APDiagnosticId(33619990, "Undervoltage in logic supply (PS) 24 V DC", "Undervoltage in logic supply (PS) 24 V DC", "- Check power supply."));
            APDiagnostics.Add(new APDiagnosticId(33619991, "Overvoltage in logic supply (PS) 24 V DC", "Overvoltage in logic supply (PS) 24 V DC", "- Check power supply."));
            // The first remedy line ends with a space before the \n. After splitting, that line is
            // "- Check power supply (load) " and compares unequal to "- Check power supply (load)"
            // unless it is trimmed.
            APDiagnostics.Add(new APDiagnosticId(33620229, "Undervoltage in load supply (PL) 24 V DC", "Undervoltage in load supply (PL) 24 V DC", "- Check power supply (load) \n- Check for short circuit."));
            APDiagnostics.Add(new APDiagnosticId(33620230, "Load supply (PL) 24 V DC switched off", "Load supply (PL) 24 V DC switched off", "- Check if emergency stop is active\n- Check load supply"));
            APDiagnostics.Add(new APDiagnosticId(33620287, "Overvoltage in load supply (PL) 24 V DC", "Overvoltage in load supply (PL) 24 V DC", "- Check load supply"));
            APDiagnostics.Add(new APDiagnosticId(33620297, "General power supply fault", "General power supply fault", "- Check power supply"));
            // This remedy does not start with "- ". Its first segment is a sentence ending in
            // "Possible causes:", followed by six dash lines, so splitting on '\n' gives seven
            // segments. Code that treats the fourth string as a pure bullet list shows the lead
            // sentence as a bullet.
            APDiagnostics.Add(new APDiagnosticId(33620528, "Overload shut off powerforwarding PL", "The power supply line PL at XD2 has been shut off.", "Remedy the cause and turn off and on the PL-power supply. Possible causes:\n- overload/short circuit issue: reduce load or fix short circuit.\n- Voltage drop: use a stronger power supply or increase the current limit of the power supply\n- Voltage drop: use shorter power supply lines or use larger wire gauge.\n- Voltage drop: reduce the connected load\n- Minimum shutdown time not observed: wait for the minimum shutdown time before turning the power back on\n- Contact Zallevia service"));
            APDiagnostics.Add(new APDiagnosticId(33620529, "Overload shut off powerforwarding PS", "The power supply line PS at XD2 has been shut off.", "Remedy the cause and turn off and on the PS-power supply. Possible causes:\n- overload/short circuit issue: reduce load or fix short circuit.\n- Voltage drop: use a stronger power supply or increase the current limit of the power supply\n- Voltage drop: use shorter power supply lines or use larger wire gauge.\n- Voltage drop: reduce the connected load\n- Minimum shutdown time not observed: wait for the minimum shutdown time before turning the power back on\n- Contact Zallevia service"));
            APDiagnostics.Add(new APDiagnosticId(33620664, "Fault in actuator supply", "Fault in actuator supply", "- Check actuator supply\n- Eliminate short circuit/overload\n- Check connected actuators"));
            APDiagnostics.Add(new APDiagnosticId(33882439, "Non volatile memory loss", "Non volatile memory loss", "- Check batteries"));
            APDiagnostics.Add(new APDiagnosticId(33882440, "Batteries low", "Batteries low", "- Replace batteries"));
            APDiagnostics.Add(new APDiagnosticId(50397229, "Warning threshold: Device undertemperature", "Insufficient temperature in device", "- Check ambient conditions"));
            APDiagnostics.Add(new APDiagnosticId(50397231, "Warning threshold: Device overtemperature", "Device overtemperature", "- Check parameterization warning threshold\n- Unit fan defective?\n- Device overloaded?\n- Check installation conditions, filter of control cabinet fan dirty?\n- Check drive dimensioning (possible overload in continuous operation)"));
            APDiagnostics.Add(new APDiagnosticId(50397506, "Temperature fault – Overload", "Temperature fault – Overload", "- Device specific"));
            APDiagnostics.Add(new APDiagnosticId(50397569, "PHY overtemperature", "IO-Link PHY exceeds permissable temperature", "- Clear source of heat"));
            APDiagnostics.Add(new APDiagnosticId(67174947, "Supply pressure diagnostic", "Indicates fluctuations in the supply pressure.", "- Check the tubing between the supply and the valve."));
            APDiagnostics.Add(new APDiagnosticId(67174982, "Vacuum not reached", "The vacuum could not be established.", "- Check for leakage."));
            // This entry is built with only the ID and message, unlike its neighbours. It is the
            // only two-argument entry before the final block, so the explanation and remedy for
            // 67174983 are whatever the two-argument APDiagnosticId constructor sets.
            APDiagnostics.Add(new APDiagnosticId(67174983, "Fault in controlling function or fault in air saving function"));
            APDiagnostics.Add(new APDiagnosticId(67175182, "Supply pressure range violated", "Supply pressure is outside range of 4..7 bar.", "- Smart Functions are operated out of spec.  Expect limited performance or accuracy"));
            APDiagnostics.Add(new APDiagnosticId(67175183, "Supply pressure drops", "Frequent supply pressure drops.  Accuracy may be limited.", "- If accuracy is insufficient, improve supply crossections"));
            // This remedy begins with a space before the dash, " - Switch on pressure supply". The
            // next entry's remedy starts "-Valve" with no space after the dash. A strict strip of
            // "- " from line starts leaves both of these lines unchanged.
            APDiagnostics.Add(new APDiagnosticId(67175184, "Supply pressure missing", "Supply pressure missing, valve cannot actuate.", " - Switch on pressure supply"));
            APDiagnostics.Add(new APDiagnosticId(67175186, "Pilot air level not suitable for Pressure Optimizer Function", "For Pressure Optimizer Function, pilot air must equal supply pressure.", "-Valve switching behaviour indicates inadequate pilot air level. Please check."));
            // A remedy of a lone "-" appears where no action is given. Other entries use "- None"
            // for the same case, and 117441345 uses a single space. So the table spells "no
            // remedy" in three different ways.
            APDiagnostics.Add(new APDiagnosticId(67175237, "Supply pressure above threshold", "Supply pressure upper limit exceeded", "-"));
            APDiagnostics.Add(new APDiagnosticId(67175238, "Supply pressure below threshold", "Supply pressure lower limit undershot", "-"));
            APDiagnostics.Add(new APDiagnosticId(67240484, "Working pressure leakage", "Shows the level of the leakage at the corresponding connection to the cylinder.", "- Check the tubing between the valve and the cylinder."));
            APDiagnostics.Add(new APDiagnosticId(67240723, "Leakage above setpoint detected", "Pressure drop on work port detected", "- Check actuator, connections and valve"));
            // This remedy has no leading dash at all, and the next entry's remedy is the same, so
            // a line prefix is not a reliable marker of a remedy step.
            APDiagnostics.Add(new APDiagnosticId(67240724, "Leakage inside actuator", "Leakage inside actuator", "Check actuator, replace if necessary"));
            APDiagnostics.Add(new APDiagnosticId(67240725, "Leakage inside valve", "Leakage inside valve", "Check valve, fixation and sealing. Replace if necessary."));
            APDiagnostics.Add(new APDiagnosticId(67306252, "Pressure above threshold", "Pressure switch max. threshold exceeded", "-"));
            APDiagnostics.Add(new APDiagnosticId(67306253, "Pressure below threshold", "Pressure switch min. threshold undershot", "-"));
            APDiagnostics.Add(new APDiagnosticId(67371793, "Exhaust back pressure", "Frequent exaust pressure peaks.  Accuracy and performance may be limited.", "- If performance is insufficient, improve exhaust crossections. Replace dirty silencers as necessary."));
            APDiagnostics.Add(new APDiagnosticId(84017943, "rough movement quality", "Supicion of rough movement quality. ", "- Increase target pressures, and check throttles and chushioning."));
            APDiagnostics.Add(new APDiagnosticId(84017944, "End position probably not reached", "Increase target pressure, if necessary", "Target pressures should include a safety margin that is bigger then hysteresis."));
            // The explanation says a resolve bit must be set to continue. 218301251 uses the same
            // sentence in its explanation, so a text search on "resolve bit" returns both entries.
            APDiagnostics.Add(new APDiagnosticId(84017945, "Could not maintain hysteresis. ", "Could not maintain hysteresis. Pressure optimizer  function was stopped.  Set resolve bit in order to continue valve actuation.", "- Choose higher hysteresis range,\n- use higher pressure target,\n- use small internal restrictors,\n- or increase system volume."));
            // This remedy lists three causes prefixed "a)", "b)" and "c)", one per segment after
            // splitting on '\n', instead of dash lines.
            APDiagnostics.Add(new APDiagnosticId(84017946, "Actuator stopped before end position", "Endposition not detected, although movement seems to be finished.", "a) Actuator has encountered an obstacle\nb) Boundary conditions unclear, e.g., during soft start\nc) Acoustic end position detection uncertain"));
            APDiagnostics.Add(new APDiagnosticId(100663561, "Startup parameter rejected by device", "The startup parameter specified in the AP device description does not exist in the device or is different from the specification. ", "- Check firmware versions"));
            APDiagnostics.Add(new APDiagnosticId(100663562, "Mismatch in startup parameter size", "The length of the startup parameter in the device and the AP device description do not match.", "- Check firmware versions"));
            APDiagnostics.Add(new APDiagnosticId(100663631, "Parameter error", "Parameter is written with invalid value", "- Check data sheet and parameter values"));
            APDiagnostics.Add(new APDiagnosticId(100663632, "Parameter missing", "Parameter is missing in device", "- Check data sheet and parameter values"));
            APDiagnostics.Add(new APDiagnosticId(100663688, "Modulidentification check skipped", "Ident check skipped - PLC has not written to Object 0xF030", "- Download slot configuration"));
            // The %u markers are C printf-style placeholders kept as literal text. .NET
            // String.Format uses {0}-style braces and leaves %u untouched, so showing this
            // explanation as stored prints all three %u markers.
            APDiagnostics.Add(new APDiagnosticId(100663689, "Modulidentification check failed", "Ident check failed for configured module at slot %u (Detected %u - Configured %u)", "- Download updated slot configuration"));
            APDiagnostics.Add(new APDiagnosticId(100663825, "Parameter changed", "The value of the parameter changed.", "- Check configuration"));
            APDiagnostics.Add(new APDiagnosticId(100663831, "Pairing Button pressed", "The pairing button was pressed.", "- None"));
            // The three dash lines of this remedy state outcomes as well as steps; one says
            // reintegration is not required. The dash prefix therefore marks a line, not
            // necessarily an action.
            APDiagnostics.Add(new APDiagnosticId(100663914, "Invalid Safety Input Configuration.", "Configuration of safety inputs is invalid.", "- Input configuration invalid, configuration is rejected.\n- Check and correct configuration of inputs.\n- Module is not passivated, reintegration is not required."));
            APDiagnostics.Add(new APDiagnosticId(100664119, "Invalid fieldbus selection", "Invalid fieldbus selection (invalid switch settings respective invalid parametrization)", "- Check switch setting for fieldbus selection, if available\n- Check parameter/configuration for fieldbus selection"));
            APDiagnostics.Add(new APDiagnosticId(100794678, "Higher threshold exceeded", "One channel has exceeded the high threshold.", "- Check parameter\n- Check sensor"));
            APDiagnostics.Add(new APDiagnosticId(100794679, "Lower threshold underflow", "One channel has a lower threshold underflow.", "- Check parameter\n- Check sensor"));
            APDiagnostics.Add(new APDiagnosticId(100794680, "Value out of range", "One channel is out of range of the parameterized range.", "- Check parameter Signalrange\n- Check sensor"));
            APDiagnostics.Add(new APDiagnosticId(100795158, "Pressure target value too low", "Specified target too low. Using min valid value.", "-"));
            APDiagnostics.Add(new APDiagnosticId(100991074, "Parameter set invalid", "Parameter set invalid", "- Overwrite (save) parameter set"));
            APDiagnostics.Add(new APDiagnosticId(100991801, "Teach-In active", "The Teach-In process is active.", " - Stop Teach-In process"));
            // The remedy is a single space, not an empty string. string.IsNullOrEmpty returns
            // false for it while string.IsNullOrWhiteSpace returns true, and that choice decides
            // whether an empty-remedy check catches this entry.
            APDiagnostics.Add(new APDiagnosticId(117441345, "System identification initialized", "Identification process runs automatically during the next actuations.", " "));
            APDiagnostics.Add(new APDiagnosticId(117441346, "System identification missing", "System identification is not possible. The valve switches, but only some basic monitoring functions are available.", "- The required information from the valve ID chip may be missing."));
            APDiagnostics.Add(new APDiagnosticId(117637704, "Evacuation or ventilation time exceeded", "Evacuation or ventilation time more than doubled.", "- Check for leakage.\n- Extend ventilation period.\n- Check throttle setting."));
            APDiagnostics.Add(new APDiagnosticId(117637705, "Process quality below limit", "Process quality below critical limit", "- Check for leakage."));
            APDiagnostics.Add(new APDiagnosticId(117637805, "Error in outlet pressure", "Before switching on, the outlet pressure of the valve is already present.", "- Check for leakage.\n- Check manual override"));
            APDiagnostics.Add(new APDiagnosticId(117768550, "Measurement range over-run", "Measurement range over-run", "- Check application\n- Check input signal\n- Check parameters and configuration"));
            APDiagnostics.Add(new APDiagnosticId(117769021, "Pressure sensor limit reached ", "The pressure sensor has reached one of it's physical limits. ", "- Check pressure "));
            APDiagnostics.Add(new APDiagnosticId(117834021, "Coil not connected", "The valve coil, which shall be switched, is not connected or defect.", "- Do not switch unused channels.\n- Check / replace valve."));
            APDiagnostics.Add(new APDiagnosticId(117834344, "Valve defect", "A defect in the valve has been detected.", "- Check and / or replace valve"));
            APDiagnostics.Add(new APDiagnosticId(117834525, "Port did not pressurize", "Valve did not pressurize within 50ms.", "- Check pilot air, tubing, and manual override, before you assume a valve defect."));
            APDiagnostics.Add(new APDiagnosticId(117899621, "Process variable range over-run – Process Data uncertain", "Process variable range over-run – Process Data uncertain", "- Check input signal \n- Check parameters and configuration"));
            APDiagnostics.Add(new APDiagnosticId(117899623, "Process variable range under-run – Process Data uncertain", "Process variable range under-run – Process Data uncertain", "- Check input signal \n- Check parameters and configuration"));
            APDiagnostics.Add(new APDiagnosticId(117965598, "Input signal not correlated with valve actuation", "No correlation between  input signal and the related valve acutation. Travel time monitoring will be based on estimated values.", "- Traveltime measurement only works if the cylinder switch is connected to the corresponding valve."));
            APDiagnostics.Add(new APDiagnosticId(118096293, "Minimum impulse width underrun", "The parameterised minimum impulse width was underrun.", "- None"));
            APDiagnostics.Add(new APDiagnosticId(118096294, "Maximum impulse width overrun", "The parameterised maximum impulse width was overrun.", "- None"));
            APDiagnostics.Add(new APDiagnosticId(118096298, "New minimum impulse detected", "The impulse length is shorter than ever detected.", "- None"));
            APDiagnostics.Add(new APDiagnosticId(118096299, "New maximum impulse detected", "The impulse length is greater than ever detected.", "- None"));
            APDiagnostics.Add(new APDiagnosticId(134217868, "Failure of fieldbus synchronisation signal", "Failure of fieldbus synchronisation signal", "- Check wiring\n- Check PLC configuration"));
            // This remedy splits into four dash lines, and the first line holds two sentences.
            // Line count and sentence count differ for this entry.
            APDiagnostics.Add(new APDiagnosticId(134218030, "Device address invalid", "The address, which was assigned to the device is invalid.", "- Verify address configuration settings. Is the address assigned by software or set by hardware (dip switch).\n- Check the assigned address of the device.\n- Check for multiple address assignment of the same address.\n- Check dip switch setting."));
            APDiagnostics.Add(new APDiagnosticId(134218037, "Wirefracture detected", "Wirefracture detected", "- Check wiring"));
            APDiagnostics.Add(new APDiagnosticId(134218130, "Invalid cycle time", "Calculate bus cycle time failed (Local timer too slow)", "- Increase cycle time"));
            APDiagnostics.Add(new APDiagnosticId(134218258, "Transmission failed", "The transmission of the data failed after the defined number of retries.", "- Check connection\n- Increase number of retries"));
            APDiagnostics.Add(new APDiagnosticId(134218262, "IMA Timeout", "The IMA timeout at the W-Master has exceeded the configured value.", "- Increase IMA timeout\n- Improve wireless connection\n- Check interference with other wireless networks"));
            APDiagnostics.Add(new APDiagnosticId(134218314, "Unknown module", "The type of the module cannot be determined or the master does not support the module.", "- Check module firmware\n- Perform software update\n- Contact Zallevia service"));
            APDiagnostics.Add(new APDiagnosticId(134218315, "Too many modules connected", "The maximum number of modules, which are supported by the system, has been exceeded.", "- Remove modules\n- Change topology, use multiple gateways\n- Contact Zallevia service"));
            // This is the extended copy of the trailing-space message 134218359. Both tables keep
            // the space, so an exact message comparison between the two tables still matches for
            // this ID.
            APDiagnostics.Add(new APDiagnosticId(134218359, "Violation of Parameter Write Rate-Limit ", "In case of parameter write the write rate-limit was not observed.", "- Contact Zallevia service"));
            APDiagnostics.Add(new APDiagnosticId(134218418, "Parameter access invalid", "Parameter access failed.", "- Check data\n- Check data cable\n- Retry parameter access"));
            APDiagnostics.Add(new APDiagnosticId(134283556, "AP master lost", "No communication with AP master possible.", "- Restart AP master.\n- Check communication cable (AP) and installation."));
            APDiagnostics.Add(new APDiagnosticId(134283559, "AP Module Disconnected", "The AP system communication to a module has failed.", "- Restart AP system.\n- Check communication cable (AP)"));
            APDiagnostics.Add(new APDiagnosticId(134283568, "AP module process data output watchdog timed out", "The process data watchdog for the outputs timed out in the module", "- Restart AP master.\n- Check wiring and installation."));
            APDiagnostics.Add(new APDiagnosticId(134283569, "AP module process data input watchdog timed out", "The process data watchdog for the inputs timed out in the module", "- Restart AP master.\n- Check wiring."));
            APDiagnostics.Add(new APDiagnosticId(134283570, "AP master process data output watchdog timed out", "The process data watchdog for the outputs timed out in the master", "- Adjust cycle time and watchdog parameter.\n- Restart AP system.\n- Check wiring."));
            APDiagnostics.Add(new APDiagnosticId(134283571, "AP master process data input watchdog timed out", "The process data watchdog for the inputs timed out in the master", "- Adjust cycle time and watchdog parameter.\n- Restart AP system.\n- Check wiring."));
            APDiagnostics.Add(new APDiagnosticId(134283572, "AP master toggle bit error", "A module did not mirror the toggle bit in the process data", "- Adjust cycle time and toggle timeout parameter.\n- Restart AP system.\n- Check wiring."));
            APDiagnostics.Add(new APDiagnosticId(134283578, "Multiple AP Master detected", "Another AP Master with higher priority was recognized.", "- Check AP configuration. Only one AP Bus Interface is allowed\n- Restart AP System"));
            APDiagnostics.Add(new APDiagnosticId(134283579, "System Startup failed (emergency mode)", "The AP system startup failed. The AP system is in emergency mode.", "- Check for latest firmware versions\n- Restart AP system"));
            APDiagnostics.Add(new APDiagnosticId(134283580, "Topology detection failed", "Topology detection failed", "- Check for latest firmware versions\n- Restart AP system"));
            APDiagnostics.Add(new APDiagnosticId(134283682, "System State Emergency Operation mode", "The system initialization (module recognition) failed. The system is in maintenance mode.  No I/O function is available.", "- Restart system\n- Update firmware to latest version\n- Contact Zallevia service"));
            APDiagnostics.Add(new APDiagnosticId(134283683, "Filetransfer failed", "A filetransfer failed.", "- Check communication cable (AP)\n- Check for firmware versions\n- Contact Zallevia Service if problem persists"));
            APDiagnostics.Add(new APDiagnosticId(134283684, "Device variant mismatch", "The currently set device variant does not match with the system configuration. The device variant is automatically set to the system configuration.", "- In case that the device variant is not set automatically, set the device variant to the value configured for the system."));
            APDiagnostics.Add(new APDiagnosticId(134283693, "System state change to Operation failed", "The AP device did not change the system state from Configuration to Operation.", "- Restart system\n- Update firmware to latest version\n- Contact Zallevia service"));
            APDiagnostics.Add(new APDiagnosticId(134283694, "AP device invalid detected", "For the AP device the device state \"device invalid\" was detected.", "- Check AP device\n- Restart system"));
            APDiagnostics.Add(new APDiagnosticId(134283697, "AP Startup delayed", "Unexpected error during startup. Automatic retry of startup triggered.", "- Check communication cable (AP)\n- Check AP devices\n- Check for firmware versions"));
            APDiagnostics.Add(new APDiagnosticId(134283716, "AP Module(s) detected", "One or more new AP module(s) were detected in the system.", "- None"));
            APDiagnostics.Add(new APDiagnosticId(134283775, "Device not ready", "A device is delaying the startup excessively long.", "- Contact Zallevia Support"));
            APDiagnostics.Add(new APDiagnosticId(134283797, "Device forced to communication loopback", "The device was forced by the master to set the loopback on the communication port, due to commnuication errors. Communication to subsequent modules is thereby interrupted.", "- Check wiring"));
            APDiagnostics.Add(new APDiagnosticId(134283813, "Invalid Topology", "The current topology contains invalid connections.", "- Check wiring"));
            APDiagnostics.Add(new APDiagnosticId(134284086, "AP device port communication failure", "The system detected an AP Device that does not communicate.", "- Check for latest firmware versions\n- Check wiring\n- Restart AP System"));
            APDiagnostics.Add(new APDiagnosticId(134318095, "AP process data internal error", "The AP process data controller returns an error.", "- Restart device"));
            // The explanation has two %d placeholders that nothing here fills, so it reads "State
            // change request from: %d to: %d" as stored. The next three entries each carry two %d
            // markers in the same way.
            APDiagnostics.Add(new APDiagnosticId(134480273, "State change request", "State change request from: %d to: %d", "- None"));
            APDiagnostics.Add(new APDiagnosticId(134480275, "Sync Manager invalid address", "Sync Manager %d invalid address (%d)", "- Setup correct sync manager address"));
            APDiagnostics.Add(new APDiagnosticId(134480276, "Sync Manager invalid size", "Sync Manager %d invalid size (%d)", "- Correct I/O size"));
            APDiagnostics.Add(new APDiagnosticId(134480277, "Sync Manager invalid settings", "Sync Manager %d invalid settings (%d)", "- Correct I/O settings"));
            APDiagnostics.Add(new APDiagnosticId(134480278, "DC activation register invalid", "DC activation register is invalid", "- Correct DC activation register"));
            // The explanation already contains the remedy's check advice almost word for word, so
            // showing both repeats it. The hexadecimal object numbers inside are plain text that
            // nothing in this class interprets.
            APDiagnostics.Add(new APDiagnosticId(134480279, "SyncType not supported", "Configured SyncType (0x1C32.1 or 0x1C33.1) not supported. Check DC registers and supported SyncTypes (0x1C32.4 and 0x1C33.4)", "- Check DC registers and supported SyncTypes (0x1C32.4 and 0x1C33.4)"));
            APDiagnostics.Add(new APDiagnosticId(134742431, "General CBUS Error", "There is an active diagnosis at the CBUS master.", "- Contact Zallevia Service"));
            APDiagnostics.Add(new APDiagnosticId(134742604, "CPX-Classic Diagnosis", "Module has an active CPX-Classic diagnosis.", "- see CPX-Manual"));
            APDiagnostics.Add(new APDiagnosticId(134873352, "IO-Link event", "An IO-Link event (Notification, Warning or Error) occurred. IO-Link specific details are attached to this notification.", "- See documentation of IO-Link Master or Device"));
            // This is the extended entry for the second "Invalid cycle time". Its explanation
            // differs from that of 134218130, so the explanation, not the message, tells the two
            // apart on display.
            APDiagnostics.Add(new APDiagnosticId(134873420, "Invalid cycle time", "Invalid cycle time of IO-Link communication", "- Adapt cycle time to permissable value"));
            APDiagnostics.Add(new APDiagnosticId(134873421, "Revision fault – incompatible protocol version", "Revision fault – incompatible IO-Link protocol version", "- Device not compatible"));
            APDiagnostics.Add(new APDiagnosticId(134873422, "ISDU batch failed – parameter inconsistency?", "ISDU batch failed – parameter inconsistency?", "- Check parameters"));
            APDiagnostics.Add(new APDiagnosticId(134873451, "Incorrect VendorID – Inspection Level mismatch", "The detected IO-Link device does not match the configured VendorID", "- Check if correct IO-Link device is connected"));
            APDiagnostics.Add(new APDiagnosticId(134873463, "Backup inconsistency – upload fault", "IO-Link Backup/Restore failed. Upload fault", "- Device specific"));
            APDiagnostics.Add(new APDiagnosticId(134873464, "Parameter inconsistency – download fault", "IO-Link Backup/Restore failed. Download fault", "- Device specific"));
            APDiagnostics.Add(new APDiagnosticId(134873471, "Process data mismatch", "Reserved process length data for IO-Link device too small", "- Change module variant to a bigger process data length"));
            APDiagnostics.Add(new APDiagnosticId(134873472, "Short circuit at C/Q", "Short Circuit at C/Q signal (IO-Link)", "- Check wiring"));
            APDiagnostics.Add(new APDiagnosticId(134873474, "Device Event overflow", "Too many IO-Link Events. Events might be lost.", "- Device specific"));
            APDiagnostics.Add(new APDiagnosticId(134873475, "Backup inconsistency – memory out of range (2048 octets)", "IO-Link Backup/Restore failed. Memory out of range (2048 octets)", "- Device specific"));
            APDiagnostics.Add(new APDiagnosticId(134873476, "Backup inconsistency – DataStorageIndex not available", "IO-Link Backup/Restore failed. DataStorageIndex not available", "- Device specific"));
            APDiagnostics.Add(new APDiagnosticId(134873477, "Backup inconsistency – Data Storage unspecific error", "IO-Link Backup/Restore failed. Data Storage unspecific error", "- Device specific"));
            APDiagnostics.Add(new APDiagnosticId(134873512, "Incorrect DeviceID – Inspection Level mismatch", "The detected IO-Link device does not match the configured DeviceID.", "- Check if correct IO-Link device is connected"));
            APDiagnostics.Add(new APDiagnosticId(134873513, "No Device connected", "No IO-Link Device connected (communication)", "- Check if IO-Link device is connected"));
            APDiagnostics.Add(new APDiagnosticId(150995413, "Invalid safety version channel A", "Invalid safety version channel A", "- Update firmware to latest version\n- Contact Zallevia service"));
            APDiagnostics.Add(new APDiagnosticId(150995414, "Invalid safety version channel B", "Invalid safety version channel B", "- Update firmware to latest version\n- Contact Zallevia service"));
            APDiagnostics.Add(new APDiagnosticId(150995544, "Reached threshold value of error memory on channel A", "The threshold value of the error memory on channel A has been reached.", "- Contact Zallevia service"));
            APDiagnostics.Add(new APDiagnosticId(150995545, "Reached threshold value of error memory on channel B", "The threshold value of the error memory on channel B has been reached.", "- Contact Zallevia service"));
            APDiagnostics.Add(new APDiagnosticId(150995579, "Operating Mode Change Timeout La", "Timeout when enabling the operating mode change on channel A", "- Connect PLC, enable communication and restart module."));
            APDiagnostics.Add(new APDiagnosticId(150995580, "Operating Mode Change Timeout Lb", "Timeout when enabling the operating mode change on channel B", "- Connect PLC, enable communication and restart module."));
            APDiagnostics.Add(new APDiagnosticId(151191960, "Short circuit to 24V", "Short circuit to 24V", "- Check wiring\n- Check selection of input mode"));
            APDiagnostics.Add(new APDiagnosticId(151191961, "Short circiut to external clock pulse", "Input has a short circuit to an invalid clock signal", "- Check wiring"));
            APDiagnostics.Add(new APDiagnosticId(151191962, "No signal at the input", "No Signal at the input", "- Check wiring\n- Check selection of input mode"));
            APDiagnostics.Add(new APDiagnosticId(151191963, "Input signal discrepancy", "Input signal discrepancy, different input signals", "- Check wiring\n- Check wired switch elements"));
            APDiagnostics.Add(new APDiagnosticId(151192154, "Failed Test of digital input on LA", "The test of the digital input for LA has failed.", "- Replace module and contact Zallevia service if problem persists."));
            APDiagnostics.Add(new APDiagnosticId(151192155, "Failed Test of digital input on LB", "The test of the digital input for LB has failed.", "- Replace module and contact Zallevia service if problem persists."));
            // The five cross-circuit and resting-potential entries from 151257500 to 151257912
            // share one three-line remedy word for word. Deduplicating remedy text would collapse
            // them into a single string, and only ID, message and explanation name the channel.
            APDiagnostics.Add(new APDiagnosticId(151257500, "Error cross circuit P channel", "Cross circuit test at P channel failed. 24V is present at output while driver is switched of.", "- Check actuator and wiring.\n- Acknowledge and reintegrate the module without connected actuator.\n- Replace module and contact Zallevia service if problem persists."));
            APDiagnostics.Add(new APDiagnosticId(151257501, "Error cross circuit M channel", "Cross circuit test at m channel failed. 0V is present at output while driver is switched of.", "- Check actuator and wiring.\n- Acknowledge and reintegrate the module without connected actuator.\n- Replace module and contact Zallevia service if problem persists."));
            APDiagnostics.Add(new APDiagnosticId(151257666, "Error resting potential high P channel", "The resting potential test at P channel failed. Resting potential is too high.", "- Check actuator and wiring.\n- Acknowledge and reintegrate the module without connected actuator.\n- Replace module and contact Zallevia service if problem persists."));
            APDiagnostics.Add(new APDiagnosticId(151257667, "Error resting potential low P channel", "The resting potential test at P channel failed. Resting potential is too low.", "- Check actuator and wiring.\n- Acknowledge and reintegrate the module without connected actuator.\n- Replace module and contact Zallevia service if problem persists."));
            APDiagnostics.Add(new APDiagnosticId(151257912, "Error resting potential high M channel", "The resting potential test at M channel failed. Resting potential is too high.", "- Check actuator and wiring.\n- Acknowledge and reintegrate the module without connected actuator.\n- Replace module and contact Zallevia service if problem persists."));
            APDiagnostics.Add(new APDiagnosticId(151323077, "Overvoltage in logic supply (PS) 24 V DC (LA)", "Overvoltage in logic supply (PS) 24 V DC detected by logic channel A.", "- Check power supply.\n- Replace module and contact Zallevia service if problem persists."));
            APDiagnostics.Add(new APDiagnosticId(151323078, "Overvoltage in logic supply (PS) 24 V DC (LB)", "Overvoltage in logic supply (PS) 24 V DC detected by logic channel B.", "- Check power supply.\n- Replace module and contact Zallevia service if problem persists."));
            APDiagnostics.Add(new APDiagnosticId(151323079, "Undervoltage in logic supply (PS) 24 V DC (LA)", "Undervoltage in logic supply (PS) 24 V DC detected by logic channel A.", "- Check power supply.\n- Replace module and contact Zallevia service if problem persists."));
            APDiagnostics.Add(new APDiagnosticId(151323080, "Undervoltage in logic supply (PS) 24 V DC (LB)", "Undervoltage in logic supply (PS) 24 V DC detected by logic channel B.", "- Check power supply.\n- Replace module and contact Zallevia service if problem persists."));
            // 151323136 and 151323137 carry the same three-line remedy. Only the ID, message and
            // explanation say whether channel A or B is meant.
            APDiagnostics.Add(new APDiagnosticId(151323136, "Over temperature safety channel A", "Over temperature safety channel A", "- Comply with maximum specified current on outputs (possible overload in continuous operation).\n- Comply with derating at high environment temperatures.\n- Check installation conditions, check pollution of filter of control cabinet fan."));
            APDiagnostics.Add(new APDiagnosticId(151323137, "Over temperature safety channel B", "Over temperature safety channel B", "- Comply with maximum specified current on outputs (possible overload in continuous operation).\n- Comply with derating at high environment temperatures.\n- Check installation conditions, check pollution of filter of control cabinet fan."));
            APDiagnostics.Add(new APDiagnosticId(151323138, "Under temperature safety channel A", "Under temperature safety channel A", "- Comply with specified environment temperature"));
            APDiagnostics.Add(new APDiagnosticId(151323139, "Under temperature safety channel B", "Under temperature safety channel B", "- Comply with specified environment temperature"));
            APDiagnostics.Add(new APDiagnosticId(151388619, "Error main switch channel A", "Error main switch channel A", "- Replace module and contact Zallevia service if problem persists."));
            APDiagnostics.Add(new APDiagnosticId(151388620, "Error main switch channel B", "Error main switch channel B", "- Replace module and contact Zallevia service if problem persists."));
            APDiagnostics.Add(new APDiagnosticId(151388754, "Failed Selftest on logic channel A", "The test pulse check on logic channel A has failed", "- Replace module and contact Zallevia service if problem persists."));
            APDiagnostics.Add(new APDiagnosticId(151388755, "Failed Selftest on logic channel B", "The test pulse check on logic channel B has failed", "- Replace module and contact Zallevia service if problem persists."));
            APDiagnostics.Add(new APDiagnosticId(151388756, "Failed Communication between LA and FSU", "Internal communication error", "- Replace module and contact Zallevia service if problem persists."));
            APDiagnostics.Add(new APDiagnosticId(151388757, "Failed Communication between LB and FSU", "Internal communication error", "- Replace module and contact Zallevia service if problem persists."));
            APDiagnostics.Add(new APDiagnosticId(151388758, "Mismatch of software/hardware versions of LA and FSU", "The software/hardware versions of logic channel A and FSU are incompatible", "- Update firmware to latest version\n- Contact Zallevia service"));
            APDiagnostics.Add(new APDiagnosticId(151388759, "Mismatch of software/hardware versions of LB and FSU", "The software/hardware versions of logic channel B and FSU are incompatible", "- Update firmware to latest version\n- Contact Zallevia service"));
            APDiagnostics.Add(new APDiagnosticId(151388764, "Applicationspecific FSUCom-Error concerning LA", "An error is detected concerning the Communication between FSU and LA while receiving applicationspecific extended data.", "- Replace module and contact Zallevia service if problem persists."));
            APDiagnostics.Add(new APDiagnosticId(151388765, "Applicationspecific FSUCom-Error concerning LB", "An error is detected concerning the Communication between FSU and LB while receiving applicationspecific extended data.", "- Replace module and contact Zallevia service if problem persists."));
            APDiagnostics.Add(new APDiagnosticId(151519710, "Mismatch of safety destination address", "The destination address of the safety device does not match the configuration.", "- Check safety destination address configuration"));
            APDiagnostics.Add(new APDiagnosticId(151519711, "Safety destination address not valid", "The destination address of the safety device is not valid.", "- Check safety destination address configuration"));
            APDiagnostics.Add(new APDiagnosticId(151519712, "Safety source address not valid or mismatch", "The source address of the safety device does not match the configuration or is not valid.", "- Check safety source address configuration"));
            APDiagnostics.Add(new APDiagnosticId(151519713, "Safety watchdog time value is 0 ms", "The safety watchdog timeout is set to 0 ms.", "- Check safety watchdog timeout configuration"));
            // Escaped quotes appear around F_SIL in both the message and the explanation. The
            // remedy instead spells it F-SIL without quotes, so a search for the quoted form finds
            // the first two strings but not the remedy.
            APDiagnostics.Add(new APDiagnosticId(151519714, "Parameter \"F_SIL\" exceeds SIL from specific device application", "The Parameter \"F_SIL\" exceeds the SIL from the specific device application.", "- Check SIL of F-SIL parameter"));
            APDiagnostics.Add(new APDiagnosticId(151519715, "Parameter \"F_CRC_Length\" does not match the generated values", "The Parameter \"F_CRC_Length\" does not match the generated values.", "- Check F_CRC_Length parameter configuration"));
            APDiagnostics.Add(new APDiagnosticId(151519716, "Version of F-Parameter set incorrect", "The Version of the F-Parameter is set incorrectly.", "- Check F-Parameter version"));
            APDiagnostics.Add(new APDiagnosticId(151519717, "Data inconsistent in received F-Parameter block (CRC1 error)", "The Data in the received F-Parameter block is inconsistent (CRC1 error).", "- Check wiring and installation."));
            APDiagnostics.Add(new APDiagnosticId(151519718, "Device specific or unspecified diagnosis information", "The diagnosis information is device specific or unspecified, see manual.", "- Check F-Parameter\n- See device specific manual\n- Contact Zallevia service"));
            APDiagnostics.Add(new APDiagnosticId(151519719, "Save iParameter watchdog time exceeded", "The Save iParameter watchdog time was exceeded.", "- Check software (firmware update)\n- Check hardware\n- Contact Zallevia service"));
            APDiagnostics.Add(new APDiagnosticId(151519720, "Restore iParameter watchdog time exceeded", "The Restore iParameter watchdog time was exceeded.", "- Check software (firmware update)\n- Check hardware\n- Contact Zallevia service"));
            APDiagnostics.Add(new APDiagnosticId(151519721, "Inconsistent iParameters (iParCRC error)", "The iParameters are inconsistent (iParCRC error).", "- Check software (firmware update)\n- Check hardware\n- Contact Zallevia service"));
            APDiagnostics.Add(new APDiagnosticId(151519722, "F_Block_ID not supported", "The F_Block_ID is not supported.", "- Check configuration"));
            APDiagnostics.Add(new APDiagnosticId(151519723, "Transmission error: data inconsistent (CRC2 error)", "A transmission error occurred and the received data is inconsistent (CRC2 error).", "- Check wiring and installation."));
            APDiagnostics.Add(new APDiagnosticId(151519724, "Transmission error: timeout", "A transmission error occurred due to a timeout (F_WD_Time or F_WD_Time_2 elapsed).", "- Check wiring and installation.\n- Check configuration of watchdog timer."));
            APDiagnostics.Add(new APDiagnosticId(151519725, "Acknowledge required to enable the channel(s)", "An acknowledge is required to enable the channel(s) - as channel error(s) is/are remedied.", "- Check software (firmware update)\n- Check hardware\n- Contact Zallevia service"));
            APDiagnostics.Add(new APDiagnosticId(151519822, "Safety Addressing Procedure Failure", "The Safety Addressing Procedure (PROFIsafe Type 1 or Type 2) has failed.", "- Contact Zallevia service"));
            APDiagnostics.Add(new APDiagnosticId(151519923, "F Parameters could not be written", "F Parameters (PROFIsafe) can not be written in current state.", "- If writing F Parameters is necessary: stop PROFIsafe communication before writing f parameters"));
            APDiagnostics.Add(new APDiagnosticId(151519924, "Safety Parameters can not be written", "Safety Parameters can not be written.", "- Check wiring and installation."));
            APDiagnostics.Add(new APDiagnosticId(167772490, "Fuse blown/open", "Fuse blown/open", "- Replace fuse\n- Eliminate cause of blown fuse"));
            APDiagnostics.Add(new APDiagnosticId(167772583, "Non-volatile memory defect", "Non-volatile memory defect", "- Restart device\n- Contact Zallevia Service if problem persists"));
            APDiagnostics.Add(new APDiagnosticId(167837945, "Error RTE module watchdog monitoring", "Error RTE module watchdog monitoring triggers", "- Restart device\n- Perform firmware update\n- Service case"));
            APDiagnostics.Add(new APDiagnosticId(184549646, "General software failure", "An error occurred that could not be matched with any other diagnosis.", "- Check if suitable firmware version is installed\n- Contact Zallevia service"));
            APDiagnostics.Add(new APDiagnosticId(184549696, "Systemstart", "The system is starting.", "- None"));
            APDiagnostics.Add(new APDiagnosticId(184549731, "Technology specific application fault", "Technology specific application fault", "- Reset Device"));
            APDiagnostics.Add(new APDiagnosticId(184550014, "Countdown Timer Expired", "The set countdown timer has expired.", "- None"));
            APDiagnostics.Add(new APDiagnosticId(184550070, "AddressMapper Add failed", "Adding a device to the AddressMapper failed.", "- None"));
            APDiagnostics.Add(new APDiagnosticId(184550071, "AddressMapper Apply failed", "Applying the set address mapping failed.", "- None"));
            APDiagnostics.Add(new APDiagnosticId(184746160, "CRC error in user file", "A CRC error was detected in the user file", "- Restart device\n- Contact support"));
            APDiagnostics.Add(new APDiagnosticId(184811703, "Firmware invalid", "Firmware invalid", "- Repeat transfer of firmware package."));
            APDiagnostics.Add(new APDiagnosticId(185008332, "Initialization failed", "Initialization of device failed", "- Check other diagnosis notifications.\n- Reset device to factory defaults."));
            APDiagnostics.Add(new APDiagnosticId(185074063, "Unsupported Version of full diagnostic image", "The version of the full diagnostic image is not supported.", "- Check firmware versions of master and devices and update to compatible versions."));
            APDiagnostics.Add(new APDiagnosticId(185074064, "Unsupported Version of diagnosis", "The version of the diagnosis is not supported.", "- Check firmware versions of master and devices and update to compatible versions."));
            APDiagnostics.Add(new APDiagnosticId(185139496, "Invalid APDD", "The AP device description is invalid or missing.", "- Reboot device.\n- Check communication cable.\n- Check firmware version.\n- On repeating failure contact Zallevia support."));
            APDiagnostics.Add(new APDiagnosticId(185139497, "Invalid startup APDD", "The startup AP device description is invalid or missing.", "- Reboot device.\n- Check communication cable.\n- Check firmware version.\n- On repeating failure contact Zallevia support."));
            APDiagnostics.Add(new APDiagnosticId(185139791, "Device inconsistency detected", "Different data sources of the device have inconsistencies regarding the same target data.", "- Possible Bug detected in the device. Please contact Zallevia Service."));
            APDiagnostics.Add(new APDiagnosticId(201326909, "Firmware Update mode", "The AP System is in Firmware-Update mode", "- Execute firmware updates\n- Restart AP System"));
            APDiagnostics.Add(new APDiagnosticId(201326953, "Maintenance required – Refill", "Maintenance required – Refill", "- Refill"));
            APDiagnostics.Add(new APDiagnosticId(201392488, "Maintenance required – Cleaning", "Maintenance required – Cleaning", "- Clean device"));
            APDiagnostics.Add(new APDiagnosticId(201392490, "Maintenance required – Exchange wear and tear parts", "Maintenance required – Exchange wear and tear parts", "- Exchange wear and tear parts"));
            APDiagnostics.Add(new APDiagnosticId(201392563, "Lifecycle Counter Limit reached", "The configured lifecycle counter limit of the valve has been reached.", "- Replace valve\n- Increase lifecycle counter limit"));
            APDiagnostics.Add(new APDiagnosticId(201392564, "Wrong valve connected", "Difference between configured and connected valve detected.", "- Update configuration\n- Connect matching valve"));
            APDiagnostics.Add(new APDiagnosticId(201392565, "Condition counter reached", "The condition counter limit for the valve coil has been reached.", "- Perform maintenance\n- Reset condition counter"));
            APDiagnostics.Add(new APDiagnosticId(201392825, "Application Condition Counter Limit reached", "The configured application condition counter limit has been reached.", "- Do application specific maintenance and reset condition counter\n- Increase condition counter limit"));
            APDiagnostics.Add(new APDiagnosticId(218104129, "General malfunction IO-Link Device", "General malfunction – unknown error of IO-Link Device. Corresponds to IO-Link EventCode 0x1000.", "- Check IO-Link Device"));
            APDiagnostics.Add(new APDiagnosticId(218104164, "Simulation active", "Simulation active", "- Check operational mode"));
            APDiagnostics.Add(new APDiagnosticId(218104644, "Set valve output until end of movement", "PLC Command should persist, at least until end of movement. System identification,  monitoring, and pressure control are only possible as long as the output is set.", "-"));
            APDiagnostics.Add(new APDiagnosticId(218169821, "Diagnosis Trace resetted", "The diagnosis trace was resetted and all diagnoses removed.", "- None"));
            // This remedy is a single sentence with no leading dash and no newline, so splitting
            // it on '\n' yields one segment.
            APDiagnostics.Add(new APDiagnosticId(218170145, "End Position Not Reliable", "Position data is not reliable. It will be disabled.", "Check user manual for possible reasons and trouble shooting."));
            APDiagnostics.Add(new APDiagnosticId(218235675, "Single channel detected", "One workport seems unused.", "-"));
            APDiagnostics.Add(new APDiagnosticId(218235683, "Modified internal target (bad accuracy)", "Bad pressure accuracy, internal target was adapted to switching behaviour. ", "-"));
            APDiagnostics.Add(new APDiagnosticId(218235684, "Modified internal target (rough movement)", "Supicion of rough movement quality. Internal pressure target was adapted.", "- To maintain a specific pressure, use the Set Value mode-of-operation"));
            APDiagnostics.Add(new APDiagnosticId(218235685, "Modified internal target (to reach end position)", "Internal target pressure was increased in order to reach end position", "-"));
            APDiagnostics.Add(new APDiagnosticId(218301212, "Valve not suitable for Pressure Optimizer function", "Pressure reduction remains inactive.", "- To use it, mount a proper 5/4 valve on this position"));
            APDiagnostics.Add(new APDiagnosticId(218301215, "System size out of spec", "Connected acutator size or tubing seems to be out of specification. Expect limited performance or accuracy.", "- Use internal restrictors \n- minimum volume of 20 ml (tube + cylinder)!"));
            APDiagnostics.Add(new APDiagnosticId(218301216, "Incomplete pressurization", "Actuator does not sufficiently pressurize within 4 seconds. Valid system identification impossible.", "- Keep PLC Output until pressure buildup before initiating the backward motion.\n- Increase actuator speed to adhere to spec (motion time < 4 sec)\n- If your attached volume is > 0,5 liter, possibly mounted fix throttles in the subbase should be removed, to increase flow"));
            // Splitting this remedy on '\n' gives three lines, and each ends in whitespace: one
            // space, two spaces, then one trailing space at the very end. Comparing a line exactly
            // requires trimming it first.
            APDiagnostics.Add(new APDiagnosticId(218301218, "Use adequate internal restrictors", "We strongly recommend the use of adequate internal restrictors in the subbase. Accuracy is probably limited.", "- Use flexible internal restrictors \n- minimum volume of 20 ml (tube + cylinder)!  \n- if less than 20 ml: with fix internal restrictor (0.8-1.2mm) "));
            // The first two of this remedy's three dash lines end with a space before the '\n' and
            // the last does not. Per-line trimming makes them uniform.
            APDiagnostics.Add(new APDiagnosticId(218301251, "Pressure Control not available", "Valve actuation blocked to prevent off-limit conditions. Set resolve bit in order to continue valve actuation.", "- Check that the mounted valve can be identified by its valve ID chip and that it is a P5/4 type. \n- Verify that the system size matches the specifications. \n- If suitable for the application, set the Pressure Control Mode to Off or Autoadaptive to avoid the error message."));
            APDiagnostics.Add(new APDiagnosticId(268566853, "Device hardware fault", "Hardware fault of IO-Link device", "- Repair or replace IO-Link Device"));
            APDiagnostics.Add(new APDiagnosticId(268566854, "Component malfunction", "Component malfunction of IO-Link device", "- Repair or replace IO-Link Device"));
            // Each of the fifteen wire-break entries has the single remedy line "- Check wiring".
            // The device number appears in both the message and the explanation, and it rises with
            // the ID from 268566866 to 268566880.
            APDiagnostics.Add(new APDiagnosticId(268566866, "Wire break of subordinate device 1", "Wire break of subordinate IO-Link device 1", "- Check wiring"));
            APDiagnostics.Add(new APDiagnosticId(268566867, "Wire break of subordinate device 2", "Wire break of subordinate IO-Link device 2", "- Check wiring"));
            APDiagnostics.Add(new APDiagnosticId(268566868, "Wire break of subordinate device 3", "Wire break of subordinate IO-Link device 3", "- Check wiring"));
            APDiagnostics.Add(new APDiagnosticId(268566869, "Wire break of subordinate device 4", "Wire break of subordinate IO-Link device 4", "- Check wiring"));
            APDiagnostics.Add(new APDiagnosticId(268566870, "Wire break of subordinate device 5", "Wire break of subordinate IO-Link device 5", "- Check wiring"));
            APDiagnostics.Add(new APDiagnosticId(268566871, "Wire break of subordinate device 6", "Wire break of subordinate IO-Link device 6", "- Check wiring"));
            APDiagnostics.Add(new APDiagnosticId(268566872, "Wire break of subordinate device 7", "Wire break of subordinate IO-Link device 7", "- Check wiring"));
            APDiagnostics.Add(new APDiagnosticId(268566873, "Wire break of subordinate device 8", "Wire break of subordinate IO-Link device 8", "- Check wiring"));
            APDiagnostics.Add(new APDiagnosticId(268566874, "Wire break of subordinate device 9", "Wire break of subordinate IO-Link device 9", "- Check wiring"));
            APDiagnostics.Add(new APDiagnosticId(268566875, "Wire break of subordinate device 10", "Wire break of subordinate IO-Link device 10", "- Check wiring"));
            APDiagnostics.Add(new APDiagnosticId(268566876, "Wire break of subordinate device 11", "Wire break of subordinate IO-Link device 11", "- Check wiring"));
            APDiagnostics.Add(new APDiagnosticId(268566877, "Wire break of subordinate device 12", "Wire break of subordinate IO-Link device 12", "- Check wiring"));
            APDiagnostics.Add(new APDiagnosticId(268566878, "Wire break of subordinate device 13", "Wire break of subordinate IO-Link device 13", "- Check wiring"));
            APDiagnostics.Add(new APDiagnosticId(268566879, "Wire break of subordinate device 14", "Wire break of subordinate IO-Link device 14", "- Check wiring"));
            APDiagnostics.Add(new APDiagnosticId(268566880, "Wire break of subordinate device 15", "Wire break of subordinate IO-Link device 15", "- Check wiring"));
            // The closing block repeats the short form's final fifteen entries with the
            // two-argument constructor, so these IDs carry no explanation or remedy strings even
            // here. Together with 67174983, that makes 16 extended entries whose extra text
            // depends on what the two-argument constructor sets.
            APDiagnostics.Add(new APDiagnosticId(134318082, "Flag data invalid detected"));
            APDiagnostics.Add(new APDiagnosticId(134318083, "ParaHandler, session does not match to context->session"));
            APDiagnostics.Add(new APDiagnosticId(134318085, "Could not retrieve FullDiag"));
            APDiagnostics.Add(new APDiagnosticId(134318088, "Device inconsistent"));
            APDiagnostics.Add(new APDiagnosticId(134318089, "Device error 9"));
            APDiagnostics.Add(new APDiagnosticId(134318090, "AP module I/O size mismatch"));
            APDiagnostics.Add(new APDiagnosticId(134318091, "AP system differs from stored configuration"));
            APDiagnostics.Add(new APDiagnosticId(134318092, "AP new system configuration stored"));
            APDiagnostics.Add(new APDiagnosticId(134318093, "AP I/O cycletime reduction"));
            APDiagnostics.Add(new APDiagnosticId(134318094, "AP system state did not change"));
            APDiagnostics.Add(new APDiagnosticId(134318096, "Device error 16"));
            APDiagnostics.Add(new APDiagnosticId(134318097, "Fiber optic maintenance"));
            APDiagnostics.Add(new APDiagnosticId(134318098, "Device error 18"));
            APDiagnostics.Add(new APDiagnosticId(134318099, "Device error 19"));
            // This is the last Add of the extended form. The list now holds 259 entries, the same
            // count as the short form, and control returns to the constructor, whose early return
            // keeps this table.
            APDiagnostics.Add(new APDiagnosticId(134318335, "System diagnosis broken"));
        }

    }
}
