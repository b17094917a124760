/*
 * Reads identity and diagnostic parameters from one AP module over the ENGx client and stores the
 * decoded values in the module's properties. The client is opened with Init, then ReadAPParameter
 * runs a fixed sequence of requests keyed by APIndex, and the client is closed with Close. Each
 * reply is checked for length and decoded into numbers or ASCII text. A failed or wrongly sized
 * read is logged through CreateLogEntry, and that property keeps its old value, so one bad
 * parameter does not stop the rest. Later steps depend on earlier ones: ModuleCode decides whether
 * IO-Link ports are read, and SWRevision decides whether the per-port status block is requested.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ENGPv2_Handling;
using System;
using AP_Tool.Helper;
using System.IO.Compression;
using AP_Tool.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zallevia.DialogService;
using Zallevia.CustomWindow;
using System.Windows;
using System.Xml.Serialization;
using System.Runtime.ExceptionServices;
using InstanceIDLogManager;
using SMITCP_Handling;

namespace AP_Tool.ObjectModels
{
    public partial class APModule : ObservableObject
    {
        /// <summary>
        /// Reads a few selected parameters from the module via ENGP.
        /// </summary>
        private void ParameterUpdate()
        {
            // Passed by ref to Init and to every ReadAPParameter call, so each failure log appends
            // whatever text it holds after the failing call.
            String errorMsg = "";

            // Without a client there is nothing to Init or Close, so the method returns before the
            // loop and no property changes.
            if (_engx_client == null)
            {
                CreateLogEntry(LogLevel.Error, "No ENGx connection available.");

                return;
            }

            // Shared by all reads below; every decode first checks that it is non-null and of the
            // expected length, so BitConverter and indexing stay inside the reply.
            byte[] outputData;

            // The body ends in an unconditional break, so it runs at most once; the inner breaks
            // act as early exits from this single pass.
            while (true)
            {
                try
                {
                    outputData = null;
                    // Fresh object handed to Init by ref.
                    ENGPv2_Handling.CertificationInfo certInfo = new ENGPv2_Handling.CertificationInfo();

                    // Init gets the dev-mode flag and the ENGT option from the network model; any
                    // non-zero result counts as failure.
                    if (this._engx_client.Init(this.apNetworkModelRef.DevMode, ref errorMsg, ApNetworkModelRef.ENGTOption, ref certInfo) != 0)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to connect to USB adapter/AP master: " + errorMsg);

                        // This break leaves the loop before the Close call at its end, so Close
                        // runs only after Init returned 0.
                        break;
                    }

                    // Each read names the module by APIndex, a parameter number and a subindex;
                    // success is compared with err_codes_e.Success cast to int.
                    if (this._engx_client.ReadAPParameter(this.APIndex, 20000, 0, ref outputData, ref errorMsg) != (int)err_codes_e.Success)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20000 (ModuleCode) at module with index '" + this.APIndex + "': " + errorMsg);
                    }
                    else if (outputData != null && outputData.Count() == 4)
                    {
                        // Four bytes decoded as UInt32 in machine byte order (little-endian on
                        // x86/x64), then cast to int; in the default unchecked context, values
                        // above int.MaxValue become negative. The IO-Link check further down uses
                        // this value.
                        this.ModuleCode = (int)BitConverter.ToUInt32(outputData, 0);
                    }
                    else
                    {
                        // Reached when the call succeeded but the reply is null or not exactly 4
                        // bytes; ModuleCode keeps its previous value.
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20000 (ModuleCode). Output Data Length is 0. Check module or ENGP implemenation.");
                    }

                    if (this._engx_client.ReadAPParameter(this.APIndex, 20011, 0, ref outputData, ref errorMsg) != (int)err_codes_e.Success)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20011 (LibAPVersionString) at module with index '" + this.APIndex + "': " + errorMsg);
                    }
                    else if (outputData != null && outputData.Count() > 0)
                    {
                        // ASCII decode, then trailing zero bytes are trimmed. For example, "1.2.3"
                        // followed by two zero bytes gives "1.2.3". Bytes above 127 decode as '?'.
                        this.APStackVersion = new ASCIIEncoding().GetString(outputData).TrimEnd('\0');
                    }
                    else
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20011 (LibAPVersionString). Output Data Length is 0. Check module or ENGP implemenation.");
                    }

                    if (this._engx_client.ReadAPParameter(this.APIndex, 960, 0, ref outputData, ref errorMsg) != (int)err_codes_e.Success)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 960 (FWVersion) at module with index '" + this.APIndex + "': " + errorMsg);
                    }
                    else if (outputData != null && outputData.Count() > 0)
                    {
                        // Same decoding as APStackVersion. The firmware gate before the
                        // port-status read uses this SWRevision, so this read must stay ahead of
                        // the IO-Link block.
                        this.SWRevision = new ASCIIEncoding().GetString(outputData).TrimEnd('\0');
                    }
                    else
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 960 (FWVersion). Output Data Length is 0. Check module or ENGP implemenation.");
                    }

                    if (this._engx_client.ReadAPParameter(this.APIndex, 20093, 0, ref outputData, ref errorMsg) != (int)err_codes_e.Success)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20093 (HWVersion) at module with index '" + this.APIndex + "': " + errorMsg);
                    }
                    else if (outputData != null && outputData.Count() > 0)
                    {
                        // Only the first byte is kept; any further bytes in the reply are ignored.
                        this.HWVersion = outputData[0];
                    }
                    else
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20093 (HWVersion). Output Data Length is 0. Check module or ENGP implemenation.");
                    }

                    if (this._engx_client.ReadAPParameter(this.APIndex, 20085, 0, ref outputData, ref errorMsg) != (int)err_codes_e.Success)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20085 (ASIC temperature) at module with index '" + this.APIndex + "': " + errorMsg);
                    }
                    else if (outputData != null && outputData.Count() == 2)
                    {
                        // Signed 16-bit, so negative temperatures are representable; a reply of
                        // any length other than 2 leaves AsicTemperature unchanged.
                        this.AsicTemperature = BitConverter.ToInt16(outputData, 0);
                    }
                    else
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20085 (ASIC temperature). Output Data Length is 0. Check module or ENGP implemenation.");
                    }

                    // Fresh three-element arrays, one slot per segment; slots for segments that
                    // were not read stay 0 and are still published below.
                    UInt16[] tempCRC2Failures = new UInt16[3];
                    UInt16[] tempCRC2DecodeErr = new UInt16[3];
                    UInt16[] tempCRC2ProtocolErr = new UInt16[3];
                    UInt16[] tempCRC2InvalidApSlot = new UInt16[3];
                    UInt32[] tempCRC2SlotCounter = new UInt32[3];

                    // Read up to 3 CRC Failures counter (one for each segment). 
                    // Pack order for extended counters is
                    // CRC Decode Error
                    // Protocol Error
                    // AP-Index Invalid
                    // slot error
                    for (UInt16 idx = 0; idx < 3; idx++)
                    {
                        // Subindex idx selects segment 0, 1 or 2.
                        if (this._engx_client.ReadAPParameter(this.APIndex, 20069, idx, ref outputData, ref errorMsg) != (int)err_codes_e.Success)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20069 at module with index '" + this.APIndex + "': " + errorMsg);
                            // This break ends only the segment loop; the remaining segments keep 0
                            // and the method goes on with the arrays as filled so far.
                            break;
                        }
                        else if (outputData != null && outputData.Count() >= 2)
                        {
                            // The first two bytes are the plain failure count; replies of 2 to 11
                            // bytes supply only this value.
                            tempCRC2Failures[idx] = BitConverter.ToUInt16(outputData, 0);

                            if (outputData.Count() >= 12)
                            {
                                // Only ever set to true in this method, so one segment with a
                                // 12-byte reply makes all four extended arrays get published, and
                                // a true left by an earlier call also stays in effect.
                                this.ExtendedCRC = true;
                                // Offsets in a 12-byte reply: bytes 2-3, 4-5 and 6-7 hold the
                                // 16-bit counters, and bytes 8-11 hold the 32-bit slot counter.
                                tempCRC2DecodeErr[idx] = BitConverter.ToUInt16(outputData, 2);
                                tempCRC2ProtocolErr[idx] = BitConverter.ToUInt16(outputData, 4);
                                tempCRC2InvalidApSlot[idx] = BitConverter.ToUInt16(outputData, 6);
                                tempCRC2SlotCounter[idx] = BitConverter.ToUInt32(outputData, 8);
                            }
                        }
                        else
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20069. Output Data Length is < 2. Check module or ENGP implemenation.");
                        }
                    }

                    // Replaced on every pass, even when every segment read failed, in which case
                    // it becomes all zeros.
                    this.CRCFailures = tempCRC2Failures;

                    // When ExtendedCRC is false, the four extended properties keep their previous
                    // arrays.
                    if (this.ExtendedCRC == true)
                    {
                        this.DecodeErrorCounter = tempCRC2DecodeErr;
                        this.ProtocolErrorCounter = tempCRC2ProtocolErr;
                        this.InvalidApSlotCounter = tempCRC2InvalidApSlot;
                        this.SlotCounter = tempCRC2SlotCounter;
                    }

                    // Uptime requires exactly 4 bytes; any other length keeps the previous string.
                    if (this._engx_client.ReadAPParameter(this.APIndex, 20092, 0, ref outputData, ref errorMsg) != (int)err_codes_e.Success)
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20092 (Uptime) at module with index '" + this.APIndex + "': " + errorMsg);
                    }
                    else if (outputData != null && outputData.Count() == 4)
                    {
                        // The reply is a 32-bit seconds count. Example: 93784 s is 1 day, 2 h, 3
                        // min and 4 s.
                        TimeSpan tempUpTimeSpan = TimeSpan.FromSeconds(Convert.ToDouble(BitConverter.ToUInt32(outputData, 0)));
                        // The quoted 'd, ' is a literal in the custom TimeSpan format, and hh, mm
                        // and ss are zero-padded, so 93784 s becomes "1d, 02:03:04".
                        this.Uptime = tempUpTimeSpan.ToString(@"d'd, 'hh\:mm\:ss");
                    }
                    else
                    {
                        CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20092 (Uptime). Output Data Length is not 4. Check module or ENGP implemenation.");
                    }

                    // Stays null when the module does not qualify; in that case IOLDeviceList is
                    // left as it was.
                    List<IOLDevice> tempIOLDevList = null;
                    // ModuleCode here is the value read above, or the previous one if that read
                    // failed; IOLinkSupport being true is enough on its own.
                    if (APHelpers.IsIOLModule(this.ModuleCode) || this.IOLinkSupport)
                    {
                        tempIOLDevList = new List<IOLDevice>();
                        // Four ports, queried with subindex 0 to 3 and numbered 1 to 4 in the
                        // IOLDevice entries.
                        for (int i = 0; i < 4; i++)
                        {
                            //IOLink port statistics parameter 20071 - 20080
                            byte tempMasterCycleTime = 0;
                            // Each port starts from these defaults, so a failed read still yields
                            // an entry with 0 or "n/a" in that field.
                            byte tempMinCycleTime = 0;
                            byte tempPDOutLen = 0;
                            string tempVendorName = "n/a";
                            string tempVendorText = "n/a";
                            string tempDeviceName = "n/a";
                            string tempProductId = "n/a";
                            string tempFunctionId = "n/a";
                            UInt16 tempVendorId = 0;
                            UInt32 tempDeviceId = 0;
                            UInt16 tempCntOpInactive2Preop = 0;

                            // Exact lengths are required: one byte for 20071, 20074 and 20076, two
                            // bytes for 20078 and 20077, four bytes for 20079. Any other length
                            // keeps the default.
                            if (this._engx_client.ReadAPParameter(this.APIndex, 20071, (ushort)i, ref outputData, ref errorMsg) != (int)err_codes_e.Success)
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20071 at module with index '" + this.APIndex + "': " + errorMsg);
                            }
                            else if (outputData != null && outputData.Count() == 1)
                            {
                                tempMasterCycleTime = outputData[0];
                            }
                            else
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20071. Output Data Length is 0. Check module or ENGP implemenation.");
                            }

                            if (this._engx_client.ReadAPParameter(this.APIndex, 20074, (ushort)i, ref outputData, ref errorMsg) != (int)err_codes_e.Success)
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20074 at module with index '" + this.APIndex + "': " + errorMsg);
                            }
                            else if (outputData != null && outputData.Count() == 1)
                            {
                                tempMinCycleTime = outputData[0];
                            }
                            else
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20074. Output Data Length is 0. Check module or ENGP implemenation.");
                            }

                            if (this._engx_client.ReadAPParameter(this.APIndex, 20076, (ushort)i, ref outputData, ref errorMsg) != (int)err_codes_e.Success)
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20076 at module with index '" + this.APIndex + "': " + errorMsg);
                            }
                            else if (outputData != null && outputData.Count() == 1)
                            {
                                tempPDOutLen = outputData[0];
                            }
                            else
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20076. Output Data Length is 0. Check module or ENGP implemenation.");
                            }

                            if (this._engx_client.ReadAPParameter(this.APIndex, 20078, (ushort)i, ref outputData, ref errorMsg) != (int)err_codes_e.Success)
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20078 at module with index '" + this.APIndex + "': " + errorMsg);
                            }
                            else if (outputData != null && outputData.Count() == 2)
                            {
                                // Two bytes in machine byte order.
                                tempVendorId = BitConverter.ToUInt16(outputData, 0);
                            }
                            else
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20078. Output Data Length is 0. Check module or ENGP implemenation.");
                            }

                            if (this._engx_client.ReadAPParameter(this.APIndex, 20079, (ushort)i, ref outputData, ref errorMsg) != (int)err_codes_e.Success)
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20079 at module with index '" + this.APIndex + "': " + errorMsg);
                            }
                            else if (outputData != null && outputData.Count() == 4)
                            {
                                // Four bytes in machine byte order.
                                tempDeviceId = BitConverter.ToUInt32(outputData, 0);
                            }
                            else
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20079. Output Data Length is 0. Check module or ENGP implemenation.");
                            }

                            if (this._engx_client.ReadAPParameter(this.APIndex, 20077, (ushort)i, ref outputData, ref errorMsg) != (int)err_codes_e.Success)
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20077 at module with index '" + this.APIndex + "': " + errorMsg);
                            }
                            else if (outputData != null && outputData.Count() == 2)
                            {
                                tempCntOpInactive2Preop = BitConverter.ToUInt16(outputData, 0);
                            }
                            else
                            {
                                CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20077. Output Data Length is 0. Check module or ENGP implemenation.");
                            }

                            // A default-constructed page, passed to IOLDevice as it is.
                            Direct_Parameter_Page tempIso = new();
                            // Stays null when the firmware gate fails, the read fails or the reply
                            // is under 28 bytes, so IOLDevice then receives null.
                            IOLPortStatusExtended tempWarning = null;

                            //Avoid old modules running firmware that does not support this parameter.
                            if (SWRevision != "" && GenHelpers.IsVersionEqualLater(SWRevision, "v1.5.5"))
                            {
                                // The gate also needs a non-empty SWRevision, so if parameter 960
                                // gave no text this request is skipped for every port.
                                if (this._engx_client.ReadAPParameter(this.APIndex, 20777, (ushort)i, ref outputData, ref errorMsg) != (int)err_codes_e.Success)
                                {
                                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20777 at module with index '" + this.APIndex + "': " + errorMsg);
                                }
                                else if (outputData != null && outputData.Count() >= 28)
                                {
                                    // Reply length picks the layout. With 44 bytes or more, eight
                                    // UInt32 values are read at offsets 12 to 40. With 32 to 43
                                    // bytes, five are read, and with 28 to 31 bytes, four. Missing
                                    // values are passed as 0. Example: a 36-byte reply takes the
                                    // 32-byte branch, and bytes 32 to 35 are ignored.
                                    if (outputData.Count() >= 44)
                                    {
                                        // All three branches pass bytes 0 to 6 and 8 to 11 as
                                        // single-byte arguments; byte 7 is not passed.
                                        tempWarning = new IOLPortStatusExtended(
                                            outputData[0],
                                            outputData[1],
                                            outputData[2],
                                            outputData[3],
                                            outputData[4],
                                            outputData[5],
                                            outputData[6],
                                            outputData[8],
                                            outputData[9],
                                            outputData[10],
                                            outputData[11],
                                            BitConverter.ToUInt32(outputData, 12),
                                            BitConverter.ToUInt32(outputData, 16),
                                            BitConverter.ToUInt32(outputData, 20),
                                            BitConverter.ToUInt32(outputData, 24),
                                            BitConverter.ToUInt32(outputData, 28),
                                            BitConverter.ToUInt32(outputData, 32),
                                            BitConverter.ToUInt32(outputData, 36),
                                            BitConverter.ToUInt32(outputData, 40));
                                    }
                                    else if (outputData.Count() >= 32)
                                    {
                                        // This is the 32 byte parameter.
                                        tempWarning = new IOLPortStatusExtended(
                                            outputData[0],
                                            outputData[1],
                                            outputData[2],
                                            outputData[3],
                                            outputData[4],
                                            outputData[5],
                                            outputData[6],
                                            outputData[8],
                                            outputData[9],
                                            outputData[10],
                                            outputData[11],
                                            BitConverter.ToUInt32(outputData, 12),
                                            BitConverter.ToUInt32(outputData, 16),
                                            BitConverter.ToUInt32(outputData, 20),
                                            BitConverter.ToUInt32(outputData, 24),
                                            BitConverter.ToUInt32(outputData, 28),
                                            0,
                                            0,
                                            0);
                                    }
                                    else
                                    {
                                        // This is the 28 byte parameter.
                                        tempWarning = new IOLPortStatusExtended(
                                            outputData[0],
                                            outputData[1],
                                            outputData[2],
                                            outputData[3],
                                            outputData[4],
                                            outputData[5],
                                            outputData[6],
                                            outputData[8],
                                            outputData[9],
                                            outputData[10],
                                            outputData[11],
                                            BitConverter.ToUInt32(outputData, 12),
                                            BitConverter.ToUInt32(outputData, 16),
                                            BitConverter.ToUInt32(outputData, 20),
                                            BitConverter.ToUInt32(outputData, 24),
                                            0,
                                            0,
                                            0,
                                            0);
                                    }
                                }
                                else
                                {
                                    // Below 28 bytes no layout fits, so tempWarning stays null for
                                    // this port.
                                    CreateLogEntry(LogLevel.Error, "Failed to read AP Parameter 20777. Output Data Length is < 28. Check module or ENGP implemenation.");
                                }
                            }

                            // Added whether or not the port's reads succeeded, with this module
                            // passed as the owning reference.
                            tempIOLDevList.Add(new IOLDevice(
                                i + 1,
                                tempMasterCycleTime,
                                tempMinCycleTime,
                                tempPDOutLen,
                                tempVendorId,
                                tempDeviceId,
                                tempCntOpInactive2Preop,
                                tempIso,
                                tempVendorName,
                                "",
                                tempVendorText,
                                tempDeviceName,
                                tempProductId,
                                tempFunctionId,
                                tempWarning,
                                this));
                        }

                        // Replaces the previous list as a whole; the new list always holds four
                        // entries.
                        this.IOLDeviceList = tempIOLDevList;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the try block, from the client or from decoding, skips the
                    // remaining reads. Properties already assigned keep their new values, and
                    // Close still runs after this.
                    CreateLogEntry(LogLevel.Error, "Failed to update AP parameters at module with index '" + this.APIndex + "': " + ex.Message);
                }

                //Done. Deinit ENGP.
                this._engx_client.Close();

                // Ends the single pass after Close, which runs on this path whether the try block
                // finished or threw.
                break;
            }
        }
    }
}
