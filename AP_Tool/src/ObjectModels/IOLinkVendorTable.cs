/*
 * Holds the IO-Link vendor list parsed from semicolon-separated text and looks vendors up by
 * numeric ID. ParseVendorList must run first; until then the list is null and FindByID returns
 * null. Each parse call replaces the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AP_Tool.ObjectModels
{
    /// <summary>
    /// Class to store the IO-Link vendor list, with a content get from IO-Link consortium website
    /// This class is written on 19-07-2024, and the list from URL https://io-link.com/share/Downloads/IO-Link-Masters/IoddMasterVendorlist.txt
    /// Updated on 18-12-2024, list from url: https://io-link.com/share/Downloads/IO-Link-Masters_IODD-StandardisedMasterCombinations/IoddMasterVendorlist.txt
    /// </summary>
    public class IOLinkVendorTable
    {
        List<IOLinkVendor> vendor_list;
        public IOLinkVendorTable() { }

        public int ParseVendorList(string content)
        {
            ushort vendor_id = 0;
            this.vendor_list = new();

            // Lines split on LF or CRLF, with blank lines dropped. A line is kept only when it has
            // at least three fields and the first parses as a 16-bit number, so a header line or
            // an ID above 65535 is skipped; e.g. "12;Name;Web" gives ID 12. Fields past the third
            // are ignored.
            var stringSplit = content.Split(new string[] { "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in stringSplit) 
            {
                var labels = item.Split(';');
                if (labels != null && labels.Length >= 3 
                    && ushort.TryParse(labels[0], out vendor_id))
                {
                    vendor_list.Add(new IOLinkVendor(vendor_id, labels[1], labels[2]));
                }
            }
            // The count of vendors kept, not of lines read.
            return vendor_list.Count;
        }

        public IOLinkVendor? FindByID(ushort vendor_id)
        {
            if (vendor_list == null) 
            {
                return null;
            }
            try
            {
                // With duplicate IDs the first one in file order wins; no match gives null.
                return vendor_list.Where(item => item.VendorID.Equals(vendor_id)).FirstOrDefault();
            }
            catch
            {
                return null;
            }
        }
    }

    public class IOLinkVendor
    {
        public IOLinkVendor()
        { 
            this.VendorID = 0;
            this.CompanyName = "";
            this.WebAddress = "";
        }
        public IOLinkVendor(ushort id, string comp_name, string web_address)
        {
            this.VendorID = id;
            this.CompanyName = comp_name;
            this.WebAddress = web_address;
        }
        public ushort VendorID { get; set; }
        public string CompanyName { get; set; }
        public string WebAddress { get; set; }
    }
}
