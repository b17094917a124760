/*
 * Builds an observable model of an array described by an IODD element type, expanding it into one
 * IOLArrayItem per element with its own bit width and bit offset. The constructor checks the
 * runtime type of the item description and picks the matching simple data type from either the
 * common or the 1.0.1 parser namespace. It lays the elements out back to back, so each offset is
 * the element index times the element width. BitLength then holds the width of the whole array,
 * and Encoding records how string elements are decoded.
 */
using System;
using System.Text;
using System.Collections.ObjectModel;
using System.Windows;

using CommunityToolkit.Mvvm.ComponentModel;
using System.CodeDom;

namespace AP_Tool.ObjectModels
{
    public class IOLArray : ObservableObject
    {
        /// <summary>
        /// Total width of the array in bits, set by the constructor as element count times element
        /// width; unlike the other setters this one raises a notification even when the value is
        /// unchanged.
        /// </summary>
        private UInt16 _bit_length;
        public UInt16 BitLength
        {
            get { return _bit_length; }
            set
            {
                _bit_length = value;
                OnPropertyChanged("BitLength");
            }
        }
        private UInt16 _count;
        private bool _sub_index_access_supported;
        private ObservableCollection<IOLArrayItem> _array_items;
        private string _name;
        /// <summary>
        /// Starts as UTF-8 and is replaced by the constructor only for string elements, so arrays
        /// of any other type keep UTF-8.
        /// </summary>
        private System.Text.Encoding encoding = System.Text.Encoding.UTF8;

        /// <summary>
        /// Leaves ArrayItems and Name null, Count and BitLength at zero and Encoding at UTF-8, so
        /// no elements exist until the properties are set.
        /// </summary>
        public IOLArray()
        {
        }

        /// <summary>
        /// The item must not be null, since its GetType() is read before any branch; types are
        /// compared for exact equality, so a subclass of a listed IODD type falls through to the
        /// unknown-type branch.
        /// </summary>
        public IOLArray(IOLDevice iol_device, string id, UInt16 count, bool sub_index_access_supported, object item)
        {
            // ArrayItems is created before any branch adds to it, so an unknown item type still
            // leaves Count set and an empty collection.
            Count = count;
            ArrayItems = new ObservableCollection<IOLArrayItem>();
            Name = id;
            SubIndexAccessSupported = sub_index_access_supported;
            if (item.GetType() == typeof(IODD_Parser.IODD_Common.BooleanT) ||
                item.GetType() == typeof(IODD_Parser.IODD_Common.BooleanT) ||
                item.GetType() == typeof(IODD_Parser.IODD_Common_101.BooleanT) ||
                item.GetType() == typeof(IODD_Parser.IODD_Common_101.BooleanT))
            {
                for (int i = 0; i < count; i++)
                {
                    // Boolean elements are one bit wide, so element i sits at bit offset i; four
                    // elements take offsets 0 to 3 and BitLength becomes 4.
                    ArrayItems.Add(new IOLArrayItem(iol_device, IOLinkSimpleDataTypeE.BooleanT, 1, Convert.ToUInt16(i), "Inst. " + i.ToString()));
                }
                BitLength = count;
            }
            // common
            else if (item.GetType() == typeof(IODD_Parser.IODD_Common.UIntegerT))
            {
                for (int i = 0; i < count; i++)
                {
                    // Element i starts at i times the declared bit length; for count 4 and
                    // bitLength 12 the offsets are 0, 12, 24 and 36 and BitLength is 48.
                    // Convert.ToUInt16 throws OverflowException if an offset exceeds 65535.
                    ArrayItems.Add(new IOLArrayItem(iol_device, IOLinkSimpleDataTypeE.UIntegerT, ((IODD_Parser.IODD_Common.UIntegerT)item).bitLength, Convert.ToUInt16(i*((IODD_Parser.IODD_Common.UIntegerT)item).bitLength), "Inst. " + i.ToString()));
                }
                BitLength = (UInt16)(count * ((IODD_Parser.IODD_Common.UIntegerT)item).bitLength);
            }
            else if (item.GetType() == typeof(IODD_Parser.IODD_Common.IntegerT))
            {
                for (int i = 0; i < count; i++)
                {
                    ArrayItems.Add(new IOLArrayItem(iol_device, IOLinkSimpleDataTypeE.IntegerT, ((IODD_Parser.IODD_Common.IntegerT)item).bitLength, Convert.ToUInt16(i * ((IODD_Parser.IODD_Common.IntegerT)item).bitLength), "Inst. " + i.ToString()));
                }
                BitLength = (UInt16)(count * ((IODD_Parser.IODD_Common.IntegerT)item).bitLength);
            }
            else if (item.GetType() == typeof(IODD_Parser.IODD_Common.Float32T))
            {
                for (int i = 0; i < count; i++)
                {
                    // Float32 elements have a fixed width of 32 bits, so offsets step by 32 and
                    // three elements give BitLength 96.
                    ArrayItems.Add(new IOLArrayItem(iol_device, IOLinkSimpleDataTypeE.Float32T, 32, Convert.ToUInt16(i*32), "Inst. " + i.ToString()));
                }
                BitLength = (UInt16)(count * 32);
            }
            else if (item.GetType() == typeof(IODD_Parser.IODD_Common.StringT))
            {
                IODD_Parser.IODD_Common.StringT string_item = item as IODD_Parser.IODD_Common.StringT;
                for (int i = 0; i < count; i++)
                {
                    // The element width is the fixed byte length times eight; with fixedLength 10
                    // and count 3 each element is 80 bits, at offsets 0, 80 and 160, and BitLength
                    // is 240.
                    ArrayItems.Add(new IOLArrayItem(iol_device, IOLinkSimpleDataTypeE.StringT, (UInt16)(string_item.fixedLength * 8), Convert.ToUInt16(i * ((IODD_Parser.IODD_Common.StringT)item).fixedLength * 8), "Inst. " + i.ToString()));
                }
                BitLength = (UInt16)(count * ((IODD_Parser.IODD_Common.StringT)item).fixedLength * 8);
                // Encoding value 0 selects UTF-8 and 1 selects ASCII; any other value falls back
                // to UTF-8.
                switch (string_item.encoding)
                {
                    case (IODD_Parser.IODD_Common.CharacterEncodingT)(0):
                        Encoding = System.Text.Encoding.UTF8;
                        break;
                    case (IODD_Parser.IODD_Common.CharacterEncodingT)(1):
                        Encoding = System.Text.Encoding.ASCII;
                        break;
                    default:
                        Encoding = System.Text.Encoding.UTF8;
                        break;
                }
            }
            else if (item.GetType() == typeof(IODD_Parser.IODD_Common.OctetStringT))
            {
                IODD_Parser.IODD_Common.OctetStringT octet_item = item as IODD_Parser.IODD_Common.OctetStringT;
                for (int i = 0; i < count; i++)
                {
                    // Octet strings use the same byte-to-bit layout as strings but leave Encoding
                    // at its UTF-8 default.
                    ArrayItems.Add(new IOLArrayItem(iol_device, IOLinkSimpleDataTypeE.OctectStringT, (UInt16)(octet_item.fixedLength * 8), Convert.ToUInt16(i * ((IODD_Parser.IODD_Common.OctetStringT)item).fixedLength * 8), "Inst. " + i.ToString()));
                }
                BitLength = (UInt16)(count * ((IODD_Parser.IODD_Common.OctetStringT)item).fixedLength * 8);
            }
            // 1.0.1
            else if (item.GetType() == typeof(IODD_Parser.IODD_Common_101.UIntegerT))
            {
                // This branch and those after it repeat the layouts above for the 1.0.1 parser
                // types, mapping them to the same simple data types.
                for (int i = 0; i < count; i++)
                {
                    ArrayItems.Add(new IOLArrayItem(iol_device, IOLinkSimpleDataTypeE.UIntegerT, ((IODD_Parser.IODD_Common_101.UIntegerT)item).bitLength, Convert.ToUInt16(i * ((IODD_Parser.IODD_Common_101.UIntegerT)item).bitLength), "Inst. " + i.ToString()));
                }
                BitLength = (UInt16)(count * ((IODD_Parser.IODD_Common_101.UIntegerT)item).bitLength);
            }
            else if (item.GetType() == typeof(IODD_Parser.IODD_Common_101.IntegerT))
            {
                for (int i = 0; i < count; i++)
                {
                    ArrayItems.Add(new IOLArrayItem(iol_device, IOLinkSimpleDataTypeE.IntegerT, ((IODD_Parser.IODD_Common_101.IntegerT)item).bitLength, Convert.ToUInt16(i * ((IODD_Parser.IODD_Common_101.IntegerT)item).bitLength), "Inst. " + i.ToString()));
                }
                BitLength = (UInt16)(count * ((IODD_Parser.IODD_Common_101.IntegerT)item).bitLength);
            }
            else if (item.GetType() == typeof(IODD_Parser.IODD_Common_101.Float32T))
            {
                for (int i = 0; i < count; i++)
                {
                    ArrayItems.Add(new IOLArrayItem(iol_device, IOLinkSimpleDataTypeE.Float32T, 32, Convert.ToUInt16(i * 32), "Inst. " + i.ToString()));
                }
                BitLength = (UInt16)(count * 32);
            }
            else if (item.GetType() == typeof(IODD_Parser.IODD_Common_101.StringT))
            {
                IODD_Parser.IODD_Common_101.StringT string_item = item as IODD_Parser.IODD_Common_101.StringT;
                for (int i = 0; i < count; i++)
                {
                    ArrayItems.Add(new IOLArrayItem(iol_device, IOLinkSimpleDataTypeE.StringT, (UInt16)(string_item.fixedLength*8), Convert.ToUInt16(i * ((IODD_Parser.IODD_Common_101.StringT)item).fixedLength * 8), "Inst. " + i.ToString()));
                }
                BitLength = (UInt16)(count * ((IODD_Parser.IODD_Common_101.StringT)item).fixedLength * 8);
                switch(string_item.encoding)
                {
                    case (IODD_Parser.IODD_Common_101.CharacterEncodingT)(0):
                        Encoding = System.Text.Encoding.UTF8;
                        break;
                    case (IODD_Parser.IODD_Common_101.CharacterEncodingT)(1):
                        Encoding = System.Text.Encoding.ASCII;
                        break;
                    default:
                        Encoding = System.Text.Encoding.UTF8;
                        break;
                }
            }
            else if (item.GetType() == typeof(IODD_Parser.IODD_Common_101.OctetStringT))
            {
                IODD_Parser.IODD_Common_101.OctetStringT octet_item = item as IODD_Parser.IODD_Common_101.OctetStringT;
                for (int i = 0; i < count; i++)
                {
                    ArrayItems.Add(new IOLArrayItem(iol_device, IOLinkSimpleDataTypeE.OctectStringT, (UInt16)(octet_item.fixedLength * 8), Convert.ToUInt16(i * ((IODD_Parser.IODD_Common_101.OctetStringT)item).fixedLength * 8), "Inst. " + i.ToString()));
                }
                BitLength = (UInt16)(count * ((IODD_Parser.IODD_Common_101.OctetStringT)item).fixedLength * 8);
            }
            else
            {
                // No element is created here, so ArrayItems stays empty and BitLength stays 0; the
                // warning is logged only when both the device and its module reference exist.
                if (iol_device != null && iol_device.APModuleRef != null)
                {
                    iol_device.APModuleRef.CreateLogEntry(LogLevel.Warning, "Unknown type for IOLArray" + item.GetType().ToString());
                }
            }

        }

        public UInt16 Count
        {
            get
            {
                return _count;
            }
            set
            {
                // Assigning the current value returns early without a notification, as in the
                // SubIndexAccessSupported, ArrayItems, Name and Encoding setters.
                if (value.Equals(_count)) return;
                _count = value;
                OnPropertyChanged("Count");
            }
        }

        public bool SubIndexAccessSupported
        {
            get
            {
                return _sub_index_access_supported;
            }
            set
            {
                if (value.Equals(_sub_index_access_supported)) return;
                _sub_index_access_supported = value;
                OnPropertyChanged("SubIndexAccessSupported");
            }
        }

        public ObservableCollection<IOLArrayItem> ArrayItems
        {
            get
            {
                return _array_items;
            }
            set
            {
                // Equals is called on the new value, so assigning null throws
                // NullReferenceException instead of clearing the collection.
                if (value.Equals(_array_items)) return;
                _array_items = value;
                OnPropertyChanged("ArrayItems");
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
                // A null name is ignored and the previous name is kept.
                if (value == null || value.Equals(_name)) return;
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Excluded from XML serialization, so an instance read back through XmlSerializer gets the
        /// UTF-8 default from the field initializer, whatever encoding its strings used.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public System.Text.Encoding Encoding
        {
            get
            {
                return encoding;
            }
            set
            {
                // Assigning null throws here too, because Equals is called on the value.
                if (value.Equals(encoding)) return;

                encoding = value;
                OnPropertyChanged("Encoding");
            }
        }
    }
}
