/*
 * Turns a one-byte cycle-time code into display text, and builds a list holding one wrapper object
 * per code from 0 to 191. Each IOLCycleTime keeps only its raw byte, and its Text is worked out
 * again on every read through ConvertByteToCycleTime.
 */
using System.Collections.Generic;

namespace AP_Tool.IOLink
{
    public static class IOLCycleTimes
    {

        public static List<IOLCycleTime> GetIOLCycleTimes()
        {
            List<IOLCycleTime> cycleTimes = new List<IOLCycleTime>();

            // 192 covers the three 64-code ranges that give a time; codes 192 to 255 (top bits 11)
            // are left out of the list.
            for (int i = 0; i < 192; i++)
            {
                cycleTimes.Add(new IOLCycleTime((byte)i));
            }

            return cycleTimes;


        }

        public static string ConvertByteToCycleTime(byte RawValue)
        {

            double value = 0.0;

            // Bits 0 to 5 give a multiplier from 0 to 63, and the top two bits pick the base and
            // step; for example, 0x45 gives range 1 and multiplier 5, so 6.4 + 0.4 × 5 = 8.4 ms.
            byte multiplier = (byte)(RawValue & 0x3F);
            switch (RawValue >> 6)
            {
                case 0x0:
                    if (multiplier == 0x0)
                        return ("FreeRunning");
                    else
                        value = 0.1 * multiplier;
                    // The "0.0" format uses the current culture's decimal separator, so the text
                    // can read 8,4 ms on some systems.
                    return (value.ToString("0.0") + " ms");
                case 0x1:
                    value = 6.4 + 0.4 * multiplier;
                    return (value.ToString("0.0") + " ms");
                case 0x2:
                    // For example, 0x80 gives 32 + 1.6 × 0 = 32.0 ms, and 0xBF gives 32 + 1.6 × 63
                    // = 132.8 ms.
                    value = 32 + 1.6 * multiplier;
                    return (value.ToString("0.0") + " ms");
                case 0x3:
                    return ("Reserved");
            }


            return "Undefined";
        }
    }





    public class IOLCycleTime
    {
        public IOLCycleTime() { }

        public IOLCycleTime(byte value)
        {
            this.RawValue = value;
        }

        private byte _raw_value = 0;
        public byte RawValue { get { return _raw_value; } set { _raw_value = value; } }


        public string Text
        {
            get
            {
                return IOLCycleTimes.ConvertByteToCycleTime(this.RawValue);
            }
        }




    }




}
