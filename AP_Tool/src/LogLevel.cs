/*
 * Log severities numbered from Error at 1 to Debug at 4, with Unknown at 0.
 */
using AP_Tool.ViewModels;
using SLMP_Client;
using System.Windows.Threading;

namespace AP_Tool
{
    public enum LogLevel { Unknown = 0, Error = 1, Warning = 2, Info = 3, Debug = 4}
}
