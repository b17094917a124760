/*
 * Holds the backing state of one observable module object and the constructors and relay commands
 * that fill it. One constructor derives the type, image and port offsets from a module code
 * through APHelpers. Two others copy values already read from a device into the properties. The
 * read commands all follow the same order: check that an ENGx client exists, open it with Init,
 * read, then Close. Each result is passed on to UpdateInputs or written to FullDiagText, which the
 * UI observes through change notification.
 */
using AP_Tool.Helper;
using AP_Tool.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ENGPv2_Handling;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Pipes;
using System.Linq;
using System.Printing;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Channels;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using static AP_Tool.ObjectModels.APModule;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TaskbarClock;

namespace AP_Tool.ObjectModels
{
        public partial class APModule : ObservableObject
        {
      string _name = "";

      string _imagepath = "";

      string _type = "";

      string _productkey = "";

      string _swversion = "";

      /// <summary>
      /// Each counter array below has three entries, and the device-data constructors replace them
      /// through their properties.
      /// </summary>
      ushort[] _crc_error_counter = new ushort[3];

      ushort[] _decode_error_counter = new ushort[3];

      ushort[] _protocol_error_counter = new ushort[3];

      uint[] _slot_counter = new uint[3];

      ushort[] _invalid_ap_slot_counter = new ushort[3];

      DebounceTimeEnum _debouncetime = DebounceTimeEnum._3ms;

      ObservableCollection<LinkInformation> _linkinformation = new ObservableCollection<LinkInformation>();

      int[] _quality = new int[3];

      bool _visible = true;

      int _firmwareUpdateStatus = 3; // sync

      // *** VARIANT SPECIFIC
      ushort _manka_id = 65535;

      string _log_data_start = "";

      bool firmwareUpdateSupport = true;

      bool identifySupport = true;

      Brush _compare_color = Brushes.White;

      string selectedVariant = "";

      List<IOLinkTestDevice> _mtuhandles = new List<IOLinkTestDevice>();

      bool _module_reachable = true;

      //****** backup for compare

      double[,] image_port_offset = new double[3, 2] { { -1, -1 }, { -1, -1 }, { -1, -1 } };

      bool[] ap_port_availability = new[] { true, true, true };

      string[] ap_port_name = new[] { "n/a", "n/a", "n/a" };

      double[] aPPortFieldbusType = new[] { -1.0, -1.0, -1.0 };

      double[] aPPortConnectorType = new[] { -1.0, -1.0, -1.0 };

      /// <summary>
      /// Unlike the three-row arrays around it, this offset table has four rows of two values each,
      /// all starting at -1.
      /// </summary>
      double[,] imageIOLPortOffset = new[,] { { -1.0, -1.0 }, { -1.0, -1.0 }, { -1.0, -1.0 }, { -1.0, -1.0 } };

      List<IOLDevice> iOLDeviceList = new List<IOLDevice>();

      //******** ap specific

      double[] _cableLength = new double[2];

      /// <summary>
      /// Each of the three neighbor slots starts at -1 until a value is set.
      /// </summary>
      int[] _neighbors = new int[] { -1, -1, -1 };

      double[] _distancesLogic = new double[2];

      //*********Full DIag***********

      string _diagnosistext = "";

      string _diagnosistextext = "";

      string _processdataintext = "";

      string _processdataouttext = "";

      string _order_text = "unknown";

      string _junctiontext = "T-Port Junction -> ";

      float _distance_left = -1;

      float _distance_right = -1;

      float _distance_t = -1;

      DiagStateT _diag_state = new DiagStateT();

      APHealthStatus _actual_ap_health_status = new APHealthStatus();

      private string _full_diag_text = "";

      /// <summary>
      /// The null! only silences the nullable warning. An object built here has no network
      /// reference, so the Init calls in the read commands must not be reached on it.
      /// </summary>
      public APModule()
      {
        apNetworkModelRef = null!;
      }

      public APModule(APNetworkViewModel ap_network_view_model)
      {
        apNetworkModelRef = ap_network_view_model;
      }

      public APModule(int module_code, int koka_address, APNetworkViewModel ap_network_view_model)
      {
        string pathtype = "";
        string pathimage = "";
        double[,] p_offset;

        apNetworkModelRef = ap_network_view_model;

        // Looks up the type text, image path and port offsets for the given module code through
        // the three out parameters.
        APHelpers.GetImagePath(module_code, out pathtype, out pathimage, out p_offset);

        this.Type = pathtype;
        // A module without a name is labelled with its type, so a blank Name shows as the
        // looked-up type text.
        if (this.Name == null || this.Name == "")
        {
          this.Name = this.Type;
        }
        this.ImagePath = pathimage;
        this.ImagePortOffset = p_offset;
        // The cast keeps only the low 16 bits of the address, so 70000 becomes 70000 - 65536 =
        // 4464.
        this.APIndex = (ushort)koka_address;
        this.ModuleCode = module_code;

        // Called after Type, ImagePath, APIndex and ModuleCode are set, so these values are
        // already in place when it runs.
        this.AddAPDDInfo(true);

        // Only module code 8312 gets the logic distances -10 and 0. Every other code keeps the
        // zero-filled two-entry default.
        if (module_code == 8312)
        {
          this.DistancesLogic = new double[] { -10.0, 0.0 };
        }
      }

      /// <summary>
      /// Keeps the client and view model without reading anything, so a later read command can use
      /// the client.
      /// </summary>
      public APModule(ENG_Interface engx_client, APNetworkViewModel ap_network_view_model)
      {
        this._engx_client = engx_client;
        this.apNetworkModelRef = ap_network_view_model;
      }

      public APModule(ENG_Interface engx_client, ushort apindex, string Image, int modulecode, string type,
                      string productkey, string apstackversion, string fwversion, byte hwversion, uint serial,
                      ushort[] crcerrorcounter, ushort[] decodeerrorcounter, ushort[] protocolerrorcounter,
                      ushort[] invalid_ap_slot_counter,
                      uint[] ap_slot_counter, List<LinkInformation> linkInfo, ushort uelsen, ushort uload, short asictemp, string uptime, List<IOLDevice> iol_list,
                      bool crcextended,
                      APNetworkViewModel ap_network_view_model)
      {
        // Builds the module from values already read from the device, and stores the network
        // reference first.
        this.apNetworkModelRef = ap_network_view_model;

        this._engx_client = engx_client;
        this.APIndex = apindex;
        this.ImagePath = Image;
        this.Type = type;
        if (this.Name == null || this.Name == "")
        {
          this.Name = this.Type;
        }
        this.SWRevision = fwversion;
        this.HWVersion = hwversion;
        this.SerialNumber = serial;
        this.ProductKey = productkey;
        this.CRCFailures = crcerrorcounter;
        this.DecodeErrorCounter = decodeerrorcounter;
        this.ProtocolErrorCounter = protocolerrorcounter;
        this.InvalidApSlotCounter = invalid_ap_slot_counter;
        this.SlotCounter = ap_slot_counter;
        this.ExtendedCRC = crcextended;
        // The new collection copies the entries of linkInfo. Later adds or removes on the caller's
        // list do not reach this module.
        this.LinkInformation = new ObservableCollection<LinkInformation>(linkInfo);
        this.ModuleCode = modulecode;
        this.APStackVersion = apstackversion;
        this.UElsen = uelsen;
        this.ULoad = uload;
        this.AsicTemperature = asictemp;
        this.Uptime = uptime;
        // Copying into a new list likewise separates this module's device list from the caller's
        // list.
        this.IOLDeviceList = new List<IOLDevice>(iol_list);

        // The trace starts out holding fixed sample entries built below, not data read from the
        // device.
        this.DiagnosisTrace = new ObservableCollection<APDiagnosticTraceEntry>();

        APDiagnosticTraceEntry _diag_frame_ex = new APDiagnosticTraceEntry();
        _diag_frame_ex.Diagnosis = "test";
        _diag_frame_ex.Entry = 1;
        _diag_frame_ex.Timestamp = "3d, 01:58:29.670";
        DiagnosisTrace.Add(_diag_frame_ex);

        _diag_frame_ex.Entry = 2;
        _diag_frame_ex.Timestamp = "4d, 01:58:29.670";
        DiagnosisTrace.Add(_diag_frame_ex);


        if (modulecode == 8312)
        {
          this.DistancesLogic = new double[] { -10.0, 0.0 };
        }
      }

      //*******************************************************************

      public APModule(ENG_Interface engx_client, ushort apindex, string Image, int modulecode, string type,
                     string productkey, string apstackversion, string fwversion, byte hwversion, uint serial,
                     ushort[] crcerrorcounter, ushort[] decodeerrorcounter, ushort[] protocolerrorcounter,
                     ushort[] invalid_ap_slot_counter,
                     uint[] ap_slot_counter, List<LinkInformation> linkInfo, ushort uelsen, ushort uload, short asictemp, string uptime,
                     bool crcextended,
                     APNetworkViewModel ap_network_view_model)
      {
        // Same as the constructor above, except that it takes no IOL device list and builds no
        // diagnosis trace. Both keep whatever values they already had.
        this.apNetworkModelRef = ap_network_view_model;

        this._engx_client = engx_client;
        this.APIndex = apindex;
        this.ImagePath = Image;
        this.Type = type;
        if (this.Name == null || this.Name == "")
        {
          this.Name = this.Type;
        }
        this.SWRevision = fwversion;
        this.HWVersion = hwversion;
        this.SerialNumber = serial;
        this.ProductKey = productkey;
        this.CRCFailures = crcerrorcounter;
        this.DecodeErrorCounter = decodeerrorcounter;
        this.ProtocolErrorCounter = protocolerrorcounter;
        this.InvalidApSlotCounter = invalid_ap_slot_counter;
        this.SlotCounter = ap_slot_counter;
        this.LinkInformation = new ObservableCollection<LinkInformation>(linkInfo);
        this.ModuleCode = modulecode;
        this.APStackVersion = apstackversion;
        this.UElsen = uelsen;
        this.ULoad = uload;
        this.AsicTemperature = asictemp;
        this.Uptime = uptime;
        this.ExtendedCRC = crcextended;

        if (modulecode == 8312)
        {
          this.DistancesLogic = new double[] { -10.0, 0.0 };
        }
      }


      /// <summary>
      /// The toolkit generates a ReadIOCommand from this method. It reads inputs first, then
      /// outputs, as two separate calls.
      /// </summary>
      [RelayCommand]
      void ReadIO()
      {
        ReadInputs();
        ReadOutputs();
      }

      void ReadInputs()
      {
        // Without a client nothing can be read, so the method logs an error and returns before any
        // connection attempt.
        if (_engx_client == null)
        {
          CreateLogEntry(LogLevel.Error, "No ENGx connection available.");
          return;
        }

        try
        {
          string server_error = "";
          CertificationInfo certinfo = new CertificationInfo();

          // Init is called on every read, and a nonzero return counts as failure. The failure is
          // logged with the server's error text.
          if (_engx_client.Init(apNetworkModelRef.DevMode, ref server_error, apNetworkModelRef.ENGTOption, ref certinfo) != 0)
          {
            CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + server_error);
          }
          else
          {
            byte[] data = null;
            // Reads the parameter for this module's APIndex through the master at APIndexMaster.
            // UpdateInputs only receives the data when the call returns 0. Any other result skips
            // the update and logs nothing.
            if (_engx_client.ReadAPParameter(apNetworkModelRef.APIndexMaster, 20098, APIndex, ref data, ref server_error) == 0)
            {
              UpdateInputs(data);
            }
          }
        }
        catch
        {
          _engx_client?.Close();
          return;
        }
        // Reached after both a failed Init and a completed read, so Close runs in both cases.
        _engx_client?.Close();
      }

      /// <summary>
      /// The setter raises PropertyChanged with the property name as a literal string, so the name
      /// must be kept in step with the property if it is renamed.
      /// </summary>
      public string FullDiagText
      {
        set
        {
          _full_diag_text = value;
          OnPropertyChanged("FullDiagText");
        }
        get
        {
          return _full_diag_text;
        }
      }


      /// <summary>
      /// The toolkit generates a ReadFullDiagCommand. The result always ends up in FullDiagText,
      /// either as the decoded text or as a failure message.
      /// </summary>
      [RelayCommand]
      void ReadFullDiag()
      {

        if (_engx_client == null)
        {
          CreateLogEntry(LogLevel.Error, "No ENGx connection available.");
          return;
        }
        try
        {

          string server_error = "";
          CertificationInfo certinfo = new CertificationInfo();

          // When Init fails, the UI text is replaced with a failure note and the error is logged
          // before returning.
          if (_engx_client.Init(apNetworkModelRef.DevMode, ref server_error, apNetworkModelRef.ENGTOption, ref certinfo) != 0)
          {
            FullDiagText = "Read failed. See log for further informations.";
            CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + server_error);
            return;
          }
          byte[] framedata;
          // A nonzero return means the image could not be fetched. The client is closed first,
          // then the failure is shown and logged.
          if (_engx_client.GetFullDiagImage(APIndex, out framedata, out server_error) != 0)
          {
            _engx_client?.Close();
            FullDiagText = "Read failed. See log for further informations.";
            CreateLogEntry(LogLevel.Error, "ReadFullDiag: " + server_error);
            return;
          }
          // A null or empty frame leaves FullDiagText as it was, and the method falls through to
          // Close.
          if (framedata != null && framedata.Count<byte>() > 0)
          {
            // Decoding takes two steps: the raw bytes become a frame, and the frame becomes text.
            // If either step returns nonzero, the same failure message is shown instead.
            if (APDiagnosticHandling.ReadDiagnosticFrame(framedata, out APDiagnosticFrame diag_frame, out server_error) == 0)
            {

              string text;
              List<KeyValuePair<UInt16, string>> Ids;
              string timestamp_text;
              // The diagnostic id table comes from the parent model, or is null when the view
              // model or its parent is missing.
              if (APDiagnosticHandling.ConvertDiagnosticFrameToText(diag_frame, out text, out Ids, out timestamp_text,out server_error, ApNetworkModelRef?.ParentModel?.APDiagnosticIds ?? null) == 0)
              {
                FullDiagText = text;
              }
              else
              {
                FullDiagText = "Failed to read/encode full diagnostic frame.";
              }
            }
            else
            {
              FullDiagText = "Failed to read/encode full diagnostic frame.";
            }

          }
        }
        catch
        {
          // As in ReadInputs, an exception closes the client and returns with no log entry and no
          // change to FullDiagText.
          _engx_client?.Close();
          return;
        }

        // Runs after every path that gets past Init and does not return early, so the connection
        // is closed once the read ends.
        _engx_client?.Close();
      }
    }
}
