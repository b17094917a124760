using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Linq;

namespace AP_Tool.ObjectModels
{
    /// <summary>
    /// struct defining one diagnosis entry as defined in SMIv1.1, chapter 10.2.6
    /// </summary>
    public struct SMIDiagEntry
    {
        public byte Qualifier;
        public UInt16 EventCode;

        public SMIDiagEntry(byte qualifier, UInt16 event_code)
        {
            Qualifier = qualifier;
            EventCode = event_code;
        }
    }

    /// <summary>
    /// Class to represent the SMI port status (SMIv1.1, chapter 10.2.5)
    /// </summary>
    public class SMIPortStatus : ObservableObject
    {
        byte portState;
        byte pQI;
        byte revisionID;
        byte transmissionRate;
        byte masterCycleTime;
        byte inputDataLength;
        byte outputDataLength;
        UInt16 vendorID;
        UInt32 deviceID;
        byte numberDiagEntries;
        System.Collections.ObjectModel.ObservableCollection<SMIDiagEntry> diagEntries;
        string productIDString;
        string serialNumberString;

        public SMIPortStatus()
        {
            this.PortState = 0;
            this.PQI = 0;
            this.RevisionID = 0;
            this.TransmissionRate = 0;
            this.MasterCycleTime = 0;
            this.InputDataLength = 0;
            this.OutputDataLength = 0;
            this.VendorID = 0;
            this.DeviceID = 0;
            this.NumberDiagEntries = 0;
            this.DiagEntries = new System.Collections.ObjectModel.ObservableCollection<SMIDiagEntry>();
            this.ProductIDString = "";
            this.SerialNumberString = "";
        }

        public byte PortState
        {
            get { return this.portState; }
            set {
                this.portState = value;
                this.OnPropertyChanged(nameof(this.PortState));
            }
        }

        public byte PQI
        {
            get { return this.pQI; }
            set
            {
                this.pQI = value;
                this.OnPropertyChanged(nameof(this.PQI));
            }
        }

        public byte RevisionID
        {
            get { return this.revisionID; }
            set
            {
                this.revisionID = value;
                this.OnPropertyChanged(nameof(this.RevisionID));
            }
        }

        public byte TransmissionRate
        {
            get { return this.transmissionRate; }
            set
            {
                this.transmissionRate = value;
                this.OnPropertyChanged(nameof(this.TransmissionRate));
            }
        }

        public byte MasterCycleTime
        {
            get { return this.masterCycleTime; }
            set
            {
                this.masterCycleTime = value;
                this.OnPropertyChanged(nameof(this.MasterCycleTime));
            }
        }

        public byte InputDataLength
        {
            get { return this.inputDataLength; }
            set
            {
                this.inputDataLength = value;
                this.OnPropertyChanged(nameof(this.InputDataLength));
            }
        }

        public byte OutputDataLength
        {
            get { return this.outputDataLength; }
            set
            {
                this.outputDataLength = value;
                this.OnPropertyChanged(nameof(this.OutputDataLength));
            }
        }

        public UInt16 VendorID
        {
            get { return this.vendorID; }
            set
            {
                this.vendorID = value;
                this.OnPropertyChanged(nameof(this.VendorID));
            }
        }

        public UInt32 DeviceID
        {
            get { return this.deviceID; }
            set
            {
                this.deviceID = value;
                this.OnPropertyChanged(nameof(this.DeviceID));
            }
        }

        public byte NumberDiagEntries
        {
            get { return this.numberDiagEntries; }
            set
            {
                this.numberDiagEntries = value;
                this.OnPropertyChanged(nameof(this.NumberDiagEntries));
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<SMIDiagEntry> DiagEntries
        {
            get { return this.diagEntries; }
            set
            {
                this.diagEntries = value;
                this.OnPropertyChanged(nameof(this.DiagEntries));
            }
        }

        public string ProductIDString
        {
            get { return this.productIDString; }
            set
            {
                this.productIDString = value;
                this.OnPropertyChanged(nameof(this.ProductIDString));
            }
        }

        public string SerialNumberString
        {
            get { return this.serialNumberString; }
            set
            {
                this.serialNumberString = value;
                this.OnPropertyChanged(nameof(this.SerialNumberString));
            }
        }

        /// <summary>
        /// Function to parse a given SMI_GetConfiguredDevices() request into a SMI Port status object.
        /// </summary>
        /// <param name="rawDataContent">raw data content as returned from Cpx.SMI_GetPortStatus()</param>
        /// <returns>0 == no error, 1 == array to small for mandatory fields, 2 == array to small for diagnostic entries, 3 == array to small for product id string, 4 == array to small for serial number string</returns>
        public int ParseRawDataContent(byte[] rawDataContent)
        {
            int current_parsing_pos = 0;

            // check if rawDataContent array long enough to parse the mandatory parameters of data content
            if (rawDataContent == null || rawDataContent.Length < 12 + 2)
            {
                return 0x01;
            }

            // parse mandatory parameters of data content
            this.PortState = rawDataContent[0];
            this.PQI = rawDataContent[1];
            this.RevisionID = rawDataContent[2];
            this.TransmissionRate = rawDataContent[3];
            this.MasterCycleTime = rawDataContent[4];
            this.InputDataLength = rawDataContent[5];
            this.OutputDataLength = rawDataContent[6];
            // Vendor and device IDs are stored big-endian, so their bytes are reversed before
            // BitConverter reads them on a little-endian host.
            this.VendorID = BitConverter.ToUInt16(rawDataContent.Skip(7).Take(2).Reverse().ToArray(), 0);
            this.DeviceID = BitConverter.ToUInt32(rawDataContent.Skip(9).Take(4).Reverse().ToArray(), 0);
            // On a non-zero return, fields parsed before the failure keep their new values.
            this.NumberDiagEntries = rawDataContent[13];

            // update current parsing pos
            current_parsing_pos = 12 + 2;

            // next check if there are enough data bytes to parse diagnosis entries
            if (rawDataContent.Length < current_parsing_pos + (3 * this.NumberDiagEntries))
            {
                return 0x02;
            }

            // parse diagnosis entries
            this.DiagEntries.Clear();
            for (int i = 0; i < this.NumberDiagEntries; i++)
            {
                // Event codes are stored big-endian, so their bytes are reversed like the vendor and
                // device IDs.
                this.DiagEntries.Add(new SMIDiagEntry(rawDataContent[14 + (i * 3)], BitConverter.ToUInt16(rawDataContent.Skip(15 + (i * 3)).Take(2).Reverse().ToArray(), 0)));
            }

            // update current parsing pos
            current_parsing_pos += 3 * this.NumberDiagEntries;

            // so far we don't know if there will be any further data.

            // check if there are left over data bytes in the rawDataContent array. There may be product id and serial number info if the device supports it.
            if (rawDataContent.Length < current_parsing_pos + 1)
            {
                // no product id, no serial number
                // so everything went well and parsing finished sucessfully
                return 0x00;
            }

            // there may be product id or serial number... check if those two fields are actually available by checking the length field of product id
            if (rawDataContent.Length < current_parsing_pos + 1 + rawDataContent[current_parsing_pos])
            {
                // sadly not enough data available to parse product id
                return 0x03;
            }

            // parse product id
            if (rawDataContent[current_parsing_pos] > 0)
            {
                // Each optional field is one length byte followed by its content. A length of 0
                // leaves the string empty. The content is shown as hyphen-separated hex such as
                // "41-42", not decoded as text.
                this.ProductIDString = BitConverter.ToString(rawDataContent, current_parsing_pos + 1, rawDataContent[current_parsing_pos]);
            }
            else
            {
                this.ProductIDString = "";
            }

            // update current parsing pos
            current_parsing_pos += rawDataContent[current_parsing_pos] + 1;

            // now check if there is data available for serial number field

            // check length for serial number field
            if (rawDataContent.Length < current_parsing_pos + 1)
            {
                // no serial number was present in rawDataContent array so this must be ok!
                return 0x00;
            }
            // check if length of serial number content is consistent
            if (rawDataContent.Length < current_parsing_pos + 1 + rawDataContent[current_parsing_pos])
            {
                // if there is data available for length of serial number field, then the length of the serial number content must also be consistent!
                return 0x04;
            }

            // parse serial number
            if (rawDataContent[current_parsing_pos] > 0)
            {
                this.SerialNumberString = BitConverter.ToString(rawDataContent, current_parsing_pos + 1, rawDataContent[current_parsing_pos]);
            }
            else
            {
                this.SerialNumberString = "";
            }

            // now we are finished


            // in no error case return 0
            return 0;
        }
    }
}
