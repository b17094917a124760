/*
 * Bindable signed 16-bit value at a numbered position that raises a notification on each change;
 * unlike the bool and byte views, it has no label lookup.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AP_Tool.ObjectModels
{
    public class WordView : ObservableObject
    {
        private int _word_pos;
        private short _word_value;

        public WordView()
        {
            WordPos = 0;
            WordValue = 0;
        }

        public WordView(int wordpos, short wordval)
        {
            WordPos = wordpos;
            WordValue = wordval;
        }

        public int WordPos
        {
            get
            {
                return _word_pos;
            }
            set
            {
                _word_pos = value;
                OnPropertyChanged("WordPos");
            }
        }

        /// <summary>
        /// Signed, so a word with all bits set, as IOData's force-on writes, reads as -1.
        /// </summary>
        public short WordValue
        {
            get
            {
                return _word_value;
            }
            set
            {
                _word_value = (short)value;
                OnPropertyChanged("WordValue");
            }
        }
    }
}
