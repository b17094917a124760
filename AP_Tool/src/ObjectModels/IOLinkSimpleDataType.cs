/*
 * Models one typed field of an IOLinkData entry for two-way binding: its name, offset, length,
 * simple type, and current value both as a typed object and as display text. Type decides how
 * Value is stored and read, so Type must be set before Value, and setting Value also refreshes
 * StringValue for numeric types. IsSingleValue, SingleValues and SelectedSingleValue hold a list
 * of IOLinkSingleValueDataTypeT choices and the one picked; nothing here links that pick to Value.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.ObjectModel;
using static IODD_Parser.Datatypes;

namespace AP_Tool.ObjectModels
{
    public class IOLinkSimpleDataType : ObservableObject
    {
        public IOLinkSimpleDataType()
        {
            
        }

        private IOLinkSimpleDataTypeE _type;
        /// <summary>
        /// Typed storage whose member is chosen by Type, so changing Type after a value was set
        /// makes the getter read a different member.
        /// </summary>
        private IOLinkValueUnion _value;
        /// <summary>
        /// Starts empty so bindings get text rather than null before any value is set.
        /// </summary>
        private string _string_value = "";
        private string _name;
        private UInt16 _offset;
        private UInt16 _length;
        private bool _is_single_value;
        private ObservableCollection<IOLinkSingleValueDataTypeT> _single_values;
        private IOLinkSingleValueDataTypeT _selected_single_value;

        public IOLinkSimpleDataTypeE Type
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

        public bool IsSingleValue
        {
            get
            {
                return _is_single_value;
            }

            set
            {
                _is_single_value = value;
                OnPropertyChanged("IsSingleValue");
            }
        }

        public ObservableCollection<IOLinkSingleValueDataTypeT> SingleValues
        {
            get
            {
                return _single_values;
            }

            set
            {
                // Equals on a collection compares references, so only the same instance is
                // skipped. A null value always passes and raises PropertyChanged.
                if (value != null && (value.Equals(_single_values)))
                    return;

                _single_values = value;
                OnPropertyChanged("SingleValues");
            }
        }

        public IOLinkSingleValueDataTypeT SelectedSingleValue
        {
            get
            {
                return _selected_single_value;
            }

            set
            {
                _selected_single_value = value;
                OnPropertyChanged("SelectedSingleValue");
            }
        }

        public object Value
        {
            get
            {
                // Returns the member of _value that matches Type, boxed. StringT and any other
                // type yield an empty string rather than null.
                switch(this.Type)
                {
                    case IOLinkSimpleDataTypeE.IntegerT:
                        return _value.IntegerT;
                    case IOLinkSimpleDataTypeE.UIntegerT:
                        return _value.UIntegerT;
                    case IOLinkSimpleDataTypeE.BooleanT:
                        return _value.BooleanT;
                    case IOLinkSimpleDataTypeE.Float32T:
                        return _value.Float32T;
                    default:
                        return "";
                }
            }

            set
            {
                // Converts the incoming object by the current Type: with UIntegerT the string "42"
                // stores 42 and sets StringValue to "42". Input that Convert cannot handle, such
                // as "abc" or "-1" for UIntegerT, throws before anything is stored or notified.
                switch (this.Type)
                {
                    case IOLinkSimpleDataTypeE.IntegerT:
                        _value.IntegerT = Convert.ToInt64(value);
                        this.StringValue = _value.IntegerT.ToString();
                        break;

                    case IOLinkSimpleDataTypeE.UIntegerT:
                        _value.UIntegerT = Convert.ToUInt64(value);
                        this.StringValue = _value.UIntegerT.ToString();
                        break;

                    case IOLinkSimpleDataTypeE.Float32T:
                        _value.Float32T = Convert.ToSingle(value);
                        this.StringValue = _value.Float32T.ToString();
                        break;

                    // Booleans update only _value, and StringValue keeps whatever text it had.
                    case IOLinkSimpleDataTypeE.BooleanT:
                        _value.BooleanT = Convert.ToBoolean(value);
                        break;

                    // For any other type nothing is stored and the text is cleared, yet
                    // PropertyChanged for Value still fires.
                    default:
                        this.StringValue = "";
                        break;
                }

                OnPropertyChanged("Value");
            }
        }

        public string StringValue
        {
            get
            {
                return _string_value;
            }

            set
            {
                _string_value = value;
                OnPropertyChanged("StringValue");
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

        public UInt16 Offset
        {
            get
            {
                return _offset;
            }

            set
            {
                _offset = value;
                OnPropertyChanged("Offset");
            }
        }

        public UInt16 Length
        {
            get
            {
                return _length;
            }

            set
            {
                _length = value;
                OnPropertyChanged("Length");
            }
        }

    }
}
