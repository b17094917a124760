/*
 * Describes bit layouts for safety process data as lists of APSafetyIO field descriptors. Each
 * descriptor has a label, a starting bit offset, a bit width and an optional table that maps
 * values to texts. The constructor fills three lists: 40 one-bit input fields at offsets 0–39, 32
 * one-bit output fields at offsets 0–31, and four 4-bit input channel mode fields at offsets 32,
 * 36, 40 and 44. Reserved positions get "res." entries. Because of that, in the input and output
 * lists the index of each entry equals its bit offset.
 */
using System.Collections.Generic;
using System.Windows.Documents;


namespace AP_Tool.ObjectModels
{
    public class APSafetyIOMapping
    {
        /// <summary>
        /// One entry per bit, added in offset order, so APSafetyInputs[n] describes bit n for n
        /// from 0 to 39.
        /// </summary>
        public List<APSafetyIO> APSafetyInputs = new List<APSafetyIO>();
        public List<APSafetyIO> APSafetyOutputs = new List<APSafetyIO>();
        /// <summary>
        /// Holds the 4-bit mode fields, kept separate from the one-bit input entries.
        /// </summary>
        public List<APSafetyIO> APSafetyInputChannelsMode = new List<APSafetyIO>();
        

        public APSafetyIOMapping()
        {
            // Values are interleaved: offsets 0, 1 and 2 carry values 0, 2 and 4, offsets 4, 5 and
            // 6 carry values 1, 3 and 5, and offsets 3 and 7 are reserved. The qualifiers at 8–14
            // repeat this pattern.
            APSafetyInputs.Add(new APSafetyIO("Safe\nInput Value 0",0,1));
            APSafetyInputs.Add(new APSafetyIO("Safe\nInput Value 2",1,1));
            APSafetyInputs.Add(new APSafetyIO("Safe\nInput Value 4",2,1));
            APSafetyInputs.Add(new APSafetyIO("res.\n",3,1));
            APSafetyInputs.Add(new APSafetyIO("Safe\nInput Value 1",4,1));
            APSafetyInputs.Add(new APSafetyIO("Safe\nInput Value 3",5,1));
            APSafetyInputs.Add(new APSafetyIO("Safe\nInput Value 5",6,1));
            APSafetyInputs.Add(new APSafetyIO("res.\n",7,1));
            APSafetyInputs.Add(new APSafetyIO("Qualifier\nQ0",8,1));
            APSafetyInputs.Add(new APSafetyIO("Qualifier\nQ2",9,1));
            APSafetyInputs.Add(new APSafetyIO("Qualifier\nQ4",10,1));
            APSafetyInputs.Add(new APSafetyIO("res.\n",11,1));
            APSafetyInputs.Add(new APSafetyIO("Qualifier\nQ1",12,1));
            APSafetyInputs.Add(new APSafetyIO("Qualifier\nQ3",13,1));
            APSafetyInputs.Add(new APSafetyIO("Qualifier\nQ5",14,1));
            APSafetyInputs.Add(new APSafetyIO("res.\n",15,1));
            // Channels 0–2 of the P variant sit at offsets 16–18 and those of the M variant at
            // 20–22, each group of four ending with a reserved bit. The qualifiers at 24–30 follow
            // the same split.
            APSafetyInputs.Add(new APSafetyIO("Logical\nIs-Condition CH0_P",16,1));
            APSafetyInputs.Add(new APSafetyIO("Logical\nIs-Condition CH1_P",17,1));
            APSafetyInputs.Add(new APSafetyIO("Logical\nIs-Condition CH2_P",18,1));
            APSafetyInputs.Add(new APSafetyIO("res.\n",19,1));
            APSafetyInputs.Add(new APSafetyIO("Logical\nIs-Condition CH0_M",20,1));
            APSafetyInputs.Add(new APSafetyIO("Logical\nIs-Condition CH1_M",21,1));
            APSafetyInputs.Add(new APSafetyIO("Logical\nIs-Condition CH2_M",22,1));
            APSafetyInputs.Add(new APSafetyIO("res.\n",23,1));
            APSafetyInputs.Add(new APSafetyIO("Qualifier\nCH0_P",24,1));
            APSafetyInputs.Add(new APSafetyIO("Qualifier\nCH1_P",25,1));
            APSafetyInputs.Add(new APSafetyIO("Qualifier\nCH2_P",26,1));
            APSafetyInputs.Add(new APSafetyIO("res.\n",27,1));
            APSafetyInputs.Add(new APSafetyIO("Qualifier\nCH0_M",28,1));
            APSafetyInputs.Add(new APSafetyIO("Qualifier\nCH1_M",29,1));
            APSafetyInputs.Add(new APSafetyIO("Qualifier\nCH2_M",30,1));
            APSafetyInputs.Add(new APSafetyIO("res.\n",31,1));
            // Offsets 32 and 33 are single flags, and the reserved bits 34–39 pad the list to 40
            // entries, which is five bytes.
            APSafetyInputs.Add(new APSafetyIO("Modulequalifier\n",32,1));
            APSafetyInputs.Add(new APSafetyIO("Channelwise\nPassivation",33,1));
            APSafetyInputs.Add(new APSafetyIO("res.\n",34,1));
            APSafetyInputs.Add(new APSafetyIO("res.\n",35,1));
            APSafetyInputs.Add(new APSafetyIO("res.\n",36,1));
            APSafetyInputs.Add(new APSafetyIO("res.\n",37,1));
            APSafetyInputs.Add(new APSafetyIO("res.\n",38,1));
            APSafetyInputs.Add(new APSafetyIO("res.\n",39,1));

            // Bits 0–2 are the three outputs and bits 3–7 are reserved, which completes the first
            // byte.
            APSafetyOutputs.Add(new APSafetyIO("Output 0", 0, 1));
            APSafetyOutputs.Add(new APSafetyIO("Output 1", 1, 1));
            APSafetyOutputs.Add(new APSafetyIO("Output 2", 2, 1));
            APSafetyOutputs.Add(new APSafetyIO("res.", 3, 1));
            APSafetyOutputs.Add(new APSafetyIO("res.", 4, 1));
            APSafetyOutputs.Add(new APSafetyIO("res.", 5, 1));
            APSafetyOutputs.Add(new APSafetyIO("res.", 6, 1));
            APSafetyOutputs.Add(new APSafetyIO("res.", 7, 1));
            // A two-entry table maps the bit's false and true values to texts. Entries built
            // without a table pass null through the constructor's default, so readers of
            // ExtendedValueDescription must handle null.
            APSafetyOutputs.Add(new APSafetyIO("Channelwise\nPassivation", 8,1, new List<KeyValuePair<object, string>>() { new KeyValuePair<object, string>(false, "Modulewise Passivation"), new KeyValuePair<object, string> (true,"Channelwise Passivation") }));
            APSafetyOutputs.Add(new APSafetyIO("res.\n", 9, 1));
            APSafetyOutputs.Add(new APSafetyIO("Takeover\nParameter", 10,1, new List<KeyValuePair<object, string>>() { new KeyValuePair<object, string>(false, "Do not take over Parameter"), new KeyValuePair<object, string>(true, "Take over Parameter") } ));
            APSafetyOutputs.Add(new APSafetyIO("PAA Parameter\n", 11, 1, new List<KeyValuePair<object, string>>() { new KeyValuePair<object, string>(false, "reserved"), new KeyValuePair<object, string>(true, "PAA Parameter") } ));
            APSafetyOutputs.Add(new APSafetyIO("res.\n", 12, 1));
            APSafetyOutputs.Add(new APSafetyIO("res.\n", 13, 1));
            APSafetyOutputs.Add(new APSafetyIO("res.\n", 14, 1));
            APSafetyOutputs.Add(new APSafetyIO("Error acknowledgment\n(positive edge)", 15, 1));
            // Each of the three P-switching entries gets its own new list that holds the same two
            // texts.
            APSafetyOutputs.Add(new APSafetyIO("Output channel 0:\nP-switching", 16, 1, new List<KeyValuePair<object, string>>() { new KeyValuePair<object, string>(false, "P&M switching"), new KeyValuePair<object, string>(true, "P-switching") }));
            APSafetyOutputs.Add(new APSafetyIO("Output channel 1:\nP-switching", 17, 1, new List<KeyValuePair<object, string>>() { new KeyValuePair<object, string>(false, "P&M switching"), new KeyValuePair<object, string>(true, "P-switching") }));
            APSafetyOutputs.Add(new APSafetyIO("Output channel 2:\nP-switching", 18, 1, new List<KeyValuePair<object, string>>() { new KeyValuePair<object, string>(false, "P&M switching"), new KeyValuePair<object, string>(true, "P-switching") }));
            APSafetyOutputs.Add(new APSafetyIO("res.\n", 19, 1));        
            APSafetyOutputs.Add(new APSafetyIO("res.", 20, 1));
            APSafetyOutputs.Add(new APSafetyIO("res.", 21, 1));
            APSafetyOutputs.Add(new APSafetyIO("res.", 22, 1));
            APSafetyOutputs.Add(new APSafetyIO("res.", 23, 1));
            // The clock control bits use the same interleaving as the inputs: offsets 24–26 serve
            // inputs 0, 2 and 4, and offsets 28–30 serve inputs 1, 3 and 5.
            APSafetyOutputs.Add(new APSafetyIO("Mode 1oo1Transparent:\nControl clock T0 for I0", 24, 1));
            APSafetyOutputs.Add(new APSafetyIO("Mode 1oo1Transparent:\nControl clock T2 for I2", 25, 1));
            APSafetyOutputs.Add(new APSafetyIO("Mode 1oo1Transparent:\nControl clock T4 for I4", 26, 1));
            APSafetyOutputs.Add(new APSafetyIO("res.\n", 27, 1));
            APSafetyOutputs.Add(new APSafetyIO("Mode 1oo1Transparent:\nControl clock T1 for I1", 28, 1));
            APSafetyOutputs.Add(new APSafetyIO("Mode 1oo1Transparent:\nControl clock T3 for I3", 29, 1));
            APSafetyOutputs.Add(new APSafetyIO("Mode 1oo1Transparent:\nControl clock T5 for I5", 30, 1));
            APSafetyOutputs.Add(new APSafetyIO("res.\n", 31, 1));


            // Keys are boxed as byte. A lookup must compare with byte values, because a boxed byte
            // 1 is not Equal to a boxed int 1.
            List<KeyValuePair<object, string>> modeStrings = new()
            {
                new KeyValuePair<object, string>((byte)0, "ModeOff"),
                new KeyValuePair<object, string>((byte)1, "Mode1oo1Transparent"),
                new KeyValuePair<object, string>((byte)2, "Mode1oo1T"),
                new KeyValuePair<object, string>((byte)3, "Mode1oo1D"),
                new KeyValuePair<object, string>((byte)4, "Mode1oo2Static"),
                new KeyValuePair<object, string>((byte)5, "Mode1oo2T"),
                new KeyValuePair<object, string>((byte)6, "Mode1oo2TD"),
                new KeyValuePair<object, string>((byte)7, "Mode1oo4")
            };
            // Fills values 8–15 with "invalid" so that every value a 4-bit field can hold (0–15)
            // has a text, giving 16 entries in all.
            for (byte i = 8; i < 16; i++) {
                modeStrings.Add(new KeyValuePair<object, string>(i, "invalid"));
            }

            // All four mode entries share this one list instance, so a change made through any
            // entry's ExtendedValueDescription shows up in all four. With width 4, offsets 32, 36,
            // 40 and 44 cover bits 32–47.
            APSafetyInputChannelsMode.Add(new APSafetyIO("Mode Input Channel 0\n(Input 0 and 1)", 32,4, modeStrings));
            APSafetyInputChannelsMode.Add(new APSafetyIO("Mode Input Channel 1\n(Input 2 and 3)", 36,4, modeStrings));
            APSafetyInputChannelsMode.Add(new APSafetyIO("Mode Input Channel 2\n(Input 4 and 5)", 40,4, modeStrings));
            APSafetyInputChannelsMode.Add(new APSafetyIO("res.\n", 44, 4, modeStrings));

        }
    }

    /// <summary>
    /// A field descriptor: BitOffset is the first bit, BitCount is the width in bits, and
    /// ExtendedValueDescription is either a value-to-text table or null. No check is made that
    /// offsets or widths fit any particular data size.
    /// </summary>
    public class APSafetyIO
    {
        uint bitOffset;
        uint bitCount;
        string description;
        List<KeyValuePair<object, string>> extendedValueDescription;
        /// <summary>
        /// Stores the arguments as given and does not validate them. The table defaults to null and
        /// is kept by reference, not copied.
        /// </summary>
        public APSafetyIO(string _description, uint _bit_offset, uint _bit_count, List<KeyValuePair<object, string>> _extendedValueDescription = null)
        {
            this.BitOffset = _bit_offset;
            this.BitCount = _bit_count; ;
            this.Description = _description;
            this.ExtendedValueDescription = _extendedValueDescription;
        }

        public uint BitOffset { get => bitOffset; set => bitOffset = value; }
        public uint BitCount { get => bitCount; set => bitCount = value; }
        public string Description { get => description; set => description = value; }
        public List<KeyValuePair<object, string>> ExtendedValueDescription { get => extendedValueDescription; set => extendedValueDescription = value; }
    }
}
