/*
 * Reads and writes the binary index of IODD files, one IODDItem per entry. A file begins with the
 * six characters APIODD and a format version byte, 1 or 2, followed by entries that each start
 * with a four-byte marker and a 16-bit entry length. WriteNewFile creates or empties a file and
 * writes the header and entries; AppendToFile adds entries only, so it needs the version already
 * in the header. ParseIODDDB checks the header, lets TLVParser split the rest into entries and
 * hands each payload to IODDItemParser.Parse, which decodes the fixed layout of version 1 or the
 * tagged fields of version 2.
 */
using AP_Tool.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Text;

namespace AP_Tool.ObjectModels.APIODD
{
    public static class IODDDBFile
    {
        /// <summary>
        /// Both paths are static readonly, so they are computed once, when the class is first used,
        /// and keep that value afterwards.
        /// </summary>
        public static readonly string IODDDBFilePath = Path.Combine(IOLinkHelpers.GetIODDDBDirectory(), "iodd_db.apiodd");
        public static readonly string IODDDBFolderPath = IOLinkHelpers.GetIODDDBDirectory();
        /// <summary>
        /// FileMode.Create makes a new file or empties an existing one. The entries are encoded in
        /// memory and written in one call after the header. A version other than 1 or 2 leaves the
        /// file empty, without even a header.
        /// </summary>
        public static void WriteNewFile(string path, List<IODDItem> items, byte version)
        {
            // File stream to be written
            FileStream fs = File.Open(path, FileMode.Create);
            // each items in a list of byte
            List<byte> content_byte = new();

            // Write Header and version
            if (version == 1)
            {
                // Seven bytes: the six characters that ParseIODDDB compares against, then the
                // version byte it reads back from offset 6.
                fs.Write(new byte[] { (byte)'A'
                , (byte)'P', (byte)'I', (byte)'O', (byte)'D', (byte)'D', version}, 0, 7);
                foreach (IODDItem item in items)
                {
                    // Entry should have IODD header, item length on the header, vendor ID, device ID, release date, version
                    // then followed by file name
                    // Entry length
                    ushort item_length = (ushort)(item.FileName.Length + 17 + item.Version.Length);
                    content_byte.AddRange(new byte[] { 0x49, 0x4F, 0x44, 0x44 });
                    // The length counts everything after the length field. 17 is the fixed part: 2
                    // bytes vendor ID, 4 bytes device ID, 10 bytes date and 1 version-length byte.
                    // E.g. Version "1.0" and FileName "a.xml" give 17 + 3 + 5 = 25.
                    content_byte.AddRange(BitConverter.GetBytes(item_length));
                    // BitConverter writes VendorId as 2 bytes and DeviceId as 4 bytes in the
                    // host's byte order; IODDItemParser reads them back with BitConverter at
                    // offsets 0 and 2.
                    content_byte.AddRange(BitConverter.GetBytes(item.VendorId));
                    content_byte.AddRange(BitConverter.GetBytes(item.DeviceId));
                    // The date always takes 10 bytes in the yyyy-MM-dd pattern, which the reader
                    // parses with ParseExact from offset 6.
                    content_byte.AddRange(Encoding.UTF8.GetBytes(item.ReleaseDate.ToString("yyyy-MM-dd")));
                    // The file name has no length of its own and runs to the end of the entry, so
                    // this byte alone tells the reader where the version text stops.
                    content_byte.AddRange(new byte[] {(byte)item.Version.Length});
                    content_byte.AddRange(Encoding.UTF8.GetBytes(item.Version));
                    content_byte.AddRange(Encoding.UTF8.GetBytes(item.FileName));
                }
            }
            else if (version == 2)
            {
                // Write Header and version
                fs.Write(
                new byte[] { (byte)'A'
                , (byte)'P', (byte)'I', (byte)'O', (byte)'D', (byte)'D', 2 }, 0, 7);
                // Version 2 stores every field as a tagged TLV. A null optional name is written here
                // as an empty field, which reads back as an empty name; AppendToFile leaves it out.
                foreach (IODDItem item in items)
                {
                    // The fields are gathered first so that their total size is known and can be
                    // written as the entry length ahead of them.
                    List<byte> item_bytes = new();
                    // Each field is a TLV built from a four-character tag, the value's byte count
                    // and the value bytes; the reader picks fields out by these tags.
                    TLV vendor_id = new("VEND", (ushort)BitConverter.GetBytes(item.VendorId).Length, BitConverter.GetBytes(item.VendorId));
                    TLV device_id = new("DEVI", (ushort)BitConverter.GetBytes(item.DeviceId).Length, BitConverter.GetBytes(item.DeviceId));
                    TLV version_id = new("VERS", (ushort)Encoding.UTF8.GetBytes(item.Version).Length, Encoding.UTF8.GetBytes(item.Version));
                    TLV release_date_id = new("RELE", (ushort)Encoding.UTF8.GetBytes(item.ReleaseDate.ToString("yyyy-MM-dd")).Length, Encoding.UTF8.GetBytes(item.ReleaseDate.ToString("yyyy-MM-dd")));
                    TLV folder_name_id = new("FOLD", (ushort)Encoding.UTF8.GetBytes(item.FolderName ?? "").Length, Encoding.UTF8.GetBytes(item.FolderName ?? ""));
                    TLV file_name_id = new("FILE", (ushort)Encoding.UTF8.GetBytes(item.FileName).Length, Encoding.UTF8.GetBytes(item.FileName));
                    TLV image_id = new("IMAG", (ushort)Encoding.UTF8.GetBytes(item.FileImageName ?? "").Length, Encoding.UTF8.GetBytes(item.FileImageName ?? ""));
                    TLV icon_id = new("ICON", (ushort)Encoding.UTF8.GetBytes(item.FileIconName ?? "").Length, Encoding.UTF8.GetBytes(item.FileIconName ?? ""));
                    TLV vendor_logo_id = new("LOGO", (ushort)Encoding.UTF8.GetBytes(item.FileVendorLogo ?? "").Length, Encoding.UTF8.GetBytes(item.FileVendorLogo ?? ""));
                    TLV connection_id = new("CONN", (ushort)Encoding.UTF8.GetBytes(item.FileConnector ?? "").Length, Encoding.UTF8.GetBytes(item.FileConnector ?? ""));
                    item_bytes.AddRange(vendor_id.ConvertToArray());
                    item_bytes.AddRange(device_id.ConvertToArray());
                    item_bytes.AddRange(version_id.ConvertToArray());
                    item_bytes.AddRange(release_date_id.ConvertToArray());
                    item_bytes.AddRange(folder_name_id.ConvertToArray());
                    item_bytes.AddRange(file_name_id.ConvertToArray());
                    item_bytes.AddRange(image_id.ConvertToArray());
                    item_bytes.AddRange(icon_id.ConvertToArray());
                    item_bytes.AddRange(vendor_logo_id.ConvertToArray());
                    item_bytes.AddRange(connection_id.ConvertToArray());

                    // Version 2 entry: the marker, the 2-byte count of the TLV bytes, then the
                    // TLVs. The ushort cast keeps only the low 16 bits, so the count is exact only
                    // up to 65535 bytes.
                    content_byte.AddRange(new byte[] { 0x49, 0x4F, 0x44, 0x44 });
                    content_byte.AddRange(BitConverter.GetBytes((ushort)item_bytes.Count));
                    content_byte.AddRange(item_bytes);
                }
            }
            // Write the content
            fs.Write(content_byte.ToArray(), 0, content_byte.Count);
            fs.Close();
        }

        /// <summary>
        /// FileMode.Append creates the file when it is missing and otherwise writes at its end. No
        /// header is written, so the file must already start with one, and the version passed must
        /// equal the header's, because ParseIODDDB decodes every entry with that single byte. A
        /// file first created here has no header, and ParseIODDDB returns no items for it. A
        /// version other than 1 or 2 writes nothing.
        /// </summary>
        public static void AppendToFile(string path, List<IODDItem> items, byte version)
        {
            // File stream to be written
            FileStream fs = File.Open(path, FileMode.Append);
            // each items in a list of byte
            List<byte> content_byte = new();

            if (version == 1)
            {
                // Byte for byte the same version 1 entry layout as in WriteNewFile.
                foreach (IODDItem item in items)
                {
                    // Entry should have IODD header, item length on the header, vendor ID, device ID, release date, version
                    // then followed by file name
                    // Entry length
                    ushort item_length =(ushort)(item.FileName.Length + 17 + item.Version.Length);
                    content_byte.AddRange(new byte[] { 0x49, 0x4F, 0x44, 0x44 });
                    content_byte.AddRange(BitConverter.GetBytes(item_length));
                    content_byte.AddRange(BitConverter.GetBytes(item.VendorId));
                    content_byte.AddRange(BitConverter.GetBytes(item.DeviceId));
                    content_byte.AddRange(Encoding.UTF8.GetBytes(item.ReleaseDate.ToString("yyyy-MM-dd")));
                    content_byte.AddRange(new byte[] { (byte)item.Version.Length });
                    content_byte.AddRange(Encoding.UTF8.GetBytes(item.Version));
                    content_byte.AddRange(Encoding.UTF8.GetBytes(item.FileName));
                }
            }
            else if (version == 2)
            {
                // A field left out here reads back as null, because IODDItemParser.Parse starts
                // from a default IODDItem and sets only the tags it finds. Vendor, device,
                // version, date and file name are always written.
                foreach (IODDItem item in items)
                {
                    List<byte> item_bytes = new();
                    TLV vendor_id = new("VEND", (ushort)BitConverter.GetBytes(item.VendorId).Length, BitConverter.GetBytes(item.VendorId));
                    item_bytes.AddRange(vendor_id.ConvertToArray());

                    TLV device_id = new("DEVI", (ushort)BitConverter.GetBytes(item.DeviceId).Length, BitConverter.GetBytes(item.DeviceId));
                    item_bytes.AddRange(device_id.ConvertToArray());

                    TLV version_id = new("VERS", (ushort)Encoding.UTF8.GetBytes(item.Version).Length, Encoding.UTF8.GetBytes(item.Version));
                    item_bytes.AddRange(version_id.ConvertToArray());

                    TLV release_date_id = new("RELE", (ushort)Encoding.UTF8.GetBytes(item.ReleaseDate.ToString("yyyy-MM-dd")).Length, Encoding.UTF8.GetBytes(item.ReleaseDate.ToString("yyyy-MM-dd")));
                    item_bytes.AddRange(release_date_id.ConvertToArray());

                    if (item.FolderName != null)
                    {
                        TLV folder_name_id = new("FOLD", (ushort)Encoding.UTF8.GetBytes(item.FolderName).Length, Encoding.UTF8.GetBytes(item.FolderName));
                        item_bytes.AddRange(folder_name_id.ConvertToArray());
                    }

                    TLV file_name_id = new("FILE", (ushort)Encoding.UTF8.GetBytes(item.FileName).Length, Encoding.UTF8.GetBytes(item.FileName));
                    item_bytes.AddRange(file_name_id.ConvertToArray());
                    
                    if (item.FileImageName != null)
                    {
                        TLV image_id = new("IMAG", (ushort)Encoding.UTF8.GetBytes(item.FileImageName).Length, Encoding.UTF8.GetBytes(item.FileImageName));
                        item_bytes.AddRange(image_id.ConvertToArray());
                    }

                    if (item.FileIconName != null)
                    {
                        TLV icon_id = new("ICON", (ushort)Encoding.UTF8.GetBytes(item.FileIconName).Length, Encoding.UTF8.GetBytes(item.FileIconName));
                        item_bytes.AddRange(icon_id.ConvertToArray());
                    }

                    if (item.FileVendorLogo != null)
                    {
                        TLV vendor_logo_id = new("LOGO", (ushort)Encoding.UTF8.GetBytes(item.FileVendorLogo).Length, Encoding.UTF8.GetBytes(item.FileVendorLogo));
                        item_bytes.AddRange(vendor_logo_id.ConvertToArray());
                    }

                    if (item.FileConnector != null)
                    {
                        TLV connection_id = new("CONN", (ushort)Encoding.UTF8.GetBytes(item.FileConnector).Length, Encoding.UTF8.GetBytes(item.FileConnector));
                        item_bytes.AddRange(connection_id.ConvertToArray());
                    }
                    

                    // The count is taken after the optional fields were added, so it matches the
                    // bytes that follow.
                    content_byte.AddRange(new byte[] { 0x49, 0x4F, 0x44, 0x44 });
                    content_byte.AddRange(BitConverter.GetBytes((ushort)item_bytes.Count));
                    content_byte.AddRange(item_bytes);
                }
            }
            // Write the content
            fs.Write(content_byte.ToArray(), 0, content_byte.Count);
            fs.Close();
        }

        /// <summary>
        /// The list stays empty and the version stays 0 when the first six bytes are not the header
        /// text. A valid file with no entries also gives an empty list, but with version 1 or 2.
        /// </summary>
        public static void ParseIODDDB(byte[] data, out List<IODDItem> iodd_items, out byte version)
        {
            List<TLV> results = new();
            version = 0;
            results = null;
            iodd_items = new();
            // Version is on the 7th byte,
            if (Encoding.UTF8.GetString(data.Take(6).ToArray()).Equals("APIODD"))  
            {
                // Entries start at offset 7, after the six header characters and the version byte;
                // TLVParser splits the remaining bytes, with the entry marker text in its keyword
                // list.
                version = data[6];
                uint offset = 7;
                uint data_length = (uint)(data.Length - 7);
                ushort type_length = 2;
                ushort length_length = 4;
                List<string> ignore_keyword = new() { "IODD" };
                TLVParser.ParseTLVArray(ref data, in offset, in data_length, in type_length, in length_length, in ignore_keyword, out results);
                // Every entry adds one item, even one that fails to decode; that item holds only
                // the fields set before the failure.
                foreach (TLV item in results)
                {
                    IODDItem temp;
                    IODDItemParser.Parse(item.Value, item.Length, out temp, version);
                    iodd_items.Add(temp);
                }
            }
        }
    }

    public static class IODDItemParser
    {
        /// <summary>
        /// Always produces an item. It starts from the struct's default values, and any exception
        /// during decoding is caught and dropped, leaving the fields set up to that point. A
        /// version other than 1 or 2 returns the default item, with null Version and FileName.
        /// </summary>
        public static void Parse(byte[] data, uint length, out IODDItem item, byte version) 
        {
            item = new IODDItem();
            try
            {
                if (version == 1)
                {
                    // An entry under 20 bytes is not decoded, so every field keeps its default.
                    if (length < 20)
                    {
                        return;
                    }
                    else
                    {
                        // Offsets mirror the version 1 writer: vendor ID at 0, device ID at 2,
                        // date at 6 to 15, version length at 16, version text from 17.
                        item.VendorId = BitConverter.ToUInt16(data, 0);
                        item.DeviceId = BitConverter.ToUInt32(data, 2);
                        string date = Encoding.UTF8.GetString(data, 6, 10);
                        item.ReleaseDate = DateTime.ParseExact(date, "yyyy-MM-dd", System.Globalization.CultureInfo.CurrentCulture);
                        item.Version = Encoding.UTF8.GetString(data, 17, data[16]);
                        
                        // The file name starts after the version text and ends at the declared
                        // length, clipped to the buffer. E.g. length 25 with data[16] = 3 reads 25
                        // - 20 = 5 bytes from offset 20.
                        item.FileName = Encoding.UTF8.GetString(data, (int)(17 + data[16]),
                            (int)Math.Min(length - (17 + data[16]), data.Length - (17 + data[16])));
                    }
                }
                else if (version == 2) 
                {
                    // A version 2 payload is itself a TLV sequence, parsed from offset 0 over the
                    // whole buffer with the ten tags the writers use.
                    List<TLV> results = new();
                    uint offset = 0;
                    uint total_length = (ushort)data.Length;
                    ushort type_length = 2;
                    ushort length_length = 4;
                    List<string> defined_keyword = new() { "VEND", "DEVI", "VERS", "RELE", "FOLD", "FILE", "IMAG", "ICON", "LOGO", "CONN" };
                    TLVParser.ParseTLVArray(ref data, in offset, in total_length, in type_length, in length_length, in defined_keyword, out results);

                    foreach (TLV element in results)
                    {
                        // Fields are matched by tag, not by position: their order does not matter,
                        // a missing tag leaves its property at the default, and a repeated tag
                        // overwrites the earlier value. VEND and DEVI read 2 and 4 bytes from the
                        // start of the value.
                        switch (element.Tag)
                        {
                            case "VEND":
                                item.VendorId = BitConverter.ToUInt16(element.Value, 0);
                                break;
                            case "DEVI":
                                item.DeviceId = BitConverter.ToUInt32(element.Value, 0);
                                break;
                            case "VERS":
                                item.Version = Encoding.UTF8.GetString(element.Value, 0, (int)element.Length);
                                break;
                            case "RELE":
                                string date_string = Encoding.UTF8.GetString(element.Value, 0, (int)element.Length);
                                // ParseExact throws on text outside the pattern; the outer catch
                                // then ends decoding, so fields after this one in the entry stay
                                // unset.
                                item.ReleaseDate = DateTime.ParseExact(date_string, "yyyy-MM-dd", System.Globalization.CultureInfo.CurrentCulture);
                                break;
                            case "FOLD":
                                item.FolderName = Encoding.UTF8.GetString(element.Value, 0, (int)element.Length);
                                break;
                            case "FILE":
                                item.FileName = Encoding.UTF8.GetString(element.Value, 0, (int)element.Length);
                                break;
                            case "IMAG":
                                item.FileImageName = Encoding.UTF8.GetString(element.Value, 0, (int)element.Length);
                                break;
                            case "ICON":
                                item.FileIconName = Encoding.UTF8.GetString(element.Value, 0, (int)element.Length);
                                break;
                            case "LOGO":
                                item.FileVendorLogo = Encoding.UTF8.GetString(element.Value, 0, (int)element.Length);
                                break;
                            case "CONN":
                                item.FileConnector = Encoding.UTF8.GetString(element.Value, 0, (int)element.Length);
                                break;
                            default:
                                // Tags outside the list are reported on the console and skipped.
                                Console.WriteLine("Unknown Tag for IODD Database: " + element.Tag);
                                break;
                        }
                    }
                }
            } 
            catch
            {

            }
        }
    }

    /// <summary>
    /// One index entry. Both writers read FileName and Version without null checks, so these must
    /// be set before writing. VendorName, DeviceName and IODDVersion belong to neither file format,
    /// so items from ParseIODDDB leave them at their defaults.
    /// </summary>
    public struct IODDItem
    {
        public ushort VendorId { get; set; }
        // Serial number: The unique ID of the device is based on actual serial number.
        // Design ID: Unique ID belong to a device revision.
        //            For some special devices, a device revision is used for multiple similar product. These will have one design ID.
        public uint DeviceId { get; set; }
        public DateTime ReleaseDate { get; set;}
        public string Version { get; set;}

        public string FileName { get; set;}
        public string? FileImageName { get; set; }
        public string? FileIconName { get; set;}
        public string? FileVendorLogo { get; set; }
        public string? FileConnector { get; set; }
        public string? FolderName { get; set; }
        public string? VendorName { get; set; }
        public string? DeviceName { get; set; }
        public IODDVersion IODDVersion { get; set; }

        /// <summary>
        /// Sets every property from its matching argument; the nullable names may be null.
        /// </summary>
        public IODDItem(ushort _vendor, uint _device, 
            string _filename, DateTime _release_date, string _version,
            string? _file_image, string? _file_icon, string? _file_vendor_logo, string? _file_connector,
            string? _folder,
            string? _vendor_name, string? _device_name, IODDVersion _iodd_version)
        {
            VendorId = _vendor;
            DeviceId = _device;
            FileName = _filename;
            Version = _version;
            ReleaseDate = _release_date;
            FileImageName = _file_image;
            FileIconName = _file_icon;
            FolderName = _folder;
            FileVendorLogo = _file_vendor_logo;
            FileConnector = _file_connector;
            VendorName = _vendor_name;
            DeviceName = _device_name;
            IODDVersion = _iodd_version;
        }
    }
}
