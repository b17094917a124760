/*
 * Holds identification data as bindable properties: serial number, product key, module code,
 * hardware revision, three MAC strings, production plant, PCBA identifier, production date and
 * test revision. Each setter stores the value and then raises PropertyChanged through
 * ObservableObject, so bound views refresh on every assignment.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;


namespace AP_Tool.ObjectModels
{
    public class AP_ASIC_Information_Memory : ObservableObject
    {
        private UInt32 _serial_number;
        public UInt32 SerialNumber
        {
            get { return _serial_number; }
            set
            {
                _serial_number = value;
                // OnPropertyChanged receives the property name through CallerMemberName. It fires
                // even when the new value equals the old one, because no comparison is made.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// String properties without an initializer start as null, not empty, so consumers must
        /// handle null until a value is set.
        /// </summary>
        private string _product_key;
        public string ProductKey
        {
            get { return _product_key; }
            set
            {
                _product_key = value;
                OnPropertyChanged();
            }
        }

        private UInt32 _module_code;
        public UInt32 ModuleCode
        {
            get { return _module_code; }
            set
            {
                _module_code = value;
                OnPropertyChanged();
            }
        }

        private UInt16 _hw_revision;
        public UInt16 HWRevision
        {
            get { return _hw_revision; }
            set
            {
                _hw_revision = value;
                OnPropertyChanged();
            }
        }

        private string _mac1;
        public string MAC1
        {
            get { return _mac1; }
            set
            {
                _mac1 = value;
                OnPropertyChanged();
            }
        }

        private string _mac2;
        public string MAC2
        {
            get { return _mac2; }
            set
            {
                _mac2 = value;
                OnPropertyChanged();
            }
        }

        private string _mac3;
        public string MAC3
        {
            get { return _mac3; }
            set
            {
                _mac3 = value;
                OnPropertyChanged();
            }
        }

        private string _production_plant;
        public string ProductionPlant
        {
            get { return _production_plant; }
            set
            {
                _production_plant = value;
                OnPropertyChanged();
            }
        }

        private string _pcba_id;
        public string PCBAID
        {
            get { return _pcba_id; }
            set
            {
                _pcba_id = value;
                OnPropertyChanged();
            }

        }

        /// <summary>
        /// Set from the local clock when the object is constructed, so a new instance shows its
        /// creation moment rather than a blank date.
        /// </summary>
        private DateTime _production_date = DateTime.Now;
        public DateTime ProductionDate
        {
            get { return _production_date; }
            set
            {
                _production_date = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Defaults to the text 1.0 until a caller assigns another revision.
        /// </summary>
        private string _production_test_rev = "1.0";
        public string ProductionTestRev
        {
            get { return _production_test_rev; }
            set
            {
                _production_test_rev = value;
                OnPropertyChanged();
            }
        }
    }
}
