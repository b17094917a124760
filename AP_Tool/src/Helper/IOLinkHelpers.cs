/*
 * Maps IO-Link device descriptions (IODD files in the 1.1 and 1.0.1 schemas) into the tool's
 * object model, and keeps a local library of imported description files. ParseIODDFile and
 * ParseIODD101File drive the work: they parse a file, either register it through AddToDataBase or
 * only describe it in an IODDItem, and then, unless mapping is skipped, turn process data,
 * variables and the three role menu sets into IOLinkData, IOLParameter and IOLMenu objects through
 * GetProcessDataCollection, GetUIMenus and their 1.0.1 twins. GetSimpleDataTypeValue and
 * SetSimpleDataTypeValue read and write one field at a bit offset inside a raw byte frame stored
 * most significant byte first. A vendor table held in two static fields is loaded lazily and
 * serves GetIOLinkVendorName.
 */
using AP_Tool.ObjectModels;
using IODD_Parser;
using IODD_Parser.IODD1_1;
using IODD_Parser.IODD_Common;
using IODD_Parser.IODDStdDef;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace AP_Tool.Helper
{

    /// <summary>
    /// Every member is static. The only state kept between calls is the vendor-table cache.
    /// Everything else works on the arguments, the IODD_Parser standard definitions, the embedded
    /// vendor CSV and the library folder under the user's application data. GetUIMenus also issues
    /// ISDU reads through the IOLDevice it is given.
    /// </summary>
    public static class IOLinkHelpers
    {
        /// <summary>
        /// Vendor lookup table built from the embedded CSV. It stays null until the first
        /// ReadIOLinkVendorTable call, and that method replaces it with a new table before the
        /// resource is read.
        /// </summary>
        static IOLinkVendorTable? iOLinkVendorTable = null;
        /// <summary>
        /// Set to true only after the CSV was read and parsed without an exception. While it is
        /// false, each GetIOLinkVendorName call retries the whole load, so a missing resource costs
        /// one load attempt per lookup.
        /// </summary>
        static bool ioLinkVendorTableInitialized = false;


        /// <summary>
        /// Maps a 16-bit IO-Link vendor ID to a company name. The table is loaded on first use,
        /// then FindByID decides the match. When there is no table or no matching entry, the method
        /// returns the fixed text "Unknown Vendor" instead of null.
        /// </summary>
        public static string GetIOLinkVendorName(UInt16 vendor_id)
        {
            if (ioLinkVendorTableInitialized == false)
                ReadIOLinkVendorTable();


            // The table can be non-null even when loading failed, because ReadIOLinkVendorTable
            // assigns it before reading the resource. The lookup then runs against whatever that
            // object holds.
            if (iOLinkVendorTable != null)
            {
                IOLinkVendor? vendor = iOLinkVendorTable.FindByID(vendor_id);
                if (vendor != null)
                    return vendor.CompanyName;
            }

            return "Unknown Vendor";
        }


        /// <summary>
        /// Reads io_link_vendors.csv from the application's pack resources, decodes the bytes as
        /// ASCII and hands the text to ParseVendorList. A missing resource, a read error or a parse
        /// error all end in the catch, which leaves the initialized flag false so the next lookup
        /// tries again.
        /// </summary>
        public static void ReadIOLinkVendorTable()
        {
            try
            {
                iOLinkVendorTable = new IOLinkVendorTable();
                var streamInfo = Application.GetResourceStream(new Uri("pack://application:,,,/IOLink/io_link_vendors.csv"));
                // The buffer is sized to the whole stream, so the CSV is decoded in one piece.
                // ASCII decoding replaces every byte above 0x7F with '?', so vendor names with
                // non-ASCII letters come out altered.
                byte[] byte_buffer = new byte[streamInfo.Stream.Length];
                streamInfo.Stream.Read(byte_buffer, 0, byte_buffer.Length);
                iOLinkVendorTable.ParseVendorList(Encoding.ASCII.GetString(byte_buffer));
                // The flag is set last, so it stays false whenever any earlier step throws.
                ioLinkVendorTableInitialized = true;
            }
            catch (Exception ex)
            {
                
            }
        }


        /// <summary>
        /// Formats bytes as comma-separated, two-digit, uppercase hex tokens with a 0x prefix; for
        /// example {0x1F, 0xA0} becomes "0x1F,0xA0". Five characters per byte fit one token plus
        /// its comma, and TrimEnd drops the comma after the last token. An empty array yields an
        /// empty string. OctetStringToByteArray reads this format back.
        /// </summary>
        public static string ByteArrayToOctetString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 5);
            foreach (byte b in ba)
                hex.AppendFormat("0x{0:X2},", b);
            return hex.ToString().TrimEnd(',');
        }


        /// <summary>
        /// Parses the format ByteArrayToOctetString produces: one byte per comma-separated token,
        /// so "0x1F,0xA0" gives {0x1F, 0xA0}. A space after a comma shifts the digits, and
        /// Convert.ToByte then throws a FormatException. An empty string gives one empty token, and
        /// Substring throws ArgumentOutOfRangeException.
        /// </summary>
        public static byte[]? OctetStringToByteArray(string hex)
        {
            string[] array = hex.Split(',');

            if (array == null || array.Length <= 0)
                return null;


            // One output byte per token, so the array length is the comma count plus one.
            byte[] ret = new byte[array.Length];

            for (int i = 0; i < array.Length; i++)
            {
                // Only characters 2 and 3 of each token are read. Any two-character prefix is
                // therefore accepted, and "0x1FF" yields 0x1F, ignoring the extra digit.
                ret[i] = Convert.ToByte(array[i].Substring(2, 2), 16);
            }
            return ret;

        }


        /// <summary>
        /// Resolves a text ID against the primary-language texts only. It returns the value of the
        /// first entry whose id equals text_id, or text_id itself when nothing matches, so the
        /// caller always gets a displayable string.
        /// </summary>
        public static string GetTextNameFromId(string text_id, ExternalTextCollectionT text_collection)
        {
            string text_id_name = $"";
            TextDefinitionT? text_definition = null;
            if ((text_definition = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id.Equals(text_id))) != null)
            {
                text_id_name = text_definition.value;
            }
            else
            {
                text_id_name = text_id;
            }
            return text_id_name;
        }


        /// <summary>
        /// Converts one process-data direction of an IODD 1.1 device into an IOLinkData. If the
        /// item's datatype is a DatatypeRefT, it is first resolved through datatype_collection. A
        /// RecordT then yields one IOLinkSimpleDataType per record item, carrying name, bit offset,
        /// type, bit length and, when the datatype lists named values, a SingleValues list. Any
        /// other top-level datatype leaves DataCollection empty and Type unset. Any exception is
        /// swallowed, and the result keeps only the fields set before it.
        /// </summary>
        public static void GetProcessDataCollection(ProcessDataItemT item, out IOLinkData iol_process_data, DatatypeCollectionT datatype_collection, ExternalTextCollectionT text_collection)
        {
            // Assigned before the try so the out parameter is set on every path, including the
            // silent catch. Callers therefore always receive an object, possibly only partly
            // filled.
            iol_process_data = new IOLinkData();
            try
            {
                // ID and BitLength are copied straight from the IODD. BitLength is the length of
                // the whole process-data item, not of a single field.
                iol_process_data.ID = item.id;
                // The name is the first primary-language text whose id equals Name.textId. Without
                // a Name element or a matching text, the raw item id is shown instead.
                var process_data_item = item.Name != null ? text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == item.Name.textId) : null;
                if (process_data_item != null)
                {
                    iol_process_data.Name = process_data_item.value;
                }
                else
                {
                    iol_process_data.Name = item.id;
                }
                // The runtime type of the data item's choice element selects the branch below. The
                // comparisons use exact type equality, so a class derived from RecordT or BooleanT
                // would match none of them.
                Type datatype = ((DataItemT)item).Item.GetType();
                iol_process_data.BitLength = item.bitLength;
                // DataCollection is replaced with a new, empty collection before any record item
                // is examined, so non-record types still expose a non-null, empty collection.
                iol_process_data.DataCollection = new System.Collections.ObjectModel.ObservableCollection<IOLinkSimpleDataType>();
                object? item_item = ((DataItemT)item).Item;
                // A reference is swapped for the datatype it names, so the record branch sees the
                // same RecordT whether the record was written inline or in the DatatypeCollection.
                // If no datatype has the referenced id, item_item becomes null and GetType throws.
                // The catch then returns the object with only ID, Name and BitLength filled.
                if (datatype == typeof(DatatypeRefT))
                {
                    DatatypeRefT? data_type_ref = item_item as DatatypeRefT;
                    item_item = datatype_collection.Datatype.FirstOrDefault((e) => e.id.Equals(data_type_ref.datatypeId));
                    datatype = item_item.GetType();
                }

                if (datatype == typeof(RecordT))
                {
                    // Type is set only in this branch. Process data that is not a record keeps the
                    // default Type of IOLinkData.
                    iol_process_data.Type = IOLinkDataTypeE.RecordT;
                    // Record items are visited in document order, so DataCollection follows the
                    // order of the IODD, not the order of the bit offsets.
                    foreach (RecordItemT records in (item_item as RecordT).RecordItem)
                    {
                        IOLinkSimpleDataType tmp_IOLinkSimpleDataType = new IOLinkSimpleDataType();
                        // Record item names use the same text lookup as the item name. When no
                        // text matches, the fallback is the text ID rather than any id or subindex
                        // of the record item.
                        process_data_item = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == records.Name.textId);
                        if (process_data_item != null)
                            tmp_IOLinkSimpleDataType.Name = process_data_item.value;
                        else
                            tmp_IOLinkSimpleDataType.Name = records.Name.textId; ;
                        // Offset holds the record item's bitOffset exactly as the IODD gives it.
                        // No conversion or range check happens here.
                        tmp_IOLinkSimpleDataType.Offset = records.bitOffset;
                        // A record item may point to a named datatype. It is resolved against the
                        // same collection as the top-level reference, and the four supported
                        // simple types then get the same treatment as the inline cases further
                        // down.
                        if (records.Item.GetType() == typeof(DatatypeRefT))
                        {
                            DatatypeRefT? data_type_ref = records.Item as DatatypeRefT;
                            // An id missing from the collection leaves datatype_single_ref null.
                            // The GetType call below then throws, which ends the mapping of the
                            // whole process-data item in the catch, not just this field.
                            DatatypeT datatype_single_ref = datatype_collection.Datatype.FirstOrDefault((e) => e.id.Equals(data_type_ref.datatypeId));
                            // Booleans always get Length 1, whatever the IODD states elsewhere.
                            if (datatype_single_ref.GetType() == typeof(BooleanT))
                            {
                                tmp_IOLinkSimpleDataType.Type = IOLinkSimpleDataTypeE.BooleanT;
                                tmp_IOLinkSimpleDataType.Length = 1;
                                BooleanT? tmpBool = datatype_single_ref as BooleanT;
                                // SingleValue holds the named states. The list is built only when
                                // at least one BooleanValueT exists; a plain Boolean leaves
                                // SingleValues, SelectedSingleValue and IsSingleValue untouched.
                                if (tmpBool.SingleValue != null)
                                {
                                    var boolValues = tmpBool.SingleValue.OfType<BooleanValueT>();
                                    if (boolValues != null && boolValues.Count() > 0)
                                    {
                                        tmp_IOLinkSimpleDataType.SingleValues = new System.Collections.ObjectModel.ObservableCollection<IOLinkSingleValueDataTypeT>();
                                        foreach (var single_value in boolValues)
                                        {
                                            // Default label built from the raw value. It stays in
                                            // place when the value has no Name, or when its Name's
                                            // textId has no text in the primary language.
                                            string name = $"Unknown_Value_{single_value.value}";
                                            if (single_value.Name != null)
                                            {
                                                var value_name = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                                if (value_name != null)
                                                    name = value_name.value;
                                            }
                                            // Each entry pairs the display name with the IODD
                                            // value and the simple-type tag of this branch, so
                                            // later code can tell the value types apart.
                                            tmp_IOLinkSimpleDataType.SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.BooleanT, single_value.value));
                                        }
                                        // The first listed value becomes the preselection. No
                                        // attempt is made here to match a default or the current
                                        // device value.
                                        tmp_IOLinkSimpleDataType.SelectedSingleValue = tmp_IOLinkSimpleDataType.SingleValues.FirstOrDefault();
                                        tmp_IOLinkSimpleDataType.IsSingleValue = true;
                                    }

                                }

                            }
                            else if (datatype_single_ref.GetType() == typeof(IntegerT))
                            {
                                // Integers take Length from the datatype's bitLength, and that
                                // width selects the read branch in GetSimpleDataTypeValue: up to
                                // 8, up to 16, up to 32 or up to 64 bits.
                                IntegerT? tmpInteger = datatype_single_ref as IntegerT;
                                tmp_IOLinkSimpleDataType.Type = IOLinkSimpleDataTypeE.IntegerT;
                                tmp_IOLinkSimpleDataType.Length = tmpInteger.bitLength;
                                if (tmpInteger.Items != null)
                                {
                                    // Items can mix named values with value ranges. OfType keeps
                                    // only the IntegerValueT entries, so ranges have no
                                    // representation in SingleValues.
                                    var intValuesN = tmpInteger.Items.OfType<IntegerValueT>();
                                    if (intValuesN != null && intValuesN.Count() > 0)
                                    {
                                        tmp_IOLinkSimpleDataType.SingleValues = new System.Collections.ObjectModel.ObservableCollection<IOLinkSingleValueDataTypeT>();
                                        foreach (var single_value in intValuesN)
                                        {
                                            // For an unnamed value 3, the label becomes
                                            // "Unknown_Value_3".
                                            string name = $"Unknown_Value_{single_value.value}";
                                            if (single_value.Name != null)
                                            {
                                                var value_name = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                                if (value_name != null)
                                                    name = value_name.value;
                                            }
                                            tmp_IOLinkSimpleDataType.SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.IntegerT, single_value.value));
                                        }
                                        tmp_IOLinkSimpleDataType.SelectedSingleValue = tmp_IOLinkSimpleDataType.SingleValues.FirstOrDefault();
                                        tmp_IOLinkSimpleDataType.IsSingleValue = true;
                                    }
                                }

                            }
                            else if (datatype_single_ref.GetType() == typeof(UIntegerT))
                            {
                                // Same handling as IntegerT, but with UIntegerValueT entries and
                                // the UIntegerT tag.
                                tmp_IOLinkSimpleDataType.Type = IOLinkSimpleDataTypeE.UIntegerT;
                                UIntegerT? tmp_uint = datatype_single_ref as UIntegerT;
                                tmp_IOLinkSimpleDataType.Length = tmp_uint.bitLength;
                                if (tmp_uint.Items != null)
                                {
                                    var uintValues = tmp_uint.Items.OfType<UIntegerValueT>();
                                    if (uintValues != null && uintValues.Count() > 0)
                                    {
                                        tmp_IOLinkSimpleDataType.SingleValues = new System.Collections.ObjectModel.ObservableCollection<IOLinkSingleValueDataTypeT>();
                                        foreach (var single_value in uintValues)
                                        {
                                            string name = $"Unknown_Value_{single_value.value}";
                                            if (single_value.Name != null)
                                            {
                                                var value_name = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                                if (value_name != null)
                                                    name = value_name.value;
                                            }
                                            tmp_IOLinkSimpleDataType.SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.UIntegerT, single_value.value));
                                        }
                                        tmp_IOLinkSimpleDataType.SelectedSingleValue = tmp_IOLinkSimpleDataType.SingleValues.FirstOrDefault();
                                        tmp_IOLinkSimpleDataType.IsSingleValue = true;
                                    }
                                }
                            }
                            else if (datatype_single_ref.GetType() == typeof(Float32T))
                            {
                                tmp_IOLinkSimpleDataType.Type = IOLinkSimpleDataTypeE.Float32T;
                                Float32T? tmp_float = datatype_single_ref as Float32T;
                                // Float32 has a fixed width, so Length is set to 32 here rather
                                // than read from the IODD.
                                tmp_IOLinkSimpleDataType.Length = 32;
                                if (tmp_float.Items != null)
                                {
                                    var float32Values = tmp_float.Items.OfType<Float32ValueT>();
                                    if (float32Values != null && float32Values.Count() > 0)
                                    {
                                        tmp_IOLinkSimpleDataType.SingleValues = new System.Collections.ObjectModel.ObservableCollection<IOLinkSingleValueDataTypeT>();
                                        foreach (var single_value in float32Values)
                                        {
                                            string name = $"Unknown_Value_{single_value.value}";
                                            if (single_value.Name != null)
                                            {
                                                var value_name = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                                if (value_name != null)
                                                    name = value_name.value;
                                            }
                                            tmp_IOLinkSimpleDataType.SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.Float32T, single_value.value));
                                        }
                                        tmp_IOLinkSimpleDataType.SelectedSingleValue = tmp_IOLinkSimpleDataType.SingleValues.FirstOrDefault();
                                        tmp_IOLinkSimpleDataType.IsSingleValue = true;
                                    }
                                }
                            }
                            else
                            {
                                // Any other referenced datatype only prints a dot to the console.
                                // The entry is still added below, with only Name and Offset set
                                // and the default Type and Length.
                                Console.Write(".");
                            }
                        }
                        else if (records.Item.GetType() == typeof(BooleanT))
                        {
                            BooleanT? tmp_bool = records.Item as BooleanT;
                            tmp_IOLinkSimpleDataType.Type = IOLinkSimpleDataTypeE.BooleanT;
                            // Inline Boolean: the same fixed one-bit length and the same
                            // named-state list as the referenced case.
                            tmp_IOLinkSimpleDataType.Length = 1;
                            if (tmp_bool.SingleValue != null)
                            {
                                var boolValues = tmp_bool.SingleValue.OfType<BooleanValueT>();
                                if (boolValues != null && boolValues.Count() > 0)
                                {
                                    tmp_IOLinkSimpleDataType.SingleValues = new System.Collections.ObjectModel.ObservableCollection<IOLinkSingleValueDataTypeT>();
                                    foreach (var single_value in boolValues)
                                    {
                                        string name = $"Unknown_Value_{single_value.value}";
                                        if (single_value.Name != null)
                                        {
                                            var value_name = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (value_name != null)
                                                name = value_name.value;
                                        }
                                        tmp_IOLinkSimpleDataType.SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.BooleanT, single_value.value));
                                    }
                                    tmp_IOLinkSimpleDataType.SelectedSingleValue = tmp_IOLinkSimpleDataType.SingleValues.FirstOrDefault();
                                    tmp_IOLinkSimpleDataType.IsSingleValue = true;
                                }
                            }
                        }
                        else if (records.Item.GetType() == typeof(IntegerT))
                        {
                            IntegerT? tmp_int = records.Item as IntegerT;
                            tmp_IOLinkSimpleDataType.Type = IOLinkSimpleDataTypeE.IntegerT;
                            // Inline integers take their width from their own bitLength attribute,
                            // as referenced integers do.
                            tmp_IOLinkSimpleDataType.Length = tmp_int.bitLength;
                            if (tmp_int.Items != null)
                            {
                                var intValuesB = tmp_int.Items.OfType<IntegerValueT>();
                                if (intValuesB != null && intValuesB.Count() > 0)
                                {
                                    tmp_IOLinkSimpleDataType.SingleValues = new System.Collections.ObjectModel.ObservableCollection<IOLinkSingleValueDataTypeT>();
                                    foreach (var single_value in intValuesB)
                                    {
                                        string name = $"Unknown_Value_{single_value.value}";
                                        if (single_value.Name != null)
                                        {
                                            var value_name = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (value_name != null)
                                                name = value_name.value;
                                        }
                                        tmp_IOLinkSimpleDataType.SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.IntegerT, single_value.value));
                                    }
                                    tmp_IOLinkSimpleDataType.SelectedSingleValue = tmp_IOLinkSimpleDataType.SingleValues.FirstOrDefault();
                                    tmp_IOLinkSimpleDataType.IsSingleValue = true;
                                }
                            }
                        }
                        else if (records.Item.GetType() == typeof(UIntegerT))
                        {
                            UIntegerT? tmp_uint = records.Item as UIntegerT;
                            tmp_IOLinkSimpleDataType.Type = IOLinkSimpleDataTypeE.UIntegerT;
                            tmp_IOLinkSimpleDataType.Length = tmp_uint.bitLength;
                            if (tmp_uint.Items != null)
                            {
                                var uintValues = tmp_uint.Items.OfType<UIntegerValueT>();
                                if (uintValues != null && uintValues.Count() > 0)
                                {
                                    tmp_IOLinkSimpleDataType.SingleValues = new System.Collections.ObjectModel.ObservableCollection<IOLinkSingleValueDataTypeT>();
                                    foreach (var single_value in uintValues)
                                    {
                                        string name = $"Unknown_Value_{single_value.value}";
                                        if (single_value.Name != null)
                                        {
                                            var value_name = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (value_name != null)
                                                name = value_name.value;
                                        }
                                        tmp_IOLinkSimpleDataType.SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.UIntegerT, single_value.value));
                                    }
                                    tmp_IOLinkSimpleDataType.SelectedSingleValue = tmp_IOLinkSimpleDataType.SingleValues.FirstOrDefault();
                                    tmp_IOLinkSimpleDataType.IsSingleValue = true;
                                }
                            }
                        }
                        else if (records.Item.GetType() == typeof(Float32T))
                        {
                            tmp_IOLinkSimpleDataType.Type = IOLinkSimpleDataTypeE.Float32T;
                            Float32T? tmp_float32 = records.Item as Float32T;
                            // Inline Float32 also gets the fixed 32-bit width.
                            tmp_IOLinkSimpleDataType.Length = 32;
                            if (tmp_float32.Items != null)
                            {
                                var float32ValuesC = tmp_float32.Items.OfType<Float32ValueT>();
                                if (float32ValuesC != null && float32ValuesC.Count() > 0)
                                {
                                    tmp_IOLinkSimpleDataType.SingleValues = new System.Collections.ObjectModel.ObservableCollection<IOLinkSingleValueDataTypeT>();
                                    foreach (var single_value in float32ValuesC)
                                    {
                                        string name = $"Unknown_Value_{single_value.value}";
                                        if (single_value.Name != null)
                                        {
                                            var value_name = text_collection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (value_name != null)
                                                name = value_name.value;
                                        }
                                        tmp_IOLinkSimpleDataType.SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.Float32T, single_value.value));
                                    }
                                    tmp_IOLinkSimpleDataType.SelectedSingleValue = tmp_IOLinkSimpleDataType.SingleValues.FirstOrDefault();
                                    tmp_IOLinkSimpleDataType.IsSingleValue = true;
                                }
                            }
                        }
                        // Every record item is added, including those whose type was not
                        // recognized. DataCollection therefore holds one entry per RecordItem
                        // processed, and its indices follow the RecordItem list.
                        iol_process_data.DataCollection.Add(tmp_IOLinkSimpleDataType);
                    }
                }
                else if (datatype == typeof(BooleanT))
                {
                    // A top-level Boolean process-data item only prints a dot. It gets no
                    // DataCollection entry and no Type, even though it is a single bit.
                    Console.Write(".");
                }
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// IODD 1.0.1 counterpart of GetProcessDataCollection, working on the IODD_Common_101 types
        /// with the same flow, fallbacks and result fields. Texts are read from
        /// PrimaryLanguage.Text instead of Items. The last branch differs: every resolved top-level
        /// type that is neither a record nor a Boolean prints a dot, while a Boolean passes without
        /// output.
        /// </summary>
        public static void GetProcessDataCollection101(IODD_Parser.IODD_Common_101.ProcessDataItemT item, out IOLinkData iol_process_data, IODD_Parser.IODD_Common_101.DatatypeCollectionT datatype_collection, IODD_Parser.IODD_Common_101.ExternalTextCollectionT text_collection)
        {
            // As in the 1.1 method, the result exists before the try, so a swallowed exception
            // still hands back an object.
            iol_process_data = new IOLinkData();
            try
            {
                iol_process_data.ID = item.id;
                // The 1.0.1 text list is PrimaryLanguage.Text. The rule is the same as in the 1.1
                // method: the first id match, otherwise the item id.
                var process_data_item = item.Name != null ? text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == item.Name.textId) : null;
                if (process_data_item != null)
                {
                    iol_process_data.Name = process_data_item.value;
                }
                else
                {
                    iol_process_data.Name = item.id;
                }
                Type datatype = ((IODD_Parser.IODD_Common_101.DataItemT)item).Item.GetType();
                iol_process_data.BitLength = item.bitLength;
                iol_process_data.DataCollection = new System.Collections.ObjectModel.ObservableCollection<IOLinkSimpleDataType>();
                object? item_item = ((IODD_Parser.IODD_Common_101.DataItemT)item).Item;
                // Same reference resolution as in the 1.1 method, with the same outcome for an
                // unknown id: a null item_item, an exception and a partly filled result.
                if (datatype == typeof(IODD_Parser.IODD_Common_101.DatatypeRefT))
                {
                    IODD_Parser.IODD_Common_101.DatatypeRefT? data_type_ref = item_item as IODD_Parser.IODD_Common_101.DatatypeRefT;
                    item_item = datatype_collection.Datatype.FirstOrDefault((e) => e.id.Equals(data_type_ref.datatypeId));
                    datatype = item_item.GetType();
                }

                if (datatype == typeof(IODD_Parser.IODD_Common_101.RecordT))
                {
                    iol_process_data.Type = IOLinkDataTypeE.RecordT;
                    // One IOLinkSimpleDataType per RecordItem, in document order.
                    foreach (IODD_Parser.IODD_Common_101.RecordItemT records in (item_item as IODD_Parser.IODD_Common_101.RecordT).RecordItem)
                    {
                        IOLinkSimpleDataType tmp_IOLinkSimpleDataType = new IOLinkSimpleDataType();
                        // Record item names follow the same first-match lookup, over the Text
                        // list.
                        process_data_item = text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == records.Name.textId);
                        if (process_data_item != null)
                            tmp_IOLinkSimpleDataType.Name = process_data_item.value;
                        else
                            tmp_IOLinkSimpleDataType.Name = records.Name.textId; ;
                        tmp_IOLinkSimpleDataType.Offset = records.bitOffset;
                        if (records.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.DatatypeRefT))
                        {
                            IODD_Parser.IODD_Common_101.DatatypeRefT? data_type_ref = records.Item as IODD_Parser.IODD_Common_101.DatatypeRefT;
                            // Only the first datatype with a matching id is used. Duplicate ids in
                            // the collection are not reported.
                            IODD_Parser.IODD_Common_101.DatatypeT datatype_single_ref = datatype_collection.Datatype.FirstOrDefault((e) => e.id.Equals(data_type_ref.datatypeId));
                            if (datatype_single_ref.GetType() == typeof(IODD_Parser.IODD_Common_101.BooleanT))
                            {
                                tmp_IOLinkSimpleDataType.Type = IOLinkSimpleDataTypeE.BooleanT;
                                // Booleans again get a fixed length of one bit.
                                tmp_IOLinkSimpleDataType.Length = 1;
                                IODD_Parser.IODD_Common_101.BooleanT? tmpBool = datatype_single_ref as IODD_Parser.IODD_Common_101.BooleanT;
                                if (tmpBool.SingleValue != null)
                                {
                                    var boolValues = tmpBool.SingleValue.OfType<IODD_Parser.IODD_Common_101.BooleanValueT>();
                                    if (boolValues != null && boolValues.Count() > 0)
                                    {
                                        tmp_IOLinkSimpleDataType.SingleValues = new System.Collections.ObjectModel.ObservableCollection<IOLinkSingleValueDataTypeT>();
                                        foreach (var single_value in boolValues)
                                        {
                                            string name = $"Unknown_Value_{single_value.value}";
                                            if (single_value.Name != null)
                                            {
                                                var value_name = text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                                if (value_name != null)
                                                    name = value_name.value;
                                            }
                                            tmp_IOLinkSimpleDataType.SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.BooleanT, single_value.value));
                                        }
                                        tmp_IOLinkSimpleDataType.SelectedSingleValue = tmp_IOLinkSimpleDataType.SingleValues.FirstOrDefault();
                                        tmp_IOLinkSimpleDataType.IsSingleValue = true;
                                    }

                                }

                            }
                            else if (datatype_single_ref.GetType() == typeof(IODD_Parser.IODD_Common_101.IntegerT))
                            {
                                IODD_Parser.IODD_Common_101.IntegerT? tmpInteger = datatype_single_ref as IODD_Parser.IODD_Common_101.IntegerT;
                                tmp_IOLinkSimpleDataType.Type = IOLinkSimpleDataTypeE.IntegerT;
                                tmp_IOLinkSimpleDataType.Length = tmpInteger.bitLength;
                                if (tmpInteger.Items != null)
                                {
                                    var intValuesN = tmpInteger.Items.OfType<IODD_Parser.IODD_Common_101.IntegerValueT>();
                                    if (intValuesN != null && intValuesN.Count() > 0)
                                    {
                                        tmp_IOLinkSimpleDataType.SingleValues = new System.Collections.ObjectModel.ObservableCollection<IOLinkSingleValueDataTypeT>();
                                        foreach (var single_value in intValuesN)
                                        {
                                            string name = $"Unknown_Value_{single_value.value}";
                                            if (single_value.Name != null)
                                            {
                                                var value_name = text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                                if (value_name != null)
                                                    name = value_name.value;
                                            }
                                            tmp_IOLinkSimpleDataType.SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.IntegerT, single_value.value));
                                        }
                                        tmp_IOLinkSimpleDataType.SelectedSingleValue = tmp_IOLinkSimpleDataType.SingleValues.FirstOrDefault();
                                        tmp_IOLinkSimpleDataType.IsSingleValue = true;
                                    }
                                }

                            }
                            else if (datatype_single_ref.GetType() == typeof(IODD_Parser.IODD_Common_101.UIntegerT))
                            {
                                tmp_IOLinkSimpleDataType.Type = IOLinkSimpleDataTypeE.UIntegerT;
                                IODD_Parser.IODD_Common_101.UIntegerT? tmp_uint = datatype_single_ref as IODD_Parser.IODD_Common_101.UIntegerT;
                                tmp_IOLinkSimpleDataType.Length = tmp_uint.bitLength;
                                if (tmp_uint.Items != null)
                                {
                                    var uintValues = tmp_uint.Items.OfType<IODD_Parser.IODD_Common_101.UIntegerValueT>();
                                    if (uintValues != null && uintValues.Count() > 0)
                                    {
                                        tmp_IOLinkSimpleDataType.SingleValues = new System.Collections.ObjectModel.ObservableCollection<IOLinkSingleValueDataTypeT>();
                                        foreach (var single_value in uintValues)
                                        {
                                            string name = $"Unknown_Value_{single_value.value}";
                                            if (single_value.Name != null)
                                            {
                                                var value_name = text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                                if (value_name != null)
                                                    name = value_name.value;
                                            }
                                            tmp_IOLinkSimpleDataType.SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.UIntegerT, single_value.value));
                                        }
                                        tmp_IOLinkSimpleDataType.SelectedSingleValue = tmp_IOLinkSimpleDataType.SingleValues.FirstOrDefault();
                                        tmp_IOLinkSimpleDataType.IsSingleValue = true;
                                    }
                                }
                            }
                            else if (datatype_single_ref.GetType() == typeof(IODD_Parser.IODD_Common_101.Float32T))
                            {
                                tmp_IOLinkSimpleDataType.Type = IOLinkSimpleDataTypeE.Float32T;
                                IODD_Parser.IODD_Common_101.Float32T? tmp_float = datatype_single_ref as IODD_Parser.IODD_Common_101.Float32T;
                                // Fixed 32-bit width for Float32, as in the 1.1 method.
                                tmp_IOLinkSimpleDataType.Length = 32;
                                if (tmp_float.Items != null)
                                {
                                    var float32Values = tmp_float.Items.OfType<IODD_Parser.IODD_Common_101.Float32ValueT>();
                                    if (float32Values != null && float32Values.Count() > 0)
                                    {
                                        tmp_IOLinkSimpleDataType.SingleValues = new System.Collections.ObjectModel.ObservableCollection<IOLinkSingleValueDataTypeT>();
                                        foreach (var single_value in float32Values)
                                        {
                                            string name = $"Unknown_Value_{single_value.value}";
                                            if (single_value.Name != null)
                                            {
                                                var value_name = text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                                if (value_name != null)
                                                    name = value_name.value;
                                            }
                                            tmp_IOLinkSimpleDataType.SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.Float32T, single_value.value));
                                        }
                                        tmp_IOLinkSimpleDataType.SelectedSingleValue = tmp_IOLinkSimpleDataType.SingleValues.FirstOrDefault();
                                        tmp_IOLinkSimpleDataType.IsSingleValue = true;
                                    }
                                }
                            }
                            else
                            {
                                Console.Write(".");
                            }
                        }
                        else if (records.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.BooleanT))
                        {
                            // Inline datatypes mirror the referenced ones in this version too. Any
                            // unrecognized inline type yields an entry with only Name and Offset.
                            IODD_Parser.IODD_Common_101.BooleanT? tmp_bool = records.Item as IODD_Parser.IODD_Common_101.BooleanT;
                            tmp_IOLinkSimpleDataType.Type = IOLinkSimpleDataTypeE.BooleanT;
                            tmp_IOLinkSimpleDataType.Length = 1;
                            if (tmp_bool.SingleValue != null)
                            {
                                var boolValues = tmp_bool.SingleValue.OfType<IODD_Parser.IODD_Common_101.BooleanValueT>();
                                if (boolValues != null && boolValues.Count() > 0)
                                {
                                    tmp_IOLinkSimpleDataType.SingleValues = new System.Collections.ObjectModel.ObservableCollection<IOLinkSingleValueDataTypeT>();
                                    foreach (var single_value in boolValues)
                                    {
                                        string name = $"Unknown_Value_{single_value.value}";
                                        if (single_value.Name != null)
                                        {
                                            var value_name = text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (value_name != null)
                                                name = value_name.value;
                                        }
                                        tmp_IOLinkSimpleDataType.SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.BooleanT, single_value.value));
                                    }
                                    tmp_IOLinkSimpleDataType.SelectedSingleValue = tmp_IOLinkSimpleDataType.SingleValues.FirstOrDefault();
                                    tmp_IOLinkSimpleDataType.IsSingleValue = true;
                                }
                            }
                        }
                        else if (records.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.IntegerT))
                        {
                            IODD_Parser.IODD_Common_101.IntegerT? tmp_int = records.Item as IODD_Parser.IODD_Common_101.IntegerT;
                            tmp_IOLinkSimpleDataType.Type = IOLinkSimpleDataTypeE.IntegerT;
                            tmp_IOLinkSimpleDataType.Length = tmp_int.bitLength;
                            if (tmp_int.Items != null)
                            {
                                var intValuesB = tmp_int.Items.OfType<IODD_Parser.IODD_Common_101.IntegerValueT>();
                                if (intValuesB != null && intValuesB.Count() > 0)
                                {
                                    tmp_IOLinkSimpleDataType.SingleValues = new System.Collections.ObjectModel.ObservableCollection<IOLinkSingleValueDataTypeT>();
                                    foreach (var single_value in intValuesB)
                                    {
                                        string name = $"Unknown_Value_{single_value.value}";
                                        if (single_value.Name != null)
                                        {
                                            var value_name = text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (value_name != null)
                                                name = value_name.value;
                                        }
                                        tmp_IOLinkSimpleDataType.SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.IntegerT, single_value.value));
                                    }
                                    tmp_IOLinkSimpleDataType.SelectedSingleValue = tmp_IOLinkSimpleDataType.SingleValues.FirstOrDefault();
                                    tmp_IOLinkSimpleDataType.IsSingleValue = true;
                                }
                            }
                        }
                        else if (records.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.UIntegerT))
                        {
                            IODD_Parser.IODD_Common_101.UIntegerT? tmp_uint = records.Item as IODD_Parser.IODD_Common_101.UIntegerT;
                            tmp_IOLinkSimpleDataType.Type = IOLinkSimpleDataTypeE.UIntegerT;
                            tmp_IOLinkSimpleDataType.Length = tmp_uint.bitLength;
                            if (tmp_uint.Items != null)
                            {
                                var uintValues = tmp_uint.Items.OfType<IODD_Parser.IODD_Common_101.UIntegerValueT>();
                                if (uintValues != null && uintValues.Count() > 0)
                                {
                                    tmp_IOLinkSimpleDataType.SingleValues = new System.Collections.ObjectModel.ObservableCollection<IOLinkSingleValueDataTypeT>();
                                    foreach (var single_value in uintValues)
                                    {
                                        string name = $"Unknown_Value_{single_value.value}";
                                        if (single_value.Name != null)
                                        {
                                            var value_name = text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (value_name != null)
                                                name = value_name.value;
                                        }
                                        tmp_IOLinkSimpleDataType.SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.UIntegerT, single_value.value));
                                    }
                                    tmp_IOLinkSimpleDataType.SelectedSingleValue = tmp_IOLinkSimpleDataType.SingleValues.FirstOrDefault();
                                    tmp_IOLinkSimpleDataType.IsSingleValue = true;
                                }
                            }
                        }
                        else if (records.Item.GetType() == typeof(IODD_Parser.IODD_Common_101.Float32T))
                        {
                            tmp_IOLinkSimpleDataType.Type = IOLinkSimpleDataTypeE.Float32T;
                            IODD_Parser.IODD_Common_101.Float32T? tmp_float32 = records.Item as IODD_Parser.IODD_Common_101.Float32T;
                            tmp_IOLinkSimpleDataType.Length = 32;
                            if (tmp_float32.Items != null)
                            {
                                var float32ValuesC = tmp_float32.Items.OfType<IODD_Parser.IODD_Common_101.Float32ValueT>();
                                if (float32ValuesC != null && float32ValuesC.Count() > 0)
                                {
                                    tmp_IOLinkSimpleDataType.SingleValues = new System.Collections.ObjectModel.ObservableCollection<IOLinkSingleValueDataTypeT>();
                                    foreach (var single_value in float32ValuesC)
                                    {
                                        string name = $"Unknown_Value_{single_value.value}";
                                        if (single_value.Name != null)
                                        {
                                            var value_name = text_collection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == single_value.Name.textId);
                                            if (value_name != null)
                                                name = value_name.value;
                                        }
                                        tmp_IOLinkSimpleDataType.SingleValues.Add(new IOLinkSingleValueDataTypeT(name, IOLinkSimpleDataTypeE.Float32T, single_value.value));
                                    }
                                    tmp_IOLinkSimpleDataType.SelectedSingleValue = tmp_IOLinkSimpleDataType.SingleValues.FirstOrDefault();
                                    tmp_IOLinkSimpleDataType.IsSingleValue = true;
                                }
                            }
                        }
                        // Each record item is added regardless of the branch taken above, so
                        // DataCollection lines up with the RecordItem list.
                        iol_process_data.DataCollection.Add(tmp_IOLinkSimpleDataType);
                    }
                }
                else if (datatype != typeof(IODD_Parser.IODD_Common_101.BooleanT))
                {
                    // Reached for every resolved type other than RecordT and BooleanT. Such items
                    // keep an empty DataCollection and no Type.
                    Console.Write(".");
                }
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Extracts one field from a raw frame. The frame is copied and passed to
        /// GenericHelpers.ShiftArrayRight with bit_offset. For numeric and Boolean types it is then
        /// byte-reversed, so the frame's last byte sits at index 0, which BitConverter reads as
        /// least significant on little-endian hosts. The value is masked to bit_length and returned
        /// boxed; the boxed type depends on the width. Null or empty input returns null, and TimeT
        /// and TimeSpanT also return null.
        /// </summary>
        public static object? GetSimpleDataTypeValue(byte[] raw_data, UInt16 bit_offset, UInt16 bit_length, IOLinkSimpleDataTypeE dataType)
        {
            if (raw_data == null || raw_data.Length == 0)
                return null;

            object? tmp_return = null;
            // The shift below changes the array it is given, since its result is read from
            // tmp_buffer afterwards. Working on a copy therefore keeps raw_data unchanged for the
            // caller.
            var tmp_buffer = new byte[raw_data.Length];
            Array.Copy(raw_data, tmp_buffer, raw_data.Length);
            GenericHelpers.ShiftArrayRight(tmp_buffer, bit_offset, false);

            // Strings and octet strings keep frame order because their bytes are read front to
            // back. Only numeric and Boolean values need the least significant byte at index 0.
            if ((dataType != IOLinkSimpleDataTypeE.StringT) && (dataType != IOLinkSimpleDataTypeE.OctectStringT))
            {
                tmp_buffer = tmp_buffer.Reverse().ToArray();
            }

            switch (dataType)
            {
                case IOLinkSimpleDataTypeE.BooleanT:
                    // After the reversal, index 0 holds the frame's last byte, so only bit 0 of
                    // that byte is tested. bit_length plays no part for Booleans.
                    return Convert.ToBoolean(tmp_buffer[0] & 0x01);
                case IOLinkSimpleDataTypeE.UIntegerT:
                    // The width branch decides both the read size and the boxed result type.
                    // Widths of 1 to 16 bits come back as int, because the byte or ushort operand
                    // is promoted by the & with an int mask; 17 to 32 bits come back as uint, and
                    // 33 to 64 as ulong. Example: reversed bytes {0x34, 0x12} with bit_length 12
                    // read 0x1234, and the mask 0x0FFF leaves 0x234 (564) as int. The buffer must
                    // be at least as long as the read width, or BitConverter throws
                    // ArgumentException.
                    if (bit_length > 32)
                        tmp_return = BitConverter.ToUInt64(tmp_buffer, 0) & (bit_length >= 64 ? ulong.MaxValue : ((1UL << bit_length) - 1));
                    else if (bit_length > 16)
                        tmp_return = BitConverter.ToUInt32(tmp_buffer, 0) & (uint)((1UL << bit_length) - 1);
                    else if (bit_length > 8)
                        tmp_return = BitConverter.ToUInt16(tmp_buffer, 0) & ((ushort)Math.Pow(2, bit_length) - 1);
                    else
                        tmp_return = tmp_buffer[0] & ((byte)Math.Pow(2, bit_length) - 1);

                    break;
                // Signed reads shift the field up to the top of the read width and back down, so
                // the bits above bit_length are dropped and the sign is extended. For example, a
                // 12-bit field holding all ones reads as -1, not 4095.
                case IOLinkSimpleDataTypeE.IntegerT:
                    // Boxed result types: long above 32 bits, int for every narrower width,
                    // because the short and sbyte casts are promoted back to int by the right
                    // shift.
                    if (bit_length > 32)
                        tmp_return = (BitConverter.ToInt64(tmp_buffer, 0) << (64 - bit_length)) >> (64 - bit_length);
                    else if (bit_length > 16)
                        tmp_return = (BitConverter.ToInt32(tmp_buffer, 0) << (32 - bit_length)) >> (32 - bit_length);
                    else if (bit_length > 8)
                        tmp_return = (short)(BitConverter.ToInt16(tmp_buffer, 0) << (16 - bit_length)) >> (16 - bit_length);
                    else
                        tmp_return = (sbyte)(tmp_buffer[0] << (8 - bit_length)) >> (8 - bit_length);

                    break;
                case IOLinkSimpleDataTypeE.Float32T:
                    // Reads the first four bytes of the reversed buffer as an IEEE 754 single.
                    // bit_length is not consulted, so the field must span exactly 32 bits and the
                    // frame at least four bytes.
                    tmp_return = BitConverter.ToSingle(tmp_buffer, 0);
                    break;
                case IOLinkSimpleDataTypeE.StringT:
                    // String and octet-string fields return the whole shifted buffer, as long as
                    // raw_data, without trimming it to bit_length.
                    return tmp_buffer;
                case IOLinkSimpleDataTypeE.OctectStringT:
                    return tmp_buffer;
                case IOLinkSimpleDataTypeE.TimeT:
                    // TimeT and TimeSpanT are not decoded. They leave tmp_return null, the same
                    // result as for empty input.
                    break;
                case IOLinkSimpleDataTypeE.TimeSpanT:
                    break;
            }

            return tmp_return;
        }


        /// <summary>
        /// Writes one field into raw_data in place and returns 0 on every path that does not throw.
        /// The value is built in a zeroed scratch buffer of the frame's length: masked to
        /// bit_length, laid out least significant byte first, reversed for non-string types, moved
        /// by bit_offset with GenericHelpers.ShiftArrayLeft and ORed into the frame. Because the
        /// merge is an OR, bits already set inside the field stay set; a field can only be fully
        /// rewritten after the caller has cleared those bits.
        /// </summary>
        public static int SetSimpleDataTypeValue(byte[] raw_data, UInt16 bit_offset, UInt16 bit_length, IOLinkSimpleDataTypeE dataType, object value)
        {
            // The scratch buffer has the frame's length, so the shift and the OR line up byte for
            // byte with raw_data. A value whose byte form is longer than the frame, such as a
            // 64-bit value in a 4-byte frame, makes Array.Copy throw.
            var tmp_buffer = new byte[raw_data.Length];
            Array.Clear(tmp_buffer, 0, tmp_buffer.Length);
            // tmp_value stays null for Boolean, string and time types, which write to tmp_buffer
            // directly or not at all.
            byte[] tmp_value = null;

            switch (dataType)
            {
                case IOLinkSimpleDataTypeE.BooleanT:
                    // Convert.ToByte turns true into 1 and false into 0. After the reversal this
                    // byte becomes the frame's last byte, so the Boolean sits at bit 0 before the
                    // shift.
                    tmp_buffer[0] = Convert.ToByte(value);
                    break;
                case IOLinkSimpleDataTypeE.UIntegerT:
                    // Masking to bit_length keeps high value bits from spilling into neighbouring
                    // fields. Example: bit_length 12 and value 0x1ABC give 0x0ABC, bytes {0xBC,
                    // 0x0A}. In a 4-byte frame these become {0xBC, 0x0A, 0, 0}, reversed {0, 0,
                    // 0x0A, 0xBC}, and are then shifted by bit_offset.
                    if (bit_length > 32)
                    {
                        tmp_value = BitConverter.GetBytes(Convert.ToUInt64(value) & (bit_length >= 64 ? ulong.MaxValue : ((1UL << bit_length) - 1)));
                    }
                    else if (bit_length > 16)
                    {
                        // Math.Pow returns a double, and 2^bit_length - 1 converts exactly for
                        // widths up to 32, so the mask reaches 0xFFFFFFFF at 32 bits.
                        tmp_value = BitConverter.GetBytes(Convert.ToUInt32(value) & Convert.ToUInt32(Math.Pow(2, bit_length) - 1));
                    }
                    else if (bit_length > 8)
                    {
                        // The outer UInt16 cast keeps BitConverter on its 2-byte overload. The &
                        // of two ushorts yields an int, which would otherwise produce four bytes.
                        tmp_value = BitConverter.GetBytes((UInt16)(Convert.ToUInt16(value) & Convert.ToUInt16(Math.Pow(2, bit_length) - 1)));
                    }
                    else
                    {
                        tmp_value = new byte[1];
                        // Each Convert.To* call in these branches checks range before masking. A
                        // value outside the target type, such as 300 for a byte or -1 for an
                        // unsigned type, throws OverflowException.
                        tmp_value[0] = Convert.ToByte(Convert.ToByte(value) & Convert.ToByte(Math.Pow(2, bit_length) - 1));
                    }
                    // The value bytes land at the start of the scratch buffer, least significant
                    // first, so the reversal below moves them to the frame's tail.
                    Array.Copy(tmp_value, tmp_buffer, tmp_value.Length);
                    break;
                case IOLinkSimpleDataTypeE.IntegerT:
                    if (bit_length > 32)
                    {
                        // Negative values are stored as two's complement cut to bit_length. For
                        // bit_length 40 and value -1, the mask keeps the low 40 bits set, and the
                        // 8 bytes from GetBytes need a frame of at least 8 bytes.
                        tmp_value = BitConverter.GetBytes(Convert.ToInt64(value) & (bit_length >= 64 ? -1L : ((1L << bit_length) - 1)));
                    }
                    else if (bit_length > 16)
                    {
                        // The mask is computed as a long so that the shift at bit_length 32 does
                        // not wrap. unchecked keeps the cast back to int from throwing when bit 31
                        // is set.
                        tmp_value = BitConverter.GetBytes(unchecked((int)(Convert.ToInt32(value) & ((1L << bit_length) - 1))));
                    }
                    else if (bit_length > 8)
                    {
                        // A 12-bit field with value -1 becomes 0x0FFF, bytes {0xFF, 0x0F}.
                        // GetSimpleDataTypeValue sign-extends this back to -1.
                        tmp_value = BitConverter.GetBytes(unchecked((Int16)(Convert.ToInt16(value) & ((1 << bit_length) - 1))));
                    }
                    else
                    {
                        tmp_value = new byte[1];
                        SByte tmp = Convert.ToSByte(value);
                        if (bit_length < 8 && tmp < 0)
                        {
                            tmp_value[0] = Convert.ToByte(tmp & Convert.ToByte(Math.Pow(2, bit_length) - 1));
                            tmp_value[0] |= (byte)(1 << (bit_length - 1));
                        }
                        // The stored byte is the value masked to bit_length. For bit_length 4 and
                        // value -3 (0xFD), the byte is 0x0D, which the read path turns back into
                        // -3. Convert.ToSByte above throws for values outside -128..127.
                        tmp_value[0] = Convert.ToByte(tmp & Convert.ToByte(Math.Pow(2, bit_length) - 1));
                    }
                    Array.Copy(tmp_value, tmp_buffer, tmp_value.Length);
                    break;
                // The (float) cast on the next statement unboxes, so value has to be a boxed
                // float. A boxed double or int throws InvalidCastException.
                case IOLinkSimpleDataTypeE.Float32T:
                    // The 4 float bytes go to the start of the scratch buffer, like the integer
                    // types, so the reversal below moves them to the end.
                    tmp_value = BitConverter.GetBytes((float)value);
                    // Math.Min lets a frame shorter than four bytes receive only the leading float
                    // bytes instead of throwing.
                    Array.Copy(tmp_value, tmp_buffer, Math.Min(tmp_value.Length, tmp_buffer.Length));
                    break;
                case IOLinkSimpleDataTypeE.StringT:
                    // value must be a byte[] no longer than raw_data. Its bytes go to the start of
                    // the scratch buffer and keep their order, since no reversal follows for
                    // strings.
                    Array.Copy((byte[])value, tmp_buffer, ((byte[])value).Length);
                    break;
                case IOLinkSimpleDataTypeE.OctectStringT:
                    Array.Copy((byte[])value, tmp_buffer, ((byte[])value).Length);
                    break;
                case IOLinkSimpleDataTypeE.TimeT:
                    // TimeT and TimeSpanT write nothing: the buffer stays zero, and the OR below
                    // leaves raw_data unchanged.
                    break;
                case IOLinkSimpleDataTypeE.TimeSpanT:
                    break;
            }

            if ((dataType != IOLinkSimpleDataTypeE.StringT) && (dataType != IOLinkSimpleDataTypeE.OctectStringT))
            {
                // Reversing after the value was placed at index 0 moves its least significant byte
                // to the last position of the frame, which is the layout GetSimpleDataTypeValue
                // reads.
                tmp_buffer = tmp_buffer.Reverse().ToArray();
            }

            // ShiftArrayLeft moves the prepared field to its bit position. The write path reverses
            // and then shifts, while the read path shifts and then reverses, so the two steps
            // mirror each other.
            GenericHelpers.ShiftArrayLeft(tmp_buffer, bit_offset, false);
            // Only the overlap of both buffers is merged. OR leaves the rest of the frame as it
            // was, because the scratch buffer is zero outside the value.
            for (int i = 0; i < Math.Min(tmp_buffer.Length, raw_data.Length); i++)
            {
                raw_data[i] = (byte)(raw_data[i] | tmp_buffer[i]);
            }

            // The return value carries no status; callers learn of failures only through
            // exceptions.
            return 0;
        }


        /// <summary>
        /// Entry point for an IODD 1.1 file. After parsing, it sets usedIODD to a three-line,
        /// tab-separated summary such as "File:\tdev.xml\nVendor:\tVendorA
        /// (0x0123)\nDevice:\tSensor (0x00001234)". It then registers the file in the library or
        /// only builds iodd_item, and, unless skipMapping is set, fills the process-data, parameter
        /// and menu outputs. Every out value gets a default first. Any exception is logged through
        /// the device's module, and outputs not reached by then stay null.
        /// </summary>
        public static void ParseIODDFile(AP_Tool.ObjectModels.IOLDevice iol_device, string filePath, bool addToDB, bool skipMapping,
            out string usedIODD, out AP_Tool.ObjectModels.IOLinkProcessData? iol_process_data, out System.Collections.Generic.List<AP_Tool.ObjectModels.IOLParameter>? iol_params, out System.Collections.Generic.List<ObjectModels.IOLParameter>? iol_default_params,
        out System.Collections.Generic.List<AP_Tool.ObjectModels.IOLMenu>? iol_observer_menu, out System.Collections.Generic.List<AP_Tool.ObjectModels.IOLMenu>? iol_maintenace_menu, out System.Collections.Generic.List<AP_Tool.ObjectModels.IOLMenu>? iol_specialist_menu, out AP_Tool.ObjectModels.APIODD.IODDItem iodd_item)
        {
            usedIODD = "";
            iol_process_data = null;
            iol_params = null;
            iol_default_params = null;
            iol_observer_menu = null;
            iol_maintenace_menu = null;
            iol_specialist_menu = null;
            // iodd_item starts as a default item, so it is never null, even when parsing fails.
            iodd_item = new AP_Tool.ObjectModels.APIODD.IODDItem();
            try
            {
                IODD_Parser.IODD1_1.IODevice ioDevice = null;
                // Parse_IODD fills ioDevice. If it stays null, the next line throws and the catch
                // logs the failure together with the file path.
                IODD_Parser.IODD_Parser.Parse_IODD(filePath, out ioDevice);
                // Only the primary language is searched for the device name. DeviceName itself is
                // dereferenced without a check, so a file without it ends in the catch.
                var device_name = ioDevice.ExternalTextCollection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == ioDevice.ProfileBody.DeviceIdentity.DeviceName.textId);
                // vendorId is printed as four hex digits and deviceId as eight, both after 0x. A
                // device name without matching text shows as "unknown".
                usedIODD = "File:\t" + Path.GetFileName(filePath) + $"\nVendor:\t{ioDevice.ProfileBody.DeviceIdentity.vendorName} (0x{ioDevice.ProfileBody.DeviceIdentity.vendorId:X4})\nDevice:\t{(device_name != null ? device_name.value : "unknown")} (0x{ioDevice.ProfileBody.DeviceIdentity.deviceId:X8})";

                // With addToDB, AddToDataBase writes the library copy and its index entry and
                // supplies iodd_item. Its return code is not checked. When the version is already
                // in the library, it returns 1 and iodd_item stays a default item.
                if (addToDB)
                {
                    //write it in database
                    if (!Directory.Exists(IOLinkHelpers.GetIODDDBDirectory()))
                    {
                        Directory.CreateDirectory(IOLinkHelpers.GetIODDDBDirectory());
                    }
                    // The index file lies directly in the library root. Path.GetDirectoryName
                    // inside AddToDataBase therefore yields that root, and each device folder is
                    // created beside the index.
                    AddToDataBase(Path.Combine(IOLinkHelpers.GetIODDDBDirectory(), "iodd_db.apiodd"), ioDevice, filePath, out iodd_item);
                }
                else
                {
                    // Folder name rule shared with AddToDataBase: vendor name, decimal device ID
                    // and document version joined by underscores. For example, VendorA, 1234 and
                    // 1.2 give "VendorA_1234_1.2". The trailing backslash is trimmed before the
                    // name is stored in the item.
                    string foldername = $"{ioDevice.ProfileBody.DeviceIdentity.vendorName}_{ioDevice.ProfileBody.DeviceIdentity.deviceId}_{ioDevice.DocumentInfo.version}\\";
                    // The as cast yields null for a CommNetworkProfile of another type, and the ?.
                    // access below then passes null as the connection symbol.
                    var ioLinkCommNetworkProfile = ioDevice.CommNetworkProfile as IODD_Parser.IODD1_1.IOLinkCommNetworkProfileT;
                    //write it in own place
                    var tmp = ioDevice.ProfileBody.DeviceIdentity.DeviceName.textId != null ? ioDevice.ExternalTextCollection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == ioDevice.ProfileBody.DeviceIdentity.DeviceName.textId) : null;
                    // This branch only describes the file; nothing is copied. Symbol and icon
                    // names come from the first device variant.
                    iodd_item = new AP_Tool.ObjectModels.APIODD.IODDItem(ioDevice.ProfileBody.DeviceIdentity.vendorId, ioDevice.ProfileBody.DeviceIdentity.deviceId,
                        Path.GetFileName(filePath), ioDevice.DocumentInfo.releaseDate, ioDevice.DocumentInfo.version, ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceSymbol, 
                                                            ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceIcon,
                                                            ioDevice.ProfileBody.DeviceIdentity.VendorLogo.name,
                                                            ioLinkCommNetworkProfile?.TransportLayers.PhysicalLayer.Connection[0].connectionSymbol,
                                                            foldername.TrimEnd(Path.DirectorySeparatorChar),
                                                            ioDevice.ProfileBody.DeviceIdentity.vendorName,
                                                            (tmp == null ? "" : tmp.value), AP_Tool.ObjectModels.APIODD.IODDVersion.IODD_1_1);
                }


                // With skipMapping, the caller gets only usedIODD and iodd_item, and the mapping
                // outputs stay null.
                if (skipMapping)
                    return;

                // PDIn and PDOut are filled in the order of the ProcessData entries. Index n of
                // PDIn belongs to the n-th entry that has an in part, and likewise for PDOut.
                iol_process_data = new AP_Tool.ObjectModels.IOLinkProcessData();
                iol_process_data.PDIn = new System.Collections.ObjectModel.ObservableCollection<IOLinkData>();
                iol_process_data.PDOut = new System.Collections.ObjectModel.ObservableCollection<IOLinkData>();
                // Each ProcessData element may carry an in part, an out part or both. A missing
                // part adds nothing to its list.
                foreach (ProcessDataT tmpDataT in ioDevice.ProfileBody.DeviceFunction.ProcessDataCollection.ProcessData)
                {
                    if (tmpDataT.ProcessDataIn != null)
                    {
                        IOLinkData iol_process_data_tmp = new IOLinkData();
                        GetProcessDataCollection(tmpDataT.ProcessDataIn, out iol_process_data_tmp, ioDevice.ProfileBody.DeviceFunction.DatatypeCollection, ioDevice.ExternalTextCollection);
                        // Condition.value is copied to both directions of the same entry, so
                        // layouts that hold only for a particular condition value stay
                        // distinguishable.
                        if (tmpDataT.Condition != null)
                            iol_process_data_tmp.ConditionValue = tmpDataT.Condition.value;
                        iol_process_data.PDIn.Add(iol_process_data_tmp);
                    }

                    if (tmpDataT.ProcessDataOut != null)
                    {
                        IOLinkData iol_process_data_tmp = new IOLinkData();
                        GetProcessDataCollection(tmpDataT.ProcessDataOut, out iol_process_data_tmp, ioDevice.ProfileBody.DeviceFunction.DatatypeCollection, ioDevice.ExternalTextCollection);
                        if (tmpDataT.Condition != null)
                            iol_process_data_tmp.ConditionValue = tmpDataT.Condition.value;
                        iol_process_data.PDOut.Add(iol_process_data_tmp);
                    }

                }

                // Once mapping starts, iol_params is an empty list at the very least, never null.
                // iol_default_params stays null unless standard definitions are loaded and the
                // device lists StdVariableRef entries.
                iol_params = new System.Collections.Generic.List<IOLParameter>();
                if (ioDevice.ProfileBody.DeviceFunction.VariableCollection != null)
                {
                    if (ioDevice.ProfileBody.DeviceFunction.VariableCollection.Variable != null)
                    {
                        foreach (var item in ioDevice.ProfileBody.DeviceFunction.VariableCollection.Variable)
                        {
                            // Each device-specific Variable becomes one parameter with subindex 0
                            // and an empty unit. Its Name text ID is passed unresolved, or "" when
                            // the variable has no Name.
                            iol_params.Add(new AP_Tool.ObjectModels.IOLParameter(iol_device, item.id, item.Name != null ? item.Name.textId : "",
                            item.index, 0, ((DataItemT)item).Item, item.accessRights, ioDevice.ProfileBody.DeviceFunction.DatatypeCollection, ioDevice.ExternalTextCollection, item.defaultValue, ""));
                        }
                    }

                    // Standard variables need the shared standard definitions for their datatypes
                    // and texts. Without them, no default parameters are built at all.
                    if (IODD_Parser.IODD_Parser.GetIODDStandardDefinitions() != null && ioDevice.ProfileBody.DeviceFunction.VariableCollection.StdVariableRef != null)
                    {
                        iol_default_params = new System.Collections.Generic.List<IOLParameter>();
                        foreach (var itemSV in ioDevice.ProfileBody.DeviceFunction.VariableCollection.StdVariableRef)
                        {
                            // For these two variables, GetAdaptedSystemCommandOffsetTimeParameter
                            // narrows the standard value list to the values the device lists. A
                            // null result, meaning the reference lists no values, falls back to
                            // the full standard parameter.
                            if (itemSV.id == "V_SystemCommand" || itemSV.id == "V_OffsetTime")
                            {
                                // Empty unit, read-only access, subindex 0 and no button: the same
                                // defaults that the plain standard parameters below receive.
                                var adaptedSystemCommandOffsetTime = GetAdaptedSystemCommandOffsetTimeParameter(itemSV, iol_device, ioDevice.ExternalTextCollection, "", AccessRightsT.ro, 0, null);
                                if (adaptedSystemCommandOffsetTime == null)
                                    iol_default_params.Add(new AP_Tool.ObjectModels.IOLParameter(iol_device, itemSV, IODD_Parser.IODD_Parser.GetIODDStandardDefinitions().VariableCollection, IODD_Parser.IODD_Parser.GetIODDStandardDefinitions().DatatypeCollection, IODD_Parser.IODD_Parser.GetIODDStandardDefinitions().ExternalTextCollection, ioDevice.ExternalTextCollection, "", AccessRightsT.ro, 0, null, null));
                                else
                                    iol_default_params.Add(adaptedSystemCommandOffsetTime);
                            }
                            else
                                iol_default_params.Add(new AP_Tool.ObjectModels.IOLParameter(iol_device, itemSV, IODD_Parser.IODD_Parser.GetIODDStandardDefinitions().VariableCollection, IODD_Parser.IODD_Parser.GetIODDStandardDefinitions().DatatypeCollection, IODD_Parser.IODD_Parser.GetIODDStandardDefinitions().ExternalTextCollection, ioDevice.ExternalTextCollection, "", AccessRightsT.ro, 0, null, null));
                        }
                    }
                }

                // The three role sets are processed alike, each into its own fresh list. The
                // Identification, Observation, Parameter and Diagnosis menus are looked up by
                // menuId and flattened in that order. A role set missing from the IODD makes the
                // property access throw, and the catch keeps the menus built so far.
                var observerSet = ioDevice.ProfileBody.DeviceFunction.UserInterface.ObserverRoleMenuSet;
                iol_observer_menu = new List<ObjectModels.IOLMenu>();
                if (observerSet.IdentificationMenu != null)
                {
                    // A menuId that matches no menu is skipped without a log entry.
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == observerSet.IdentificationMenu.menuId);
                    if (refMenu != null)
                    {
                        // The menu list is passed by ref but is already non-null here, so
                        // GetUIMenus appends to it rather than replacing it.
                        GetUIMenus(refMenu, ref iol_observer_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.IdentificationMenu);
                    }
                }

                if (observerSet.ObservationMenu != null)
                {
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == observerSet.ObservationMenu.menuId);
                    if (refMenu != null)
                    {
                        GetUIMenus(refMenu, ref iol_observer_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.ObservationMenu);
                    }
                }

                if (observerSet.ParameterMenu != null)
                {
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == observerSet.ParameterMenu.menuId);
                    if (refMenu != null)
                    {
                        GetUIMenus(refMenu, ref iol_observer_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.ParameterMenu);
                    }
                }

                if (observerSet.DiagnosisMenu != null)
                {
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == observerSet.DiagnosisMenu.menuId);
                    if (refMenu != null)
                    {
                        GetUIMenus(refMenu, ref iol_observer_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.DiagnosisMenu);
                    }
                }


                // Maintenance menus get the same treatment into their own list. A menu referenced
                // by several roles is mapped once per role, as separate IOLMenu objects.
                var mainteanceSet = ioDevice.ProfileBody.DeviceFunction.UserInterface.MaintenanceRoleMenuSet;
                iol_maintenace_menu = new List<ObjectModels.IOLMenu>();
                if (mainteanceSet.IdentificationMenu != null)
                {
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == mainteanceSet.IdentificationMenu.menuId);
                    if (refMenu != null)
                    {
                        GetUIMenus(refMenu, ref iol_maintenace_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.IdentificationMenu);
                    }
                }

                if (mainteanceSet.ObservationMenu != null)
                {
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == mainteanceSet.ObservationMenu.menuId);
                    if (refMenu != null)
                    {
                        GetUIMenus(refMenu, ref iol_maintenace_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.ObservationMenu);
                    }
                }

                if (mainteanceSet.ParameterMenu != null)
                {
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == mainteanceSet.ParameterMenu.menuId);
                    if (refMenu != null)
                    {
                        GetUIMenus(refMenu, ref iol_maintenace_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.ParameterMenu);
                    }
                }

                if (mainteanceSet.DiagnosisMenu != null)
                {
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == mainteanceSet.DiagnosisMenu.menuId);
                    if (refMenu != null)
                    {
                        GetUIMenus(refMenu, ref iol_maintenace_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.DiagnosisMenu);
                    }
                }

                // Specialist role set: the same four lookups and the same flattening order.
                var specialistSet = ioDevice.ProfileBody.DeviceFunction.UserInterface.SpecialistRoleMenuSet;
                iol_specialist_menu = new List<ObjectModels.IOLMenu>();
                if (specialistSet.IdentificationMenu != null)
                {
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == specialistSet.IdentificationMenu.menuId);
                    if (refMenu != null)
                    {
                        GetUIMenus(refMenu, ref iol_specialist_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.IdentificationMenu);
                    }
                }

                if (specialistSet.ObservationMenu != null)
                {
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == specialistSet.ObservationMenu.menuId);
                    if (refMenu != null)
                    {
                        GetUIMenus(refMenu, ref iol_specialist_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.ObservationMenu);
                    }
                }

                if (specialistSet.ParameterMenu != null)
                {
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == specialistSet.ParameterMenu.menuId);
                    if (refMenu != null)
                    {
                        GetUIMenus(refMenu, ref iol_specialist_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.ParameterMenu);
                    }
                }

                if (specialistSet.DiagnosisMenu != null)
                {
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == specialistSet.DiagnosisMenu.menuId);
                    if (refMenu != null)
                    {
                        GetUIMenus(refMenu, ref iol_specialist_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.DiagnosisMenu);
                    }
                }
            }
            catch(Exception ex)
            {
                // Logging goes through APModuleRef. With a null device or module, the exception
                // disappears without a trace.
                iol_device?.APModuleRef?.CreateLogEntry(LogLevel.Error, $"Exception at {GenHelpers.GetCurrentMethod()} for file {filePath}. Exception: {ex.Message}");
            }
            return;
        }


        /// <summary>
        /// IODD 1.0.1 counterpart of ParseIODDFile, with the same outputs, defaults and logging.
        /// Differences: the 1.0.1 standard definitions are fetched before parsing, and the device
        /// is named by the first variant's productId in both the summary and the item. No
        /// connection symbol is recorded. Every StdVariableRef becomes a plain standard parameter,
        /// without the system-command and offset-time narrowing. Menus go through
        /// GetUIIODD101Menus, which has no menu conditions.
        /// </summary>
        public static void ParseIODD101File(AP_Tool.ObjectModels.IOLDevice iol_device, string filePath, bool addToDB, bool skipMapping,
            out string usedIODD, out AP_Tool.ObjectModels.IOLinkProcessData? iol_process_data, out System.Collections.Generic.List<AP_Tool.ObjectModels.IOLParameter>? iol_params, out System.Collections.Generic.List<ObjectModels.IOLParameter>? iol_default_params,
        out System.Collections.Generic.List<AP_Tool.ObjectModels.IOLMenu>? iol_observer_menu, out System.Collections.Generic.List<AP_Tool.ObjectModels.IOLMenu>? iol_maintenace_menu, out System.Collections.Generic.List<AP_Tool.ObjectModels.IOLMenu>? iol_specialist_menu, out AP_Tool.ObjectModels.APIODD.IODDItem iodd_item)
        {
            usedIODD = "";
            iol_process_data = null;
            iol_params = null;
            iol_default_params = null;
            iol_observer_menu = null;
            iol_maintenace_menu = null;
            iol_specialist_menu = null;
            iodd_item = new AP_Tool.ObjectModels.APIODD.IODDItem();
            try
            {
                IODD_Parser.IODD1_0_1.IODevice ioDevice = null;
                // standardDefinitions gates the default parameters below and supplies their
                // variables and texts.
                var standardDefinitions = IODD_Parser.IODD_Parser.GetIODDStandardDefinitions101();
                var standardUnitDefinitions = IODD_Parser.IODD_Parser.GetIODDStandardUnitDefinitions101();
                IODD_Parser.IODD_Parser.Parse_IODD_101(filePath, out ioDevice);
                // Stays "unknown" when the IODD lists no device variant. The same name goes into
                // usedIODD and into the stored item.
                string firstVar = "unknown";
                var deviceVariant = ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant.FirstOrDefault();
                if (deviceVariant != null)
                    firstVar = deviceVariant.productId;
                // Same summary layout as for 1.1 files, with the productId in place of a
                // device-name text.
                usedIODD = "File:\t" + Path.GetFileName(filePath) + $"\nVendor:\t{ioDevice.ProfileBody.DeviceIdentity.vendorName} (0x{ioDevice.ProfileBody.DeviceIdentity.vendorId:X4})\nDevice:\t{firstVar} (0x{ioDevice.ProfileBody.DeviceIdentity.deviceId:X8})";

                if (addToDB)
                {
                    //write it in database
                    if (!Directory.Exists(IOLinkHelpers.GetIODDDBDirectory()))
                    {
                        Directory.CreateDirectory(IOLinkHelpers.GetIODDDBDirectory());
                    }
                    // Overload resolution on the IODevice type selects the 1.0.1 version of
                    // AddToDataBase.
                    AddToDataBase(Path.Combine(IOLinkHelpers.GetIODDDBDirectory(), "iodd_db.apiodd"), ioDevice, filePath, out iodd_item);
                }
                else
                {
                    // Same folder-name rule as for 1.1 files, so a 1.0.1 and a 1.1 file with equal
                    // vendor name, device ID and version get the same folder name.
                    string foldername = $"{ioDevice.ProfileBody.DeviceIdentity.vendorName}_{ioDevice.ProfileBody.DeviceIdentity.deviceId}_{ioDevice.DocumentInfo.version}\\";
                    //write it in own place
                    iodd_item = new AP_Tool.ObjectModels.APIODD.IODDItem(ioDevice.ProfileBody.DeviceIdentity.vendorId, ioDevice.ProfileBody.DeviceIdentity.deviceId,
                        Path.GetFileName(filePath), ioDevice.DocumentInfo.releaseDate, ioDevice.DocumentInfo.version, ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceSymbol,
                                                            ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceIcon,
                                                            ioDevice.ProfileBody.DeviceIdentity.VendorLogo.name,
                                                            null,
                                                            foldername.TrimEnd(Path.DirectorySeparatorChar),
                                                            ioDevice.ProfileBody.DeviceIdentity.vendorName,
                                                            firstVar, AP_Tool.ObjectModels.APIODD.IODDVersion.IODD_1_0_1);
                }


                // As in the 1.1 method, skipMapping leaves all mapping outputs null.
                if (skipMapping)
                    return;

                iol_process_data = new AP_Tool.ObjectModels.IOLinkProcessData();
                iol_process_data.PDIn = new System.Collections.ObjectModel.ObservableCollection<IOLinkData>();
                iol_process_data.PDOut = new System.Collections.ObjectModel.ObservableCollection<IOLinkData>();
                // Process data is mapped through GetProcessDataCollection101, with the same in/out
                // ordering and condition copying as for 1.1 files.
                foreach (IODD_Parser.IODD_Common_101.ProcessDataT tmpDataT in ioDevice.ProfileBody.DeviceFunction.ProcessDataCollection.ProcessData)
                {
                    if (tmpDataT.ProcessDataIn != null)
                    {
                        IOLinkData iol_process_data_tmp = new IOLinkData();
                        GetProcessDataCollection101(tmpDataT.ProcessDataIn, out iol_process_data_tmp, ioDevice.ProfileBody.DeviceFunction.DatatypeCollection, ioDevice.ExternalTextCollection);
                        if (tmpDataT.Condition != null)
                            iol_process_data_tmp.ConditionValue = tmpDataT.Condition.value;
                        iol_process_data.PDIn.Add(iol_process_data_tmp);
                    }

                    if (tmpDataT.ProcessDataOut != null)
                    {
                        IOLinkData iol_process_data_tmp = new IOLinkData();
                        GetProcessDataCollection101(tmpDataT.ProcessDataOut, out iol_process_data_tmp, ioDevice.ProfileBody.DeviceFunction.DatatypeCollection, ioDevice.ExternalTextCollection);
                        if (tmpDataT.Condition != null)
                            iol_process_data_tmp.ConditionValue = tmpDataT.Condition.value;
                        iol_process_data.PDOut.Add(iol_process_data_tmp);
                    }

                }

                // Same rule as for 1.1 files: iol_params exists as soon as mapping starts, while
                // default parameters depend on loaded standard definitions.
                iol_params = new System.Collections.Generic.List<IOLParameter>();
                if (ioDevice.ProfileBody.DeviceFunction.VariableCollection != null)
                {
                    if (ioDevice.ProfileBody.DeviceFunction.VariableCollection.Variable != null)
                    {
                        foreach (var item in ioDevice.ProfileBody.DeviceFunction.VariableCollection.Variable)
                        {
                            iol_params.Add(new AP_Tool.ObjectModels.IOLParameter(iol_device, item.id, item.Name != null ? item.Name.textId : "",
                            item.index, 0, ((IODD_Parser.IODD_Common_101.DataItemT)item).Item, item.accessRights, ioDevice.ProfileBody.DeviceFunction.DatatypeCollection, ioDevice.ExternalTextCollection, item.defaultValue, ""));
                        }
                    }

                    if (standardDefinitions != null && ioDevice.ProfileBody.DeviceFunction.VariableCollection.StdVariableRef != null)
                    {
                        iol_default_params = new System.Collections.Generic.List<IOLParameter>();
                        // Each reference is built against the 1.0.1 standard variables and texts
                        // with read-only access, subindex 0, no unit and no datatype collection.
                        foreach (var itemSV in ioDevice.ProfileBody.DeviceFunction.VariableCollection.StdVariableRef)
                        {
                            iol_default_params.Add(new AP_Tool.ObjectModels.IOLParameter(iol_device, itemSV, standardDefinitions.VariableCollection, null, standardDefinitions.ExternalTextCollection, ioDevice.ExternalTextCollection, "", IODD_Parser.IODD_Common_101.AccessRightsT.ro, 0, null));
                        }
                    }
                }

                // Role menus are built in the same order and with the same lookups as in
                // ParseIODDFile, through the 1.0.1 menu walker.
                var observerSet = ioDevice.ProfileBody.DeviceFunction.UserInterface.ObserverRoleMenuSet;
                iol_observer_menu = new List<ObjectModels.IOLMenu>();
                if (observerSet.IdentificationMenu != null)
                {
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == observerSet.IdentificationMenu.menuId);
                    if (refMenu != null)
                    {
                        GetUIIODD101Menus(refMenu, ref iol_observer_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.IdentificationMenu);
                    }
                }

                if (observerSet.ObservationMenu != null)
                {
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == observerSet.ObservationMenu.menuId);
                    if (refMenu != null)
                    {
                        GetUIIODD101Menus(refMenu, ref iol_observer_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.ObservationMenu);
                    }
                }

                if (observerSet.ParameterMenu != null)
                {
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == observerSet.ParameterMenu.menuId);
                    if (refMenu != null)
                    {
                        GetUIIODD101Menus(refMenu, ref iol_observer_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.ParameterMenu);
                    }
                }

                if (observerSet.DiagnosisMenu != null)
                {
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == observerSet.DiagnosisMenu.menuId);
                    if (refMenu != null)
                    {
                        GetUIIODD101Menus(refMenu, ref iol_observer_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.DiagnosisMenu);
                    }
                }


                var maintenanceSet = ioDevice.ProfileBody.DeviceFunction.UserInterface.MaintenanceRoleMenuSet;
                iol_maintenace_menu = new List<ObjectModels.IOLMenu>();
                if (maintenanceSet.IdentificationMenu != null)
                {
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == maintenanceSet.IdentificationMenu.menuId);
                    if (refMenu != null)
                    {
                        GetUIIODD101Menus(refMenu, ref iol_maintenace_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.IdentificationMenu);
                    }
                }

                if (maintenanceSet.ObservationMenu != null)
                {
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == maintenanceSet.ObservationMenu.menuId);
                    if (refMenu != null)
                    {
                        GetUIIODD101Menus(refMenu, ref iol_maintenace_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.ObservationMenu);
                    }
                }

                if (maintenanceSet.ParameterMenu != null)
                {
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == maintenanceSet.ParameterMenu.menuId);
                    if (refMenu != null)
                    {
                        GetUIIODD101Menus(refMenu, ref iol_maintenace_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.ParameterMenu);
                    }
                }

                if (maintenanceSet.DiagnosisMenu != null)
                {
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == maintenanceSet.DiagnosisMenu.menuId);
                    if (refMenu != null)
                    {
                        GetUIIODD101Menus(refMenu, ref iol_maintenace_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.DiagnosisMenu);
                    }
                }

                var specialistSet = ioDevice.ProfileBody.DeviceFunction.UserInterface.SpecialistRoleMenuSet;
                iol_specialist_menu = new List<ObjectModels.IOLMenu>();
                if (specialistSet.IdentificationMenu != null)
                {
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == specialistSet.IdentificationMenu.menuId);
                    if (refMenu != null)
                    {
                        GetUIIODD101Menus(refMenu, ref iol_specialist_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.IdentificationMenu);
                    }
                }

                if (specialistSet.ObservationMenu != null)
                {
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == specialistSet.ObservationMenu.menuId);
                    if (refMenu != null)
                    {
                        GetUIIODD101Menus(refMenu, ref iol_specialist_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.ObservationMenu);
                    }
                }

                if (specialistSet.ParameterMenu != null)
                {
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == specialistSet.ParameterMenu.menuId);
                    if (refMenu != null)
                    {
                        GetUIIODD101Menus(refMenu, ref iol_specialist_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.ParameterMenu);
                    }
                }

                if (specialistSet.DiagnosisMenu != null)
                {
                    var refMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == specialistSet.DiagnosisMenu.menuId);
                    if (refMenu != null)
                    {
                        GetUIIODD101Menus(refMenu, ref iol_specialist_menu, ref ioDevice, iol_device, ObjectModels.IOLMenuSetType.DiagnosisMenu);
                    }
                }
            }
            catch(Exception ex)
            {
                // Unlike the 1.1 method, this log text omits the file path.
                iol_device?.APModuleRef?.CreateLogEntry(LogLevel.Error, $"Exception at {GenHelpers.GetCurrentMethod()}. Exception: {ex.Message}");
            }
            return;
        }


        /// <summary>
        /// Flattens one IODD 1.1 menu and its submenus into IOLMenu objects and appends them to
        /// menues in pre-order: first the menu itself, then each referenced submenu followed by its
        /// own children, in item order. Submenus are gathered in tmp during the loop, and the
        /// parent is inserted at index 0 afterwards. If menu A holds [var1, ref B, var2] and B
        /// holds [var3], the result is [A(var1, var2), B(var3)]. Every created menu carries the
        /// role-set type passed in, and a null in_menu appends nothing.
        /// </summary>
        private static void GetUIMenus(IODD_Parser.IODD_Common.MenuT in_menu, ref List<ObjectModels.IOLMenu> menues, ref IODD_Parser.IODD1_1.IODevice ioDevice, AP_Tool.ObjectModels.IOLDevice iol_device, ObjectModels.IOLMenuSetType type)
        {
            // Only a direct caller can pass a null list. The recursion always passes its own
            // non-null tmp.
            if (menues == null)
                menues = new List<ObjectModels.IOLMenu>();

            // tmp collects only submenus during the loop. The current menu joins at the front
            // after the loop.
            List<ObjectModels.IOLMenu> tmp = new List<ObjectModels.IOLMenu>();
            ObjectModels.IOLMenu tmpMenu = new ObjectModels.IOLMenu();
            tmpMenu.IOLMenuType = type;
            if (in_menu != null)
            {
                // Name resolution order: the text for Name.textId, then that textId itself, then
                // the menu id (also when Name has no textId), and finally "Unknown".
                if (in_menu.Name != null)
                {
                    if (in_menu.Name.textId != null)
                    {
                        var value_name = ioDevice.ExternalTextCollection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == in_menu.Name.textId);
                        if (value_name != null)
                            tmpMenu.Name = value_name.value;
                        else
                            tmpMenu.Name = in_menu.Name.textId;
                    }
                    else
                        tmpMenu.Name = in_menu.id;
                }
                else if (in_menu.id != null)
                    tmpMenu.Name = in_menu.id;
                else
                    tmpMenu.Name = "Unknown";
                // MenuParameters is created only when in_menu is non-null. Parameters are appended
                // in item order, and submenus hold their own parameters.
                tmpMenu.MenuParameters = new System.Collections.ObjectModel.ObservableCollection<IOLParameter>();

                // Items are handled by exact runtime type, and any other type is logged and
                // skipped. Apart from a failed menu condition below, every item is visited.
                foreach (object menu_item in in_menu.Items)
                {
                    Type item_type = menu_item.GetType();
                    if (item_type == typeof(UIVariableRefT))
                    {
                        UIVariableRefT? tmp_ui_variable = menu_item as UIVariableRefT;
                        // Both the standard and the device-specific lookup sit behind this check.
                        // When the standard definitions are not loaded, or the device lists no
                        // StdVariableRef entries, the item adds nothing and no log entry is
                        // written.
                        if (tmp_ui_variable != null && IODD_Parser.IODD_Parser.GetIODDStandardDefinitions() != null && ioDevice.ProfileBody.DeviceFunction.VariableCollection.StdVariableRef != null)
                        {
                            // Standard references are searched first, so they take precedence over
                            // a device variable with the same id.
                            var variable = ioDevice.ProfileBody.DeviceFunction.VariableCollection.StdVariableRef.FirstOrDefault(e => e.id == tmp_ui_variable.variableId);
                            if (variable != null)
                            {
                                if (variable.id == "V_SystemCommand" || variable.id == "V_OffsetTime")
                                {
                                    // Unit, access restriction and button come from the menu
                                    // reference, not from the variable. The same variable can
                                    // therefore appear with different settings in different menus.
                                    var adaptedSystemCommandOffsetTime = GetAdaptedSystemCommandOffsetTimeParameter(variable, iol_device, ioDevice.ExternalTextCollection, GetUnitFromCode(IODD_Parser.IODD_Parser.GetIODDStandardUnitDefinitions(), tmp_ui_variable.unitCode), tmp_ui_variable.accessRightRestriction, 0, tmp_ui_variable.Button);
                                    if (adaptedSystemCommandOffsetTime == null)
                                        tmpMenu.MenuParameters.Add(new AP_Tool.ObjectModels.IOLParameter(iol_device, variable, IODD_Parser.IODD_Parser.GetIODDStandardDefinitions().VariableCollection, null, IODD_Parser.IODD_Parser.GetIODDStandardDefinitions().ExternalTextCollection, ioDevice.ExternalTextCollection, GetUnitFromCode(IODD_Parser.IODD_Parser.GetIODDStandardUnitDefinitions(), tmp_ui_variable.unitCode), tmp_ui_variable.accessRightRestriction, 0, tmp_ui_variable.Button, null));
                                    else
                                        tmpMenu.MenuParameters.Add(adaptedSystemCommandOffsetTime);
                                }
                                else
                                    tmpMenu.MenuParameters.Add(new AP_Tool.ObjectModels.IOLParameter(iol_device, variable, IODD_Parser.IODD_Parser.GetIODDStandardDefinitions().VariableCollection, null, IODD_Parser.IODD_Parser.GetIODDStandardDefinitions().ExternalTextCollection, ioDevice.ExternalTextCollection, GetUnitFromCode(IODD_Parser.IODD_Parser.GetIODDStandardUnitDefinitions(), tmp_ui_variable.unitCode), tmp_ui_variable.accessRightRestriction, 0, tmp_ui_variable.Button, null));
                            }
                            else
                            {
                                var variable2 = ioDevice.ProfileBody.DeviceFunction.VariableCollection.Variable.FirstOrDefault(e => e.id == tmp_ui_variable .variableId);
                                if (variable2 != null)
                                {
                                    // Device variables get subindex 0 here. Their Name text ID is
                                    // passed unresolved, or "" when there is no Name.
                                    tmpMenu.MenuParameters.Add(new AP_Tool.ObjectModels.IOLParameter(iol_device, variable2.id, variable2.Name != null ? variable2.Name.textId : "",
                                            variable2.index, 0, variable2.Item, variable2.accessRights, ioDevice.ProfileBody.DeviceFunction.DatatypeCollection, ioDevice.ExternalTextCollection, variable2.defaultValue, GetUnitFromCode(IODD_Parser.IODD_Parser.GetIODDStandardUnitDefinitions(), tmp_ui_variable.unitCode), tmp_ui_variable.accessRightRestriction, 0, null));
                                }
                                else
                                {
                                    // Unknown ids are only logged; the menu keeps building without
                                    // that entry.
                                    iol_device.APModuleRef.CreateLogEntry(LogLevel.Warning, $"unkown variable for ui menus " + tmp_ui_variable.variableId);
                                }
                            }
                        }
                    }
                    else if (item_type == typeof(UIRecordItemRefT))
                    {
                        UIRecordItemRefT tmp_ui_record = menu_item as UIRecordItemRefT;
                        if (tmp_ui_record != null && IODD_Parser.IODD_Parser.GetIODDStandardDefinitions() != null && ioDevice.ProfileBody.DeviceFunction.VariableCollection.StdVariableRef != null)
                        {
                            var variable = ioDevice.ProfileBody.DeviceFunction.VariableCollection.StdVariableRef.FirstOrDefault(e => e.id == tmp_ui_record.variableId);
                            if (variable != null)
                            {
                                // Record item references keep their subindex, so one parameter
                                // entry addresses a single record member. On this path,
                                // V_SystemCommand and V_OffsetTime are not narrowed.
                                tmpMenu.MenuParameters.Add(new AP_Tool.ObjectModels.IOLParameter(iol_device, variable, IODD_Parser.IODD_Parser.GetIODDStandardDefinitions().VariableCollection, null, IODD_Parser.IODD_Parser.GetIODDStandardDefinitions().ExternalTextCollection, ioDevice.ExternalTextCollection, GetUnitFromCode(IODD_Parser.IODD_Parser.GetIODDStandardUnitDefinitions(), tmp_ui_record.unitCode), tmp_ui_record.accessRightRestriction, tmp_ui_record.subindex, null));
                            }
                            else
                            {
                                var variable2 = ioDevice.ProfileBody.DeviceFunction.VariableCollection.Variable.FirstOrDefault(e => e.id == tmp_ui_record.variableId);
                                if (variable2 != null)
                                {
                                    tmpMenu.MenuParameters.Add(new AP_Tool.ObjectModels.IOLParameter(iol_device, variable2.id, variable2.Name != null ? variable2.Name.textId : "",
                                            variable2.index, 0, variable2.Item, variable2.accessRights, ioDevice.ProfileBody.DeviceFunction.DatatypeCollection, ioDevice.ExternalTextCollection, variable2.defaultValue, GetUnitFromCode(IODD_Parser.IODD_Parser.GetIODDStandardUnitDefinitions(), tmp_ui_record.unitCode), tmp_ui_record.accessRightRestriction, tmp_ui_record.subindex, null));
                                }
                                else
                                {
                                    iol_device?.APModuleRef?.CreateLogEntry(LogLevel.Warning, $"unkown variable for ui menus " + tmp_ui_record.variableId);
                                }
                            }
                        }
                    }
                    else if (item_type == typeof(UIMenuRefT))
                    {
                        UIMenuRefT tmp_ui_menu = menu_item as UIMenuRefT;
                        // A conditional submenu is included only when the device currently reports
                        // the expected value. Building menus therefore performs live ISDU reads
                        // through iol_device.
                        if (tmp_ui_menu.Condition != null)
                        {
                            // Condition variables are looked up as standard references first.
                            // Their ISDU index then comes from the standard definitions, not from
                            // the device file.
                            var cond_variable_ref = GetStdVariableRefFromId(tmp_ui_menu.Condition.variableId, ref ioDevice);
                            if (cond_variable_ref != null)
                            {
                                var res_cond = IODD_Parser.IODD_Parser.GetIODDStandardDefinitions().VariableCollection.Variable.FirstOrDefault(e => e.id == cond_variable_ref.id);
                                if (res_cond != null)
                                {
                                    var iodd_res_cond = res_cond as IODD_Parser.IODD_Common.IODDStandardVariableT;
                                    byte[] data = null;
                                    // A ReadISDU result of 0 counts as success. Only data[0] is
                                    // compared with Condition.value, which fits single-byte
                                    // condition variables. A mismatch skips the submenu via
                                    // continue, while a null payload keeps it.
                                    if (iol_device.ReadISDU(iodd_res_cond.index, tmp_ui_menu.Condition.subindexSpecified ? tmp_ui_menu.Condition.subindex : (byte)0, out data) == 0)
                                    {
                                        if (data != null && data[0] != tmp_ui_menu.Condition.value)
                                            continue;
                                    }
                                    else
                                    {
                                        // A failed read is logged and the submenu is still
                                        // included, so an unreachable device shows every
                                        // conditional menu.
                                        iol_device?.APModuleRef?.CreateLogEntry(LogLevel.Warning, $"Error reading variable for ui menu condition. VarId={tmp_ui_menu.Condition.variableId} VarIdx={iodd_res_cond.index}");
                                    }
                                }
                            }
                            else
                            {
                                // Device-specific condition variables supply their own index from
                                // the device file.
                                var result_cond = ioDevice.ProfileBody.DeviceFunction.VariableCollection.Variable.FirstOrDefault(e => e.id == tmp_ui_menu.Condition.variableId);
                                if (result_cond != null)
                                {
                                    byte[] data = null;
                                    if (iol_device.ReadISDU(result_cond.index, tmp_ui_menu.Condition.subindexSpecified ? tmp_ui_menu.Condition.subindex : (byte)0, out data) == 0)
                                    {
                                        if (data != null && data[0] != tmp_ui_menu.Condition.value)
                                            continue;
                                    }
                                    else
                                    {
                                        iol_device?.APModuleRef?.CreateLogEntry(LogLevel.Warning, $"Error reading variable for ui menu condition. VarId={tmp_ui_menu.Condition.variableId} VarIdx={result_cond.index}");
                                    }

                                }
                                else
                                {
                                    // An unknown condition variable is logged, and the submenu is
                                    // included anyway.
                                    iol_device?.APModuleRef?.CreateLogEntry(LogLevel.Warning, $"Unkown variable for ui menu condition. Id={tmp_ui_menu.Condition.variableId}");
                                }
                            }
                        }
                        // A submenu id that matches no menu is skipped silently.
                        var subMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == tmp_ui_menu.menuId);
                        if (subMenu != null)
                        {
                            // The recursion appends the submenu and everything below it to this
                            // call's tmp, with the same role-set type, one call per nesting level.
                            GetUIMenus(subMenu, ref tmp, ref ioDevice, iol_device, type);
                        }
                    }
                    else
                    {
                        iol_device?.APModuleRef?.CreateLogEntry(LogLevel.Warning, $"unkown type for ui menus " + item_type.Name);
                    }
                }
                // Inserting the parent last puts it ahead of all submenus found during the loop.
                tmp.Insert(0, tmpMenu);
            }
            // The collected menus reach the caller's list only here. An exception inside the loop
            // therefore adds nothing from this menu or its children.
            menues.AddRange(tmp);
        }


        /// <summary>
        /// IODD 1.0.1 counterpart of GetUIMenus, with the same pre-order flattening, name fallbacks
        /// and lookup gate. Submenu references carry no condition here, so every resolvable submenu
        /// is included and no ISDU reads happen. Standard variable references are never narrowed,
        /// and the button argument comes from buttonValue.
        /// </summary>
        private static void GetUIIODD101Menus(IODD_Parser.IODD_Common_101.MenuT in_menu, ref List<ObjectModels.IOLMenu> menues, ref IODD_Parser.IODD1_0_1.IODevice ioDevice, AP_Tool.ObjectModels.IOLDevice iol_device, ObjectModels.IOLMenuSetType type)
        {
            if (menues == null)
                menues = new List<ObjectModels.IOLMenu>();

            List<ObjectModels.IOLMenu> tmp = new List<ObjectModels.IOLMenu>();
            ObjectModels.IOLMenu tmpMenu = new ObjectModels.IOLMenu();
            tmpMenu.IOLMenuType = type;
            if (in_menu != null)
            {
                if (in_menu.Name != null)
                {
                    if (in_menu.Name.textId != null)
                    {
                        // Menu names are looked up in the 1.0.1 Text list, with the same fallbacks
                        // as in the 1.1 walker.
                        var value_name = ioDevice.ExternalTextCollection.PrimaryLanguage.Text.FirstOrDefault(e => e.id == in_menu.Name.textId);
                        if (value_name != null)
                            tmpMenu.Name = value_name.value;
                        else
                            tmpMenu.Name = in_menu.Name.textId;
                    }
                    else
                        tmpMenu.Name = in_menu.id;
                }
                else if (in_menu.id != null)
                    tmpMenu.Name = in_menu.id;
                else
                    tmpMenu.Name = "Unknown";
                tmpMenu.MenuParameters = new System.Collections.ObjectModel.ObservableCollection<IOLParameter>();

                foreach (object menu_item in in_menu.Items)
                {
                    Type item_type = menu_item.GetType();
                    if (item_type == typeof(IODD_Parser.IODD_Common_101.UIVariableRefT))
                    {
                        IODD_Parser.IODD_Common_101.UIVariableRefT? tmp_ui_variable = menu_item as IODD_Parser.IODD_Common_101.UIVariableRefT;
                        // Uses the 1.0.1 standard definitions. As in the 1.1 walker, both lookups
                        // depend on this check.
                        if (tmp_ui_variable != null && IODD_Parser.IODD_Parser.GetIODDStandardDefinitions101() != null && ioDevice.ProfileBody.DeviceFunction.VariableCollection.StdVariableRef != null)
                        {
                            var variable = ioDevice.ProfileBody.DeviceFunction.VariableCollection.StdVariableRef.FirstOrDefault(e => e.id == tmp_ui_variable.variableId);
                            if (variable != null)
                            {
                                // buttonValue takes the place of the 1.1 Button object as the
                                // button argument.
                                tmpMenu.MenuParameters.Add(new AP_Tool.ObjectModels.IOLParameter(iol_device, variable, IODD_Parser.IODD_Parser.GetIODDStandardDefinitions101().VariableCollection, null, IODD_Parser.IODD_Parser.GetIODDStandardDefinitions101().ExternalTextCollection, ioDevice.ExternalTextCollection, GetUnitFromCode(IODD_Parser.IODD_Parser.GetIODDStandardUnitDefinitions101(), tmp_ui_variable.unitCode), tmp_ui_variable.accessRightRestriction, 0, tmp_ui_variable.buttonValue));
                            }
                            else
                            {
                                var variable2 = ioDevice.ProfileBody.DeviceFunction.VariableCollection.Variable.FirstOrDefault(e => e.id == tmp_ui_variable.variableId);
                                if (variable2 != null)
                                {
                                    // Device variables get subindex 0 and the unit and access
                                    // restriction of the menu reference.
                                    tmpMenu.MenuParameters.Add(new AP_Tool.ObjectModels.IOLParameter(iol_device, variable2.id, variable2.Name != null ? variable2.Name.textId : "",
                                            variable2.index, 0, variable2.Item, variable2.accessRights, ioDevice.ProfileBody.DeviceFunction.DatatypeCollection, ioDevice.ExternalTextCollection, variable2.defaultValue, GetUnitFromCode(IODD_Parser.IODD_Parser.GetIODDStandardUnitDefinitions101(), tmp_ui_variable.unitCode), tmp_ui_variable.accessRightRestriction, 0, null));
                                }
                                else
                                {
                                    iol_device?.APModuleRef?.CreateLogEntry(LogLevel.Warning, $"unkown variable for ui menus " + tmp_ui_variable.variableId);
                                }
                            }
                        }
                    }
                    else if (item_type == typeof(IODD_Parser.IODD_Common_101.UIRecordItemRefT))
                    {
                        IODD_Parser.IODD_Common_101.UIRecordItemRefT tmp_ui_record = menu_item as IODD_Parser.IODD_Common_101.UIRecordItemRefT;
                        if (tmp_ui_record != null && IODD_Parser.IODD_Parser.GetIODDStandardDefinitions101() != null && ioDevice.ProfileBody.DeviceFunction.VariableCollection.StdVariableRef != null)
                        {
                            var variable = ioDevice.ProfileBody.DeviceFunction.VariableCollection.StdVariableRef.FirstOrDefault(e => e.id == tmp_ui_record.variableId);
                            if (variable != null)
                            {
                                tmpMenu.MenuParameters.Add(new AP_Tool.ObjectModels.IOLParameter(iol_device, variable, IODD_Parser.IODD_Parser.GetIODDStandardDefinitions101().VariableCollection, null, IODD_Parser.IODD_Parser.GetIODDStandardDefinitions101().ExternalTextCollection, ioDevice.ExternalTextCollection, GetUnitFromCode(IODD_Parser.IODD_Parser.GetIODDStandardUnitDefinitions101(), tmp_ui_record.unitCode), tmp_ui_record.accessRightRestriction, tmp_ui_record.subindex, null));
                            }
                            else
                            {
                                var variable2 = ioDevice.ProfileBody.DeviceFunction.VariableCollection.Variable.FirstOrDefault(e => e.id == tmp_ui_record.variableId);
                                if (variable2 != null)
                                {
                                    tmpMenu.MenuParameters.Add(new AP_Tool.ObjectModels.IOLParameter(iol_device, variable2.id, variable2.Name != null ? variable2.Name.textId : "",
                                            variable2.index, 0, variable2.Item, variable2.accessRights, ioDevice.ProfileBody.DeviceFunction.DatatypeCollection, ioDevice.ExternalTextCollection, variable2.defaultValue, GetUnitFromCode(IODD_Parser.IODD_Parser.GetIODDStandardUnitDefinitions101(), tmp_ui_record.unitCode), tmp_ui_record.accessRightRestriction, tmp_ui_record.subindex, null));
                                }
                                else
                                {
                                    iol_device?.APModuleRef?.CreateLogEntry(LogLevel.Warning, $"unkown variable for ui menus " + tmp_ui_record.variableId);
                                }
                            }
                        }
                    }
                    else if (item_type == typeof(IODD_Parser.IODD_Common_101.UIMenuRefT))
                    {
                        IODD_Parser.IODD_Common_101.UIMenuRefT tmp_ui_menu = menu_item as IODD_Parser.IODD_Common_101.UIMenuRefT;
                        // Submenu ids that match no menu are skipped silently.
                        var subMenu = ioDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu.FirstOrDefault(e => e.id == tmp_ui_menu.menuId);
                        if (subMenu != null)
                        {
                            // The recursion into tmp places each submenu after the current menu,
                            // as in the 1.1 walker.
                            GetUIIODD101Menus(subMenu, ref tmp, ref ioDevice, iol_device, type);
                        }
                    }
                    else
                    {
                        iol_device?.APModuleRef?.CreateLogEntry(LogLevel.Warning, $"unkown item_type for ui menus " + item_type.Name);
                    }
                }
                tmp.Insert(0, tmpMenu);
            }
            menues.AddRange(tmp);
        }


        /// <summary>
        /// Maps an IODD unit code to its abbreviation, using whichever standard unit definitions
        /// object is passed: the 1.1 type or the 1.0.1 type, matched by exact runtime type. It
        /// returns null for a null or empty code, for an unknown definitions type, for a code with
        /// no unit, and for any exception, such as a null definitions object.
        /// </summary>
        public static string GetUnitFromCode(object iodd_unit_defintion, string unit_code)
        {
            if (unit_code == null || unit_code == "")
                return null;
            try
            {
                if (iodd_unit_defintion.GetType() == typeof(IODDStandardUnitDefinitionsT))
                {
                    // The first unit with an equal code wins, with codes compared as ordinal
                    // strings.
                    var unit = (iodd_unit_defintion as IODDStandardUnitDefinitionsT).UnitCollection.Unit.FirstOrDefault(e => e.code == unit_code);
                    if (unit != null)
                        return unit.abbr;
                }
                else if (iodd_unit_defintion.GetType() == typeof(IODD_Parser.IODDStdDef101.IODDStandardUnitDefinitionsT))
                {
                    var unit = (iodd_unit_defintion as IODD_Parser.IODDStdDef101.IODDStandardUnitDefinitionsT).UnitCollection.Unit.FirstOrDefault(e => e.code == unit_code);
                    if (unit != null)
                        return unit.abbr;
                }
            }
            catch
            {

            }
            return null;
        }


        /// <summary>
        /// Registers an IODD 1.1 file in the library, which is an index file at ioddDBPath plus one
        /// subfolder per vendor, device ID and version beside it. A device already listed with the
        /// same device ID, vendor ID and version returns 1 and changes nothing. Otherwise the IODD
        /// and its symbol, icon and logo are copied into the subfolder, the entry is appended or a
        /// new index is written, and 0 is returned. Copy and path errors reach the caller.
        /// </summary>
        public static int AddToDataBase(string ioddDBPath, IODD_Parser.IODD1_1.IODevice ioDevice, string ioddFilePath, out AP_Tool.ObjectModels.APIODD.IODDItem iODDItem)
        {
            // Used only when a new index file is created. For an existing index, ParseIODDDB
            // replaces it with the file's own minor version, so appends keep that version.
            byte minorVersion = 2;
            // On the duplicate path, iODDItem stays this default item.
            iODDItem = new AP_Tool.ObjectModels.APIODD.IODDItem();
            string foldername = $"{ioDevice.ProfileBody.DeviceIdentity.vendorName}_{ioDevice.ProfileBody.DeviceIdentity.deviceId}_{ioDevice.DocumentInfo.version}\\";
            // CombineWithinFolder throws when the folder name would leave the library directory,
            // for example for a vendor name containing "..\".
            string foldernamePath = CombineWithinFolder(Path.GetDirectoryName(ioddDBPath), foldername);
            // Existing index: parse it, check for a duplicate and append. Missing index: write a
            // new one holding only this entry.
            if (File.Exists(ioddDBPath))
            {
                AP_Tool.ObjectModels.APIODD.IODDDBFile.ParseIODDDB(File.ReadAllBytes(ioddDBPath), out List<ObjectModels.APIODD.IODDItem> existingIODD, out minorVersion);
                // The duplicate test looks only at device ID, vendor ID and version. File name and
                // release date play no part, so a different file with an equal version is
                // rejected.
                if (existingIODD.FindIndex(e => e.DeviceId == ioDevice.ProfileBody.DeviceIdentity.deviceId && e.VendorId == ioDevice.ProfileBody.DeviceIdentity.vendorId && ioDevice.DocumentInfo.version == e.Version) == -1)
                {
                    // After the check the list is emptied, so AppendToFile receives only the new
                    // entry.
                    existingIODD.Clear();
                    var ioLinkCommNetworkProfile = ioDevice.CommNetworkProfile as IODD_Parser.IODD1_1.IOLinkCommNetworkProfileT;
                    // The stored device name is the primary-language text of DeviceName, or ""
                    // when none matches.
                    var tmp = ioDevice.ProfileBody.DeviceIdentity.DeviceName.textId != null ? ioDevice.ExternalTextCollection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == ioDevice.ProfileBody.DeviceIdentity.DeviceName.textId) : null;
                    var fileData = new AP_Tool.ObjectModels.APIODD.IODDItem(ioDevice.ProfileBody.DeviceIdentity.vendorId, ioDevice.ProfileBody.DeviceIdentity.deviceId,
                        Path.GetFileName(ioddFilePath), ioDevice.DocumentInfo.releaseDate, ioDevice.DocumentInfo.version, ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceSymbol, 
                                                            ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceIcon,
                                                            ioDevice.ProfileBody.DeviceIdentity.VendorLogo.name,
                                                            ioLinkCommNetworkProfile?.TransportLayers.PhysicalLayer.Connection[0].connectionSymbol,
                                                            foldername.TrimEnd(Path.DirectorySeparatorChar),
                                                            ioDevice.ProfileBody.DeviceIdentity.vendorName,
                                                            (tmp == null ? "" : tmp.value), AP_Tool.ObjectModels.APIODD.IODDVersion.IODD_1_1);
                    existingIODD.Add(fileData);
                    iODDItem = fileData;
                    Directory.CreateDirectory(foldernamePath);
                    // Files left in the target folder by an import that failed are overwritten, and
                    // a failed copy throws before the library entry is written.
                    File.Copy(ioddFilePath, Path.Combine(foldernamePath, Path.GetFileName(ioddFilePath)), true);
                    //copy reference files
                    File.Copy(CombineWithinFolder(Path.GetDirectoryName(ioddFilePath), ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceSymbol), CombineWithinFolder(foldernamePath, ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceSymbol), true);
                    // Reference file names come from the IODD and are resolved against the IODD's
                    // own folder. CombineWithinFolder throws for names that point outside the
                    // source or target folder.
                    File.Copy(CombineWithinFolder(Path.GetDirectoryName(ioddFilePath), ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceIcon), CombineWithinFolder(foldernamePath, ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceIcon), true);
                    File.Copy(CombineWithinFolder(Path.GetDirectoryName(ioddFilePath), ioDevice.ProfileBody.DeviceIdentity.VendorLogo.name), CombineWithinFolder(foldernamePath, ioDevice.ProfileBody.DeviceIdentity.VendorLogo.name), true);
                    // The index is updated before the optional connection-symbol copy, so a
                    // missing connection symbol never blocks registration.
                    AP_Tool.ObjectModels.APIODD.IODDDBFile.AppendToFile(ioddDBPath, existingIODD, minorVersion);
                    try
                    {
                        // The connection symbol is optional. A null profile, a missing file, or an
                        // existing target (this copy does not overwrite) all end in the empty
                        // catch.
                        File.Copy(CombineWithinFolder(Path.GetDirectoryName(ioddFilePath), ioLinkCommNetworkProfile?.TransportLayers.PhysicalLayer.Connection[0].connectionSymbol), CombineWithinFolder(foldernamePath, ioLinkCommNetworkProfile?.TransportLayers.PhysicalLayer.Connection[0].connectionSymbol));
                    }
                    catch
                    {

                    }
                    // 0 means the files were copied and the index updated.
                    return 0;
                }
                else
                    return 1;//iodd exists already
            }
            else
            {
                //wtite new file
                var existingIODD = new List<AP_Tool.ObjectModels.APIODD.IODDItem>();
                var ioLinkCommNetworkProfile = ioDevice.CommNetworkProfile as IODD_Parser.IODD1_1.IOLinkCommNetworkProfileT;
                var tmp = ioDevice.ProfileBody.DeviceIdentity.DeviceName.textId != null ? ioDevice.ExternalTextCollection.PrimaryLanguage.Items.FirstOrDefault(e => e.id == ioDevice.ProfileBody.DeviceIdentity.DeviceName.textId) : null;
                var fileData = new AP_Tool.ObjectModels.APIODD.IODDItem(ioDevice.ProfileBody.DeviceIdentity.vendorId, ioDevice.ProfileBody.DeviceIdentity.deviceId,
                        Path.GetFileName(ioddFilePath), ioDevice.DocumentInfo.releaseDate, ioDevice.DocumentInfo.version, ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceSymbol, 
                                                            ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceIcon,
                                                            ioDevice.ProfileBody.DeviceIdentity.VendorLogo.name,
                                                            ioLinkCommNetworkProfile?.TransportLayers.PhysicalLayer.Connection[0].connectionSymbol,
                                                            foldername.TrimEnd(Path.DirectorySeparatorChar),
                                                            ioDevice.ProfileBody.DeviceIdentity.vendorName,
                                                            (tmp == null ? "" : tmp.value), AP_Tool.ObjectModels.APIODD.IODDVersion.IODD_1_1);
                existingIODD.Add(fileData);
                iODDItem = fileData;
                Directory.CreateDirectory(foldernamePath);
                // Copies overwrite existing files, as in the append path.
                File.Copy(ioddFilePath, Path.Combine(foldernamePath, Path.GetFileName(ioddFilePath)), true);
                //copy reference files
                File.Copy(CombineWithinFolder(Path.GetDirectoryName(ioddFilePath), ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceSymbol), CombineWithinFolder(foldernamePath, ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceSymbol), true);
                File.Copy(CombineWithinFolder(Path.GetDirectoryName(ioddFilePath), ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceIcon), CombineWithinFolder(foldernamePath, ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceIcon), true);
                File.Copy(CombineWithinFolder(Path.GetDirectoryName(ioddFilePath), ioDevice.ProfileBody.DeviceIdentity.VendorLogo.name), CombineWithinFolder(foldernamePath, ioDevice.ProfileBody.DeviceIdentity.VendorLogo.name), true);
                // The index file is created last. If a copy fails, no index exists, and the next
                // import takes this branch again.
                AP_Tool.ObjectModels.APIODD.IODDDBFile.WriteNewFile(ioddDBPath, existingIODD, minorVersion);
                try
                {
                    File.Copy(CombineWithinFolder(Path.GetDirectoryName(ioddFilePath), ioLinkCommNetworkProfile?.TransportLayers.PhysicalLayer.Connection[0].connectionSymbol), CombineWithinFolder(foldernamePath, ioLinkCommNetworkProfile?.TransportLayers.PhysicalLayer.Connection[0].connectionSymbol));
                }
                catch
                {

                }
                return 0;
            }
        }


        /// <summary>
        /// IODD 1.0.1 overload with the same duplicate rule, folder layout and return codes. The
        /// stored device name is the first variant's productId, or "unknown". The connection symbol
        /// is null and is not copied, and the item is tagged IODD_1_0_1.
        /// </summary>
        public static int AddToDataBase(string ioddDBPath, IODD_Parser.IODD1_0_1.IODevice ioDevice, string ioddFilePath, out AP_Tool.ObjectModels.APIODD.IODDItem iODDItem)
        {
            byte minorVersion = 2;
            iODDItem = new AP_Tool.ObjectModels.APIODD.IODDItem();
            string foldername = $"{ioDevice.ProfileBody.DeviceIdentity.vendorName}_{ioDevice.ProfileBody.DeviceIdentity.deviceId}_{ioDevice.DocumentInfo.version}\\";
            string foldernamePath = CombineWithinFolder(System.IO.Path.GetDirectoryName(ioddDBPath), foldername);
            string firstVar = "unknown";
            if (System.IO.File.Exists(ioddDBPath))
            {
                // ParseIODDDB reads the whole index into memory, and its list and minorVersion
                // replace the defaults.
                AP_Tool.ObjectModels.APIODD.IODDDBFile.ParseIODDDB(System.IO.File.ReadAllBytes(ioddDBPath), out List<ObjectModels.APIODD.IODDItem> existingIODD, out minorVersion);
                if (existingIODD.FindIndex(e => e.DeviceId == ioDevice.ProfileBody.DeviceIdentity.deviceId && e.VendorId == ioDevice.ProfileBody.DeviceIdentity.vendorId && ioDevice.DocumentInfo.version == e.Version) == -1)
                {
                    existingIODD.Clear();
                    // firstVar is set only on the paths that build an item; the duplicate path
                    // returns before it.
                    var deviceVariant = ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant.FirstOrDefault();
                    if (deviceVariant != null)
                        firstVar = deviceVariant.productId;
                    var fileData = new AP_Tool.ObjectModels.APIODD.IODDItem(ioDevice.ProfileBody.DeviceIdentity.vendorId, ioDevice.ProfileBody.DeviceIdentity.deviceId,
                        System.IO.Path.GetFileName(ioddFilePath), ioDevice.DocumentInfo.releaseDate, ioDevice.DocumentInfo.version, ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceSymbol, 
                                                            ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceIcon,
                                                            ioDevice.ProfileBody.DeviceIdentity.VendorLogo.name,
                                                            null,
                                                            foldername.TrimEnd(Path.DirectorySeparatorChar),
                                                            ioDevice.ProfileBody.DeviceIdentity.vendorName,
                                                            firstVar, AP_Tool.ObjectModels.APIODD.IODDVersion.IODD_1_0_1);
                    existingIODD.Add(fileData);
                    iODDItem = fileData;
                    System.IO.Directory.CreateDirectory(foldernamePath);
                    System.IO.File.Copy(ioddFilePath, System.IO.Path.Combine(foldernamePath, System.IO.Path.GetFileName(ioddFilePath)), true);
                    //copy reference files
                    System.IO.File.Copy(CombineWithinFolder(System.IO.Path.GetDirectoryName(ioddFilePath), ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceSymbol), CombineWithinFolder(foldernamePath, ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceSymbol), true);
                    System.IO.File.Copy(CombineWithinFolder(System.IO.Path.GetDirectoryName(ioddFilePath), ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceIcon), CombineWithinFolder(foldernamePath, ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceIcon), true);
                    System.IO.File.Copy(CombineWithinFolder(System.IO.Path.GetDirectoryName(ioddFilePath), ioDevice.ProfileBody.DeviceIdentity.VendorLogo.name), CombineWithinFolder(foldernamePath, ioDevice.ProfileBody.DeviceIdentity.VendorLogo.name), true);
                    // As in the 1.1 overload, AppendToFile gets a list holding only the new entry
                    // and runs after all required copies.
                    AP_Tool.ObjectModels.APIODD.IODDDBFile.AppendToFile(ioddDBPath, existingIODD, minorVersion);
                    return 0;
                }
                else
                    return 1;//iodd exists already
            }
            else
            {
                //wtite new file
                var existingIODD = new List<AP_Tool.ObjectModels.APIODD.IODDItem>();
                var deviceVariant = ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant.FirstOrDefault();
                if (deviceVariant != null)
                    firstVar = deviceVariant.productId;
                var fileData = new AP_Tool.ObjectModels.APIODD.IODDItem(ioDevice.ProfileBody.DeviceIdentity.vendorId, ioDevice.ProfileBody.DeviceIdentity.deviceId,
                    System.IO.Path.GetFileName(ioddFilePath), ioDevice.DocumentInfo.releaseDate, ioDevice.DocumentInfo.version, ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceSymbol, 
                                                            ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceIcon,
                                                            ioDevice.ProfileBody.DeviceIdentity.VendorLogo.name,
                                                            null,
                                                            foldername.TrimEnd(Path.DirectorySeparatorChar),
                                                            ioDevice.ProfileBody.DeviceIdentity.vendorName,
                                                            firstVar, AP_Tool.ObjectModels.APIODD.IODDVersion.IODD_1_0_1);
                existingIODD.Add(fileData);
                iODDItem = fileData;
                System.IO.Directory.CreateDirectory(foldernamePath);
                System.IO.File.Copy(ioddFilePath, System.IO.Path.Combine(foldernamePath, System.IO.Path.GetFileName(ioddFilePath)), true);
                //copy reference files
                System.IO.File.Copy(CombineWithinFolder(System.IO.Path.GetDirectoryName(ioddFilePath), ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceSymbol), CombineWithinFolder(foldernamePath, ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceSymbol), true);
                System.IO.File.Copy(CombineWithinFolder(System.IO.Path.GetDirectoryName(ioddFilePath), ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceIcon), CombineWithinFolder(foldernamePath, ioDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant[0].deviceIcon), true);
                System.IO.File.Copy(CombineWithinFolder(System.IO.Path.GetDirectoryName(ioddFilePath), ioDevice.ProfileBody.DeviceIdentity.VendorLogo.name), CombineWithinFolder(foldernamePath, ioDevice.ProfileBody.DeviceIdentity.VendorLogo.name), true);
                // With no connection-symbol step here, writing the index is the last action of a
                // first import.
                AP_Tool.ObjectModels.APIODD.IODDDBFile.WriteNewFile(ioddDBPath, existingIODD, minorVersion);
                return 0;
            }
        }


        /// <summary>
        /// Library root under the roaming application-data folder, ending in a separator:
        /// ApplicationData\AP_Tool\IODDs\. The parse methods place the index iodd_db.apiodd here,
        /// and AddToDataBase creates each device folder beside it.
        /// </summary>
        public static string GetIODDDBDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), $"AP_Tool\\IODDs\\");
        }


        /// <summary>
        /// Joins a relative name to a folder and guarantees the result stays inside that folder.
        /// The base becomes an absolute path with a trailing separator, so a sibling such as
        /// D:\lib\IODDs2 cannot pass as inside D:\lib\IODDs. GetFullPath resolves ".." segments
        /// before the prefix test, which ignores case. Example: base D:\lib with "..\x.png"
        /// resolves to D:\x.png and throws UnauthorizedAccessException. A null or empty base means
        /// the current directory, and a null relativePath makes Path.Combine throw.
        /// </summary>
        private static string CombineWithinFolder(string? baseFolder, string relativePath)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar))
                baseFull += Path.DirectorySeparatorChar;
            // A rooted relativePath replaces the base in Path.Combine, so it passes only if it
            // already lies inside the base.
            string fullPath = Path.GetFullPath(Path.Combine(baseFull, relativePath));
            if (!fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException($"Path '{relativePath}' is outside of folder '{baseFull}'.");
            return fullPath;
        }


        /// <summary>
        /// Builds the standard parameter for V_SystemCommand or V_OffsetTime and narrows its
        /// SingleValues to the entries listed under the device's StdVariableRef. It returns null
        /// when the reference lists no items, and the callers shown then use the full standard
        /// parameter. An inline single value becomes a new entry named from the device texts. A
        /// reference to a standard value copies the matching standard entry, or yields "Unknown
        /// Paramater". Ranges and other item types are only logged. Example: standard values 1, 2
        /// and 3 with device references to 1 and 3 leave two entries.
        /// </summary>
        public static AP_Tool.ObjectModels.IOLParameter GetAdaptedSystemCommandOffsetTimeParameter(IODD_Parser.IODD_Common.StdVariableRefT item, AP_Tool.ObjectModels.IOLDevice iol_device, ExternalTextCollectionT external_text_collection, string? unit_code, AccessRightsT access_rights, byte record_sub_index, ButtonT button)
        {
            AP_Tool.ObjectModels.IOLParameter? iol_par = null;
            // The cast to StdDataItemRefT exposes the reference's item list. An empty list returns
            // early, the same as a null one.
            if (((StdDataItemRefT)item).Items == null || ((StdDataItemRefT)item).Items.Count() == 0)
                return iol_par;

            // The full parameter is built first because its SimpleDataType and standard
            // SingleValues drive the conversions and matches below.
            iol_par = new ObjectModels.IOLParameter(iol_device, item, IODD_Parser.IODD_Parser.GetIODDStandardDefinitions().VariableCollection, IODD_Parser.IODD_Parser.GetIODDStandardDefinitions().DatatypeCollection, IODD_Parser.IODD_Parser.GetIODDStandardDefinitions().ExternalTextCollection, external_text_collection, unit_code, access_rights, record_sub_index, button, null);

            List<IOLinkSingleValueDataTypeT> tmp_IOLinkSingleValueDataTypeT = new List<IOLinkSingleValueDataTypeT>();
            IOLinkSimpleDataTypeE mgd_type = iol_par.SimpleDataType;
            foreach (var item_tmp in ((StdDataItemRefT)item).Items)
            {
                var tmpItemType = item_tmp.GetType();
                bool tmpItemValueBool = false;
                UInt64 tmpItemValueUIntegerT = 0;
                Int64 tmpItemValueIntegerT = 0;
                float tmpItemValueFloat32T = 0;
                string tmpItemValueStringT = "";
                // Dispatch uses the simple name of the runtime type, so any class with another
                // name reaches the default branch and is only logged.
                switch (tmpItemType.Name)
                {
                    case "StdDataItemRefTSingleValue":
                        StdDataItemRefTSingleValue iodd_single_value = item_tmp as StdDataItemRefTSingleValue;
                        // Inline values are named from the device's text collection, and an
                        // unknown text ID becomes the label itself. Name is dereferenced directly,
                        // so each inline value needs a Name.
                        var value_name = GetTextNameFromId(iodd_single_value.Name.textId, external_text_collection);
                        switch (mgd_type)
                        {
                            case IOLinkSimpleDataTypeE.BooleanT:
                                // Convert.To* turns the IODD value into the CLR type that matches
                                // mgd_type, so entries from both item kinds share one value type
                                // per parameter.
                                tmpItemValueBool = Convert.ToBoolean(iodd_single_value.value);
                                tmp_IOLinkSingleValueDataTypeT.Add(new IOLinkSingleValueDataTypeT(value_name, mgd_type, tmpItemValueBool));
                                break;
                            case IOLinkSimpleDataTypeE.UIntegerT:
                                tmpItemValueUIntegerT = Convert.ToUInt64(iodd_single_value.value);
                                tmp_IOLinkSingleValueDataTypeT.Add(new IOLinkSingleValueDataTypeT(value_name, mgd_type, tmpItemValueUIntegerT));
                                break;
                            case IOLinkSimpleDataTypeE.IntegerT:
                                tmpItemValueIntegerT = Convert.ToInt64(iodd_single_value.value);
                                tmp_IOLinkSingleValueDataTypeT.Add(new IOLinkSingleValueDataTypeT(value_name, mgd_type, tmpItemValueIntegerT));
                                break;
                            case IOLinkSimpleDataTypeE.Float32T:
                                tmpItemValueFloat32T = Convert.ToSingle(iodd_single_value.value);
                                tmp_IOLinkSingleValueDataTypeT.Add(new IOLinkSingleValueDataTypeT(value_name, mgd_type, tmpItemValueFloat32T));
                                break;
                            case IOLinkSimpleDataTypeE.StringT:
                                tmpItemValueStringT = Convert.ToString(iodd_single_value.value);
                                tmp_IOLinkSingleValueDataTypeT.Add(new IOLinkSingleValueDataTypeT(value_name, mgd_type, tmpItemValueStringT));
                                break;
                            case IOLinkSimpleDataTypeE.OctectStringT:
                                tmpItemValueStringT = Convert.ToString(iodd_single_value.value);
                                tmp_IOLinkSingleValueDataTypeT.Add(new IOLinkSingleValueDataTypeT(value_name, mgd_type, tmpItemValueStringT));
                                break;
                            case IOLinkSimpleDataTypeE.TimeT:
                                iol_device?.APModuleRef?.CreateLogEntry(LogLevel.Warning, $"Unknown data type for IO-Link Parameter handling {mgd_type.ToString()}");
                                break;
                            case IOLinkSimpleDataTypeE.TimeSpanT:
                                iol_device?.APModuleRef?.CreateLogEntry(LogLevel.Warning, $"Unknown data type for IO-Link Parameter handling {mgd_type.ToString()}");
                                break;
                            case IOLinkSimpleDataTypeE.Unknown:
                                iol_device?.APModuleRef?.CreateLogEntry(LogLevel.Warning, $"Unknown data type for IO-Link Parameter handling {mgd_type.ToString()}");
                                break;
                        }
                        break;
                    case "StdSingleValueRefT":
                        StdSingleValueRefT iodd_single_value_ref = item_tmp as StdSingleValueRefT;
                        IOLinkSingleValueDataTypeT tmp_single_value = null;
                        switch (mgd_type)
                        {
                            case IOLinkSimpleDataTypeE.BooleanT:
                                tmpItemValueBool = Convert.ToBoolean(iodd_single_value_ref.value);
                                // The (bool) unbox requires every standard value to be boxed as
                                // bool. The same holds for UInt64, Int64, float and string in the
                                // branches below, where a value of another type throws
                                // InvalidCastException.
                                tmp_single_value = iol_par.SingleValues.FirstOrDefault(e => (bool)e.Value == tmpItemValueBool);
                                if (tmp_single_value != null)
                                    tmp_IOLinkSingleValueDataTypeT.Add(new IOLinkSingleValueDataTypeT(tmp_single_value.Name, tmp_single_value.SimpleDataType, tmp_single_value.Value));
                                else
                                    tmp_IOLinkSingleValueDataTypeT.Add(new IOLinkSingleValueDataTypeT("Unknown Paramater", mgd_type, tmpItemValueBool));
                                break;
                            case IOLinkSimpleDataTypeE.UIntegerT:
                                tmpItemValueUIntegerT = Convert.ToUInt64(iodd_single_value_ref.value);
                                tmp_single_value = iol_par.SingleValues.FirstOrDefault(e => (UInt64)e.Value == tmpItemValueUIntegerT);
                                if (tmp_single_value != null)
                                    tmp_IOLinkSingleValueDataTypeT.Add(new IOLinkSingleValueDataTypeT(tmp_single_value.Name, tmp_single_value.SimpleDataType, tmp_single_value.Value));
                                else
                                    tmp_IOLinkSingleValueDataTypeT.Add(new IOLinkSingleValueDataTypeT("Unknown Paramater", mgd_type, tmpItemValueUIntegerT));
                                break;
                            case IOLinkSimpleDataTypeE.IntegerT:
                                tmpItemValueIntegerT = Convert.ToInt64(iodd_single_value_ref.value);
                                tmp_single_value = iol_par.SingleValues.FirstOrDefault(e => (Int64)e.Value == tmpItemValueIntegerT);
                                if (tmp_single_value != null)
                                    tmp_IOLinkSingleValueDataTypeT.Add(new IOLinkSingleValueDataTypeT(tmp_single_value.Name, tmp_single_value.SimpleDataType, tmp_single_value.Value));
                                else
                                    tmp_IOLinkSingleValueDataTypeT.Add(new IOLinkSingleValueDataTypeT("Unknown Paramater", mgd_type, tmpItemValueIntegerT));
                                break;
                            case IOLinkSimpleDataTypeE.Float32T:
                                tmpItemValueFloat32T = Convert.ToSingle(iodd_single_value_ref.value);
                                // Floats are matched with exact equality, so a standard value must
                                // have the same bits as the converted reference value.
                                tmp_single_value = iol_par.SingleValues.FirstOrDefault(e => (float)e.Value == tmpItemValueFloat32T);
                                if (tmp_single_value != null)
                                    tmp_IOLinkSingleValueDataTypeT.Add(new IOLinkSingleValueDataTypeT(tmp_single_value.Name, tmp_single_value.SimpleDataType, tmp_single_value.Value));
                                else
                                    tmp_IOLinkSingleValueDataTypeT.Add(new IOLinkSingleValueDataTypeT("Unknown Paramater", mgd_type, tmpItemValueFloat32T));
                                break;
                            case IOLinkSimpleDataTypeE.StringT:
                                tmpItemValueStringT = Convert.ToString(iodd_single_value_ref.value);
                                tmp_single_value = iol_par.SingleValues.FirstOrDefault(e => (string)e.Value == tmpItemValueStringT);
                                if (tmp_single_value != null)
                                    tmp_IOLinkSingleValueDataTypeT.Add(new IOLinkSingleValueDataTypeT(tmp_single_value.Name, tmp_single_value.SimpleDataType, tmp_single_value.Value));
                                else
                                    tmp_IOLinkSingleValueDataTypeT.Add(new IOLinkSingleValueDataTypeT("Unknown Paramater", mgd_type, tmpItemValueStringT));
                                break;
                            case IOLinkSimpleDataTypeE.OctectStringT:
                                tmpItemValueStringT = Convert.ToString(iodd_single_value_ref.value);
                                tmp_single_value = iol_par.SingleValues.FirstOrDefault(e => (string)e.Value == tmpItemValueStringT);
                                if (tmp_single_value != null)
                                    tmp_IOLinkSingleValueDataTypeT.Add(new IOLinkSingleValueDataTypeT(tmp_single_value.Name, tmp_single_value.SimpleDataType, tmp_single_value.Value));
                                else
                                    tmp_IOLinkSingleValueDataTypeT.Add(new IOLinkSingleValueDataTypeT("Unknown Paramater", mgd_type, tmpItemValueStringT));
                                break;
                            case IOLinkSimpleDataTypeE.TimeT:
                                iol_device?.APModuleRef?.CreateLogEntry(LogLevel.Warning, $"Unknown data type for IO-Link Parameter handling {mgd_type.ToString()}");
                                break;
                            case IOLinkSimpleDataTypeE.TimeSpanT:
                                iol_device?.APModuleRef?.CreateLogEntry(LogLevel.Warning, $"Unknown data type for IO-Link Parameter handling {mgd_type.ToString()}");
                                break;
                            case IOLinkSimpleDataTypeE.Unknown:
                                iol_device?.APModuleRef?.CreateLogEntry(LogLevel.Warning, $"Unknown data type for IO-Link Parameter handling {mgd_type.ToString()}");
                                break;
                        }
                        break;
                    case "StdDataItemRefTValueRange":
                        // Value ranges are not turned into SingleValues; they leave only a log
                        // line.
                        iol_device?.APModuleRef?.CreateLogEntry(LogLevel.Warning, $"Unknown data type for IO-Link Parameter handling {tmpItemType.Name}");
                        break;
                    default:
                        iol_device?.APModuleRef?.CreateLogEntry(LogLevel.Warning, $"Unknown data type for IO-Link Parameter handling {tmpItemType.Name}");
                        break;
                }
            }
            // The standard SingleValues are replaced as a whole, so values the device does not
            // list disappear from the parameter. If no item converted, the list is empty rather
            // than null.
            iol_par.SingleValues = new System.Collections.ObjectModel.ObservableCollection<IOLinkSingleValueDataTypeT>(tmp_IOLinkSingleValueDataTypeT);
            return iol_par;
        }


        /// <summary>
        /// Returns the first StdVariableRef with the given id, or null. The StdVariableRef list
        /// itself must be non-null, since Where throws ArgumentNullException on a null source.
        /// ioDevice is taken by ref but only read.
        /// </summary>
        public static IODD_Parser.IODD_Common.StdVariableRefT GetStdVariableRefFromId(string var_id, ref IODD_Parser.IODD1_1.IODevice ioDevice)
        {
            return ioDevice.ProfileBody.DeviceFunction.VariableCollection.StdVariableRef.Where(e => e.id == var_id).FirstOrDefault();
        }


        /// <summary>
        /// Same lookup over the device-specific Variable list: the first match or null, with the
        /// same non-null requirement on the list.
        /// </summary>
        public static IODD_Parser.IODD_Common.VariableCollectionTVariable GetVariableFromId(string var_id, ref IODD_Parser.IODD1_1.IODevice ioDevice)
        {
            return ioDevice.ProfileBody.DeviceFunction.VariableCollection.Variable.Where(e => e.id == var_id).FirstOrDefault();
        }

    }

}
