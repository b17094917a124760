/*
 * Reads a log buffer that opens with the ASCII tag "APTL" and a version byte, and splits the rest
 * into tagged records. One options record says which fields each measurement record carries and at
 * what byte offset. Measurement records and input/output process-data records are matched to the
 * modules in APList by comparing their leading ID with each module's APIndex. The decoded values
 * become per-module arrays, indexed by channel or port and then by sample. Once every module is
 * handled, the log is flagged as available and UpdateCRCModule is called.
 */
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using AP_Tool.ObjectModels.APTL;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AP_Tool.Views;
using System.Windows;
using System.Net.NetworkInformation;
using SMITCP_Handling;

namespace AP_Tool.ViewModels
{
    public partial class APNetworkViewModel : ObservableObject
    {
        /// <summary>
        /// Fills the LogData arrays of each module in APList from the buffer, with one column per
        /// record in file order. version is always assigned: it stays 0 when the first four bytes
        /// are not "APTL", and in that case nothing else happens. The buffer is only read, never
        /// reassigned. Without an OPTS record, or when its option list comes back null, no module
        /// is touched and LogAvailable is not set.
        /// </summary>
        public void ImportLogData(ref byte[] log_data_bytes, out byte version)
        {
            version = 0;
            if (Encoding.UTF8.GetString(log_data_bytes.Take(4).ToArray()).Equals("APTL"))
            {
                version = log_data_bytes[4];
                List<TLV> tlvs;
                // Records start after the four tag bytes and the version byte at index 4; only
                // OPTS, MSER, PDIN and PDOU records are kept.
                TLVParser.ParseTLVArray(ref log_data_bytes, 5, (uint)log_data_bytes.Length - 5, 2, 4, new List<string>
                {
                    "OPTS", "MSER", "PDIN", "PDOU"
                }, out tlvs);
                // Only the first OPTS record is used; any later ones are ignored.
                var options = tlvs.FirstOrDefault(e => e.Tag.Equals("OPTS"));
                if (options != null)
                {
                    List<OptionItem> option_list;
                    OptionParser.Parse(options.Value, (ushort)options.Length, out option_list);
                    if (option_list != null)
                    {
                        // Each MSER value is split into its first two bytes, the next four bytes
                        // and everything from offset 6 on. BitConverter reads the two numbers in
                        // the platform's byte order.
                        List<MeasurementValue> measurement_value = new List<MeasurementValue>();
                        foreach (TLV mv in tlvs.Where(e => e.Tag.Equals("MSER")))
                            measurement_value.Add(new MeasurementValue(BitConverter.ToUInt16(mv.Value, 0), BitConverter.ToUInt32(mv.Value, 2), mv.Value.Skip(6).ToArray()));
                        // PDIN and PDOU records use the same six-byte header as MSER; the tag only
                        // sets the PDType.
                        List<ProcessDataValue> process_data_value = new List<ProcessDataValue>();
                        foreach (TLV pd in tlvs.Where(e => e.Tag.Equals("PDIN") || e.Tag.Equals("PDOU")))
                            process_data_value.Add(new ProcessDataValue(BitConverter.ToUInt16(pd.Value, 0), BitConverter.ToUInt32(pd.Value, 2), pd.Tag.Equals("PDIN") ? PDType.PDIN : PDType.PDOUT, pd.Value.Skip(6).ToArray()));
                        // This becomes true if any master module logged option 7 and every one of
                        // its diagnostic-state samples is zero. In that case the diagnostic state
                        // is dropped for all modules after the loop.
                        bool diag_state_dt = false;
                        foreach (APModule module in APList)
                        {
                            try
                            {
                                // Records keep their order in the file, so column i of every array
                                // below is the i-th measurement of this module. A module with no
                                // matching records keeps whatever LogData arrays it already had.
                                var measurements = measurement_value.Where(e => e.KokaID == module.APIndex).ToArray();
                                if (measurements != null && measurements.Length > 0)
                                {
                                    // The first dimension of 3 is the channel (or port) index that
                                    // the option 4, 6, 8 and 9 loops walk through. These arrays
                                    // and the Uelsen, Uload, Uptime and Time arrays are allocated
                                    // even when their option is absent, so they read as zeros.
                                    module.LogDataCRCErrorCounter = new ushort[3, measurements.Length];
                                    module.LogDataDecodeErrorCounter = new ushort[3, measurements.Length];
                                    module.LogDataProtocolErrorCounter = new ushort[3, measurements.Length];
                                    module.LogDataInvalidSlotCounter = new ushort[3, measurements.Length];
                                    module.LogDataPUAlignment = new byte[3, measurements.Length];
                                    module.LogDataMaxEvm = new ushort[3, measurements.Length];
                                    module.LogDataAGC = new ushort[3, measurements.Length];
                                    module.LogDataDCGain = new ushort[3, measurements.Length];
                                    module.LogDataACGain = new ushort[3, measurements.Length];
                                    module.LogDataAGCMin = new ushort[3, measurements.Length];
                                    module.LogDataAGCMax = new ushort[3, measurements.Length];
                                    module.LogDataUelsen = new ushort[measurements.Length];
                                    module.LogDataUload = new ushort[measurements.Length];
                                    // Arrays for optional fields exist only when their option is
                                    // listed. The matching switch case can then run only when its
                                    // array has been allocated, and a null array tells readers the
                                    // field was not logged.
                                    if (option_list.FindIndex(e => e.Identifier == 3) >= 0)
                                        module.LogDataTemperature = new byte[measurements.Length];
                                    else
                                        module.LogDataTemperature = null;
                                    if (option_list.FindIndex(e => e.Identifier == 7) >= 0)
                                        module.LogDataDiagState = new byte[measurements.Length];
                                    else
                                        module.LogDataDiagState = null;
                                    module.LogDataUptime = new uint[measurements.Length];
                                    module.LogDataTime = new uint[measurements.Length];
                                    // The first record's timestamp is taken as Unix seconds in
                                    // UTC. It is shown as day/month/year with an unpadded 24-hour
                                    // hour and milliseconds.
                                    module.LogDataStart = DateTimeOffset.FromUnixTimeSeconds(measurements[0].Timestamp).DateTime.ToString("dd/MM/yyyy H:mm:ss.fff");
                                    if (option_list.FindIndex(e => e.Identifier == 8) >= 0)
                                    {
                                        module.LogDataPortMode = new byte[3, measurements.Length];
                                        module.LogDataLinkMode = new byte[3, measurements.Length];
                                        module.LogDataPortModeChanges = new ushort[3, measurements.Length];
                                        module.LogDataLinkModeChanges = new ushort[3, measurements.Length];
                                    }
                                    else
                                    {
                                        module.LogDataPortMode = null;
                                        module.LogDataLinkMode = null;
                                        module.LogDataPortModeChanges = null;
                                        module.LogDataLinkModeChanges = null;
                                    }
                                    if (option_list.FindIndex(e => e.Identifier == 9) >= 0)
                                    {
                                        module.LogDataHardResetCounter = new ushort[3, measurements.Length];
                                        module.LogDataSoftResetCounter = new ushort[3, measurements.Length];
                                    }
                                    else
                                    {
                                        module.LogDataHardResetCounter = null;
                                        module.LogDataSoftResetCounter = null;
                                    }
                                    // Each sample gets its own try block. A record whose Data is
                                    // too short for an offset only loses its remaining fields, and
                                    // the following samples are still decoded.
                                    for (int i = 0; i < measurements.Length; i++)
                                    {
                                        try
                                        {
                                            foreach (OptionItem option in option_list)
                                            {
                                                switch (option.Identifier)
                                                {
                                                    case 1:
                                                        // Option offsets are relative to Data, which is the
                                                        // record value after its six-byte header.
                                                        module.LogDataUelsen[i] = BitConverter.ToUInt16(measurements[i].Data, (int)option.Offset);
                                                        break;
                                                    case 2:
                                                        module.LogDataUload[i] = BitConverter.ToUInt16(measurements[i].Data, (int)option.Offset);
                                                        break;
                                                    case 3:
                                                        module.LogDataTemperature[i] = measurements[i].Data[option.Offset];
                                                        break;
                                                    case 4:
                                                        // Each channel takes a 10-byte block; bytes 2, 3, 8
                                                        // and 9 of the block are not read here. Raw values
                                                        // are scaled to 0–100 against their full-scale
                                                        // value. For example, an AGC byte of 15 gives 1500 /
                                                        // 31.0 = 48.39, which rounds to 48, and an EVM byte
                                                        // of 64 gives 6400 / 127.0 = 50.39, which rounds to
                                                        // 50.
                                                        for (int ch = 0; ch < 3; ch++)
                                                        {
                                                            module.LogDataAGC[ch, i] = (ushort)Math.Round((measurements[i].Data[option.Offset + ch * 10] * 100) / 31.0);
                                                            module.LogDataMaxEvm[ch, i] = (ushort)Math.Round((measurements[i].Data[option.Offset + 1 + ch * 10] * 100) / 127.0);
                                                            module.LogDataDCGain[ch, i] = (ushort)Math.Round((measurements[i].Data[option.Offset + 4 + ch * 10] * 100) / 255.0);
                                                            module.LogDataACGain[ch, i] = (ushort)Math.Round((measurements[i].Data[option.Offset + 5 + ch * 10] * 100) / 255.0);
                                                            module.LogDataAGCMin[ch, i] = (ushort)Math.Round((measurements[i].Data[option.Offset + 6 + ch * 10] * 100) / 31.0);
                                                            module.LogDataAGCMax[ch, i] = (ushort)Math.Round((measurements[i].Data[option.Offset + 7 + ch * 10] * 100) / 31.0);
                                                        }
                                                        break;
                                                    case 5:
                                                        module.LogDataUptime[i] = BitConverter.ToUInt32(measurements[i].Data, (int)option.Offset);
                                                        break;
                                                    case 6:
                                                        // Each channel takes a 13-byte block: four 16-bit
                                                        // counters at 0, 2, 4 and 6, and the alignment byte
                                                        // at 12. Bytes 8 to 11 are skipped. Channel 2's CRC
                                                        // counter, for instance, starts at Offset + 26.
                                                        for (int ch = 0; ch < 3; ch++)
                                                        {
                                                            module.LogDataCRCErrorCounter[ch, i] = BitConverter.ToUInt16(measurements[i].Data, option.Offset + ch * 13);
                                                            module.LogDataDecodeErrorCounter[ch, i] = BitConverter.ToUInt16(measurements[i].Data, option.Offset + 2 + ch * 13);
                                                            module.LogDataProtocolErrorCounter[ch, i] = BitConverter.ToUInt16(measurements[i].Data, option.Offset + 4 + ch * 13);
                                                            module.LogDataInvalidSlotCounter[ch, i] = BitConverter.ToUInt16(measurements[i].Data, option.Offset + 6 + ch * 13);
                                                            module.LogDataPUAlignment[ch, i] = (byte)measurements[i].Data[option.Offset + 12 + ch * 13];
                                                        }
                                                        break;
                                                    case 7:
                                                        module.LogDataDiagState[i] = measurements[i].Data[option.Offset];
                                                        break;
                                                    case 8:
                                                        // Each port takes 6 bytes: a port-mode change count,
                                                        // a link-mode change count, then one byte each for
                                                        // the current port mode and link mode.
                                                        for (int p = 0; p < 3; p++)
                                                        {
                                                            module.LogDataPortModeChanges[p, i] = BitConverter.ToUInt16(measurements[i].Data, option.Offset + p * 6);
                                                            module.LogDataLinkModeChanges[p, i] = BitConverter.ToUInt16(measurements[i].Data, option.Offset + 2 + p * 6);
                                                            module.LogDataPortMode[p, i] = measurements[i].Data[option.Offset + 4 + p * 6];
                                                            module.LogDataLinkMode[p, i] = measurements[i].Data[option.Offset + 5 + p * 6];
                                                        }
                                                        break;
                                                    case 9:
                                                        // Each port takes 4 bytes, with the soft-reset count
                                                        // first and the hard-reset count second.
                                                        for (int p = 0; p < 3; p++)
                                                        {
                                                            module.LogDataSoftResetCounter[p, i] = BitConverter.ToUInt16(measurements[i].Data, option.Offset + p * 4);
                                                            module.LogDataHardResetCounter[p, i] = BitConverter.ToUInt16(measurements[i].Data, option.Offset + 2 + p * 4);
                                                        }
                                                        break;
                                                }
                                            }
                                            // Time is the number of seconds since this module's
                                            // first record, shifted by the uptime logged in that
                                            // first record. For example, a first timestamp of 1000
                                            // with uptime 500 and a later timestamp of 1060 gives
                                            // 560. Uptime[0] is already filled here because sample
                                            // 0 is decoded first; it stays 0 when option 5 is
                                            // absent. A timestamp earlier than the first gives 0,
                                            // and the >= test keeps the unsigned subtraction from
                                            // wrapping.
                                            if (measurements[i].Timestamp >= measurements[0].Timestamp)
                                                module.LogDataTime[i] = (measurements[i].Timestamp - measurements[0].Timestamp) + module.LogDataUptime[0];
                                            else if (i > 0)
                                                module.LogDataTime[i] = 0;
                                        }
                                        catch (Exception ex)
                                        {
                                            // The error is logged, and the fields already written
                                            // for this sample are kept.
                                            CreateLogEntry(LogLevel.Error, "Exception at LogImport: " + ex.Message);
                                        }
                                    }
                                    // This check runs after all samples are decoded, so it sees
                                    // the complete diagnostic-state array for this module.
                                    if (APHelpers.IsAPMasterModule(module.ModuleCode))
                                    {
                                        if (option_list.FindIndex(e => e.Identifier == 7) >= 0)
                                        {
                                            if (module.LogDataDiagState.Where(a => a.Equals(Convert.ToByte(0))).Count() == module.LogDataDiagState.Length)
                                                diag_state_dt = true;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure in allocation or in the master check skips the rest of
                                // this module's measurements, but its process data below is still
                                // imported.
                                CreateLogEntry(LogLevel.Error, "Exception at LogImport: " + ex.Message);
                            }
                            try
                            {
                                // Input process data is stored as [byte index, telegram index].
                                // Each byte is widened to ushort. The row count comes from the
                                // first telegram's length, so extra bytes in longer later
                                // telegrams are not copied.
                                var pd_telegrams = process_data_value.Where(e => e.KokaID == module.APIndex && e.Type == PDType.PDIN).ToArray();
                                if (pd_telegrams != null && pd_telegrams.Length > 0)
                                {
                                    module.LogDataInput = new ushort[pd_telegrams[0].Data.Length, pd_telegrams.Length];
                                    for (int i = 0; i < pd_telegrams.Length; i++)
                                        for (int j = 0; j < pd_telegrams[0].Data.Length; j++)
                                            module.LogDataInput[j, i] = pd_telegrams[i].Data[j];
                                }
                                // Output telegrams are laid out the same way in LogDataOutput. As
                                // with the other arrays, a module without telegrams of one type
                                // keeps its earlier array for that type.
                                pd_telegrams = process_data_value.Where(e => e.KokaID == module.APIndex && e.Type == PDType.PDOUT).ToArray();
                                if (pd_telegrams != null && pd_telegrams.Length > 0)
                                {
                                    module.LogDataOutput = new ushort[pd_telegrams[0].Data.Length, pd_telegrams.Length];
                                    for (int i = 0; i < pd_telegrams.Length; i++)
                                        for (int j = 0; j < pd_telegrams[0].Data.Length; j++)
                                            module.LogDataOutput[j, i] = pd_telegrams[i].Data[j];
                                }
                            }
                            catch { }
                        }
                        // The diagnostic state is cleared for every module, not only the master
                        // modules, so the whole set is shown or hidden together.
                        if (diag_state_dt)
                        {
                            foreach (APModule module in APList)
                                module.LogDataDiagState = null;
                        }
                        // These run once, after every module has been processed, whether or not
                        // any records matched.
                        LogAvailable = true;
                        UpdateCRCModule();
                    }
                }
            }
        }
    }
}
