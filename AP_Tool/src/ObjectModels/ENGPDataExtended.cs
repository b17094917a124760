/*
 * Wraps one byte with a flag that marks it as changed, and raises PropertyChanged whenever either
 * is set so that bound views refresh.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace AP_Tool.ObjectModels
{
    public partial class ENGPDataExtended:ObservableObject
    {
        private Byte _data;
        private bool _xchanged;
        public Byte Data
        {
            get { return _data; }
            set
            {
                this._data = value;
                this.OnPropertyChanged("Data");
            }
        }

        public bool xChanged
        {
            get { return _xchanged; }
            set
            {
                this._xchanged = value;
                this.OnPropertyChanged("xChanged");
            }
        }
        /// <summary>
        /// Assigns through the property setters, so building an instance also raises both change
        /// notifications.
        /// </summary>
        public ENGPDataExtended(Byte data_, bool x_changed_)
        {
            Data = data_;
            xChanged = x_changed_;
        }

    }
    class ENGPExtended
    {
    }
}
