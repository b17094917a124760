using AP_Tool.Helper;
using CommunityToolkit.Mvvm.Input;
using Json_Handling;
using Json_Handling.APDD_Basic;
using System;
using System.ComponentModel;
using System.Security.Cryptography;

namespace AP_Tool.ObjectModels
{
    public partial class APModule : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        #region DebounceTimeEnum
        /// <summary>
        /// Enum for debounce time
        /// </summary>
        public enum DebounceTimeEnum : byte
        {
            /// <summary>
            /// 100 us
            /// </summary>
            [Description("100 us")]
            _100us,
            /// <summary>
            /// 1ms
            /// </summary>
            [Description("1 ms")]
            _1ms,
            /// <summary>
            /// 3ms
            /// </summary>
            [Description("3 ms")]
            _3ms,
            /// <summary>
            /// 20ms
            /// </summary>
            [Description("20 ms")]
            _20ms
        }
        #endregion
    }
}
