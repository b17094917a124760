/*
 * Turns one notification frame and its raw argument bytes into a displayable diagnostic trace row.
 * ConvertNotificationFrame first formats the frame timestamp and names the diagnosis from an ID
 * table. It then decodes the argument bytes into text lines appended to Diagnosis. Finally it maps
 * origin type, severity and notification type to labels. The fieldbus type, taken from argument
 * byte 1, decides whether these labels use IO-Link wording. Every display property raises a change
 * notification when set, so a bound view refreshes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AP_Tool.ObjectModels
{
    /// <summary>
    /// Has no fields and no behaviour beyond its empty constructor.
    /// </summary>
    public class APDiagnosticTrace
    {
        public APDiagnosticTrace()
        {

        }
    }

    public class APDiagnosticTraceEntry : ObservableObject
    {
        /// <summary>
        /// Sets up an empty row with zero numbers and empty text; DiagnosisId stays 0 and
        /// TimestampRelativePrevious stays null.
        /// </summary>
        public APDiagnosticTraceEntry()
        {
            Entry = 0;
            Severity = "";
            Type = "";
            Channels_Submodules = "";
            Timestamp = "";
            Module = 0;
            Diagnosis = "";
            Event = "";
        }
        /// <summary>
        /// Sets the row number, then fills the other fields from the frame. The return code is
        /// ignored, so after an early return of 1 the type, severity, event, module and channel
        /// fields keep their defaults.
        /// </summary>
        public APDiagnosticTraceEntry(int entry, APNotificationFrame frame, byte[] arguments, APDiagnosticIds ids = null)
        {
            Entry = entry;
            ConvertNotificationFrame(frame, arguments, ids);
        }

        private int _entry;
        public int Entry
        {
            get { return _entry; }
            set
            {
                _entry = value;
                OnPropertyChanged(nameof(Entry));
            }
        }

        private string _severity;
        public string Severity
        {
            get { return _severity; }
            set
            {
                _severity = value;
                OnPropertyChanged(nameof(Severity));
            }
        }

        private string _type;
        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                OnPropertyChanged(nameof(Type));
            }
        }
        private string _channels_submodules;
        public string Channels_Submodules
        {
            get { return _channels_submodules; }
            set
            {
                _channels_submodules = value;
                OnPropertyChanged(nameof(Channels_Submodules));
            }
        }

        private string _timestamp;
        public string Timestamp
        {
            get { return _timestamp; }
            set
            {
                _timestamp = value;
                OnPropertyChanged(nameof(Timestamp));
            }
        }

        /// <summary>
        /// Unformatted elapsed time set together with Timestamp; setting it raises no change
        /// notification.
        /// </summary>
        public TimeSpan TimestampOriginal { get; set; }

        /// <summary>
        /// ConvertNotificationFrame never sets this, so it holds only what the caller assigns.
        /// </summary>
        private string _timestamprelativeprevious;
        public string TimestampRelativePrevious
        {
            get { return _timestamprelativeprevious; }
            set
            {
                _timestamprelativeprevious = value;
                OnPropertyChanged(nameof(TimestampRelativePrevious));
            }
        }

        private ushort _module;
        public ushort Module
        {
            get { return _module; }
            set
            {
                _module = value;
                OnPropertyChanged(nameof(Module));
            }
        }

        /// <summary>
        /// Keeps the raw frame ID even when the table has no entry for it.
        /// </summary>
        private uint _diagnosis_id;
        public uint DiagnosisId
        {
            get { return _diagnosis_id; }
            set
            {
                _diagnosis_id = value;
                OnPropertyChanged(nameof(DiagnosisId));
            }
        }
        /// <summary>
        /// Starts as the diagnosis name; the decoded argument lines are then appended to it,
        /// separated by CRLF.
        /// </summary>
        private string _diagnosis;
        public string Diagnosis
        {
            get { return _diagnosis; }
            set
            {
                _diagnosis = value;
                OnPropertyChanged(nameof(Diagnosis));
            }
        }

        private string _event;
        public string Event
        {
            get { return _event; }
            set
            {
                _event = value;
                OnPropertyChanged(nameof(Event));
            }
        }

        // Parse Diagnosis

        public int ConvertNotificationFrame(APNotificationFrame frame, byte[] arguments, APDiagnosticIds ids = null)
        {
            // Holds messages from the argument parsers but is never returned. The method returns 1
            // when the third-party section header is inconsistent, before any label mapping, and 0
            // otherwise.
            String errMsg = "";
            // Without a supplied table, every call builds a new APDiagnosticIds.
            if (ids == null)
            {
                ids = new APDiagnosticIds();
            }
            IOLinkEventCodes iolecs = new IOLinkEventCodes();
            // One tick is 100 ns, so dividing by 100 means the raw timestamp counts nanoseconds;
            // for example, 1,500,000,000 becomes 15,000,000 ticks, which is 1.5 s.
            TimeSpan ts = TimeSpan.FromTicks((long)frame.Timestamp / 100);
            TimestampOriginal = ts;
            // Microseconds come from Ticks/10 mod 1000. For example, 15,023,450 ticks prints 0d
            // 00h:00m:01s:502ms:345µs.
            Timestamp = string.Format("{0}d {1:D2}h:{2:D2}m:{3:D2}s:{4:D3}ms:{5:D3}µs", ts.Days, ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds, (ts.Ticks / 10) % 1000);

            APDiagnosticId apd = null;
            // Linear search; if the table holds duplicate IDs, the first match wins.
            apd = ids.APDiagnostics.Where(e => e.ID == frame.DiagnosticId).FirstOrDefault();
            // For an ID missing from the table, the row shows "Unknown error" and keeps the raw
            // ID.
            if (apd == null)
            {
                Diagnosis = "Unknown error";
                DiagnosisId = frame.DiagnosticId;
                apd = new APDiagnosticId(frame.DiagnosticId, "Unknown diagnosis");
            }
            else
            {
                Diagnosis = apd.Name;
                DiagnosisId = apd.ID;
            }

            // These defaults hold when there are fewer than two argument bytes; a reserved
            // fieldbus type makes every label below use the non-IO-Link wording.
            FBIE_ID fieldbus_type = FBIE_ID.reserved;
            UInt16 iol_event_code = 0xFFFF;
            IOLinkEventCode iol_event = null;

            // At least two bytes are required because byte 1 holds the fieldbus type. Any
            // exception thrown inside the parse is caught and dropped, so the label mapping after
            // this block still runs.
            if (frame.ArgumentsTotalLength > 0 && arguments != null && arguments.Count() > 1)
            {
                // Read before the flag check, so the fieldbus type also steers the labels when
                // flag 0x01 is clear.
                fieldbus_type = (FBIE_ID)arguments[1];
                try
                {
                    // Flag 0x01 marks a third-party section. Byte 0 is its end index (ecp_length),
                    // byte 1 the fieldbus type, and byte 2 the byte size of the diagnosis ID,
                    // which starts at byte 3.
                    if ((frame.flags & (0x01)) == 0x01)
                    {
                        byte ecp_length = arguments[0];
                        // Each of these three checks returns 1 before the label mapping runs,
                        // leaving Type, Severity, Event and Module unset.
                        if (arguments.Length < 3)
                        {
                            // cant parse
                            errMsg = "Not enough arguments for 3rd party diagnosis.";
                            return 1;
                        }
                        // The section ends at index ecp_length, so that index must lie inside the
                        // array.
                        if (ecp_length >= arguments.Length)
                        {
                            // cant parse
                            errMsg += "Section length for 3rd party diagnosis inconsistent.";
                            return 1;
                        }
                        // The section must cover at least the fieldbus type byte and the ID-size
                        // byte.
                        if (ecp_length < 2)
                        {
                            // cant parse
                            errMsg += "Section length for 3rd party diagnosis too small.";
                            return 1;
                        }
                        Diagnosis += "\r\n  - ICP Fieldbus ID: " + ICP_Datatypes.ToFriendly_FBIE_ID(fieldbus_type) + "\r\n";
                        string diagIdHex = "0x";
                        // Reads the ID in the machine's byte order; for example, bytes 0x10, 0x18
                        // at index 3 give "0x1810" on a little-endian machine. Size 3 and unlisted
                        // sizes leave "0x" alone. Only size 2 sets iol_event_code. A read past the
                        // array end throws and is caught by the outer handler, which stops further
                        // decoding.
                        switch (arguments[2])
                        {
                            case 1:
                                diagIdHex += arguments[3].ToString("X2");
                                break;
                            case 2:
                                diagIdHex += BitConverter.ToUInt16(arguments.ToArray(), 3).ToString("X4");
                                iol_event_code = BitConverter.ToUInt16(arguments.ToArray(), 3);
                                break;
                            case 4:
                                diagIdHex += BitConverter.ToUInt32(arguments.ToArray(), 3).ToString("X8");
                                break;
                            case 8:
                                diagIdHex += BitConverter.ToUInt64(arguments.ToArray(), 3).ToString("X16");
                                break;
                            case 3:
                                break;
                        }
                        // For origin type 3 the code is looked up in the port event table,
                        // otherwise in the device table. Only a 2-byte ID sets the code, so any
                        // other size looks up 0xFFFF.
                        if ((fieldbus_type == FBIE_ID.IO_Link) || (fieldbus_type == FBIE_ID.I_Port))
                        {
                            if (frame.Origin.Type == 3)
                            {
                                iol_event = iolecs.IOLinkPortEventCodes.Where(e => e.ID == iol_event_code).FirstOrDefault();
                            }
                            else
                            {
                                iol_event = iolecs.IOLinkDeviceEventCodes.Where(e => e.ID == iol_event_code).FirstOrDefault();
                            }
                            if (iol_event == null)
                            {
                                Diagnosis += "  - IO-Link Event: Unknown error/Reserved (" + diagIdHex + ")";
                            }
                            else
                            {
                                Diagnosis += "  - IO-Link Event: " + iol_event.Description + " (" + diagIdHex + ")";
                            }
                        }
                        else
                        {
                            Diagnosis += "  - Fieldbus Diagnosis ID: " + diagIdHex;
                        }


                        try
                        {
                            // This inner try keeps a failure in the section's extra bytes from
                            // skipping the ICP argument parse that follows.
                            List<AP_ICP_Argument> ap_arguments = new List<AP_ICP_Argument>();
                            // we're skipping the diagnosis id in the arguments....
                            byte[] args = arguments.Skip(3 + arguments[2]).Take(ecp_length - (2 + arguments[2])).ToArray();
                            // Flag 0x40 selects typed parsing; when the flag is clear or parsing
                            // fails, the same range is shown as raw hex instead.
                            if ((frame.flags & (0x40)) != 0)
                            {
                                if (ICP_Arguments.ParseAPArguments(args, out ap_arguments, out errMsg) == 0)
                                {
                                    if (ap_arguments != null && ap_arguments.Count > 0)
                                    {
                                        Diagnosis += "\r\n  - Additional Arguments:";
                                        int i = 0;
                                        foreach (AP_ICP_Argument arg in ap_arguments)
                                        {
                                            string humanValue = "";
                                            string humanDatatype = "";
                                            ICP_Datatypes.ICP_Datatype_2_String(arg.value, arg.datatype_id, out humanValue, out humanDatatype);
                                            // Each argument becomes one line with its index,
                                            // datatype name and value, counted from 0.
                                            Diagnosis += "\r\n    - Arg " + i.ToString() + " [" + humanDatatype + "]: " + humanValue;
                                            i++;
                                        }

                                    }
                                }
                                else
                                {
                                    string others = "";
                                    // Dumps index 3+size through ecp_length, capped at the array
                                    // end. For example, bytes 0x01 and 0x02 give "0x01;0x02;", and
                                    // the trailing semicolon is then trimmed.
                                    for (int i = 3 + arguments[2]; i < Math.Min(arguments.Length, ecp_length + 1); i++)
                                    {
                                        others += "0x" + arguments[i].ToString("X2") + ";";
                                    }
                                    if (others != "")
                                    {
                                        Diagnosis += "\r\n  - Additional Arguments (Non-ICP): [" + others.TrimEnd(new char[] { ';' }) + "]";
                                    }

                                }
                            }
                            else
                            {
                                // Produces the same raw dump as the failed-parse branch above.
                                string others = "";
                                for (int i = 3 + arguments[2]; i < Math.Min(arguments.Length, ecp_length + 1); i++)
                                {
                                    others += "0x" + arguments[i].ToString("X2") + ";";
                                }
                                if (others != "")
                                {
                                    Diagnosis += "\r\n  - Additional Arguments (Non-ICP): [" + others.TrimEnd(new char[] { ';' }) + "]";
                                }

                            }

                        }
                        catch
                        {

                        }
                        // ICP arguments follow the third-party section and start at index
                        // ecp_length+1.
                        List<ICP_Argument> icp_arguments = new List<ICP_Argument>();
                        if ((frame.flags & (0x40)) != 0)
                        {
                            // we're parsing ICP arguments from behind after the ecp
                            byte[] icpargs = arguments.Skip(ecp_length + 1).Take((int)frame.ArgumentsTotalLength - (ecp_length + 1)).ToArray();
                            if (ICP_Arguments.ParseICPArguments(icpargs, out icp_arguments, out errMsg) == 0)
                            {
                                if (icp_arguments != null && icp_arguments.Count > 0)
                                {
                                    Diagnosis += "\r\n  - ICP Arguments:";
                                    int i = 0;
                                    foreach (ICP_Argument arg in icp_arguments)
                                    {
                                        string humanValue = "";
                                        string humanDatatype = "";
                                        ICP_Datatypes.ICP_Datatype_2_String(arg.value, arg.datatype_id, out humanValue, out humanDatatype);
                                        Diagnosis += "\r\n    - Arg " + i.ToString() + " [" + humanDatatype + "]: " + humanValue;
                                        i++;
                                    }

                                }
                            }
                            else
                            {
                                string others = "";
                                // Dumps only when bytes remain after the section, and runs to the
                                // array end rather than to ArgumentsTotalLength.
                                if (ecp_length + 1 < arguments.Length)
                                {
                                    for (int i = ecp_length + 1; i < arguments.Length; i++)
                                    {
                                        others += "0x" + arguments[i].ToString("X2") + ";";
                                    }
                                    if (others != "")
                                    {
                                        Diagnosis += "\r\n  - Non-ICP Arguments: [" + others.TrimEnd(new char[] { ';' }) + "]";
                                    }
                                }
                            }
                        }
                        else
                        {
                            string others = "";
                            if (ecp_length + 1 < arguments.Length)
                            {
                                for (int i = ecp_length + 1; i < arguments.Length; i++)
                                {
                                    others += "0x" + arguments[i].ToString("X2") + ";";
                                }
                                if (others != "")
                                {
                                    Diagnosis += "\r\n  - Arguments: [" + others.TrimEnd(new char[] { ';' }) + "]";
                                }
                            }
                        }

                    }
                    else
                    {
                        // Without a third-party section, the whole argument array, bytes 0 and 1
                        // included, is parsed as ICP arguments or dumped as hex.
                        List<ICP_Argument> icp_arguments = new List<ICP_Argument>();
                        //parse top down as ICP
                        if ((frame.flags & (0x40)) != 0)
                        {
                            if (ICP_Arguments.ParseICPArguments(arguments, out icp_arguments, out errMsg) == 0)
                            {
                                if (icp_arguments != null && icp_arguments.Count > 0)
                                {
                                    Diagnosis += "\r\n  - ICP Arguments:";
                                    int i = 0;
                                    foreach (ICP_Argument arg in icp_arguments)
                                    {
                                        string humanValue = "";
                                        string humanDatatype = "";
                                        ICP_Datatypes.ICP_Datatype_2_String(arg.value, arg.datatype_id, out humanValue, out humanDatatype);
                                        Diagnosis += "\r\n    - Arg " + i.ToString() + " [" + humanDatatype + "]: " + humanValue;
                                        i++;
                                    }

                                }
                            }
                            else
                            {
                                errMsg += "Parsing of ICP Arguments failed. Inconsistent argument length during parsing of arguments.";
                                string others = "";
                                for (int i = 0; i < arguments.Length; i++)
                                {
                                    others += "0x" + arguments[i].ToString("X2") + ";";
                                }
                                if (others != "")
                                {
                                    Diagnosis += "\r\n  - Non-ICP Arguments: [" + others.TrimEnd(new char[] { ';' }) + "]";
                                }

                            }
                        }
                        else
                        {
                            string others = "";
                            for (int i = 0; i < arguments.Length; i++)
                            {
                                others += "0x" + arguments[i].ToString("X2") + ";";
                            }
                            if (others != "")
                            {
                                Diagnosis += "\r\n  - Arguments: [" + others.TrimEnd(new char[] { ';' }) + "]";
                            }

                        }
                    }

                }
                catch (Exception e)
                {

                }
            }
            // Runs whenever no early return happened, even after a caught exception.
            Module = frame.Origin.Module;
            // Origin types 3 to 6 add a submodule or channel number. For IO-Link or I-Port frames,
            // type 3 reads as the local master and types 4 and 5 as the remote device.
            switch (frame.Origin.Type)
            {
                case 0x00:
                    Type = "Unused";
                    Channels_Submodules = "-";
                    break;
                case 0x01:
                    Type = "System";
                    Channels_Submodules = "-";
                    break;
                case 0x02:
                    Type = "Module";
                    Channels_Submodules = "-";
                    break;
                case 0x03:
                    if ((fieldbus_type == FBIE_ID.IO_Link) || (fieldbus_type == FBIE_ID.I_Port))
                    {
                        Type = "Master (LOCAL)";
                    }
                    else
                    {
                        Type = "Submodule";
                    }
                    Channels_Submodules = frame.Origin.SubModule.ToString();
                    break;
                case 0x04:
                    if ((fieldbus_type == FBIE_ID.IO_Link) || (fieldbus_type == FBIE_ID.I_Port))
                    {
                        Type = "Device (REMOTE)";
                    }
                    else
                    {
                        Type = "Channel In";
                    }
                    Channels_Submodules = frame.Origin.Channel.ToString();
                    break;
                case 0x05:
                    if ((fieldbus_type == FBIE_ID.IO_Link) || (fieldbus_type == FBIE_ID.I_Port))
                    {
                        Type = "Device (REMOTE)";
                    }
                    else
                    {
                        Type = "Channel Out";
                    }
                    Channels_Submodules = frame.Origin.Channel.ToString();
                    break;
                case 0x06:
                    Type = "Channel In/Out";
                    Channels_Submodules = frame.Origin.Channel.ToString();
                    break;
                default:
                    Type = "Unknown";
                    Channels_Submodules = "-";
                    break;
            }
            // The high bit is ignored, so 0x84 and 0x04 both give Warning; only 0x01 and 0x81
            // change wording for IO-Link.
            switch (frame.severity)
            {
                case 0x01:
                case 0x81:
                    if ((fieldbus_type == FBIE_ID.IO_Link) || (fieldbus_type == FBIE_ID.I_Port))
                    {
                        Severity = "Notification";
                    }
                    else
                    {
                        Severity = "Info";
                    }
                    break;
                case 0x02:
                case 0x82:
                    Severity = "Maintenance";
                    break;
                case 0x04:
                case 0x84:
                    Severity = "Warning";
                    break;
                case 0x08:
                case 0x88:
                    Severity = "Error";
                    break;
                default:
                    Severity = "Unknown severity";
                    break;
            }
            // Types 0, 1 and 2 read as Inform, Raise and Resolve, or for IO-Link as single shot,
            // appears and disappears.
            switch (frame.NotificationType)
            {
                case 0:
                    if ((fieldbus_type == FBIE_ID.IO_Link) || (fieldbus_type == FBIE_ID.I_Port))
                    {
                        Event = "Event single shot";
                    }
                    else
                    {
                        Event = "Inform";
                    }
                    break;
                case 1:
                    if ((fieldbus_type == FBIE_ID.IO_Link) || (fieldbus_type == FBIE_ID.I_Port))
                    {
                        Event = "Event appears";
                    }
                    else
                    {
                        Event = "Raise";
                    }
                    break;
                case 2:
                    if ((fieldbus_type == FBIE_ID.IO_Link) || (fieldbus_type == FBIE_ID.I_Port))
                    {
                        Event = "Event disappears";
                    }
                    else
                    {
                        Event = "Resolve";
                    }
                    break;
                default:
                    Event = "Unknown";
                    break;
            }

            return 0;
        }
    }
}
