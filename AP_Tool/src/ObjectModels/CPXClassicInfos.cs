/*
 * Serializable, bindable record of a bitmap name, an order text, a code and a subcode, where every
 * setter raises a change notification under its own property name.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Xml.Serialization;
using System.Windows;

namespace AP_Tool.ObjectModels
{
    [Serializable]
    public class CPXClassicInfos : ObservableObject
    {
        private int _subcode = 0;
        private int _code = 0;
        private string _bitmap = "";
        private string _ordertext = "";

        /// <summary>
        /// The only constructor needs all four values and assigns them through the properties. The
        /// field initializers of zero and empty string are overwritten at once, and no property
        /// depends on another, so the order of the assignments does not matter.
        /// </summary>
        public CPXClassicInfos(string bitmap, string ordertext, int code, int subcode)
        {
            Bitmap = bitmap;
            OrderText = ordertext;
            Code = code;
            Subcode = subcode;
        }

        public string Bitmap
        {
            get
            {
                return _bitmap;
            }
            set
            {
                _bitmap = value;
                OnPropertyChanged("Bitmap");
            }
        }

        public string OrderText
        {
            get
            {
                return _ordertext;
            }
            set
            {
                _ordertext = value;
                OnPropertyChanged("OrderText");
            }
        }

        public int Subcode
        {
            get
            {
                return _subcode;
            }
            set
            {
                _subcode = value;
                OnPropertyChanged("Subcode");
            }
        }

        public int Code
        {
            get
            {
                return _code;
            }
            set
            {
                _code = value;
                OnPropertyChanged("Code");
            }
        }
    }
}
