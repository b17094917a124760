/*
 * Turns one parsed IODD record item into an observable model with a subindex, a bit offset, access
 * rights, a name, a simple data type, a bit length and a starting Value. The four constructors
 * cover two schema namespaces, IODD_Common and IODD_Common_101, each with and without an external
 * text collection. They all run the same steps: copy offset and subindex, map access rights,
 * choose a name, swap a datatype reference for the datatype it names, then branch on the
 * datatype's runtime type. Only the text-collection overloads handle strings and octet strings and
 * build named single values. The Value setter reads SimpleDataType to convert strings, so
 * SimpleDataType must be assigned before Value.
 */
using AP_Tool.Helper;
using CommunityToolkit.Mvvm.ComponentModel;
using IODD_Parser.IODD_Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;

namespace AP_Tool.ObjectModels
{
    /// <summary>
    /// Derives from the toolkit's ObservableObject, so each setter below calls OnPropertyChanged.
    /// All setters return early when the new value equals the stored one. The one exception is
    /// Value: assigning null raises the notification every time, even if Value is already null.
    /// </summary>
    public class IOLRecordItem : ObservableObject
    {
        #region Construction, Initialization, and Disposal

        /// <summary>
        /// Leaves every property at its field default: zeros, nulls, false, and UTF-8 for Encoding.
        /// XmlSerializer needs a public parameterless constructor, and the attributes below show
        /// the type is used with it.
        /// </summary>
        public IOLRecordItem()
        {
        }

        /// <summary>
        /// Full overload for the IODD_Common schema. Beyond the basic mapping, it turns enumerated
        /// values into display names through text_collection and also handles StringT and
        /// OctetStringT. Preconditions: record_item.Item must not be null, because every branch
        /// calls GetType on it. text_collection must not be null whenever a single value carries a
        /// Name.
        /// </summary>
        public IOLRecordItem(IOLDevice iol_device, RecordItemT record_item, string name, DatatypeCollectionT datatype_collection, ExternalTextCollectionT text_collection)
        {
            // Copied as given, with no range check against BitLength or the record's total size.
            this.BitOffset = record_item.bitOffset;
            this.SubIndex = record_item.subindex;

            // AccessRightsT values other than ro, wo and rw match no case. AccessRightRestriction
            // then keeps its field default.
            switch (record_item.accessRightRestriction)
            {
                case AccessRightsT.ro:
                    this.AccessRightRestriction = IOLAccessRights.ro;
                    break;
                case AccessRightsT.wo:
                    this.AccessRightRestriction = IOLAccessRights.wo;
                    break;
                case AccessRightsT.rw:
                    this.AccessRightRestriction = IOLAccessRights.rw;
                    break;
            }

            


            // A caller-supplied non-empty name wins. Otherwise the record item's Name.textId is
            // used. This is the text id itself, not the text it refers to in the collection. If
            // both are absent, Name stays null.
            if (name != null && name != "")
                this.Name = name;
            else if (record_item.Name != null)
                this.Name = record_item.Name.textId;

            // Replaces a datatype reference with the datatype it names, so the type checks below
            // see a concrete type. The assignment writes into the caller's record_item. Any later
            // code reading that same RecordItemT gets the resolved datatype, not the reference. If
            // the collection is null or no id matches, Item stays a DatatypeRefT and ends in the
            // warning log branch.
            if (record_item.Item.GetType() == typeof(DatatypeRefT))
            {
                DatatypeRefT datatype_ref = record_item.Item as DatatypeRefT;
                if (datatype_collection != null)
                {
                    // FirstOrDefault returns the first datatype whose id equals the reference's
                    // datatypeId. Later duplicates with the same id are ignored.
                    DatatypeT datatype = datatype_collection.Datatype.FirstOrDefault(e => e.id.Equals(datatype_ref.datatypeId));
                    if (datatype != null)
                        record_item.Item = datatype;
                }
            }

            // Exact type comparison with GetType, not "is", so a subclass of these types would not
            // match any branch. Unmatched types go to the final else, which logs a warning. That
            // log is silent when iol_device or its APModuleRef is null, and SimpleDataType,
            // BitLength and Value then keep their defaults.
            if (record_item.Item.GetType() == typeof(BooleanT))
            {
                BooleanT boolean_item = record_item.Item as BooleanT;
                // SimpleDataType is set before Value so the Value setter takes the BooleanT case.
                // That case casts straight to bool.
                this.SimpleDataType = IOLinkSimpleDataTypeE.BooleanT;
                this.BitLength = 1;
                this.Value = false;

                // BooleanT keeps its enumerated values in SingleValue. The numeric types below
                // keep theirs in Items.
                if (boolean_item.SingleValue != null)
                {
                    // OfType drops any entries that are not BooleanValueT. If none remain, Count
                    // is zero and no single-value list is built. IsSingleValue then stays false
                    // and SingleValues stays null.
                    IEnumerable<SingleValueT> supported_values = boolean_item.SingleValue.OfType<BooleanValueT>();

                    if (supported_values != null && supported_values.Count() > 0)
                    {
                        // A fresh collection is assigned through the property, so bound views get
                        // one SingleValues notification. The Add calls after that raise
                        // collection-change events on the new instance.
                        SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                        foreach (BooleanValueT single_value in supported_values)
                        {
                            // Fallback label built from the raw value, for example a value of true
                            // gives "Unknown_Value_True". It is replaced only if a matching text
                            // definition is found.
                            string value_name = String.Format("Unknown_Value_{0}", single_value.value);
                            if (single_value.Name != null)
                            {
                                // Looks up the text by id in the primary language's Items. If
                                // PrimaryLanguage is not a LanguageT, the "as" cast yields null
                                // and the member access throws NullReferenceException. A missing
                                // id just keeps the fallback label.
                                TextDefinitionT text_definition = (text_collection.PrimaryLanguage as LanguageT).Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                if (text_definition != null)
                                    value_name = text_definition.value;
                            }

                            SingleValues.Add(new IOLinkSingleValueDataTypeT(value_name, IOLinkSimpleDataTypeE.BooleanT, single_value.value));
                        }

                        // Preselects the first enumerated entry. Value is not changed here and
                        // keeps its zero-like default, so SelectedSingleValue and Value start out
                        // independent.
                        this.SelectedSingleValue = SingleValues.FirstOrDefault();

                        this.IsSingleValue = true;
                    }
                }
            }
            else if (record_item.Item.GetType() == typeof(IntegerT))
            {
                IntegerT integer_item = record_item.Item as IntegerT;
                this.SimpleDataType = IOLinkSimpleDataTypeE.IntegerT;
                // The bit length comes from the datatype's bitLength attribute. Value holds a
                // boxed long whatever that width is.
                this.BitLength = (record_item.Item as IntegerT).bitLength;
                // A boxed Int64 zero. Later assignments compare through Equals, so a boxed int 0
                // counts as different from this long 0 and would be stored and notified.
                this.Value = Convert.ToInt64(0);

                if (integer_item.Items != null)
                {
                    IEnumerable<SingleValueT> supported_values = integer_item.Items.OfType<IntegerValueT>();

                    if (supported_values != null && supported_values.Count() > 0)
                    {
                        SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                        foreach (IntegerValueT single_value in supported_values)
                        {
                            // Example: an IntegerValueT with value -1 and no matching text is
                            // listed as "Unknown_Value_-1".
                            string value_name = String.Format("Unknown_Value_{0}", single_value.value);
                            if (single_value.Name != null)
                            {
                                TextDefinitionT text_definition = (text_collection.PrimaryLanguage as LanguageT).Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                if (text_definition != null)
                                    value_name = text_definition.value;
                            }

                            // The label, the type tag and the raw value are passed together, so
                            // each entry carries its own type.
                            SingleValues.Add(new IOLinkSingleValueDataTypeT(value_name, IOLinkSimpleDataTypeE.IntegerT, single_value.value));
                        }

                        this.SelectedSingleValue = SingleValues.FirstOrDefault();

                        this.IsSingleValue = true;
                    }
                }
            }
            else if (record_item.Item.GetType() == typeof(UIntegerT))
            {
                UIntegerT uinteger_item = record_item.Item as UIntegerT;
                this.SimpleDataType = IOLinkSimpleDataTypeE.UIntegerT;
                this.BitLength = (record_item.Item as UIntegerT).bitLength;
                // A boxed UInt64 zero. This matches what the Value setter produces when it parses
                // a string for UIntegerT.
                this.Value = Convert.ToUInt64(0);

                if (uinteger_item.Items != null)
                {
                    IEnumerable<SingleValueT> supported_values = uinteger_item.Items.OfType<UIntegerValueT>();

                    if (supported_values != null && supported_values.Count() > 0)
                    {
                        SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                        foreach (UIntegerValueT single_value in supported_values)
                        {
                            // Same fallback rule as the other numeric branches: an unnamed value
                            // of 7 becomes "Unknown_Value_7".
                            string value_name = String.Format("Unknown_Value_{0}", single_value.value);
                            if (single_value.Name != null)
                            {
                                TextDefinitionT text_definition = (text_collection.PrimaryLanguage as LanguageT).Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                if (text_definition != null)
                                    value_name = text_definition.value;
                            }

                            SingleValues.Add(new IOLinkSingleValueDataTypeT(value_name, IOLinkSimpleDataTypeE.UIntegerT, single_value.value));
                        }

                        this.SelectedSingleValue = SingleValues.FirstOrDefault();

                        this.IsSingleValue = true;
                    }
                }
            }
            else if (record_item.Item.GetType() == typeof(Float32T))
            {
                Float32T float32_item = record_item.Item as Float32T;
                this.SimpleDataType = IOLinkSimpleDataTypeE.Float32T;
                // Float32 is always 32 bits, so BitLength is fixed and not read from the datatype.
                this.BitLength = 32;
                // A boxed float zero. The setter's float.Parse path also stores float, so parsed
                // and direct values share one boxed type.
                this.Value = Convert.ToSingle(0);

                if (float32_item.Items != null)
                {
                    IEnumerable<SingleValueT> supported_values = float32_item.Items.OfType<Float32ValueT>();

                    if (supported_values != null && supported_values.Count() > 0)
                    {
                        SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                        foreach (Float32ValueT single_value in supported_values)
                        {
                            // Float values are formatted with the current culture. For example,
                            // 1.5 may appear as "Unknown_Value_1,5" under a culture that uses a
                            // comma as the decimal separator.
                            string value_name = String.Format("Unknown_Value_{0}", single_value.value);
                            if (single_value.Name != null)
                            {
                                TextDefinitionT text_definition = (text_collection.PrimaryLanguage as LanguageT).Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                if (text_definition != null)
                                    value_name = text_definition.value;
                            }

                            SingleValues.Add(new IOLinkSingleValueDataTypeT(value_name, IOLinkSimpleDataTypeE.Float32T, single_value.value));
                        }

                        this.SelectedSingleValue = SingleValues.FirstOrDefault();

                        this.IsSingleValue = true;
                    }
                }
            }
            else if (record_item.Item.GetType() == typeof(StringT)) 
            {
                // StringT has no single-value handling. Only the type, the initial Value, the bit
                // length and the encoding are set.
                this.SimpleDataType = IOLinkSimpleDataTypeE.StringT;
                StringT string_item = record_item.Item as StringT;                
                    // Builds fixedLength NUL characters and then trims them all, so the result is
                    // always the empty string. Example: fixedLength 16 gives "" while BitLength
                    // becomes 128.
                    this.Value = new string('\0', (int)string_item.fixedLength).TrimEnd('\0');
                // Eight bits per octet of fixed length. Convert.ToUInt16 throws OverflowException
                // if the product exceeds 65535.
                this.BitLength = Convert.ToUInt16(string_item.fixedLength * 8);
                // Encodings other than UTF8 and USASCII fall back to UTF-8, the same value as the
                // field default.
                switch (string_item.encoding)
                {
                    case CharacterEncodingT.UTF8:
                        this.Encoding = System.Text.Encoding.UTF8;
                        break;
                    case CharacterEncodingT.USASCII:
                        this.Encoding = System.Text.Encoding.ASCII;
                        break;
                    default:
                        this.Encoding = System.Text.Encoding.UTF8;
                        break;
                }
            }
            else if (record_item.Item.GetType() == typeof(OctetStringT)) 
            {
                // Octet strings also skip single-value handling. Value becomes text, not a byte
                // array.
                this.SimpleDataType = IOLinkSimpleDataTypeE.OctectStringT;
                OctetStringT octet_string_item = record_item.Item as OctetStringT;
                // The buffer holds fixedLength zero bytes. Its length sets both the initial text
                // and the bit length below, for example 4 octets give BitLength 32.
                byte[] initial_value = new byte[octet_string_item.fixedLength];
                Array.Clear(initial_value, 0, octet_string_item.fixedLength);
                // The string form is whatever IOLinkHelpers.ByteArrayToOctetString makes of these
                // bytes. The default case of the Value setter stores such strings unchanged.
                Value = IOLinkHelpers.ByteArrayToOctetString(initial_value);
                this.BitLength = Convert.ToUInt16(octet_string_item.fixedLength * 8);
            }

            else
                iol_device?.APModuleRef?.CreateLogEntry(LogLevel.Warning, "Missing processing of IOL Datatype in IOLRecordItem: " + record_item.Item.GetType()?.ToString());
        }

        /// <summary>
        /// Reduced IODD_Common overload with no text collection. It handles only BooleanT,
        /// IntegerT, UIntegerT and Float32T. Strings, octet strings and anything else are logged
        /// with a "StdDef" message. IsSingleValue stays false and SingleValues stays null, even
        /// when the datatype lists enumerated values.
        /// </summary>
        public IOLRecordItem(IOLDevice iol_device, RecordItemT record_item, string name, DatatypeCollectionT datatype_collection)
        {
            this.BitOffset = record_item.bitOffset;
            this.SubIndex = record_item.subindex;

            switch (record_item.accessRightRestriction)
            {
                case AccessRightsT.ro:
                    this.AccessRightRestriction = IOLAccessRights.ro;
                    break;
                case AccessRightsT.wo:
                    this.AccessRightRestriction = IOLAccessRights.wo;
                    break;
                case AccessRightsT.rw:
                    this.AccessRightRestriction = IOLAccessRights.rw;
                    break;
            }

            // Same naming rule as the full overload: a non-empty argument first, then the record
            // item's text id, otherwise null.
            if (name != null && name != "")
                this.Name = name;
            else if (record_item.Name != null)
                this.Name = record_item.Name.textId;

            // Also rewrites the caller's record_item.Item when the reference resolves, just as the
            // full overload does.
            if (record_item.Item.GetType() == typeof(DatatypeRefT))
            {
                DatatypeRefT datatype_ref = record_item.Item as DatatypeRefT;
                if (datatype_collection != null)
                {
                    DatatypeT datatype = datatype_collection.Datatype.FirstOrDefault(e => e.id.Equals(datatype_ref.datatypeId));
                    if (datatype != null)
                        record_item.Item = datatype;
                }
            }

            // Each branch sets SimpleDataType before Value, so the setter's type-specific
            // conversion applies.
            if (record_item.Item.GetType() == typeof(BooleanT))
            {
                this.SimpleDataType = IOLinkSimpleDataTypeE.BooleanT;
                this.BitLength = 1;
                this.Value = false;
            }
            else if (record_item.Item.GetType() == typeof(IntegerT))
            {
                this.SimpleDataType = IOLinkSimpleDataTypeE.IntegerT;
                // The width is taken from the datatype, and Value is a boxed long whatever that
                // width is.
                this.BitLength = (record_item.Item as IntegerT).bitLength;
                this.Value = Convert.ToInt64(0);
            }
            else if (record_item.Item.GetType() == typeof(UIntegerT))
            {
                this.SimpleDataType = IOLinkSimpleDataTypeE.UIntegerT;
                this.BitLength = (record_item.Item as UIntegerT).bitLength;
                this.Value = Convert.ToUInt64(0);
            }
            else if (record_item.Item.GetType() == typeof(Float32T))
            {
                this.SimpleDataType = IOLinkSimpleDataTypeE.Float32T;
                this.BitLength = 32;
                this.Value = Convert.ToSingle(0);
            }
            else
                iol_device?.APModuleRef?.CreateLogEntry(LogLevel.Warning, "Missing processing of IOL Datatype in IOLRecordItem StdDef: " + record_item.Item.GetType()?.ToString());
        }

        /// <summary>
        /// Full overload for the IODD_Common_101 schema. It maps the same cases to the same
        /// IOLAccessRights and IOLinkSimpleDataTypeE values, so callers get one model whichever
        /// schema namespace the device description was parsed with.
        /// </summary>
        public IOLRecordItem(IOLDevice iol_device, IODD_Parser.IODD_Common_101.RecordItemT record_item, string name, IODD_Parser.IODD_Common_101.DatatypeCollectionT datatype_collection, IODD_Parser.IODD_Common_101.ExternalTextCollectionT text_collection)
        {
            this.BitOffset = record_item.bitOffset;
            this.SubIndex = record_item.subindex;

            switch (record_item.accessRightRestriction)
            {
                case IODD_Parser.IODD_Common_101.AccessRightsT.ro:
                    this.AccessRightRestriction = IOLAccessRights.ro;
                    break;
                case IODD_Parser.IODD_Common_101.AccessRightsT.wo:
                    this.AccessRightRestriction = IOLAccessRights.wo;
                    break;
                case IODD_Parser.IODD_Common_101.AccessRightsT.rw:
                    this.AccessRightRestriction = IOLAccessRights.rw;
                    break;
            }


            if (name != null && name != "")
                this.Name = name;
            else if (record_item.Name != null)
                this.Name = record_item.Name.textId;

            // The reference is resolved within the 101 datatype collection and written back into
            // the caller's record item. An unresolved reference reaches the warning log branch.
            if (record_item.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.DatatypeRefT))
            {
                IODD_Parser.IODD_Common_101.DatatypeRefT datatype_ref = record_item.Item as IODD_Parser.IODD_Common_101.DatatypeRefT;
                if (datatype_collection != null)
                {
                    IODD_Parser.IODD_Common_101.DatatypeT datatype = datatype_collection.Datatype.FirstOrDefault(e => e.id.Equals(datatype_ref.datatypeId));
                    if (datatype != null)
                        record_item.Item = datatype;
                }
            }

            // BooleanT maps to BitLength 1 and Value false. Named values come from the SingleValue
            // list, as in the other schema.
            if (record_item.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.BooleanT))
            {
                IODD_Parser.IODD_Common_101.BooleanT boolean_item = record_item.Item as IODD_Parser.IODD_Common_101.BooleanT;
                this.SimpleDataType = IOLinkSimpleDataTypeE.BooleanT;
                this.BitLength = 1;
                this.Value = false;

                if (boolean_item.SingleValue != null)
                {
                    IEnumerable<IODD_Parser.IODD_Common_101.SingleValueT> supported_values = boolean_item.SingleValue.OfType<IODD_Parser.IODD_Common_101.BooleanValueT>();

                    if (supported_values != null && supported_values.Count() > 0)
                    {
                        SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                        foreach (IODD_Parser.IODD_Common_101.BooleanValueT single_value in supported_values)
                        {
                            string value_name = String.Format("Unknown_Value_{0}", single_value.value);
                            if (single_value.Name != null)
                            {
                                // In this schema the language's text definitions are in Text
                                // rather than Items. The null and cast preconditions on
                                // text_collection are the same.
                                IODD_Parser.IODD_Common_101.TextDefinitionT text_definition = (text_collection.PrimaryLanguage as IODD_Parser.IODD_Common_101.LanguageT).Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                if (text_definition != null)
                                    value_name = text_definition.value;
                            }

                            SingleValues.Add(new IOLinkSingleValueDataTypeT(value_name, IOLinkSimpleDataTypeE.BooleanT, single_value.value));
                        }

                        // As in the other schema, the first entry is preselected and Value keeps
                        // its default.
                        this.SelectedSingleValue = SingleValues.FirstOrDefault();

                        this.IsSingleValue = true;
                    }
                }
            }
            else if (record_item.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.IntegerT))
            {
                IODD_Parser.IODD_Common_101.IntegerT integer_item = record_item.Item as IODD_Parser.IODD_Common_101.IntegerT;
                this.SimpleDataType = IOLinkSimpleDataTypeE.IntegerT;
                // Value is a boxed long regardless of the declared bit length.
                this.BitLength = (record_item.Item as IODD_Parser.IODD_Common_101.IntegerT).bitLength;
                this.Value = Convert.ToInt64(0);

                if (integer_item.Items != null)
                {
                    IEnumerable<IODD_Parser.IODD_Common_101.SingleValueT> supported_values = integer_item.Items.OfType<IODD_Parser.IODD_Common_101.IntegerValueT>();

                    if (supported_values != null && supported_values.Count() > 0)
                    {
                        SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                        foreach (IODD_Parser.IODD_Common_101.IntegerValueT single_value in supported_values)
                        {
                            // Example: an unnamed IntegerValueT of 12 is labelled
                            // "Unknown_Value_12".
                            string value_name = String.Format("Unknown_Value_{0}", single_value.value);
                            if (single_value.Name != null)
                            {
                                IODD_Parser.IODD_Common_101.TextDefinitionT text_definition = (text_collection.PrimaryLanguage as IODD_Parser.IODD_Common_101.LanguageT).Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                if (text_definition != null)
                                    value_name = text_definition.value;
                            }

                            SingleValues.Add(new IOLinkSingleValueDataTypeT(value_name, IOLinkSimpleDataTypeE.IntegerT, single_value.value));
                        }

                        this.SelectedSingleValue = SingleValues.FirstOrDefault();

                        this.IsSingleValue = true;
                    }
                }
            }
            else if (record_item.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.UIntegerT))
            {
                IODD_Parser.IODD_Common_101.UIntegerT uinteger_item = record_item.Item as IODD_Parser.IODD_Common_101.UIntegerT;
                this.SimpleDataType = IOLinkSimpleDataTypeE.UIntegerT;
                // The width comes from the datatype attribute, and Value is a boxed ulong.
                this.BitLength = (record_item.Item as IODD_Parser.IODD_Common_101.UIntegerT).bitLength;
                this.Value = Convert.ToUInt64(0);

                if (uinteger_item.Items != null)
                {
                    IEnumerable<IODD_Parser.IODD_Common_101.SingleValueT> supported_values = uinteger_item.Items.OfType<IODD_Parser.IODD_Common_101.UIntegerValueT>();

                    if (supported_values != null && supported_values.Count() > 0)
                    {
                        SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                        foreach (IODD_Parser.IODD_Common_101.UIntegerValueT single_value in supported_values)
                        {
                            // The fallback label keeps the raw unsigned number, for example
                            // "Unknown_Value_255".
                            string value_name = String.Format("Unknown_Value_{0}", single_value.value);
                            if (single_value.Name != null)
                            {
                                IODD_Parser.IODD_Common_101.TextDefinitionT text_definition = (text_collection.PrimaryLanguage as IODD_Parser.IODD_Common_101.LanguageT).Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                if (text_definition != null)
                                    value_name = text_definition.value;
                            }

                            SingleValues.Add(new IOLinkSingleValueDataTypeT(value_name, IOLinkSimpleDataTypeE.UIntegerT, single_value.value));
                        }

                        this.SelectedSingleValue = SingleValues.FirstOrDefault();

                        this.IsSingleValue = true;
                    }
                }
            }
            else if (record_item.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.Float32T))
            {
                IODD_Parser.IODD_Common_101.Float32T float32_item = record_item.Item as IODD_Parser.IODD_Common_101.Float32T;
                this.SimpleDataType = IOLinkSimpleDataTypeE.Float32T;
                // Fixed at 32 bits, whatever the datatype declares.
                this.BitLength = 32;
                this.Value = Convert.ToSingle(0);

                if (float32_item.Items != null)
                {
                    IEnumerable<IODD_Parser.IODD_Common_101.SingleValueT> supported_values = float32_item.Items.OfType<IODD_Parser.IODD_Common_101.Float32ValueT>();

                    if (supported_values != null && supported_values.Count() > 0)
                    {
                        SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                        foreach (IODD_Parser.IODD_Common_101.Float32ValueT single_value in supported_values)
                        {
                            // The fallback label is formatted with the current culture, as in the
                            // IODD_Common overload.
                            string value_name = String.Format("Unknown_Value_{0}", single_value.value);
                            if (single_value.Name != null)
                            {
                                IODD_Parser.IODD_Common_101.TextDefinitionT text_definition = (text_collection.PrimaryLanguage as IODD_Parser.IODD_Common_101.LanguageT).Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                if (text_definition != null)
                                    value_name = text_definition.value;
                            }

                            SingleValues.Add(new IOLinkSingleValueDataTypeT(value_name, IOLinkSimpleDataTypeE.Float32T, single_value.value));
                        }

                        this.SelectedSingleValue = SingleValues.FirstOrDefault();

                        this.IsSingleValue = true;
                    }
                }
            }
            else if (record_item.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.StringT))
            {
                this.SimpleDataType = IOLinkSimpleDataTypeE.StringT;
                IODD_Parser.IODD_Common_101.StringT string_item = record_item.Item as IODD_Parser.IODD_Common_101.StringT;
                // Always yields the empty string, like the other schema's string branch.
                this.Value = new string('\0', (int)string_item.fixedLength).TrimEnd('\0');
                // Eight bits per octet, for example fixedLength 10 gives 80. A product above 65535
                // throws OverflowException.
                this.BitLength = Convert.ToUInt16(string_item.fixedLength * 8);
                // Unlisted encodings fall back to UTF-8.
                switch (string_item.encoding)
                {
                    case IODD_Parser.IODD_Common_101.CharacterEncodingT.UTF8:
                        this.Encoding = System.Text.Encoding.UTF8;
                        break;
                    case IODD_Parser.IODD_Common_101.CharacterEncodingT.USASCII:
                        this.Encoding = System.Text.Encoding.ASCII;
                        break;
                    default:
                        this.Encoding = System.Text.Encoding.UTF8;
                        break;
                }
            }
            else if (record_item.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.OctetStringT))
            {
                this.SimpleDataType = IOLinkSimpleDataTypeE.OctectStringT;
                IODD_Parser.IODD_Common_101.OctetStringT octet_string_item = record_item.Item as IODD_Parser.IODD_Common_101.OctetStringT;
                // The zero-filled buffer length sets both the octet-string text and BitLength.
                byte[] initial_value = new byte[octet_string_item.fixedLength];
                Array.Clear(initial_value, 0, octet_string_item.fixedLength);
                Value = IOLinkHelpers.ByteArrayToOctetString(initial_value);
                this.BitLength = Convert.ToUInt16(octet_string_item.fixedLength * 8);
            }
            else
                iol_device?.APModuleRef?.CreateLogEntry(LogLevel.Warning, "Missing processing of IOL Datatype in IOLRecordItem: " + record_item.Item.GetType()?.ToString());
        }

        /// <summary>
        /// Reduced IODD_Common_101 overload with the same scope as its IODD_Common counterpart:
        /// four scalar types, no single values, and a "StdDef" warning for everything else.
        /// </summary>
        public IOLRecordItem(IOLDevice iol_device, IODD_Parser.IODD_Common_101.RecordItemT record_item, string name, IODD_Parser.IODD_Common_101.DatatypeCollectionT datatype_collection)
        {
            this.BitOffset = record_item.bitOffset;
            this.SubIndex = record_item.subindex;

            switch (record_item.accessRightRestriction)
            {
                case IODD_Parser.IODD_Common_101.AccessRightsT.ro:
                    this.AccessRightRestriction = IOLAccessRights.ro;
                    break;
                case IODD_Parser.IODD_Common_101.AccessRightsT.wo:
                    this.AccessRightRestriction = IOLAccessRights.wo;
                    break;
                case IODD_Parser.IODD_Common_101.AccessRightsT.rw:
                    this.AccessRightRestriction = IOLAccessRights.rw;
                    break;
            }

            // A non-empty argument first, then the text id, otherwise Name is left null.
            if (name != null && name != "")
                this.Name = name;
            else if (record_item.Name != null)
                this.Name = record_item.Name.textId;

            // Resolves through the 101 collection and writes the result back into the caller's
            // record item.
            if (record_item.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.DatatypeRefT))
            {
                IODD_Parser.IODD_Common_101.DatatypeRefT datatype_ref = record_item.Item as IODD_Parser.IODD_Common_101.DatatypeRefT;
                if (datatype_collection != null)
                {
                    IODD_Parser.IODD_Common_101.DatatypeT datatype = datatype_collection.Datatype.FirstOrDefault(e => e.id.Equals(datatype_ref.datatypeId));
                    if (datatype != null)
                        record_item.Item = datatype;
                }
            }

            // SimpleDataType is assigned first so the Value setter takes the matching case.
            if (record_item.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.BooleanT))
            {
                this.SimpleDataType = IOLinkSimpleDataTypeE.BooleanT;
                this.BitLength = 1;
                this.Value = false;
            }
            else if (record_item.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.IntegerT))
            {
                this.SimpleDataType = IOLinkSimpleDataTypeE.IntegerT;
                this.BitLength = (record_item.Item as IODD_Parser.IODD_Common_101.IntegerT).bitLength;
                this.Value = Convert.ToInt64(0);
            }
            else if (record_item.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.UIntegerT))
            {
                this.SimpleDataType = IOLinkSimpleDataTypeE.UIntegerT;
                this.BitLength = (record_item.Item as IODD_Parser.IODD_Common_101.UIntegerT).bitLength;
                this.Value = Convert.ToUInt64(0);
            }
            else if (record_item.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.Float32T))
            {
                this.SimpleDataType = IOLinkSimpleDataTypeE.Float32T;
                this.BitLength = 32;
                this.Value = Convert.ToSingle(0);
            }
            else
                iol_device?.APModuleRef?.CreateLogEntry(LogLevel.Warning, "Missing processing of IOL Datatype in IOLRecordItem StdDef: " + record_item.Item.GetType()?.ToString());
        }

        #endregion Construction, Initialization, and Disposal

        #region Model

        /// <summary>
        /// The record item's subindex, copied from the description by every parameterized
        /// constructor.
        /// </summary>
        public ushort SubIndex
        {
            get
            {
                return _sub_index;
            }
            set
            {
                if (value == _sub_index)
                {
                    return;
                }

                _sub_index = value;
                OnPropertyChanged(nameof(SubIndex));
            }
        }
        private ushort _sub_index = default;

        /// <summary>
        /// Position of this item in the record, in bits, taken unchanged from bitOffset.
        /// </summary>
        public ushort BitOffset
        {
            get
            {
                return _bit_offset;
            }
            set
            {
                if (value == _bit_offset)
                {
                    return;
                }

                _bit_offset = value;
                OnPropertyChanged(nameof(BitOffset));
            }
        }
        private ushort _bit_offset = default;

        /// <summary>
        /// Selects the conversion the Value setter applies. Changing it later does not convert a
        /// Value that is already stored.
        /// </summary>
        public IOLinkSimpleDataTypeE SimpleDataType
        {
            get
            {
                return _simple_data_type;
            }
            set
            {
                if (value == _simple_data_type)
                {
                    return;
                }

                _simple_data_type = value;
                OnPropertyChanged(nameof(SimpleDataType));
            }
        }
        private IOLinkSimpleDataTypeE _simple_data_type = default;

        /// <summary>
        /// Either the caller-supplied name or the description's text id, not resolved display text.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (value == _name)
                {
                    return;
                }

                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        private string _name = default;

        /// <summary>
        /// Stays at the field default when the description's access right is not ro, wo or rw.
        /// </summary>
        public IOLAccessRights AccessRightRestriction
        {
            get
            {
                return _access_right_restriction;
            }
            set
            {
                if (value == _access_right_restriction)
                {
                    return;
                }

                _access_right_restriction = value;
                OnPropertyChanged(nameof(AccessRightRestriction));
            }
        }
        private IOLAccessRights _access_right_restriction = default;

        /// <summary>
        /// True only after a full-overload constructor has built a non-empty SingleValues list.
        /// </summary>
        public bool IsSingleValue
        {
            get
            {
                return _is_single_value;
            }
            set
            {
                if (value == _is_single_value)
                {
                    return;
                }

                _is_single_value = value;
                OnPropertyChanged(nameof(IsSingleValue));
            }
        }
        private bool _is_single_value = default;

        /// <summary>
        /// Null unless a full-overload constructor found enumerated values of the matching value
        /// type.
        /// </summary>
        public ObservableCollection<IOLinkSingleValueDataTypeT> SingleValues
        {
            get
            {
                return _single_values;
            }
            set
            {
                // Compared by reference, so assigning a different collection with the same entries
                // still raises the notification.
                if (value == _single_values)
                {
                    return;
                }

                _single_values = value;
                OnPropertyChanged(nameof(SingleValues));
            }
        }
        private ObservableCollection<IOLinkSingleValueDataTypeT> _single_values = default;

        /// <summary>
        /// Compared with ==. The constructors set it to the first SingleValues entry, and Value is
        /// not updated from it.
        /// </summary>
        public IOLinkSingleValueDataTypeT SelectedSingleValue
        {
            get
            {
                return _selected_single_value;
            }
            set
            {
                if (value == _selected_single_value)
                {
                    return;
                }

                _selected_single_value = value;
                OnPropertyChanged(nameof(SelectedSingleValue));
            }
        }
        private IOLinkSingleValueDataTypeT _selected_single_value = default;

        /// <summary>
        /// Stored as object, so the boxed runtime type depends on the branch taken: bool, long,
        /// ulong, float or string.
        /// </summary>
        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                // A null value skips all conversion and is stored directly. The notification is
                // then raised even if Value was already null.
                if (value != null)
                {
                    // Uses the incoming object's Equals, so types must match for an early return.
                    // A string "0" never equals a stored 0L, so it is parsed and notified again.
                    if (value.Equals(_value))
                    {
                        return;
                    }

                    // Conversion depends on the current SimpleDataType, so the type must be set
                    // first. Under the default type a string is stored unparsed.
                    switch (this.SimpleDataType)
                    {
                        case IOLinkSimpleDataTypeE.BooleanT:
                            // The cast requires a bool. A string such as "true" throws
                            // InvalidCastException here.
                            _value = (bool)value;
                            break;
                        case IOLinkSimpleDataTypeE.UIntegerT:
                            // Strings are parsed with UInt64.Parse. "42" becomes 42UL, while "-1"
                            // throws OverflowException and "abc" throws FormatException.
                            // Non-string values are stored as passed, so a boxed int stays an int.
                            if (value.GetType() == typeof(string))
                                _value = UInt64.Parse((string)value);
                            else 
                                _value = value;
                            break;
                        case IOLinkSimpleDataTypeE.IntegerT:
                            // Strings are parsed to long. Values outside the long range throw
                            // OverflowException, and text that is not a number throws
                            // FormatException.
                            if (value.GetType() == typeof(string))
                                _value = Int64.Parse((string)value);
                            else
                                _value = value;
                            break;
                        case IOLinkSimpleDataTypeE.Float32T:
                            // float.Parse uses the current culture, so "1.5" and "1,5" parse
                            // differently depending on the decimal separator. Non-string values
                            // are stored without conversion.
                            if (value.GetType() == typeof(string))
                                _value = float.Parse((string)value);
                            else
                                _value = value;
                            break;
                        // StringT, OctetStringT and any other type store the object as given, with
                        // no check against BitLength.
                        default:
                            _value = value;
                            break;
                    }


                }
                else
                    _value = value;

                // Reached for every non-equal assignment and for every null assignment.
                OnPropertyChanged(nameof(Value));
            }
        }
        private object _value = default;

        /// <summary>
        /// Excluded from XML serialization, so after deserialization Encoding holds the field
        /// default rather than the stored value.
        /// </summary>
        [XmlIgnore]
        public System.Text.Encoding Encoding
        {
            get
            {
                return encoding;
            }
            set
            {
                // Static object.Equals handles null on either side before it compares the
                // encodings.
                if (Equals(value, encoding))
                {
                    return;
                }

                encoding = value;
                OnPropertyChanged(nameof(Encoding));
            }
        }
        /// <summary>
        /// UTF-8 is also what the constructors choose for unknown string encodings, so the field
        /// default and that fallback agree.
        /// </summary>
        private System.Text.Encoding encoding = System.Text.Encoding.UTF8;


        /// <summary>
        /// In bits: 1 for booleans, 32 for Float32, the declared width for integers, and 8 per
        /// octet for strings and octet strings.
        /// </summary>
        public ushort BitLength
        {
            get
            {
                return _bit_length;
            }
            set
            {
                // No range check: the constructors trust the description's bitLength and
                // fixedLength values.
                if (value == _bit_length)
                {
                    return;
                }

                _bit_length = value;
                OnPropertyChanged(nameof(BitLength));
            }
        }
        private ushort _bit_length = default;

        #endregion Model
    }
}
