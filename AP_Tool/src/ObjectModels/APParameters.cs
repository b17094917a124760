/*
 * Builds a fixed table that pairs IOL variant codes with display texts. The table has two code
 * ranges, 8201 and 8205–8213, then 12300–12309, and each range repeats the same ten texts in the
 * same order. Each IOLVariants instance builds and owns its own list, and callers can change it
 * afterwards.
 */
using System.Collections.Generic;

namespace AP_Tool.ObjectModels
{
    public class IOLVariants
    {
        /// <summary>
        /// The order follows the Add calls, so a search by text such as "Variant 8" finds code 8201
        /// before 12300.
        /// </summary>
        public List<IOLVariant> IOLVariantList;
        public IOLVariants()
        {
            // A new list is built on every construction; nothing is shared between IOLVariants
            // instances.
            this.IOLVariantList = new List<IOLVariant>();
            IOLVariantList.Add(new IOLVariant(8201, "Variant 8"));
            IOLVariantList.Add(new IOLVariant(8205, "Variant 8 OE"));
            IOLVariantList.Add(new IOLVariant(8206, "Variant 2"));
            IOLVariantList.Add(new IOLVariant(8207, "Variant 2 OE"));
            IOLVariantList.Add(new IOLVariant(8208, "Variant 4"));
            IOLVariantList.Add(new IOLVariant(8209, "Variant 4 OE"));
            IOLVariantList.Add(new IOLVariant(8210, "Variant 16"));
            IOLVariantList.Add(new IOLVariant(8211, "Variant 16 OE"));
            IOLVariantList.Add(new IOLVariant(8212, "Variant 32"));
            IOLVariantList.Add(new IOLVariant(8213, "Variant 32 OE"));
            // The second range reuses the texts of the first, so Text is not a unique key and only
            // Value tells the entries apart.
            IOLVariantList.Add(new IOLVariant(12300, "Variant 8"));
            IOLVariantList.Add(new IOLVariant(12301, "Variant 8 OE"));
            IOLVariantList.Add(new IOLVariant(12302, "Variant 2"));
            IOLVariantList.Add(new IOLVariant(12303, "Variant 2 OE"));
            IOLVariantList.Add(new IOLVariant(12304, "Variant 4"));
            IOLVariantList.Add(new IOLVariant(12305, "Variant 4 OE"));
            IOLVariantList.Add(new IOLVariant(12306, "Variant 16"));
            IOLVariantList.Add(new IOLVariant(12307, "Variant 16 OE"));
            IOLVariantList.Add(new IOLVariant(12308, "Variant 32"));
            IOLVariantList.Add(new IOLVariant(12309, "Variant 32 OE"));
        }

    }

    /// <summary>
    /// A code/text pair. The text's backing field is public, so it can be changed either directly
    /// or through Text.
    /// </summary>
    public class IOLVariant
    {
        private uint _value;
        public string _text;
        public IOLVariant(uint val, string text)
        {
            this._value = val;
            this._text = text;
        }

        public uint Value { get => _value; set => _value = value; }
        public string Text { get => _text; set => _text = value; }
    }
}
