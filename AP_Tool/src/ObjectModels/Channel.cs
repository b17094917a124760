/*
 * Holds one channel's editable state for data binding: its name, width, bit offset, orientation,
 * and collections of bool, byte and word views, each paired with a currently selected item. Every
 * property setter stores the value and then raises PropertyChanged, except Direction, which only
 * stores its value. Bound views therefore refresh on every change except a change of Direction.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using Json_Handling.APDD_Basic;

namespace AP_Tool.ObjectModels
{
    public class Channel : ObservableObject
    {
        public string ChannelName
        {
            get => _channel_name;
            set
            {
                // The value is assigned without comparing it to the old one, so PropertyChanged
                // fires even when the same name is set again; the other notifying setters here
                // behave the same way.
                _channel_name = value;
                OnPropertyChanged(nameof(ChannelName));
            }
        }

        private string _channel_name;

        public int ChannelWidth
        {
            get => _channel_width;
            set
            {
                _channel_width = value;
                OnPropertyChanged(nameof(ChannelWidth));
            }
        }

        private int _channel_width;

        public uint BitOffset
        {
            get => bitOffset;
            set
            {
                bitOffset = value; OnPropertyChanged(nameof(BitOffset));
            }
        }

        private uint bitOffset;

        /// <summary>
        /// Setting this replaces the whole collection and notifies; adding or removing items is
        /// reported by the ObservableCollection's own CollectionChanged event instead.
        /// </summary>
        public ObservableCollection<BoolView> Bools
        {
            get => _bools;
            set
            {
                _bools = value;
                OnPropertyChanged(nameof(Bools));
            }
        }

        private ObservableCollection<BoolView> _bools;

        /// <summary>
        /// The selection is stored separately from Bools: the setter accepts null or any BoolView
        /// and does not check that it belongs to the collection.
        /// </summary>
        public BoolView SelectedBool
        {
            get => _selected_bool;
            set
            {
                _selected_bool = value;
                OnPropertyChanged(nameof(SelectedBool));
            }
        }

        private BoolView _selected_bool;

        public ObservableCollection<ByteView> Bytes
        {
            get => _bytes;
            set
            {
                _bytes = value;
                OnPropertyChanged(nameof(Bytes));
            }
        }

        private ObservableCollection<ByteView> _bytes;

        public ByteView SelectedByte
        {
            get => _selected_byte;
            set
            {
                _selected_byte = value;
                OnPropertyChanged(nameof(SelectedByte));
            }
        }

        private ByteView _selected_byte;

        public WordView SelectedWord
        {
            get => _selected_word;
            set
            {
                _selected_word = value;
                OnPropertyChanged(nameof(SelectedWord));
            }
        }

        private WordView _selected_word;

        /// <summary>
        /// Typed with the Windows Forms Orientation enum rather than a WPF type.
        /// </summary>
        public System.Windows.Forms.Orientation Orientation
        {
            get => _orientation;
            set
            {
                _orientation = value;
                OnPropertyChanged(nameof(Orientation));
            }
        }

        private System.Windows.Forms.Orientation _orientation;

        public ObservableCollection<WordView> Words
        {
            get => _words;
            set
            {
                _words = value;
                OnPropertyChanged(nameof(Words));
            }
        }

        private ObservableCollection<WordView> _words;

        /// <summary>
        /// This setter raises no PropertyChanged, so bindings keep showing the old direction until
        /// something else re-reads it.
        /// </summary>
        public ChannelsDirection Direction { get => _direction; set => _direction = value; }

        private ChannelsDirection _direction;
    }
}
