/*
 * Describes an IO-Link record for data binding: its total bit length, whether its subindices can
 * be accessed one at a time, and the items it contains. Each property raises a change
 * notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace AP_Tool.ObjectModels
{
    public class IOLRecord : ObservableObject
    {
        private ushort _bit_length;
        private bool _sub_index_access_supported;
        private ObservableCollection<IOLRecordItem> _record_items;

        /// <summary>
        /// Leaves RecordItems null; only the other constructor creates the empty collection.
        /// </summary>
        public IOLRecord()
        {

        }

        public IOLRecord(ushort bit_length, bool sub_index_access_supported)
        {
            this.BitLength = bit_length;
            this.SubIndexAccessSupported = sub_index_access_supported;
            this.RecordItems = new ObservableCollection<IOLRecordItem>();
        }

        public ushort BitLength
        {
            get => _bit_length;
            set
            {
                if (value.Equals(_bit_length)) return;

                _bit_length = value;
                OnPropertyChanged();
            }
        }

        public bool SubIndexAccessSupported
        {
            get => _sub_index_access_supported;
            set
            {
                if (value.Equals(_sub_index_access_supported)) return;

                _sub_index_access_supported = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<IOLRecordItem> RecordItems
        {
            get => _record_items;
            set
            {
                // ObservableCollection keeps reference equality, so assigning the same instance is
                // ignored, while a different collection with identical items still notifies. Edits
                // inside the collection raise the collection's own events, not this property's.
                if (value.Equals(_record_items)) return;
                
                _record_items = value;
                OnPropertyChanged();
            }
        }
	}
}
