#nullable disable
using AP_Tool.Helper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace AP_Tool.ObjectModels
{
    public partial class IOLParameter : ObservableObject
    {
        /// <summary>
        /// Leaves every property at its field default, with DataType at the enum's zero value and
        /// Value, Name and ID null. System.Xml.Serialization's XmlSerializer needs a public
        /// parameterless constructor to create instances, and the XmlIgnore attributes below mark
        /// the members it skips.
        /// </summary>
        public IOLParameter() { }

        /// <summary>
        /// Builds a parameter from a device-specific IODD_Common variable. item is either the
        /// inline datatype object or a DatatypeRefT naming an entry of datatype_collection. text_id
        /// selects the display name, and default_value is a string parsed according to the resolved
        /// type. A non-null button turns the parameter into a button and narrows the single-value
        /// list to the button's value. Any exception is caught and logged, so a half-filled object
        /// is returned instead of a throw.
        /// </summary>
        public IOLParameter(IOLDevice iol_device, string id, string text_id, ushort index, byte sub_index, object item, IODD_Parser.IODD_Common.AccessRightsT access_rights, IODD_Parser.IODD_Common.DatatypeCollectionT datatype_collection, IODD_Parser.IODD_Common.ExternalTextCollectionT text_collection, string default_value, string unitCode = "", IODD_Parser.IODD_Common.AccessRightsT access_rights_restriction = IODD_Parser.IODD_Common.AccessRightsT.rw, byte record_sub_index = 0, IODD_Parser.IODD_Common.ButtonT button = null)
        {
            // Everything runs inside one try. A missing text collection, a datatype object of an
            // unexpected shape, or a buttonValue that will not parse all end in the catch at the
            // bottom. Properties assigned before the failing step keep their values.
            try
            {
                // IOLDeviceRef is the device reference that the ReadIOLParameter and
                // WriteIOLParameter commands later pass to ReadIOLParam and WriteIOLParam.
                IOLDeviceRef = iol_device;
                ID = id;
                Index = index;
                SubIndex = sub_index;
                // IsButton is derived only from whether a ButtonT object was passed. Each
                // single-value loop below checks it to decide which values to keep and which value
                // to store.
                IsButton = (button != null);
                Unit = unitCode;

                //get name
                IODD_Parser.IODD_Common.TextDefinitionT text_def = null;
                // Name comes from the first primary-language text definition whose id equals
                // text_id. If there is none, the raw variable id is used, for example Name =
                // "V_Foo" when no text has id text_id.
                if ((text_def = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id.Equals(text_id))) != null)
                {
                    Name = text_def.value;
                } else
                {
                    Name = id;
                }

                //----------datatype is defined by a separate datatype entry in the datatype_collection----
                if (item.GetType() == typeof(IODD_Parser.IODD_Common.DatatypeRefT))
                {
                    // A DatatypeRefT only names a datatype by id, so it is swapped for the
                    // DatatypeT with that id. If the collection is null or has no such id, item
                    // stays a DatatypeRefT, matches none of the type branches, and ends in the
                    // unknown-type warning.
                    var datatype_ref = item as IODD_Parser.IODD_Common.DatatypeRefT;
                    if (datatype_collection != null)
                    {
                        IODD_Parser.IODD_Common.DatatypeT datatype;
                        if ((datatype = datatype_collection.Datatype.FirstOrDefault(e => e.id.Equals(datatype_ref.datatypeId))) != null)
                        {
                            item = datatype;
                        }
                    }
                }

                //------------find out the type of the variable-------------------------------------------
                if (item.GetType() == typeof(IODD_Parser.IODD_Common.BooleanT))
                {
                    // Type branches compare GetType() for exact equality, so only objects of
                    // exactly these schema classes match. A derived class would fall through to
                    // the unknown-type branch.
                    var simpleType = item as IODD_Parser.IODD_Common.BooleanT;
                    // DataType and SimpleDataType are set before Value because the Value setter
                    // switches on them. With BooleanT selected, the setter casts the assigned
                    // object to bool.
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.BooleanT;
                    BitLength = 1;
                    // Boolean parameters start as false in this constructor. default_value is only
                    // parsed for the numeric, string and octet-string branches.
                    Value = false;
                    //---check if there are single values--------
                    if (simpleType.SingleValue != null)
                    {
                        // Only BooleanValueT entries of the type's SingleValue array become
                        // selectable choices. If none exist, SingleValues stays null and
                        // IsSingleValue stays false.
                        var bool_values = simpleType.SingleValue.OfType<IODD_Parser.IODD_Common.BooleanValueT>();
                        if (bool_values != null && bool_values.Count() > 0)
                        {
                            SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                            foreach (IODD_Parser.IODD_Common.BooleanValueT single_value in bool_values)
                            {
                                // A value is kept when the parameter is not a button, or the
                                // button has a Description, or the button's parsed buttonValue
                                // equals this value. For example, a button with buttonValue "true"
                                // and no Description keeps only the true entry. bool.Parse throws
                                // on text other than true/false in any casing, which ends
                                // construction in the catch.
                                if (!IsButton || (IsButton && button.Description != null) || bool.Parse(button.buttonValue) == single_value.value)
                                {
                                    // The fallback label uses the value's default string form, so
                                    // a boolean entry without a resolvable name becomes
                                    // "Unknown_Value_True" or "Unknown_Value_False".
                                    string name = "Unknown_Value_" + single_value.value;
                                    IODD_Parser.IODD_Common.TextDefinitionT text_definition = null;
                                    // Label lookup order: a button with a Description uses the
                                    // description text, and otherwise the value's own Name textId
                                    // is looked up.
                                    if (IsButton && button.Description != null)
                                    {
                                        text_definition = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == button.Description.textId);
                                    }
                                    else if(single_value.Name != null)
                                    {
                                        text_definition = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                    }

                                    // If the button description text was not found, the value's
                                    // own name is tried next. If that also fails, the
                                    // Unknown_Value_ label stays.
                                    if (text_definition != null)
                                    {
                                        name = text_definition.value;
                                    }
                                    else if (single_value.Name != null)
                                    {
                                        text_definition = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                        if (text_definition != null)
                                        {
                                            name = text_definition.value;
                                        }
                                    }
                                    // For a button, the stored choice value is the parsed
                                    // buttonValue and not the entry's own value. Every entry kept
                                    // for a button therefore carries the same value.
                                    SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.BooleanT, IsButton ? bool.Parse(button.buttonValue) : single_value.value));
                                }
                            }
                            // The first kept entry becomes the initial selection. If the button
                            // filter removed all entries, SingleValues is empty,
                            // SelectedSingleValue is null, and IsSingleValue is still set to true.
                            SelectedSingleValue = SingleValues.FirstOrDefault();
                            IsSingleValue = true;
                        }
                    }
                }
                else if (item.GetType() == typeof(IODD_Parser.IODD_Common.UIntegerT))
                {
                    var simpleType = item as IODD_Parser.IODD_Common.UIntegerT;
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.UIntegerT;
                    // The unsigned integer's width comes from the IODD bitLength attribute.
                    // ReadIOLParam and WriteIOLParam use it as the bit count at offset 0, and
                    // WriteIOLParam also uses it to size the write buffer.
                    BitLength = simpleType.bitLength;
                    // A non-empty default is parsed with ulong.TryParse. If parsing fails, for
                    // example with "abc" or "-1", no assignment happens and Value keeps its
                    // previous value, which is null for a new object.
                    if (default_value != null && default_value != "")
                    {
                        ulong def_val = 0;
                        if (ulong.TryParse(default_value, out def_val))
                        {
                            Value = def_val;
                        }
                    }
                    else
                    {
                        // Convert.ToUInt64(0) boxes a ulong zero, so Value's runtime type matches
                        // what the Value setter and SetSimpleDataTypeValue expect for UIntegerT.
                        Value = Convert.ToUInt64(0);
                    }
                    if (simpleType.Items != null)
                    {
                        var u_values = simpleType.Items.OfType<IODD_Parser.IODD_Common.UIntegerValueT>();
                        if (u_values != null && u_values.Count() > 0)
                        {
                            SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                            foreach (IODD_Parser.IODD_Common.UIntegerValueT single_value in u_values)
                            {
                                // Same keep rule as the boolean loop, with ulong.Parse on
                                // buttonValue. A negative or non-numeric buttonValue throws and is
                                // handled by the outer catch.
                                if (!IsButton || (IsButton && button.Description != null) || ulong.Parse(button.buttonValue) == single_value.value)
                                {
                                    string name = "Unknown_Value_" + single_value.value;
                                    IODD_Parser.IODD_Common.TextDefinitionT text_definition = null;
                                    if (IsButton && button.Description != null)
                                    {
                                        text_definition = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == button.Description.textId);
                                    }
                                    else if (single_value.Name != null)
                                    {
                                        text_definition = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                    }
                                    if (text_definition != null)
                                    {
                                        name = text_definition.value;
                                    }
                                    else if (single_value.Name != null)
                                    {
                                        text_definition = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                        if (text_definition != null)
                                        {
                                            name = text_definition.value;
                                        }
                                    }
                                    // Entries carry the ulong choice, or the parsed button value
                                    // for buttons. ReadIOLParam later matches them with
                                    // Convert.ToUInt64 to pick the selection.
                                    SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.UIntegerT, IsButton ? ulong.Parse(button.buttonValue) : single_value.value));
                                }
                            }
                            SelectedSingleValue = SingleValues.FirstOrDefault();
                            IsSingleValue = true;
                        }

                    }
                }
                else if (item.GetType() == typeof(IODD_Parser.IODD_Common.IntegerT))
                {
                    var simpleType = item as IODD_Parser.IODD_Common.IntegerT;
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.IntegerT;
                    BitLength = simpleType.bitLength;
                    // Signed defaults are parsed with long.TryParse. An unparsable default such as
                    // "1.5" leaves Value unassigned, and an empty or null default gives a boxed
                    // long zero.
                    if (default_value != null && default_value != "")
                    {
                        long def_val = 0;
                        if (long.TryParse(default_value, out def_val))
                        {
                            Value = def_val;
                        }
                    }
                    else
                    {
                        Value = Convert.ToInt64(0);
                    }
                    if (simpleType.Items != null)
                    {
                        var i_values = simpleType.Items.OfType<IODD_Parser.IODD_Common.IntegerValueT>();
                        if (i_values != null && i_values.Count() > 0)
                        {
                            SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                            foreach (IODD_Parser.IODD_Common.IntegerValueT single_value in i_values)
                            {
                                // The keep rule for signed integers compares
                                // long.Parse(buttonValue) with the entry. For example, buttonValue
                                // "-3" keeps only the entry whose value is -3 unless the button
                                // has a Description.
                                if (!IsButton || (IsButton && button.Description != null) || long.Parse(button.buttonValue) == single_value.value)
                                {
                                    string name = "Unknown_Value_" + single_value.value;
                                    IODD_Parser.IODD_Common.TextDefinitionT text_definition = null;
                                    if (IsButton && button.Description != null)
                                    {
                                        text_definition = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == button.Description.textId);
                                    }
                                    else if (single_value.Name != null)
                                    {
                                        text_definition = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                    }
                                    if (text_definition != null)
                                    {
                                        name = text_definition.value;
                                    }
                                    else if (single_value.Name != null)
                                    {
                                        text_definition = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                        if (text_definition != null)
                                        {
                                            name = text_definition.value;
                                        }
                                    }
                                    SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.IntegerT, IsButton ? long.Parse(button.buttonValue) : single_value.value));
                                }
                            }
                            SelectedSingleValue = SingleValues.FirstOrDefault();
                            IsSingleValue = true;
                        }

                    }
                }
                else if (item.GetType() == typeof(IODD_Parser.IODD_Common.Float32T))
                {
                    var simpleType = item as IODD_Parser.IODD_Common.Float32T;
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.Float32T;
                    // Float32T always occupies 32 bits, so BitLength is fixed here and not read
                    // from the schema object.
                    BitLength = 32;
                    if (default_value != null && default_value != "")
                    {
                        float def_val = 0;
                        // float.TryParse without a format provider uses the current culture.
                        // Whether "1.5" parses therefore depends on the machine's decimal
                        // separator, and a failed parse leaves Value unassigned.
                        if (float.TryParse(default_value, out def_val))
                        {
                            Value = def_val;
                        }
                    }
                    else
                    {
                        Value = Convert.ToSingle(0);
                    }
                    if (simpleType.Items != null)
                    {
                        var f_values = simpleType.Items.OfType<IODD_Parser.IODD_Common.Float32ValueT>();
                        if (f_values != null && f_values.Count() > 0)
                        {
                            SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                            foreach (IODD_Parser.IODD_Common.Float32ValueT single_value in f_values)
                            {
                                // Float choices are matched against the button value with exact
                                // floating-point equality, so the button text must parse to
                                // exactly the same float as the entry.
                                if (!IsButton || (IsButton && button.Description != null) || float.Parse(button.buttonValue) == single_value.value)
                                {
                                    string name = "Unknown_Value_" + single_value.value;
                                    IODD_Parser.IODD_Common.TextDefinitionT text_definition = null;
                                    if (IsButton && button.Description != null)
                                    {
                                        text_definition = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == button.Description.textId);
                                    }
                                    else if (single_value.Name != null)
                                    {
                                        text_definition = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                    }
                                    if (text_definition != null)
                                    {
                                        name = text_definition.value;
                                    }
                                    else if (single_value.Name != null)
                                    {
                                        text_definition = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                        if (text_definition != null)
                                        {
                                            name = text_definition.value;
                                        }
                                    }
                                    SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.Float32T, IsButton ? float.Parse(button.buttonValue) : single_value.value));
                                }
                            }
                            SelectedSingleValue = SingleValues.FirstOrDefault();
                            IsSingleValue = true;
                        }

                    }
                }
                else if (item.GetType() == typeof(IODD_Parser.IODD_Common.RecordT))
                {
                    // A record gets one IOLRecord container sized by the record's bitLength.
                    // ReadIOLParam and WriteIOLParam walk its RecordItems and use each item's
                    // BitOffset and BitLength to slice the shared raw buffer.
                    DataType = IOLinkDataTypeE.RecordT;
                    var record = item as IODD_Parser.IODD_Common.RecordT;
                    BitLength = record.bitLength;
                    if (record != null)
                    {
                        // IOLRecord receives the total bit length and the subindexAccessSupported
                        // flag. Each RecordItem is then wrapped in an IOLRecordItem together with
                        // its resolved name text and the collections it needs to resolve its own
                        // type.
                        this.VariableRecord = new IOLRecord(record.bitLength, record.subindexAccessSupported);
                        //record has subindexAccessSupported attribute that specifies if subindexes refer to subindexes for a record or if subindexes do not exist at all in record
                        foreach (var record_item in record.RecordItem)
                        {
                            // An item whose name text is not found gets an empty string as its
                            // label. Every record item of the schema is added here, regardless of
                            // record_sub_index.
                            string text = "";
                            if ((text_def = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id.Equals(record_item.Name.textId))) != null)
                            {
                                text = text_def.value;
                            }
                            this.VariableRecord.RecordItems.Add(new IOLRecordItem(iol_device, record_item, text, datatype_collection, text_collection));
                        }
                    }
                }
                else if (item.GetType() == typeof(IODD_Parser.IODD_Common.ArrayT))
                {
                    DataType = IOLinkDataTypeE.ArrayT;
                    var array = item as IODD_Parser.IODD_Common.ArrayT;
                    if (array != null)
                    {
                        // IOLArray receives the element count narrowed to ushort and the element
                        // type object. The parameter's BitLength is copied from the array
                        // afterwards, so it reflects whatever total IOLArray computed.
                        this.VariableArray = new IOLArray(iol_device, array.id, (ushort)array.count, array.subindexAccessSupported, array.Item);
                        //array has subindexAccessSupported attribute that specifies if subindexes refer to subindexes for an array or if subindexes do not exist at all in array
                        this.BitLength = VariableArray.BitLength;
                    }
                } else if (item.GetType() == typeof(IODD_Parser.IODD_Common.StringT))
                {
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.StringT;
                    var simpleType = item as IODD_Parser.IODD_Common.StringT;
                    // Building fixedLength NUL characters and trimming them always yields an empty
                    // string. A string parameter therefore starts as "" unless default_value
                    // supplies text.
                    Value = new string('\x00', (int)(simpleType.fixedLength)).TrimEnd('\x00');
                    // The string's wire size is fixedLength bytes, for example fixedLength 16
                    // gives BitLength 128. Convert.ToUInt16 throws an OverflowException above
                    // 65535 bits, which is caught below.
                    BitLength = Convert.ToUInt16(simpleType.fixedLength * 8);
                    if (default_value != null && default_value != "")
                    {
                        Value = default_value;
                    }
                    // Encoding is used by ReadIOLParam and WriteIOLParam to convert between bytes
                    // and text. USASCII maps to ASCII, while UTF8 and any other encoding value map
                    // to UTF8.
                    switch (simpleType.encoding)
                    {
                        case IODD_Parser.IODD_Common.CharacterEncodingT.UTF8:
                            Encoding = System.Text.Encoding.UTF8;
                            break;
                        case IODD_Parser.IODD_Common.CharacterEncodingT.USASCII:
                            Encoding = System.Text.Encoding.ASCII;
                            break;
                        default:
                            Encoding = System.Text.Encoding.UTF8;
                            break;
                    }
                }
                else if (item.GetType() == typeof(IODD_Parser.IODD_Common.OctetStringT))
                {
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.OctectStringT;
                    var simpleType = item as IODD_Parser.IODD_Common.OctetStringT;

                    // The octet string starts as the text IOLinkHelpers.ByteArrayToOctetString
                    // produces for fixedLength zero bytes. A non-empty default_value replaces it
                    // verbatim, without conversion.
                    var value = new byte[(int)(simpleType.fixedLength)];
                    Array.Clear(value, 0, (int)(simpleType.fixedLength));

                    Value = IOLinkHelpers.ByteArrayToOctetString(value);
                    BitLength = Convert.ToUInt16(simpleType.fixedLength * 8);
                    if (default_value != null && default_value != "")
                    {
                        Value = default_value;
                    }
                }
                else
                {
                    // Types not covered above, including an unresolved DatatypeRefT, are logged
                    // with their CLR type name. They are treated as ProcessDataUnionT, which
                    // ReadIOLParam shows as a hex byte string.
                    iol_device.APModuleRef.CreateLogEntry(LogLevel.Warning, "Unknown IO-Link Datatype: " + item.GetType().ToString());
                    DataType = IOLinkDataTypeE.ProcessDataUnionT;
                }

                // The schema's access right is mapped to the program's own enum. Any value other
                // than ro, rw or wo becomes unknown.
                switch (access_rights)
                {
                    case IODD_Parser.IODD_Common.AccessRightsT.ro:
                        AccessRights = IOLAccessRights.ro;
                        break;
                    case IODD_Parser.IODD_Common.AccessRightsT.rw:
                        AccessRights = IOLAccessRights.rw;
                        break;
                    case IODD_Parser.IODD_Common.AccessRightsT.wo:
                        AccessRights = IOLAccessRights.wo;
                        break;
                    default:
                        AccessRights = IOLAccessRights.unknown;
                        break;
                }
            }
            catch (Exception e)
            {
                // The log entry names the current method and carries the exception message, and
                // the constructor then returns normally with whatever was set before the failure.
                iol_device.APModuleRef.CreateLogEntry(LogLevel.Error, $"Exception at {GenHelpers.GetCurrentMethod()}. Exception: {e.Message}");
            }
        }
        /// <summary>
        /// Builds a parameter from a reference into the IODD_Common standard variable collection.
        /// The variable is looked up by the reference's id, its default value comes from the
        /// reference, and names are taken from the standard text collection first and then from the
        /// device text collection. The reference's child items decide which single values are
        /// offered. record_sub_index, when non-zero, keeps only one record item.
        /// </summary>
        public IOLParameter(IOLDevice iol_device, IODD_Parser.IODD_Common.StdVariableRefT std_var_ref, IODD_Parser.IODD_Common.IODDStandardVariableCollectionT variable_collection, IODD_Parser.IODD_Common.DatatypeCollectionT datatype_collection, IODD_Parser.IODD_Common.ExternalTextCollectionT dev_text_collection, IODD_Parser.IODD_Common.ExternalTextCollectionT std_text_collection, string unitCode = "", IODD_Parser.IODD_Common.AccessRightsT access_rights_restriction = IODD_Parser.IODD_Common.AccessRightsT.rw, byte record_sub_index = 0, IODD_Parser.IODD_Common.ButtonT button = null, object[] allowed_single_values = null)
        {
            try
            {
                IOLDeviceRef = iol_device;
                bool hasSubset = false;
                // The reference's Items are split into StdSingleValueRefT entries, which name
                // values allowed by subsetting, and SingleValueT entries, which add values. Both
                // are null when the reference has no Items, and OfType yields empty sequences when
                // no entry of that kind exists.
                var single_value_refs = std_var_ref.Items != null ? std_var_ref.Items.OfType<IODD_Parser.IODD_Common.StdSingleValueRefT>() : null;
                var single_value_items = std_var_ref.Items != null ? std_var_ref.Items.OfType<IODD_Parser.IODD_Common.SingleValueT>() : null;
                // If no standard variable has the reference's id, std_var is null. The next line
                // then throws a NullReferenceException that the catch logs, leaving only
                // IOLDeviceRef set.
                var item = variable_collection.Variable.FirstOrDefault(e => e.id == std_var_ref.id);
                var std_var = item as IODD_Parser.IODD_Common.IODDStandardVariableT;

                ID = std_var.id;
                Index = std_var.index;
                // Parameters built from the standard variable collection always address the whole
                // variable, so SubIndex is fixed to 0.
                SubIndex = 0;
                IsButton = (button != null);
                //subindex is always 0 for parameters of standardized IODDVariableCollection

                Unit = unitCode;

                //get name
                IODD_Parser.IODD_Common.TextDefinitionT text_def = null;
                // The default comes from the reference and not from the standard variable, so the
                // same standard variable can start with a different Value per device.
                string default_value = std_var_ref.defaultValue;
                // Name lookup order: the standard text collection, then the device text
                // collection, then the raw id. For example, a textId present only in the device
                // texts uses the device's wording.
                if ((text_def = std_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id.Equals(std_var.Name.textId))) != null)
                {
                    //default for name is read from std_text_collection but it can also be assigned directly within the std_var_ref
                    Name = text_def.value;
                }
                else if ((text_def = dev_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id.Equals(std_var.Name.textId))) != null)
                {
                    Name = text_def.value;
                }
                else
                {
                    Name = std_var.id;
                }

                //Check Subsetting 
                //https://www.io-link.com/share/Downloads/Package-2022/IODD_Standard_10.1.2.pdf page 137
                //If a StdVariableRefT is defined, the subsetting mechanism shall be applied to each reference, independent whether the StdVariableRefT  contains child elements or not.//
                //In case a child element of StdVariableRefT states no subset, no changes shall be applied. This means that none of the subsetting rules are applied for the referenced standard   variable.                

                //------------find out the type of the variable-------------------------------------------
                if (std_var.Item.GetType() == typeof(IODD_Parser.IODD_Common.DatatypeRefT))
                {
                    // hasSubset becomes true only when the standard variable's datatype is given
                    // by a DatatypeRefT. When it is true, the loops below keep only values named
                    // by StdSingleValueRefT children and skip appending the reference's
                    // SingleValueT items.
                    hasSubset = true;
                    var datatype_ref = (std_var.Item as IODD_Parser.IODD_Common.DatatypeRefT);
                    if (datatype_collection != null)
                    {
                        IODD_Parser.IODD_Common.DatatypeT datatype;
                        if ((datatype = datatype_collection.Datatype.FirstOrDefault(e => e.id.Equals(datatype_ref.datatypeId))) != null)
                        {
                            // The resolved DatatypeT is written back into std_var.Item, which
                            // belongs to the shared parsed variable collection. A later call for
                            // the same standard variable finds the resolved type and leaves
                            // hasSubset false.
                            std_var.Item = datatype;
                        }
                    }
                }

                // From here, each type branch mirrors the device-variable constructor but reads
                // from std_var.Item, applies the subset and button filters, and can append the
                // reference's own single values.
                if (std_var.Item.GetType() == typeof(IODD_Parser.IODD_Common.BooleanT))
                {
                    var simpleType = std_var.Item as IODD_Parser.IODD_Common.BooleanT;
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.BooleanT;
                    BitLength = 1;
                    Value = false;
                    //check if there are single values
                    if (simpleType.SingleValue != null)
                    {
                        var bool_values = simpleType.SingleValue.OfType<IODD_Parser.IODD_Common.BooleanValueT>();
                        if (bool_values != null && bool_values.Count() > 0)
                        {
                            SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                            foreach (IODD_Parser.IODD_Common.BooleanValueT single_value in bool_values)
                            {
                                // With a subset, a boolean entry survives only if some
                                // StdSingleValueRefT value converts to the same bool. For example,
                                // refs listing only true drop the false entry. Without a subset,
                                // every entry passes this test.
                                if (!hasSubset || (single_value_refs != null && single_value_refs.Any(e => single_value.value == Convert.ToBoolean(e.value))))
                                {
                                    // Unlike the device-variable constructor, a button here always
                                    // keeps only the entry equal to its parsed buttonValue, even
                                    // when the button has a Description.
                                    if (!IsButton || (IsButton && bool.Parse(button.buttonValue) == single_value.value))
                                    {
                                        string name = "Unknown_Value_" + single_value.value;
                                        IODD_Parser.IODD_Common.TextDefinitionT text_definition = null;
                                        // The button description or the value's name is first
                                        // looked up in the standard text collection. The device
                                        // text collection is only tried for the value's own name.
                                        if (IsButton && button.Description != null)
                                        {
                                            text_definition = std_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == button.Description.textId);
                                        }
                                        else if (single_value.Name != null)
                                        {
                                            text_definition = std_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                        }
                                        if (text_definition != null)
                                        {
                                            name = text_definition.value;
                                        }
                                        else if (single_value.Name != null)
                                        {
                                            text_definition = dev_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (text_definition != null)
                                            {
                                                name = text_definition.value;
                                            }
                                        }
                                        SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.BooleanT, IsButton ? bool.Parse(button.buttonValue) : single_value.value));
                                    }
                                }
                            }
                            // Without a subset, the SingleValueT items declared on the reference
                            // are appended after the type's own values. Their value is a string,
                            // so bool.Parse is applied before comparing with the button value.
                            if (!hasSubset && single_value_items != null)
                            {
                                foreach (IODD_Parser.IODD_Common.StdDataItemRefTSingleValue single_value in single_value_items)
                                {
                                    if (!IsButton || (IsButton && bool.Parse(button.buttonValue) == bool.Parse(single_value.value)))
                                    {
                                        string name = "Unknown_Value_" + single_value.value;
                                        IODD_Parser.IODD_Common.TextDefinitionT text_definition = null;
                                        if (IsButton && button.Description != null)
                                        {
                                            text_definition = std_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == button.Description.textId);
                                        }
                                        else if (single_value.Name != null)
                                        {
                                            text_definition = std_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                        }
                                        if (text_definition != null)
                                        {
                                            name = text_definition.value;
                                        }
                                        else if (single_value.Name != null)
                                        {
                                            text_definition = dev_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (text_definition != null)
                                            {
                                                name = text_definition.value;
                                            }
                                        }
                                        // These appended entries store the raw string, either the
                                        // buttonValue text or the item's value text. ReadIOLParam
                                        // and WriteIOLParam convert them with Convert.ToBoolean,
                                        // which accepts "true" and "false" in any casing.
                                        SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.BooleanT, IsButton ? button.buttonValue : single_value.value));
                                    }
                                }
                            }
                            // Selection starts at the first entry, whether it came from the type's
                            // own list or from the appended reference items. An empty list leaves
                            // it null.
                            SelectedSingleValue = SingleValues.FirstOrDefault();
                            IsSingleValue = true;
                        }

                    }
                }
                else if (std_var.Item.GetType() == typeof(IODD_Parser.IODD_Common.UIntegerT))
                {
                    var simpleType = std_var.Item as IODD_Parser.IODD_Common.UIntegerT;
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.UIntegerT;
                    BitLength = simpleType.bitLength;
                    // Defaults from the reference are parsed like the device case: a non-empty
                    // text goes through ulong.TryParse, an empty or null text gives a boxed ulong
                    // zero, and an unparsable text leaves Value unassigned.
                    if(default_value != null && default_value != "")
                    {
                        ulong def_val = 0;
                        if (ulong.TryParse(default_value, out def_val))
                        {
                            Value = def_val;
                        }
                    } else
                    {
                        Value = Convert.ToUInt64(0);
                    }
                    //check if there are single values
                    if (simpleType.Items != null)
                    {
                        var u_values = simpleType.Items.OfType<IODD_Parser.IODD_Common.UIntegerValueT>();
                        if (u_values != null && u_values.Count() > 0)
                        {
                            SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                            foreach (IODD_Parser.IODD_Common.UIntegerValueT single_value in u_values)
                            {
                                // Subset matching converts both sides with Convert.ToUInt64. For
                                // example, a ref value "5" keeps the entry whose value is 5, while
                                // a ref value that is not a number throws and aborts construction
                                // through the catch.
                                if (!hasSubset || (single_value_refs != null && single_value_refs.Any(e => Convert.ToUInt64(single_value.value) == Convert.ToUInt64(e.value))))
                                {
                                    if (!IsButton || (IsButton && ulong.Parse(button.buttonValue) == single_value.value))
                                    {
                                        string name = "Unknown_Value_" + single_value.value;
                                        IODD_Parser.IODD_Common.TextDefinitionT text_definition = null;
                                        if (IsButton && button.Description != null)
                                        {
                                            text_definition = std_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == button.Description.textId);
                                        }
                                        else if (single_value.Name != null)
                                        {
                                            text_definition = std_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                        }
                                        if (text_definition != null)
                                        {
                                            name = text_definition.value;
                                        }
                                        else if (single_value.Name != null)
                                        {
                                            text_definition = dev_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (text_definition != null)
                                            {
                                                name = text_definition.value;
                                            }
                                        }
                                        SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.UIntegerT, IsButton ? ulong.Parse(button.buttonValue) : single_value.value));
                                    }
                                }
                            }
                            if (!hasSubset && single_value_items != null)
                            {
                                foreach (IODD_Parser.IODD_Common.StdDataItemRefTSingleValue single_value in single_value_items)
                                {
                                    // For appended unsigned items, the button value and the item
                                    // text are both parsed with ulong.Parse, and the parsed number
                                    // is stored.
                                    if (!IsButton || (IsButton && ulong.Parse(button.buttonValue) == ulong.Parse(single_value.value)))
                                    {
                                        string name = "Unknown_Value_" + single_value.value;
                                        IODD_Parser.IODD_Common.TextDefinitionT text_definition = null;
                                        if (IsButton && button.Description != null)
                                        {
                                            text_definition = std_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == button.Description.textId);
                                        }
                                        else if (single_value.Name != null)
                                        {
                                            text_definition = std_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                        }
                                        if (text_definition != null)
                                        {
                                            name = text_definition.value;
                                        }
                                        else if (single_value.Name != null)
                                        {
                                            text_definition = dev_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (text_definition != null)
                                            {
                                                name = text_definition.value;
                                            }
                                        }
                                        // Unlike the boolean, integer and float appends, this
                                        // branch stores a parsed ulong and not the raw string.
                                        SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.UIntegerT, IsButton ? ulong.Parse(button.buttonValue) : ulong.Parse(single_value.value)));
                                    }
                                }
                            }
                            SelectedSingleValue = SingleValues.FirstOrDefault();
                            IsSingleValue = true;
                        }

                    }
                }
                else if (std_var.Item.GetType() == typeof(IODD_Parser.IODD_Common.IntegerT))
                {
                    var simpleType = std_var.Item as IODD_Parser.IODD_Common.IntegerT;
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.IntegerT;
                    BitLength = simpleType.bitLength;
                    if (default_value != null && default_value != "")
                    {
                        long def_val = 0;
                        if (long.TryParse(default_value, out def_val))
                        {
                            Value = def_val;
                        }
                    }
                    else
                    {
                        Value = Convert.ToInt64(0);
                    }
                    //check if there are single values
                    if (simpleType.Items != null)
                    {
                        var i_values = (simpleType.Items.OfType<IODD_Parser.IODD_Common.IntegerValueT>());
                        if (i_values != null && i_values.Count() > 0)
                        {
                            SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                            foreach (IODD_Parser.IODD_Common.IntegerValueT single_value in i_values)
                            {
                                // Signed subset matching uses Convert.ToInt64 on both sides, so a
                                // ref written as "-2" keeps the entry -2.
                                if (!hasSubset || (single_value_refs != null && single_value_refs.Any(e => Convert.ToInt64(single_value.value) == Convert.ToInt64(e.value))))
                                {
                                    if (!IsButton || (IsButton && long.Parse(button.buttonValue) == single_value.value))
                                    {
                                        string name = "Unknown_Value_" + single_value.value;
                                        IODD_Parser.IODD_Common.TextDefinitionT text_definition = null;
                                        if (IsButton && button.Description != null)
                                        {
                                            text_definition = std_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == button.Description.textId);
                                        }
                                        else if (single_value.Name != null)
                                        {
                                            text_definition = std_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                        }
                                        if (text_definition != null)
                                        {
                                            name = text_definition.value;
                                        }
                                        else if (single_value.Name != null)
                                        {
                                            text_definition = dev_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (text_definition != null)
                                            {
                                                name = text_definition.value;
                                            }
                                        }
                                        SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.IntegerT, IsButton ? long.Parse(button.buttonValue) : single_value.value));
                                    }
                                }
                            }
                            if (!hasSubset && single_value_items != null)
                            {
                                foreach (IODD_Parser.IODD_Common.StdDataItemRefTSingleValue single_value in single_value_items)
                                {
                                    var name = "Unknown_Value_" + single_value.value;
                                    if (!IsButton || (IsButton && long.Parse(button.buttonValue) == long.Parse(single_value.value)))
                                    {
                                        IODD_Parser.IODD_Common.TextDefinitionT text_definition = null;
                                        if (IsButton && button.Description != null)
                                        {
                                            text_definition = std_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == button.Description.textId);
                                        }
                                        else if (single_value.Name != null)
                                        {
                                            text_definition = std_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                        }
                                        if (text_definition != null)
                                        {
                                            name = text_definition.value;
                                        }
                                        else if (single_value.Name != null)
                                        {
                                            text_definition = dev_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (text_definition != null)
                                            {
                                                name = text_definition.value;
                                            }
                                        }
                                        // Appended signed entries store the raw string. Later
                                        // matching in ReadIOLParam uses Convert.ToInt64, which
                                        // parses it back.
                                        SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.IntegerT, IsButton ? button.buttonValue : single_value.value));
                                    }
                                }
                            }
                            SelectedSingleValue = SingleValues.FirstOrDefault();
                            IsSingleValue = true;
                        }

                    }
                }
                else if (std_var.Item.GetType() == typeof(IODD_Parser.IODD_Common.Float32T))
                {
                    var simpleType = std_var.Item as IODD_Parser.IODD_Common.Float32T;
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.Float32T;
                    BitLength = 32;
                    if (default_value != null && default_value != "")
                    {
                        float def_val = 0;
                        if (float.TryParse(default_value, out def_val))
                        {
                            Value = def_val;
                        }
                    }
                    else
                    {
                        Value = Convert.ToSingle(0);
                    }
                    //check if there are single values
                    if (simpleType.Items != null)
                    {
                        var f_values = (simpleType.Items.OfType<IODD_Parser.IODD_Common.Float32ValueT>());
                        if (f_values != null && f_values.Count() > 0)
                        {
                            SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                            foreach (IODD_Parser.IODD_Common.Float32ValueT single_value in f_values)
                            {
                                // Float subset matching uses Convert.ToSingle with exact equality,
                                // so the ref text must convert to exactly the entry's float.
                                if (!hasSubset || (single_value_refs != null && single_value_refs.Any(e => Convert.ToSingle(single_value.value) == Convert.ToSingle(e.value))))
                                {
                                    if (!IsButton || (IsButton && float.Parse(button.buttonValue) == single_value.value))
                                    {
                                        string name = "Unknown_Value_" + single_value.value;
                                        IODD_Parser.IODD_Common.TextDefinitionT text_definition = null;
                                        if (IsButton && button.Description != null)
                                        {
                                            text_definition = std_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == button.Description.textId);
                                        }
                                        else if (single_value.Name != null)
                                        {
                                            text_definition = std_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                        }
                                        if (text_definition != null)
                                        {
                                            name = text_definition.value;
                                        }
                                        else if (single_value.Name != null)
                                        {
                                            text_definition = dev_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (text_definition != null)
                                            {
                                                name = text_definition.value;
                                            }
                                        }
                                        SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.Float32T, IsButton ? float.Parse(button.buttonValue) : single_value.value));
                                    }

                                }
                            }
                            if (!hasSubset && single_value_items != null)
                            {
                                foreach (IODD_Parser.IODD_Common.StdDataItemRefTSingleValue single_value in single_value_items)
                                {
                                    var name = "Unknown_Value_" + single_value.value;
                                    if (!IsButton || (IsButton && float.Parse(button.buttonValue) == float.Parse(single_value.value)))
                                    {
                                        IODD_Parser.IODD_Common.TextDefinitionT text_definition = null;
                                        if (IsButton && button.Description != null)
                                        {
                                            text_definition = std_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == button.Description.textId);
                                        }
                                        else if (single_value.Name != null)
                                        {
                                            text_definition = std_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                        }
                                        if (text_definition != null)
                                        {
                                            name = text_definition.value;
                                        }
                                        else if (single_value.Name != null)
                                        {
                                            text_definition = dev_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (text_definition != null)
                                            {
                                                name = text_definition.value;
                                            }
                                        }
                                        // Appended float entries store the raw string.
                                        // Convert.ToSingle in ReadIOLParam and WriteIOLParam
                                        // parses it with the current culture.
                                        SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.Float32T, IsButton ? button.buttonValue : single_value.value));
                                    }
                                }
                            }
                            SelectedSingleValue = SingleValues.FirstOrDefault();
                            IsSingleValue = true;
                        }

                    }
                }
                else if (std_var.Item.GetType() == typeof(IODD_Parser.IODD_Common.RecordT))
                {
                    DataType = IOLinkDataTypeE.RecordT;

                    var record = std_var.Item as IODD_Parser.IODD_Common.RecordT;
                    BitLength = record.bitLength;
                    if (record != null)
                    {
                        // The record container keeps the full record bitLength even when only one
                        // item is kept below. Item offsets therefore still index into the whole
                        // record's raw data.
                        this.VariableRecord = new IOLRecord(record.bitLength, record.subindexAccessSupported);
                        //record has subindexAccessSupported attribute that specifies if subindexes refer to subindexes for a record or if subindexes do not exist at all in record
                        foreach (var record_item in record.RecordItem)
                        {
                            // record_sub_index 0 keeps every record item. Any other value keeps
                            // only the item with that subindex, for example 3 keeps just the item
                            // at subindex 3.
                            if (record_sub_index == 0 || record_item.subindex == record_sub_index)
                            {
                                string text = "";
                                // A record item without a Name gets an empty label. Otherwise the
                                // standard texts are tried first and the device texts second.
                                if (record_item.Name != null)
                                {
                                    if ((text_def = std_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id.Equals(record_item.Name.textId))) != null)
                                    {
                                        text = text_def.value;
                                    }
                                    else if ((text_def = dev_text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id.Equals(record_item.Name.textId))) != null)
                                    {
                                        text = text_def.value;
                                    }
                                }
                                
                                // Standard record items are built without a text collection,
                                // unlike the device-variable constructor, which passes one.
                                this.VariableRecord.RecordItems.Add(new IOLRecordItem(iol_device, record_item, text, datatype_collection));
                            }
                        }
                    }
                }
                else if (std_var.Item.GetType() == typeof(IODD_Parser.IODD_Common.ArrayT))
                {
                    DataType = IOLinkDataTypeE.ArrayT;
                    var array = std_var.Item as IODD_Parser.IODD_Common.ArrayT;
                    if (array != null)
                    {
                        this.VariableArray = new IOLArray(iol_device, array.id, (ushort)array.count, array.subindexAccessSupported, array.Item);
                        this.BitLength = VariableArray.BitLength;
                    }
                }
                else if (std_var.Item.GetType() == typeof(IODD_Parser.IODD_Common.StringT))
                {
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.StringT;
                    var simpleType = std_var.Item as IODD_Parser.IODD_Common.StringT;
                    Value = new string('\x00', (int)simpleType.fixedLength).TrimEnd('\x00');
                    if (default_value != null && default_value != "")
                    {
                        Value = default_value;
                    }
                    BitLength = Convert.ToUInt16(simpleType.fixedLength * 8);
                    switch (simpleType.encoding)
                    {
                        case IODD_Parser.IODD_Common.CharacterEncodingT.UTF8:
                            Encoding = System.Text.Encoding.UTF8;
                            break;
                        case IODD_Parser.IODD_Common.CharacterEncodingT.USASCII:
                            Encoding = System.Text.Encoding.ASCII;
                            break;
                        default:
                            Encoding = System.Text.Encoding.UTF8;
                            break;
                    }
                }
                else if (std_var.Item.GetType() == typeof(IODD_Parser.IODD_Common.OctetStringT))
                {
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.OctectStringT;
                    var simpleType = std_var.Item as IODD_Parser.IODD_Common.OctetStringT;

                    var value = new byte[(int)(simpleType.fixedLength)];
                    Array.Clear(value, 0, (int)(simpleType.fixedLength));

                    Value = IOLinkHelpers.ByteArrayToOctetString(value);
                    BitLength = Convert.ToUInt16(simpleType.fixedLength * 8);
                    if(default_value != null && default_value != "")
                    {
                        Value = default_value;
                    }
                }
                else if (std_var.Item.GetType() == typeof(IODD_Parser.IODD_Common.ProcessDataInUnionT))
                {
                    // Process data unions, in and out alike, have no decoded form here.
                    // ReadIOLParam formats them as a hex byte string.
                    DataType = IOLinkDataTypeE.ProcessDataUnionT;
                }
                else if (std_var.Item.GetType() == typeof(IODD_Parser.IODD_Common.ProcessDataOutUnionT))
                {
                    DataType = IOLinkDataTypeE.ProcessDataUnionT;
                }
                else
                {
                    // Any other datatype is logged as a warning and treated as ProcessDataUnionT.
                    iol_device.APModuleRef.CreateLogEntry(LogLevel.Warning, "Unknown IO-Link Datatype: " + item.GetType().ToString());
                    DataType = IOLinkDataTypeE.ProcessDataUnionT;
                }

                // Access rights come from the standard variable's own accessRights attribute.
                switch (std_var.accessRights)
                {
                    case IODD_Parser.IODD_Common.AccessRightsT.ro:
                        AccessRights = IOLAccessRights.ro;
                        break;
                    case IODD_Parser.IODD_Common.AccessRightsT.rw:
                        AccessRights = IOLAccessRights.rw;
                        break;
                    case IODD_Parser.IODD_Common.AccessRightsT.wo:
                        AccessRights = IOLAccessRights.wo;
                        break;
                    default:
                        AccessRights = IOLAccessRights.unknown;
                        break;
                }
            }
            catch (Exception e)
            {
                iol_device.APModuleRef.CreateLogEntry(LogLevel.Error, $"Exception at {GenHelpers.GetCurrentMethod()}. Exception: {e.Message}");
            }
        }
        #region Constructors_IODD_Parser0101
        /// <summary>
        /// IODD 1.0.1 counterpart of the device-variable constructor. The button is given as a
        /// plain value string, so IsButton is true for any non-empty button_value. Texts come from
        /// PrimaryLanguage.Text instead of PrimaryLanguage.Items, and single-value names are
        /// resolved only from each value's own Name.
        /// </summary>
        public IOLParameter(IOLDevice iol_device, string id, string text_id, ushort index, byte sub_index, object item, IODD_Parser.IODD_Common_101.AccessRightsT access_rights, IODD_Parser.IODD_Common_101.DatatypeCollectionT datatype_collection, IODD_Parser.IODD_Common_101.ExternalTextCollectionT text_collection, string default_value, string unitCode = "", IODD_Parser.IODD_Common_101.AccessRightsT access_rights_restriction = IODD_Parser.IODD_Common_101.AccessRightsT.rw, byte record_sub_index = 0, string button_value = null)
        {
            try
            {
                IOLDeviceRef = iol_device;
                ID = id;
                Index = index;
                SubIndex = sub_index;
                IsButton = (button_value != null && button_value != "");
                Unit = unitCode;

                //get name
                IODD_Parser.IODD_Common_101.TextDefinitionT text_def = null;
                // Name resolution is the same as in the IODD_Common constructor: the matching text
                // if found, otherwise the id.
                if ((text_def = text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id.Equals(text_id))) != null)
                {
                    Name = text_def.value;
                }
                else
                {
                    Name = id;
                }

                //----------datatype is defined by a separate datatype entry in the datatype_collection----
                if (item.GetType() == typeof(IODD_Parser.IODD_Common_101.DatatypeRefT))
                {
                    // Datatype references are resolved against the 1.0.1 datatype collection. An
                    // unresolved reference falls through to the unknown-type warning.
                    var datatype_ref = item as IODD_Parser.IODD_Common_101.DatatypeRefT;
                    if (datatype_collection != null)
                    {
                        IODD_Parser.IODD_Common_101.DatatypeT datatype;
                        if ((datatype = datatype_collection.Datatype.FirstOrDefault(e => e.id.Equals(datatype_ref.datatypeId))) != null)
                        {
                            item = datatype;
                        }
                    }
                }

                //------------find out the type of the variable-------------------------------------------
                if (item.GetType() == typeof(IODD_Parser.IODD_Common_101.BooleanT))
                {
                    var simpleType = item as IODD_Parser.IODD_Common_101.BooleanT;
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.BooleanT;
                    BitLength = 1;
                    Value = false;
                    //---check if there are single values--------
                    if (simpleType.SingleValue != null)
                    {
                        var bool_values = simpleType.SingleValue.OfType<IODD_Parser.IODD_Common_101.BooleanValueT>();
                        if (bool_values != null && bool_values.Count() > 0)
                        {
                            SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                            foreach (IODD_Parser.IODD_Common_101.BooleanValueT single_value in bool_values)
                            {
                                // For a button, only the entry equal to bool.Parse(button_value)
                                // is kept. A button value like "1" throws and ends construction in
                                // the catch.
                                if (!IsButton || bool.Parse(button_value) == single_value.value)
                                {
                                    string name = "Unknown_Value_" + single_value.value;
                                    if (single_value.Name != null)
                                    {
                                        IODD_Parser.IODD_Common_101.TextDefinitionT text_definition = text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                        if (text_definition != null)
                                        {
                                            name = text_definition.value;
                                        }
                                    }
                                    // Button entries store the parsed button value, and non-button
                                    // entries store their own value.
                                    SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.BooleanT, IsButton ? bool.Parse(button_value) : single_value.value));
                                }
                            }
                            SelectedSingleValue = SingleValues.FirstOrDefault();
                            IsSingleValue = true;
                        }

                    }
                }
                else if (item.GetType() == typeof(IODD_Parser.IODD_Common_101.UIntegerT))
                {
                    var simpleType = item as IODD_Parser.IODD_Common_101.UIntegerT;
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.UIntegerT;
                    BitLength = simpleType.bitLength;
                    if (default_value != null && default_value != "")
                    {
                        ulong def_val = 0;
                        if (ulong.TryParse(default_value, out def_val))
                        {
                            Value = def_val;
                        }
                    }
                    else
                    {
                        Value = Convert.ToUInt64(0);
                    }
                    if (simpleType.Items != null)
                    {
                        var u_values = simpleType.Items.OfType<IODD_Parser.IODD_Common_101.UIntegerValueT>();
                        if (u_values != null && u_values.Count() > 0)
                        {
                            SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                            foreach (IODD_Parser.IODD_Common_101.UIntegerValueT single_value in u_values)
                            {
                                // Unsigned entries are filtered by exact equality with
                                // ulong.Parse(button_value) when the parameter is a button.
                                if (!IsButton || ulong.Parse(button_value) == single_value.value)
                                {
                                    string name = "Unknown_Value_" + single_value.value;
                                    if (single_value.Name != null)
                                    {
                                        IODD_Parser.IODD_Common_101.TextDefinitionT text_definition = text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                        if (text_definition != null)
                                        {
                                            name = text_definition.value;
                                        }
                                    }
                                    SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.UIntegerT, IsButton ? ulong.Parse(button_value) : single_value.value));
                                }
                            }
                            SelectedSingleValue = SingleValues.FirstOrDefault();
                            IsSingleValue = true;
                        }

                    }
                }
                else if (item.GetType() == typeof(IODD_Parser.IODD_Common_101.IntegerT))
                {
                    var simpleType = item as IODD_Parser.IODD_Common_101.IntegerT;
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.IntegerT;
                    BitLength = simpleType.bitLength;
                    if (default_value != null && default_value != "")
                    {
                        long def_val = 0;
                        if (long.TryParse(default_value, out def_val))
                        {
                            Value = def_val;
                        }
                    }
                    else
                    {
                        Value = Convert.ToInt64(0);
                    }
                    if (simpleType.Items != null)
                    {
                        var i_values = simpleType.Items.OfType<IODD_Parser.IODD_Common_101.IntegerValueT>();
                        if (i_values != null && i_values.Count() > 0)
                        {
                            SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                            foreach (IODD_Parser.IODD_Common_101.IntegerValueT single_value in i_values)
                            {
                                // Signed entries are filtered with long.Parse(button_value) for
                                // buttons, so "-1" keeps only the -1 entry.
                                if (!IsButton || long.Parse(button_value) == single_value.value)
                                {
                                    string name = "Unknown_Value_" + single_value.value;
                                    if (single_value.Name != null)
                                    {
                                        IODD_Parser.IODD_Common_101.TextDefinitionT text_definition = text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                        if (text_definition != null)
                                        {
                                            name = text_definition.value;
                                        }
                                    }
                                    SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.IntegerT, IsButton ? long.Parse(button_value) : single_value.value));
                                }
                            }
                            SelectedSingleValue = SingleValues.FirstOrDefault();
                            IsSingleValue = true;
                        }

                    }
                }
                else if (item.GetType() == typeof(IODD_Parser.IODD_Common_101.Float32T))
                {
                    var simpleType = item as IODD_Parser.IODD_Common_101.Float32T;
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.Float32T;
                    BitLength = 32;
                    if (default_value != null && default_value != "")
                    {
                        float def_val = 0;
                        if (float.TryParse(default_value, out def_val))
                        {
                            Value = def_val;
                        }
                    }
                    else
                    {
                        Value = Convert.ToSingle(0);
                    }
                    if (simpleType.Items != null)
                    {
                        var f_values = simpleType.Items.OfType<IODD_Parser.IODD_Common_101.Float32ValueT>();
                        if (f_values != null && f_values.Count() > 0)
                        {
                            SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                            foreach (IODD_Parser.IODD_Common_101.Float32ValueT single_value in f_values)
                            {
                                // Float entries are filtered with float.Parse(button_value), which
                                // uses the current culture, and compared with exact equality.
                                if (!IsButton || float.Parse(button_value) == single_value.value)
                                {
                                    string name = "Unknown_Value_" + single_value.value;
                                    if (single_value.Name != null)
                                    {
                                        IODD_Parser.IODD_Common_101.TextDefinitionT text_definition = text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                        if (text_definition != null)
                                        {
                                            name = text_definition.value;
                                        }
                                    }
                                    SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.IntegerT, IsButton ? float.Parse(button_value) : single_value.value));
                                }
                            }
                            SelectedSingleValue = SingleValues.FirstOrDefault();
                            IsSingleValue = true;
                        }

                    }
                }
                else if (item.GetType() == typeof(IODD_Parser.IODD_Common_101.RecordT))
                {
                    DataType = IOLinkDataTypeE.RecordT;
                    var record = item as IODD_Parser.IODD_Common_101.RecordT;
                    // As in the other record branches, the record's full bitLength becomes this
                    // parameter's BitLength. Each RecordItem is added with its text, or with an
                    // empty text when its name is not found.
                    BitLength = record.bitLength;
                    if (record != null)
                    {
                        this.VariableRecord = new IOLRecord(record.bitLength, record.subindexAccessSupported);
                        //record has subindexAccessSupported attribute that specifies if subindexes refer to subindexes for a record or if subindexes do not exist at all in record
                        foreach (var record_item in record.RecordItem)
                        {
                            string text = "";
                            if ((text_def = text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id.Equals(record_item.Name.textId))) != null)
                            {
                                text = text_def.value;
                            }
                            this.VariableRecord.RecordItems.Add(new IOLRecordItem(iol_device, record_item, text, datatype_collection, text_collection));
                        }
                    }
                }
                else if (item.GetType() == typeof(IODD_Parser.IODD_Common_101.ArrayT))
                {
                    DataType = IOLinkDataTypeE.ArrayT;
                    var array = item as IODD_Parser.IODD_Common_101.ArrayT;
                    if (array != null)
                    {
                        // The array container gets its element count narrowed to ushort, and the
                        // parameter's BitLength is taken from it afterwards.
                        this.VariableArray = new IOLArray(iol_device, array.id, (ushort)array.count, array.subindexAccessSupported, array.Item);
                        //array has subindexAccessSupported attribute that specifies if subindexes refer to subindexes for an array or if subindexes do not exist at all in array
                        this.BitLength = VariableArray.BitLength;
                    }
                }
                else if (item.GetType() == typeof(IODD_Parser.IODD_Common_101.StringT))
                {
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.StringT;
                    var simpleType = item as IODD_Parser.IODD_Common_101.StringT;
                    // String parameters start as "" and are sized as fixedLength bytes. A
                    // non-empty default replaces the text, and the encoding decides how bytes are
                    // converted later.
                    Value = new string('\x00', (int)(simpleType.fixedLength)).TrimEnd('\x00');
                    BitLength = Convert.ToUInt16(simpleType.fixedLength * 8);
                    if (default_value != null && default_value != "")
                    {
                        Value = default_value;
                    }
                    switch (simpleType.encoding)
                    {
                        case IODD_Parser.IODD_Common_101.CharacterEncodingT.UTF8:
                            Encoding = System.Text.Encoding.UTF8;
                            break;
                        case IODD_Parser.IODD_Common_101.CharacterEncodingT.USASCII:
                            Encoding = System.Text.Encoding.ASCII;
                            break;
                        default:
                            Encoding = System.Text.Encoding.UTF8;
                            break;
                    }
                }
                else if (item.GetType() == typeof(IODD_Parser.IODD_Common_101.OctetStringT))
                {
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.OctectStringT;
                    var simpleType = item as IODD_Parser.IODD_Common_101.OctetStringT;

                    // Octet strings start as the helper's text for fixedLength zero bytes, unless
                    // a default text is given.
                    var value = new byte[(int)(simpleType.fixedLength)];
                    Array.Clear(value, 0, (int)(simpleType.fixedLength));

                    Value = IOLinkHelpers.ByteArrayToOctetString(value);
                    BitLength = Convert.ToUInt16(simpleType.fixedLength * 8);
                    if (default_value != null && default_value != "")
                    {
                        Value = default_value;
                    }
                }
                else
                {
                    // Unrecognized 1.0.1 types are logged and treated as process data unions.
                    iol_device.APModuleRef.CreateLogEntry(LogLevel.Warning, "Unknown IO-Link Datatype: " + item.GetType().ToString());
                    DataType = IOLinkDataTypeE.ProcessDataUnionT;
                }

                switch (access_rights)
                {
                    case IODD_Parser.IODD_Common_101.AccessRightsT.ro:
                        AccessRights = IOLAccessRights.ro;
                        break;
                    case IODD_Parser.IODD_Common_101.AccessRightsT.rw:
                        AccessRights = IOLAccessRights.rw;
                        break;
                    case IODD_Parser.IODD_Common_101.AccessRightsT.wo:
                        AccessRights = IOLAccessRights.wo;
                        break;
                    default:
                        AccessRights = IOLAccessRights.unknown;
                        break;
                }
            }
            catch (Exception e)
            {
                // The catch logs through IOLDeviceRef, which is assigned at the start of the try.
                IOLDeviceRef.APModuleRef.CreateLogEntry(LogLevel.Error, $"Exception at {GenHelpers.GetCurrentMethod()}. Exception: {e.Message}");
            }

        }
        /// <summary>
        /// IODD 1.0.1 counterpart of the standard-variable constructor. It looks the variable up by
        /// the reference's id and takes the default from the reference. Names come from the
        /// standard texts, then the device texts, then the id. The button is a value string, and
        /// every record item is added.
        /// </summary>
        public IOLParameter(IOLDevice iol_device, IODD_Parser.IODD_Common_101.StdVariableRefT std_var_ref, IODD_Parser.IODD_Common_101.IODDStandardVariableCollectionT variable_collection, IODD_Parser.IODD_Common_101.DatatypeCollectionT datatype_collection, IODD_Parser.IODD_Common_101.ExternalTextCollectionT dev_text_collection, IODD_Parser.IODD_Common_101.ExternalTextCollectionT std_text_collection, string unitCode = "", IODD_Parser.IODD_Common_101.AccessRightsT access_rights_restriction = IODD_Parser.IODD_Common_101.AccessRightsT.rw, byte record_sub_index = 0, string button_value = null)
        {
            try
            {
                IOLDeviceRef = iol_device;
                bool hasSubset = false;
                // As in the IODD_Common version, the reference's Items are split into
                // allowed-value refs and extra SingleValueT items. Both stay null when there are
                // no Items.
                var single_value_refs = std_var_ref.Items != null ? std_var_ref.Items.OfType<IODD_Parser.IODD_Common_101.StdSingleValueRefT>() : null;
                var single_value_items = std_var_ref.Items != null ? std_var_ref.Items.OfType<IODD_Parser.IODD_Common_101.SingleValueT>() : null;
                var item = variable_collection.Variable.FirstOrDefault(e => e.id == std_var_ref.id);
                var std_var = item as IODD_Parser.IODD_Common_101.IODDStandardVariableT;

                // A reference id that is not in the collection leaves std_var null, so this line
                // throws and the catch logs the error.
                ID = std_var.id;
                Index = std_var.index;
                SubIndex = 0;
                IsButton = (button_value != null && button_value != "");
                //subindex is always 0 for parameters of standardized IODDVariableCollection

                Unit = unitCode;

                //get name
                IODD_Parser.IODD_Common_101.TextDefinitionT text_def = null;
                // The reference's defaultValue is the starting value for every type branch below
                // that parses defaults.
                string default_value = std_var_ref.defaultValue;
                if ((text_def = std_text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id.Equals(std_var.Name.textId))) != null)
                {
                    //default for name is read from std_text_collection but it can also be assigned directly within the std_var_ref
                    Name = text_def.value;
                } else if ((text_def = dev_text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id.Equals(std_var.Name.textId))) != null)
                {
                    Name = text_def.value;
                }
                else
                {
                    Name = std_var.id;
                }

                //Check Subsetting 
                //https://www.io-link.com/share/Downloads/Package-2022/IODD_Standard_10.1.2.pdf page 137
                //If a StdVariableRefT is defined, the subsetting mechanism shall be applied to each reference, independent whether the StdVariableRefT  contains child elements or not.//
                //In case a child element of StdVariableRefT states no subset, no changes shall be applied. This means that none of the subsetting rules are applied for the referenced standard   variable.                

                //------------find out the type of the variable-------------------------------------------
                if (std_var.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.DatatypeRefT))
                {
                    // Here too, hasSubset is true only when the standard variable's type is a
                    // DatatypeRefT.
                    hasSubset = true;
                    var datatype_ref = (std_var.Item as IODD_Parser.IODD_Common_101.DatatypeRefT);
                    if (datatype_collection != null)
                    {
                        IODD_Parser.IODD_Common_101.DatatypeT datatype;
                        if ((datatype = datatype_collection.Datatype.FirstOrDefault(e => e.id.Equals(datatype_ref.datatypeId))) != null)
                        {
                            // The resolved datatype replaces the reference inside the shared
                            // parsed variable collection. Later calls for the same variable see
                            // the resolved type and leave hasSubset false.
                            std_var.Item = datatype;
                        }
                    }
                }

                if (std_var.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.BooleanT))
                {
                    var simpleType = std_var.Item as IODD_Parser.IODD_Common_101.BooleanT;
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.BooleanT;
                    BitLength = 1;
                    Value = false;
                    //check if there are single values
                    if (simpleType.SingleValue != null)
                    {
                        var bool_values = simpleType.SingleValue.OfType<IODD_Parser.IODD_Common_101.BooleanValueT>();
                        if (bool_values != null && bool_values.Count() > 0)
                        {
                            SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                            foreach (IODD_Parser.IODD_Common_101.BooleanValueT single_value in bool_values)
                            {
                                // With a subset, only boolean entries named by a
                                // StdSingleValueRefT pass. Without one, all entries pass.
                                if (!hasSubset || (single_value_refs != null && single_value_refs.Any(e => single_value.value == Convert.ToBoolean(e.value))))
                                {
                                    if (!IsButton || bool.Parse(button_value) == single_value.value)
                                    {
                                        string name = "Unknown_Value_" + single_value.value;
                                        if (single_value.Name != null)
                                        {
                                            // A value name is looked up in the standard texts
                                            // first and the device texts second, and stays
                                            // "Unknown_Value_..." if neither has it.
                                            IODD_Parser.IODD_Common_101.TextDefinitionT text_definition = std_text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (text_definition != null)
                                            {
                                                name = text_definition.value;
                                            } else
                                            {
                                                text_definition = dev_text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                                if (text_definition != null)
                                                {
                                                    name = text_definition.value;
                                                }
                                            }
                                        }
                                        SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.BooleanT, IsButton ? bool.Parse(button_value) : single_value.value));
                                    }
                                }
                            }
                            // In this constructor, the reference's SingleValueT items are appended
                            // when hasSubset is true, after the subset-filtered type values.
                            if (hasSubset && single_value_items != null)
                            {
                                foreach (IODD_Parser.IODD_Common_101.StdDataItemRefTSingleValue single_value in single_value_items)
                                {
                                    // For buttons, appended items are matched by plain string
                                    // equality with button_value. For example, "true" does not
                                    // match "True", and "1" does not match "01".
                                    if (!IsButton || (button_value == single_value.value))
                                    {
                                        string name = "Unknown_Value_" + single_value.value;
                                        if (single_value.Name != null)
                                        {
                                            IODD_Parser.IODD_Common_101.TextDefinitionT text_definition = std_text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (text_definition != null)
                                            {
                                                name = text_definition.value;
                                            } else
                                            {
                                                text_definition = dev_text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                                if (text_definition != null)
                                                {
                                                    name = text_definition.value;
                                                }
                                            }
                                        }
                                        // Appended entries keep the raw string value. Later
                                        // Convert calls in ReadIOLParam and WriteIOLParam parse
                                        // it.
                                        SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.BooleanT, IsButton ? button_value : single_value.value));
                                    }
                                }
                            }
                            SelectedSingleValue = SingleValues.FirstOrDefault();
                            IsSingleValue = true;
                        }

                    }
                }
                else if (std_var.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.UIntegerT))
                {
                    var simpleType = std_var.Item as IODD_Parser.IODD_Common_101.UIntegerT;
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.UIntegerT;
                    BitLength = simpleType.bitLength;
                    if (default_value != null && default_value != "")
                    {
                        ulong def_val = 0;
                        if (ulong.TryParse(default_value, out def_val))
                        {
                            Value = def_val;
                        }
                    }
                    else
                    {
                        Value = Convert.ToUInt64(0);
                    }
                    //check if there are single values
                    if (simpleType.Items != null)
                    {
                        var u_values = simpleType.Items.OfType<IODD_Parser.IODD_Common_101.UIntegerValueT>();
                        if (u_values != null && u_values.Count() > 0)
                        {
                            SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                            foreach (IODD_Parser.IODD_Common_101.UIntegerValueT single_value in u_values)
                            {
                                // Unsigned subset matching converts both sides with
                                // Convert.ToUInt64 before comparing.
                                if (!hasSubset || (single_value_refs != null && single_value_refs.Any(e => Convert.ToUInt64(single_value.value) == Convert.ToUInt64(e.value))))
                                {
                                    if (!IsButton || ulong.Parse(button_value) == single_value.value)
                                    {
                                        string name = "Unknown_Value_" + single_value.value;
                                        if (single_value.Name != null)
                                        {
                                            IODD_Parser.IODD_Common_101.TextDefinitionT text_definition = std_text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (text_definition != null)
                                            {
                                                name = text_definition.value;
                                            } else
                                            {
                                                text_definition = dev_text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                                if (text_definition != null)
                                                {
                                                    name = text_definition.value;
                                                }
                                            }
                                        }
                                        SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.UIntegerT, IsButton ? ulong.Parse(button_value) : single_value.value));
                                    }
                                }
                            }
                            // Appended unsigned items are added only when hasSubset is true and
                            // are stored as strings.
                            if (hasSubset && single_value_items != null)
                            {
                                foreach (IODD_Parser.IODD_Common_101.StdDataItemRefTSingleValue single_value in single_value_items)
                                {
                                    if (!IsButton || (button_value == single_value.value))
                                    {
                                        string name = "Unknown_Value_" + single_value.value;
                                        if (single_value.Name != null)
                                        {
                                            IODD_Parser.IODD_Common_101.TextDefinitionT text_definition = std_text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (text_definition != null)
                                            {
                                                name = text_definition.value;
                                            }
                                            else 
                                            {
                                                text_definition = dev_text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);

                                                if (text_definition != null)
                                                {
                                                    name = text_definition.value;
                                                }
                                            }
                                        }
                                        SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.UIntegerT, IsButton ? button_value : single_value.value));
                                    }
                                }
                            }
                            SelectedSingleValue = SingleValues.FirstOrDefault();
                            IsSingleValue = true;
                        }

                    }
                }
                else if (std_var.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.IntegerT))
                {
                    var simpleType = std_var.Item as IODD_Parser.IODD_Common_101.IntegerT;
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.IntegerT;
                    BitLength = simpleType.bitLength;
                    if (default_value != null && default_value != "")
                    {
                        long def_val = 0;
                        if (long.TryParse(default_value, out def_val))
                        {
                            Value = def_val;
                        }
                    }
                    else
                    {
                        Value = Convert.ToInt64(0);
                    }
                    //check if there are single values
                    if (simpleType.Items != null)
                    {
                        var i_values = (simpleType.Items.OfType<IODD_Parser.IODD_Common_101.IntegerValueT>());
                        if (i_values != null && i_values.Count() > 0)
                        {
                            SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                            foreach (IODD_Parser.IODD_Common_101.IntegerValueT single_value in i_values)
                            {
                                // Signed subset matching converts both sides with Convert.ToInt64.
                                if (!hasSubset || (single_value_refs != null && single_value_refs.Any(e => Convert.ToInt64(single_value.value) == Convert.ToInt64(e.value))))
                                {
                                    if (!IsButton || long.Parse(button_value) == single_value.value)
                                    {
                                        string name = "Unknown_Value_" + single_value.value;
                                        if (single_value.Name != null)
                                        {
                                            IODD_Parser.IODD_Common_101.TextDefinitionT text_definition = std_text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (text_definition != null)
                                            {
                                                name = text_definition.value;
                                            }
                                            else
                                            {
                                                text_definition = dev_text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                                if (text_definition != null)
                                                {
                                                    name = text_definition.value;
                                                }
                                            }
                                        }
                                        SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.IntegerT, IsButton ? long.Parse(button_value) : single_value.value));
                                    }
                                }
                            }
                            // Appended signed items are matched against the button by string
                            // equality and stored as strings.
                            if (hasSubset && single_value_items != null)
                            {
                                foreach (IODD_Parser.IODD_Common_101.StdDataItemRefTSingleValue single_value in single_value_items)
                                {
                                    if (!IsButton || (button_value == single_value.value))
                                    {
                                        string name = "Unknown_Value_" + single_value.value;
                                        if (single_value.Name != null)
                                        {
                                            IODD_Parser.IODD_Common_101.TextDefinitionT text_definition = std_text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (text_definition != null)
                                            {
                                                name = text_definition.value;
                                            }
                                            else
                                            {
                                                text_definition = dev_text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                                if (text_definition != null)
                                                {
                                                    name = text_definition.value;
                                                }
                                            }
                                        }
                                        SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.IntegerT, IsButton ? button_value : single_value.value));
                                    }
                                }
                            }
                            SelectedSingleValue = SingleValues.FirstOrDefault();
                            IsSingleValue = true;
                        }

                    }
                }
                else if (std_var.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.Float32T))
                {
                    var simpleType = std_var.Item as IODD_Parser.IODD_Common_101.Float32T;
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.Float32T;
                    BitLength = 32;
                    if (default_value != null && default_value != "")
                    {
                        float def_val = 0;
                        if (float.TryParse(default_value, out def_val))
                        {
                            Value = def_val;
                        }
                    }
                    else
                    {
                        Value = Convert.ToSingle(0);
                    }
                    //check if there are single values
                    if (simpleType.Items != null)
                    {
                        var f_values = (simpleType.Items.OfType<IODD_Parser.IODD_Common_101.Float32ValueT>());
                        if (f_values != null && f_values.Count() > 0)
                        {
                            SingleValues = new ObservableCollection<IOLinkSingleValueDataTypeT>();
                            foreach (IODD_Parser.IODD_Common_101.Float32ValueT single_value in f_values)
                            {
                                // Float subset matching uses Convert.ToSingle on both sides with
                                // exact equality.
                                if (!hasSubset || (single_value_refs != null && single_value_refs.Any(e => Convert.ToSingle(single_value.value) == Convert.ToSingle(e.value))))
                                {
                                    if (!IsButton || float.Parse(button_value) == single_value.value)
                                    {
                                        string name = "Unknown_Value_" + single_value.value;
                                        if (single_value.Name != null)
                                        {
                                            IODD_Parser.IODD_Common_101.TextDefinitionT text_definition = std_text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (text_definition != null)
                                            {
                                                name = text_definition.value;
                                            } else
                                            {
                                                text_definition = dev_text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                                if (text_definition != null)
                                                {
                                                    name = text_definition.value;
                                                }
                                            }
                                        }
                                        SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.IntegerT, IsButton ? float.Parse(button_value) : single_value.value));
                                    }
                                }
                            }
                            // Appended float items follow the same rule as the other 1.0.1
                            // appends: they are added when hasSubset is true, matched by string,
                            // and stored as strings.
                            if (hasSubset && single_value_items != null)
                            {
                                foreach (IODD_Parser.IODD_Common_101.StdDataItemRefTSingleValue single_value in single_value_items)
                                {
                                    if (!IsButton || (button_value == single_value.value))
                                    {
                                        string name = "Unknown_Value_" + single_value.value;
                                        if (single_value.Name != null)
                                        {
                                            IODD_Parser.IODD_Common_101.TextDefinitionT text_definition = std_text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (text_definition != null)
                                            {
                                                name = text_definition.value;
                                            }
                                            else
                                            {
                                                text_definition = dev_text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                                if (text_definition != null)
                                                {
                                                    name = text_definition.value;
                                                }
                                            }
                                        }
                                        SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.Float32T, IsButton ? button_value : single_value.value));
                                    }
                                }
                            }
                            SelectedSingleValue = SingleValues.FirstOrDefault();
                            IsSingleValue = true;
                        }

                    }
                }
                else if (std_var.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.RecordT))
                {
                    DataType = IOLinkDataTypeE.RecordT;

                    var record = std_var.Item as IODD_Parser.IODD_Common_101.RecordT;
                    // The parameter's BitLength is the full record length, and RecordItems
                    // receives one entry per schema record item.
                    BitLength = record.bitLength;
                    if (record != null)
                    {
                        this.VariableRecord = new IOLRecord(record.bitLength, record.subindexAccessSupported);
                        //record has subindexAccessSupported attribute that specifies if subindexes refer to subindexes for a record or if subindexes do not exist at all in record
                        foreach (var record_item in record.RecordItem)
                        {
                            string text = "";
                            // Record item names are looked up in the standard texts, then the
                            // device texts, and default to an empty string when the item has no
                            // Name.
                            if (record_item.Name != null)
                            {
                                if ((text_def = std_text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id.Equals(record_item.Name.textId))) != null)
                                {
                                    text = text_def.value;
                                }
                                else if ((text_def = dev_text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id.Equals(record_item.Name.textId))) != null)
                                {
                                    text = text_def.value;
                                }
                            }
                            this.VariableRecord.RecordItems.Add(new IOLRecordItem(iol_device, record_item, text, datatype_collection));
                        }
                    }
                }
                else if (std_var.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.ArrayT))
                {
                    DataType = IOLinkDataTypeE.ArrayT;
                    var array = std_var.Item as IODD_Parser.IODD_Common_101.ArrayT;
                    if (array != null)
                    {
                        // The array branch builds an IOLArray and copies its BitLength, as in the
                        // other constructors.
                        this.VariableArray = new IOLArray(iol_device, array.id, (ushort)array.count, array.subindexAccessSupported, array.Item);
                        this.BitLength = VariableArray.BitLength;
                    }
                }
                else if (std_var.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.StringT))
                {
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.StringT;
                    var simpleType = std_var.Item as IODD_Parser.IODD_Common_101.StringT;
                    // The string starts empty, takes the reference's default if one is given, and
                    // is sized at fixedLength bytes.
                    Value = new string('\x00', (int)simpleType.fixedLength).TrimEnd('\x00');
                    if (default_value != null && default_value != "")
                    {
                        Value = default_value;
                    }
                    BitLength = Convert.ToUInt16(simpleType.fixedLength * 8);
                    switch (simpleType.encoding)
                    {
                        case IODD_Parser.IODD_Common_101.CharacterEncodingT.UTF8:
                            Encoding = System.Text.Encoding.UTF8;
                            break;
                        case IODD_Parser.IODD_Common_101.CharacterEncodingT.USASCII:
                            Encoding = System.Text.Encoding.ASCII;
                            break;
                        default:
                            Encoding = System.Text.Encoding.UTF8;
                            break;
                    }
                }
                else if (std_var.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.OctetStringT))
                {
                    DataType = IOLinkDataTypeE.SimpleDataT;
                    SimpleDataType = IOLinkSimpleDataTypeE.OctectStringT;
                    var simpleType = std_var.Item as IODD_Parser.IODD_Common_101.OctetStringT;

                    var value = new byte[(int)(simpleType.fixedLength)];
                    Array.Clear(value, 0, (int)(simpleType.fixedLength));

                    // The octet string starts from the helper's text for fixedLength zero bytes,
                    // and a non-empty default replaces it.
                    Value = IOLinkHelpers.ByteArrayToOctetString(value);
                    BitLength = Convert.ToUInt16(simpleType.fixedLength * 8);
                    if (default_value != null && default_value != "")
                    {
                        Value = default_value;
                    }
                }
                else if (std_var.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.ProcessDataInUnionT))
                {
                    // Both process data union kinds are shown as raw hex bytes by ReadIOLParam.
                    DataType = IOLinkDataTypeE.ProcessDataUnionT;
                }
                else if (std_var.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.ProcessDataOutUnionT))
                {
                    DataType = IOLinkDataTypeE.ProcessDataUnionT;
                }
                else
                {
                    // Unknown 1.0.1 types are logged as warnings and treated as ProcessDataUnionT.
                    iol_device.APModuleRef.CreateLogEntry(LogLevel.Warning, "Unknown IO-Link Datatype: " + item.GetType().ToString());
                    DataType = IOLinkDataTypeE.ProcessDataUnionT;
                }

                // Access rights come from the standard variable's accessRights attribute and are
                // mapped as in the other constructors.
                switch (std_var.accessRights)
                {
                    case IODD_Parser.IODD_Common_101.AccessRightsT.ro:
                        AccessRights = IOLAccessRights.ro;
                        break;
                    case IODD_Parser.IODD_Common_101.AccessRightsT.rw:
                        AccessRights = IOLAccessRights.rw;
                        break;
                    case IODD_Parser.IODD_Common_101.AccessRightsT.wo:
                        AccessRights = IOLAccessRights.wo;
                        break;
                    default:
                        AccessRights = IOLAccessRights.unknown;
                        break;
                }
            }
            catch (Exception e)
            {
                IOLDeviceRef.APModuleRef.CreateLogEntry(LogLevel.Error, $"Exception at {GenHelpers.GetCurrentMethod()}. Exception: {e.Message}");
            }
        }
        #endregion Constructors_IODD_Parser0101

        #region Properties

        /// <summary>
        /// The owning device is kept out of XML serialization. The setter raises PropertyChanged on
        /// every assignment, even when the same device is set again.
        /// </summary>
        [XmlIgnore] public IOLDevice IOLDeviceRef
        {
            get => iOLDeviceRef;
            set
            {
                iOLDeviceRef = value;
                OnPropertyChanged(nameof(IOLDeviceRef));
            }
        }
        private IOLDevice iOLDeviceRef;

        /// <summary>
        /// The setter calls value.Equals, so assigning null throws a NullReferenceException.
        /// Setting the same id again raises no notification.
        /// </summary>
        public string ID
        {
            get => _id;
            set
            {
                if (value.Equals(_id))
                    return;
                _id = value;
                OnPropertyChanged(nameof(ID));
            }
        }
        private string _id;

        public bool IsButton
        {
            get => _is_button;
            set
            {
                if (value.Equals(_is_button))
                    return;
                _is_button = value;
                OnPropertyChanged(nameof(IsButton));
            }
        }
        /// <summary>
        /// new bool() is false, so a parameter is not a button unless a constructor sets IsButton.
        /// </summary>
        private bool _is_button = new bool();

        public IOLAccessRights AccessRights
        {
            get => _access_rights;
            set
            {
                if (value.Equals(_access_rights))
                    return;
                _access_rights = value;
                OnPropertyChanged(nameof(AccessRights));
            }
        }
        /// <summary>
        /// new IOLAccessRights() is the enum's zero value. The constructors always overwrite it
        /// when their mapping step runs.
        /// </summary>
        private IOLAccessRights _access_rights = new IOLAccessRights();

        /// <summary>
        /// Index is the ISDU index passed to ReadISDU and WriteISDU, and it also appears in the log
        /// messages.
        /// </summary>
        public ushort Index
        {
            get => _index;
            set
            {
                if (value.Equals(_index))
                    return;
                _index = value;
                OnPropertyChanged(nameof(Index));
            }
        }
        private ushort _index = new ushort();

        /// <summary>
        /// SubIndex is the ISDU subindex. Standard-variable constructors fix it to 0 to address the
        /// whole variable.
        /// </summary>
        public byte SubIndex
        {
            get => _sub_index;
            set
            {
                if (value.Equals(_sub_index))
                    return;
                _sub_index = value;
                OnPropertyChanged(nameof(SubIndex));
            }
        }
        private byte _sub_index = new byte();

        /// <summary>
        /// Like ID, assigning null calls Equals on null and throws. Equal names raise no
        /// notification.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                if (value.Equals(_name))
                    return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        private string _name;

        /// <summary>
        /// Unlike ID and Name, Unit compares with ==, so a null unit is accepted.
        /// </summary>
        public string Unit
        {
            get => _unit;
            set
            {
                if (value == _unit)
                    return;
                _unit = value;
                OnPropertyChanged(nameof(Unit));
            }
        }
        private string _unit;

        /// <summary>
        /// BitLength sizes the write buffer as ceil(BitLength/8) bytes and bounds the decoded bits
        /// at offset 0 for simple types.
        /// </summary>
        public ushort BitLength
        {
            get => _bit_length;
            set
            {
                if (value.Equals(_bit_length))
                    return;
                _bit_length = value;
                OnPropertyChanged(nameof(BitLength));
            }
        }
        private ushort _bit_length = new ushort();


        /// <summary>
        /// Changing DataType does not reconvert the stored Value. Only later Value assignments use
        /// the new type.
        /// </summary>
        public IOLinkDataTypeE DataType
        {
            get => _data_type;
            set
            {
                if (value == _data_type)
                    return;
                _data_type = value;
                OnPropertyChanged(nameof(DataType));
            }
        }
        private IOLinkDataTypeE _data_type;


        public IOLinkSimpleDataTypeE SimpleDataType
        {
            get => _simple_data_type;
            set
            {
                if (value == _simple_data_type)
                    return;
                _simple_data_type = value;
                OnPropertyChanged(nameof(SimpleDataType));
            }
        }
        private IOLinkSimpleDataTypeE _simple_data_type;

        /// <summary>
        /// IsSingleValue tells ReadIOLParam to pick a matching SelectedSingleValue, and tells
        /// WriteIOLParam to copy the selection into Value before encoding.
        /// </summary>
        public bool IsSingleValue
        {
            get => _is_single_value;
            set
            {
                if (value == _is_single_value)
                    return;
                _is_single_value = value;
                OnPropertyChanged(nameof(IsSingleValue));
            }
        }
        private bool _is_single_value;

        /// <summary>
        /// SingleValues holds the selectable choices built by the constructors. Each entry's Value
        /// may be a typed number or bool, or a raw string from a reference's SingleValueT item.
        /// </summary>
        public ObservableCollection<IOLinkSingleValueDataTypeT> SingleValues
        {
            get => _single_values;
            set
            {
                if (value == _single_values)
                    return;
                _single_values = value;
                OnPropertyChanged(nameof(SingleValues));
            }
        }
        private ObservableCollection<IOLinkSingleValueDataTypeT> _single_values;

        /// <summary>
        /// SelectedSingleValue is the choice WriteIOLParam writes when IsSingleValue is true.
        /// ReadIOLParam sets it to the entry matching the value read, or null if none matches.
        /// </summary>
        public IOLinkSingleValueDataTypeT SelectedSingleValue
        {
            get => _selected_single_value;
            set
            {
                if (value == _selected_single_value)
                    return;
                _selected_single_value = value;
                OnPropertyChanged(nameof(SelectedSingleValue));
            }
        }
        private IOLinkSingleValueDataTypeT _selected_single_value;

        /// <summary>
        /// Value holds the decoded value of a simple or process-data parameter as an object.
        /// Records and arrays keep their values in their child items.
        /// </summary>
        public object Value
        {
            get => _value;
            set
            {
                // This == compares object references. Two separately boxed equal numbers, or equal
                // strings that are not the same instance, are therefore treated as different and
                // stored again.
                if (value == _value)
                    return;

                // Conversion depends on DataType and SimpleDataType. For RecordT and ArrayT
                // nothing is stored, but PropertyChanged is still raised.
                switch (DataType)
                {
                    case IOLinkDataTypeE.SimpleDataT:
                        switch (SimpleDataType)
                        {
                            case IOLinkSimpleDataTypeE.BooleanT:
                                // Booleans are stored by direct cast. Assigning a string such as
                                // "true", or null, throws an InvalidCastException to the caller.
                                _value = (bool)value;
                                break;
                            case IOLinkSimpleDataTypeE.UIntegerT:
                                // A string is parsed into a ulong. If parsing fails, for example
                                // with "-1" or "x", the exception is swallowed, the previous value
                                // stays, and PropertyChanged is still raised. Non-string values
                                // are stored unchanged.
                                if (value.GetType() == typeof(string))
                                {
                                    try { _value = ulong.Parse((string)value); } catch { }
                                }
                                else
                                    _value = value;
                                break;
                            case IOLinkSimpleDataTypeE.IntegerT:
                                // Signed integers follow the same rule with long.Parse: a good
                                // string is converted, a bad string leaves the old value, and
                                // other objects are stored as given.
                                if (value.GetType() == typeof(string))
                                {
                                    try
                                    { _value = long.Parse((string)value); } catch { }
                                }
                                else
                                    _value = value;
                                break;
                            case IOLinkSimpleDataTypeE.Float32T:
                                // Float strings are parsed with float.Parse under the current
                                // culture. A failed parse keeps the old value.
                                if (value.GetType() == typeof(string))
                                {
                                    try { _value = float.Parse((string)value); } catch { }
                                }
                                else
                                    _value = value;
                                break;
                            // String and octet-string parameters store the value as given. Their
                            // byte conversion happens in ReadIOLParam and WriteIOLParam.
                            case IOLinkSimpleDataTypeE.StringT:
                                _value = value;
                                break;
                            case IOLinkSimpleDataTypeE.OctectStringT:
                                _value = value;
                                break;
                        }
                        break;
                    // Process data unions store whatever is assigned, normally the hex text built
                    // by ReadIOLParam.
                    case IOLinkDataTypeE.ProcessDataUnionT:
                        _value = value;
                        break;
                }

                OnPropertyChanged(nameof(Value));

            }
        }
        private object _value;

        /// <summary>
        /// VariableRecord has no equality check, so every assignment raises PropertyChanged. It is
        /// non-null only for record parameters built by a constructor.
        /// </summary>
        public IOLRecord VariableRecord
        {
            get => _variable_record;
            set
            {
                _variable_record = value;
                OnPropertyChanged(nameof(VariableRecord));
            }
        }
        private IOLRecord _variable_record;

        /// <summary>
        /// VariableArray is set only for array parameters. Its ArrayItems and Encoding drive array
        /// decoding and encoding.
        /// </summary>
        public IOLArray VariableArray
        {
            get => _variable_array;
            set
            {
                _variable_array = value;
                OnPropertyChanged(nameof(VariableArray));
            }
        }
        private IOLArray _variable_array;

        /// <summary>
        /// ParamReadStatus is set by ReadIOLParam: 0 when a read starts, 1 after a successful read
        /// and decode, and 2 after an Init, ISDU or conversion failure. Every assignment raises
        /// PropertyChanged.
        /// </summary>
        public int ParamReadStatus
        {
            get => _paramreadstatus;
            set
            {
                _paramreadstatus = value;
                OnPropertyChanged(nameof(ParamReadStatus));
            }
        }
        private int _paramreadstatus = 0;

        /// <summary>
        /// ParamWriteStatus uses the same scheme for WriteIOLParam: 0 at start, 1 on success, 2 on
        /// failure.
        /// </summary>
        public int ParamWriteStatus
        {
            get => _paramwritestatus;
            set
            {
                _paramwritestatus = value;
                OnPropertyChanged(nameof(ParamWriteStatus));
            }
        }
        private int _paramwritestatus = 0;

        /// <summary>
        /// RawData holds the bytes last returned by ReadISDU. The setter calls value.Equals, so
        /// assigning null throws. Arrays compare by reference, so a new array with the same bytes
        /// is still stored.
        /// </summary>
        public byte[] RawData
        {
            get => _raw_data;
            set
            {
                if (value.Equals(_raw_data))
                    return;
                _raw_data = value;
                OnPropertyChanged(nameof(RawData));
                // RawDataText is rebuilt on every change as lowercase hex with a 0x prefix and
                // single spaces. For example, {0x0A, 0xFF} gives "0x0a 0xff", and the trailing
                // space is trimmed.
                StringBuilder builder = new StringBuilder(_raw_data.Length * 2);
                foreach (byte b in _raw_data)
                {
                    builder.AppendFormat("0x{0:x2} ", b);
                }
                RawDataText = builder.ToString().TrimEnd();
            }
        }
        private byte[] _raw_data;

        /// <summary>
        /// RawDataText is only written by the RawData setter. Assigning null throws because the
        /// setter calls value.Equals.
        /// </summary>
        public string RawDataText
        {
            get => _raw_data_text;
            set
            {
                if (value.Equals(_raw_data_text))
                    return;
                _raw_data_text = value;
                OnPropertyChanged(nameof(RawDataText));
            }
        }
        private string _raw_data_text;

        /// <summary>
        /// Encoding is kept out of XML serialization. It is compared by reference against
        /// Encoding.ASCII when reading and writing strings, and any other instance is treated as
        /// UTF-8.
        /// </summary>
        [XmlIgnore]
        public System.Text.Encoding Encoding
        {
            get => encoding;
            set
            {
                if (value.Equals(encoding))
                    return;
                encoding = value;
                OnPropertyChanged(nameof(Encoding));
            }
        }
        private System.Text.Encoding encoding = System.Text.Encoding.UTF8;
        #endregion Properties

        /// <summary>
        /// [RelayCommand] generates a ReadIOLParameterCommand. The command reads into this
        /// instance, using only the device of the IOLParameter passed as the command parameter. A
        /// null parameter passes a null device, which ReadIOLParam ignores.
        /// </summary>
        [RelayCommand]
        private void ReadIOLParameter(IOLParameter iol_param)
        {
            ReadIOLParam(iol_param?.IOLDeviceRef);
        }

        /// <summary>
        /// Reads the parameter's ISDU from the device and decodes the bytes into Value, or into the
        /// record or array items, according to DataType. Init, ReadISDU and Close happen in that
        /// order on the shared SMIClient. Failures set ParamReadStatus to 2 and are logged, and
        /// nothing is thrown to the caller.
        /// </summary>
        public void ReadIOLParam(IOLDevice iol_device)
        {
            // If any link from the device to the SMIClient is missing, the method returns before
            // touching ParamReadStatus and without calling Close.
            if (iol_device == null || iol_device.APModuleRef == null ||
                iol_device.APModuleRef.ApNetworkModelRef == null ||
                iol_device.APModuleRef.ApNetworkModelRef.SMIClient == null)
                return;


            string msg;
            try
            {
                msg = "";
                // Status 0 marks a read in progress. It only becomes 1 at the end if no failure
                // set it to 2.
                ParamReadStatus = 0;

                // Init must return 0 before any ISDU access, and its message text feeds the
                // connection-failure log below. DevMode is passed through unchanged.
                if (iol_device.APModuleRef.ApNetworkModelRef.SMIClient.Init
                (iol_device.APModuleRef.ApNetworkModelRef.DevMode, out msg) == 0)
                {
                    byte[] read_data = null;

                    // ReadISDU addresses the module by APIndex and the device by Port, Index and
                    // SubIndex. It returns non-zero on failure and fills read_data by reference on
                    // success.
                    if (iol_device.APModuleRef.ApNetworkModelRef.SMIClient.ReadISDU
                                            ((uint)iol_device.APModuleRef.APIndex,
                                            (byte)iol_device.Port,
                                            Index,
                                            SubIndex,
                                            ref read_data,
                                            ref msg) != 0)
                    {
                        ParamReadStatus = 2;
                        CreateLogEntry(iol_device, LogLevel.Error, "Failed to read ISDU " + Index.ToString() + "/" + SubIndex.ToString() + " for module with AP id " + iol_device.APModuleRef.APIndex.ToString() + ". " + msg);
                    }
                    else
                    {
                        // Storing RawData also refreshes RawDataText. If ReadISDU reported success
                        // but left read_data null, this setter throws and the catch reports a
                        // conversion failure with status 2.
                        RawData = read_data; //store raw data

                        //-----convert to appropriate type and store value in IOLParameter---
                        switch (DataType)
                        {
                            case IOLinkDataTypeE.SimpleDataT:
                                // Strings are extracted as raw bytes starting at bit 0. A null
                                // result gives an empty Value instead of an exception.
                                if (SimpleDataType.Equals(IOLinkSimpleDataTypeE.StringT))
                                {
                                    byte[] bytes = (byte[])IOLinkHelpers.GetSimpleDataTypeValue(RawData, 0, BitLength, SimpleDataType);
                                    if (bytes == null)
                                    {
                                        this.Value = "";
                                        break;
                                    }
                                    if (Encoding == System.Text.Encoding.ASCII)
                                    {
                                        // At most BitLength/8 bytes are decoded, and trailing NULs
                                        // are trimmed. For example, BitLength 64 with 10 returned
                                        // bytes decodes the first 8, and "AB\0\0" becomes "AB".
                                        Value = System.Text.Encoding.ASCII.GetString(bytes.Take(Math.Min(BitLength / 8, bytes.Length)).ToArray()).TrimEnd('\0');
                                    }
                                    else
                                        Value = System.Text.Encoding.UTF8.GetString(bytes.Take(Math.Min(BitLength / 8, bytes.Length)).ToArray()).TrimEnd('\0');
                                }
                                else if (SimpleDataType.Equals(IOLinkSimpleDataTypeE.OctectStringT))
                                {
                                    byte[] bytes = (byte[])IOLinkHelpers.GetSimpleDataTypeValue(RawData, 0, BitLength, SimpleDataType);
                                    // The octet-string branch has no null check, so a null byte
                                    // array from the helper throws and ends in the catch with
                                    // status 2. Otherwise the first BitLength/8 bytes become
                                    // octet-string text.
                                    Value = IOLinkHelpers.ByteArrayToOctetString(bytes.Take(BitLength / 8).ToArray());
                                }
                                else
                                {
                                    // Numbers and booleans are decoded by the helper from
                                    // BitLength bits at offset 0 into a typed object, and the
                                    // Value setter stores it.
                                    Value = IOLinkHelpers.GetSimpleDataTypeValue(RawData, 0, BitLength, SimpleDataType);
                                    //check if it has single value and find fitting single value to mark currently selected value in GUI
                                    if (IsSingleValue)
                                    {
                                        // The selection is the first choice whose value, after the
                                        // same Convert call as the decoded Value, equals it. For
                                        // example, a read value of 2 selects the entry with value
                                        // 2, and no match selects null.
                                        switch (SimpleDataType)
                                        {
                                            case IOLinkSimpleDataTypeE.BooleanT:
                                                SelectedSingleValue = SingleValues.FirstOrDefault(e => Convert.ToBoolean(e.Value) == Convert.ToBoolean(Value));
                                                break;
                                            case IOLinkSimpleDataTypeE.Float32T:
                                                SelectedSingleValue = SingleValues.FirstOrDefault(e => Convert.ToSingle(e.Value) == Convert.ToSingle(Value));
                                                break;
                                            case IOLinkSimpleDataTypeE.UIntegerT:
                                                SelectedSingleValue = SingleValues.FirstOrDefault(e => Convert.ToUInt64(e.Value) == Convert.ToUInt64(Value));
                                                break;
                                            case IOLinkSimpleDataTypeE.IntegerT:
                                                SelectedSingleValue = SingleValues.FirstOrDefault(e => Convert.ToInt64(e.Value) == Convert.ToInt64(Value));
                                                break;
                                        }
                                    }
                                }
                                break;
                            case IOLinkDataTypeE.RecordT:
                                // Each record item decodes its own slice of the shared RawData at
                                // its BitOffset and BitLength. The record itself has no Value.
                                foreach (IOLRecordItem param in VariableRecord.RecordItems)
                                {
                                    if (param.SimpleDataType.Equals(IOLinkSimpleDataTypeE.StringT))
                                    {
                                        byte[] bytes = (byte[])IOLinkHelpers.GetSimpleDataTypeValue(RawData, param.BitOffset, param.BitLength, param.SimpleDataType);
                                        // Record string items use their own Encoding. Unlike the
                                        // simple string branch, the byte count is BitLength/8
                                        // without a bound from the returned length.
                                        if (param.Encoding == System.Text.Encoding.ASCII)
                                        {
                                            param.Value = System.Text.Encoding.ASCII.GetString(bytes.Take(param.BitLength / 8).ToArray()).TrimEnd('\0');
                                        }
                                        else
                                            param.Value = System.Text.Encoding.UTF8.GetString(bytes.Take(param.BitLength / 8).ToArray()).TrimEnd('\0');
                                    }
                                    else if (param.SimpleDataType.Equals(IOLinkSimpleDataTypeE.OctectStringT))
                                    {
                                        byte[] bytes = (byte[])IOLinkHelpers.GetSimpleDataTypeValue(RawData, param.BitOffset, param.BitLength, param.SimpleDataType);
                                        param.Value = IOLinkHelpers.ByteArrayToOctetString(bytes.Take(param.BitLength / 8).ToArray());
                                    }
                                    else
                                    {
                                        param.Value = IOLinkHelpers.GetSimpleDataTypeValue(RawData, param.BitOffset, param.BitLength, param.SimpleDataType);
                                        //check if it has single value and find fitting single value to mark currently selected value in GUI
                                        if (param.IsSingleValue)
                                        {
                                            // Record items with choices get their
                                            // SelectedSingleValue matched the same way as a simple
                                            // parameter, using the Convert call for their type.
                                            switch (param.SimpleDataType)
                                            {
                                                case IOLinkSimpleDataTypeE.BooleanT:
                                                    param.SelectedSingleValue = param.SingleValues.FirstOrDefault(e => Convert.ToBoolean(e.Value) == Convert.ToBoolean(param.Value));
                                                    break;
                                                case IOLinkSimpleDataTypeE.Float32T:
                                                    param.SelectedSingleValue = param.SingleValues.FirstOrDefault(e => Convert.ToSingle(e.Value) == Convert.ToSingle(param.Value));
                                                    break;
                                                case IOLinkSimpleDataTypeE.UIntegerT:
                                                    param.SelectedSingleValue = param.SingleValues.FirstOrDefault(e => Convert.ToUInt64(e.Value) == Convert.ToUInt64(param.Value));
                                                    break;
                                                case IOLinkSimpleDataTypeE.IntegerT:
                                                    param.SelectedSingleValue = param.SingleValues.FirstOrDefault(e => Convert.ToInt64(e.Value) == Convert.ToInt64(param.Value));
                                                    break;
                                            }
                                        }

                                    }
                                }
                                break;
                            case IOLinkDataTypeE.ArrayT:
                                // Array items are decoded slice by slice like record items.
                                // Strings use the array's shared Encoding, and no single-value
                                // selection is done.
                                foreach (IOLArrayItem param in VariableArray.ArrayItems)
                                {
                                    if (param.SimpleDataType.Equals(IOLinkSimpleDataTypeE.StringT))
                                    {
                                        byte[] bytes = (byte[])IOLinkHelpers.GetSimpleDataTypeValue(RawData, param.BitOffset, param.BitLength, param.SimpleDataType);
                                        if (VariableArray.Encoding == System.Text.Encoding.ASCII)
                                        {
                                            param.Value = System.Text.Encoding.ASCII.GetString(bytes.Take(param.BitLength / 8).ToArray()).TrimEnd('\0');
                                        }
                                        else
                                            param.Value = System.Text.Encoding.UTF8.GetString(bytes.Take(param.BitLength / 8).ToArray()).TrimEnd('\0');
                                    }
                                    else if (param.SimpleDataType.Equals(IOLinkSimpleDataTypeE.OctectStringT))
                                    {
                                        byte[] bytes = (byte[])IOLinkHelpers.GetSimpleDataTypeValue(RawData, param.BitOffset, param.BitLength, param.SimpleDataType);
                                        param.Value = IOLinkHelpers.ByteArrayToOctetString(bytes.Take(param.BitLength / 8).ToArray());
                                    }
                                    else
                                    {
                                        param.Value = IOLinkHelpers.GetSimpleDataTypeValue(RawData, param.BitOffset, param.BitLength, param.SimpleDataType);
                                    }
                                }
                                break;
                            // Process data unions are shown as uppercase two-digit hex bytes
                            // joined by single spaces, without a 0x prefix. For example, {0x0A,
                            // 0xFF} gives "0A FF".
                            case IOLinkDataTypeE.ProcessDataUnionT:
                                //Format as hex bytes
                                Value = String.Join(" ", RawData.Select(x => x.ToString("X2")).ToArray());
                                break;
                        }

                        // The read counts as successful only if no earlier step in this call set
                        // status 2.
                        if (ParamReadStatus == 0)
                            ParamReadStatus = 1;
                    }
                }
                else
                {
                    // Init failed, so no ISDU was read. The message from Init is appended to the
                    // log.
                    ParamReadStatus = 2; //failure
                    CreateLogEntry(iol_device, LogLevel.Error, "Failed to connect to USB adapter/AP master: " + msg);
                }
            }
            catch (Exception e)
            {
                // Any exception from decoding, conversion or the SMI calls marks the read failed.
                // The log names the index, DataType and module index.
                ParamReadStatus = 2; //failure
                CreateLogEntry(iol_device, LogLevel.Error, "Failed to convert parameter to right type. ISDU: " + Index.ToString() + ", type: " + DataType.ToString() + " module with index: " + iol_device.APModuleRef.APIndex.ToString() + ". Exception: " + e.Message);
            }
            // Close runs for every call that passed the early guard, including after an Init
            // failure or a caught exception.
            iol_device.APModuleRef.ApNetworkModelRef.SMIClient.Close();
        }

        /// <summary>
        /// [RelayCommand] generates a WriteIOLParameterCommand. It writes this instance's value
        /// through the device of the IOLParameter passed as the command parameter, and a null
        /// parameter does nothing.
        /// </summary>
        [RelayCommand]
        private void WriteIOLParameter(IOLParameter iol_param)
        {
            WriteIOLParam(iol_param?.IOLDeviceRef);
        }

        /// <summary>
        /// Encodes Value, or the record or array item values, into a byte buffer and writes it to
        /// the device's ISDU at Index/SubIndex. Connection and write failures set ParamWriteStatus
        /// to 2 and are logged, and exceptions are caught. Encoding errors from the helper are only
        /// logged and do not stop the write.
        /// </summary>
        public void WriteIOLParam(IOLDevice iol_device)
        {
            if (iol_device == null || iol_device.APModuleRef == null ||
                iol_device.APModuleRef.ApNetworkModelRef == null ||
                iol_device.APModuleRef.ApNetworkModelRef.SMIClient == null)
                return;


            string msg;
            try
            {
                msg = "";
                ParamWriteStatus = 0;
                // Init must succeed, meaning it returns 0, before the buffer is built and written.
                // Otherwise the write is reported as a connection failure.
                if (iol_device.APModuleRef.ApNetworkModelRef.SMIClient.Init
                (iol_device.APModuleRef.ApNetworkModelRef.DevMode, out msg) == 0)
                {
                    //conversion simpledatatype->byte[]                    
                    byte[] write_data = new byte[(int)Math.Ceiling(((decimal)BitLength / 8))];
                    // The buffer above has ceil(BitLength/8) bytes, all zero. For example,
                    // BitLength 12 gives 2 bytes and BitLength 1 gives 1 byte, and bits no item
                    // sets are sent as 0.
                    Array.Clear(write_data, 0, write_data.Length);


                    switch (DataType)
                    {
                        case IOLinkDataTypeE.SimpleDataT:
                            // A simple string replaces the sized buffer with its encoded bytes.
                            // The written length is the encoded length, for example "AB" sends 2
                            // bytes even when BitLength is 128.
                            if (SimpleDataType.Equals(IOLinkSimpleDataTypeE.StringT))
                            {
                                byte[] bytes;
                                // ASCII is used only when Encoding is the ASCII instance. Every
                                // other encoding writes UTF-8. Value must be a string, or the cast
                                // throws and the write fails in the catch.
                                if (Encoding == System.Text.Encoding.ASCII)
                                {
                                    bytes = System.Text.Encoding.ASCII.GetBytes((string)Value);
                                }
                                else
                                    bytes = System.Text.Encoding.UTF8.GetBytes((string)Value);

                                write_data = new byte[bytes.Length];
                                bytes.CopyTo(write_data, 0);
                            }
                            else if (SimpleDataType.Equals(IOLinkSimpleDataTypeE.OctectStringT))
                            {
                                // An octet string is converted from Value's text into bytes by the
                                // helper, and those bytes replace the sized buffer.
                                write_data = IOLinkHelpers.OctetStringToByteArray((string)Value);
                            }
                            else
                            {
                                // For parameters with choices, the selected entry is converted to
                                // the parameter's type and copied into Value before encoding.
                                // Value therefore shows what was written, and a null selection
                                // throws into the catch.
                                if (IsSingleValue)
                                {
                                    switch (SimpleDataType)
                                    {
                                        case IOLinkSimpleDataTypeE.BooleanT:
                                            Value = Convert.ToBoolean(SelectedSingleValue.Value);
                                            break;
                                        case IOLinkSimpleDataTypeE.Float32T:
                                            Value = Convert.ToSingle(SelectedSingleValue.Value);
                                            break;
                                        case IOLinkSimpleDataTypeE.UIntegerT:
                                            Value = Convert.ToUInt64(SelectedSingleValue.Value);
                                            break;
                                        case IOLinkSimpleDataTypeE.IntegerT:
                                            Value = Convert.ToInt64(SelectedSingleValue.Value);
                                            break;
                                    }
                                }

                                // Numbers and booleans are packed into the buffer from bit 0 over
                                // BitLength bits. A non-zero helper status is logged, but the
                                // write still goes ahead with the buffer as it is.
                                var status = IOLinkHelpers.SetSimpleDataTypeValue(write_data, 0, BitLength, SimpleDataType, Value);
                                if (status != 0)
                                {
                                    CreateLogEntry(iol_device, LogLevel.Error, $"Failed to set IOLink Param Value of type {SimpleDataType}: ID={this.ID} Index={this.Index}");
                                }
                            }
                            break;
                        case IOLinkDataTypeE.RecordT:
                            // Every record item writes its value into the shared buffer at its own
                            // BitOffset and BitLength, so items must not overlap for the result to
                            // keep each value.
                            foreach (IOLRecordItem param in VariableRecord.RecordItems)
                            {
                                if (param.SimpleDataType.Equals(IOLinkSimpleDataTypeE.StringT))
                                {
                                    byte[] bytes;
                                    // Record string items are encoded with this parameter's
                                    // Encoding, and the helper places the bytes at the item's bit
                                    // position.
                                    if (Encoding == System.Text.Encoding.ASCII)
                                    {
                                        bytes = System.Text.Encoding.ASCII.GetBytes((string)param.Value);
                                    }
                                    else
                                        bytes = System.Text.Encoding.UTF8.GetBytes((string)param.Value);
                                    var status = IOLinkHelpers.SetSimpleDataTypeValue(write_data, param.BitOffset, param.BitLength, param.SimpleDataType, bytes);
                                    if (status != 0)
                                    {
                                        CreateLogEntry(iol_device, LogLevel.Error, $"Failed to set IOLink Param Value of type StringT: ID={this.ID} Index={this.Index}");
                                    }
                                }
                                else if (param.SimpleDataType.Equals(IOLinkSimpleDataTypeE.OctectStringT))
                                {
                                    // Record octet-string items are converted from text to bytes
                                    // and then placed at their bit position. Helper errors are
                                    // logged without stopping the write.
                                    var bytes = IOLinkHelpers.OctetStringToByteArray((string)param.Value);
                                    var status = IOLinkHelpers.SetSimpleDataTypeValue(write_data, param.BitOffset, param.BitLength, param.SimpleDataType, bytes);
                                    if (status != 0)
                                    {
                                        CreateLogEntry(iol_device, LogLevel.Error, $"Failed to set IOLink Param Value of type OctetStringT: ID={this.ID} Index={this.Index}");
                                    }
                                }
                                else
                                {
                                    // As with a simple parameter, a record item with choices
                                    // copies its selection into its own Value before packing. A
                                    // null selection throws into the catch.
                                    if (param.IsSingleValue)
                                    {
                                        switch (param.SimpleDataType)
                                        {
                                            case IOLinkSimpleDataTypeE.BooleanT:
                                                param.Value = Convert.ToBoolean(param.SelectedSingleValue.Value);
                                                break;
                                            case IOLinkSimpleDataTypeE.Float32T:
                                                param.Value = Convert.ToSingle(param.SelectedSingleValue.Value);
                                                break;
                                            case IOLinkSimpleDataTypeE.UIntegerT:
                                                param.Value = Convert.ToUInt64(param.SelectedSingleValue.Value);
                                                break;
                                            case IOLinkSimpleDataTypeE.IntegerT:
                                                param.Value = Convert.ToInt64(param.SelectedSingleValue.Value);
                                                break;
                                        }
                                    }

                                    var status = IOLinkHelpers.SetSimpleDataTypeValue(write_data, param.BitOffset, param.BitLength, param.SimpleDataType, param.Value);
                                    if (status != 0)
                                    {
                                        CreateLogEntry(iol_device, LogLevel.Error, $"Failed to set IOLink Param Value of type {param.SimpleDataType}: ID={this.ID} Index={this.Index}");
                                    }
                                }
                            }
                            break;
                        case IOLinkDataTypeE.ArrayT:
                            // Array items are packed like record items. Strings use the array's
                            // shared Encoding, and array items have no single-value step.
                            foreach (IOLArrayItem param in VariableArray.ArrayItems)
                            {
                                if (param.SimpleDataType.Equals(IOLinkSimpleDataTypeE.StringT))
                                {
                                    byte[] bytes;
                                    if (VariableArray.Encoding == System.Text.Encoding.ASCII)
                                    {
                                        bytes = System.Text.Encoding.ASCII.GetBytes((string)param.Value);
                                    }
                                    else
                                        bytes = System.Text.Encoding.UTF8.GetBytes((string)param.Value);
                                    var status = IOLinkHelpers.SetSimpleDataTypeValue(write_data, param.BitOffset, param.BitLength, param.SimpleDataType, bytes);
                                    if (status != 0)
                                    {
                                        CreateLogEntry(iol_device, LogLevel.Error, $"Failed to set IOLink Param Value of type StringT: ID={this.ID} Index={this.Index}");
                                    }
                                }
                                else if (param.SimpleDataType.Equals(IOLinkSimpleDataTypeE.OctectStringT))
                                {
                                    var bytes = IOLinkHelpers.OctetStringToByteArray((string)param.Value);
                                    var status = IOLinkHelpers.SetSimpleDataTypeValue(write_data, param.BitOffset, param.BitLength, param.SimpleDataType, bytes);
                                    if (status != 0)
                                    {
                                        CreateLogEntry(iol_device, LogLevel.Error, $"Failed to set IOLink Param Value of type OctectStringT: ID={this.ID} Index={this.Index}");
                                    }
                                }
                                else
                                {
                                    var status = IOLinkHelpers.SetSimpleDataTypeValue(write_data, param.BitOffset, param.BitLength, param.SimpleDataType, param.Value);
                                    if (status != 0)
                                    {
                                        CreateLogEntry(iol_device, LogLevel.Error, $"Failed to set IOLink Param Value of type {param.SimpleDataType}: ID={this.ID} Index={this.Index}");
                                    }
                                }
                            }
                            break;
                    }

                    // The assembled buffer is sent to the same APIndex, port, Index and SubIndex
                    // used for reading. A non-zero return means the write failed.
                    if (iol_device.APModuleRef.ApNetworkModelRef.SMIClient.WriteISDU
                                            ((uint)iol_device.APModuleRef.APIndex,
                                            (byte)iol_device.Port,
                                            Index,
                                            SubIndex,
                                            write_data,
                                            ref msg) != 0)
                    {
                        ParamWriteStatus = 2;
                        CreateLogEntry(iol_device, LogLevel.Error, "Failed to write ISDU " + Index.ToString() + "/" + SubIndex.ToString() + " for module with AP id " + iol_device.APModuleRef.APIndex.ToString() + ". " + msg);

                    }
                    // Success is recorded only when WriteISDU did not set status 2 and no
                    // exception occurred.
                    if (ParamWriteStatus == 0)
                        ParamWriteStatus = 1;
                }
                else
                {
                    // Without a successful Init nothing is written. The Init message is logged.
                    ParamWriteStatus = 2; //failure
                    CreateLogEntry(iol_device, LogLevel.Error, "Failed to connect to USB adapter/AP master: " + msg);
                }
            }
            catch (Exception e)
            {
                // Exceptions from casting, encoding or the SMI call mark the write failed. The log
                // names the index, subindex, DataType and module index.
                ParamWriteStatus = 2; //failure
                CreateLogEntry(iol_device, LogLevel.Error, "Failed to write parameter. ISDU: " + Index.ToString() + "/" + SubIndex.ToString() + ", type: " + DataType.ToString() + " module with index: " + iol_device.APModuleRef.APIndex.ToString() + ". Exception: " + e.Message);
            }
            // Close runs after every write attempt that passed the early guard, whether it
            // succeeded or failed.
            iol_device.APModuleRef.ApNetworkModelRef.SMIClient.Close();
        }

        /// <summary>
        /// Forwards a message to the device's AP module log. If the device or its module is null,
        /// the message is dropped instead of throwing, which keeps the error paths of ReadIOLParam
        /// and WriteIOLParam from failing again.
        /// </summary>
        public void CreateLogEntry(IOLDevice iol_device, LogLevel type, string msg)
        {
            if (iol_device != null)
            {
                if (iol_device.APModuleRef != null)
                {
                    iol_device.APModuleRef.CreateLogEntry(type, msg);
                }
            }

        }

    }
}
