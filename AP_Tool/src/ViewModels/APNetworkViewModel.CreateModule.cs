/*
 * Builds an APModule description of one device on the AP network by querying it over the ENGP
 * client, for display in the view model. After opening the connection it tries a single structured
 * basic-information read, and otherwise falls back to reading identity parameters one by one. It
 * then reads firmware strings, and unless slow mode is requested, it also reads diagnostic
 * counters, voltages, link data, uptime and per-port IO-Link data. Finally it derives the image,
 * the debug page and the visibility flags from the module code. Read failures are logged and
 * skipped rather than thrown, and every exit returns the same partly or fully filled module
 * object.
 */
using APBasicInformation = AP_Tool.ObjectModels.APBasicInformation;
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using AP_Tool.Properties;
using AP_Tool.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using Zallevia.DialogService;
using Json_Handling;
using log4net;
using log4net.Core;
using ENGPv2_Handling;
using SMITCP_Handling;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
        /// <summary>
        /// Returns a module for AP index apindex and never returns null on the paths shown, so
        /// callers get a partly filled module after cancellation, init failure or a failed identity
        /// read; slow skips the whole diagnostic block and keeps only identity, stack version,
        /// software revision, image and debug data.
        /// </summary>
        public async Task<APModule?> CreateApModuleForEngt(ushort apindex, bool slow, CancellationToken ct)
        {
            // resp is reused for every read below; each call replaces it, so only the fields of
            // the latest response are meaningful.
            ENGPv2_Handling.engt_response_async_t resp = new engt_response_async_t();
            string type;
            // The module is created before any check so that the early returns below can hand back
            // an object, with APIndex still unset when they fire before it is assigned.
            var module = new APModule(ENGPClient, this);
            if (ct.IsCancellationRequested)
                return module;
            // Without a client no query is possible, so the empty module is returned without any
            // attempt to open a connection.
            if (_engpclient == null)
                return module;
            module.APIndex = apindex;

            // Init writes its error text into resp.msg through the ref argument, which is why the
            // warning below can report resp.msg even though no read has happened yet.
            if (ENGPClient.Init(DevMode, ref resp.msg, ENGTOption, ref certificationInfo) != 0)
            {
                CreateLogEntry(LogLevel.Warning, $"Failed to initialize ENGT connection. {resp.msg}");
                return module;
            }

            // The basic-information block carries all identity fields at once; when it fails, the
            // branch below rebuilds the same fields from four separate parameter reads.
            resp = await _engpclient.GetAPBasicInformationAsync(apindex);

            if (resp.return_value != 0)
            {
                CreateLogEntry(LogLevel.Debug, @"Failed to get AP Basic Info: " + resp.msg);
                resp = new engt_response_async_t();
                // Parameter 791 is the one identity read whose failure aborts the method: the
                // connection is closed and the module returns with no product key, serial, code or
                // hardware version.
                resp = await _engpclient.ReadAPParameterAsync(apindex, 791);

                if (resp.return_value != 0)
                {
                    _engpclient.Close();
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 791 at module with index \'" + apindex.ToString() + "\': " + resp.msg);
                    return module;
                }

                if (resp.data != null)
                    module.ProductKey = new ASCIIEncoding().GetString(resp.data).TrimEnd((Char)0);
                else
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 791 at module with index \'" + apindex.ToString() + ". Output Data Length is 0. Check module or ENGP implemenation.");
                }

                // Cancellation is checked only after the mandatory read, so a cancelled scan still
                // records the product key when it was read.
                if (ct.IsCancellationRequested)
                {
                    _engpclient.Close();
                    return module;
                }

                resp = new engt_response_async_t();
                resp = await _engpclient.ReadAPParameterAsync(apindex, 246);
                if (resp.return_value != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 246 at module with index \'" + apindex.ToString() + "\': " + resp.msg);
                }
                else
                {
                    // Only an exact 4-byte reply is accepted; BitConverter reads it in the
                    // machine's byte order, so on a little-endian host the bytes 01 00 00 00 give
                    // serial number 1.
                    if (resp.data != null && resp.data.Count() == 4)
                        module.SerialNumber = BitConverter.ToUInt32(resp.data, 0);
                    else
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 246 at module with index \'" + apindex.ToString() + "\'. Output Data Length is not 4. Check module or ENGP implemenation.");
                    }
                }


                resp = new engt_response_async_t();
                resp = await _engpclient.ReadAPParameterAsync(apindex, 20000);
                if (resp.return_value != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20000 at module with index \'" + apindex.ToString() + "\': " + resp.msg);
                }
                else
                {
                    if (resp.data != null && resp.data.Count() == 4)
                        module.ModuleCode = (Int32)BitConverter.ToUInt32(resp.data, 0);
                    else
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20000 at module with index \'" + apindex.ToString() + "\'. Output Data Length is 0. Check module or ENGP implemenation.");
                    }
                }


                resp = new engt_response_async_t();
                resp = await _engpclient.ReadAPParameterAsync(apindex, 20093);
                if (resp.return_value != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20093 (HWVersion) at module with index \'" + apindex.ToString() + "\': " + resp.msg);
                }
                else
                {
                    // Only the first byte of the reply is used as the hardware version; any
                    // further bytes are ignored.
                    if (resp.data != null && resp.data.Count() > 0)
                        module.HWVersion = (Byte)resp.data[0];
                    else
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20093 (HWVersion) at module with index \'" + apindex.ToString() + "\'. Output Data Length is 0. Check module or ENGP implemenation.");
                    }
                }
            }
            else
            {
                // A successful call with null data sets no identity fields, so ModuleCode keeps
                // its default and the code-dependent steps below behave as for an unknown module.
                if (resp.data != null)
                {
                    var APInfo = new APBasicInformation.APBasicInformation();
                    // ByteArrayToStructure returns an object that is cast back to the structure
                    // type, and the fields below are copied from the nested identification and
                    // revision sections of that structure.
                    APInfo = (APBasicInformation.APBasicInformation)GenHelpers.ByteArrayToStructure(resp.data, APInfo);

                    module.ProductKey = APInfo.moduleIdentification.revisionData.product_key;
                    module.SerialNumber = APInfo.moduleIdentification.revisionData.fieldbus_serial_number;
                    module.ModuleCode = (Int32)APInfo.moduleIdentification.general.module_code;
                    module.HWVersion = APInfo.moduleIdentification.revisionData.hardware_version;
                    module.OrderText = APInfo.moduleIdentification.revisionData.order_text;
                    // Only this structured path fills OrderText and the device part number; the
                    // per-parameter fallback leaves them unset.
                    module.ZalleviaPartNumberDevice = APInfo.moduleIdentification.revisionData.zallevia_part_number_device;
                }
            }

            // For module codes 150 and 151 the module gets four IOLinkTestDevice handles for
            // channels 0 to 3 sharing the same client and AP index. The first handle is
            // preselected, so SelectedMTUHandle is never null for these codes.
            if (module.ModuleCode == 150 || module.ModuleCode == 151)
            {
                module.MTUHandles = new List<IOLinkTestDevice>();
                for (ushort i = 0; i < 4; i++)
                {
                    module.MTUHandles.Add(new IOLinkTestDevice(this.ENGPClient, apindex, i, this));
                }
                module.IOLTestDevice = true;
                module.IOLDetailsVisible = false;
                module.SelectedMTUHandle = module.MTUHandles.First();
            }


            // The stack version and software revision are read on both the structured and the
            // fallback path and also in slow mode; their failures are logged only.
            resp = new engt_response_async_t();
            resp = await _engpclient.ReadAPParameterAsync(apindex, 20011);
            if (resp.return_value != 0)
            {
                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20011 at module with index \'" + apindex.ToString() + "\': " + resp.msg);
            }
            else
            {
                if (resp.data != null)
                    module.APStackVersion = new ASCIIEncoding().GetString(resp.data).TrimEnd((Char)0);
                else
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20011 at module with index \'" + apindex.ToString() + "\'. Output Data Length is 0. Check module or ENGP implemenation.");
                }
            }

            resp = new engt_response_async_t();
            resp = await _engpclient.ReadAPParameterAsync(apindex, 960);
            if (resp.return_value != 0)
            {
                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 960 at module with index \'" + apindex.ToString() + "\': " + resp.msg);
            }
            else
            {
                // SWRevision matters later: the extended IO-Link port status is read only when
                // this string is non-empty and compares as v1.5.5 or later.
                if (resp.data != null)
                    module.SWRevision = new ASCIIEncoding().GetString(resp.data).TrimEnd((Char)0);
                else
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 960 at module with index \'" + apindex.ToString() + "\'. Output Data Length is 0. Check module or ENGP implemenation.");
                }
            }
            // This check closes the connection before returning, which keeps a cancelled scan from
            // leaving the session open after the common reads.
            if (ct.IsCancellationRequested)
            {
                this._engpclient.Close();
                return module;
            }

            if (!slow)
            {
                // Each counter array holds one entry per subindex 0 to 2, which is passed as the
                // third argument of the read; entries that are never read stay zero.
                UInt16[] CRCFailures = new UInt16[3];
                UInt16[] DecodeErrorCounter = new UInt16[3];
                UInt16[] ProtocolErrorCounter = new UInt16[3];
                UInt16[] InvalidApSlotCounter = new UInt16[3];
                UInt32[] SlotCounter = new UInt32[3];

                for (UInt16 i = 0; i < 3; i++)
                {
                    if (ct.IsCancellationRequested)
                    {
                        this._engpclient.Close();
                        return module;
                    }
                    resp = new engt_response_async_t();
                    // Parameter 20069 is read per subindex, and a transport failure breaks the
                    // loop, so a failure at subindex 1 leaves entries 1 and 2 at zero while entry
                    // 0 is kept.
                    resp = await _engpclient.ReadAPParameterAsync(apindex, 20069, i);
                    if (resp.return_value != 0)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20069 at module with index \'" + apindex.ToString() + "\': " + resp.msg);
                        break;
                    }
                    if (resp.data != null && resp.data.Count() >= 2)
                    {
                        CRCFailures[i] = BitConverter.ToUInt16(resp.data, 0);
                        // A reply of 12 or more bytes has an extended layout: the CRC count at
                        // offset 0, three 16-bit counters at offsets 2, 4 and 6, and a 32-bit slot
                        // counter at offset 8. A 2-byte reply fills only the CRC count.
                        if (resp.data.Count() >= 12)
                        {
                            // ExtendedCRC is set once any subindex returns the long layout and is
                            // not cleared here, so one long reply makes all three extended arrays
                            // get published.
                            module.ExtendedCRC = true;

                            DecodeErrorCounter[i] = BitConverter.ToUInt16(resp.data, 2);
                            ProtocolErrorCounter[i] = BitConverter.ToUInt16(resp.data, 4);
                            InvalidApSlotCounter[i] = BitConverter.ToUInt16(resp.data, 6);
                            SlotCounter[i] = BitConverter.ToUInt32(resp.data, 8);
                        }
                    }
                    else
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20069 at module with index \'" + apindex.ToString() + "\'. Output Data Length is < 2. Check module or ENGP implemenation.");

                    }
                }
                module.CRCFailures = CRCFailures;
                // The extended arrays are published only when the long layout was seen; otherwise
                // the module's existing values for these properties are left untouched.
                if (module.ExtendedCRC)
                {
                    module.DecodeErrorCounter = DecodeErrorCounter;
                    module.ProtocolErrorCounter = ProtocolErrorCounter;
                    module.InvalidApSlotCounter = InvalidApSlotCounter;
                    module.SlotCounter = SlotCounter;
                }

                // Master modules that reported only the short 20069 layout get their invalid-slot
                // counts from parameter 20070 instead, again one read per subindex.
                if (!module.ExtendedCRC && APHelpers.IsAPMasterModule(module.ModuleCode))
                {
                    for (UInt16 i = 0; i < 3; i++)
                    {
                        resp = new engt_response_async_t();
                        resp = await _engpclient.ReadAPParameterAsync(apindex, 20070 /* tInvalidApSlotCounter */, i);
                        if (resp.return_value != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20070 (Invalid AP Slot Counter) at module with index \'" + apindex.ToString() + "\': " + resp.msg);
                            break;
                        }
                        if (resp.data != null && resp.data.Count() == 2)
                        {
                            InvalidApSlotCounter[i] = BitConverter.ToUInt16(resp.data, 0);
                        }
                        else
                        {
                            module.InvalidApSlotCounter[i] = 0;
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20070 (Invalid AP Slot Counter) at module with index \'" + apindex.ToString() + "\'. Output Data Length is not equal to 2. Check module or ENGP implemenation.");
                        }
                    }
                    // The local array is assigned even after a break or a bad length, so
                    // subindexes that were not read successfully report zero.
                    module.InvalidApSlotCounter = InvalidApSlotCounter;
                }

                resp = new engt_response_async_t();
                resp = await _engpclient.ReadAPParameterAsync(apindex, 20085 /* Asic temperature */);
                if (resp.return_value != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20085 (ASIC temperature) at module with index \'" + apindex.ToString() + "\': " + resp.msg);
                }
                else
                {
                    if (resp.data != null && resp.data.Count() == 2)
                        module.AsicTemperature = (Int16)BitConverter.ToUInt16(resp.data, 0);
                    else
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20085 (ASIC temperature) at module with index \'" + apindex.ToString() + "\'. Output Data Length is 0. Check module or ENGP implemenation.");
                    }
                }

                resp = new engt_response_async_t();
                resp = await _engpclient.ReadAPParameterAsync(apindex, 20087 /* Uel/sen */);
                if (resp.return_value != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20087 (Uel/sen) at module with index \'" + apindex.ToString() + "\': " + resp.msg);
                }
                else
                {
                    if (resp.data != null && resp.data.Count() == 2)
                        module.UElsen = (UInt16)BitConverter.ToUInt16(resp.data, 0);
                    else
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20087 (Uel/sen) at module with index \'" + apindex.ToString() + "\'. Output Data Length is 0. Check module or ENGP implemenation.");
                    }
                }

                // Uload is read only for module codes that APHelpers does not mark as lacking it;
                // for the others ULoad keeps its previous value.
                if (APHelpers.HasNotUload(module.ModuleCode) == false)
                {

                    resp = new engt_response_async_t();
                    resp = await _engpclient.ReadAPParameterAsync(apindex, 20088 /* Uload */);
                    if (resp.return_value != 0)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20088 (Uload) at module with index \'" + apindex.ToString() + "\': " + resp.msg);
                    }
                    else
                    {
                        if (resp.data != null && resp.data.Count() == 2)
                            module.ULoad = (UInt16)BitConverter.ToUInt16(resp.data, 0);
                        else
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20088 (Uload) at module with index \'" + apindex.ToString() + "\'. Output Data Length is 0. Check module or ENGP implemenation.");
                        }
                    }

                }

                // A fresh collection is created on each call, so link entries from an earlier scan
                // of the same module object are discarded.
                module.LinkInformation = new ObservableCollection<LinkInformation>();
                for (UInt16 i = 0; i < 3; i++)
                {
                    resp = new engt_response_async_t();
                    resp = await _engpclient.ReadAPParameterAsync(apindex, 20089 /* LinkInformation */, i);
                    if (resp.return_value != 0)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20089 (LinkInformation) at module with index \'" + apindex.ToString() + "\': " + resp.msg);
                        break;
                    }
                    // Empty replies are skipped rather than replaced in place, so entries shift.
                    // For example, if subindex 1 returns no data, subindexes 0 and 2 occupy
                    // positions 0 and 1.
                    if (resp.data != null && resp.data.Count() > 0)
                    {
                        module.LinkInformation.Add(new LinkInformation(resp.data));
                    }
                    else
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20089 (LinkInformation) at module with index \'" + apindex.ToString() + "\'. Output Data Length is 0. Check module or ENGP implemenation.");
                    }
                }
                // Padding with default LinkInformation objects guarantees exactly three entries,
                // because the loop adds at most three; consumers can index 0 to 2 even after a
                // failed or short read.
                while (module.LinkInformation.Count < 3)
                {
                    module.LinkInformation.Add(new LinkInformation());
                }


                resp = new engt_response_async_t();
                resp = await _engpclient.ReadAPParameterAsync(apindex, 20092 /* Uptime */);
                if (resp.return_value != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20092 (Uptime) at module with index \'" + apindex.ToString() + "\': " + resp.msg);
                }
                else
                {
                    if (resp.data != null && resp.data.Count() == 4)
                    {
                        // The 4-byte reply is a count of seconds. For example, 90061 seconds is 1
                        // day, 1 hour, 1 minute and 1 second, which this format renders as "1d,
                        // 01:01:01".
                        TimeSpan time = TimeSpan.FromSeconds(Convert.ToDouble(BitConverter.ToUInt32(resp.data, 0)));
                        module.Uptime = time.ToString("d'd, 'hh\\:mm\\:ss");
                    }
                    else
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20092 (Uptime) at module with index \'" + apindex.ToString() + "\'. Output Data Length is not 4. Check module or ENGP implemenation.");
                    }
                }

                // A last cancellation check runs before the per-port IO-Link reads, which are the
                // longest part of the scan at up to seven reads for each of the four ports.
                if (ct.IsCancellationRequested)
                {
                    this._engpclient.Close();
                    return module;
                }

                List<IOLDevice> deviceList = null;
                // IO-Link modules, whether known by code or by the IOLinkSupport flag, get one
                // IOLDevice per port 0 to 3. Each port's reads are independent, so a failure only
                // leaves that value at its default.
                if (APHelpers.IsIOLModule(module.ModuleCode) || module.IOLinkSupport)
                {
                    deviceList = new List<IOLDevice>();
                    for (int portNr = 0; portNr < 4; portNr++)
                    {
                        // These defaults survive any failed or wrong-length read, so a port with
                        // no answers still produces a device with zero lengths and "n/a" strings.
                        byte processDataLengthIn = 0, processDataLengthOut = 0, frameCapabilities = 0;
                        string productID = "n/a", productName = "n/a", vendorID = "n/a", vendorName = "n/a", serialNumber = "n/a";
                        ushort MSCMeasurementListID = 0;
                        UInt32 portQualifier = 0;
                        UInt16 diagnosticInformationBitmask = 0;
                        IOLPortStatusExtended extStatus = null;

                        resp = new engt_response_async_t();
                        resp = await _engpclient.ReadAPParameterAsync(apindex, 20071, (UInt16)portNr);
                        if (resp.return_value != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20071 at module with index \'" + apindex.ToString() + "\': " + resp.msg);
                        }
                        else
                        {
                            // The process data length parameters must be exactly one byte; any
                            // other length is logged and leaves the value at zero.
                            if (resp.data != null && resp.data.Count() == 1)
                                processDataLengthIn = (byte)resp.data[0];
                            else
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20071 at module with index \'" + apindex.ToString() + "\'. Output Data Length is 0. Check module or ENGP implemenation.");
                            }
                        }

                        resp = new engt_response_async_t();
                        resp = await _engpclient.ReadAPParameterAsync(apindex, 20074, (UInt16)portNr);
                        if (resp.return_value != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20074 at module with index \'" + apindex.ToString() + "\': " + resp.msg);
                        }
                        else
                        {
                            if (resp.data != null && resp.data.Count() == 1)
                                processDataLengthOut = (byte)resp.data[0];
                            else
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20074 at module with index \'" + apindex.ToString() + "\'. Output Data Length is 0. Check module or ENGP implemenation.");
                            }
                        }

                        resp = new engt_response_async_t();
                        resp = await _engpclient.ReadAPParameterAsync(apindex, 20076, (UInt16)portNr);
                        if (resp.return_value != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20076 at module with index \'" + apindex.ToString() + "\': " + resp.msg);
                        }
                        else
                        {
                            if (resp.data != null && resp.data.Count() == 1)
                                frameCapabilities = (byte)resp.data[0];
                            else
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20076 at module with index \'" + apindex.ToString() + "\'. Output Data Length is 0. Check module or ENGP implemenation.");
                            }
                        }

                        resp = new engt_response_async_t();
                        resp = await _engpclient.ReadAPParameterAsync(apindex, 20078, (UInt16)portNr);
                        if (resp.return_value != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20078 at module with index \'" + apindex.ToString() + "\': " + resp.msg);
                        }
                        else
                        {
                            if (resp.data != null && resp.data.Count() == 2)
                                MSCMeasurementListID = BitConverter.ToUInt16(resp.data, 0);
                            else
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20078 at module with index \'" + apindex.ToString() + "\'. Output Data Length is 0. Check module or ENGP implemenation.");
                            }
                        }

                        resp = new engt_response_async_t();
                        resp = await _engpclient.ReadAPParameterAsync(apindex, 20079, (UInt16)portNr);
                        if (resp.return_value != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20079 at module with index \'" + apindex.ToString() + "\': " + resp.msg);
                        }
                        else
                        {
                            if (resp.data != null && resp.data.Count() == 4)
                                portQualifier = BitConverter.ToUInt32(resp.data, 0);
                            else
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20079 at module with index \'" + apindex.ToString() + "\'. Output Data Length is 0. Check module or ENGP implemenation.");
                            }
                        }

                        resp = new engt_response_async_t();
                        resp = await _engpclient.ReadAPParameterAsync(apindex, 20077, (UInt16)portNr);
                        if (resp.return_value != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20077 at module with index \'" + apindex.ToString() + "\': " + resp.msg);
                        }
                        else
                        {
                            if (resp.data != null && resp.data.Count() == 2)
                                diagnosticInformationBitmask = BitConverter.ToUInt16(resp.data, 0);
                            else
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20077 at module with index \'" + apindex.ToString() + "\'. Output Data Length is 0. Check module or ENGP implemenation.");
                            }
                        }

                        // The extended port status exists only from software revision v1.5.5 on;
                        // for older or empty revisions extStatus stays null and the device is
                        // built without it.
                        if (module.SWRevision != "" && GenHelpers.IsVersionEqualLater(module.SWRevision, "v1.5.5"))
                        {
                            resp = new engt_response_async_t();
                            resp = await ENGPClient.ReadAPParameterAsync(apindex, 20777, (UInt16)portNr);
                            if (resp.return_value != 0)
                            {
                                CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20777 at module with index '{apindex}': {resp.msg}");
                            }
                            else if (resp.data != null && resp.data.Count() >= 28)
                            {
                                // Offsets 0 to 6 and 8 to 11 are single-byte fields, and offset 7
                                // is not read.
                                byte cqOperMode = resp.data[0];
                                byte actRevision = resp.data[1];
                                byte frameType = resp.data[2];
                                byte receivedData = resp.data[3];
                                byte mobileInfoBitmask = resp.data[4];
                                byte actCycleTimeBase = resp.data[5];
                                byte configuredVendorID = resp.data[6];
                                byte frameTypeCapability = resp.data[8];
                                byte maxEventCapability = resp.data[9];
                                byte minCycleTimeBase = resp.data[10];

                                byte flags = resp.data[11];

                                // The four error counters are 32-bit values at offsets 12, 16, 20
                                // and 24, the last of which ends exactly at the 28-byte minimum.
                                uint uartErrorCounter = BitConverter.ToUInt32(resp.data, 12);
                                uint timeseqErrorCounter = BitConverter.ToUInt32(resp.data, 16);
                                uint checksumErrorCounter = BitConverter.ToUInt32(resp.data, 20);
                                uint modeErrorCounter = BitConverter.ToUInt32(resp.data, 24);

                                // Longer replies carry optional tails. A reply of 32 bytes or more
                                // adds the configured PP value at offset 28, and one of 44 bytes
                                // or more adds three more values at offsets 32, 36 and 40. A
                                // 36-byte reply therefore fills only the first of these, and the
                                // other three are 0.
                                int configuredDevicePPValue = resp.data.Count() >= 32 ? (int)BitConverter.ToUInt32(resp.data, 28) : 0;
                                int configuredDeviceProductIDValue = resp.data.Count() >= 44 ? (int)BitConverter.ToUInt32(resp.data, 32) : 0;
                                int actualDeviceProductIDValue = resp.data.Count() >= 44 ? (int)BitConverter.ToUInt32(resp.data, 36) : 0;
                                int actualDevicePPValue = resp.data.Count() >= 44 ? (int)BitConverter.ToUInt32(resp.data, 40) : 0;


                                extStatus = new IOLPortStatusExtended(cqOperMode, actRevision, frameType, receivedData, mobileInfoBitmask,
                                    actCycleTimeBase, configuredVendorID, frameTypeCapability, maxEventCapability, minCycleTimeBase,
                                    flags, uartErrorCounter, timeseqErrorCounter, checksumErrorCounter, modeErrorCounter,
                                    (UInt32)configuredDevicePPValue, (UInt32)configuredDeviceProductIDValue, (UInt32)actualDeviceProductIDValue, (UInt32)actualDevicePPValue);
                            }
                            else
                            {
                                CreateLogEntry(LogLevel.Error, $"Failed to read AP Parameter 20777 at module with index '{apindex}'. Output Data Length is < 28. Check module or ENGP implemenation.");
                            }
                        }

                        // Ports are numbered from 1 in the device list, so port index 0 becomes
                        // device 1. The identity strings are passed as "n/a" because no read in
                        // this method fills them.
                        deviceList.Add(new IOLDevice(portNr + 1, processDataLengthIn, processDataLengthOut, frameCapabilities,
                            MSCMeasurementListID, portQualifier, diagnosticInformationBitmask,
                            new SMITCP_Handling.Direct_Parameter_Page(), productID, "", productName, vendorID, vendorName, serialNumber,
                            extStatus, module));

                    }
                    // The list replaces IOLDeviceList only on this path; modules that take neither
                    // branch keep whatever list they already had.
                    module.IOLDeviceList = deviceList;
                }
                else if (module.ModuleCode == 147)
                {
                    // Module code 147 gets eight placeholder devices numbered 1 to 8 with zero
                    // lengths, empty strings and no extended status, since none of its port
                    // parameters are read here.
                    deviceList = new List<IOLDevice>();
                    for (int i = 0; i < 8; i++)
                    {
                        deviceList.Add(new IOLDevice(i + 1,
                            0, //processDataLengthPdIn,
                            0, //processDataLengthPdOut,
                            0, //frameCapabilities,
                            0, //_mscMeasurementListID,
                            0, //C_Q,
                            0, //_diagnosticInformationBitmask,
                            new SMITCP_Handling.Direct_Parameter_Page(), //DPP4_Container,
                            "", //productName,
                            "", //productID,
                            "",
                            "", //vendorName,
                            "", //vendorID,
                            "", //serialNumber,
                            null,
                            module));
                    }
                    module.IOLDeviceList = deviceList;
                }
                deviceList = null;
            }

            // Both strings start empty, but GetImagePath overwrites them together with the offset
            // table through its out parameters.
            var imagesource = type = string.Empty;
            double[,]? imageoffset;

            // The display type, image path and port-offset table are all looked up from the module
            // code alone, so a module whose code could not be read gets whatever APHelpers returns
            // for the default code.
            APHelpers.GetImagePath(module.ModuleCode, out type, out imagesource, out imageoffset);

            module.Type = type;
            module.ImagePath = imagesource;
            module.ImagePortOffset = imageoffset;

            // Pack URIs are kept as they are, while any other path is treated as relative to the
            // running assembly's folder and combined with it.
            if (!module.ImagePath.Contains("pack://"))
                module.ImagePath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), module.ImagePath);


            // DebugPage is a property of the view model, not of the module, so each call for a
            // matching code overwrites it, and other codes leave the previous value in place.
            switch (module.ModuleCode)
            {
                case 0x2081:
                case 0x3081:
                case 0x3082:
                case 0x3083:
                    // A debug page address is built only when the AP master is in use and its
                    // address is known; otherwise DebugPage keeps its previous value.
                    if (_useapmaster && _apmasteraddress != null)
                        DebugPage = "http://" + _apmasteraddress.ToString() + "/debug.htm";
                    break;
                case 0x2083:
                case 0x2084:
                case 0x2085:
                case 0x3085:
                case 0x3086:
                    if (_useapmaster && _apmasteraddress != null)
                        DebugPage = "http://" + _apmasteraddress.ToString() + "/cgi-bin/ap-debug";
                    break;
            }

            // SubVisible uses the same conditions as the device-list branches above, but it is set
            // even in slow mode, when no device list was built in this call.
            if (APHelpers.IsIOLModule(module.ModuleCode) || module.ModuleCode == 147 || module.IOLinkSupport)
            {
                module.SubVisible = true;
            }

            // The connection is closed on the normal exit path; the cancellation exits above close
            // it themselves before returning.
            _engpclient?.Close();
            return module;
        }
    }
}
