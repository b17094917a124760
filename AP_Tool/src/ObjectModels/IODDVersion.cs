/*
 * Two IODD description versions, IODD_1_1 at 0 and IODD_1_0_1 at 1.
 */
using AP_Tool.ViewModels;
using static System.Net.Mime.MediaTypeNames;
namespace AP_Tool.ObjectModels
{
    namespace APIODD
    {
        public enum IODDVersion
        {
            IODD_1_1,
            IODD_1_0_1,
        }
    }
}
