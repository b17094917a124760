/*
 * Holds one boolean at a numbered position and keeps a text label in step with it for data
 * binding. AddDescription stores a copy of a key-to-label list and looks up the label whose key
 * equals the current value. Every later BoolValue assignment repeats that lookup, so the value and
 * its label change together, with notifications for both.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Linq;

namespace AP_Tool.ObjectModels
{
    public class BoolView : ObservableObject
    {
        private int _bool_pos;
        private bool _bool_value;
        /// <summary>
        /// Null until AddDescription runs, so values set in the constructors get no label lookup.
        /// </summary>
        private List<KeyValuePair<object, string>> descriptionPairs;
        private string valueDescription = "";

        public BoolView()
        {
            BoolPos = 0;
            BoolValue = false;
        }

        public BoolView(int boolpos, bool boolval)
        {
            BoolPos = boolpos;
            BoolValue = boolval;
        }

        public void AddDescription(List<KeyValuePair<object, string>> keyValueList)
        {
            descriptionPairs = new List<KeyValuePair<object, string>>(keyValueList);
            if (descriptionPairs != null)
            {
                try
                {
                    // Keys must be boxed bools: with pairs (true, "On") and (false, "Off") and a
                    // true value, the label becomes "On". When First finds no match, or the cast
                    // hits a non-bool key, both throw and the catch leaves an empty label.
                    ValueDescription = descriptionPairs.First(e => (bool)e.Key == _bool_value).Value;
                }
                catch
                {
                    ValueDescription = "";
                }
            }
        }

        public int BoolPos
        {
            get
            {
                return _bool_pos;
            }
            set
            {
                _bool_pos = value;
                OnPropertyChanged("BoolPos");
            }
        }

        public bool BoolValue
        {
            get
            {
                return _bool_value;
            }
            set
            {
                _bool_value = value;
                OnPropertyChanged("BoolValue");
                if (descriptionPairs != null)
                {
                    try
                    {
                        ValueDescription = descriptionPairs.First(e => (bool)e.Key == _bool_value).Value;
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
