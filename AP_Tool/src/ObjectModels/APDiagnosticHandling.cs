/*
 * Decodes a raw diagnostic byte frame into an APDiagnosticFrame, and turns that frame into
 * readable text. ReadDiagnosticFrame reads a 12-byte header and then, depending on the version
 * byte, a run of version 0 or version 1 entries into one of the frame's two entry lists.
 * ConvertDiagnosticFrameToText walks the list that matches the frame's version. For each entry it
 * labels the severity, looks the ID up in an APDiagnosticIds catalog and describes the module,
 * submodules or channels it applies to. Version 1 entries can carry argument bytes, which are
 * decoded as a fieldbus code section, an IO-Link event or ICP key-value arguments, with a hex dump
 * as fallback. Both methods report through an integer result and a msg out parameter: 0 for
 * success, 1 for rejected input, and 10 (reader only) for a caught exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AP_Tool.ObjectModels
{
    /// <summary>
    /// Provides functions to convert the new diagnostics buld from Connect to Tool specific content.
    /// </summary>
    public static class APDiagnosticHandling
    {
        #region read and write functions

        /// <summary>
        /// Reads a bytes array and creates diagnostic frame.
        /// </summary>
        /// <param name="bytes">The bytes to read.</param>
        /// <param name="frame">The generated diagnostics frame.</param>
        /// <param name="msg">Processing message.</param>
        /// <returns>Success flag</returns>
        public static int ReadDiagnosticFrame(byte[] bytes, out APDiagnosticFrame frame, out string msg)
        {
            // position and length are 16-bit, so offsets into the frame are counted as UInt16.
            // length is the payload size declared in the header, and it does not include the 12
            // header bytes.
            UInt16 position = 0;
            UInt16 length = 0;
            // The frame and both entry lists are created before any check. The caller therefore
            // always gets a non-null frame, which is empty or partly filled on the error returns.
            frame = new APDiagnosticFrame();
            frame.DiagnosticEntries = new List<APDiagnosticEntry>();
            frame.DiagnosticEntries_v1 = new List<APDiagnosticEntry_v1>();
            msg = "";

            try
            {
                // This sits inside the try, so a null array, which makes Count throw
                // ArgumentNullException, comes back as return 10 instead of escaping.
                if (bytes.Count() < 12)
                {
                    msg = "Invalid frame. At least 12 bytes have to be provided.";
                    return 1;
                }
                else if (bytes.Count() == 12)
                {
                    // Header layout: byte 0 is the version, byte 1 the timestamp quality, bytes
                    // 2-9 a UInt64 timestamp and bytes 10-11 the UInt16 payload length. Multi-byte
                    // values use the host byte order, as BitConverter reads them. A header-only
                    // frame returns 0 with both entry lists empty.
                    frame.Version = bytes[0];
                    frame.TimestampQuality = bytes[1];
                    frame.Timestamp = BitConverter.ToUInt64(bytes, 2);
                    length = BitConverter.ToUInt16(bytes, 10);
                    return 0;
                }
                else
                {
                    frame.Version = bytes[0];
                    frame.TimestampQuality = bytes[1];
                    frame.Timestamp = BitConverter.ToUInt64(bytes, 2);
                    length = BitConverter.ToUInt16(bytes, 10);
                    // Entries start right after the header. position stays an absolute index into
                    // bytes, not an offset into the payload.
                    position = 12;

                    // Only versions 0 and 1 are decoded. Any other version leaves both lists empty
                    // and still returns 0.
                    if (frame.Version == 0)
                    {
                        // position - 12 is the number of payload bytes consumed so far. The check
                        // runs only before each entry, so the last entry is read in full even if
                        // it runs past the declared length. A read past the end of the array
                        // throws and ends in return 10.
                        while (length > (position - 12))
                        {
                            // A version 0 entry is a 4-byte ID, a status byte and a module flag
                            // byte, followed by three UInt16-counted lists of UInt16 values
                            // (submodules, input channels, output channels). The fixed part is 12
                            // bytes, so one submodule and no channels take 4+1+1+2+2+2+2 = 14
                            // bytes.
                            APDiagnosticEntry entry = new APDiagnosticEntry();
                            entry.ID = BitConverter.ToUInt32(bytes, position);
                            position += 4;
                            entry.Status = bytes[position];
                            position += 1;
                            // ToBoolean reads one byte and gives true for any non-zero value.
                            entry.ModuleDiagnostic = BitConverter.ToBoolean(bytes, position);
                            position += 1;

                            entry.SubmoduleCount = BitConverter.ToUInt16(bytes, position);
                            position += 2;
                            entry.Submodules = new List<UInt16>();
                            for (int i = 0; i < entry.SubmoduleCount; i++)
                            {
                                entry.Submodules.Add(BitConverter.ToUInt16(bytes, position));
                                position += 2;
                            }

                            entry.InputChannelCount = BitConverter.ToUInt16(bytes, position);
                            position += 2;
                            entry.InputChannels = new List<UInt16>();
                            for (int i = 0; i < entry.InputChannelCount; i++)
                            {
                                entry.InputChannels.Add(BitConverter.ToUInt16(bytes, position));
                                position += 2;
                            }

                            entry.OutputChannelCount = BitConverter.ToUInt16(bytes, position);
                            position += 2;
                            entry.OutputChannels = new List<UInt16>();
                            for (int i = 0; i < entry.OutputChannelCount; i++)
                            {
                                entry.OutputChannels.Add(BitConverter.ToUInt16(bytes, position));
                                position += 2;
                            }

                            // The entry is added only after all its fields are read. An exception
                            // part-way through therefore leaves no half-built entry in the list.
                            frame.DiagnosticEntries.Add(entry);
                        }
                    }
                    else if (frame.Version == 1)
                    {
                        while (length > (position - 12))
                        {
                            // A version 1 entry is laid out like version 0 but adds a flags byte
                            // after the status and a UInt16-counted run of raw argument bytes
                            // before the module flag. Its fixed part is 4+1+1+2+1+2+2+2 = 15
                            // bytes.
                            APDiagnosticEntry_v1 entry = new APDiagnosticEntry_v1();
                            entry.ID = BitConverter.ToUInt32(bytes, position);
                            position += 4;
                            entry.Status = bytes[position];
                            position += 1;
                            entry.Flags = bytes[position];
                            position += 1;

                            // Arguments are kept as raw bytes here. Their layout depends on bits
                            // 0x01 and 0x40 of Flags and is decoded only by
                            // ConvertDiagnosticFrameToText.
                            entry.ArgumentsCount = BitConverter.ToUInt16(bytes, position);
                            position += 2;
                            entry.Arguments = new List<byte>();
                            for (int i = 0; i < entry.ArgumentsCount; i++)
                            {
                                entry.Arguments.Add(bytes[position]);
                                position += 1;
                            }

                            entry.ModuleDiagnostic = BitConverter.ToBoolean(bytes, position);
                            position += 1;

                            entry.SubmoduleCount = BitConverter.ToUInt16(bytes, position);
                            position += 2;
                            entry.Submodules = new List<UInt16>();
                            for (int i = 0; i < entry.SubmoduleCount; i++)
                            {
                                entry.Submodules.Add(BitConverter.ToUInt16(bytes, position));
                                position += 2;
                            }

                            entry.InputChannelCount = BitConverter.ToUInt16(bytes, position);
                            position += 2;
                            entry.InputChannels = new List<UInt16>();
                            for (int i = 0; i < entry.InputChannelCount; i++)
                            {
                                entry.InputChannels.Add(BitConverter.ToUInt16(bytes, position));
                                position += 2;
                            }

                            entry.OutputChannelCount = BitConverter.ToUInt16(bytes, position);
                            position += 2;
                            entry.OutputChannels = new List<UInt16>();
                            for (int i = 0; i < entry.OutputChannelCount; i++)
                            {
                                entry.OutputChannels.Add(BitConverter.ToUInt16(bytes, position));
                                position += 2;
                            }

                            frame.DiagnosticEntries_v1.Add(entry);
                        }
                    }
                }

                // Reached alike for decoded versions 0 and 1 and for unknown versions.
                return 0;
            }
            catch (Exception ex)
            {
                // Any out-of-range read or other exception ends the parse with code 10. Entries
                // already added stay in the frame.
                msg = "Exception occured: " + ex.Message;
                return 10;
            }
        }

        /// <summary>
        /// Convert a previously read diagnostics frame into human readable text.
        /// </summary>
        /// <param name="frame">The diagnostics frame.</param>
        /// <param name="text">The generated text.</param>
        /// <param name="seperated_text">The device/submodule/channel seperated text.</param>
        /// <param name="guidelines_text">Troubleshooting guidelines based on diagnosis IDs.</param>
        /// <param name="msg">Processing message.</param>
        /// <param name="ids">Diagnosis IDs (Optional).</param>
        /// <returns>Success flag</returns>
        public static int ConvertDiagnosticFrameToText(APDiagnosticFrame frame, out string text, out List<KeyValuePair<UInt16, string>> seperated_text, out string guidelines_text, out string msg, APDiagnosticIds ids = null)
        {
            guidelines_text = "";
            seperated_text = new List<KeyValuePair<UInt16, string>>();
            msg = "";

            // Without a supplied catalog, a new APDiagnosticIds is built and APDiagnosticIdsExt is
            // called on it before any lookup. Passing ids in avoids rebuilding the catalog on
            // every call.
            if (ids == null)
            {
                ids = new APDiagnosticIds();
                ids.APDiagnosticIdsExt();
            }

            // The IO-Link tables are consulted only for version 1 entries whose fieldbus ID is
            // IO_Link or I_Port.
            IOLinkEventCodes iol_evcs = new IOLinkEventCodes();
            APDiagnosticId did = null;

            text = "";
            string diag_text = "";
            string diag_text_name = "";
            string diag_text_level = "";
            string diag_text_arg = "";

            // Version 0 entries contribute only to text, so seperated_text stays empty for them. A
            // version other than 0 or 1 gives empty texts and still returns 0.
            if (frame.Version == 0)
            {
                foreach (APDiagnosticEntry entry in frame.DiagnosticEntries)
                {
                    diag_text = "";

                    // Each level is accepted with or without bit 0x80 set (129 = 0x80 + 1, 130 =
                    // 0x80 + 2, and so on). Any other value, including combined levels such as 3,
                    // becomes Unknown Severity.
                    if (entry.Status == 1 || entry.Status == 129)
                    {
                        diag_text_level = "Info";
                    }
                    else if (entry.Status == 2 || entry.Status == 130)
                    {
                        diag_text_level = "Maintenance";
                    }
                    else if (entry.Status == 4 || entry.Status == 132)
                    {
                        diag_text_level = "Warning";
                    }
                    else if (entry.Status == 8 || entry.Status == 136)
                    {
                        diag_text_level = "Error";
                    }
                    else
                    {
                        diag_text_level = "Unknown Severity";
                    }

                    // The first catalog entry with a matching ID wins. The ID is appended as eight
                    // hex digits, so ID 16 shows as (0x00000010).
                    did = ids.APDiagnostics.Where(e => e.ID == entry.ID).FirstOrDefault();

                    if (did == null)
                    {
                        diag_text_name = "Unknown Error (0x" + entry.ID.ToString("X8") + ")";
                    }
                    else
                    {
                        diag_text_name = did.Name + " (0x" + did.ID.ToString("X8") + ")";
                        // Every recognised entry appends its guideline line, so an ID that occurs
                        // twice adds its guideline twice.
                        guidelines_text += did.Guideline + "\n";
                    }

                    // Only one location is reported, in the priority order module, submodules,
                    // input channels, output channels. An entry with none of these adds no text at
                    // all.
                    if (entry.ModuleDiagnostic)
                    {
                        diag_text += diag_text_level + " (M): " + diag_text_name + "\r\n";
                    }
                    else if (entry.SubmoduleCount > 0)
                    {
                        string subms = "";
						foreach (ushort sm in entry.Submodules)
                        {
                            subms += sm.ToString() + ";";
						}
                        // In version 0 the list keeps its trailing separator: submodules 1 and 2
                        // give [1;2;].
                        diag_text += diag_text_level + " (SM): " + diag_text_name + " [" + subms + "]" + "\r\n";
					}
                    else if (entry.InputChannelCount > 0)
                    {
                        string chs = "";
                        foreach (ushort ch in entry.InputChannels)
                        {
                            chs += ch.ToString() + ";";
                        }
                        diag_text += diag_text_level + " (ICh): " + diag_text_name + " [" + chs + "]" + "\r\n";
                    }
                    else if (entry.OutputChannelCount > 0)
                    {
                        string chs = "";
                        foreach (ushort ch in entry.OutputChannels)
                        {
                            chs += ch.ToString() + ";";
                        }
                        diag_text += diag_text_level + " (OCh): " + diag_text_name + " [" + chs + "]" + "\r\n";
                    }

                    text += diag_text;
                }
            }
            else if (frame.Version == 1)
            {
                foreach (APDiagnosticEntry_v1 entry in frame.DiagnosticEntries_v1)
                {
                    diag_text = "";

                    if (entry.Status == 1 || entry.Status == 129)
                    {
                        // This single ID is labelled Notification instead of Info. Every other ID
                        // with an info status stays Info.
                        if (entry.ID == 134873352) //Located old Event code in new event code nodes.
                        {
                            diag_text_level = "Notification";
                        }
                        else
                        {
                            diag_text_level = "Info";
                        }
                    }
                    else if (entry.Status == 2 || entry.Status == 130)
                    {
                        diag_text_level = "Maintenance";
                    }
                    else if (entry.Status == 4 || entry.Status == 132)
                    {
                        diag_text_level = "Warning";
                    }
                    else if (entry.Status == 8 || entry.Status == 136)
                    {
                        diag_text_level = "Error";
                    }
                    else
                    {
                        diag_text_level = "Unknown Severity";
                    }

                    did = ids.APDiagnostics.Where(e => e.ID == entry.ID).FirstOrDefault();

                    if (did == null)
                    {
                        diag_text_name = "Unknown Error (0x" + entry.ID.ToString("X8") + ")";
                    }
                    else
                    {
                        diag_text_name = did.Name + " (0x" + did.ID.ToString("X8") + ")";
                        guidelines_text += did.Guideline + "\n";
                    }

                    // Entries with argument bytes get an ICP heading, detail lines and
                    // per-location copies in seperated_text. Entries without arguments fall
                    // through to the plain location branches further down.
                    if (entry.ArgumentsCount > 0)
                    {
                        // fb_id stays reserved unless the 0x01 section is read, and fb_id later
                        // decides the origin labels. iol_event_code stays 65535 unless the code is
                        // two bytes wide.
                        FBIE_ID fb_id = FBIE_ID.reserved;
                        UInt16 iol_event_code = 65535;
                        IOLinkEventCode iol_ev = null;

                        // The heading includes M/ when the module flag is set, for example Warning
                        // (M/ICP): Name (0x00000010).
                        diag_text += diag_text_level + " (" + (entry.ModuleDiagnostic ? "M/" : "") + "ICP): " + diag_text_name + "\r\n";

                        try
                        {
                            // Flag bit 0x01 marks a leading section laid out as [len, fieldbus ID,
                            // code width, code bytes..., extra bytes...], where len counts the
                            // bytes after itself. Bytes after index len are ICP arguments.
                            if ((entry.Flags & 0x01) == 0x01)
                            {
                                // The section occupies indices 0 to len. It must lie inside the
                                // list and leave room for at least the fieldbus ID and the width
                                // byte.
                                byte len = entry.Arguments[0];
                                // These three checks return 1 from the whole conversion. The
                                // current entry and all later ones are dropped, text keeps only
                                // the earlier entries without trimming, and seperated_text keeps
                                // what was already added.
                                if (entry.Arguments.Count < 3)
                                {
                                    msg += "Not enough arguments for 3rd party diagnosis.";
                                    return 1;
                                }
                                else if (len >= entry.Arguments.Count)
                                {
                                    msg += "Section length for 3rd party diagnosis inconsistent.";
                                    return 1;
                                }
                                else if (len < 2)
                                {
                                    msg += "Section length for 3rd party diagnosis too small.";
                                    return 1;
                                }

                                // The cast to FBIE_ID keeps any byte value, listed or not.
                                // ToFriendly_FBIE_ID turns it into the label text.
                                fb_id = (FBIE_ID)entry.Arguments[1];

                                diag_text += "  - ICP Fieldbus ID: " + ICP_Datatypes.ToFriendly_FBIE_ID(fb_id) + "\r\n";

                                string code = "0x";
                                // Arguments[2] is the code width in bytes, and the code is read
                                // from index 3 in host byte order. For example, on a little-endian
                                // host the bytes 0x10 0x18 with width 2 give 0x1810. Width 3 or
                                // any unlisted width leaves code as a bare 0x. A code that runs
                                // past the list throws and is caught by the outer handler.
                                switch (entry.Arguments[2])
                                {
                                    case 1: //eff_bytes == 1
                                        code += entry.Arguments[3].ToString("X2");
                                        break;
                                    case 2: //eff_bytes == 2
                                        code += BitConverter.ToUInt16(entry.Arguments.ToArray(), 3).ToString("X4");
                                        // Only the two-byte case supplies the value used for the
                                        // IO-Link lookup.
                                        iol_event_code = BitConverter.ToUInt16(entry.Arguments.ToArray(), 3);
                                        break;
                                    case 4: //eff_bytes == 4
                                        code += BitConverter.ToUInt32(entry.Arguments.ToArray(), 3).ToString("X8");
                                        break;
                                    case 8: //eff_bytes == 8
                                        code += BitConverter.ToUInt64(entry.Arguments.ToArray(), 3).ToString("X16");
                                        break;
                                    case 3: //eff_bytes == 3
                                    default:
                                        break;
                                }

                                if (fb_id == FBIE_ID.IO_Link || fb_id == FBIE_ID.I_Port)
                                {
                                    // Entries located on submodules are looked up in the port
                                    // event table, and all other entries in the device event
                                    // table.
                                    if(entry.SubmoduleCount > 0) //PORT CODES
                                    {
                                        iol_ev = iol_evcs.IOLinkPortEventCodes.Where(e => e.ID == iol_event_code).FirstOrDefault();
                                    }
                                    else //DEVICE CODES
                                    {
                                        iol_ev = iol_evcs.IOLinkDeviceEventCodes.Where(e => e.ID == iol_event_code).FirstOrDefault();
                                    }

                                    // A code missing from the chosen table is shown as
                                    // unknown/reserved with the raw code. This includes the
                                    // default 65535 used when the code was not two bytes wide.
                                    if (iol_ev == null)
                                    {
                                        diag_text += "  - IO-Link Event: Unknown error/Reserved (" + code + ")" + "\r\n";
                                    }
                                    else
                                    {
                                        diag_text += "  - IO-Link Event: " + iol_ev.Description + " (" + code + ")" + "\r\n";
                                    }
                                }
                                else
                                {
                                    diag_text += "  - " + ICP_Datatypes.ToFriendly_FBIE_ID(fb_id) + " Diagnosis ID: " + code + "\r\n";
                                }

                                // Failures while decoding the extra and trailing bytes are
                                // swallowed by this try. The entry keeps the lines built so far,
                                // and no message is added.
                                try
                                {
                                    // Flag bit 0x40 marks the bytes as a key-value list. The extra
                                    // bytes inside the section run from index 3 + width through
                                    // index len. For example, len 8 with width 2 skips 5 bytes and
                                    // takes 4, which are indices 5 to 8.
                                    if ((entry.Flags & 0x40) != 0)
                                    {
                                        //list of key values
                                        List<AP_ICP_Argument> args = new List<AP_ICP_Argument>();
                                        // Because msg is passed as out, this parse replaces any
                                        // message gathered so far. A non-zero result falls back to
                                        // a hex dump of the same bytes.
                                        if (ICP_Arguments.ParseAPArguments(entry.Arguments.Skip(3 + entry.Arguments[2]).Take(len - (2 + entry.Arguments[2])).ToArray(), out args, out msg) == 0)
                                        {
                                            if (args != null && args.Count > 0)
                                            {
                                                diag_text += "  - Additional Arguments (ICP):\r\n";

                                                int arg_counter = 0;
                                                foreach (AP_ICP_Argument arg in args)
                                                {
                                                    string arg_str = "";
                                                    string arg_type = "";
                                                    // ICP_Datatype_2_String fills in both the value text
                                                    // and the type name shown in the line.
                                                    ICP_Datatypes.ICP_Datatype_2_String(arg.value, arg.datatype_id, out arg_str, out arg_type);
                                                    diag_text += "    - Arg " + arg_counter.ToString() + " [" + arg_type + "]" + ": " + arg_str + "\r\n";
                                                    arg_counter += 1;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            string data_str = "";
                                            for (int x = 3 + entry.Arguments[2]; x < Math.Min(entry.Arguments.Count, len + 1); x++)
                                            {
                                                data_str += "0x" + entry.Arguments[x].ToString("X2") + ";";
                                            }
                                            if (data_str != "")
                                                diag_text += "  - Additional Arguments (Non-ICP): [" + data_str.TrimEnd(';') + "]\r\n";
                                        }
                                    }
                                    else
                                    {
                                        string data_str = "";
                                        for (int x = 3 + entry.Arguments[2]; x < Math.Min(entry.Arguments.Count, len + 1); x++)
                                        {
                                            data_str += "0x" + entry.Arguments[x].ToString("X2") + ";";
                                        }
                                        if (data_str != "")
                                            diag_text += "  - Additional Arguments (Non-ICP): [" + data_str.TrimEnd(';') + "]\r\n";
                                    }

                                    // Bytes after the section, from index len + 1 on, are handled
                                    // the same way: parsed as ICP arguments under flag 0x40, or
                                    // dumped as hex otherwise, under their own heading.
                                    if ((entry.Flags & 0x40) != 0)
                                    {
                                        //list of key values
                                        List<ICP_Argument> args = new List<ICP_Argument>();
                                        // The count to take uses ArgumentsCount, which equals
                                        // Arguments.Count for frames built by ReadDiagnosticFrame.
                                        if (ICP_Arguments.ParseICPArguments(entry.Arguments.Skip(len + 1).Take(entry.ArgumentsCount - (len + 1)).ToArray(), out args, out msg) == 0)
                                        {
                                            if (args != null && args.Count > 0)
                                            {
                                                diag_text += "  - ICP Arguments:\r\n";

                                                int arg_counter = 0;
                                                foreach (ICP_Argument arg in args)
                                                {
                                                    string arg_str = "";
                                                    string arg_type = "";
                                                    ICP_Datatypes.ICP_Datatype_2_String(arg.value, arg.datatype_id, out arg_str, out arg_type);
                                                    diag_text += "    - Arg " + arg_counter.ToString() + " [" + arg_type + "]" + ": " + arg_str + "\r\n";
                                                    arg_counter += 1;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            string data_str = "";
                                            if ((len + 1) < entry.Arguments.Count)
                                            {
                                                for (int x = len + 1; x < entry.Arguments.Count; x++)
                                                {
                                                    data_str += "0x" + entry.Arguments[x].ToString("X2") + ";";
                                                }
                                            }
                                            if (data_str != "")
                                                diag_text += "  - ICP Arguments (Non-ICP): [" + data_str.TrimEnd(';') + "]\r\n";
                                        }
                                    }
                                    else
                                    {
                                        string data_str = "";
                                        if ((len + 1) < entry.Arguments.Count)
                                        {
                                            for (int x = len + 1; x < entry.Arguments.Count; x++)
                                            {
                                                data_str += "0x" + entry.Arguments[x].ToString("X2") + ";";
                                            }
                                        }
                                        if (data_str != "")
                                            diag_text += "  - Arguments: [" + data_str.TrimEnd(';') + "]\r\n";
                                    }
                                }
                                catch
                                {
                                    //Failed to parse ICP diagnosis... invalid data format.
                                }
                            }
                            else
                            {
                                // Without the 0x01 section, all argument bytes form one block.
                                // They are parsed as ICP arguments when bit 0x40 is set and dumped
                                // as hex otherwise.
                                List<ICP_Argument> args = new List<ICP_Argument>();
                                string data_str = "";
                                if ((entry.Flags & 0x40) != 0)
                                {
                                    // This call also replaces msg with the parser's message.
                                    if (ICP_Arguments.ParseICPArguments(entry.Arguments.ToArray(), out args, out msg) == 0)
                                    {
                                        if (args != null && args.Count > 0)
                                        {
                                            diag_text += "  - ICP Arguments:\r\n";

                                            int arg_counter = 0;
                                            foreach (ICP_Argument arg in args)
                                            {
                                                string arg_str = "";
                                                string arg_type = "";
                                                ICP_Datatypes.ICP_Datatype_2_String(arg.value, arg.datatype_id, out arg_str, out arg_type);
                                                diag_text += "    - Arg " + arg_counter.ToString() + " [" + arg_type + "]" + ": " + arg_str + "\r\n";
                                                arg_counter += 1;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        data_str = "";
                                        for (int x = 0; x < entry.Arguments.Count; x++)
                                        {
                                            data_str += "0x" + entry.Arguments[x].ToString("X2") + ";";
                                        }
                                        if (data_str != "")
                                            diag_text += "  - Non-ICP Arguments: [" + data_str.TrimEnd(';') + "]\r\n";
                                    }
                                }
                                else
                                {
                                    data_str = "";
                                    for (int x = 0; x < entry.Arguments.Count; x++)
                                    {
                                        data_str += "0x" + entry.Arguments[x].ToString("X2") + ";";
                                    }

                                    if (data_str != "")
                                        diag_text += "  - Arguments: [" + data_str.TrimEnd(';') + "]\r\n";
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            // Failures in the section decoding, such as a code running past the
                            // list, append this message. The entry is still emitted with the text
                            // built so far.
                            msg += "Failed to convert ICP diagnosis: "+ ex.Message;
                        }

                        // seperated_text keys are 0 for a module entry and the location number + 1
                        // otherwise, so submodule 0 becomes key 1 and key 0 is left for
                        // module-level entries. Each copy holds the heading, the detail lines and
                        // an origin line without a trailing line break. It is taken before the
                        // location list line is added to diag_text.
                        if (entry.ModuleDiagnostic)
                        {
                            // A module entry adds no location line, and its submodule and channel
                            // lists are not reported.
                            seperated_text.Add(new KeyValuePair<ushort, string>(0, diag_text));
                        }
                        else if (entry.SubmoduleCount > 0)
                        {
                            string subms = "";
                            foreach (ushort sm in entry.Submodules)
                            {
                                if (fb_id == FBIE_ID.IO_Link || fb_id == FBIE_ID.I_Port)
                                {
                                    // For IO_Link and I_Port, submodules are labelled as local
                                    // master ports and channels as remote device ports. When no
                                    // 0x01 section was read, fb_id is reserved, so such entries
                                    // get the plain labels.
                                    seperated_text.Add(new KeyValuePair<ushort, string>((ushort)(sm + 1), diag_text + "  - Origin: Master (LOCAL)"));
                                }
                                else
                                {
                                    seperated_text.Add(new KeyValuePair<ushort, string>((ushort)(sm + 1), diag_text + "  - Origin: Submodule"));
                                }
                                subms += sm.ToString() + ";";
                            }

                            if (fb_id == FBIE_ID.IO_Link || fb_id == FBIE_ID.I_Port)
                            {
                                diag_text += "  - Ports (LOCAL): [" + subms.TrimEnd(';') + "]\r\n";
                            }
                            else
                            {
                                diag_text += "  - Submodules: [" + subms.TrimEnd(';') + "]\r\n";
                            }
                        }
                        else if (entry.InputChannelCount > 0)
                        {
                            string chs = "";
                            foreach (ushort ch in entry.InputChannels)
                            {
                                if (fb_id == FBIE_ID.IO_Link || fb_id == FBIE_ID.I_Port)
                                {
                                    seperated_text.Add(new KeyValuePair<ushort, string>((ushort)(ch + 1), diag_text + "  - Origin: Device (REMOTE)"));
                                }
                                else
                                {
                                    seperated_text.Add(new KeyValuePair<ushort, string>((ushort)(ch + 1), diag_text + "  - Origin: Input Channel"));
                                }
                                chs += ch.ToString() + ";";
                            }

                            if (fb_id == FBIE_ID.IO_Link || fb_id == FBIE_ID.I_Port)
                            {
                                diag_text += "  - Ports (REMOTE): [" + chs.TrimEnd(';') + "]\r\n";
                            }
                            else
                            {
                                diag_text += "  - Input Channels: [" + chs.TrimEnd(';') + "]\r\n";
                            }
                        }
                        else if (entry.OutputChannelCount > 0)
                        {
                            string chs = "";
                            foreach (ushort ch in entry.OutputChannels)
                            {
                                if (fb_id == FBIE_ID.IO_Link || fb_id == FBIE_ID.I_Port)
                                {
                                    seperated_text.Add(new KeyValuePair<ushort, string>((ushort)(ch + 1), diag_text + "  - Origin: Device (REMOTE)"));
                                }
                                else
                                {
                                    seperated_text.Add(new KeyValuePair<ushort, string>((ushort)(ch + 1), diag_text + "  - Origin: Output Channel"));
                                }
                                chs += ch.ToString() + ";";
                            }

                            if (fb_id == FBIE_ID.IO_Link || fb_id == FBIE_ID.I_Port)
                            {
                                diag_text += "  - Ports (REMOTE): [" + chs.TrimEnd(';') + "]\r\n";
                            }
                            else
                            {
                                diag_text += "  - Output Channels: [" + chs.TrimEnd(';') + "]\r\n";
                            }
                        }
                    }
                    else if (entry.ModuleDiagnostic)
                    {
                        // Without arguments diag_text is still empty at this point. Each
                        // seperated_text value is therefore just the one-line heading with no line
                        // break, while text gets that line plus the location list.
                        seperated_text.Add(new KeyValuePair<ushort, string>(0, diag_text + diag_text_level + " (M): " + diag_text_name));
                        diag_text += diag_text_level + " (M): " + diag_text_name + "\r\n";
                    }
                    else if (entry.SubmoduleCount > 0)
                    {
                        string subms = "";
                        foreach (ushort sm in entry.Submodules)
                        {
                            seperated_text.Add(new KeyValuePair<ushort, string>((ushort)(sm + 1), diag_text + diag_text_level + " (SM): " + diag_text_name));
                            subms += sm.ToString() + ";";
                        }
                        // Unlike version 0, the separator is trimmed here, so submodules 1 and 2
                        // give [1;2].
                        diag_text += diag_text_level + " (SM): " + diag_text_name + " [" + subms.TrimEnd(';') + "]" + "\r\n";
                    }
                    else if (entry.InputChannelCount > 0)
                    {
                        string chs = "";
                        foreach (ushort ch in entry.InputChannels)
                        {
                            seperated_text.Add(new KeyValuePair<ushort, string>((ushort)(ch + 1), diag_text + diag_text_level + " (ICh): " + diag_text_name));
                            chs += ch.ToString() + ";";
                        }
                        diag_text += diag_text_level + " (ICh): " + diag_text_name + " [" + chs.TrimEnd(';') + "]" + "\r\n";
                    }
                    else if (entry.OutputChannelCount > 0)
                    {
                        string chs = "";
                        foreach (ushort ch in entry.OutputChannels)
                        {
                            seperated_text.Add(new KeyValuePair<ushort, string>((ushort)(ch + 1), diag_text + diag_text_level + " (OCh): " + diag_text_name));
                            chs += ch.ToString() + ";";
                        }
                        diag_text += diag_text_level + " (OCh): " + diag_text_name + " [" + chs.TrimEnd(';') + "]" + "\r\n";
                    }

                    // An entry with neither arguments nor a location leaves diag_text empty and
                    // adds nothing.
                    text += diag_text;
                }
            }

            // This removes the line break after the last entry and the newline after the last
            // guideline.
            text = text.TrimEnd('\r', '\n');
            guidelines_text = guidelines_text.TrimEnd('\r', '\n');

            // This returns 0 even when msg holds section-decoding failures or a parser message, so
            // a 0 result can come with a non-empty msg.
            return 0;
        }
        #endregion
    }
}
