/*
 * Observable settings for one export: a name, an IP address, three lists of numbered assembly
 * choices with the selected entry of each, and three on/off options. Every property setter stores
 * the value and raises a change notification, even when the value is unchanged. Only the
 * constructor taking a name fills the lists and picks defaults; the parameterless one leaves the
 * lists empty and the selections null.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.Net;

namespace AP_Tool.ObjectModels
{
    public class L5XExportConfiguration : ObservableObject
    {
        IPAddress _ip_address;
        string _name;
        GenericAssembly _selected_io_assembly;
        GenericAssembly _selected_config_assembly;
        GenericAssembly _selected_status_assembly;
        /// <summary>
        /// The lists are public fields as well as properties; assigning a field directly raises no
        /// change notification, unlike the matching setter.
        /// </summary>
        public ObservableCollection<GenericAssembly> _io_assembly_list = new();
        public ObservableCollection<GenericAssembly> _config_assembly_list = new();
        public ObservableCollection<GenericAssembly> _status_assembly_list = new();


        #region CPX Bridge Options
        /// <summary>
        /// These three options start as true under both constructors, since field initialisers run
        /// before either constructor body.
        /// </summary>
        bool _webserver_enable = true;
        bool _webserver_write_access = true;
        bool _snmp_enable = true;
        #endregion
        public L5XExportConfiguration() 
        {
            this.Name = "";
        }

        /// <summary>
        /// Each list is filled before its selection, because every default is taken by index from
        /// its list: I/O option 0, configuration option 1, status option 2.
        /// </summary>
        public L5XExportConfiguration(string name) 
        {
            IOAssemblyList = new ObservableCollection<GenericAssembly>()
            {
                new GenericAssembly(0, "Using Exact I/O length and Nested DINT datatype"),
                new GenericAssembly(1, "Using exact I/O length and best fitting datatype (memory optimized)")
            };
            // The selections hold references to list entries. GenericAssembly does not override
            // Equals, so a selection matches a list entry only when it is that same object.
            SelectedIOAssembly = IOAssemblyList[0];

            ConfigAssemblyList = new ObservableCollection<GenericAssembly>()
            {
                new GenericAssembly(0, "Disabled"),
                new GenericAssembly(1, "Complete System"),
                new GenericAssembly(2, "Module specific")
            };
            SelectedConfigAssembly = ConfigAssemblyList[1];

            StatusAssemblyList = new ObservableCollection<GenericAssembly>()
            {
                new GenericAssembly(0, "None"),
                new GenericAssembly(1, "Global Diagnosis"),
                new GenericAssembly(2, "Global & Module Diagnosis")
            };
            SelectedStatusAssembly = StatusAssemblyList[2];
            this.Name = name; 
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

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }
        /// <summary>
        /// Replacing a list leaves the matching selection unchanged, so it may then refer to an
        /// object that is not in the new list.
        /// </summary>
        public ObservableCollection<GenericAssembly> IOAssemblyList
        {
            get { return _io_assembly_list; }
            set
            {
                _io_assembly_list = value;
                OnPropertyChanged("IOAssemblyList");
            }
        }

        public GenericAssembly SelectedIOAssembly
        {
            get { return _selected_io_assembly; }
            set
            {
                _selected_io_assembly = value;
                OnPropertyChanged("SelectedIOAssembly");
            }
        }

        public ObservableCollection<GenericAssembly> ConfigAssemblyList
        {
            get { return _config_assembly_list; }
            set
            {
                _config_assembly_list = value;
                OnPropertyChanged("ConfigAssemblyList");
            }
        }

        public GenericAssembly SelectedConfigAssembly
        {
            get { return _selected_config_assembly; }
            set
            {
                _selected_config_assembly = value;
                OnPropertyChanged("SelectedConfigAssembly");
            }
        }

        public ObservableCollection<GenericAssembly> StatusAssemblyList
        {
            get { return _status_assembly_list; }
            set
            {
                _status_assembly_list = value;
                OnPropertyChanged("StatusAssemblyList");
            }
        }

        public GenericAssembly SelectedStatusAssembly
        {
            get { return _selected_status_assembly; }
            set
            {
                _selected_status_assembly = value;
                OnPropertyChanged("SelectedStatusAssembly");
            }
        }



        public bool WebserverEnable
        {
            get { return _webserver_enable; }
            set
            {
                _webserver_enable = value;
                OnPropertyChanged("WebserverEnable");
            }
        }

        public bool WebserverWriteAccess
        {
            get { return _webserver_write_access; }
            set
            {
                _webserver_write_access = value;
                OnPropertyChanged("WebserverWriteAccess");
            }
        }

        public bool SnmpEnable
        {
            get { return _snmp_enable; }
            set
            {
                _snmp_enable = value;
                OnPropertyChanged("SnmpEnable");
            }
        }

    }


}
