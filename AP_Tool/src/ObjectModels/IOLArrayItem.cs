/*
 * Holds one typed element of an IO-Link array for data binding: its name, bit position and width,
 * data type, access restriction and current value, each raising a change notification only when
 * the stored value actually changes. The parameterized constructor fills in the layout fields,
 * then assigns SimpleDataType before a zero-like Value, because the Value setter picks its
 * conversion from SimpleDataType. The Value setter turns strings into the numeric type that
 * matches SimpleDataType and stores other inputs as given.
 */
using AP_Tool.Helper;
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace AP_Tool.ObjectModels
{
    public class IOLArrayItem : ObservableObject
    {
        private string _name;
        private ushort _bit_offset;
        private ushort _bit_length;
        private IOLinkSimpleDataTypeE _simple_data_type;
        private IOLAccessRights _access_right_restriction;
        private Object _value;

        public IOLArrayItem()
        {
        }

        /// <summary>
        /// A type with no case below leaves SimpleDataType at the enum default and Value null. It
        /// logs a warning only when both the device and its module reference exist, so a null
        /// device is accepted.
        /// </summary>
        public IOLArrayItem(IOLDevice iol_device, IOLinkSimpleDataTypeE type, ushort bit_length, ushort bit_offset, string name)
        {
			this.BitLength = bit_length;
			this.BitOffset = bit_offset;
			this.Name = name;
			// Each case sets SimpleDataType before Value; swapping the two would make the Value
			// setter convert against the previous type.
			switch (type)
			{
				case IOLinkSimpleDataTypeE.BooleanT:
					this.SimpleDataType = IOLinkSimpleDataTypeE.BooleanT;
					this.Value = false;
					break;

				case IOLinkSimpleDataTypeE.IntegerT:
					this.SimpleDataType = IOLinkSimpleDataTypeE.IntegerT;
					this.Value = Convert.ToInt64(0);
					break;

				case IOLinkSimpleDataTypeE.UIntegerT:
					this.SimpleDataType = IOLinkSimpleDataTypeE.UIntegerT;
					this.Value = Convert.ToUInt64(0);
					break;

				case IOLinkSimpleDataTypeE.Float32T:
					this.SimpleDataType = IOLinkSimpleDataTypeE.Float32T;
					this.Value = Convert.ToSingle(0);
					break;

				case IOLinkSimpleDataTypeE.StringT:
					this.SimpleDataType = IOLinkSimpleDataTypeE.StringT;
					// The length in characters is bit_length / 8 with integer division, so 64 bits
					// gives eight NUL characters and 12 bits gives one.
					char[] charArray = new char[bit_length / 8];
					this.Value = new string(charArray);
					break;

				case IOLinkSimpleDataTypeE.OctectStringT:
					this.SimpleDataType = IOLinkSimpleDataTypeE.OctectStringT;
					// A zeroed buffer of bit_length / 8 bytes (16 bits gives two zero bytes) is
					// turned into its octet-string form by the helper.
					byte[] byteArray = new byte[bit_length / 8];
					Array.Clear(byteArray, 0, bit_length / 8);
					this.Value = IOLinkHelpers.ByteArrayToOctetString(byteArray);
					break;

				default:
					if (iol_device != null && iol_device.APModuleRef != null)
					{
						iol_device.APModuleRef.CreateLogEntry(LogLevel.Warning, "Missing processing of IOL Datatype in IOLArrayItem: " + type.ToString());
					}
					break;
			}
		}

        public string Name
        {
            get => _name;
            set
            {
                if (value.Equals(_name)) return;
                
                _name = value;
                OnPropertyChanged();
            }
        }

        public ushort BitOffset
        {
            get => _bit_offset;
            set
            {
                if (value.Equals(_bit_offset)) return;

                _bit_offset = value;
                OnPropertyChanged();
            }
        }

        public ushort BitLength
        {
            get => _bit_length;
            set
            {
                if (value.Equals(_bit_length)) return;

                _bit_length = value;
                OnPropertyChanged();
            }
        }

        public IOLinkSimpleDataTypeE SimpleDataType
        {
            get => _simple_data_type;
            set
            {
                if (value.Equals(_simple_data_type)) return;

                _simple_data_type = value;
                OnPropertyChanged();
            }
        }

        public IOLAccessRights AccessRightRestriction
        {
            get => _access_right_restriction;
            set
            {
                if (value.Equals(_access_right_restriction)) return;

                _access_right_restriction = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds a bool, long, ulong, float or string depending on SimpleDataType. Numeric strings
        /// are parsed, while other numeric inputs keep their own runtime type unconverted, so an
        /// int 5 stays an int.
        /// </summary>
        public Object Value
        {
            get => _value;
            set
            {
                if (value != null)
                {
                    // An equal non-null value returns early with no notification. The string "5"
                    // is not equal to a stored ulong 5, so it is parsed and stored again.
                    if (value.Equals(_value)) return;

                    // A parse or cast failure is swallowed and leaves the previous value in place.
                    // The notification below still fires, as it also does when SimpleDataType
                    // matches no case.
                    try
                    {
                        switch (this.SimpleDataType)
                        {
                            case IOLinkSimpleDataTypeE.BooleanT:
                                // A non-bool input such as the string "true" fails this cast and
                                // ends in the catch block.
                                this._value = (bool)value;
                                break;

                            case IOLinkSimpleDataTypeE.UIntegerT:
                                if (value.GetType() == typeof(string))
                                {
                                    this._value = ulong.Parse((string)value);
                                }
                                else
                                {
                                    this._value = value;
                                }
                                break;

                            case IOLinkSimpleDataTypeE.IntegerT:
                                if (value.GetType() == typeof(string))
                                {
                                    this._value = long.Parse((string)value);
                                }
                                else
                                {
                                    this._value = value;
                                }
                                break;

                            case IOLinkSimpleDataTypeE.Float32T:
                                if (value.GetType() == typeof(string))
                                {
                                    // float.Parse uses the current culture's number format, so the
                                    // decimal separator it accepts depends on the machine's
                                    // settings.
                                    this._value = float.Parse((string)value);
                                }
                                else
                                {
                                    this._value = value;
                                }
                                break;

                            case IOLinkSimpleDataTypeE.StringT:
                            case IOLinkSimpleDataTypeE.OctectStringT:
                                this._value = value;
                                break;
                        }
                    }
                    catch
                    {
                        
                    }
                }
                else
                {
                    // Null is stored for every type and always raises a notification, even when
                    // the value was already null.
                    this._value = value;
                }
                
                OnPropertyChanged();
            }
        }
	}
}
