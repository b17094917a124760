/*
 * Keeps the module's process-output bytes and many diagnostic and log arrays, and tells the UI
 * about changes through ObservableObject property notifications. Setting ProcessDataOut turns the
 * raw bytes into display text, and the layout depends on ModuleCode and Type. The text goes either
 * to ProcessDataOutText or to each IO-Link port entry in IOLDeviceList. The number format comes
 * from the parent network model, through apNetworkModelRef. EnableForceMode first needs the
 * network model's confirmation flag. It then opens the engineering client, rewrites parameter
 * 20081 on the device and closes the client. Errors from formatting and from force mode are
 * written through CreateLogEntry, which passes them to the network model or, if there is none, to
 * the console.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using IODD_Parser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Windows.Media;
using AP_Tool.Helper;
using System.Windows;

namespace AP_Tool.ObjectModels
{
    public partial class APModule: ObservableObject
    {

        #region FieldVariables

        /// <summary>
        /// XmlIgnore keeps these runtime values out of XML serialization. The setter always stores
        /// the array and raises PropertyChanged, with no equality check. It then rebuilds the
        /// display text. No branch below checks the array for null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public byte[] ProcessDataOut
        {
            get { return processdataout; }
            set
            {
                // Any exception during formatting is logged rather than passed on to the caller.
                // This covers indexing past the array, a short IOLDeviceList, or a null Type in
                // the 4IOL checks. In that case the text properties keep whatever they held before
                // the failure.
                try
                {
                    // An empty format string makes ToString print plain decimal numbers. That is
                    // the result when there is no network model or the representation is not
                    // hexadecimal.
                    String represenationFormat = "";
                    String represenationFormatSupplyOut = "";
                    // Without a network model both formats stay empty, so all values are shown in
                    // decimal.
                    if (apNetworkModelRef != null)
                    {
                        if (apNetworkModelRef.PDRepresentation == PDRepresentation.Hexadecimal)
                        {
                            if (ModuleCode == 8500)
                            {
                                represenationFormat = "X4"; // Output of CPX-AP-E-2M12-I7-D-M16 module is one int value, so hex with four characters is represented (short type is parsed)
                            }
                            else
                            {
                                // "X2" prints each byte as two uppercase hex digits, for example
                                // 10 becomes "0A".
                                represenationFormat = "X2";
                                represenationFormatSupplyOut = "X2";
                            }
                        }
                        else
                        {
                            represenationFormat = "";
                            represenationFormatSupplyOut = "";
                        }
                    }
                    // The raw data is stored and announced before any formatting runs. A failure
                    // further down therefore still leaves the new bytes in place.
                    processdataout = value;
                    OnPropertyChanged("ProcessDataOut");
                    // This branch reads the output image as 16-bit words followed by one trailing
                    // supply byte. Example with 5 bytes: the array gets floor(4/2) = 2 words, and
                    // the loop reads bytes 0–1 and 2–3. Byte 4 is left for the supply output.
                    if (ModuleCode == 8500) //CPX-AP-E-2M12-I7-D-M16
                    {
                        //transform byte array to short array
                        short[] shortdata = new short[(int)Math.Floor((double)(ProcessDataOut.Count() - 2 + 1) / 2)];
                        // The loop steps two bytes at a time and stops before the last byte, so
                        // the final ToInt16 never reads past the end of an odd-length array.
                        for (int i = 0; i < ProcessDataOut.Count() - 1; i += 2)
                        { //little endian
                            shortdata[i / 2] = BitConverter.ToInt16(ProcessDataOut, i);
                        }
                        // The words are joined with single spaces into one line. Hex mode pads
                        // each word to four digits.
                        ProcessDataOutText = String.Join(" ", shortdata.Select(x => x.ToString(represenationFormat)).ToArray());
                        // The last byte is always shown as "Supply Output", on its own line under
                        // the words.
                        ProcessDataOutText += "\n" + "Supply Output: " + processdataout[ProcessDataOut.Count() - 1].ToString(represenationFormatSupplyOut);
                    }
                    else if (ModuleCode == 147) //CAEE-AP-A-4IOL-M12
                    {
                        // This branch splits the data into 32 equal blocks, four for each of eight
                        // ports. Example with 256 bytes: each block is 8 bytes, and port i covers
                        // bytes 32·i to 32·i+31.
                        Byte[] tempoutdata = new Byte[(int)ProcessDataOut.Count() / 32];
                        // The module-level text is cleared because this layout writes its text to
                        // each port's entry instead.
                        ProcessDataOutText = "";
                        // IOLDeviceList must have at least eight entries, or indexing throws and
                        // the catch logs the failure.
                        for (int i = 0; i < 8; i++)
                        {
                            // The four copies reuse one scratch buffer. Each block becomes one
                            // line of the port's text, so a port shows four lines.
                            Array.Copy(ProcessDataOut, 4 * i * ((int)ProcessDataOut.Count() / 32), tempoutdata, 0, (int)ProcessDataOut.Count() / 32);
                            IOLDeviceList[i].ProcessDataOutText = String.Join(" ", tempoutdata.Select(x => x.ToString(represenationFormat)).ToArray()) + "\n";
                            Array.Copy(ProcessDataOut, (4 * i + 1) * ((int)ProcessDataOut.Count() / 32), tempoutdata, 0, (int)ProcessDataOut.Count() / 32);
                            IOLDeviceList[i].ProcessDataOutText += String.Join(" ", tempoutdata.Select(x => x.ToString(represenationFormat)).ToArray()) + "\n";
                            Array.Copy(ProcessDataOut, (4 * i + 2) * ((int)ProcessDataOut.Count() / 32), tempoutdata, 0, (int)ProcessDataOut.Count() / 32);
                            IOLDeviceList[i].ProcessDataOutText += String.Join(" ", tempoutdata.Select(x => x.ToString(represenationFormat)).ToArray()) + "\n";
                            Array.Copy(ProcessDataOut, (4 * i + 3) * ((int)ProcessDataOut.Count() / 32), tempoutdata, 0, (int)ProcessDataOut.Count() / 32);
                            IOLDeviceList[i].ProcessDataOutText += String.Join(" ", tempoutdata.Select(x => x.ToString(represenationFormat)).ToArray()) + "\n";
                        }
                        tempoutdata = new Byte[8];
                        // The last eight bytes hold one status byte per port: byte n−8 belongs to
                        // port 0 and byte n−1 to port 7.
                        Array.Copy(ProcessDataOut, ProcessDataOut.Count() - 8, tempoutdata, 0, 8); // Status Information at the end
                        for (int i = 0; i < 8; i++)
                        {
                            // The status text is added after the four data lines, with no newline
                            // after it.
                            IOLDeviceList[i].ProcessDataOutText += "Status: " + tempoutdata[i].ToString(represenationFormat);
                        }
                    }
                    else if (ProcessDataOut.Count() >= 128 && Type.Contains("4IOL"))
                    {
                        // This branch splits 128 or more bytes into 16 blocks, four for each of
                        // four ports. Example with 128 bytes: each block is 8 bytes, and port i
                        // starts at byte 32·i. It is tested before the 64-byte branch, because
                        // 128-byte images would also match that one.
                        Byte[] tempoutdata = new Byte[(int)ProcessDataOut.Count() / 16];
                        ProcessDataOutText = "";
                        // Each port gets four lines, one per block, in the same way as the
                        // eight-port layout.
                        for (int i = 0; i < 4; i++)
                        {
                            Array.Copy(ProcessDataOut, 4 * i * ((int)ProcessDataOut.Count() / 16), tempoutdata, 0, (int)ProcessDataOut.Count() / 16);
                            IOLDeviceList[i].ProcessDataOutText = String.Join(" ", tempoutdata.Select(x => x.ToString(represenationFormat)).ToArray()) + "\n";
                            Array.Copy(ProcessDataOut, (4 * i + 1) * ((int)ProcessDataOut.Count() / 16), tempoutdata, 0, (int)ProcessDataOut.Count() / 16);
                            IOLDeviceList[i].ProcessDataOutText += String.Join(" ", tempoutdata.Select(x => x.ToString(represenationFormat)).ToArray()) + "\n";
                            Array.Copy(ProcessDataOut, (4 * i + 2) * ((int)ProcessDataOut.Count() / 16), tempoutdata, 0, (int)ProcessDataOut.Count() / 16);
                            IOLDeviceList[i].ProcessDataOutText += String.Join(" ", tempoutdata.Select(x => x.ToString(represenationFormat)).ToArray()) + "\n";
                            Array.Copy(ProcessDataOut, (4 * i + 3) * ((int)ProcessDataOut.Count() / 16), tempoutdata, 0, (int)ProcessDataOut.Count() / 16);
                            IOLDeviceList[i].ProcessDataOutText += String.Join(" ", tempoutdata.Select(x => x.ToString(represenationFormat)).ToArray()) + "\n";
                            // Each port also gets its quarter of the image as a fresh byte array
                            // for ProcessDataOutRawValue. With 128 bytes, port 2 receives bytes
                            // 64–127/…, that is bytes 64 to 95.
                            IOLDeviceList[i].ProcessDataOutRawValue = new byte[ProcessDataOut.Count() / 4];
                            Array.Copy(ProcessDataOut, i * (ProcessDataOut.Count() / 4), IOLDeviceList[i].ProcessDataOutRawValue, 0, ProcessDataOut.Count() / 4);
                        }
                        // Only the module codes listed here carry four status bytes at the end of
                        // the image. For all other 4IOL modules no status line is added.
                        if (ModuleCode == 8205 || ModuleCode == 8207 || ModuleCode == 8209 || ModuleCode == 8211 || ModuleCode == 8213 || ModuleCode == 12301 || ModuleCode == 12303 || ModuleCode == 12305 || ModuleCode == 12307 || ModuleCode == 12309)
                        {
                            tempoutdata = new Byte[4];
                            // Byte n−4 is port 0's status and byte n−1 is port 3's. The bytes are
                            // read from the same image that the data lines used.
                            Array.Copy(ProcessDataOut, ProcessDataOut.Count() - 4, tempoutdata, 0, 4); // Status Information at the end
                            for (int i = 0; i < 4; i++)
                            {
                                IOLDeviceList[i].ProcessDataOutText += "Status: " + tempoutdata[i].ToString(represenationFormat);
                            }
                        }
                    }
                    else if (ProcessDataOut.Count() >= 64 && Type.Contains("4IOL"))
                    {
                        // This branch handles 64 to 127 bytes: 8 blocks, two lines for each of
                        // four ports. Example with 64 bytes: each block is 8 bytes, port i's lines
                        // start at 16·i and 16·i+8, and its raw value is bytes 16·i to 16·i+15.
                        Byte[] tempoutdata = new Byte[(int)ProcessDataOut.Count() / 8];
                        ProcessDataOutText = "";
                        for (int i = 0; i < 4; i++)
                        {
                            // The first block of a port begins at 2·i blocks, because each port
                            // owns two consecutive blocks.
                            Array.Copy(ProcessDataOut, 2 * i * ((int)ProcessDataOut.Count() / 8), tempoutdata, 0, (int)ProcessDataOut.Count() / 8);
                            IOLDeviceList[i].ProcessDataOutText = String.Join(" ", tempoutdata.Select(x => x.ToString(represenationFormat)).ToArray()) + "\n";
                            Array.Copy(ProcessDataOut, (2 * i + 1) * ((int)ProcessDataOut.Count() / 8), tempoutdata, 0, (int)ProcessDataOut.Count() / 8);
                            IOLDeviceList[i].ProcessDataOutText += String.Join(" ", tempoutdata.Select(x => x.ToString(represenationFormat)).ToArray()) + "\n";
                            // The raw value is always a quarter of the image, which is the same as
                            // the port's two blocks combined.
                            IOLDeviceList[i].ProcessDataOutRawValue = new byte[ProcessDataOut.Count() / 4];
                            Array.Copy(ProcessDataOut, i * (ProcessDataOut.Count() / 4), IOLDeviceList[i].ProcessDataOutRawValue, 0, ProcessDataOut.Count() / 4);
                        }
                        // These are the same status-carrying module codes as above, and the last
                        // four bytes are handled the same way.
                        if (ModuleCode == 8205 || ModuleCode == 8207 || ModuleCode == 8209 || ModuleCode == 8211 || ModuleCode == 8213 || ModuleCode == 12301 || ModuleCode == 12303 || ModuleCode == 12305 || ModuleCode == 12307 || ModuleCode == 12309)
                        {
                            tempoutdata = new Byte[4];
                            Array.Copy(ProcessDataOut, ProcessDataOut.Count() - 4, tempoutdata, 0, 4); // Status Information at the end
                            for (int i = 0; i < 4; i++)
                            {
                                IOLDeviceList[i].ProcessDataOutText += "Status: " + tempoutdata[i].ToString(represenationFormat);
                            }
                        }
                    }
                    else if (Type != null && Type.Contains("4IOL"))
                    {
                        // For smaller 4IOL images each port gets a single line of n/4 bytes. The
                        // Type null check here is the only one among the 4IOL branches.
                        int length = (int)ProcessDataOut.Count() / 4;
                        if (ModuleCode == 8205 || ModuleCode == 8207 || ModuleCode == 8209 || ModuleCode == 8211 || ModuleCode == 8213 || ModuleCode == 12301 || ModuleCode == 12303 || ModuleCode == 12305 || ModuleCode == 12307 || ModuleCode == 12309)
                        {
                            // For status-carrying modules the four trailing status bytes are
                            // removed before the split. Example with 36 bytes: length = (36−4)/4 =
                            // 8, the ports start at 0, 8, 16 and 24, and bytes 32–35 are the
                            // status.
                            length = ((int)ProcessDataOut.Count() - 4) / 4;
                        }
                        Byte[] tempoutdata = new Byte[length];
                        ProcessDataOutText = "";
                        for (int k = 0; k < 4; k++)
                        {
                            // The same length is used for both the text line and the raw-value
                            // copy, so the two always show the same bytes.
                            Array.Copy(ProcessDataOut, k * length, tempoutdata, 0, length);
                            IOLDeviceList[k].ProcessDataOutText = String.Join(" ", tempoutdata.Select(x => x.ToString(represenationFormat)).ToArray()) + "\n";
                            IOLDeviceList[k].ProcessDataOutRawValue = new byte[length];
                            Array.Copy(ProcessDataOut, k * length, IOLDeviceList[k].ProcessDataOutRawValue, 0, length);
                        }
                        if (ModuleCode == 8205 || ModuleCode == 8207 || ModuleCode == 8209 || ModuleCode == 8211 || ModuleCode == 8213 || ModuleCode == 12301 || ModuleCode == 12303 || ModuleCode == 12305 || ModuleCode == 12307 || ModuleCode == 12309)
                        {
                            tempoutdata = new Byte[4];
                            Array.Copy(ProcessDataOut, ProcessDataOut.Count() - 4, tempoutdata, 0, 4); // Status Information at the end
                            for (int i = 0; i < 4; i++)
                            {
                                IOLDeviceList[i].ProcessDataOutText += "Status: " + tempoutdata[i].ToString(represenationFormat);
                            }
                        }
                    }
                    else if (ProcessDataOut.Count() > 8)
                    {
                        // lengthmax rounds the length up to the next multiple of 8, and adds a
                        // full 8 when n is already a multiple. Example with 20 bytes: 20 + (8 − 4)
                        // = 24, so lines hold 24/4 = 6 bytes, giving 6, 6, 6 and 2. With 16 bytes:
                        // 24 again, giving 6, 6 and 4.
                        int lengthmax = (int)ProcessDataOut.Count() + (8 - (int)ProcessDataOut.Count() % 8);
                        Byte[] tempoutdata = new Byte[lengthmax / 4];
                        ProcessDataOutText = "";
                        int globalPosition = 0;
                        // The loop walks the image in chunks until every byte has been printed
                        // once. globalPosition is the offset of the next unprinted byte.
                        while (globalPosition < ProcessDataOut.Count())
                        {
                            // The last chunk is cut to the bytes that are left, so Array.Copy
                            // never reads past the end.
                            tempoutdata = new Byte[Math.Min(lengthmax / 4, ProcessDataOut.Count() - globalPosition)];
                            Array.Copy(ProcessDataOut, globalPosition, tempoutdata, 0, tempoutdata.Length);
                            ProcessDataOutText += String.Join(" ", tempoutdata.Select(x => x.ToString(represenationFormat)).ToArray());
                            globalPosition += tempoutdata.Length;
                            // A newline goes only between chunks, so the text does not end with an
                            // empty line.
                            if (globalPosition < ProcessDataOut.Count())
                            {
                                ProcessDataOutText += "\n";
                            }
                        }
                    }
                    else
                    {
                        // Images of up to 8 bytes that match no special layout are shown as one
                        // space-separated line.
                        ProcessDataOutText = String.Join(" ", ProcessDataOut.Select(x => x.ToString(represenationFormat)).ToArray());
                    }
                }
                catch (Exception ex)
                {
                    // The exception details are dropped. Only the module's APIndex is logged.
                    CreateLogEntry(LogLevel.Error, "Failed to set output data for module with index " + APIndex);
                }
            }
        }

        /// <summary>
        /// Object.Equals on arrays compares references. Replacing the array with a new instance
        /// raises PropertyChanged, but changing elements inside the current array raises nothing.
        /// The same holds for every array-valued log property below.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ushort[,] LogDataCRCErrorCounter
        {
            get { return _log_data_crc_error_counter; }
            set
            {
                // Setting the same array instance again is ignored, so to refresh the UI after
                // changing elements the caller must assign a new array.
                if (!Object.Equals(_log_data_crc_error_counter, value))
                {
                    _log_data_crc_error_counter = value;
                    OnPropertyChanged("LogDataCRCErrorCounter");
                }
            }
        }

        /// <summary>
        /// The decode error counters use the same two-dimensional ushort layout as the CRC
        /// counters, and the same notification rule applies.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ushort[,] LogDataDecodeErrorCounter
        {
            get { return _log_data_decode_error_counter; }
            set
            {
                if (!Object.Equals(_log_data_decode_error_counter, value))
                {
                    _log_data_decode_error_counter = value;
                    OnPropertyChanged("LogDataDecodeErrorCounter");
                }
            }
        }

        /// <summary>
        /// The protocol error counters have change notification by reference only.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ushort[,] LogDataProtocolErrorCounter
        {
            get { return _log_data_protocol_error_counter; }
            set
            {
                if (!Object.Equals(_log_data_protocol_error_counter, value))
                {
                    _log_data_protocol_error_counter = value;
                    OnPropertyChanged("LogDataProtocolErrorCounter");
                }
            }
        }

        /// <summary>
        /// The invalid slot counters follow the same reference-equality update rule.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ushort[,] LogDataInvalidSlotCounter
        {
            get { return _log_data_invalid_slot_counter; }
            set
            {
                if (!Object.Equals(_log_data_invalid_slot_counter, value))
                {
                    _log_data_invalid_slot_counter = value;
                    OnPropertyChanged("LogDataInvalidSlotCounter");
                }
            }
        }

        /// <summary>
        /// This one holds bytes rather than ushorts, but follows the same notification rule as the
        /// other two-dimensional log arrays.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]

        public byte[,] LogDataPUAlignment
        {
            get { return _log_data_pu_alignment; }
            set
            {
                if (!Object.Equals(_log_data_pu_alignment, value))
                {
                    _log_data_pu_alignment = value;
                    OnPropertyChanged("LogDataPUAlignment");
                }
            }
        }

        /// <summary>
        /// The maximum EVM log follows the same reference-equality notification rule.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]

        public ushort[,] LogDataMaxEvm
        {
            get { return _log_data_max_evm; }
            set
            {
                if (!Object.Equals(_log_data_max_evm, value))
                {
                    _log_data_max_evm = value;
                    OnPropertyChanged("LogDataMaxEvm");
                }
            }
        }

        /// <summary>
        /// The AGC values, together with the DC and AC gain and the AGC minimum and maximum below,
        /// are each stored as a separate two-dimensional ushort array.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ushort[,] LogDataAGC
        {
            get { return _log_data_agc; }
            set
            {
                if (!Object.Equals(_log_data_agc, value))
                {
                    _log_data_agc = value;
                    OnPropertyChanged("LogDataAGC");
                }
            }
        }

        /// <summary>
        /// The DC gain log raises a notification only when a different array instance is assigned.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ushort[,] LogDataDCGain
        {
            get { return _log_data_dc_gain; }
            set
            {
                if (!Object.Equals(_log_data_dc_gain, value))
                {
                    _log_data_dc_gain = value;
                    OnPropertyChanged("LogDataDCGain");
                }
            }
        }

        /// <summary>
        /// The AC gain log raises a notification only when a different array instance is assigned.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]

        public ushort[,] LogDataACGain
        {
            get { return _log_data_ac_gain; }
            set
            {
                if (!Object.Equals(_log_data_ac_gain, value))
                {
                    _log_data_ac_gain = value;
                    OnPropertyChanged("LogDataACGain");
                }
            }
        }

        /// <summary>
        /// The AGC minimum log follows the same reference-equality rule.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]

        public ushort[,] LogDataAGCMin
        {
            get { return _log_data_agc_min; }
            set
            {
                if (!Object.Equals(_log_data_agc_min, value))
                {
                    _log_data_agc_min = value;
                    OnPropertyChanged("LogDataAGCMin");
                }
            }
        }

        /// <summary>
        /// The AGC maximum log follows the same reference-equality rule.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]

        public ushort[,] LogDataAGCMax
        {
            get { return _log_data_agc_max; }
            set
            {
                if (!Object.Equals(_log_data_agc_max, value))
                {
                    _log_data_agc_max = value;
                    OnPropertyChanged("LogDataAGCMax");
                }
            }
        }

        /// <summary>
        /// These are counters of port mode changes. The mode values themselves are kept as bytes in
        /// LogDataPortMode.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ushort[,] LogDataPortModeChanges
        {
            get { return _log_data_port_mode_changes; }
            set
            {
                if (!Object.Equals(_log_data_port_mode_changes, value))
                {
                    _log_data_port_mode_changes = value;
                    OnPropertyChanged("LogDataPortModeChanges");
                }
            }
        }

        /// <summary>
        /// These are counters of link mode changes. The mode values themselves are kept as bytes in
        /// LogDataLinkMode.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ushort[,] LogDataLinkModeChanges
        {
            get { return _log_data_link_mode_changes; }
            set
            {
                if(!Object.Equals(_log_data_link_mode_changes,value))
                {
                    _log_data_link_mode_changes = value;
                    OnPropertyChanged("LogDataLinkModeChanges");
                }
            }
        }

        /// <summary>
        /// The port mode values are bytes, and notification uses reference equality like the
        /// counters.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public byte[,] LogDataPortMode
        {
            get { return _log_data_port_mode; }
            set
            {
                if(!Object.Equals(_log_data_port_mode, value))
                {
                    _log_data_port_mode = value;
                    OnPropertyChanged("LogDataPortMode");
                }
            }
        }

        /// <summary>
        /// The link mode values are bytes, with the same update rule.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public byte[,] LogDataLinkMode
        {
            get { return _log_data_link_mode; }
            set
            {
                if (!Object.Equals(_log_data_link_mode, value))
                {
                    _log_data_link_mode = value;
                    OnPropertyChanged("LogDataLinkMode");
                }
            }
        }

        /// <summary>
        /// The soft and hard reset counters are kept as separate two-dimensional arrays.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]

        public ushort[,] LogDataSoftResetCounter
        {
            get { return _log_data_soft_reset_counter; }
            set
            {
                if (!Object.Equals(_log_data_soft_reset_counter, value))
                {
                    _log_data_soft_reset_counter = value;
                    OnPropertyChanged("LogDataSoftResetCounter");
                }
            }
        }

        /// <summary>
        /// The hard reset counter raises a notification only when a new array instance is assigned.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]

        public ushort[,] LogDataHardResetCounter
        {
            get { return _log_data_hard_reset_counter; }
            set
            {
                if (!Object.Equals(_log_data_hard_reset_counter, value))
                {
                    _log_data_hard_reset_counter = value;
                    OnPropertyChanged("LogDataHardResetCounter");
                }
            }
        }

        /// <summary>
        /// The input and output logs, and the PD arrays below, are all two-dimensional ushort
        /// arrays with the same notification rule.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ushort[,] LogDataInput
        {
            get { return _log_data_input; }
            set
            {
                if(!Object.Equals(_log_data_input, value))
                {
                    _log_data_input = value;
                    OnPropertyChanged("LogDataInput");
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public ushort[,] LogDataOutput
        {
            get { return _log_data_output; }
            set
            {
                if (!Object.Equals(_log_data_output, value))
                {
                    _log_data_output = value;
                    OnPropertyChanged("LogDataOutput");
                }
            }
        }

        /// <summary>
        /// The PD input data follows the same reference-equality notification rule.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ushort[,] PDDataInput
        {
            get { return _pd_data_input; }
            set
            {
                if (!Object.Equals(_pd_data_input, value))
                {
                    _pd_data_input = value;
                    OnPropertyChanged("PDDataInput");
                }
            }
        }

        /// <summary>
        /// The PD output data follows the same reference-equality notification rule.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ushort[,] PDDataOutput
        {
            get { return _pd_data_output; }
            set
            {
                if (!Object.Equals(_pd_data_output, value))
                {
                    _pd_data_output = value;
                    OnPropertyChanged("PDDataOutput");
                }
            }
        }

        /// <summary>
        /// From here on the log arrays are one-dimensional. Reference equality still decides
        /// whether PropertyChanged is raised.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ushort[] LogDataUload
        {
            get { return _log_data_uload; }
            set
            {
                if (!Object.Equals(_log_data_uload, value))
                {
                    _log_data_uload = value;
                    OnPropertyChanged("LogDataUload");
                }
            }
        }

        /// <summary>
        /// This array also has change notification by reference only.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ushort[] LogDataUelsen
        {
            get { return _log_data_uelsen; }
            set
            {
                if(!Object.Equals(_log_data_uelsen, value))
                {
                    _log_data_uelsen = value;
                    OnPropertyChanged("LogDataUelsen");
                }
            }
        }

        /// <summary>
        /// The temperature values are kept as a byte array.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public byte[] LogDataTemperature
        {
            get { return _log_data_temperature; }
            set
            {
                if (!Object.Equals(_log_data_temperature, value))
                {
                    _log_data_temperature = value;
                    OnPropertyChanged("LogDataTemperature");
                }
            }
        }

        /// <summary>
        /// The diagnostic state values are kept as a byte array, with the same update rule.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public byte[] LogDataDiagState
        {
            get { return _log_data_diag_state; }
            set
            {
                if (!Object.Equals(_log_data_diag_state, value))
                {
                    _log_data_diag_state = value;
                    OnPropertyChanged("LogDataDiagState");
                }
            }

        }

        /// <summary>
        /// The uptime values are 32-bit unsigned numbers.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public uint[] LogDataUptime
        {
            get { return _log_data_uptime; }
            set
            {
                if(!Object.Equals(_log_data_uptime, value))
                {
                    _log_data_uptime = value;
                    OnPropertyChanged("LogDataUptime");
                }
            }
        }

        /// <summary>
        /// The time values are 32-bit unsigned numbers, with the same update rule.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]

        public uint[] LogDataTime
        {
            get { return _log_data_time; }
            set
            {
                if(!Object.Equals(_log_data_time, value))
                {
                    _log_data_time = value;
                    OnPropertyChanged("LogDataTime");
                }
            }
        }

        /// <summary>
        /// For this string, Object.Equals compares contents, so assigning an equal string raises no
        /// notification.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]

        public string LogDataStart
        {
            get { return _log_data_start; }
            set
            {
                if(!Object.Equals(_log_data_start, value))
                {
                    _log_data_start = value;
                    OnPropertyChanged("LogDataStart");
                }
            }
        }

        /// <summary>
        /// This setter has no equality check, so every assignment raises PropertyChanged, even with
        /// an unchanged value.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool PDLogging
        {
            get { return _pd_logging; }
            set
            {
                _pd_logging = value;
                OnPropertyChanged("PDLogging");
            }
        }

        /// <summary>
        /// Every assignment of the brush raises PropertyChanged, even when it is the same brush.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Brush CompareColor
        {
            get { return _compare_color; }
            set
            {
                _compare_color = value;
                OnPropertyChanged("CompareColor");
            }
        }

        /// <summary>
        /// Setting this property writes the force-mode state to the device instead of only storing
        /// it. It needs a non-null apNetworkModelRef, because it reads that reference before doing
        /// anything else.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool EnableForceMode
        {
            get { return _enable_force_mode; }
            set
            {
                // If the value is unchanged, nothing is done and no device traffic happens.
                if (!Object.Equals(_enable_force_mode, value))
                {
                    // Until the network model's confirmation flag is set, the request only raises
                    // that model's warning flag. The field stays as it was and nothing is sent, so
                    // the caller must assign again after confirmation.
                    if (this.apNetworkModelRef.xForceModeConfirmed == false)
                    {
                        this.apNetworkModelRef.xEnableForceModeWarning = true;
                        return;
                    }
                    else
                    {
                        // The field is set before the adapter call. If Init fails, the property
                        // still reports the new value and no PropertyChanged is raised for it.
                        _enable_force_mode = value;
                        // If no client exists, the field is updated and announced without any
                        // device write.
                        if (_engx_client != null)
                        {
                            try
                            {
                                string ENGP_error = "";
                                ENGPv2_Handling.CertificationInfo _sCertificationInfo = new ENGPv2_Handling.CertificationInfo();
                                // A non-zero result from Init means the connection failed. The
                                // early return still runs the finally block, so the client is
                                // closed anyway.
                                if (this._engx_client.Init(this.apNetworkModelRef.DevMode, ref ENGP_error, this.apNetworkModelRef.ENGTOption, ref _sCertificationInfo) != 0)
                                {
                                    this.CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + ENGP_error);
                                    return;
                                }

                                // IO-Link modules are written on four parameter instances, 0 to 3.
                                // All other modules use only instance 0.
                                if (AP_Tool.Helper.APHelpers.IsIOLModule(ModuleCode) || IOLinkSupport)
                                {
                                    List<byte[]> resultBytes = [];
                                    byte[] tempBytes = null;
                                    for (ushort i = 0; i < 4; i++)
                                    {
                                        // Parameter 20081 is read for each instance first, so that
                                        // the write sends back arrays of the same length.
                                        this._engx_client.ReadAPParameter(APIndex, 20081, Convert.ToUInt16(i), ref tempBytes, ref ENGP_error);
                                        resultBytes.Add(tempBytes);
                                    }
                                    foreach (byte[] resultByte in resultBytes)
                                    {
                                        // Every byte of every read array is set to 255 to turn
                                        // force mode on, or to 0 to turn it off. No bits of the
                                        // old contents are kept.
                                        for (int i = 0; i < resultByte.Length; i++)
                                        {
                                            if (_enable_force_mode == true)
                                            {//set force mode bit
                                                resultByte[i] = 255;
                                            }
                                            else
                                            {//reset force mode bit
                                                resultByte[i] = 0;
                                            }
                                        }
                                    }
                                    // Each instance gets back the array that was read for it, in
                                    // the same order.
                                    for (ushort i = 0; i < 4; i++)
                                    {
                                        this._engx_client.WriteAPParameter(this.APIndex, 20081, i, resultBytes[i], out ENGP_error);
                                    }
                                }
                                else
                                {
                                    // For modules other than IO-Link, a single read, overwrite and
                                    // write cycle is done on instance 0.
                                    byte[] resultByte = null;
                                    this._engx_client.ReadAPParameter(this.APIndex, 20081, 0, ref resultByte, ref ENGP_error);
                                    if (_enable_force_mode == true)
                                    {//set force mode bit
                                        // A null resultByte from a failed read throws here. The
                                        // catch below logs it.
                                        for (int i = 0; i < resultByte.Length; i++)
                                        {
                                            resultByte[i] = 255;
                                        }
                                    }
                                    else
                                    {//reset force mode bit
                                        for (int i = 0; i < resultByte.Length; i++)
                                        {
                                            resultByte[i] = 0;
                                        }
                                    }
                                    // The error text from the write goes into ENGP_error, but it
                                    // is not looked at afterwards.
                                    this._engx_client.WriteAPParameter(this.APIndex, 20081, 0, resultByte, out ENGP_error);
                                }

                            }
                            catch (Exception ex)
                            {
                                // The log message includes the exception message, unlike the
                                // ProcessDataOut failure log.
                                this.CreateLogEntry(LogLevel.Error, "Failed to set force mode for module with index " + APIndex + ": " + ex.Message);
                                // Since value differs from the old boolean, !value is the previous
                                // state. This puts the field back as it was before the attempt.
                                _enable_force_mode = !value;
                            }
                            finally
                            {
                                // The finally block closes the client after every path through the
                                // try, including the early return after a failed Init.
                                this._engx_client?.Close();
                            }
                        }
                        // This is raised even when no client exists. The UI then shows the
                        // requested state, not the state confirmed by the device.
                        OnPropertyChanged("EnableForceMode");
                    }
                }
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// The health-analysis history and the latest sample are plain auto-properties. They raise
        /// no change notifications and are not serialized to XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Queue<APHealthAnalysis> old_ap_health_data { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public APHealthAnalysis new_ap_health_data { get; set; }
        /// <summary>
        /// This setter has no equality check, so every assignment notifies the UI.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public APHealthStatus ActualAPHealthStatus
        {
            get { return _actual_ap_health_status; }
            set
            {
                _actual_ap_health_status = value;
                OnPropertyChanged("ActualAPHealthStatus");
            }
        }

        /// <summary>
        /// These support flags have no XmlIgnore, so XmlSerializer includes them as public
        /// read-write properties. Each one raises a notification only when its value really
        /// changes.
        /// </summary>
        public bool FirmwareUpdateSupport
        {
            get { return firmwareUpdateSupport; }
            set
            {
                if(!Object.Equals(firmwareUpdateSupport, value))
                {
                    firmwareUpdateSupport = value;
                    OnPropertyChanged("FirmwareUpdateSupport");
                }
            }
        }

        public bool IdentifySupport
        {
            get { return identifySupport; }
            set
            {
                if (!Object.Equals(identifySupport, value))
                {
                    identifySupport = value;
                    OnPropertyChanged("IdentifySupport");
                }
            }
        }

        public bool IOLinkSupport
        {
            get { return iOLinkSupport; }
            set
            {
                if (!Object.Equals(iOLinkSupport, value))
                {
                    iOLinkSupport = value;
                    OnPropertyChanged("IOLinkSupport");
                }
            }
        }

        public bool SafetySupport
        {
            get { return safetySupport; }
            set
            {
                if (!Object.Equals(safetySupport, value))
                {
                    safetySupport = value;
                    OnPropertyChanged("SafetySupport");
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sends the message to the network model's logger when one is attached. Otherwise it
        /// writes a line to the console with a timestamp and the log level.
        /// </summary>
        public void CreateLogEntry(LogLevel type, String msg)
        {
            // This checks the ApNetworkModelRef property, while the setters above use the
            // apNetworkModelRef field directly.
            if (this.ApNetworkModelRef == null)
            {
                System.Console.WriteLine(DateTime.Now.ToString() + " - " + type.ToString() + ": " + msg);
                return;
            }
            else
                this.ApNetworkModelRef.CreateLogEntry(type, msg);
        }
        #endregion

    }
}
