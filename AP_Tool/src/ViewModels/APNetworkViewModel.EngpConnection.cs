/*
 * Reads each AP module's configuration data over the ENGT channel, turns it into an APDD object
 * and caches it in tmp_apdds, keyed by module code and software revision. The method sets the wait
 * cursor, initializes ENGPClient, then loops over the modules. For each module it either reuses a
 * cached entry or reads the config file, decompresses it in process or with an external
 * executable, and parses the JSON text. It closes the channel and restores the cursor before
 * returning.
 */
using AP_Tool.ObjectModels;
using AP_Tool.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using Zallevia.CustomWindow;
using Zallevia.DialogService;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using TCI_Handling;
using Visibility = System.Windows.Visibility;

namespace AP_Tool.ViewModels
{
  public partial class APNetworkViewModel : ObservableObject
  {
    /// <summary>
    /// Returns false when cancelled before starting, when Init reports a nonzero code, or when a
    /// read comes back Aborted. Otherwise it returns true, even if some modules were skipped or
    /// cancellation stopped the loop early.
    /// </summary>
    private async Task<bool> Initialize_ENGP_connection_Async(List<APModule> apList, CancellationToken ct)
    {
      if (ct.IsCancellationRequested)
        return false;

      // The cursor is saved so that every return path can restore it.
      var prevCursor = Mouse.OverrideCursor;
      Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

      CreateLogEntry(LogLevel.Info, "Attempting to initalize ENGT channel..");

      string errorDescription = "";

      try
      {
        // errorDescription and certificationInfo are passed by ref and may be filled by Init. If
        // Init throws, the exception is caught and execution goes on to the module loop.
        if (ENGPClient.Init(DevMode, ref errorDescription, ENGTOption, ref this.certificationInfo) != 0)
        {
          this.CreateLogEntry(LogLevel.Warning, $"Failed to initialize ENGT connection.");
          Mouse.OverrideCursor = prevCursor;
          return false;
        }
      }
      catch { }

      CreateLogEntry(LogLevel.Info, "ENGT channel initialized.. Done.");

      foreach (var module in apList)
      {
        if (ct.IsCancellationRequested)
          break;

        try
        {
          APDD_t? apdd_t = null;
          Json_Handling.APDD? apdd = null;
          var apDD_Handler = new Json_Handling.APDD_Handler(false);
          try
          {
            // A cached entry with the same module code and software revision skips the read
            // entirely.
            apdd_t = tmp_apdds.Find(entry => entry != null && entry.ModuleCode == module.ModuleCode && entry.FWVersion == module.SWRevision);
          }
          catch { }

          if (apdd_t == null)
          {
            // This is the cache-miss path. The module's APIndex chooses the device, and the file
            // type is the CONFIG_DATA value cast to UInt16.
            ENGPv2_Handling.engt_response_async_t response_t = await ENGPClient.ReadAPFileAsync(module.APIndex, (UInt16) FileType_e.CONFIG_DATA, ct);

            if (response_t.return_value == (int)ENGPv2_Handling.err_codes_e.Aborted)
            {
              // The channel is closed here because this early return skips the Close at the end.
              // Entries already added to tmp_apdds stay in the cache.
              this.ENGPClient?.Close();
              Mouse.OverrideCursor = prevCursor;
              return false;
            }
            else if (response_t.return_value != (int)ENGPv2_Handling.err_codes_e.Success)
            {
              // Any error other than Aborted skips only this module.
              continue;
            }

            Byte[]? decompressedBytArray = null;
            // When UseEngt is 2, the client decompresses in memory. Any other value uses the
            // external executable and a temp file.
            if (UseEngt == 2)
            {
              ENGPClient.DecompressFile(response_t.data, (uint)response_t.data.Length, ref decompressedBytArray, ref errorDescription);
            }
            else
            {
              string decompressionExe_filePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
              // The same path is given to the tool as both input and output, so its result
              // replaces the raw bytes that were written.
              string apdd_decomp_tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "AP_Tool", "temp_apdd.json");

              if(response_t.data != null)
                System.IO.File.WriteAllBytes(apdd_decomp_tempPath, response_t.data);

              // Create a ProcessStartInfo object
              ProcessStartInfo startInfo = new ProcessStartInfo();

              // Redirect the output stream of the child process.
              startInfo.RedirectStandardOutput = true;
              startInfo.UseShellExecute = false;
              startInfo.CreateNoWindow = true;
              startInfo.FileName = System.IO.Path.Combine(decompressionExe_filePath, "Fileservice\\bcl-1.exe");
              startInfo.WindowStyle = ProcessWindowStyle.Hidden;
              startInfo.Arguments = $"d \"{apdd_decomp_tempPath}\" \"{apdd_decomp_tempPath}\"";

              try
              {
                // Start the process with the info we specified.
                // Call WaitForExit and then the using statement will close.
                using (Process? exeProcess = Process.Start(startInfo))
                {
                  exeProcess.PriorityClass = ProcessPriorityClass.RealTime;
                  using (var reader = exeProcess.StandardOutput)
                  {
                    // Standard output is read to the end before WaitForExit is called.
                    var result = reader.ReadToEnd();
                  }

                  // The wait is capped at 100000 ms, which is 100 seconds.
                  exeProcess.WaitForExit(100000);
                }
              }
              catch (System.Exception)
              {
                // If an exception is thrown while starting or waiting for the process, this module
                // is skipped.
                continue;
              }

              decompressedBytArray = System.IO.File.ReadAllBytes(apdd_decomp_tempPath);
            }

            // The bytes are decoded with Encoding.Default before parsing. A null apdd afterwards
            // causes the module to be skipped.
            apDD_Handler.ReadAPDDString(Encoding.Default.GetString(decompressedBytArray), ref apdd, ref errorDescription);

            if (apdd == null)
              continue;

            // The decompressed bytes are stored with the entry, so later calls with the same code
            // and revision skip the read.
            tmp_apdds.Add(new APDD_t(apdd, module.ModuleCode, module.SWRevision, decompressedBytArray));
          }
          apDD_Handler = null;
        }
        catch (System.Exception)
        {
        }
      }

      // The channel is closed here on the normal path, including after cancellation inside the
      // loop.
      this.ENGPClient?.Close();

      Mouse.OverrideCursor = prevCursor;
      return true;
    }
  }
}
