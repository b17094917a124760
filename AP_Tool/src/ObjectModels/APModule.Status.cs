/*
 * Holds the live status and diagnostic values of one module: error and slot counters, neighbor
 * list, distances, supply readings, I/O offsets, diagnostic state and the raw input process data.
 * Nearly every setter stores the new value in its backing field and then raises a change
 * notification by name, so views bound to the module refresh. The setter for the input process
 * data also renders the bytes as text. Depending on module code, type and buffer size, that text
 * goes either to the module's own ProcessDataInText or is split across the IOLDeviceList entries.
 * The number format comes from the network model's representation setting. Any failure while
 * rendering is caught and logged with the module's APIndex.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Linq;
using System.Xml.Serialization;
using AP_Tool.ViewModels;


namespace AP_Tool.ObjectModels
{
    public partial class APModule: ObservableObject
    {

        /// <summary>
        /// XmlSerializer writes each array element as an element named "Instance"; the setter only
        /// notifies when the whole array reference is replaced, so editing an element in place
        /// raises no change notification.
        /// </summary>
        [XmlArrayItem("Instance")]
        public ushort[] DecodeErrorCounter
        {
            get { return _decode_error_counter; }
            set {
                _decode_error_counter = value;
                OnPropertyChanged("DecodeErrorCounter"); 
            }
        }

        [XmlArrayItem("Instance")]
        public ushort[] ProtocolErrorCounter
        {
            get { return _protocol_error_counter; }
            set {
                _protocol_error_counter = value;
                OnPropertyChanged("ProtocolErrorCounter"); 
            }
        }

        [XmlArrayItem("Instance")]
        public UInt32[] SlotCounter
        {
            get { return _slot_counter; }
            set
            {
                _slot_counter = value;
                OnPropertyChanged("SlotCounter");
            }
        }

        [XmlArrayItem("Instance")]
        public ushort[] InvalidApSlotCounter
        {
            get { return _invalid_ap_slot_counter; }
            set
            {
                _invalid_ap_slot_counter = value;
                OnPropertyChanged("InvalidApSlotCounter");
            }
        }

        /// <summary>
        /// Without an XmlArrayItem attribute, XmlSerializer names each element after the item type
        /// ("int").
        /// </summary>
        public int[] Neighbors
        {
            get { return _neighbors; }
            set
            {
                _neighbors = value;
                OnPropertyChanged("Neighbors");
            }
        }

        public float DistanceLeft
        {
            get { return _distance_left; }
            set
            {
                _distance_left = value;
                OnPropertyChanged("DistanceLeft");
            }
        }

        public float DistanceRight
        {
            get { return _distance_right; }
            set
            {
                _distance_right = value;
                OnPropertyChanged("DistanceRight");
            }
        }

        public float DistanceT
        {
            get { return _distance_t; }
            set
            {
                _distance_t = value;
                OnPropertyChanged("DistanceT");
            }
        }

        public ushort ULoad
        {
            get { return _uload; }
            set {
                _uload = value;
                OnPropertyChanged("ULoad");
            }
        }
     
        public ushort UElsen
        {
            get { return _uelsen; }
            set { 
                _uelsen = value;
                OnPropertyChanged("UElsen");
            }
        }

        public ushort InOffset
        {
            get { return _inoffset; }
            set { _inoffset = value;
                OnPropertyChanged("InOffset");
            }
        }

        public ushort OutOffset
        {
            get { return _outoffset; }
            set { 
                _outoffset = value;
                OnPropertyChanged("OutOffset");
            }
        }

        public ushort InOffsetWord
        {
            get { return _inoffsetword; }
            set { _inoffsetword = value;
                OnPropertyChanged("InOffsetWord");
            }
        }

        public ushort OutOffsetWord
        {
            get { return _outoffsetword; }
            set
            {
                _outoffsetword = value;
                OnPropertyChanged("OutOffsetWord");
            }
        }

        public bool ExtendedCRC
        {
            get { return _extended_crc; }
            set
            {
                _extended_crc = value;
                OnPropertyChanged("ExtendedCRC");
            }
        }

        public DiagStateT DiagState
        {
            get { return _diag_state; }
            set
            {
                _diag_state = value;
                OnPropertyChanged("DiagState");
            }
        }

        /// <summary>
        /// Unlike the surrounding properties, this setter and the one for ChannelLengthOut raise no
        /// PropertyChanged, so a new value is not pushed to bindings until something else refreshes
        /// them.
        /// </summary>
        public ushort ChannelLengthIn
        {
            get { return channel_length_in;
            }
            set
            {
                 channel_length_in=value;
            }
        }

        public ushort ChannelLengthOut
        {
            get {
                return channel_length_out;
            }
            set {
                channel_length_out=value;
            }
        }

        /// <summary>
        /// Excluded from XML serialization, so the raw bytes and their rendered text are not saved
        /// with the module.
        /// </summary>
        [XmlIgnore] 
        public byte[] ProcessDataIn
        {
            get { return processdatain; }
            set
            {
                // Every step below runs inside this handler, so the setter never throws to its
                // caller. Examples are a null array (Enumerable.Count throws
                // ArgumentNullException), a null Type or an out-of-range Array.Copy. processdatain
                // is assigned before formatting starts, so it keeps the new value even when
                // rendering fails.
                try
                {
                    // An empty format string makes ToString produce plain decimal; it stays empty
                    // when there is no network model reference or when hexadecimal is not
                    // selected.
                    String represenationFormat = "";
                    if (apNetworkModelRef is not null)
                    {
                        if (apNetworkModelRef.PDRepresentation == PDRepresentation.Hexadecimal)
                        {
                            // These three module codes are rendered as 16-bit words, so they get
                            // four hex digits (Int16 -1 becomes "FFFF"). All other modules render
                            // single bytes with two digits (byte 10 becomes "0A").
                            if (ModuleCode == 8202 || ModuleCode == 8500 || ModuleCode == 12296)
                            {
                                represenationFormat = "X4";
                            

                            }
                            else
                            {
                                represenationFormat = "X2";
                            }
                        }
                        else
                        {
                            represenationFormat = "";
                        }
                    }

                    processdatain = value;
                    // Fires before any text is rebuilt below.
                    OnPropertyChanged("ProcessDataIn");
                    // Sized for one Int16 per byte pair; only the word branch that follows uses
                    // it.
                    Int16[] result = new Int16[processdatain.Count()/2];
                    if (ModuleCode == 8202 || ModuleCode == 8500 || ModuleCode == 12296)
                    {
                        for (int i = 0; i < processdatain.Count(); i += 2)
                        {
                            // BitConverter uses the machine's byte order; on a little-endian host
                            // the bytes 0x34, 0x12 become 0x1234, shown as "1234" with X4 or 4660
                            // in decimal.
                            result[i / 2] = (BitConverter.ToInt16(processdatain, i));
                        }


   

                        ProcessDataInText = String.Join(" ", result.Select(x => x.ToString(represenationFormat)).ToArray());
                    }
                    else if (ModuleCode == 147)
                    {
                        // Module code 147 splits the buffer into 32 equal chunks, and device i
                        // gets chunks 4i to 4i+3, one chunk per line. For example, 256 bytes give
                        // 8-byte chunks, so device 2 shows bytes 64 to 95 as four lines. The
                        // module-wide text is cleared because the output goes to the device
                        // entries.
                        byte[] tmpbyte = new byte[processdatain.Count() / 32];
                        ProcessDataInText = "";
                        for (int i = 0; i < 8; i++)
                        {

                            Array.Copy(processdatain, 4 * i * (processdatain.Count() / 32), tmpbyte, 0,
                                processdatain.Count() / 32);
                            // Plain assignment for the first chunk replaces the device's previous
                            // text; the following chunks append to it.
                            IOLDeviceList[i].ProcessDataInText =
                                String.Join(" ", tmpbyte.Select(x => x.ToString(represenationFormat)).ToArray()) + "\n";
                            Array.Copy(processdatain, (4 * i + 1) * (processdatain.Count() / 32), tmpbyte, 0,
                                processdatain.Count() / 32);
                            IOLDeviceList[i].ProcessDataInText +=
                                String.Join(" ", tmpbyte.Select(x => x.ToString(represenationFormat)).ToArray()) + "\n";
                            Array.Copy(processdatain, (4 * i + 2) * (processdatain.Count() / 32), tmpbyte, 0,
                                processdatain.Count() / 32);
                            IOLDeviceList[i].ProcessDataInText +=
                                String.Join(" ", tmpbyte.Select(x => x.ToString(represenationFormat)).ToArray()) + "\n";
                            Array.Copy(processdatain, (4 * i + 3) * (processdatain.Count() / 32), tmpbyte, 0,
                                processdatain.Count() / 32);
                            IOLDeviceList[i].ProcessDataInText +=
                                String.Join(" ", tmpbyte.Select(x => x.ToString(represenationFormat)).ToArray()) + "\n";

                           
                        }

                        // The last 8 bytes are one status byte per device: byte i is appended
                        // after device i's lines as "Status: " plus its value.
                        tmpbyte = new byte[8];
                        Array.Copy(processdatain, processdatain.Count() - 8, tmpbyte, 0, 8);
                        for (int i = 0; i < 8; i++)
                        {
                            IOLDeviceList[i].ProcessDataInText += "Status: " + tmpbyte[i].ToString(represenationFormat);
                        }
                    }
                    else if (processdatain.Count()>128 && Type.Contains("4IOL"))
                    {
                       // Type containing "4IOL" with more than 128 bytes is tested before the
                       // over-64 case, so for example a 144-byte buffer lands here. It is split
                       // into 16 chunks of 9 bytes, and device 1 gets lines at offsets 36, 45, 54
                       // and 63.
                       byte[] tmpbyte = new byte[processdatain.Count() / 16];
                       ProcessDataInText = "";
                       for (int i = 0; i < 4; i++)
                       {
                           Array.Copy(processdatain, 4 * i * (processdatain.Count() / 16), tmpbyte, 0,
                               processdatain.Count() / 16);
                           IOLDeviceList[i].ProcessDataInText =
                               String.Join(" ", tmpbyte.Select(x => x.ToString(represenationFormat)).ToArray()) + "\n";
                           Array.Copy(processdatain, (4 * i + 1) * (processdatain.Count() / 16), tmpbyte, 0,
                               processdatain.Count() / 16);
                           IOLDeviceList[i].ProcessDataInText +=
                               String.Join(" ", tmpbyte.Select(x => x.ToString(represenationFormat)).ToArray()) + "\n";
                           Array.Copy(processdatain, (4 * i + 2) * (processdatain.Count() / 16), tmpbyte, 0,
                               processdatain.Count() / 16);
                           IOLDeviceList[i].ProcessDataInText +=
                               String.Join(" ", tmpbyte.Select(x => x.ToString(represenationFormat)).ToArray()) + "\n";
                           Array.Copy(processdatain, (4 * i + 3) * (processdatain.Count() / 16), tmpbyte, 0,
                               processdatain.Count() / 16);
                           IOLDeviceList[i].ProcessDataInText +=
                               String.Join(" ", tmpbyte.Select(x => x.ToString(represenationFormat)).ToArray()) + "\n";
                           // The raw slice leaves out the 4 trailing status bytes. With 144 bytes
                           // each device gets 35 bytes starting at 35*i, copied into an array of
                           // 36 whose last byte stays zero.
                           IOLDeviceList[i].ProcessDataInRawValue = new byte[processdatain.Count()/4];
                           Array.Copy(processdatain, i * ((processdatain.Count()- 4)/4), IOLDeviceList[i].ProcessDataInRawValue, 0,
                               (processdatain.Count() - 4) / 4);
                           
                       }

                       tmpbyte = new byte[4];
                       Array.Copy(processdatain, processdatain.Count() - 4, tmpbyte, 0, 4);
                       for (int i = 0; i < 4; i++)
                       {
                           IOLDeviceList[i].ProcessDataInText += "Status: " + tmpbyte[i].ToString(represenationFormat);
                       }
                    }else if (processdatain.Count() > 64 && Type.Contains("4IOL")){
                       // For 65 to 128 bytes the buffer is split into 8 chunks, two lines per
                       // device. For example, 72 bytes give 9-byte chunks, and device 3 shows
                       // offsets 54 and 63.
                       byte[] tmpbyte = new byte[processdatain.Count() / 8];
                       ProcessDataInText = "";
                       for (int i = 0; i < 4; i++)
                       {
                           Array.Copy(processdatain, 2 * i * (processdatain.Count() / 8), tmpbyte, 0,
                               processdatain.Count() / 8);
                           IOLDeviceList[i].ProcessDataInText =
                               String.Join(" ", tmpbyte.Select(x => x.ToString(represenationFormat)).ToArray()) + "\n";
                           Array.Copy(processdatain, (2 * i + 1) * (processdatain.Count() / 8), tmpbyte, 0,
                               processdatain.Count() / 8);
                           IOLDeviceList[i].ProcessDataInText +=
                               String.Join(" ", tmpbyte.Select(x => x.ToString(represenationFormat)).ToArray()) + "\n";

                           IOLDeviceList[i].ProcessDataInRawValue = new byte[processdatain.Count()/4];
                           Array.Copy(processdatain, i * ((processdatain.Count()- 4)/4), IOLDeviceList[i].ProcessDataInRawValue, 0,
                               (processdatain.Count() - 4) / 4);
                           
                       }

                       // The four status bytes at the end map to the four devices in order, as in
                       // the larger layouts.
                       tmpbyte = new byte[4];
                       Array.Copy(processdatain, processdatain.Count() - 4, tmpbyte, 0, 4);
                       for (int i = 0; i < 4; i++)
                       {
                           IOLDeviceList[i].ProcessDataInText += "Status: " + tmpbyte[i].ToString(represenationFormat);
                       }
                   }
                    
                    else if (Type.Contains("4IOL"))
                    {
                        // Small 4IOL buffers drop the 4 trailing status bytes and split the rest
                        // into four equal slices, and integer division discards any remainder. For
                        // example, 36 bytes give slices of 8, so device i gets bytes 8i to 8i+7
                        // and the status bytes are 32 to 35.
                        Int32 length = processdatain.Count()-4;
                            length = (int)length / 4;
                        byte[] tmpbyte=new byte[length];
                        ProcessDataInText = "";
                        for(Int32 i=0;i<4;i++){
                            Array.Copy(processdatain, i*length, tmpbyte, 0,length);

                            IOLDeviceList[i].ProcessDataInText =
                                String.Join(" ", tmpbyte.Select(x => x.ToString(represenationFormat)).ToArray()) + "\n";

                            // Unlike the larger layouts, the raw value here is exactly the same
                            // slice that is shown as text.
                            IOLDeviceList[i].ProcessDataInRawValue = new byte[length];
                            Array.Copy(processdatain, i * length, IOLDeviceList[i].ProcessDataInRawValue, 0,
                                length);

                        }

                        tmpbyte = new byte[4];
                        Array.Copy(processdatain, processdatain.Count()-4, tmpbyte, 0,4);
                       for (int i = 0; i < 4; i++)
                       {
                           IOLDeviceList[i].ProcessDataInText += "Status: " + tmpbyte[i].ToString(represenationFormat);
                       }
                        
                    }
                    else if (processdatain.Count() > 8)
                    {
                    // length is the byte count rounded up to the next multiple of 8, plus 8 more
                    // when it is already a multiple. Each row holds length/4 bytes. For example,
                    // 20 bytes give length 24 and rows of 6, so the output has lines of 6, 6, 6
                    // and 2 bytes.
                    var length = processdatain.Count() + (8 - (processdatain.Count() % 8));
                    byte[] tmpbyte = new byte[length / 4];
                    ProcessDataInText = "";
                    int i = 0;
                    while (i < processdatain.Count())
                    {
                        // Math.Min shortens the final row to the bytes still left, so the copy
                        // never reads past the end.
                        tmpbyte = new byte[Math.Min(length / 4, processdatain.Count() - i)];
                        Array.Copy(processdatain, i, tmpbyte, 0,tmpbyte.Length);
                        ProcessDataInText += String.Join(" ", tmpbyte.Select(x => x.ToString(represenationFormat)).ToArray());
                        i+= tmpbyte.Length;
                        // A newline is added only between rows, so the text has no trailing line
                        // break.
                        if(i<processdatain.Count()){
                            ProcessDataInText+="\n";
                        }

                    }

                }
                    else{
                        // Buffers of up to 8 bytes that match no other branch become one
                        // space-separated line; an empty array gives an empty string.
                        ProcessDataInText =
                            String.Join(" ", processdatain.Select(x => x.ToString(represenationFormat)).ToArray());
                    }
                }
                catch (Exception e)
                {
                    // Only the module index is logged, not the exception. Device entries may
                    // already hold partly rebuilt text when an exception occurs partway through a
                    // branch.
                    CreateLogEntry(LogLevel.Error,"Failed to set input data for module with index "+ APIndex );
                }
            }
        }
    }
}
