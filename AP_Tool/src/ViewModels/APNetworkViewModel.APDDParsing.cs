/*
 * Reads the device description (APDD) of every module in APList through ENGPClient, decompresses
 * and converts it, then fills each module's name, feature flags, process-data layout, parameter
 * groups, diagnosis list and port information from it. Converted descriptions are cached in
 * tmp_apdds under module code and firmware revision, so later modules of the same kind reuse the
 * cached object and raw bytes instead of reading the device again. Each module runs in its own try
 * block, and each parsing stage has its own catch, so one failing module or stage logs and the
 * loop moves on. The client is initialised once before the loop and closed after it. Parameter
 * collections are created and filled through the WPF dispatcher whenever an application object
 * exists.
 */
using InstanceIDLogManager;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using log4net;
using Microsoft.Win32;
using SLMP_Client;
using System.Threading;
using System.Windows;
using Json_Handling;
using APDD_Basic = Json_Handling.APDD_Basic;
using ICSharpCode.AvalonEdit.Document;
using Newtonsoft.Json;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Zallevia.CustomControls;
using System.Net.Sockets;
using System.Windows.Forms;
using Border = System.Windows.Controls.Border;
using System.ComponentModel;

namespace AP_Tool.ViewModels
{
    /// <summary>
    /// Business logic for the APNetworkView
    /// Handles all devices with AP
    /// </summary>
    public partial class APNetworkViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        #region UpdateDataUsingAP
        /// <summary>
        /// Walks APList once and rebuilds each module's APDD-derived data in place. Results are
        /// written straight onto the module objects and the shared tmp_apdds cache; nothing is
        /// returned. Stages run in a fixed order: obtain the raw file, convert it, set feature
        /// flags, resolve the variant, then parse process data, parameters, diagnoses and ports,
        /// because the later stages depend on the converted object and the variant.
        /// </summary>
        private void ParseAPDDFiles()
        {
            // Shared error text that the client calls fill through ref and out; whatever the last
            // failing call left here is appended to the log messages below.
            string errorIn = "";
            try
            {
                // A non-zero return means the connection could not be set up, so no module is
                // processed. An exception thrown by Init is swallowed by the empty catch, and
                // processing then continues as if Init had succeeded.
                if (ENGPClient.Init(DevMode, ref errorIn, ENGTOption, ref certificationInfo) != 0)
                {
                    CreateLogEntry(LogLevel.Warning, "Failed to initialize ENGT connection.");
                    return;
                }
            }
            catch { }

            // Modules are handled one at a time in list order. Any `continue` below skips only the
            // remaining stages of the current module, which keeps whatever data it held before.
            foreach (APModule module in APList)
            {
                try
                {
                    byte[] data = null;
                    APDD_t APDD = null;
                    Json_Handling.APDD apdd_v16 = null;
                    APDD_Handler convert;
                    int status;
                    // Together with the post-decrement in the loop condition, this allows at most
                    // three reads. After the first failure the check 2 > 0 passes and retries
                    // becomes 1, then 1 > 0 passes and it becomes 0, then 0 > 0 fails. The logged
                    // retries_left values are therefore 2, 1 and 0.
                    int retries = 2;
                    try
                    {
                        // Cache lookup: an entry matches only when both the module code and the
                        // firmware revision are equal. Any exception here leaves APDD null, so the
                        // file is then read from the device.
                        APDD = tmp_apdds.Find(e => e.ModuleCode == module.ModuleCode && e.FWVersion == module.SWRevision);
                    }
                    catch { }
                    // Cache miss: the raw file is read, decompressed and converted here, and it is
                    // cached only when conversion reports full success.
                    if (APDD == null)
                    {
                        status = 0;
                        do
                        {
                            // The assignment inside the condition keeps the last status for the
                            // loop test and for the check after the loop. On failure, data stays
                            // as the call left it through out.
                            if ((status = ENGPClient.ReadAPFile(module.APIndex, (ushort)6, out data, out errorIn)) != 0)
                            {
                                CreateLogEntry(LogLevel.Debug, string.Format("Failed to read APPD File for module={0} index={1} retries_left={2} add. info={3}", module.Type, module.APIndex, retries, errorIn));
                                // A 100 ms pause before each further attempt gives the device time
                                // before it is asked again.
                                Thread.Sleep(100);
                            }
                        } while (status != 0 && (retries-- > 0));
                        // All attempts failed: the module is skipped entirely and keeps its
                        // previous APDD data.
                        if (status != 0)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to read APPD File for module " + module.Type + "with index " + module.APIndex + "." + errorIn);
                            continue;
                        }

                        // Try decompressing APDD file.
                        byte[] decompressedData = null;
                        
                            // Chooses how to decompress: value 2 uses the client's own
                            // decompression, and any other value writes the file to disk and runs
                            // an external executable on it.
                            if (UseEngt == 2)
                            {

                       
                        // The client writes the decompressed bytes into decompressedData through
                        // ref.
                        int status_decompress = ENGPClient.DecompressFile(data, (uint)data.Length, ref decompressedData, ref errorIn);
                        }
                        else
                        {
                            //Store temp apdd json file in the temp folder

                           
                            string tmpJsonFile = Path.GetTempPath() +@"AP_Tool\temp_apdd.json";
                            if(data != null)
                            {
                                // The AP_Tool folder under the temp path must already exist;
                                // otherwise this write throws, the outer catch logs the exception,
                                // and the module is skipped. An existing file at this path is
                                // overwritten.
                                File.WriteAllBytes(tmpJsonFile, data);
                            }

                            // The external tool runs hidden, and its standard output is captured
                            // so that it never opens a console.
                            ProcessStartInfo startInfo = new ProcessStartInfo();
                            startInfo.RedirectStandardOutput = true;
                            // Redirecting standard output requires UseShellExecute to be false;
                            // with shell execution on, Process.Start rejects the redirect.
                            startInfo.UseShellExecute = false;
                            startInfo.CreateNoWindow = true;
                            // The executable is resolved relative to the folder of the running
                            // assembly, so it has to be shipped in a Fileservice subfolder next to
                            // it.
                            startInfo.FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Fileservice", "bcl-1.exe");
                            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            // The same path is given as input and output, so the tool replaces the
                            // compressed file in place, and the ReadAllBytes further down reads
                            // the result from that path.
                            startInfo.Arguments = $"d \"{tmpJsonFile}\" \"{tmpJsonFile}\"";
                            try
                            {
                                // The using block disposes the process handle once the wait
                                // returns.
                                using (Process process = Process.Start(startInfo))
                                {
                                    process.PriorityClass = ProcessPriorityClass.RealTime;
                                    // Synchronously read the standard output of the spawned process.
                                    StreamReader reader = process.StandardOutput;
                                    // Reading all of standard output before waiting keeps the
                                    // child from blocking on a full output pipe. The text itself
                                    // is not used.
                                    string output = reader.ReadToEnd();
                                    // Waits up to 100000 ms (100 s). If that time runs out,
                                    // execution still continues and reads the temp file in
                                    // whatever state it is.
                                    process.WaitForExit(100000);
                                }

                            }
                            catch (Exception ex)
                            {
                                // Reached when the tool cannot be started or its process cannot be
                                // configured. The module is then skipped without any conversion.
                                CreateLogEntry(LogLevel.Error, "Failed to decompress APDD File." + ex.Message);
                                continue;
                            }
                            // Picks up the tool's output from the shared temp path.
                            decompressedData = File.ReadAllBytes(tmpJsonFile);
                        }
                        // The module gets its own copy of the bytes, so its buffer stays separate
                        // from the decompressedData array that is stored in the cache below.
                        module.APDD_Raw_Data = new byte[decompressedData.Length];
                        Array.Copy(decompressedData, module.APDD_Raw_Data, decompressedData.Length);

                        

                        // A new handler is created for each file read from the device; cached
                        // entries skip conversion altogether.
                        convert = new Json_Handling.APDD_Handler(false);

                        // The bytes are turned into text with Encoding.Default, whose code page
                        // depends on the runtime and the system. The parsed object comes back
                        // through ref apdd_v16, and the return value is the conversion status.
                        int convertedStatus = convert.ReadAPDDString(Encoding.Default.GetString(decompressedData), ref apdd_v16, ref errorIn);

                        // There are three outcomes. With no object at all, the module is skipped.
                        // With an object but a non-zero status, the object is used after a warning
                        // but is not cached. With status 0, the object is used and cached.
                        if (apdd_v16 == null)
                        {
                            CreateLogEntry(LogLevel.Error, "Failed to convert APDD file for module with index " + module.APIndex + ". " + errorIn);
                            continue;
                        }
                        else if (convertedStatus != 0)
                        {
                            // Because this partial result is not cached, the next module with the
                            // same code and revision reads and converts the file again.
                            CreateLogEntry(LogLevel.Warning, "Problems at converting APDD file for module with index " + module.APIndex + ". " + errorIn);
                        }
                        else
                        {
                            // The cache key (ModuleCode, SWRevision) matches the lookup criteria
                            // used above, so later modules of this kind hit this entry.
                            tmp_apdds.Add(new APDD_t(apdd_v16, module.ModuleCode, module.SWRevision, decompressedData));
                        }
                    }
                    else
                    {
                        // Cache hit: the raw bytes are copied into a fresh array for this module,
                        // and the converted object is shared with the cache entry rather than
                        // copied.
                        module.APDD_Raw_Data = new byte[APDD.RawData.Length];
                        Array.Copy(APDD.RawData, module.APDD_Raw_Data, APDD.RawData.Length);
                        apdd_v16 = APDD.APDDData;
                    }

                    // Collects every parameter group id referenced by the module's channel groups,
                    // its channels and its variant. Only groups whose id appears here are turned
                    // into ParameterGroup entries. Duplicate ids do no harm, because the check
                    // uses IndexOf only as a membership test.
                    List<int> intParGroupIds = new List<int>();
                    // Check if firmware update is supported
                    try
                    {
                        // Profile 31 sets firmware-update support. Without it, the flag is cleared
                        // only when GenHelpers reports the stack version as v1.96.2 or later; on
                        // older stacks the module keeps whatever value it already had.
                        if (apdd_v16.basic.Profiles.SupportedProfiles.Contains(31))
                        {
                            module.FirmwareUpdateSupport = true;
                            
                        }
                        else
                        {
                            if(GenHelpers.IsVersionEqualLater(module.APStackVersion, "v1.96.2"))
                            {
                                module.FirmwareUpdateSupport = false;
                            }
                            
                        }
                        // Identify support is set in both directions. The IO-Link and safety flags
                        // below can only be switched on here, never cleared.
                        if (apdd_v16.basic.Profiles.SupportedProfiles.Contains(55))
                        {
                            module.IdentifySupport = true;
                        }
                        else
                        {
                            module.IdentifySupport = false;
                        }
                        if (apdd_v16.basic.Profiles.SupportedProfiles.Contains(8))
                        {
                            module.IOLinkSupport = true;
                        }
                        if (apdd_v16.basic.Profiles.SupportedProfiles.Contains(14))
                        {
                            module.SafetySupport = true;
                        }
                    }
                    catch
                    { }


                    // Search entry matching to module type in variant list
                    APDD_Basic.VariantList variant = apdd_v16.basic.Variants.VariantList.Where(e => e.VariantIdentification.ModuleCode == module.ModuleCode).FirstOrDefault();

                    // The variant lookup just above runs outside this try, so if it throws, the
                    // outer catch handles it and the rest of the module is skipped.
                    try
                    {
                        // Without a matching variant the module is named after its Type, and
                        // `continue` skips the process-data, parameter, diagnosis and port stages
                        // for it.
                        if (variant == null)
                        {
                            module.Name = module.Type;
                            CreateLogEntry(LogLevel.Warning, "No variant found for APDD file for module with index " + module.APIndex);
                            continue; 
                        }
                        
                        module.Name = variant.Name;
                        // The value "unknown" marks an order text that is not yet known, and it is
                        // replaced from the APDD. A known value is kept, and a mismatch is only
                        // logged.
                        if (module.OrderText == "unknown")
                        {
                            module.OrderText = variant.VariantIdentification.OrderText;
                        }
                        else
                        {
                            if (module.OrderText != variant.VariantIdentification.OrderText)
                            {
                                CreateLogEntry(LogLevel.Warning, $"Order text of APDD differs from Basic Device Info of module with index {module.APIndex}. {variant.VariantIdentification.OrderText} vs {module.OrderText}");
                            }
                        }
                        // A part number of 0 means none is known yet, so the APDD value is
                        // adopted. Otherwise the module's value is kept and a mismatch is only
                        // logged.
                        if (module.ZalleviaPartNumberDevice == 0)
                        {
                            module.ZalleviaPartNumberDevice = (uint)variant.VariantIdentification.ZalleviaPartNumberDevice;
                        }
                        else
                        {
                            if (module.ZalleviaPartNumberDevice != variant.VariantIdentification.ZalleviaPartNumberDevice)
                            {
                                CreateLogEntry(LogLevel.Warning, $"Zallevia part number of APDD differs from Basic Device Info of module with index {module.APIndex}. {variant.VariantIdentification.ZalleviaPartNumberDevice} vs {module.ZalleviaPartNumberDevice}");
                            }
                        }
                        // Workaround: Replace order text by hardcoded APDD order text
                        if (variant.VariantIdentification.OrderText != module.Type)
                        {
                            // Type is overwritten here, so the module keeps this APDD order text
                            // from now on, including in the fallback name used when no variant is
                            // found.
                            CreateLogEntry(LogLevel.Warning, "Order text of APDD differs from hardcoded AP_Tool type. " + variant.VariantIdentification.OrderText + " vs. " + module.Type + ". Use order text of APDD...");
                            module.Type = variant.VariantIdentification.OrderText;
                        }
                    

                        // Parse process data from apdd.

                        if (apdd_v16.basic.ChannelGroups != null)
                        {
                            // Each channel entry produces three IOData slots. Slot 0 feeds
                            // dataOutputs, slot 1 feeds dataOutputsPlc and slot 2 feeds
                            // dataInputs, as long as the direction of the slot allows it.
                            List<IOData> dataOutputs = new List<IOData>();
                            List<IOData> dataOutputsPlc = new List<IOData>();
                            List<IOData> dataInputs = new List<IOData>();
                            // For every channel group used for the module type
                            foreach (var channel_group_id in variant.ChannelGroupIds)
                            {

                                // If a referenced channel group id is missing, this yields null
                                // and the next line throws. The catch further down then logs it,
                                // and the module's IO collections are not replaced.
                                APDD_Basic.ChannelGroups channelGroup = apdd_v16.basic.ChannelGroups.Where(e => e.ChannelGroupId == channel_group_id).FirstOrDefault();
                                // Parameter groups attached to the channel group join the set of
                                // group ids that is used in the parameter stage.
                                if (channelGroup.ParameterGroupIds != null)
                                    intParGroupIds.AddRange(channelGroup.ParameterGroupIds);

                                // For every channel group
                                foreach (APDD_Basic.Channels2 channel_group in channelGroup.Channels)
                                {
                                    // One IOData per slot index 0, 1 and 2. Every slot starts
                                    // empty and is filled, or left empty, by the slot loop below.
                                    IOData[] group = new IOData[3];
                                    for (int j = 0; j < 3; j++)
                                    {
                                        group[j] = new IOData();
                                    }

                                    // Create our own data structure to be able to handle every channel the same way (normal channels always have 4 ArrayElements, AP Safety have only one ArrayElement with a length of 4)
                                    APDD_Basic.Channels channel = apdd_v16.basic.Channels.Where(e => e.ChannelId == channel_group.ChannelId).FirstOrDefault();

                                    // Parameter groups attached to the individual channel also
                                    // join the id set.
                                    if (channel.ParameterGroupIds != null)
                                    {
                                        intParGroupIds.AddRange(channel.ParameterGroupIds);
                                    }

                                    // Iterate through channel group
                                    for (int i = 0; i < 3; i++)
                                    {
                                        // A fresh channel list for each slot, so the three slots
                                        // never share channels.
                                        group[i].Channels = new System.Collections.ObjectModel.ObservableCollection<Channel>();
                                        // If Array is empty, insert one dummy element with a specific width
                                        if (channel.ArraySize == 0)
                                        {
                                            // A size of 0 is raised to 1 so the width division
                                            // below cannot divide by zero. The change is written
                                            // into the APDD object itself, which may be the shared
                                            // cached instance.
                                            channel.ArraySize++;
                                        }
                                        // Only parse channels with specific type
                                        if (channel.Direction != APDD_Basic.ChannelsDirection.Out &&
                                            channel.Direction != APDD_Basic.ChannelsDirection.In &&
                                            channel.Direction != APDD_Basic.ChannelsDirection.Inout)
                                        {
                                            // A channel with any other direction gets no channels
                                            // in this slot. Whether the slot still lands in a list
                                            // below depends on the Direction that the IOData
                                            // already carries.
                                            CreateLogEntry(LogLevel.Info, "Unknown direction for channel group: " + channel.Direction.ToString() + " for channel " + channel.Description);
                                        }
                                        else
                                        {
                                            
                                            // An Inout channel is split: slots 0 and 1 become Out
                                            // and slot 2 becomes In, so the channel appears in all
                                            // three lists. A plain Out channel ends up only in the
                                            // two output lists, and a plain In channel only in the
                                            // inputs list.
                                            if (channel.Direction.Equals(APDD_Basic.ChannelsDirection.Inout))
                                            {
                                                if (i == 2)
                                                {
                                                    group[i].Direction = APDD_Basic.ChannelsDirection.In;
                                                }
                                                else
                                                {
                                                    group[i].Direction = APDD_Basic.ChannelsDirection.Out;
                                                }
                                            }
                                            else
                                            {
                                                group[i].Direction = channel.Direction;
                                            }
                                            group[i].ChannelName = channel.Description;
                                            // Calculate bit offset including previous array elements
                                            group[i].BitOffset = (uint)channel_group.BitOffset;
                                            // Both the bit offset and the byte offset are taken
                                            // from the channel group entry. Individual channels
                                            // below add their own displacement to the bit offset.
                                            group[i].Offset = (ushort)channel_group.Offset;
                                           
                                            // Workaround for Safety IO module: the APDD uses a channel group with only one channel id with 8 bits, instead of 2 channel ids with 4 bits, or 8 channel id with 1 bit
                                            // The following channel group and channel ids are parsed, since the contained again more than 1 channel.
                                            if (module.ModuleCode == 12311 && channel.ChannelId == 0 && channel_group.Count == 5) // Input channel group of Safety IO module
                                            {
                                                // In the mapping-driven branches the channel index
                                                // counts mapping entries, not the channel group's
                                                // Count.
                                                int channel_id = 0;
                                                // One single-bit-wide channel per mapping entry.
                                                // Each gets one BoolView per bit, indexed by the
                                                // absolute bit position bit.BitOffset + j, unlike
                                                // the normal channels below, which index by array
                                                // element.
                                                foreach (APSafetyIO bit in new APSafetyIOMapping().APSafetyInputs)
                                                {
                                                    group[i].Channels.Add(new Channel());
                                                    group[i].Channels[channel_id] = new Channel();
                                                    group[i].Channels[channel_id].ChannelWidth = 1;
                                                    group[i].Channels[channel_id].ChannelName = bit.Description;
                                                    group[i].Channels[channel_id].Bools = new System.Collections.ObjectModel.ObservableCollection<BoolView>();
                                                    group[i].Channels[channel_id].BitOffset = bit.BitOffset;
                                                    group[i].Channels[channel_id].Direction = APDD_Basic.ChannelsDirection.In;
                                                    for (int j = 0; j < bit.BitCount; j++)
                                                    {
                                                        group[i].Channels[channel_id].Bools.Add(new BoolView((int)bit.BitOffset + j, false));
                                                    }
                                                    channel_id++;
                                                }
                                            }
                                            // Safety Module, Output group = PLC Out, Input group = PLC In
                                            else if (module.ModuleCode == 12311 && channel.ChannelId == 1 && channel_group.Count == 4)
                                            {
                                                int channel_id = 0;
                                                // Same construction as the input mapping, but the
                                                // channels are marked Out and each bit can carry
                                                // extended value descriptions.
                                                foreach (APSafetyIO bit in new APSafetyIOMapping().APSafetyOutputs)
                                                {
                                                    group[i].Channels.Add(new Channel());
                                                    group[i].Channels[channel_id] = new Channel();
                                                    group[i].Channels[channel_id].ChannelWidth = 1;
                                                    group[i].Channels[channel_id].ChannelName = bit.Description;
                                                    group[i].Channels[channel_id].Bools = new System.Collections.ObjectModel.ObservableCollection<BoolView>();
                                                    group[i].Channels[channel_id].BitOffset = bit.BitOffset;
                                                    group[i].Channels[channel_id].Direction = APDD_Basic.ChannelsDirection.Out;
                                                    for (int j = 0; j < bit.BitCount; j++)
                                                    {
                                                        BoolView tmp = new BoolView((int)bit.BitOffset + j, false);
                                                        // Descriptions are attached only when the mapping
                                                        // entry provides them; otherwise the BoolView keeps
                                                        // none.
                                                        if (bit.ExtendedValueDescription != null)
                                                        {
                                                            tmp.AddDescription(bit.ExtendedValueDescription);
                                                        }
                                                        group[i].Channels[channel_id].Bools.Add(tmp);
                                                       
                                                    }
                                                    channel_id++;
                                                }
                                            }
                                            else if (module.ModuleCode == 12311 && channel.ChannelId == 3 && channel_group.Count == 1) // Input channel group of Safety IO module
                                            {
                                                // One channel of width 4 per mode entry. Each holds
                                                // a single ByteView at the entry's bit offset, and
                                                // its direction is set to Out.
                                                int channel_id = 0;
                                                foreach (APSafetyIO channel_mode in new APSafetyIOMapping().APSafetyInputChannelsMode)
                                                {
                                                    group[i].Channels.Add(new Channel());
                                                    group[i].Channels[channel_id] = new Channel();
                                                    group[i].Channels[channel_id].ChannelWidth = 4;
                                                    group[i].Channels[channel_id].ChannelName = channel_mode.Description;
                                                    group[i].Channels[channel_id].Bytes = new System.Collections.ObjectModel.ObservableCollection<ByteView>();
                                                    group[i].Channels[channel_id].BitOffset = channel_mode.BitOffset;
                                                    group[i].Channels[channel_id].Direction = APDD_Basic.ChannelsDirection.Out;

                                                    
                                                        var tmp = new ByteView((int)channel_mode.BitOffset, (byte)0);
                                                        if (channel_mode.ExtendedValueDescription != null)
                                                        {
                                                            tmp.AddDescription(channel_mode.ExtendedValueDescription);
                                                        }
                                                        group[i].Channels[channel_id].Bytes.Add(tmp);
                                                        
                                                   
                                                    channel_id++;
                                                }
                                            }
                                            // Parse normal channel
                                            else for (int j = 0; j < channel_group.Count; j++)
                                            {
                                                // One Channel per Count entry of the channel group.
                                                // After its value views are built, its bit offset
                                                // becomes the group offset + j × width × ArraySize.
                                                // For example, with group offset 16, width 1,
                                                // ArraySize 4 and j = 2, the result is 16 + 8 = 24,
                                                // which assumes the elements are packed without
                                                // gaps.
                                                group[i].Channels.Add(new Channel());
                                                group[i].Channels[j] = new Channel();
                                                // Integer division gives the width of one array
                                                // element. For example, Bits 32 with ArraySize 4
                                                // gives 8 and so byte views, while Bits 4 with
                                                // ArraySize 4 gives 1 and so bool views.
                                                group[i].Channels[j].ChannelWidth = channel.Bits / channel.ArraySize;
                                                //Channel name contains "%d" pattern
                                                group[i].Channels[j].ChannelName = channel.Name.Replace("%d", j.ToString());
                                                // Get bit offset by previous array element (assumption: no gaps)
                                                group[i].Channels[j].Direction = group[i].Direction;
                                                
                                                // Create data objects (Treating different array sizes)
                                                // If no array sizes
                                                if (channel.ArraySize <= 1)
                                                {

                                                    // Single element: exactly one view at index 0.
                                                    // Widths other than 1, 8 and 16 match no case, and
                                                    // the channel is left without any value collection.
                                                    switch (group[i].Channels[j].ChannelWidth)
                                                    {

                                                        case 1:
                                                            group[i].Channels[j].Bools = new System.Collections.ObjectModel.ObservableCollection<BoolView>();
                                                            group[i].Channels[j].Bools.Add(new BoolView(0, false));
                                                            // Bit channels are laid out horizontally, while byte
                                                            // and word channels below use a vertical layout.
                                                            group[i].Channels[j].Orientation = System.Windows.Forms.Orientation.Horizontal;
                                                            break;
                                                        case 8:
                                                            group[i].Channels[j].Bytes = new System.Collections.ObjectModel.ObservableCollection<ByteView>();
                                                            group[i].Channels[j].Bytes.Add(new ByteView(0, (byte)0));
                                                            group[i].Channels[j].Orientation = System.Windows.Forms.Orientation.Vertical;
                                                            break;
                                                        case 16:
                                                            group[i].Channels[j].Words = new System.Collections.ObjectModel.ObservableCollection<WordView>();
                                                            group[i].Channels[j].Words.Add(new WordView(0, (short)0));
                                                            group[i].Channels[j].Orientation = System.Windows.Forms.Orientation.Vertical;
                                                            break;
                                                    }
                                                    // If array size > 1
                                                }
                                                else
                                                {
                                                    // Multiple elements: one view per element, indexed 0
                                                    // to ArraySize − 1, chosen by the same width rules
                                                    // as the single-element case.
                                                    switch (group[i].Channels[j].ChannelWidth)
                                                    {

                                                        case 1:
                                                            group[i].Channels[j].Bools = new System.Collections.ObjectModel.ObservableCollection<BoolView>();
                                                            group[i].Channels[j].Orientation = System.Windows.Forms.Orientation.Horizontal;
                                                            for (int k = 0; k < channel.ArraySize; k++)
                                                            {
                                                                group[i].Channels[j].Bools.Add(new BoolView(k, false));
                                                            }
                                                            break;
                                                        case 8:
                                                            group[i].Channels[j].Bytes = new System.Collections.ObjectModel.ObservableCollection<ByteView>();
                                                            group[i].Channels[j].Orientation = System.Windows.Forms.Orientation.Vertical;
                                                            for (int k = 0; k < channel.ArraySize; k++)
                                                            {
                                                                group[i].Channels[j].Bytes.Add(new ByteView(k, (byte)0));
                                                            }
                                                            break;
                                                        case 16:
                                                            group[i].Channels[j].Words = new System.Collections.ObjectModel.ObservableCollection<WordView>();
                                                            group[i].Channels[j].Orientation = System.Windows.Forms.Orientation.Vertical;
                                                            for (int k = 0; k < channel.ArraySize; k++)
                                                            {
                                                                group[i].Channels[j].Words.Add(new WordView(k, (short)0));
                                                            }
                                                            break;
                                                    }
                                                }
                                                // For every array element the bit offset is incremented
                                                group[i].Channels[j].BitOffset = group[i].BitOffset + (uint)(j * group[i].Channels[j].ChannelWidth * (channel.ArraySize > 0 ? channel.ArraySize : 1));
                                            }
                                        }
                                        // Channel group parsing done.
                                        // Create combined process data of outputs and inputs
                                        // Store each channel in output or input list, depending on the direction and to access it for view cluster
                                        if (group[i].Direction == APDD_Basic.ChannelsDirection.Inout || group[i].Direction == APDD_Basic.ChannelsDirection.Out)
                                        {
                                            // Output-direction slots go to the lists by slot
                                            // index. Slot 2 with an Out direction is not added
                                            // anywhere.
                                            if (i == 0)
                                            {
                                                dataOutputs.Add(group[i]);
                                            }
                                            else if (i == 1)
                                            {
                                                dataOutputsPlc.Add(group[i]);
                                            }
                                        }
                                        // Only slot 2 can reach the inputs list, so an
                                        // input-direction slot 0 or 1 is dropped.
                                        if (group[i].Direction == APDD_Basic.ChannelsDirection.Inout || group[i].Direction == APDD_Basic.ChannelsDirection.In)
                                        {
                                            if (i == 2)
                                            {
                                                dataInputs.Add(group[i]);
                                            }
                                        }
                                    }
                                }
                            }
                            // Add parsed channels as observable list (i.e activate bindings to view)
                            module.IODataOut = new System.Collections.ObjectModel.ObservableCollection<IOData>(dataOutputs);
                            // All three IO collections are replaced together, and only after every
                            // channel group has parsed. An exception earlier in this stage leaves
                            // the module's previous collections in place.
                            module.IODataOutPLC = new System.Collections.ObjectModel.ObservableCollection<IOData>(dataOutputsPlc);
                            module.IODataIn = new System.Collections.ObjectModel.ObservableCollection<IOData>(dataInputs);
                        }
                    }
                    catch (Exception e)
                    {
                        // Process-data errors are logged, and the parameter stage still runs for
                        // this module.
                        CreateLogEntry(LogLevel.Error, "Exception occured, while parsing process data from APDD: " + e.Message);
                    }

                    // Parsing Parameter from APDD

                    try
                    {
                        // Taken directly from the APDD parameters block, cast to uint.
                        module.StartupParameterSize = (uint)apdd_v16.basic.Parameters.StartupParameterSize;

                        // Without a WPF application object the Parameters collection is neither
                        // recreated nor filled, so the parsed groups are discarded.
                        if (System.Windows.Application.Current != null)
                        {
                            // BeginInvoke only queues the work. The group additions below are
                            // queued on the same dispatcher afterwards, and the dispatcher runs
                            // equal-priority items in queue order, so the new collection exists
                            // before anything is added to it.
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
                            {
                                module.Parameters = new System.Collections.ObjectModel.ObservableCollection<ParameterGroup>();
                            });
                        }
                        // Check if IP address configuration is available
                        if (apdd_v16.basic.Parameters.ParameterList.Where(e => e.ParameterId == 20090).FirstOrDefault() != null)
                        {
                            // Variant change is offered only when the parameter list contains id
                            // 20090.
                            module.VariantChangeSupport = true;

                            // Every variant is listed as "Name (ModuleCode)", for example "X
                            // (12311)". The entry whose code equals the module's code becomes
                            // SelectedVariant; if several match, the last one wins.
                            module.Variants = new System.Collections.ObjectModel.ObservableCollection<string>();
                            foreach (var v in apdd_v16.basic.Variants.VariantList)
                            {
                                module.Variants.Add($"{v.Name} ({v.VariantIdentification.ModuleCode})");
                                if (v.VariantIdentification.ModuleCode == module.ModuleCode)
                                {
                                    module.SelectedVariant = module.Variants.Last();
                                }
                            }
                        }
                        // Edge case: if off-line, use variant to get parameter group ids.
                        if (variant.ParameterGroupIds != null)
                            intParGroupIds.AddRange(variant.ParameterGroupIds);


                        // Parameter groups are walked in APDD order, and only those whose ids were
                        // collected from the channel groups, channels or variant are built.
                        foreach (var parameterGroup in apdd_v16.basic.ParameterGroups)
                        {
                            if (intParGroupIds.IndexOf(parameterGroup.ParameterGroupId) != -1)
                            {
                                // Records the largest FirstIndex + NumberOfInstances among this
                                // group's parameters; it sizes GroupInstances further down.
                                int max_index = 0;
                                var tmp = new ParameterGroup();
                                tmp.ParameterGroupName = parameterGroup.Name;
                                tmp.Parameters = new System.Collections.ObjectModel.ObservableCollection<ParameterApdd>();
                                foreach (var param_ids in parameterGroup.ParameterIds)
                                {
                                    // A parameter id with no matching parameter is skipped without
                                    // any log entry.
                                    var tmpParameter = apdd_v16.basic.Parameters.ParameterList.Where(e => e.ParameterId == param_ids).FirstOrDefault();
                                    if (tmpParameter != null)
                                    {
                                        // Stays "n/a" whenever the default value cannot be
                                        // converted to the declared type, and for ENUM_ID and
                                        // unknown types.
                                        string param_value = "n/a";
                                        var param = new ParameterApdd(this);
                                        param.ParamId = (uint)param_ids;
                                        param.IsVisible = true;
                                        // A parameter counts as a fieldbus parameter exactly when
                                        // it has FieldbusSettings, and only then can it be a
                                        // startup parameter.
                                        if (tmpParameter.FieldbusSettings != null)
                                        {
                                            param.IsStartupParameter = tmpParameter.FieldbusSettings.IsStartupParameter;
                                            param.IsFieldbusParameter = true;
                                        }
                                        else
                                        {
                                            param.IsStartupParameter = false;
                                            param.IsFieldbusParameter = false;
                                        }
                                        // Maps the APDD type name to APDDParamDataType and turns
                                        // the default value into text through the matching Convert
                                        // call. A conversion failure is swallowed; for example, a
                                        // UINT8 default of 300 overflows and leaves "n/a".
                                        switch (tmpParameter.DataDefinition.DataType)
                                        {
                                            case "UINT64":
                                                param.ParamType = APDDParamDataType.APDD_UINT64;
                                                try
                                                {
                                                    param_value = Convert.ToUInt64(tmpParameter.DataDefinition.DefaultValue).ToString();
                                                }
                                                catch
                                                { }
                                                break;
                                            case "UINT32":
                                                // Ids 12001 to 12006 are treated as IP addresses.
                                                // IPAddress(long) takes the lowest byte as the first
                                                // octet, so 16820416 (0x0100A8C0) becomes
                                                // 192.168.0.1. This conversion sits outside any
                                                // inner try, so a failure here ends the whole
                                                // parameter stage for the module.
                                                if (param.ParamId >= 12001 && param.ParamId <= 12006)
                                                {
                                                    param.ParamType = APDDParamDataType.APDD_IP_ADDR;
                                                    param.IPAddress = new IPAddress(Convert.ToInt64(tmpParameter.DataDefinition.DefaultValue));
                                                }
                                                else
                                                {
                                                    param.ParamType = APDDParamDataType.APDD_UINT32;
                                                }
                                                try
                                                {
                                                    param_value = Convert.ToUInt32(tmpParameter.DataDefinition.DefaultValue).ToString();
                                                }
                                                catch
                                                { }

                                                break;
                                            case "UINT16":
                                                param.ParamType = APDDParamDataType.APDD_UINT16;
                                                try
                                                {
                                                    param_value = Convert.ToUInt16(tmpParameter.DataDefinition.DefaultValue).ToString();
                                                }
                                                catch
                                                { }

                                                break;
                                            case "UINT8":
                                                param.ParamType = APDDParamDataType.APDD_UINT8;
                                                try
                                                {
                                                    param_value = Convert.ToByte(tmpParameter.DataDefinition.DefaultValue).ToString();
                                                }
                                                catch
                                                { }
                                                break;
                                            case "INT16":
                                                param.ParamType = APDDParamDataType.APDD_INT16;
                                                try
                                                {
                                                    param_value = Convert.ToInt16(tmpParameter.DataDefinition.DefaultValue).ToString();
                                                }
                                                catch
                                                { }

                                                break;
                                            case "INT32":
                                                param.ParamType = APDDParamDataType.APDD_INT32;
                                                try
                                                {
                                                    param_value = Convert.ToInt32(tmpParameter.DataDefinition.DefaultValue).ToString();
                                                }
                                                catch
                                                { }

                                                break;
                                            case "INT64":
                                                param.ParamType = APDDParamDataType.APDD_INT64;
                                                try
                                                {
                                                    param_value = Convert.ToInt64(tmpParameter.DataDefinition.DefaultValue).ToString();
                                                }
                                                catch
                                                { }

                                                break;
                                            case "BOOL":
                                                param.ParamType = APDDParamDataType.APDD_BOOL;
                                                try
                                                {
                                                    param_value = Convert.ToBoolean(tmpParameter.DataDefinition.DefaultValue).ToString();
                                                }
                                                catch
                                                { }

                                                break;
                                            case "CHAR":
                                                param.ParamType = APDDParamDataType.APDD_CHAR;
                                                try
                                                {
                                                    param_value = Convert.ToString(tmpParameter.DataDefinition.DefaultValue);
                                                }
                                                catch
                                                { }

                                                break;
                                            case "ENUM_ID":
                                                param.ParamType = APDDParamDataType.APDD_ENUM;
                                                // The parameter's enum type id is looked up in the
                                                // metadata. If it is not found, ParamValues and
                                                // SelectedValue stay unset and the parameter is
                                                // still added.
                                                APDD_Basic.EnumDataTypes enums = apdd_v16.basic.Metadata.EnumDataTypes.Where(e => e.Id == (ushort)tmpParameter.DataDefinition.LimitEnumValues.EnumDataType).FirstOrDefault();
                                                if (enums == null)
                                                {
                                                    break;
                                                }
                                                // The underlying type of the enum is mapped with the
                                                // same names as the plain parameter types; any other
                                                // name is logged and marked unknown.
                                                switch (enums.DataType)
                                                {
                                                    case "UINT64":
                                                        param.EnumParamType = APDDParamDataType.APDD_UINT64;
                                                        break;
                                                    case "UINT32":
                                                        param.EnumParamType = APDDParamDataType.APDD_UINT32;
                                                        break;
                                                    case "UINT16":
                                                        param.EnumParamType = APDDParamDataType.APDD_UINT16;
                                                        break;
                                                    case "UINT8":
                                                        param.EnumParamType = APDDParamDataType.APDD_UINT8;
                                                        break;
                                                    case "INT16":
                                                        param.EnumParamType = APDDParamDataType.APDD_INT16;
                                                        break;
                                                    case "INT32":
                                                        param.EnumParamType = APDDParamDataType.APDD_INT32;
                                                        break;
                                                    case "INT64":
                                                        param.EnumParamType = APDDParamDataType.APDD_INT64;
                                                        break;
                                                    case "BOOL":
                                                        param.EnumParamType = APDDParamDataType.APDD_BOOL;
                                                        break;
                                                    case "CHAR":
                                                        param.EnumParamType = APDDParamDataType.APDD_CHAR;
                                                        break;
                                                    default:
                                                        param.EnumParamType = APDDParamDataType.APDD_UNKNOWN;
                                                        CreateLogEntry(LogLevel.Error, "Unknown ENUM parameter type, while parsing apdd file: " + enums.DataType);
                                                        break;
                                                }

                                                // Each enum entry becomes a text/value pair, with
                                                // its value cast to ushort.
                                                param.ParamValues = new System.Collections.ObjectModel.ObservableCollection<ParameterTuple>();
                                                foreach (var e in enums.EnumValues)
                                                {
                                                    param.ParamValues.Add(new ParameterTuple(e.Text, (ushort)e.Value));
                                                }

                                                if (tmpParameter.DataDefinition.DefaultValue != null)
                                                {
                                                    try
                                                    {
                                                        // The default is converted to UInt16 and matched by
                                                        // value, so a default of 2 selects the entry with
                                                        // value 2.
                                                        var def_value = Convert.ToUInt16(tmpParameter.DataDefinition.DefaultValue);
                                                        param.SelectedValue = param.ParamValues.Where(e => e.Value == def_value).FirstOrDefault();
                                                    }
                                                    catch
                                                    { }
                                                }

                                                // When there is no default, no matching entry, or
                                                // the conversion failed, the first entry is
                                                // selected; with no entries it stays null.
                                                if (param.SelectedValue == null)
                                                {
                                                    param.SelectedValue = param.ParamValues.FirstOrDefault();
                                                }
                                                break;
                                            default:
                                                // Unknown types are logged, but the parameter is
                                                // still added with its name, writability and
                                                // instances.
                                                param.ParamType = APDDParamDataType.APDD_UNKNOWN;
                                                CreateLogEntry(LogLevel.Error, "Unknown parameter type, while parsing apdd file: " + tmpParameter.DataDefinition.DataType);
                                                break;
                                        }
                                        param.IsWritable = tmpParameter.IsWritable;
                                        param.ParamName = tmpParameter.DataDefinition.Name;

                                        // if there is a parameter instance, get the parameter name from deserialized json file
                                        if (tmpParameter.ParameterInstances.Type > 0)
                                        {
                                            // The name is replaced only when the lookup returns a
                                            // type whose TypeId equals the requested type;
                                            // otherwise the name from DataDefinition stays.
                                            APDDParameterType paraInstance = APDDParameterTypes.GetParameterType(tmpParameter.ParameterInstances.Type);
                                            if (paraInstance != null)
                                            {
                                                if (paraInstance.TypeId == tmpParameter.ParameterInstances.Type)
                                                {
                                                    param.ParamName = paraInstance.TypeName;
                                                }
                                            }
                                        }
                                        

                                        // The instance numbers run from FirstIndex up to
                                        // FirstIndex + NumberOfInstances − 1, so FirstIndex 1 with
                                        // 4 instances gives 1, 2, 3 and 4. With 0 instances the
                                        // list is empty.
                                        param.Instances = new System.Collections.ObjectModel.ObservableCollection<ushort>();
                                        for (int k = tmpParameter.ParameterInstances.FirstIndex; k < tmpParameter.ParameterInstances.FirstIndex + tmpParameter.ParameterInstances.NumberOfInstances; k++)
                                        {
                                            param.Instances.Add((ushort)k);
                                        }
                                        // With the example above the candidate is 1 + 4 = 5, which
                                        // becomes max_index if no earlier parameter in the group
                                        // reached higher.
                                        if (tmpParameter.ParameterInstances.FirstIndex + tmpParameter.ParameterInstances.NumberOfInstances > max_index)
                                            max_index = tmpParameter.ParameterInstances.FirstIndex + tmpParameter.ParameterInstances.NumberOfInstances;

                                        // if there is an instance or an array with size > 1, then create an observablecollection and add values
                                        if (param.Instances != null)
                                        {
                                            // Every instance starts with the same default text,
                                            // and each SelectedValueInstances slot holds the same
                                            // default tuple, which is null for non-enum
                                            // parameters.
                                            param.RawDataInstances = new string[param.Instances.Count];

                                            for (int i = 0; i < param.RawDataInstances.Length; i++)
                                            {
                                                param.RawDataInstances[i] = param_value;
                                            }
                                            param.SelectedValueInstances = new ParameterTuple[param.Instances.Count];
                                            for (int i = 0; i < param.Instances.Count; i++)
                                            {
                                                param.SelectedValueInstances[i] = param.SelectedValue;
                                            }
                                        }
                                        // The single-value default, alongside the per-instance
                                        // copies above.
                                        param.RawData = param_value;

                                        // At the moment (02.10.2023) there are no arrays defined for apdd-files, when arrays are in use in future the following lines needs to be changed

                                        if (tmpParameter.DataDefinition.ArraySize > 1)
                                        {
                                            // ArrayLength is never below 1; sizes of 0 and 1 both
                                            // give 1.
                                            param.ArrayLength = (uint)tmpParameter.DataDefinition.ArraySize;
                                        }
                                        else
                                        {
                                            param.ArrayLength = 1;
                                        }

                                        tmp.Parameters.Add(param);
                                    }
                                }

                                // With max_index 5, GroupInstances becomes 0 to 4, so it starts at
                                // 0 even when the parameters start at index 1. When no parameter
                                // has instances, GroupInstances is left unassigned.
                                if (max_index > 0)
                                {
                                    tmp.GroupInstances = new System.Collections.ObjectModel.ObservableCollection<ushort>();
                                    for (ushort k = 0; k < max_index; k++)
                                    {
                                        tmp.GroupInstances.Add(k);
                                    }
                                }

                                if (System.Windows.Application.Current != null)
                                {
                                    // Each built group is queued on the dispatcher after the
                                    // collection reset queued earlier, so it lands in the new
                                    // collection.
                                    System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
                                    {
                                        module.Parameters.Add(tmp);
                                    });
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Parameter errors are logged, and the diagnosis stage still runs.
                        CreateLogEntry(LogLevel.Error, "Exception occured, while parsing parameters from APDD: " + e.Message);
                    }

                    // Parsing diagnosis messages from APDD
                    try
                    {
                        List<APDiagnosticId> diags = new List<APDiagnosticId>();
                        foreach (var item in apdd_v16.basic.Diagnoses.DiagnosisList)
                        {
                            // DiagnosisId is parsed as hexadecimal, so "1A" becomes 26. One
                            // unparsable id throws and drops the whole list for this module.
                            diags.Add(new APDiagnosticId(Convert.ToUInt32(item.DiagnosisId, 16), item.Name, item.Description, item.Guideline));
                        }
                        // The list is handed to the parent only when the parent and its diagnostic
                        // id collection both exist.
                        if (ParentModel != null)
                            if (ParentModel.APDiagnosticIds != null)
                                ParentModel.AddAPDiagnosticIds(diags);
                    }
                    catch (Exception e)
                    {
                        CreateLogEntry(LogLevel.Error, "Exception occured, while parsing diagnosis from APDD: " + e.Message);
                    }

                    // Parsing port count information
                    try
                    {
                        // Three slots indexed by port Type − 1, so only Types 1 to 3 are recorded.
                        // Unused slots keep false, "n/a" and −1.
                        bool[] ap_port_availability = new bool[3] { false, false, false };
                        string[] ap_port_name = new string[3] { "n/a", "n/a", "n/a" };
                        // workaround for SIU1: Get AP Port Count, must be done over the ports and electrical interfaces information in APDD

                        double[] ap_port_connector = new double[3] { -1, -1, -1 };
                        double[] ap_port_fieldbus = new double[3] { -1, -1, -1 };
                        // The schema version decides where the port data is read from. Versions
                        // 14, 15, 16 and all others fill the arrays and then jump to case 13,
                        // which stores them on the module; version 13 itself stores the defaults.
                        // An exception anywhere here is swallowed, and the module's previous port
                        // arrays remain.
                        switch (apdd_v16.basic.Description.ApddSchemaVersion)
                        {
                            // from V1.15 it was moved in another class of json
                            // APDD Schema Version 14
                            case 14:
                                {
                                    if (apdd_v16.apdd_v14 != null)
                                    {
                                        // Version 14 data: a port counts only when some fieldbus
                                        // list of type 21 references its id. Only availability and
                                        // name are recorded.
                                        foreach (var port in apdd_v16.apdd_v14.CommunicationConfiguration.ApPorts.PortList)
                                        {
                                            foreach (var fieldbusList in apdd_v16.apdd_v14.CommunicationConfiguration.ApPorts.FieldbusList)
                                            {
                                                // Finds the first entry in this fieldbus list that
                                                // points at the port; a port that no list references
                                                // stays unavailable.
                                                var fieldbusMapping = fieldbusList.FieldbusPortList.FirstOrDefault(e => e.Ref.Equals(port.Id));
                                                if (fieldbusMapping != null)
                                                {
                                                    if (fieldbusList.FieldbusType == 21d)
                                                    {
                                                        if (((APDD_Basic.PortList)port).Type >= 1 && ((APDD_Basic.PortList)port).Type <= 3)
                                                        {
                                                            // A port of Type 2, for example, fills slot 1.
                                                            ap_port_availability[(int)((APDD_Basic.PortList)port).Type - 1] = true;
                                                            ap_port_name[(int)((APDD_Basic.PortList)port).Type - 1] = port.Name;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Jumps to the shared assignment; C# does not allow a case section
                                // to fall through into the next one.
                                goto case 13;
                            // APDD Schema Version 15
                            case 15:
                            case 16:
                                {
                                    // Versions 15 and 16 also accept fieldbus type 11, and they
                                    // record the fieldbus type and connector type. When several
                                    // lists reference the same port, the last matching list's
                                    // values remain.
                                    if (apdd_v16.apdd_v15 != null)
                                    {
                                        foreach (var port in apdd_v16.apdd_v15.CommunicationConfiguration.ApPorts.PortList)
                                        {
                                            foreach (var fieldbusList in apdd_v16.apdd_v15.CommunicationConfiguration.ApPorts.FieldbusList)
                                            {
                                                var fieldbusMapping = fieldbusList.FieldbusPortList.FirstOrDefault(e => e.Ref.Equals(port.Id));
                                                if (fieldbusMapping != null)
                                                {
                                                    if (fieldbusList.FieldbusType == 21d || fieldbusList.FieldbusType == 11d)
                                                    {
                                                        if (((APDD_Basic.PortList)port).Type >= 1 && ((APDD_Basic.PortList)port).Type <= 3)
                                                        {
                                                            ap_port_availability[(int)((APDD_Basic.PortList)port).Type - 1] = true;
                                                            ap_port_name[(int)((APDD_Basic.PortList)port).Type - 1] = port.Name;
                                                            ap_port_fieldbus[(int)((APDD_Basic.PortList)port).Type - 1] = fieldbusList.FieldbusType;
                                                            ap_port_connector[(int)((APDD_Basic.PortList)port).Type - 1] = port.ConnectorType;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                goto case 13;

                            // Any other schema version marks every port of Type 1 to 3 as
                            // available with name "n/a", and leaves the fieldbus and connector
                            // values at −1.
                            default:
                                foreach (var port in apdd_v16.basic.CommunicationConfiguration.ApPorts.PortList)
                                {
                                    if (port.Type >= 1 && port.Type <= 3)
                                    {
                                        ap_port_availability[(int)port.Type - 1] = true;
                                        ap_port_name[(int)port.Type - 1] = "n/a";
                                    }
                                }
                                goto case 13;
                            // APDD Schema Version 13
                            case 13:
                                // The arrays replace the module's previous ones as a whole, so
                                // ports missing from this APDD go back to their defaults.
                                module.APPortAvailability = ap_port_availability;
                                module.APPortName = ap_port_name;
                                module.APPortFieldbusType = ap_port_fieldbus;
                                module.APPortConnectorType = ap_port_connector;
                                break;
                        }
                    }
                    catch
                    { }
                }
                catch (Exception e)
                {
                    // Catches anything not handled inside a stage, including a failed temp-file
                    // write or a failed variant lookup, and logs it before moving on to the next
                    // module.
                    CreateLogEntry(LogLevel.Error, "Exception occured, while parsing APDD: " + e.Message);
                }
            }
            // Closed once after the loop. The early return taken when Init fails never reaches
            // this line.
            ENGPClient?.Close();
        }
       
        #endregion
    }
}
