/*
 * Two observable models for an export: a configuration with a name and IP address, and one
 * connection with names, variable numbers and sizes. Each setter stores the value and raises a
 * change notification on every assignment, without comparing it to the old value. Neither class
 * checks its values.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Net;

namespace AP_Tool.ObjectModels
{
    public class OmronExportConfiguration : ObservableObject
    {
        private string _name;
        private IPAddress _ip_address;
        /// <summary>
        /// The name starts empty here; the IP address stays null until set.
        /// </summary>
        public OmronExportConfiguration() 
        {
            this.Name = "";
        }
        public OmronExportConfiguration(string name)
        {
            this.Name = name;
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public IPAddress IPAddress
        {
            get { return _ip_address; }
            set
            {
                _ip_address = value;
                OnPropertyChanged("IPAddress");
            }
        }
    }

    /// <summary>
    /// One connection entry; every member is a bindable property backed by the fields below.
    /// </summary>
    public class OmronExportConnection : ObservableObject
    {
        /// <summary>
        /// The text fields stay null until set, since the constructor assigns nothing.
        /// </summary>
        string connectionName, targetDevice, connectionIO;
        /// <summary>
        /// Unsigned 16-bit, so each value lies between 0 and 65535 and starts at 0.
        /// </summary>
        ushort targetVariableInput, targetVariableOutput, sizeInput, sizeOutput;
        string originatorVariableInput, originatorVariableOutput;

        public OmronExportConnection() { }
        
        public string ConnectionName
        {
            get { return connectionName; }
            set
            {
                connectionName = value;
                OnPropertyChanged("ConnectionName");
            }
        }

        public string TargetDevice
        {
            get { return targetDevice; }
            set
            {
                targetDevice = value;
                OnPropertyChanged("TargetDevice");
            }
        }

        public string ConnectionIO
        {
            get { return connectionIO; }
            set
            {
                connectionIO = value;
                OnPropertyChanged("ConnectionIO");
            }
        }

        public ushort TargetVariableInput
        {
            get { return targetVariableInput; }
            set
            {
                targetVariableInput = value;
                OnPropertyChanged("TargetVariableInput");
            }
        }

        public ushort TargetVariableOutput
        {
            get { return targetVariableOutput; }
            set
            {
                targetVariableOutput = value;
                OnPropertyChanged("TargetVariableOutput");
            }
        }

        public ushort SizeInput
        {
            get { return sizeInput; }
            set
            {
                sizeInput = value;
                OnPropertyChanged("SizeInput");
            }
        }

        public ushort SizeOutput
        {
            get { return sizeOutput; }
            set
            {
                sizeOutput = value;
                OnPropertyChanged("SizeOutput");
            }
        }

        /// <summary>
        /// Unlike the target variables, which are numbers, the originator variables are stored as
        /// text.
        /// </summary>
        public string OriginatorVariableInput
        {
            get { return originatorVariableInput; }
            set
            {
                originatorVariableInput = value;
                OnPropertyChanged("OriginatorVariableInput");
            }
        }

        public string OriginatorVariableOutput
        {
            get { return originatorVariableOutput; }
            set
            {
                originatorVariableOutput = value;
                OnPropertyChanged("OriginatorVariableOutput");
            }
        }

    }
}
