/*
 * Describes one block of I/O channels: its name, the channel list, a byte offset, a bit offset and
 * a direction. ForceAll is a master switch that walks every channel and drives all of its bool,
 * byte and word views fully on or fully off, so one change updates every bound value. Clone gives
 * a shallow copy.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Json_Handling.APDD_Basic;

namespace AP_Tool.ObjectModels
{
    public class IOData : ObservableObject, ICloneable
    {
        private ObservableCollection<Channel> _channels;
        private string channel_name;
        private ushort _offset = 0;
        private uint _bit_offset = 0;
        private ChannelsDirection _direction;
        private bool _force_all = false;

        public ObservableCollection<Channel> Channels
        {
            get
            {
                return _channels;
            }
            set
            {
                _channels = value;
                OnPropertyChanged("Channels");
            }
        }

        public string ChannelName
        {
            get
            {
                return channel_name;
            }
            set
            {
                channel_name = value;
                OnPropertyChanged("ChannelName");
            }
        }

        /// <summary>
        /// Offset, BitOffset and Direction raise no change notification, so bindings see new values
        /// only when they read the property again.
        /// </summary>
        public ushort Offset
        {
            get
            {
                return _offset;
            }
            set
            {
                _offset = value;
            }
        }

        public uint BitOffset
        {
            get
            {
                return _bit_offset;
            }
            set
            {
                _bit_offset = value;
            }
        }

        public ChannelsDirection Direction
        {
            get
            {
                return _direction;
            }
            set
            {
                _direction = value;
            }
        }

        /// <summary>
        /// Excluded from XML serialization, so a deserialized object starts with this switch off.
        /// </summary>
        [XmlIgnore]
        public bool ForceAll
        {
            get
            {
                return _force_all;
            }
            set
            {
                // Acts only on a real change. If single values were edited after forcing on,
                // setting true again rewrites nothing; the switch must go off and then on.
                if (!Equals(_force_all, value))
                {
                    _force_all = value;

                    if(Channels != null)
                    {
                        foreach (Channel c in Channels)
                        {
                            if(c.Bools != null)
                            {
                                foreach (BoolView b in c.Bools)
                                {
                                    // Each assignment also refreshes that view's label when it has
                                    // descriptions.
                                    b.BoolValue = value;
                                }
                            }
                            if (c.Bytes != null)
                            {
                                foreach (ByteView b in c.Bytes)
                                {
                                    if (value)
                                        b.ByteValue = 0xFF;
                                    else
                                        b.ByteValue = 0;
                                }
                            }
                            if (c.Words != null)
                            {
                                foreach (WordView b in c.Words)
                                {
                                    // 0xFFFF is the int 65535, which is too big for a short; the
                                    // unchecked cast keeps all sixteen bits set, giving -1.
                                    if (value)
                                        b.WordValue = unchecked((short)0xFFFF);
                                    else
                                        b.WordValue = 0;
                                }
                            }
                        }
                    }

                    OnPropertyChanged("ForceAll");
                }
            }
        }

        public object Clone()
        {
            // MemberwiseClone copies fields only, so the clone shares this Channels collection and
            // its channels, and forcing the clone changes the same views.
            return this.MemberwiseClone();
        }
    }
}
