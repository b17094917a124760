/*
 * Holds one named choice for a field: a simple type, a name and a value, where assigning text to
 * Value converts it to the type's numeric form. The three-argument constructor sets SimpleDataType
 * first because the Value setter picks its conversion by that type; setting Value earlier would
 * convert by whatever type was there before. Each setter returns early when the new value equals
 * the stored one.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using static IODD_Parser.Datatypes;

namespace AP_Tool.ObjectModels
{
    public class IOLinkSingleValueDataTypeT : ObservableObject
    {
        private IOLinkSimpleDataTypeE _simple_data_type;
        string _name;
        object _value;

        public IOLinkSingleValueDataTypeT()
        {
        }

        public IOLinkSingleValueDataTypeT(string name, IOLinkSimpleDataTypeE simple_data_type, object value)
        {
            this.SimpleDataType = simple_data_type;
            this.Name = name;
            this.Value = value;
        }

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                // Equals is called on the incoming value, so the name must not be null. An equal
                // string returns without notifying.
                if (value.Equals(_name))
                    return;
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public object Value
        {
            get
            {
                return _value;
            }

            set
            {
                // The incoming value must not be null. Equals also compares runtime types, so the
                // text "5" never matches a stored 5 and is parsed again.
                if (value.Equals(_value))
                    return;

                switch (this.SimpleDataType)
                {
                    case IOLinkSimpleDataTypeE.BooleanT:
                    {
                        // Convert.ToBoolean accepts bools, numbers (nonzero is true) and the
                        // strings "True" and "False". Other input throws and nothing is stored.
                        _value = Convert.ToBoolean(value);
                    } break;

                    case IOLinkSimpleDataTypeE.UIntegerT:
                    {
                        // Only strings are parsed. Any other object, such as a boxed int, is
                        // stored unchanged, so the runtime type of _value follows the caller's.
                        if(value.GetType() == typeof(string))
                        {
                            try
                            {
                                // A parse failure, such as "abc" or "-1", is swallowed: _value
                                // keeps its old content, yet PropertyChanged still fires.
                                _value = UInt64.Parse((string)value);
                            }
                            catch { }
                        }
                        else
                        {
                            _value = value;
                        }
                    } break;

                    case IOLinkSimpleDataTypeE.IntegerT:
                    {
                        if (value.GetType() == typeof(string))
                        {
                            try
                            {
                                _value = Int64.Parse((string)value);
                            }
                            catch { }
                        }
                        else
                        {
                            _value = value;
                        }
                    } break;

                    case IOLinkSimpleDataTypeE.Float32T:
                    {
                        if (value.GetType() == typeof(string))
                        {
                            try
                            {
                                // float.Parse uses the current culture, so whether "1.5" or "1,5"
                                // parses depends on the machine's settings.
                                _value = float.Parse((string)value);
                            }
                            catch { }
                        }
                        else
                        {
                            _value = value;
                        }
                    } break;

                    // Strings are stored as given. A type with no case here leaves _value
                    // untouched but still notifies.
                    case IOLinkSimpleDataTypeE.StringT:
                    {
                        _value = value;
                    } break;
                }

                OnPropertyChanged("Value");
            }
        }

        public IOLinkSimpleDataTypeE SimpleDataType
        {
            get
            {
                return _simple_data_type;
            }

            set
            {
                // Changing the type does not reconvert the stored Value; conversion happens only
                // on the next Value assignment.
                if (value.Equals(_simple_data_type))
                    return;
                _simple_data_type = value;
                OnPropertyChanged("SimpleDataType");
            }
        }
    }
}
