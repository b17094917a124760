/*
 * Records one health error event: the AP index and port, the assessed error probability, the error
 * type, and when it happened as a TimeSpan. The parameterless constructor sets nothing, so each
 * property keeps its type's default until assigned.
 */
using System;
using AP_Tool.ObjectModels;
using AP_Tool.ViewModels;
using Json_Handling;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;
using static System.Decimal;

namespace AP_Tool.ObjectModels
{
    public class APHealthErrorOccured
    {
        public APHealthErrorOccured()
        {

        }
        public APHealthErrorOccured(ushort ap_index, APPort ap_port, APHealthPossibilityErrorType error_poss_type, TimeSpan time, APHealthErrorType error_type)
        {
            APIndex = ap_index;
            APPort = ap_port;
            ErrorType = error_type;
            ErrorPossibilityType = error_poss_type;
            Time = time;
        }

            public ushort APIndex { get; set; }

            public APPort APPort { get; set; }

            public APHealthPossibilityErrorType ErrorPossibilityType { get; set; }
            public APHealthErrorType ErrorType { get; set; }

            public TimeSpan Time { get; set; }
    }
}
