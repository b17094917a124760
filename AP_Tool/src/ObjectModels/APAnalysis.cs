/*
 * Holds a set of diagnostic series as in-memory lists. Most entries are ushort arrays, port mode
 * and link state entries are byte arrays, and load, temperature, diagnostic state, uptime and time
 * are lists of single scalar values. The constructor gives every property an empty list, so a new
 * instance exposes no null list until a caller assigns one. Every setter stores the value only
 * when object.Equals reports a difference, and no setter raises a change notification. Each
 * property carries XmlIgnore, so XmlSerializer writes and reads none of this data.
 */
using System;
using System.Collections.Generic;

namespace AP_Tool.ObjectModels
{
    /// <summary>
    /// Nothing here ties an entry of one list to an entry of another. List lengths can therefore
    /// differ, and readers cannot assume that index i means the same sample across lists.
    /// </summary>
    public class APAnalysis
    {
        /// <summary>
        /// Each list is a separate new instance, so adding to one leaves all the others unchanged.
        /// </summary>
        public APAnalysis()
        {
            CRCErrors = new List<ushort[]>();
            DecodeErrors = new List<ushort[]>();
            ProtocolErrors = new List<ushort[]>();
            InvalidSlotCounter = new List<ushort[]>();
            MaxEVM = new List<ushort[]>();
            AGC = new List<ushort[]>();
            DCGain = new List<ushort[]>();
            ACGain = new List<ushort[]>();
            AgcMin = new List<ushort[]>();
            AgcMax = new List<ushort[]>();
            PortModeChanges = new List<ushort[]>();
            LinkStateChanges = new List<ushort[]>();
            PortMode = new List<byte[]>();
            LinkState = new List<byte[]>();
            SoftResetCounter = new List<ushort[]>();
            HardResetCounter = new List<ushort[]>();
            ULoad = new List<ushort>();
            // Writes the backing field directly rather than going through UElsen. That setter only
            // stores the value, so the result matches the other lists.
            uElsen = new List<ushort>();
            Temperature = new List<short>();
            DiagState = new List<byte>();
            Uptime = new List<uint>();
            Time = new List<uint>();
        }

        /// <summary>
        /// After construction this refers to the list created in the constructor, unless a caller
        /// replaces it through CRCErrors.
        /// </summary>
        private List<ushort[]> cRCErrors;
        /// <summary>
        /// XmlIgnore makes XmlSerializer skip the property in both directions, so a serialized
        /// instance carries none of these counters.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<ushort[]> CRCErrors
        {
            get
            {
                return cRCErrors;
            }
            set
            {
                // List<T> does not override Equals, so this is a reference comparison. Assigning
                // the same list instance does nothing, while a different list with identical
                // contents still replaces the stored one. Null is accepted and leaves the property
                // null.
                if (!object.Equals(cRCErrors, value))
                {
                    cRCErrors = value;
                }
            }
        }

        /// <summary>
        /// As with CRCErrors, each entry is a ushort array whose length this class does not fix.
        /// Readers must check an entry's length before indexing it, and each element ranges from 0
        /// to 65535.
        /// </summary>
        private List<ushort[]> decodeErrors;
        [System.Xml.Serialization.XmlIgnore]
        public List<ushort[]> DecodeErrors
        {
            get
            {
                return decodeErrors;
            }
            set
            {
                if (!object.Equals(decodeErrors, value))
                {
                    decodeErrors = value;
                }
            }
        }

        private List<ushort[]> protocolErrors;
        [System.Xml.Serialization.XmlIgnore]
        public List<ushort[]> ProtocolErrors
        {
            get
            {
                return protocolErrors;
            }
            set
            {
                if (!object.Equals(protocolErrors, value))
                {
                    protocolErrors = value;
                }
            }
        }

        private List<ushort[]> invalidSlotCounter;
        [System.Xml.Serialization.XmlIgnore]
        public List<ushort[]> InvalidSlotCounter
        {
            get
            {
                return invalidSlotCounter;
            }
            set
            {
                if (!object.Equals(invalidSlotCounter, value))
                {
                    invalidSlotCounter = value;
                }
            }
        }

        private List<ushort[]> maxEVM;
        [System.Xml.Serialization.XmlIgnore]
        public List<ushort[]> MaxEVM
        {
            get
            {
                return maxEVM;
            }
            set
            {
                if (!object.Equals(maxEVM, value))
                {
                    maxEVM = value;
                }
            }
        }

        private List<ushort[]> aGC;
        [System.Xml.Serialization.XmlIgnore]
        public List<ushort[]> AGC
        {
            get
            {
                return aGC;
            }
            set
            {
                if (!object.Equals(aGC, value))
                {
                    aGC = value;
                }
            }
        }

        private List<ushort[]> dCGain;
        [System.Xml.Serialization.XmlIgnore]
        public List<ushort[]> DCGain
        {
            get
            {
                return dCGain;
            }
            set
            {
                if (!object.Equals(dCGain, value))
                {
                    dCGain = value;
                }
            }
        }

        private List<ushort[]> aCGain;
        [System.Xml.Serialization.XmlIgnore]
        public List<ushort[]> ACGain
        {
            get
            {
                return aCGain;
            }
            set
            {
                if (!object.Equals(aCGain, value))
                {
                    aCGain = value;
                }
            }
        }

        private List<ushort[]> agcMin;
        [System.Xml.Serialization.XmlIgnore]
        public List<ushort[]> AgcMin
        {
            get
            {
                return agcMin;
            }
            set
            {
                if (!object.Equals(agcMin, value))
                {
                    agcMin = value;
                }
            }
        }

        private List<ushort[]> agcMax;
        [System.Xml.Serialization.XmlIgnore]
        public List<ushort[]> AgcMax
        {
            get
            {
                return agcMax;
            }
            set
            {
                if (!object.Equals(agcMax, value))
                {
                    agcMax = value;
                }
            }
        }

        private List<ushort[]> portModeChanges;
        [System.Xml.Serialization.XmlIgnore]
        public List<ushort[]> PortModeChanges
        {
            get
            {
                return portModeChanges;
            }
            set
            {
                if (!object.Equals(portModeChanges, value))
                {
                    portModeChanges = value;
                }
            }
        }

        private List<ushort[]> linkStateChanges;
        [System.Xml.Serialization.XmlIgnore]
        public List<ushort[]> LinkStateChanges
        {
            get
            {
                return linkStateChanges;
            }
            set
            {
                if (!object.Equals(linkStateChanges, value))
                {
                    linkStateChanges = value;
                }
            }
        }

        /// <summary>
        /// Unlike the counter lists above, port mode entries are byte arrays, so each element holds
        /// 0 to 255.
        /// </summary>
        private List<byte[]> portMode;
        [System.Xml.Serialization.XmlIgnore]
        public List<byte[]> PortMode
        {
            get
            {
                return portMode;
            }
            set
            {
                if (!object.Equals(portMode, value))
                {
                    portMode = value;
                }
            }
        }

        /// <summary>
        /// Link state entries are byte arrays, like PortMode.
        /// </summary>
        private List<byte[]> linkState;
        [System.Xml.Serialization.XmlIgnore]
        public List<byte[]> LinkState
        {
            get
            {
                return linkState;
            }
            set
            {
                if (!object.Equals(linkState, value))
                {
                    linkState = value;
                }
            }
        }

        private List<ushort[]> softResetCounter;
        [System.Xml.Serialization.XmlIgnore]
        public List<ushort[]> SoftResetCounter
        {
            get
            {
                return softResetCounter;
            }
            set
            {
                if (!object.Equals(softResetCounter, value))
                {
                    softResetCounter = value;
                }
            }
        }

        private List<ushort[]> hardResetCounter;
        [System.Xml.Serialization.XmlIgnore]
        public List<ushort[]> HardResetCounter
        {
            get
            {
                return hardResetCounter;
            }
            set
            {
                if (!object.Equals(hardResetCounter, value))
                {
                    hardResetCounter = value;
                }
            }
        }

        /// <summary>
        /// From here on, each list holds one scalar per entry instead of an array.
        /// </summary>
        private List<ushort> uLoad;
        [System.Xml.Serialization.XmlIgnore]
        public List<ushort> ULoad
        {
            get
            {
                return uLoad;
            }
            set
            {
                if (!object.Equals(uLoad, value))
                {
                    uLoad = value;
                }
            }
        }

        private List<ushort> uElsen;
        [System.Xml.Serialization.XmlIgnore]
        public List<ushort> UElsen
        {
            get
            {
                return uElsen;
            }
            set
            {
                if (!object.Equals(uElsen, value))
                {
                    uElsen = value;
                }
            }
        }

        /// <summary>
        /// Temperature is the only signed series, so entries can be negative, from -32768 to 32767.
        /// </summary>
        private List<short> temperature;
        [System.Xml.Serialization.XmlIgnore]
        public List<short> Temperature
        {
            get
            {
                return temperature;
            }
            set
            {
                if (!object.Equals(temperature, value))
                {
                    temperature = value;
                }
            }
        }

        /// <summary>
        /// Each diagnostic state entry is a single byte, from 0 to 255.
        /// </summary>
        private List<byte> diagState;
        [System.Xml.Serialization.XmlIgnore]
        public List<byte> DiagState
        {
            get
            {
                return diagState;
            }
            set
            {
                if (!object.Equals(diagState, value))
                {
                    diagState = value;
                }
            }
        }

        /// <summary>
        /// Uptime and Time hold unsigned 32-bit values, from 0 to 4,294,967,295, and cannot go
        /// negative.
        /// </summary>
        private List<uint> uptime;
        [System.Xml.Serialization.XmlIgnore]
        public List<uint> Uptime
        {
            get
            {
                return uptime;
            }
            set
            {
                if (!object.Equals(uptime, value))
                {
                    uptime = value;
                }
            }
        }

        private List<uint> time;
        [System.Xml.Serialization.XmlIgnore]
        public List<uint> Time
        {
            get
            {
                return time;
            }
            set
            {
                if (!object.Equals(time, value))
                {
                    time = value;
                }
            }
        }
    }
}
