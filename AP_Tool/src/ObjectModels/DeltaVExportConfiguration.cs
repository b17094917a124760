/*
 * Observable export settings of a name and an IP address. Each setter raises a change notification
 * on every assignment, even with an unchanged value. The parameterless constructor starts with an
 * empty name, and the address starts null.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Net;

namespace AP_Tool.ObjectModels
{
    public class DeltaVExportConfiguration : ObservableObject
    {
        private string _name;
        private IPAddress _ip_address;
        public DeltaVExportConfiguration()
        {
            this.Name = "";
        }
        public DeltaVExportConfiguration(string name)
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
}
