/*
 * Holds one process-data or parameter entry for data binding: an ID, a name, a data type from the
 * IODD parser, a bit length, the simple-typed items it contains and a condition value. Every
 * setter stores the new value and then raises PropertyChanged with the property's name, even when
 * the value is unchanged, so bound views refresh on each assignment. Replacing DataCollection
 * notifies only about the swap itself; changes inside the collection come through its own
 * collection events.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.ObjectModel;
using static IODD_Parser.Datatypes;

namespace AP_Tool.ObjectModels
{
    public class IOLinkData : ObservableObject
    {
        string _id;
        string _name;
        IOLinkDataTypeE _type;
        ushort _bit_length;
        /// <summary>
        /// Starts null and nothing here creates it, so readers must handle a null collection until
        /// the setter has been called.
        /// </summary>
        ObservableCollection<IOLinkSimpleDataType> _data_collection;
        ushort _condition_value;

        public string ID
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value; OnPropertyChanged("ID");
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public ushort BitLength
        {
            get
            {
                return _bit_length;
            }

            set
            {
                _bit_length = value;
                OnPropertyChanged("BitLength");
            }
        }

        public IOLinkDataTypeE Type
        {
            get
            {
                return _type;
            }

            set
            {
                _type = value;
                OnPropertyChanged("Type");
            }
        }

        public ObservableCollection<IOLinkSimpleDataType> DataCollection
        {
            get
            {
                return _data_collection;
            }

            set
            {
                _data_collection = value;
                OnPropertyChanged("DataCollection");
            }
        }

        public ushort ConditionValue
        {
            get
            {
                return _condition_value;
            }

            set
            {
                _condition_value = value;
                OnPropertyChanged("ConditionValue");
            }
        }
    }
}
