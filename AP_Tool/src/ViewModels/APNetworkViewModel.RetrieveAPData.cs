/*
 * Builds one APModule snapshot for the module at a given index by issuing a series of parameter
 * reads over the engineering client and copying each reply into the module object. Identity data
 * comes from a single basic-information request, or from separate parameter reads when that
 * request fails. Version strings are read next, and unless slow is set, so are error counters,
 * supply readings, link information, uptime and per-port IO-Link data. Finally the module code
 * picks the image, port offsets, debug page URL and sub-view visibility, and the client is closed.
 * A failed or wrongly sized reply is logged and leaves its field unset, so the caller gets a
 * partial module instead of an exception. The identity reads must come first because ModuleCode
 * and SWRevision decide which later reads happen.
 */
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using AP_Tool.ObjectModels.APBasicInformation;
using CommunityToolkit.Mvvm.ComponentModel;
using ENGPv2_Handling;
using ICSharpCode.AvalonEdit.Document;
using log4net;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using SLMP_Client;
using SMITCP_Handling;
using System;
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media.Media3D;
using System.Windows.Threading;
using static OxyPlot.Axes.CategoryAxis;

namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
        /// <summary>
        /// Returns a module object even when reads fail. apindex is passed unchanged to every read.
        /// With slow == true, everything from the counters through the IO-Link ports is skipped,
        /// but identity, the two version strings, the image data and the debug page are still
        /// handled. Init is called through ENGPClient, while every awaited read and both Close
        /// calls go through _engpclient.
        /// </summary>
        public async Task<APModule> _retrieveAPData(byte apindex, bool slow = false) {
            APModule ap = new APModule(ENGPClient, this);
            ap.APIndex = apindex;

            // returnmsg and response are scratch values for Init and the reads. Only Init's return
            // code is checked here.
            string returnmsg = "";
            engt_response_async_t response = new engt_response_async_t();

            // With no client the method returns at once, with only APIndex set beyond what the
            // APModule constructor fills in.
            if (_engpclient == null) { return ap; }

            // A non-zero Init result logs a warning and returns before any read is made. This path
            // does not call Close.
            if (ENGPClient.Init(this.DevMode, ref returnmsg, ENGTOption, ref certificationInfo) != 0) { CreateLogEntry(LogLevel.Warning, "Failed to initialize ENGT connection."); ; return ap; }
            


            response = new engt_response_async_t();
            // A zero return_value takes the else branch, which maps the whole reply onto
            // APBasicInformation. Any other value falls back to reading the identity parameters
            // one at a time.
            response = await _engpclient.GetAPBasicInformationAsync(apindex);
            if (response.return_value != 0)
            {
                CreateLogEntry(LogLevel.Debug, "Failed to get AP Basic Info: " + response.msg);
                response = new engt_response_async_t();
                // In the fallback, 791 is the only read whose failure aborts the method. The
                // client is closed and the module comes back without serial number, module code or
                // hardware version, and without the version and diagnostic reads that follow the
                // branch.
                response = await _engpclient.ReadAPParameterAsync(apindex, 791);

                if (response.return_value != 0)
                {
                    _engpclient?.Close();
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 791 at module with index '" + apindex.ToString() + "': " + response.msg);
                    return ap;
                }

                if (null != response.data)
                {
                    // The bytes are decoded as ASCII and trailing NUL padding is stripped, so the
                    // bytes 'A','B',0,0 give "AB". Bytes outside ASCII decode as '?'.
                    ap.ProductKey = new ASCIIEncoding().GetString(response.data).TrimEnd('\0');
                }
                else
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 791 at module with index '" + apindex.ToString() + ". Output Data Length is 0. Check module or ENGP implemenation.");
                }

                response = new engt_response_async_t();
                response = await _engpclient.ReadAPParameterAsync(apindex, 246);

                if (response.return_value != 0)
                {                   
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 246 at module with index '" + apindex.ToString() + "': " + response.msg);

                }
                else
                {
                    // The reply must be exactly 4 bytes. BitConverter uses the host byte order, so
                    // on a little-endian host the bytes 01 02 00 00 give SerialNumber 513.
                    if (response.data != null && response.data.Count() == 4)
                    {
                        ap.SerialNumber = BitConverter.ToUInt32(response.data, 0);
                    }
                    else
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 246 at module with index '" + apindex.ToString() + "'. Output Data Length is not 4. Check module or ENGP implemenation.");
                    }
                }

                response = new engt_response_async_t();
                response = await _engpclient.ReadAPParameterAsync(apindex, 20000);

                if (response.return_value != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20000 at module with index '" + apindex.ToString() + "': " + response.msg);
                }
                else
                {
                    if (response.data != null && response.data.Count() == 4)
                    {
                        // The unsigned 32-bit value is cast to int for ModuleCode. Later branches
                        // switch on that int.
                        ap.ModuleCode = (int)BitConverter.ToUInt32(response.data, 0);
                    }
                    else
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20000 at module with index '" + apindex.ToString() + "'. Output Data Length is 0. Check module or ENGP implemenation.");
                    }
                }

                response = new engt_response_async_t();
                response = await _engpclient.ReadAPParameterAsync(apindex, 20093);

                if (response.return_value != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20093 (HWVersion) at module with index '" + apindex.ToString() + "': " + response.msg);
                }
                else
                {
                    if (response.data != null && response.data.Count() > 0)
                    {
                        // Only the first byte is used as HWVersion, even if the reply is longer.
                        ap.HWVersion = response.data[0];
                    }
                    else
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20093 (HWVersion) at module with index '" + apindex.ToString() + "'. Output Data Length is 0. Check module or ENGP implemenation.");
                    }

                }
            }
            else
            {
                // If the call succeeds but data is null, nothing is copied and nothing is logged.
                // The identity fields keep the values APModule starts with.
                if (null != response.data)
                {
                    APBasicInformation apBasicInfo = new APBasicInformation();
                    // The raw reply is mapped onto the APBasicInformation struct layout. OrderText
                    // and ZalleviaPartNumberDevice are filled only on this path, not on the
                    // fallback path.
                    apBasicInfo = (APBasicInformation)AP_Tool.Helper.GenHelpers.ByteArrayToStructure(response.data, apBasicInfo);

                    ap.ProductKey = apBasicInfo.moduleIdentification.revisionData.product_key;
                    ap.SerialNumber = apBasicInfo.moduleIdentification.revisionData.fieldbus_serial_number;
                    ap.ModuleCode = (int)apBasicInfo.moduleIdentification.general.module_code;
                    ap.HWVersion = apBasicInfo.moduleIdentification.revisionData.hardware_version;
                    ap.OrderText = apBasicInfo.moduleIdentification.revisionData.order_text;
                    ap.ZalleviaPartNumberDevice = apBasicInfo.moduleIdentification.revisionData.zallevia_part_number_device;

                }
            }

            if (ap.ModuleCode == 150 || ap.ModuleCode == 151) // For the test adapter the available handles are added
            {
                // The adapter gets four handles with channel numbers 0 to 3. All of them share the
                // client, apindex and this view model.
                ap.MTUHandles = new List<IOLinkTestDevice>();
                for (ushort i = 0; i < 4; i++)
                {
                    ap.MTUHandles.Add(new IOLinkTestDevice(ENGPClient, apindex, i, this));
                }

                ap.IOLTestDevice = true;
                ap.IOLDetailsVisible = false;

                // SelectedMTUHandle starts as the handle for channel 0.
                ap.SelectedMTUHandle = ap.MTUHandles.First();
            }

            response = new engt_response_async_t();
            // The reads from here to the slow check run on both identity paths. SWRevision, read
            // just below, gates the per-port 20777 read in the IO-Link block, so these reads must
            // stay ahead of it.
            response = await _engpclient.ReadAPParameterAsync(apindex, 20011);

            if (response.return_value != 0)
            {
                   CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20011 at module with index '" + apindex.ToString() + "': " + response.msg);
            }
            else
            {
                if (null != response.data)
                {
                    // Same ASCII decoding and NUL trimming as the product key. A failed read
                    // leaves APStackVersion unchanged.
                    ap.APStackVersion = new ASCIIEncoding().GetString(response.data).TrimEnd('\0');
                }
                else
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20011. Output Data Length is 0. Check module or ENGP implemenation.");
                }
            }

            response = new engt_response_async_t();
            response = await _engpclient.ReadAPParameterAsync(apindex, 960);

            if (response.return_value != 0)
            {
                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 960 at module with index '" + apindex.ToString() + "': " + response.msg);
            }
            else
            {
                if (null != response.data)
                {
                    // SWRevision is compared as a version string later on. If this read fails it
                    // keeps its previous value, and the IO-Link gate checks it against "".
                    ap.SWRevision = new ASCIIEncoding().GetString(response.data).TrimEnd('\0');
                }
                else
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 960. Output Data Length is 0. Check module or ENGP implemenation.");
                }
            }


            // Everything inside this block is diagnostic data that is skipped when slow is true.
            if (slow == false)
            {

                // Each array has one entry per sub-index 0 to 2, matching the i passed as the
                // third read argument. An entry that no successful read reaches stays 0.
                ushort[] CRCFailures = new ushort[3];
                ushort[] DecodeErrorCounter = new ushort[3];
                ushort[] ProtocolErrorCounter = new ushort[3];
                ushort[] InvalidApSlotCounter = new ushort[3];
                uint[] SlotCounter = new uint[3];

                // A failed read breaks out of the loop, so the remaining sub-indices keep 0. A
                // reply that is too short only logs and moves on to the next index.
                for (ushort i = 0; i < 3; i++)
                {
                    response = new engt_response_async_t();
                    response = await _engpclient.ReadAPParameterAsync(apindex, 20069, i);

                    if (response.return_value != 0)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20069 at module with index '" + apindex.ToString() + "': " + response.msg);
                        break;
                    }

                    // Replies of at least 2 bytes give the CRC failure count at offset 0. Replies
                    // of 12 or more bytes also carry, as 16-bit values, decode errors at offset 2,
                    // protocol errors at 4 and invalid AP slots at 6, plus a 32-bit slot counter
                    // at 8 to 11.
                    if (null != response.data && response.data.Count() >= 2)
                    {
                        CRCFailures[i] = BitConverter.ToUInt16(response.data, 0);
                        if (response.data.Count() >= 12)
                        {
                            // One long reply from any sub-index is enough to set ExtendedCRC. All
                            // four extended arrays are then assigned, including zero entries for
                            // indices that gave short replies.
                            ap.ExtendedCRC = true;
                            DecodeErrorCounter[i] = BitConverter.ToUInt16(response.data, 2);
                            ProtocolErrorCounter[i] = BitConverter.ToUInt16(response.data, 4);
                            InvalidApSlotCounter[i] = BitConverter.ToUInt16(response.data, 6);
                            SlotCounter[i] = BitConverter.ToUInt32(response.data, 8);
                        }
                    }
                    else
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20069. Output Data Length is < 2. Check module or ENGP implemenation.");
                    }
                }

                // CRCFailures is assigned on every non-slow run. The extended arrays are assigned
                // only when ExtendedCRC is true, and otherwise keep whatever the module already
                // held.
                ap.CRCFailures = CRCFailures;
                if (ap.ExtendedCRC == true)
                {
                    ap.DecodeErrorCounter = DecodeErrorCounter;
                    ap.ProtocolErrorCounter = ProtocolErrorCounter;
                    ap.InvalidApSlotCounter = InvalidApSlotCounter;
                    ap.SlotCounter = SlotCounter;
                }


                // When the counter replies did not set ExtendedCRC and APHelpers reports a master
                // module code, the invalid-slot counts are read separately from 20070, one per
                // sub-index.
                if (ap.ExtendedCRC == false && APHelpers.IsAPMasterModule(ap.ModuleCode))
                {
                    for (ushort i = 0; i < 3; i++)
                    {
                        response = new engt_response_async_t();
                        response = await _engpclient.ReadAPParameterAsync(apindex, 20070, i);

                        if (response.return_value != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20070 (Invalid AP Slot Counter) at module with index '" + apindex.ToString() + "': " + response.msg);
                            break;
                        }

                        // Only a reply of exactly 2 bytes is accepted. Any other size writes 0 for
                        // that index, and a failed read breaks the loop, leaving later indices at
                        // 0.
                        if (null != response.data && response.data.Count() == 2)
                        {
                            InvalidApSlotCounter[i] = BitConverter.ToUInt16(response.data, 0);
                        }
                        else
                        {
                            InvalidApSlotCounter[i] = 0;
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20070 (Invalid AP Slot Counter). Output Data Length is not equal to 2. Check module or ENGP implemenation.");
                        }
                    }
                    // This replaces the InvalidApSlotCounter array for master modules only. Other
                    // modules without extended counters keep their previous value.
                    ap.InvalidApSlotCounter = InvalidApSlotCounter;
                }

                response = new engt_response_async_t();
                response = await _engpclient.ReadAPParameterAsync(apindex, 20085);

                if (response.return_value != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20085 (ASIC temperature) at module with index '" + apindex.ToString() + "': " + response.msg);
                }
                else
                {
                    if (null != response.data && response.data.Count() == 2)
                    {
                        // The temperature is read as a signed 16-bit value. On a little-endian
                        // host the bytes F6 FF give -10.
                        ap.AsicTemperature = BitConverter.ToInt16(response.data, 0);
                    }
                    else
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20085 (ASIC temperature). Output Data Length is 0. Check module or ENGP implemenation.");
                    }
                }

                response = new engt_response_async_t();
                response = await _engpclient.ReadAPParameterAsync(apindex, 20087);

                if (response.return_value != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20087 (Uel/sen) at module with index '" + apindex.ToString() + "': " + response.msg);
                }
                else
                {
                    if (null != response.data && response.data.Count() == 2)
                    {
                        // The reading is unsigned 16-bit and needs a reply of exactly 2 bytes. Any
                        // other size logs and leaves UElsen unchanged.
                        ap.UElsen = BitConverter.ToUInt16(response.data, 0);
                    }
                    else
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20087 (Uel/sen). Output Data Length is 0. Check module or ENGP implemenation.");
                    }
                }

                // ULoad is read only when APHelpers.HasNotUload returns false for this module
                // code. Otherwise the read is skipped and ULoad is not touched.
                if (!APHelpers.HasNotUload(ap.ModuleCode))
                {
                    response = new engt_response_async_t();
                    response = await _engpclient.ReadAPParameterAsync(apindex, 20088);

                    if (response.return_value != 0)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20088 (Uload) at module with index '" + apindex.ToString() + "': " + response.msg);
                    }
                    else
                    {
                        if (null != response.data && response.data.Count() == 2)
                        {
                            ap.ULoad = BitConverter.ToUInt16(response.data, 0);
                        }
                        else
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20088 (Uload). Output Data Length is 0. Check module or ENGP implemenation.");
                        }
                    }
                }

                // A fresh collection replaces any earlier link information on every non-slow run.
                ap.LinkInformation = new ObservableCollection<LinkInformation>();
                for (ushort i = 0; i < 3; i++)
                {
                    response = new engt_response_async_t();
                    response = await _engpclient.ReadAPParameterAsync(apindex, 20089, i);

                    if (response.return_value != 0)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20089 (LinkInformation) at module with index '" + apindex.ToString() + "': " + response.msg);
                        break;
                    }

                    if (null != response.data && response.data.Count() > 0)
                    {
                        // Each successful, non-empty reply adds one entry. A successful read with
                        // no data adds nothing, so a later sub-index's entry moves up one
                        // position.
                        ap.LinkInformation.Add(new LinkInformation(response.data));
                    }
                    else
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20089 (LinkInformation). Output Data Length is 0. Check module or ENGP implemenation.");
                    }
                }
                // The loop above adds at most three entries. Padding with empty LinkInformation
                // objects therefore leaves exactly three, whether reads broke off or returned
                // nothing.
                while (ap.LinkInformation.Count <3)
                {
                    ap.LinkInformation.Add(new LinkInformation()); // add a dummy, when IOLMaster has only two ports but APVI returns values for three ports
                }

                response = new engt_response_async_t();
                response = await _engpclient.ReadAPParameterAsync(apindex, 20092);

                if (response.return_value != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20092 (Uptime) at module with index '" + apindex.ToString() + "': " + response.msg);
                }
                else
                {

                    if (null != response.data && response.data.Count() == 4)
                    {

                        // The 32-bit seconds count becomes a TimeSpan formatted as days, then
                        // hh:mm:ss. For example, 90061 seconds gives "1d, 01:01:01".
                        TimeSpan t = TimeSpan.FromSeconds(Convert.ToDouble(BitConverter.ToUInt32(response.data, 0)));
                        ap.Uptime = t.ToString("d'd, 'hh\\:mm\\:ss"); 
                    }
                    else
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20092 (Uptime). Output Data Length is not 4. Check module or ENGP implemenation.");
                    }
                }



                #region IO-Link Application using Engineering Interface
                // The list stays null unless one of the two branches below creates it. In that
                // case ap.IOLDeviceList is not assigned in this method.
                List<IOLDevice> iOLDeviceList = null;
                if ( APHelpers.IsIOLModule(ap.ModuleCode) || ap.IOLinkSupport) // True for IOL modules and also for other modules that indicate IOLink_support
                {
                    iOLDeviceList = new List<IOLDevice>();


                    // There are four ports, and j is the sub-index for every read. Each port
                    // starts with zero ids and "n/a" strings. The name and vendor strings and
                    // IO_Device_DPP are not read in this method, so they reach IOLDevice with
                    // those defaults.
                    for (ushort j = 0; j < 4; j++)
                    {
                        byte vendorId = 0;
                        byte deviceId1 = 0;
                        byte deviceId2 = 0;
                        string iO_Device_Name = "n/a";
                        string prd_ident_code = "n/a";
                        string vendor_name = "n/a";
                        string vendor_text = "n/a";
                        string product_name = "n/a";
                        ushort senseMode = 0;
                        uint inspectionLotNumber = 0;
                        ushort hardwareRevision = 0;
                        SMITCP_Handling.Direct_Parameter_Page IO_Device_DPP = default(SMITCP_Handling.Direct_Parameter_Page);
                        IOLPortStatusExtended portStatusExtended = null;

                        response = new engt_response_async_t();
                        // The six per-port reads are independent. A failed or wrongly sized reply
                        // logs and leaves that value at its default, and the port still gets an
                        // entry.
                        response = await _engpclient.ReadAPParameterAsync(apindex, 20071, j);

                        if (response.return_value != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20071 at module with index '" + apindex.ToString() + "': " + response.msg);
                        }
                        else
                        {
                            // The vendor and device id reads each accept only a 1-byte reply.
                            // Longer replies are rejected, not truncated.
                            if (null != response.data && response.data.Count() == 1)
                            {
                                vendorId = response.data[0];
                            }
                            else
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20071. Output Data Length is 0. Check module or ENGP implemenation.");
                            }
                        }

                        response = new engt_response_async_t();
                        response = await _engpclient.ReadAPParameterAsync(apindex, 20074, j);

                        if (response.return_value != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20074 at module with index '" + apindex.ToString() + "': " + response.msg);
                        }
                        else
                        {
                            if (null != response.data && response.data.Count() == 1)
                            {
                                deviceId1 = response.data[0];
                            }
                            else
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20074. Output Data Length is 0. Check module or ENGP implemenation.");
                            }
                        }

                        response = new engt_response_async_t();
                        response = await _engpclient.ReadAPParameterAsync(apindex, 20076, j);

                        if (response.return_value != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20076 at module with index '" + apindex.ToString() + "': " + response.msg);
                        }
                        else
                        {
                            if (null != response.data && response.data.Count() == 1)
                            {
                                deviceId2 = response.data[0];
                            }
                            else
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20076. Output Data Length is 0. Check module or ENGP implemenation.");
                            }
                        }

                        response = new engt_response_async_t();
                        response = await _engpclient.ReadAPParameterAsync(apindex, 20078, j);

                        if (response.return_value != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20078 at module with index '" + apindex.ToString() + "': " + response.msg);
                        }
                        else
                        {
                            if (null != response.data && response.data.Count() == 2)
                            {
                                // The sense mode and the hardware revision read further down need
                                // exactly 2 bytes. The inspection lot number needs exactly 4.
                                senseMode = BitConverter.ToUInt16(response.data, 0);
                            }
                            else
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20078. Output Data Length is 0. Check module or ENGP implemenation.");
                            }
                        }

                        response = new engt_response_async_t();
                        response = await _engpclient.ReadAPParameterAsync(apindex, 20079, j);

                        if (response.return_value != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20079 at module with index '" + apindex.ToString() + "': " + response.msg);
                        }
                        else
                        {
                            if (null != response.data && response.data.Count() == 4)
                            {
                                inspectionLotNumber = BitConverter.ToUInt32(response.data, 0);
                            }
                            else
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20079. Output Data Length is 0. Check module or ENGP implemenation.");
                            }
                        }

                        response = new engt_response_async_t();
                        response = await _engpclient.ReadAPParameterAsync(apindex, 20077, j);

                        if (response.return_value != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20077 at module with index '" + apindex.ToString() + "': " + response.msg);
                        }
                        else
                        {
                            if (null != response.data && response.data.Count() == 2)
                            {
                                hardwareRevision = BitConverter.ToUInt16(response.data, 0);
                            }
                            else
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20077. Output Data Length is 0. Check module or ENGP implemenation.");
                            }
                        }


                        // The extended port status is read only when SWRevision is non-empty and
                        // GenHelpers.IsVersionEqualLater accepts it against "v1.5.5". Otherwise
                        // portStatusExtended stays null.
                        if (ap.SWRevision != "" && GenHelpers.IsVersionEqualLater(ap.SWRevision, "v1.5.5"))
                        {
                            response = new engt_response_async_t();
                            response = await _engpclient.ReadAPParameterAsync(apindex, 20777, j);

                            if (response.return_value != 0)
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20777 at module with index '" + apindex.ToString() + "': " + response.msg);
                            }
                            else
                            {
                                // At least 28 bytes are needed. Offsets 0 to 6 and 8 to 11 are
                                // single bytes, byte 7 is not read, and offsets 12, 16, 20 and 24
                                // hold four 32-bit counters.
                                if (null != response.data && response.data.Count() >= 28)
                                {
                                    byte DeviceStatus = response.data[0];
                                    byte QualityInfo = response.data[1];
                                    byte CycleTimeMinBase = response.data[2];
                                    byte CycleTimeMultiplier = response.data[3];
                                    byte MSequenceCapability = response.data[4];
                                    byte FrmSupport = response.data[5];
                                    byte CompatibleRevision = response.data[6];
                                    byte ActualPhysicalTransmissionRate = response.data[8];
                                    byte IO_Link_Revision_ID = response.data[9];
                                    byte TransmissionStatus = response.data[10];
                                    byte ActualPowerSupply = response.data[11];
                                    uint PreviousErrorCounter = BitConverter.ToUInt32(response.data, 12);
                                    uint ErrorCounter = BitConverter.ToUInt32(response.data, 16);
                                    uint EventCounter = BitConverter.ToUInt32(response.data, 20);
                                    uint CycleCounter = BitConverter.ToUInt32(response.data, 24);

                                    // The acknowledge counters are optional tail fields read by
                                    // reply length. A 32-byte reply fills FailedAckDStateOP from
                                    // offsets 28 to 31 and leaves the other three at 0. A reply of
                                    // 44 bytes or more fills all four, from offsets 28, 32, 36 and
                                    // 40.
                                    int FailedAckDStateOP = response.data.Count() >= 32 ? (int)BitConverter.ToUInt32(response.data, 28) : 0;
                                    int FailedAckDStateOD = response.data.Count() >= 44 ? (int)BitConverter.ToUInt32(response.data, 32) : 0;
                                    int SuccessfulAckDStateOP = response.data.Count() >= 44 ? (int)BitConverter.ToUInt32(response.data, 36) : 0;
                                    int SuccessfulAckDStateOD = response.data.Count() >= 44 ? (int)BitConverter.ToUInt32(response.data, 40) : 0;


                                    // The four optional counters go through int only for the
                                    // length defaults, and are cast back to uint for the
                                    // constructor.
                                    portStatusExtended = new IOLPortStatusExtended(DeviceStatus, QualityInfo, CycleTimeMinBase, CycleTimeMultiplier, MSequenceCapability, FrmSupport, CompatibleRevision, ActualPhysicalTransmissionRate, IO_Link_Revision_ID, TransmissionStatus, ActualPowerSupply,
                                        PreviousErrorCounter, ErrorCounter, EventCounter, CycleCounter,
                                        (uint)FailedAckDStateOP, (uint)FailedAckDStateOD, (uint)SuccessfulAckDStateOP, (uint)SuccessfulAckDStateOD);

                                } 
                                else
                                {
                                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20777. Output Data Length is < 28. Check module or ENGP implemenation.");
                                }
                            }
                        }




                        // Port numbers passed to IOLDevice run from 1 to 4 (j + 1). The owning
                        // module is passed as the last argument, and the fourth string argument is
                        // always "".
                        iOLDeviceList.Add(new IOLDevice((j + 1), vendorId, deviceId1, deviceId2, senseMode, inspectionLotNumber, hardwareRevision, IO_Device_DPP,
                            iO_Device_Name, "", prd_ident_code, vendor_name, vendor_text, product_name, portStatusExtended, ap));

                    }

                    // Assigned only in this branch or the 147 branch. Modules matching neither
                    // keep their previous IOLDeviceList.
                    ap.IOLDeviceList = iOLDeviceList;


                }

                //Special case of module without IOL application within App Code
                else if (ap.ModuleCode == 147)
                {

                    // This branch is reached only when the module is neither an IO-Link module nor
                    // flagged with IOLinkSupport.
                    iOLDeviceList = new List<IOLDevice>();

                    // Eight placeholder devices are created with port numbers 1 to 8. Every field
                    // is default or "", and nothing is read from the module.
                    for (int i = 0; i < 8; i++)
                    {
                        iOLDeviceList.Add(new IOLDevice((i + 1), default(byte), default(byte), default(byte), default(ushort), default(uint), default(ushort), default(SMITCP_Handling.Direct_Parameter_Page),
                            "", "", "", "", "", "", default(IOLPortStatusExtended), ap));
                    }
                    ap.IOLDeviceList = iOLDeviceList;

                }



                #endregion

                //Clear data used for all modules
                CRCFailures = null; //Extended CRC Failures
                // Nulling these locals does not clear the data, because ap still holds references
                // to any arrays and list already assigned to it.
                DecodeErrorCounter = null;
                ProtocolErrorCounter = null;
                InvalidApSlotCounter = null;
                SlotCounter = null;
                iOLDeviceList = null;
            }

            String imagepath = "";
            String type = "";
            double[,] portOffset;
            // The module code selects the type name, image path and port offset table. This runs
            // on every path that gets past Init and the 791 read, including slow runs.
            APHelpers.GetImagePath((int)ap.ModuleCode, out type, out imagepath, out portOffset);

            ap.Type = type;
            ap.ImagePath = imagepath;
            ap.ImagePortOffset = portOffset;

            // A path that is not a pack URI is treated as a file path relative to the executing
            // assembly's folder. Path.Combine returns the image path unchanged if it is already
            // rooted.
            if (!ap.ImagePath.Contains("pack://"))
            {
                ap.ImagePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), ap.ImagePath);
            }


            // The listed module codes select one of two debug page paths on the master address.
            // Any other code leaves DebugPage as it was.
            switch (ap.ModuleCode)
            {
                case 8321: case 12417: case 12418: case 12419:
                    if (_useapmaster == true && _apmasteraddress != null)
                    {
                        // DebugPage is written synchronously on the UI dispatcher thread. The
                        // write is skipped when there is no current WPF Application, and also
                        // unless the master is in use with a known address.
                        if (Application.Current != null) Application.Current.Dispatcher.Invoke(new Action(() => { DebugPage = "http://" + _apmasteraddress.ToString() + "/debug.htm"; }));
                    }
                    break;
                case 8323: case 8324: case 8325:
                case 12421: case 12422:
                    if (_useapmaster == true && _apmasteraddress != null)
                    {
                        // Same dispatcher rule as above, but with the second debug path for this
                        // group of module codes.
                        if (Application.Current != null) Application.Current.Dispatcher.Invoke(new Action(() => { DebugPage = "http://" + _apmasteraddress.ToString() + "/cgi-bin/ap-debug"; }));
                    }
                    break;

            }
            
            // The same conditions that decide whether per-port IO-Link data is built. They are
            // checked even on slow runs. SubVisible is only ever set to true here, never reset.
            if(APHelpers.IsIOLModule(ap.ModuleCode) 
                || ap.ModuleCode == 147
                || ap.IOLinkSupport == true)
            {
                ap.SubVisible = true;
            }

            // The connection is closed on normal completion and after a failed 791 read. The
            // null-client and Init-failure returns skip this Close.
            _engpclient?.Close();

            return ap;
        }
    }
}
