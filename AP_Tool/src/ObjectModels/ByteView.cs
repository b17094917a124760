/*
 * Holds one byte at a numbered position together with a text label chosen from a key-to-label
 * list. Labels apply once AddDescription has copied the list; from then on each ByteValue
 * assignment looks the label up again and raises notifications for both the value and the label.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Linq;

namespace AP_Tool.ObjectModels
{
    public class ByteView : ObservableObject
    {
        private int _byte_pos;
        private byte _byte_value;
        private List<KeyValuePair<object, string>> descriptionPairs;
        private string valueDescription = "";

        public ByteView()
        {
            BytePos = 0;
            ByteValue = 0;
        }

        public ByteView(int bytepos, byte byteval)
        {
            BytePos = bytepos;
            ByteValue = byteval;
        }

        public void AddDescription(List<KeyValuePair<object, string>> keyValueList)
        {
            // Because the list is copied, later edits to the caller's list do not change which
            // labels are found.
            descriptionPairs = new List<KeyValuePair<object, string>>(keyValueList);
            if (descriptionPairs != null)
            {
                try
                {
                    // Unboxing needs keys stored as byte exactly: a key 1 boxed as byte matches
                    // value 1, but 1 boxed as int throws an invalid cast. The catch handles that
                    // the same way as a missing match and sets an empty label.
                    ValueDescription = descriptionPairs.First(e => (byte)e.Key == _byte_value).Value;
                }
                catch
                {
                    ValueDescription = "";
                }
            }
        }

        public int BytePos
        {
            get
            {
                return _byte_pos;
            }
            set
            {
                _byte_pos = value;
                OnPropertyChanged("BytePos");
            }
        }

        public byte ByteValue
        {
            get
            {
                return _byte_value;
            }
            set
            {
                _byte_value = value;
                OnPropertyChanged("ByteValue");
                if (descriptionPairs != null)
                {
                    try
                    {
                        ValueDescription = descriptionPairs.First(e => (byte)e.Key == _byte_value).Value;
                    }
                    catch
                    {
                        ValueDescription = "";
                    }
                }
            }
        }

        public string ValueDescription
        {
            get => valueDescription;
            set
            {
                valueDescription = value;
                OnPropertyChanged("ValueDescription");
            }
        }
    }
}
