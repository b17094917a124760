using AP_Tool.Helper;
using CommunityToolkit.Mvvm.ComponentModel;


namespace AP_Tool.ViewModels
{
   public partial class APNetworkViewModel : ObservableObject
   {
      // Define locker object
      private static object _lock = new object();
      // Define multi thread file writer
      private static MultiThreadBinaryWriter writer = new MultiThreadBinaryWriter();
      // Option offset
      private static ushort optionOffset = 0;

      /// <summary>
      /// Starts process-data diagnostics for the current online session by passing its onlineToken
      /// to threadPDDiag.
      /// </summary>
      private void RunPDDiagnostics()
      {
         threadPDDiag(onlineToken);
      }
   }
}
