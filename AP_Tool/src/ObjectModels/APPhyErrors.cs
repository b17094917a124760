/*
 * Four three-slot ushort counter arrays, zeroed on construction; APHealthAnalysis.Clone copies
 * index 0 to 2 of each.
 */
namespace AP_Tool.ObjectModels
{
    public class APPhyErrors
    {
        public APPhyErrors()
        {
            CRCErrors = new ushort[3];
            DecodeErrors = new ushort[3];
            ProtocolErrors = new ushort[3];
            InvalidApSlotCounter = new ushort[3];
        }
        public ushort[] CRCErrors { get; set; }
        public ushort[] DecodeErrors { get; set; }
        public ushort[] ProtocolErrors { get; set; }
        public ushort[] InvalidApSlotCounter { get; set; }
    }
}
