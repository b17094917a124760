/*
 * Builds export project files from the current module list and runs two ENGP device operations.
 * L5XExport fills in missing default names and the master address for three export configurations,
 * then toggles the popup. Each generate command sorts APList by APIndex into an identification
 * array and registers it, with callbacks, through EP_Export_SetExchangeValues. It then calls an
 * export function that writes into an AP_Tool folder under the temp path, pulling description data
 * and parameter bytes back through the two callback methods. The ENGP commands initialise the
 * client, query or restart the system, record a status of 0, 1 or 2 and close the client.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using AP_Tool.ObjectModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Windows;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;

namespace AP_Tool.ViewModels
{
  public partial class APNetworkViewModel : ObservableObject
  {
    #region Export
    /// <summary>
    /// Acts as a toggle: running it while the popup is open only closes the popup and leaves every
    /// configuration untouched.
    /// </summary>
    [RelayCommand]
    public void L5XExport()
    {
      if(PopupL5xOpen)
      {
        this.PopupL5xOpen = false;
        return;
      }

      // A name is only filled in when empty, so a name the user already typed survives reopening
      // the popup; the address below is refreshed on every opening.
      if (L5XExportConfiguration.Name == null || L5XExportConfiguration.Name == "")
      {
        // Initialize with default values
        try
        {
          // The first rule that matches any module wins, in this order; e.g. a list holding codes
          // 12421 and 20484 gets "ap_a_ep". The ranges use <, so each covers two codes
          // (20483–20484, 20547–20548). An exception is swallowed and leaves Name unchanged.
          if (APList.Where(e => e.ModuleCode == 8323).Count() > 0) L5XExportConfiguration.Name = "ap_i_ep";
          else if (APList.Where(e => e.ModuleCode == 12421).Count() > 0) L5XExportConfiguration.Name = "ap_a_ep";
          else if (APList.Where(e => e.ModuleCode >= 20483 && e.ModuleCode < 20485).Count() > 0) L5XExportConfiguration.Name = "cted_p_ep";
          else if (APList.Where(e => e.ModuleCode >= 20547 && e.ModuleCode < 20549).Count() > 0) L5XExportConfiguration.Name = "cted_s_ep";
          else L5XExportConfiguration.Name = "ap_x_ep";
        }
        catch
        {

        }

      }
      // Overwritten on every opening so the export targets the current master address even when
      // the name was kept.
      L5XExportConfiguration.IPAddress = this.APMasterAddress;

      #region Omron
      // Same default-name rules as above, applied independently to this configuration.
      if (OmronExportConfiguration.Name == null || OmronExportConfiguration.Name == "")
      {
        // Initialize with default values
        try
        {
          if (APList.Where(e => e.ModuleCode == 8323).Count() > 0) OmronExportConfiguration.Name = "ap_i_ep";
          else if (APList.Where(e => e.ModuleCode == 12421).Count() > 0) OmronExportConfiguration.Name = "ap_a_ep";
          else if (APList.Where(e => e.ModuleCode >= 20483 && e.ModuleCode < 20485).Count() > 0) OmronExportConfiguration.Name = "cted_p_ep";
          else if (APList.Where(e => e.ModuleCode >= 20547 && e.ModuleCode < 20549).Count() > 0) OmronExportConfiguration.Name = "cted_s_ep";
          else OmronExportConfiguration.Name = "ap_x_ep";
        }
        catch
        {

        }

      }
      // Refreshed on every opening, as for the first configuration.
      OmronExportConfiguration.IPAddress = this.APMasterAddress;
      #endregion

      #region DeltaV
      // Same default-name rules again for the third configuration.
      if (DeltaVExportConfiguration.Name == null || DeltaVExportConfiguration.Name == "")
      {
        // Initialize with default values
        try
        {
          if (APList.Where(e => e.ModuleCode == 8323).Count() > 0) DeltaVExportConfiguration.Name = "ap_i_ep";
          else if (APList.Where(e => e.ModuleCode == 12421).Count() > 0) DeltaVExportConfiguration.Name = "ap_a_ep";
          else if (APList.Where(e => e.ModuleCode >= 20483 && e.ModuleCode < 20485).Count() > 0) DeltaVExportConfiguration.Name = "cted_p_ep";
          else if (APList.Where(e => e.ModuleCode >= 20547 && e.ModuleCode < 20549).Count() > 0) DeltaVExportConfiguration.Name = "cted_s_ep";
          else DeltaVExportConfiguration.Name = "ap_x_ep";
        }
        catch
        {

        }

      }
      DeltaVExportConfiguration.IPAddress = this.APMasterAddress;
      #endregion

      // Opened only after all three configurations have a name and the current address.
      PopupL5xOpen = true;
    }

    /// <summary>
    /// Unlike the other two generate commands, this sets XOmron true. A new FlowDocument replaces
    /// the log, so each run starts with an empty log.
    /// </summary>
    [RelayCommand]
    public void OmronGenerate()
    {
      XOmron = true;
      PopupL5xOpen = false;
      xl5xExportOpen = true;
      l5xLogFlowDoc = new FlowDocument();
      AddToL5XFlowDocument($"Info: Starting Omron export ...");

      // Sized to the full list, hidden modules included, and filled in APIndex order, so slot 0
      // holds the lowest index whatever order APList is in.
      var module_list = new ObjectModels.APModuleIdentification[APList.Count];
      int i = 0;
      foreach (var e in APList.OrderBy(e => e.APIndex))
      {
        module_list[i] = APModuleIdentificationMethods.ConvertAPModule(e);
        i++;
      }

      // Keeping the delegate in a field keeps it reachable while the export library holds it; a
      // delegate referenced only locally could be collected before the library calls it.
      dCbApddRawData = APDDRawDataCallbackFunction;
      String actual_temp_dir = Path.GetTempPath();
      String export_dir = System.IO.Path.Combine(actual_temp_dir, "AP_Tool");

      // e.g. Name "ap_i_ep" gives "<temp>\AP_Tool\ap_i_ep_omron.xml".
      var actual_project_path = System.IO.Path.Combine(export_dir, OmronExportConfiguration.Name + "_omron" + ".xml");
      _actual_ep_export_file_path = actual_project_path;
      // The visible count and total count are passed separately, and no parameter callback is
      // registered, unlike the .l5x export. The returned value is overwritten by the export call,
      // so only that call decides success.
      int result = EP_Export_SetExchangeValues(module_list, (uint)APList.Where(e => e.Visible).Count(), (uint)APList.Count, dCbApddRawData, null);

      // 0 means success; any other value is logged as a warning together with the raw code.
      result = export_omron((OmronExportConfiguration.Name), actual_project_path);
      if (result == 0)
      {
        this.CreateLogEntry(LogLevel.Info, $"Omron export succesful. File saved under {actual_project_path}");
        AddToL5XFlowDocument($"Info: Omron export succesful. File saved under {actual_project_path}");
        
        // Connection details are requested only after a successful export, and the returned
        // pointer is read as an ANSI C string.
        IntPtr ptr = export_omron_get_result_str();
        if (ptr != IntPtr.Zero)
        {
          string resultStr = Marshal.PtrToStringAnsi(ptr);

          // Split into 5 parts
          string[] tokens = resultStr.Split(';');

          // Expected layout is five semicolon-separated fields, e.g. "100;20;200;16;x" gives input
          // target 100, size 20, output target 200, size 16, I/O text "x". With fewer fields
          // OmronExportConnection keeps its previous value; a non-numeric numeric field makes
          // UInt16.Parse throw.
          if (tokens.Length >= 5)
          {
            OmronExportConnection = new OmronExportConnection();
            OmronExportConnection.TargetVariableInput = UInt16.Parse(tokens[0]);
            OmronExportConnection.SizeInput = UInt16.Parse(tokens[1]);
            OmronExportConnection.TargetVariableOutput = UInt16.Parse(tokens[2]);
            OmronExportConnection.SizeOutput = UInt16.Parse(tokens[3]);
            OmronExportConnection.ConnectionIO = tokens[4];
            APModule masterModule = APList.FirstOrDefault(o => o.APIndex == APIndexMaster);
            // TrimEnd with a char array strips any trailing run of the characters '-', 'M', '1',
            // '2', so type "XY-M12" becomes "XY". The result follows the address after a space.
            OmronExportConnection.TargetDevice = OmronExportConfiguration.IPAddress.ToString() + " " + masterModule.Type.TrimEnd("-M12".ToArray());
            OmronExportConnection.ConnectionName = "default";
            // Originator tag names derive from the configuration name, e.g. "ap_i_ep_input_tag"
            // and "ap_i_ep_output_tag".
            OmronExportConnection.OriginatorVariableInput = OmronExportConfiguration.Name + "_input_tag";
            OmronExportConnection.OriginatorVariableOutput = OmronExportConfiguration.Name + "_output_tag";

          }
        }
        else
        {
          this.CreateLogEntry(LogLevel.Warning, $"L5X export: Failed to get connection information.");
          AddToL5XFlowDocument($"Warning: L5X export: Failed to get connection information.");
        }
      }
      else
      {
        this.CreateLogEntry(LogLevel.Warning, $"L5X export failed. Result={result}.");
        AddToL5XFlowDocument($"Warning: L5X export failed. Result={result}.");
      }
    }

    [RelayCommand]
    public void DeltaVGenerate()
    {
      // Clears XOmron, which OmronGenerate set true.
      XOmron = false;
      PopupL5xOpen = false;
      xl5xExportOpen = true;
      l5xLogFlowDoc = new FlowDocument();
      AddToL5XFlowDocument($"Info: Starting DeltaV export ...");


      var module_list = new ObjectModels.APModuleIdentification[APList.Count];
      int i = 0;
      foreach (var e in APList.OrderBy(e => e.APIndex))
      {
        module_list[i] = APModuleIdentificationMethods.ConvertAPModule(e);
        i++;
      }

      dCbApddRawData = APDDRawDataCallbackFunction;
      String actual_temp_dir = Path.GetTempPath();
      String export_dir = System.IO.Path.Combine(actual_temp_dir, "AP_Tool");

      // e.g. Name "ap_a_ep" gives "<temp>\AP_Tool\ap_a_ep_deltav.fhx".
      var actual_project_path = System.IO.Path.Combine(export_dir, DeltaVExportConfiguration.Name + "_deltav" + ".fhx");
      _actual_ep_export_file_path = actual_project_path;
      int result = EP_Export_SetExchangeValues(module_list, (uint)APList.Where(e => e.Visible).Count(), (uint)APList.Count, dCbApddRawData, null);

      // Only this export passes the configuration's IP address, as text, directly to the export
      // call.
      result = export_deltav((DeltaVExportConfiguration.Name), DeltaVExportConfiguration.IPAddress.ToString(), actual_project_path);
      if (result == 0)
      {
        this.CreateLogEntry(LogLevel.Info, $"DeltaV export succesful. File saved under {actual_project_path}");
        AddToL5XFlowDocument($"Info: DeltaV export succesful. File saved under {actual_project_path}");
      }
      else
      {
        this.CreateLogEntry(LogLevel.Warning, $"L5X export failed. Result={result}.");
        AddToL5XFlowDocument($"Warning: L5X export failed. Result={result}.");
      }
    }

    [RelayCommand]
    public void L5XGenerate()
    {
      XOmron = false;
      PopupL5xOpen = false;
      xl5xExportOpen = true;
      l5xLogFlowDoc = new FlowDocument();
      AddToL5XFlowDocument($"Info: Starting L5X export ...");

      // The export call reads twelve argument slots by position. Each slot sets one of its s, i or
      // c members.
      arg_t[] argList = new arg_t[12];

      argList[0].s = StringToHGlobalUTF8(L5XExportConfiguration.Name);

      // Option maps to two flags: 0 sets slot 2, 2 or above sets slot 1, and 1 leaves both at 0.
      // Slots 3 and 4 are always 0.
      argList[1].i = L5XExportConfiguration.SelectedIOAssembly.Option >= 2 ? 1 : 0;
      argList[2].i = L5XExportConfiguration.SelectedIOAssembly.Option == 0 ? 1 : 0;
      argList[3].i = 0;
      argList[4].i = 0;

      argList[5].i = L5XExportConfiguration.SelectedConfigAssembly.Option;
      // Only config option 2 sends a module list: the APIndex values of selected modules joined by
      // commas, e.g. indexes 1, 3 and 4 give "1,3,4". Every other option sends an empty string.
      argList[6].s = L5XExportConfiguration.SelectedConfigAssembly.Option == 2 
        ? StringToHGlobalUTF8(string.Join(",", APList.Where(e => e.IsSelected == true).Select(s => s.APIndex))) 
        : StringToHGlobalUTF8(""); //list of modules

      argList[7].i = L5XExportConfiguration.SelectedStatusAssembly.Option;

      // Boolean settings are sent as the characters '1' or '0', not as integers.
      argList[8].c = (L5XExportConfiguration.WebserverEnable ? '1' : '0');
      argList[9].c = (L5XExportConfiguration.WebserverWriteAccess ? '1' : '0');
      argList[10].c = (L5XExportConfiguration.SnmpEnable ? '1' : '0');
      argList[11].s = StringToHGlobalUTF8(L5XExportConfiguration.IPAddress.ToString());

      // Receives additional text from the export call, which is appended to the failure log;
      // initial capacity is 1024 characters.
      StringBuilder sb = new StringBuilder(1024);


      var module_list = new ObjectModels.APModuleIdentification[APList.Count];
      int i = 0;
      foreach (var e in APList.OrderBy(e => e.APIndex))
      {
        module_list[i] = APModuleIdentificationMethods.ConvertAPModule(e);
        i++;
      }

      dCbApddRawData = APDDRawDataCallbackFunction;
      // Only this export registers the parameter callback, so only here can the export library
      // request parameter values.
      dCbParameterValue = ParameterValueCallbackFunction;
      String actual_temp_dir = Path.GetTempPath();
      String export_dir = System.IO.Path.Combine(actual_temp_dir, "AP_Tool");

      var actual_project_path = System.IO.Path.Combine(export_dir, L5XExportConfiguration.Name + ".l5x");
      _actual_ep_export_file_path = actual_project_path;
      int result = EP_Export_SetExchangeValues(module_list, (uint)APList.Where(e => e.Visible).Count(), (uint)APList.Count, dCbApddRawData, dCbParameterValue);

      // On success the file is written to "<temp>\AP_Tool\<Name>.l5x"; a nonzero result is logged
      // with the text collected in sb.
      result = cmd_generate_l5x(argList, sb, actual_project_path);
      if(result == 0)
      {
        this.CreateLogEntry(LogLevel.Info, $"L5X export succesful. Result={result}. File saved under {actual_project_path}");
        AddToL5XFlowDocument($"Info: L5X export succesful. Result={result}. File saved under {actual_project_path}");
      }
      else
      {
        this.CreateLogEntry(LogLevel.Warning, $"L5X export failed. Result={result}. Additional info: {sb}");
        AddToL5XFlowDocument($"Warning: L5X export failed. Result={result}. Additional info: {sb}");
      }

    }


    /// <summary>
    /// Fetches one parameter instance's raw bytes for the module whose APIndex equals module_id.
    /// Returns 0 when copied, 1 for no data or parameter not found, 3 for an unknown module and
    /// 0xFFFF when the data exceeds buffer_size. Groups are searched in order; the first group
    /// holding the parameter id decides the result, and later groups are not consulted.
    /// </summary>
    private int ParameterValueCallbackFunction(ushort module_id, ushort parameter_id, ushort parameter_instance, IntPtr data, ushort buffer_size, ref ushort data_length)
    {
      this.CreateLogEntry(LogLevel.Debug, $"{System.Reflection.MethodBase.GetCurrentMethod().Name} mod_id={module_id} param_id={parameter_id}");

      APModule module = APList.Where(e => e.APIndex == module_id).FirstOrDefault();

      if (module != null)
      {

        foreach (ParameterGroup group in module.Parameters)
        {

          ParameterApdd parameter = group.Parameters.Where(e => e.ParamId == parameter_id).FirstOrDefault();

          if (parameter != null)
          {
            var parameterData = parameter.GetRawData(parameter_instance);

            if (parameterData == null || parameterData.Length == 0)
            {
              this.CreateLogEntry(LogLevel.Warning, $"No data provided for Parameter {parameter_id}/Instance {parameter_instance} for module id {module_id}");
              return 1;
            }

            // An exact fit is allowed: 8 bytes into an 8-byte buffer are copied, while 9 bytes
            // return 0xFFFF and leave data_length untouched.
            if (parameterData.Length <= buffer_size)
            {
              Marshal.Copy(parameterData, 0, data, parameterData.Length);
              // The cast cannot overflow, because the length is at most buffer_size, itself a
              // ushort.
              data_length = (ushort)parameterData.Length;
              this.CreateLogEntry(LogLevel.Debug, $"{System.Reflection.MethodBase.GetCurrentMethod().Name} data_length={data_length} data=0x{BitConverter.ToString(parameterData).Replace("-", string.Empty)}");
              return 0; //OK
            }
            else
            {
              this.CreateLogEntry(LogLevel.Warning, $"Size of buffer for Parameter {parameter_id}/Instance {parameter_instance} for module id {module_id} not large enough");
              return 0xFFFF;
            }

          }
        }
        // Reached only when no group contains parameter_id.
        this.CreateLogEntry(LogLevel.Warning, $"Parameter {parameter_id}/Instance {parameter_instance} not found for module id {module_id}");
        return 1;
      }
      else
      {
        this.CreateLogEntry(LogLevel.Warning, $"No module found for module_id {module_id}");
        return 3;
      }
    }

    /// <summary>
    /// Supplies description data for a module code. Matching is by ModuleCode, not APIndex, so when
    /// several modules share a code the first in APList is used. Bytes held on the module are
    /// preferred; otherwise an embedded resource named after the module type is used. An unknown
    /// code returns without setting data_length.
    /// </summary>
    private void APDDRawDataCallbackFunction(ushort module_code, IntPtr data, ref ushort data_length)
    {
      this.CreateLogEntry(LogLevel.Debug, $"{System.Reflection.MethodBase.GetCurrentMethod().Name} mod_code={module_code}");
      APModule module = APList.Where(e => e.ModuleCode == module_code).FirstOrDefault();

      if (module != null)
      {

        if (module.APDD_Raw_Data != null && module.APDD_Raw_Data.Length > 0)
        {
          Marshal.Copy(module.APDD_Raw_Data, 0, data, module.APDD_Raw_Data.Length);
          data_length = (ushort)module.APDD_Raw_Data.Length;
        }
        else
        {
          //for test use json file from prestored apdds
          var assembly = System.Reflection.Assembly.GetExecutingAssembly();

          // e.g. Type "XYZ" looks for a resource whose name ends with "XYZ.json". Manifest
          // resource names carry a namespace prefix, so EndsWith is used rather than equality.
          string fileName = $"{module.Type}.json"; // only file

          var resourceNames = assembly.GetManifestResourceNames();
          if (resourceNames == null || resourceNames.Count() == 0)
          {
            this.CreateLogEntry(LogLevel.Info, "L5X Export - No (offline) apdd found for module " + module.Type);
            return;
          }
          var resourceName = resourceNames.FirstOrDefault(str => str.EndsWith(fileName));

          if (resourceName == null)
          {
            data_length = 0; //No apdd found
            this.CreateLogEntry(LogLevel.Info, "L5X Export - No (offline) apdd found for module " + module.Type);
            return;
          }

          using (Stream stream = assembly.GetManifestResourceStream(resourceName))
          using (StreamReader reader = new StreamReader(stream))
          {
            string apdd = reader.ReadToEnd();
            // Carriage returns are removed so CRLF line endings become LF before UTF-8 encoding.
            // data_length is the byte count, which exceeds the character count for non-ASCII text.
            apdd = apdd.Replace("\r", "");
            byte[] apddBytes = Encoding.UTF8.GetBytes(apdd);
            Marshal.Copy(apddBytes, 0, data, apddBytes.Length);
            data_length = (ushort)apddBytes.Length;
            this.CreateLogEntry(LogLevel.Debug, $"{System.Reflection.MethodBase.GetCurrentMethod().Name} file={resourceName} data_length={data_length}");
            return;
          }
        }

      }
    }
    #endregion

    #region ENGP
    /// <summary>
    /// CommunityToolkit RelayCommand) Get the AP system state from master using the ENGP
    /// </summary>
    [RelayCommand]
    private void ENGTGetSystemState()
    {
      // The status is 0 while running, 1 on success, and 2 when init or the query fails. A caught
      // exception leaves it at 0.
      GetSystemStateStatus = 0;
      try
      {
        string hint = "";
        if (_engpclient.Init(DevMode, ref hint, ENGTOption, ref certificationInfo) != 0)
        {
          GetSystemStateStatus = 2;
          this.CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + hint);
          return;
        }

        ushort state = 0;
        if (_engpclient.GetAPSystemState((UInt16)ENGP_Address, ref state, ref hint) != 0)
        {
          GetSystemStateStatus = 2;
          this.CreateLogEntry(LogLevel.Error, "GetAPSystemState: " + hint);
        }
        else
        {
          GetSystemStateStatus = 1;
          // A value with no APSystemState member shows its number twice, e.g. "3 - 3".
          ENGTSystemState = state.ToString() + " - " + ((APSystemState)state).ToString();
        }
      }
      catch (Exception ex)
      {
        this.CreateLogEntry(LogLevel.Error, "Failed to get AP system state: " + ex.Message);
      }
      // Closes the client after a query result or a caught exception; the init-failure branch
      // returns before reaching here.
      _engpclient.Close();
    }

    #endregion

    #region ENGP_RestartSystem
    /// <summary>
    /// Runs the restart on a background thread so the UI stays responsive during retries; a
    /// background thread does not keep the process alive on exit. Each call creates a new token
    /// source and thread.
    /// </summary>
    [RelayCommand]
    private void ENGTRestartSystem(bool useMaster)
    {
      engt_restart_system_thread_token = new CancellationTokenSource();
      engt_restart_system_thread = new Thread(() => ENGTRestartSystemThread(useMaster, engt_restart_system_thread_token.Token));
      engt_restart_system_thread.IsBackground = true;
      engt_restart_system_thread.Name = "ENGTRestartSystem";
      engt_restart_system_thread.Start();
    }

    private void ENGTRestartSystemThread(bool useMaster, CancellationToken token)
    {
      // WaitingSystem is set through the dispatcher because this method runs off the UI thread;
      // the null check skips it when no WPF application exists.
      if (Application.Current != null)
      {
        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
        {
          WaitingSystem = true;
        }));
      }

      RestartSystemStatus = 0;
      // Targets ENGP_Address unless useMaster is set, in which case the master's APIndex is used.
      // The outcome then goes to RestartSystemStatus or APRestartSystemStatus accordingly.
      UInt16 module_id = (UInt16)ENGP_Address;
      if (useMaster)
        module_id = APIndexMaster;

      try
      {
        string hint = "";
        if (ENGPClient.Init(DevMode, ref hint, ENGTOption, ref certificationInfo) != 0)
        {
          if (!useMaster)
            RestartSystemStatus = 2;
          else
            APRestartSystemStatus = 2;

          this.CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + hint);
          if (Application.Current != null)
          {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
              WaitingSystem = false;
            }));
          }
          return;
        }

        // Any nonzero result, including one after all retries are spent, marks status 2.
        if (RestartSystem(module_id, 10, 500, out hint) != 0) //wait maxium 5s: try 10 times, wait 500ms before retry
        {

          if (!useMaster)
            RestartSystemStatus = 2;
          else
            APRestartSystemStatus = 2;
        }
        else
        {
          if (!useMaster)
            RestartSystemStatus = 1;
          else
            APRestartSystemStatus = 1;
        }

      }
      catch (Exception ex)
      {
        if (!useMaster)
          RestartSystemStatus = 2;
        else
          APRestartSystemStatus = 2;
        this.CreateLogEntry(LogLevel.Error, "Failed to restart AP system: " + ex.Message);
      }

      // Runs after success, failure or a caught exception, but not after the init-failure return,
      // which has already cleared WaitingSystem itself.
      ENGPClient?.Close();
      xSafetyType2InfoCollapsed = false;

      if (Application.Current != null)
      {
        // Cleared at the end of every path that gets here, so the waiting indicator does not stay
        // on after the thread finishes.
        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
        {
          WaitingSystem = false;
        }));
      }
    }

    #endregion
  }
}
