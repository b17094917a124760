/*
 * Builds APModule objects for the modules of an AP system. It reads acyclic AP parameters through
 * the ENGP client and IO-Link port data through the SMI client. UpdateAPSystem starts a background
 * scan. UpdateAPSystemThread finds the master index, calls GetModuleInfos for it and, depending on
 * the master's module code, for indices 1 and 2, then adds the results to APList. GetModuleInfos
 * calls Init on the ENGP client itself and closes the connection when done, so
 * UpdateAPSystemThread closes its own probing connection before calling it. FillModuleInfos merges
 * device-list records into an existing module and may look up a golden device address, and
 * GetModuleSMIInfos adds names and revisions to IO-Link ports that are running.
 */
using AP_Tool;
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using AP_Tool.ObjectModels.APBasicInformation;
using Json_Handling;
using Newtonsoft.Json.Linq;
using ENGPv2_Handling;
using SMITCP_Handling;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
        /// <summary>
        /// Reads the direct parameter page and ISDU indices 16, 18, 21, 22 and 23 for at most the
        /// first four IO-Link ports, storing the ISDU results as vendor name, product name, serial
        /// number, hardware and firmware revision. Ports are 1-based on the SMI side, so list slot
        /// 0 is port 1. Only ports in OPERATE or PREOPERATE status are queried; the others keep the
        /// values they already had, such as the placeholders GetModuleInfos passes in. The method
        /// does nothing when IOLDeviceList is null and stops early when the list has fewer than
        /// four entries. Cancellation is checked once per port, so a port whose reads have started
        /// finishes first.
        /// </summary>
        public void GetModuleSMIInfos(ushort apindex, ref APModule module, CancellationToken ct)
        {
            string sResponse = null;
            byte[] isduData = null;
            Direct_Parameter_Page dpPage = new Direct_Parameter_Page();
            if (module.IOLDeviceList == null)
                return;

            for (byte apSlot = 0; apSlot < 4; apSlot++)
            {
                if (ct.IsCancellationRequested)
                    return;
                if (module.IOLDeviceList.Count <= apSlot)
                    break;
                if (module.IOLDeviceList[apSlot].Status == IOLPortStatus.OPERATE || module.IOLDeviceList[apSlot].Status == IOLPortStatus.PREOPERATE)
                {
                    // A nonzero return counts as failure; it is logged and the ISDU reads for the
                    // same port still run.
                    if (SMIClient.ReadDirectParameterPage(apindex, (byte)(apSlot + 1), ref dpPage, ref sResponse) != 0)
                        CreateLogEntry(LogLevel.Error, "Failed to read direct parameter page of APModule/IOLDevice: " + apindex + "/" + (apSlot + 1) + "." + sResponse);

                    // The same page variable is reused for every port, so a failed read still
                    // assigns it, holding the page of the port read before.
                    module.IOLDeviceList[apSlot].DPPage = dpPage;
                    // Each successful ISDU read decodes the whole buffer as UTF-8, so trailing
                    // zero bytes stay in the string, unlike the ASCII reads in GetModuleInfos,
                    // which trim them. A failed read leaves the property as it was.
                    if (SMIClient.ReadISDU(apindex, (byte)(apSlot + 1), 16, 0, ref isduData, ref sResponse) == 0)
                    {
                        module.IOLDeviceList[apSlot].VendorName = System.Text.Encoding.UTF8.GetString(isduData);
                    }
                    if (SMIClient.ReadISDU(apindex, (byte)(apSlot + 1), 18, 0, ref isduData, ref sResponse) == 0)
                    {
                        module.IOLDeviceList[apSlot].ProductName = System.Text.Encoding.UTF8.GetString(isduData);
                    }
                    if (SMIClient.ReadISDU(apindex, (byte)(apSlot + 1), 21, 0, ref isduData, ref sResponse) == 0)
                    {
                        module.IOLDeviceList[apSlot].SerialNumber = System.Text.Encoding.UTF8.GetString(isduData);
                    }
                    if (SMIClient.ReadISDU(apindex, (byte)(apSlot + 1), 22, 0, ref isduData, ref sResponse) == 0)
                    {
                        module.IOLDeviceList[apSlot].HWRevision = System.Text.Encoding.UTF8.GetString(isduData);
                    }
                    if (SMIClient.ReadISDU(apindex, (byte)(apSlot + 1), 23, 0, ref isduData, ref sResponse) == 0)
                    {
                        module.IOLDeviceList[apSlot].FWRevision = System.Text.Encoding.UTF8.GetString(isduData);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the blocking GetModuleInfos on a thread-pool task so the caller can await it. The
        /// returned module is not null, because GetModuleInfos creates it before any check.
        /// </summary>
        public async Task<APModule> GetModuleInfosAsync(ushort apindex, bool xISDUAccess, bool slow)
        {
            return await Task<APModule>.Factory.StartNew(() =>
            {
                GetModuleInfos(apindex, out var module, slow);
                return module;
            });
        }

        /// <summary>
        /// Fills a new APModule for one AP index. Identification comes from the AP
        /// basic-information block when that can be read, otherwise from the separate parameters
        /// 791, 246, 20000 and 20093. Stack version and software revision are read in every mode
        /// that gets past the identification step. When slow is false, the diagnostic counters,
        /// voltages, temperature, link data, uptime and per-port IO-Link data are read too. The
        /// module is assigned before any check, so out is non-null even after an early return; it
        /// then holds APIndex and whatever had been read up to that point.
        /// </summary>
        public void GetModuleInfos(ushort apindex, out APModule module, bool slow)
        {
            string sResponse;
            module = new APModule(ENGPClient, this);
            module.APIndex = apindex;

            sResponse = "";
            byte[] bOutData = null;
            // Without a client the module keeps only its index, since every later step needs the
            // connection.
            if (_engpclient==null) return;
            // A nonzero Init result ends the scan of this index with a warning before any
            // parameter is read.
            if (ENGPClient.Init(DevMode,ref sResponse, ENGTOption, ref certificationInfo) != 0)
            {
                CreateLogEntry(LogLevel.Warning, "Failed to initialize ENGT connection.");
                return;
            }

            // On success the basic-information block replaces the four separate reads of the
            // fallback branch. It also supplies OrderText and ZalleviaPartNumberDevice, which the
            // fallback does not set.
            if (_engpclient.GetAPBasicInformation(apindex, 0, ref bOutData, ref sResponse) != 0)
            {
                CreateLogEntry(LogLevel.Debug, "Failed to get AP Basic Info: " + sResponse);

                // Product key acyc 791
                if (_engpclient.ReadAPParameter(apindex, 791, 0, ref bOutData, ref sResponse) != 0)
                {
                    // The product key is the one fallback read whose failure ends the whole
                    // method. The connection is closed and the module is returned with only its
                    // index set.
                    _engpclient?.Close();
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 791 at module with index '" + apindex + "': " + sResponse);
                    return;
                }
                if (bOutData != null)
                {
                    // Decoded as ASCII with trailing NUL bytes trimmed, so a fixed-size field such
                    // as "ABC\0\0" becomes "ABC".
                    module.ProductKey = new System.Text.ASCIIEncoding().GetString(bOutData).TrimEnd('\0');
                }
                else
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 791 at module with index '" + apindex + ". Output Data Length is 0. Check module or ENGP implemenation.");
                }



                // Serial number acyc 246
                if (_engpclient.ReadAPParameter(apindex, 246, 0, ref bOutData, ref sResponse) != 0)
                {
                    // Only an answer of exactly four bytes is accepted. BitConverter reads it in
                    // host byte order, so on a little-endian machine the bytes 0x01 0x00 0x00 0x00
                    // give 1.
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 246 at module with index '" + apindex + "': " + sResponse);
                }
                else if (bOutData != null && bOutData.Count() == 4)
                {
                    module.SerialNumber = (uint)BitConverter.ToUInt32(bOutData, 0);
                }
                else
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 246 at module with index '" + apindex + "'. Output Data Length is not 4. Check module or ENGP implemenation.");
                }



                // Module Code acyc 20000
                if (_engpclient.ReadAPParameter(apindex, 20000, 0, ref bOutData, ref sResponse) != 0)
                {
                    // ModuleCode drives most later branches: test devices, IO-Link ports, image,
                    // debug page and SubVisible. When this read fails, the code stays as the
                    // APModule constructor left it.
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20000 at module with index '" + apindex + "': " + sResponse);
                }
                else if (bOutData != null && bOutData.Count() == 4)
                {
                    module.ModuleCode = (int)BitConverter.ToUInt32(bOutData, 0);
                }
                else
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20000 at module with index '" + apindex + "'. Output Data Length is 0. Check module or ENGP implemenation.");
                }

                // HW Version acyc 20093
                if (_engpclient.ReadAPParameter(apindex, 20093, 0, ref bOutData, ref sResponse) != 0)
                {
                    // Only the first byte of the answer is kept as the hardware version; longer
                    // answers are accepted and cut to that byte.
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20093 (HWVersion) at module with index '" + apindex + "': " + sResponse);
                }
                else if (bOutData != null && bOutData.Count() > 0)
                {
                    module.HWVersion = bOutData[0];
                }
                else
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20093 (HWVersion) at module with index '" + apindex + "'. Output Data Length is 0. Check module or ENGP implemenation.");
                }
            }
            else if (bOutData != null)
            {
                // Reached only when the basic-info call succeeded and returned data; a successful
                // call with a null buffer leaves every identification field unset.
                APBasicInformation basicInfo = new APBasicInformation();

                // The raw answer is mapped onto the APBasicInformation layout, and the fields
                // below are copied out of its nested general and revision sections.
                basicInfo = (APBasicInformation)GenHelpers.ByteArrayToStructure(bOutData, basicInfo);
                module.ProductKey = basicInfo.moduleIdentification.revisionData.product_key;
                module.SerialNumber = basicInfo.moduleIdentification.revisionData.fieldbus_serial_number;
                module.ModuleCode = (int)basicInfo.moduleIdentification.general.module_code;
                module.HWVersion = basicInfo.moduleIdentification.revisionData.hardware_version;
                module.OrderText = basicInfo.moduleIdentification.revisionData.order_text;
                module.ZalleviaPartNumberDevice = basicInfo.moduleIdentification.revisionData.zallevia_part_number_device;
            }


            // Module codes 150 and 151 get four IOLinkTestDevice handles with indices 0 to 3. The
            // first handle becomes the selected one, and the regular IO-Link details are hidden
            // for these modules.
            if (module.ModuleCode == 150 || module.ModuleCode == 151)
            {
                module.MTUHandles = new List<IOLinkTestDevice>();
                for (ushort mtuIndex = 0; mtuIndex < 4; mtuIndex++)
                {
                    module.MTUHandles.Add(new IOLinkTestDevice(ENGPClient, apindex, mtuIndex, this));
                }
                module.IOLTestDevice = true;
                module.IOLDetailsVisible = false;
                module.SelectedMTUHandle = module.MTUHandles.First();
            }


            // AP Stack Version acyc 20011
            if (_engpclient.ReadAPParameter(apindex, 20011, 0, ref bOutData, ref sResponse) != 0)
            {
                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20011 at module with index '" + apindex + "': " + sResponse);
            }
            else if (bOutData != null)
            {
                // Decoded as ASCII with trailing NULs trimmed, like the product key.
                module.APStackVersion = new System.Text.ASCIIEncoding().GetString(bOutData).TrimEnd('\0');
            }
            else
            {
                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20011. Output Data Length is 0. Check module or ENGP implemenation.");
            }


            // SW Revision acyc 960
            if (_engpclient.ReadAPParameter(apindex, 960, 0, ref bOutData, ref sResponse) != 0)
            {
                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 960 at module with index '" + apindex + "': " + sResponse);
            }
            else if (bOutData != null)
            {
                // SWRevision is tested further down before the extended port status is read.
                // FillModuleInfos also passes it to GetGDIPAddress, which parses it as a version.
                module.SWRevision = new System.Text.ASCIIEncoding().GetString(bOutData).TrimEnd('\0');
            }
            else
            {
                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 960. Output Data Length is 0. Check module or ENGP implemenation.");
            }

            // The diagnostic block runs only when slow is false. With slow set, the module keeps
            // just identification, versions, image and debug page, and IOLDeviceList stays unset.
            if (!slow)
            {
                // Each array has one slot per subindex 0 to 2. A slot whose read fails, or that is
                // skipped after a break, stays 0.
                ushort[] crcfailures = new ushort[3];
                ushort[] decodeErrorCounter = new ushort[3];
                ushort[] protocolErrorCounter = new ushort[3];
                ushort[] invalidApSlotCounter = new ushort[3];
                uint[] slotCounter = new uint[3];

                // Get PN IO CRC Failure counters
                for (ushort i = 0; i < 3; i++)
                {
                    // A failed read stops the loop, so later subindices are not tried. A short
                    // answer only logs and moves on to the next subindex.
                    if (_engpclient.ReadAPParameter(apindex, 20069, i, ref bOutData, ref sResponse) != 0)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20069 at module with index '" + apindex + "': " + sResponse);
                        break;
                    }
                    if (bOutData != null && bOutData.Count() >= 2)
                    {
                        crcfailures[i] = BitConverter.ToUInt16(bOutData, 0);
                        // An answer of 12 bytes or more has the extended layout: CRC failures at
                        // offset 0, decode errors at 2, protocol errors at 4 and invalid AP slots
                        // at 6, each 16-bit, then a 32-bit slot counter at 8. One such answer for
                        // any subindex marks the module as extended, and all four extended arrays
                        // are then published.
                        if (bOutData.Count() >= 12)
                        {
                            module.ExtendedCRC = true;
                            decodeErrorCounter[i] = BitConverter.ToUInt16(bOutData, 2);
                            protocolErrorCounter[i] = BitConverter.ToUInt16(bOutData, 4);
                            invalidApSlotCounter[i] = BitConverter.ToUInt16(bOutData, 6);
                            slotCounter[i] = BitConverter.ToUInt32(bOutData, 8);


                        }
                    }
                    else
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20069. Output Data Length is < 2. Check module or ENGP implemenation.");
                    }
                }
                // CRCFailures is published even when some reads failed, with zeros for the slots
                // not filled.
                module.CRCFailures = crcfailures;
                if (module.ExtendedCRC)
                {
                    module.DecodeErrorCounter = decodeErrorCounter;
                    module.ProtocolErrorCounter = protocolErrorCounter;
                    module.InvalidApSlotCounter = invalidApSlotCounter;
                    module.SlotCounter = slotCounter;
                }

                // Get AP IO CRC Failure counters
                if (!module.ExtendedCRC && APHelpers.IsAPMasterModule(module.ModuleCode))
                {
                    // Parameter 20070 is read only for master modules whose CRC answers had no
                    // extended part, since the extended layout already carries this counter. It
                    // refills the same array, and an answer of the wrong length stores 0 for that
                    // subindex.
                    for (ushort i = 0; i < 3; i++)
                    {
                        if (_engpclient.ReadAPParameter(apindex, 20070, i, ref bOutData, ref sResponse) != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20070 (Invalid AP Slot Counter) at module with index '" + apindex + "': " + sResponse);
                            break;
                        }
                        if (bOutData != null && bOutData.Count() == 2)
                        {
                            invalidApSlotCounter[i] = BitConverter.ToUInt16(bOutData, 0);
                        }
                        else
                        {
                            invalidApSlotCounter[i] = 0;
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20070 (Invalid AP Slot Counter). Output Data Length is not equal to 2. Check module or ENGP implemenation.");
                        }
                    }
                    module.InvalidApSlotCounter = invalidApSlotCounter;
                }

                // Temperature
                if (_engpclient.ReadAPParameter(apindex, 20085, 0, ref bOutData, ref sResponse) != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20085 (ASIC temperature) at module with index '" + apindex + "': " + sResponse);
                }
                else if (bOutData != null && bOutData.Count() == 2)
                {
                    // Read as a signed 16-bit value, so the bytes 0xF6 0xFF on a little-endian
                    // host give -10. Only a two-byte answer is accepted.
                    module.AsicTemperature = BitConverter.ToInt16(bOutData, 0);
                }
                else
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20085 (ASIC temperature). Output Data Length is 0. Check module or ENGP implemenation.");
                }

                // UAUX
                if (_engpclient.ReadAPParameter(apindex, 20087, 0, ref bOutData, ref sResponse) != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20087 (Uel/sen) at module with index '" + apindex + "': " + sResponse);
                }
                else if (bOutData != null && bOutData.Count() == 2)
                {
                    // Stored as an unsigned 16-bit value, and only from an answer of exactly two
                    // bytes.
                    module.UElsen = BitConverter.ToUInt16(bOutData, 0);
                }
                else
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20087 (Uel/sen). Output Data Length is 0. Check module or ENGP implemenation.");
                }

                // UCC
                if (!APHelpers.HasNotUload(module.ModuleCode))
                {
                    // Skipped for module codes that APHelpers.HasNotUload reports, which leaves
                    // ULoad unset for them.
                    if (_engpclient.ReadAPParameter(apindex, 20088, 0, ref bOutData, ref sResponse) != 0)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20088 (Uload) at module with index '" + apindex + "': " + sResponse);
                    }
                    else if (bOutData != null && bOutData.Count() == 2)
                    {
                        module.ULoad = BitConverter.ToUInt16(bOutData, 0);
                    }
                    else
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20088 (Uload). Output Data Length is 0. Check module or ENGP implemenation.");
                    }
                }

                // Rebuilt on each call, and it always ends with exactly three entries: the ones
                // that were read first, then defaults. A failed or empty subindex is not replaced
                // in place, so later entries move forward. With subindex 1 empty, the list is link
                // 0, link 2, default.
                module.LinkInformation = new ObservableCollection<LinkInformation>();
                // Link Information
                for (ushort i = 0; i < 3; i++)
                {
                    if (_engpclient.ReadAPParameter(apindex, 20089, i, ref bOutData, ref sResponse) != 0)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20089 (LinkInformation) at module with index '" + apindex + "': " + sResponse);
                        break;
                    }
                    if (bOutData != null && bOutData.Count() > 0)
                    {
                        module.LinkInformation.Add(new LinkInformation(bOutData));
                        continue;
                    }
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20089 (LinkInformation). Output Data Length is 0. Check module or ENGP implemenation.");
                }
                while (module.LinkInformation.Count < 3)
                    module.LinkInformation.Add(new LinkInformation());

                // UpTime
                if (_engpclient.ReadAPParameter(apindex, 20092, 0, ref bOutData, ref sResponse) != 0)
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20092 (Uptime) at module with index '" + apindex + "': " + sResponse);
                }
                else if (bOutData != null && bOutData.Count() == 4)
                {
                    // The 32-bit seconds count is formatted as days, then hh:mm:ss. For example,
                    // 93784 seconds becomes "1d, 02:03:04".
                    TimeSpan ts = TimeSpan.FromSeconds(Convert.ToDouble(BitConverter.ToUInt32(bOutData, 0)));
                    module.Uptime = ts.ToString(@"d'd, 'hh\:mm\:ss");
                }
                else
                {
                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20092 (Uptime). Output Data Length is not 4. Check module or ENGP implemenation.");
                }

                // ports stays null for modules that are neither IO-Link modules nor code 147, and
                // IOLDeviceList is then left unset.
                List<IOLDevice> ports = null;
                if (APHelpers.IsIOLModule(module.ModuleCode))
                {
                    ports = new List<IOLDevice>();
                    for (int i = 0; i < 4; i++)
                    {
                        // These are the values kept when a read fails: zeros for the numeric
                        // fields and "n/a" for the text fields. No read in this loop replaces the
                        // text fields; GetModuleSMIInfos can fill them later for running ports.
                        byte status = 0;
                        byte cycletime = 0;
                        byte vendor = 0;
                        string vendorName = "n/a";
                        string productName = "n/a";
                        string serialNumber = "n/a";
                        string hwRevision = "n/a";
                        string fwRevision = "n/a";
                        ushort deviceId = 0;
                        uint vendorId = 0;
                        ushort realCustomConfigurationID = 0;

                        // Status
                        if (_engpclient.ReadAPParameter(apindex, 20071, (ushort)i, ref bOutData, ref sResponse) != 0)
                        {
                            // Each of the six per-port reads uses the 0-based port as subindex and
                            // accepts only its exact expected length: 1, 1, 1, 2, 4 and 2 bytes in
                            // order. A mismatch logs and keeps the default, and the loop
                            // continues.
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20071 at module with index '" + apindex + "': " + sResponse);
                        }
                        else if (bOutData != null && bOutData.Count() == 1)
                        {
                            status = bOutData[0];
                        }
                        else
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20071. Output Data Length is 0. Check module or ENGP implemenation.");
                        }
                        // Cycletime
                        if (_engpclient.ReadAPParameter(apindex, 20074, (ushort)i, ref bOutData, ref sResponse) != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20074 at module with index '" + apindex + "': " + sResponse);
                        }
                        else if (bOutData != null && bOutData.Count() == 1)
                        {
                            cycletime = bOutData[0];
                        }
                        else
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20074. Output Data Length is 0. Check module or ENGP implemenation.");
                        }
                        // Vendor
                        if (_engpclient.ReadAPParameter(apindex, 20076, (ushort)i, ref bOutData, ref sResponse) != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20076 at module with index '" + apindex + "': " + sResponse);
                        }
                        else if (bOutData != null && bOutData.Count() == 1)
                        {
                            vendor = bOutData[0];
                        }
                        else
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20076. Output Data Length is 0. Check module or ENGP implemenation.");
                        }
                        // Device Id
                        if (_engpclient.ReadAPParameter(apindex, 20078, (ushort)i, ref bOutData, ref sResponse) != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20078 at module with index '" + apindex + "': " + sResponse);
                        }
                        else if (bOutData != null && bOutData.Count() == 2)
                        {
                            deviceId = BitConverter.ToUInt16(bOutData, 0);
                        }
                        else
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20078. Output Data Length is 0. Check module or ENGP implemenation.");
                        }
                        // Vendor Id
                        if (_engpclient.ReadAPParameter(apindex, 20079, (ushort)i, ref bOutData, ref sResponse) != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20079 at module with index '" + apindex + "': " + sResponse);
                        }
                        else if (bOutData != null && bOutData.Count() == 4)
                        {
                            vendorId = BitConverter.ToUInt32(bOutData, 0);
                        }
                        else
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20079. Output Data Length is 0. Check module or ENGP implemenation.");
                        }
                        // Configuration Id
                        if (_engpclient.ReadAPParameter(apindex, 20077, (ushort)i, ref bOutData, ref sResponse) != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20077 at module with index '" + apindex + "': " + sResponse);
                        }
                        else if (bOutData != null && bOutData.Count() == 2)
                        {
                            realCustomConfigurationID = BitConverter.ToUInt16(bOutData, 0);
                        }
                        else
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20077. Output Data Length is 0. Check module or ENGP implemenation.");
                        }

                        IOLPortStatusExtended extStatus = null;
                        // The extended status is read only when SWRevision is non-empty and
                        // GenHelpers.IsVersionEqualLater ranks it at v1.5.5 or later; otherwise
                        // extStatus stays null.
                        if (module.SWRevision != "" && GenHelpers.IsVersionEqualLater(module.SWRevision, "v1.5.5"))
                        {
                            // AP.IOL_1.Port_Status_Extended
                            if (ENGPClient.ReadAPParameter(apindex, 20777, (ushort)i, ref bOutData, ref sResponse) != 0)
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20777 at module with index '" + apindex + "': " + sResponse);
                            }
                            else if (bOutData != null && bOutData.Count() >= 28)
                            {
                                // The answer needs at least 28 bytes. Bytes 0 to 6 and 8 to 11 are
                                // passed singly and byte 7 is skipped, followed by 32-bit fields
                                // from offset 12. A 44-byte answer fills all eight 32-bit fields;
                                // a 36-byte answer fills offsets 12 to 28 and passes 0 for the
                                // last three.
                                if(bOutData.Count() >= 44)
                                {
                                    extStatus = new IOLPortStatusExtended(bOutData[0], bOutData[1], bOutData[2], bOutData[3], bOutData[4], bOutData[5], bOutData[6], bOutData[8], bOutData[9], bOutData[10], bOutData[11], BitConverter.ToUInt32(bOutData, 12), BitConverter.ToUInt32(bOutData, 16), BitConverter.ToUInt32(bOutData, 20), BitConverter.ToUInt32(bOutData, 24), BitConverter.ToUInt32(bOutData, 28), BitConverter.ToUInt32(bOutData, 32), BitConverter.ToUInt32(bOutData, 36), BitConverter.ToUInt32(bOutData, 40));
                                }
                                else
                                {
                                    extStatus = new IOLPortStatusExtended(bOutData[0], bOutData[1], bOutData[2], bOutData[3], bOutData[4], bOutData[5], bOutData[6], bOutData[8], bOutData[9], bOutData[10], bOutData[11], BitConverter.ToUInt32(bOutData, 12), BitConverter.ToUInt32(bOutData, 16), BitConverter.ToUInt32(bOutData, 20), BitConverter.ToUInt32(bOutData, 24), bOutData.Count() >= 32 ? BitConverter.ToUInt32(bOutData, 28) : 0, 0, 0, 0);
                                }
                            }
                            else
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20777. Output Data Length is < 28. Check module or ENGP implemenation.");
                            }
                        }
                        // Port numbers are 1-based (i + 1), and each device gets a new, empty
                        // direct parameter page and an empty string after the vendor name.
                        ports.Add(new IOLDevice(i + 1, status, cycletime, vendor, deviceId, vendorId, realCustomConfigurationID, new Direct_Parameter_Page(), vendorName, "", productName, serialNumber, hwRevision, fwRevision, extStatus, module));
                    }

                    module.IOLDeviceList = ports;
                }
                else if (module.ModuleCode == 147)
                {
                    // Module code 147 gets eight placeholder ports with zeroed values and empty
                    // strings; nothing is read from the device for them.
                    ports = new List<IOLDevice>();
                    for (int i = 0; i < 8; i++)
                    {
                        ports.Add(new IOLDevice(i + 1, 0, 0, 0, 0, 0, 0, new Direct_Parameter_Page(), "", "", "", "", "", "", null, module));
                    }
                    module.IOLDeviceList = ports;
                }
            }

            // Get Module Id (for image path) and Type
            string type = "";
            // GetImagePath maps the module code to a type name, an image path and a port offset
            // table.
            string image = "";
            double[,] imageportoffset;
            APHelpers.GetImagePath(module.ModuleCode, out type, out image, out imageportoffset);
            module.Type = type;
            module.ImagePath = image;
            module.ImagePortOffset = imageportoffset;
            // Paths that are not WPF pack URIs are made absolute against the directory of the
            // running assembly. FillModuleInfos and UpdateImagePathsTypes store the path exactly
            // as GetImagePath returns it.
            if (!module.ImagePath.Contains("pack://"))
            {
                module.ImagePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), module.ImagePath);
            }

            // For the listed codes, the debug page URL is set on the UI thread through the
            // dispatcher, and only when the AP master is in use with a known address. The two
            // groups differ only in the URL path. Without a WPF application (Application.Current
            // null) the step is skipped, and other codes leave DebugPage as it was.
            switch (module.ModuleCode)
            {
                case 8321:
                case 12417:
                case 12418:
                case 12419:
                    if (_useapmaster && _apmasteraddress != null)
                    {
                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                DebugPage = "http://" + _apmasteraddress.ToString() + "/debug.htm";
                            }));
                        }
                    }
                    break;
                case 8323:
                case 8324:
                case 8325:
                case 12421:
                case 12422:
                    if (_useapmaster && _apmasteraddress != null)
                    {
                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                DebugPage = "http://" + _apmasteraddress.ToString() + "/cgi-bin/ap-debug";
                            }));
                        }
                    }
                    break;
            }

            // SubVisible is set only for IO-Link modules and code 147, the same codes that receive
            // a port list above when slow is false.
            if(APHelpers.IsIOLModule(module.ModuleCode) || module.ModuleCode == 147)
            {
                module.SubVisible = true;
            }
            // Closes the connection opened by Init at the top. The early returns for a missing
            // client or a failed Init do not reach this line.
            _engpclient?.Close();
        }

        /// <summary>
        /// Copies runtime identifiers, module code, image data and visibility from a version-1
        /// device record into an existing module. Returns 1 when either argument is null and 0
        /// otherwise. Virtual is only ever set to true here, never cleared.
        /// </summary>
        private int FillModuleInfos(ref APModule module, ApDevice device_V1, bool skipGD)
        {
            if (module == null || device_V1 == null) return 1;

            // Runtime infos
            module.RecoveryMode = device_V1.RecoveryMode;
            module.PU0ID = device_V1.PU0_ID;
            module.PU1ID = device_V1.PU1_ID;
            module.MankaID = device_V1.ManKaID;
            // A record with both PU0_ID and PU1_ID equal to 0 marks the module as virtual; nonzero
            // ids leave the flag unchanged.
            if (device_V1.PU0_ID == 0 && device_V1.PU1_ID == 0)
            {
                module.Virtual = true;
            }

            // Get golden device infos
            if (!skipGD)
            {
                // The golden-device lookup runs before ModuleCode is copied and uses the module's
                // current APIndex and SWRevision. SWRevision must be non-null because
                // GetGDIPAddress trims and splits it. A returned address creates a GoldenDevice
                // handle and marks the module as simulated.
                IPAddress gdIP = GetGDIPAddress(module.APIndex, module.SWRevision);
                if (gdIP != null)
                {
                    module.GDHandle = new GoldenDevice(gdIP, this);
                    module.Simulated = true;
                }
            }

            // Get Module Id (for image path) and Type
            module.ModuleCode = (int)device_V1.ModuleCode;
            string type = "";
            string image = "";
            double[,] imageportoffset;
            APHelpers.GetImagePath(module.ModuleCode, out type, out image, out imageportoffset);
            module.Type = type;
            module.ImagePath = image;
            module.ImagePortOffset = imageportoffset;
            module.Visible = device_V1.Visible;
            return 0;
        }
        /// <summary>
        /// Same as the version-1 overload, except that visibility is the negation of the record's
        /// Invisible flag.
        /// </summary>
        private int FillModuleInfos(ref APModule module, ApDevice_v2 device_V2, bool skipGD)
        {
            if (module == null || device_V2 == null) return 1;

            // Runtime infos
            module.RecoveryMode = device_V2.RecoveryMode;
            module.PU0ID = device_V2.PU0_ID;
            module.PU1ID = device_V2.PU1_ID;
            module.MankaID = device_V2.ManKaID;
            if(device_V2.PU0_ID == 0 && device_V2.PU1_ID == 0)
            {
                module.Virtual = true;
            }

            // Get golden device infos
            if (!skipGD)
            {
                IPAddress gdIP = GetGDIPAddress(module.APIndex, module.SWRevision);
                if (gdIP != null)
                {
                    module.GDHandle = new GoldenDevice(gdIP, this);
                    module.Simulated = true;
                }
            }

            // Get Module Id (for image path) and Type
            module.ModuleCode = (int)device_V2.ModuleCode;
            string type = "";
            string image = "";
            double[,] imageportoffset;
            APHelpers.GetImagePath(module.ModuleCode, out type, out image, out imageportoffset);
            module.Type = type;
            module.ImagePath = image;
            module.ImagePortOffset = imageportoffset;
            module.Visible = !device_V2.Invisible;
            return 0;
        }

        /// <summary>
        /// Probes index 500, then index 1, by reading parameter 20001, and returns the first index
        /// that answers, or 0 when neither does. It neither opens nor closes the connection, so the
        /// caller must have called Init first, as UpdateAPSystemThread does.
        /// </summary>
        private ushort FallbackGetMasterAddress()
        {
            byte[] bOutData = null;
            string sResponse = "";

            // Check default APIndex 500
            if (_engpclient.ReadAPParameter(500, 20001, 0, ref bOutData, ref sResponse) == 0)
            {
                return 500;
            }

            // Check APIndex 1 for APT1
            if (_engpclient.ReadAPParameter(1, 20001, 0, ref bOutData, ref sResponse) == 0)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Recomputes type, image path and port offsets for each module in APList from its current
        /// ModuleCode, storing the image path without making it absolute.
        /// </summary>
        public void UpdateImagePathsTypes() {
            foreach( APModule m in APList ) {
                string type = "";
                string image = "";
                double[,] imageportoffset;
                APHelpers.GetImagePath(m.ModuleCode, out type, out image, out imageportoffset);
                m.ImagePath = image;
                m.ImagePortOffset = imageportoffset;
                m.Type = type;
            }
        }

        /// <summary>
        /// [RelayCommand] has the toolkit generate an UpdateAPSystemCommand for this method. A new
        /// scan starts only when no scan thread exists or the earlier one has finished; otherwise
        /// the call does nothing. Clear runs before the thread starts, and the thread is marked as
        /// background, so it does not keep the process alive on exit.
        /// </summary>
        [RelayCommand]
        public void UpdateAPSystem()
        {
            if(updateAPSystemThread==null || !updateAPSystemThread.IsAlive)
            {
                Clear();
                // The thread waits for the async scan to finish, so it stays alive for the whole
                // scan and the IsAlive check above keeps a second scan from starting meanwhile.
                updateAPSystemThread = new Thread(()=>UpdateAPSystem(_slow_mode, ENGxParallel).Wait());
                updateAPSystemThread.IsBackground = true;
                updateAPSystemThread.Name = nameof(UpdateAPSystem);
                updateAPSystemThread.Start();
            }
        }

        /// <summary>
        /// Runs one scan on a thread-pool task and returns 0. The parallel branch reads index 500
        /// as the master directly, while the other branch first probes for the master index. In
        /// both, a master with one of the listed master or switch codes is followed by index 1, and
        /// by index 2 when index 1 is a module coupler. These modules go into APList before the
        /// master and copy its IsEthernetSwitch flag.
        /// </summary>
        public async Task<int> UpdateAPSystemThread(bool slow, bool parallel)
        {
            return await Task<int>.Factory.StartNew(function: () =>
            {
                if (_useapmaster)
                {
                    if (_apmasteraddress!=null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // GetModuleInfos may later replace this URL with a module-specific
                            // one.
                            DebugPage = "http://" + _apmasteraddress + "/debug.htm";
                        }));
                    }
                }

                if (parallel)
                {
                    GetModuleInfos(500, out var ap, slow);
                    if (ap.ModuleCode == APModuleCodes.CODE_APT2_PN_MASTER || ap.ModuleCode == APModuleCodes.CODE_APT1_PN_MASTER || ap.ModuleCode == APModuleCodes.CODE_APT1_PN_MASTER_DCI || ap.ModuleCode == APModuleCodes.CODE_APT1_PN_MASTER_SCREW || ap.ModuleCode == APModuleCodes.CODE_APT1_ETHERNET_AP_SWITCH)
                    {
                        GetModuleInfos(1, out var ap2, slow);
                        ap2.IsEthernetSwitch = ap.IsEthernetSwitch;
                        APList.Add(ap2);
                        if (ap2.ModuleCode == APModuleCodes.CODE_APT1_PN_MODULE_COUPLER)
                        {
                            GetModuleInfos(2, out var ap3, slow);
                            ap3.IsEthernetSwitch = ap.IsEthernetSwitch;
                            APList.Add(ap3);
                        }
                    }
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        APList.Add(ap);
                    }));
                }
                else
                {
                    DateTime start = DateTime.Now;
                    // Stays 500 when the AP master is not used, because the probing below runs
                    // only with _useapmaster set.
                    ushort addr = 500;

                    byte[] bOutData = null;
                    string sResponse = "";
                    if (_useapmaster)
                    {
                        // Opens the connection for the probing reads. It is closed again before
                        // GetModuleInfos, which calls Init itself.
                        _engpclient.Init(DevMode, ref sResponse, ENGTOption, ref certificationInfo);
                        // Check default APIndex 500
                        if (_engpclient.ReadAPParameter(500, 20001, 0, ref bOutData, ref sResponse) == 0)
                        {
                            addr = 500;
                        }
                        // Check APIndex 1 for APT1
                        else if (_engpclient.ReadAPParameter(1, 20001, 0, ref bOutData, ref sResponse) == 0)
                        {
                            addr = 1;
                        }
                        // Fallback search
                        else if(new Ping().Send(_apmasteraddress, 1000).Status == IPStatus.Success)
                        {
                            // When neither index answers but the master replies to a ping within
                            // 1000 ms, FallbackGetMasterAddress probes again and may return 0.
                            // With no ping reply, index 1 is used.
                            addr = FallbackGetMasterAddress();
                        }
                        else
                        {
                            addr = 1;
                        }
                        CreateLogEntry(LogLevel.Debug, "APIndex: " + addr);
                        _engpclient.Close();
                    }

                    GetModuleInfos(addr, out var ap, slow);

                    if (ap != null && ap.ModuleCode == APModuleCodes.CODE_APT2_PN_MASTER || ap.ModuleCode == APModuleCodes.CODE_APT1_PN_MASTER || ap.ModuleCode == APModuleCodes.CODE_APT1_PN_MASTER_DCI || ap.ModuleCode == APModuleCodes.CODE_APT1_PN_MASTER_SCREW || ap.ModuleCode == APModuleCodes.CODE_APT1_ETHERNET_AP_SWITCH)
                    {
                        GetModuleInfos(1, out var ap2, slow);
                        ap2.IsEthernetSwitch = ap.IsEthernetSwitch;
                        APList.Add(ap2);
                        if (ap2.ModuleCode == APModuleCodes.CODE_APT1_PN_MODULE_COUPLER)
                        {
                            GetModuleInfos(2, out var ap3, slow);
                            ap3.IsEthernetSwitch = ap.IsEthernetSwitch;
                            APList.Add(ap3);
                        }
                    }

                    APList.Add(ap);
                }
                return 0;
            });
        }

        /// <summary>
        /// Reads parameter 20123 at the given index and turns an answer of exactly four bytes into
        /// an IPv4 address; any other outcome returns null. It opens and closes its own connection.
        /// The revision is parsed after dropping a leading "v" and everything from the first "-".
        /// For example, "v0.41.2-rc" gives 0.41.2, which is at least 0.40.21, so the bytes are
        /// reversed and 1,2,3,4 becomes 4.3.2.1. Older or unparsable revisions use the bytes in
        /// received order, and "v0.40" compares lower because its missing build part counts as -1.
        /// </summary>
        private IPAddress GetGDIPAddress(ushort apindex, string fw_revision)
        {
            byte[] bOutData = null;
            string sResponse = "";
            if (ENGPClient == null)
                return null;
            if (ENGPClient.Init(DevMode, ref sResponse, ENGTOption, ref certificationInfo) != 0)
            {
                CreateLogEntry(LogLevel.Warning, "Failed to initialize ENGT connection.");
                return null;
            }

            if (_engpclient.ReadAPParameter(apindex, 20123, 0, ref bOutData, ref sResponse) == 0 && bOutData != null && bOutData.Count() == 4)
            {
                _engpclient.Close();
                Version version;
                if (Version.TryParse(fw_revision.TrimStart('v').Split('-')[0], out version))
                {
                    Version nv = new Version(0, 40, 21);
                    if (version >= nv)
                    {
                        return new IPAddress(bOutData.Reverse().ToArray());
                    }
                    else
                    {
                        return new IPAddress(bOutData);
                    }
                }
                else
                {
                    return new IPAddress(bOutData);
                }
            }
            _engpclient.Close();
            return null;
        }
    }
}
