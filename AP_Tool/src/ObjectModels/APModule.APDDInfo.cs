/*
 * Fills an APModule from its APDD, a JSON device description, but only when called with xOffline
 * true. It takes a side-loaded file named in the parent model's additional module configuration,
 * or else an embedded resource named after Type, and parses it with APDD_Handler. From the parsed
 * object it sets the capability flags, the name and type, the process data channel views and
 * buffer sizes, the parameter groups and the AP port tables. Each of these stages has its own try,
 * so a failure is logged and the next stage still runs, though a missing variant or a failed parse
 * returns early. Some properties are assigned through Application.Current.Dispatcher.BeginInvoke,
 * so they take effect only when those queued calls run on the UI thread, possibly after this
 * method has returned.
 */
using AP_Tool.Helper;
using AP_Tool.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using InstanceIDLogManager;
using IODD_Parser;
using Json_Handling;
using SLMP_Client;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Threading;

namespace AP_Tool.ObjectModels
{
    public partial class APModule : ObservableObject
    {

        /// <summary>
        /// Does nothing unless xOffline is true. Byte sizes of both process data images are summed
        /// while the channel views are built, and they are assigned only once every channel group
        /// has been visited.
        /// </summary>
        public void AddAPDDInfo(bool xOffline)
        {
            if (xOffline)
            {
                // Byte counts of the two process data images, summed per IOData item below; ushort
                // arithmetic in the default unchecked context wraps above 65535.
                ushort tmpInputDataLength = 0;
                ushort tmpOutputDataLength = 0;

                // The outer try covers loading the file and the variant lookup, which have no try
                // of their own; the capability, channel, parameter and port stages each catch
                // their own exceptions.
                try
                {
                    // Set once a side-loaded file has been read and parsed; it keeps the
                    // embedded-resource lookup below from running.
                    bool sideloaded = false;
                    APDD_Handler apddHandler = new APDD_Handler(false);
                    APDD apddobject = null;
                    // Default APDD name is the module type plus ".json". Later it is matched
                    // against the end of an embedded resource name, and a side-loaded module
                    // replaces it with a file system path.
                    string internalFilePath = Type + ".json";
                    Stream apddFile = null;

                    //SIDELOADED APDDS
                    if (this.ApNetworkModelRef != null && this.ApNetworkModelRef.ParentModel != null && this.ApNetworkModelRef.ParentModel.AdditionalModuleConfiguration != null && this.ApNetworkModelRef.ParentModel.AdditionalModuleConfiguration.Version == 1)
                    {
                        // Only configuration version 1 is consulted. The first entry whose
                        // ModuleCode equals this module's code wins, and when there is no entry
                        // the embedded APDD is used.
                        AdditionalModule additionalModule = this.ApNetworkModelRef.ParentModel.AdditionalModuleConfiguration.AdditionalModulesV1.FirstOrDefault(e => e.ModuleCode == this.ModuleCode);
                        if (additionalModule != null)
                        {
                            CreateLogEntry(LogLevel.Info, $"Use side loaded apdd {additionalModule.APDDPath} for module {this.Type}");

                            internalFilePath = additionalModule.APDDPath;

                            sideloaded = true;

                            // The side-loaded path is opened as given. If it cannot be opened, the
                            // exception skips every stage and is logged by the outermost catch.
                            using (apddFile = new FileStream(internalFilePath, FileMode.Open, FileAccess.Read))
                            using (StreamReader reader = new StreamReader(apddFile))
                            {
                                string jsonString = reader.ReadToEnd();
                                string debugString = "";
                                // ReadAPDDString fills apddobject and debugString through ref. A
                                // null result, or one without its basic section, counts as a
                                // failed parse, and debugString is appended to the log text.
                                apddHandler.ReadAPDDString(jsonString, ref apddobject, ref debugString);

                                if (apddobject == null || apddobject.basic == null)
                                {
                                    // just log an error and take the derived information that is already present
                                    CreateLogEntry(LogLevel.Info, $"Failed to convert APDD file for module with index {this.APIndex.ToString()}. " + debugString);
                                    // A side-loaded file that fails to parse does not fall back to
                                    // the embedded APDD; nothing on the module has been changed
                                    // yet at this point.
                                    return;
                                }
                            }
                        }
                    }


                    if (!sideloaded)
                    {
                        // Offline APDDs are looked up among the manifest resources of the assembly
                        // that contains this code.
                        var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                        var resources = assembly.GetManifestResourceNames();

                        // No resources at all, or none for this type, only writes an Info entry
                        // and leaves the module as it was.
                        if (resources is null || resources.Count() is 0)
                        {
                            CreateLogEntry(LogLevel.Info, $"No (offline) apdd found for module {this.Type}");
                            return;
                        }

                        // The first resource name ending with Type + ".json" is taken. Because
                        // only the suffix is compared, a type whose name is the tail of another
                        // type's name can match that other resource if it is listed first.
                        string resourcePath = resources.FirstOrDefault(str => str.EndsWith(internalFilePath));
                        if (resourcePath is null)
                        {
                            CreateLogEntry(LogLevel.Info, $"No (offline) apdd found for module {this.Type}");
                            return;
                        }

                        // The resource stream and reader are disposed at the end of the block;
                        // only the parsed apddobject is used after it.
                        using (apddFile = assembly.GetManifestResourceStream(resourcePath))
                        using (StreamReader reader = new StreamReader(apddFile))
                        {
                            string jsonString = reader.ReadToEnd();
                            string debugString = "";
                            apddHandler.ReadAPDDString(jsonString, ref apddobject, ref debugString);

                            if (apddobject == null || apddobject.basic == null)
                            {
                                // just log an error and take the derived information that is already present
                                CreateLogEntry(LogLevel.Info, $"Failed to convert APDD file for module with index {this.APIndex.ToString()}. " + debugString);
                                return;
                            }
                        }
                    }

                    // Any exception in this block, for example from a missing Profiles section, is
                    // swallowed. The flags set so far stay, and the variant and channel parsing
                    // still runs.
                    try
                    {
                        // Profile 31 in the supported list turns FirmwareUpdateSupport on. Without
                        // it, the flag is cleared only when no stack version is known or when
                        // GenHelpers.IsVersionEqualLater holds against v1.96.2; otherwise the
                        // value the module already had stays.
                        if (apddobject.basic.Profiles.SupportedProfiles.Contains(31))
                        {
                            this.FirmwareUpdateSupport = true;
                        }
                        else if (this.APStackVersion is null || GenHelpers.IsVersionEqualLater(this.APStackVersion, "v1.96.2"))
                        {
                            this.FirmwareUpdateSupport = false;
                        }

                        // IdentifySupport follows profile 55 both ways, whereas IOLinkSupport
                        // (profile 8) and SafetySupport (profile 14) below are only set to true in
                        // this method and never cleared.
                        if (apddobject.basic.Profiles.SupportedProfiles.Contains(55))
                        {
                            this.IdentifySupport = true;
                        }
                        else
                        {
                            this.IdentifySupport = false;
                        }

                        if (apddobject.basic.Profiles.SupportedProfiles.Contains(8))
                        {
                            this.IOLinkSupport = true;
                        }

                        if (apddobject.basic.Profiles.SupportedProfiles.Contains(14))
                        {
                            this.SafetySupport = true;
                        }
                    }
                    catch
                    {
                    }

                    // Ids of the parameter groups that apply to this module: those named by its
                    // channel groups, by its channels and, later, by its variant. Duplicates do no
                    // harm because the group filter further down only tests membership.
                    List<int> parameterGroupIds = new();
                    // The variant is the first APDD variant whose ModuleCode equals this module's
                    // code. The other variants of the same APDD are used only for the selectable
                    // variant list further down.
                    var VariantList = apddobject.basic.Variants.VariantList.Where(e => e.VariantIdentification.ModuleCode == this.ModuleCode).FirstOrDefault();

                    try
                    {
                        // Without a matching variant the name falls back to Type and the method
                        // returns, so no channel views, parameters or AP port data are read.
                        if (VariantList is null)
                        {
                            this.Name = this.Type;
                            CreateLogEntry(LogLevel.Info, $"No variant found for APDD file for module with index {this.APIndex.ToString()}");
                            return;
                        }
                        this.Name = VariantList.Name;
                        this.OrderText = VariantList.VariantIdentification.OrderText;
                        this.ZalleviaPartNumberDevice = (uint)VariantList.VariantIdentification.ZalleviaPartNumberDevice;

                        // When the APDD order text differs from Type it overwrites Type. Type has
                        // already served for the resource lookup, so the change only affects later
                        // uses of the property.
                        if (VariantList.VariantIdentification.OrderText != this.Type)
                        {
                            CreateLogEntry(LogLevel.Warning, $"Order text of APDD differs from hardcoded AP_Tool type. {VariantList.VariantIdentification.OrderText} vs. {this.Type}. Use order text of APDD...");
                            this.Type = VariantList.VariantIdentification.OrderText;
                        }

                        // When ChannelGroups is null, none of the IOData collections is replaced
                        // and neither process data buffer is allocated.
                        if (apddobject.basic.ChannelGroups is not null)
                        {
                            // tmpIn and tmpInPLC collect input views from slots 0 and 1, and
                            // tmpOut collects output views from slot 2 of the three-slot array
                            // built for each channel below.
                            List<IOData> tmpIn = new();
                            List<IOData> tmpInPLC = new();
                            List<IOData> tmpOut = new();
                            // Channel groups are visited in the order the variant lists their ids,
                            // and each id is resolved against ChannelGroupId in the APDD's
                            // ChannelGroups.
                            foreach (var channel_group_id in VariantList.ChannelGroupIds)
                            {
                                // ParameterGroupIds is optional on a channel group; only ids that
                                // are present are collected.
                                var channelGroup = apddobject.basic.ChannelGroups.Where(e => e.ChannelGroupId == channel_group_id).FirstOrDefault();
                                if (channelGroup.ParameterGroupIds is not null)
                                {
                                    parameterGroupIds.AddRange(channelGroup.ParameterGroupIds);
                                }

                                // Each entry of the group places one APDD channel: it names the
                                // channel by ChannelId and supplies the BitOffset, Offset and
                                // Count used to lay out its Channel views.
                                foreach (var channel_group in channelGroup.Channels)
                                {
                                    // One IOData per slot: slots 0 and 1 can become input views,
                                    // the second one for the PLC list, and slot 2 can become an
                                    // output view. Which slots are kept depends on the channel
                                    // direction.
                                    IOData[] tmpIOData = new IOData[3];
                                    for (int dataDirection = 0; dataDirection < 3; dataDirection++)
                                    {
                                        tmpIOData[dataDirection] = new IOData();
                                    }


                                    var channel = apddobject.basic.Channels.Where(e => e.ChannelId == channel_group.ChannelId).FirstOrDefault();
                                    if (channel.ParameterGroupIds is not null)
                                    {
                                        parameterGroupIds.AddRange(channel.ParameterGroupIds);
                                    }

                                    for (int dataDirection = 0; dataDirection < 3; dataDirection++)
                                    {
                                        // Each slot gets a fresh Channels collection, even a slot
                                        // that is then skipped for an unknown direction.
                                        tmpIOData[dataDirection].Channels = new ObservableCollection<Channel>();

                                        // ArraySize 0 is raised to 1 before the width is derived,
                                        // so Bits / ArraySize never divides by zero. The raised
                                        // value also holds for the remaining slots of this
                                        // channel.
                                        if (channel.ArraySize == 0)
                                        {
                                            channel.ArraySize++;
                                        }

                                        // A direction other than Out, In or Inout is logged once
                                        // per slot, and the continue skips the list step at the
                                        // end of the loop, so that channel yields no views.
                                        if (channel.Direction != Json_Handling.APDD_Basic.ChannelsDirection.Out && channel.Direction != Json_Handling.APDD_Basic.ChannelsDirection.In && channel.Direction != Json_Handling.APDD_Basic.ChannelsDirection.Inout)
                                        {
                                            CreateLogEntry(LogLevel.Warning, $"Unknown direction for channel group: {channel.Direction.ToString()} for channel {channel.Description}");
                                            continue;
                                        }
                                        else
                                        {
                                            // An Inout channel is split: slots 0 and 1 take
                                            // direction In and slot 2 takes Out. In and Out
                                            // channels give all three slots their own direction,
                                            // and the list step below then keeps slots 0 and 1 for
                                            // In and only slot 2 for Out.
                                            if (channel.Direction.Equals(Json_Handling.APDD_Basic.ChannelsDirection.Inout))
                                            {
                                                if (dataDirection == 2)
                                                {
                                                    tmpIOData[dataDirection].Direction = Json_Handling.APDD_Basic.ChannelsDirection.Out;
                                                }
                                                else
                                                {
                                                    tmpIOData[dataDirection].Direction = Json_Handling.APDD_Basic.ChannelsDirection.In;
                                                }
                                            }
                                            else
                                            {
                                                tmpIOData[dataDirection].Direction = channel.Direction;
                                            }

                                            // The IOData is named after the channel's Description,
                                            // while each Channel view below takes its name from
                                            // Name with the index filled in, or from the safety
                                            // mapping.
                                            tmpIOData[dataDirection].ChannelName = channel.Description;
                                            // The group entry's BitOffset is the base from which
                                            // each repeated Channel's BitOffset is computed in the
                                            // generic case; Offset is copied as is.
                                            tmpIOData[dataDirection].BitOffset = (ushort)channel_group.BitOffset;
                                            tmpIOData[dataDirection].Offset = (ushort)channel_group.Offset;

                                            // Hacky way to generate the Channel views for the Safety module using the hardcoded mapping used for FSoE I/O profile
                                            // For FSoE I/O profile module mapping is provided by the module, and we can not tell what the bools/bytes actually mean
                                            if (ModuleCode is 12311 && channel.ChannelId is 0 && channel_group.Count is 5)
                                            {
                                                // Safety input case: one Channel per entry of
                                                // APSafetyInputs, each one bit wide, instead of
                                                // Count channels derived from the APDD. Each Channel
                                                // holds BitCount BoolViews numbered on from the
                                                // entry's BitOffset, so BitOffset 4 with BitCount 2
                                                // gives BoolViews 4 and 5.
                                                int tmpIdx = 0;
                                                foreach (var item in new APSafetyIOMapping().APSafetyInputs)
                                                {
                                                    // The list entry is added first so that index tmpIdx
                                                    // exists for the assignment that follows.
                                                    tmpIOData[dataDirection].Channels.Add(new Channel());

                                                    tmpIOData[dataDirection].Channels[tmpIdx] = new Channel();
                                                    tmpIOData[dataDirection].Channels[tmpIdx].ChannelWidth = 1;
                                                    tmpIOData[dataDirection].Channels[tmpIdx].ChannelName = item.Description;

                                                    tmpIOData[dataDirection].Channels[tmpIdx].Bools = new ObservableCollection<BoolView>();
                                                    tmpIOData[dataDirection].Channels[tmpIdx].BitOffset = item.BitOffset;
                                                    // Each of these Channels is marked Out on the
                                                    // Channel itself, while the enclosing IOData keeps
                                                    // the direction derived from the APDD channel and is
                                                    // listed by that direction.
                                                    tmpIOData[dataDirection].Channels[tmpIdx].Direction = Json_Handling.APDD_Basic.ChannelsDirection.Out;

                                                    for (int arr = 0; arr < (int)item.BitCount; arr++)
                                                    {
                                                        tmpIOData[dataDirection].Channels[tmpIdx].Bools.Add(new BoolView((int)item.BitOffset + arr, false));
                                                    }

                                                    tmpIdx++;
                                                }
                                            }
                                            else if (ModuleCode is 12311 && channel.ChannelId is 1 && channel_group.Count is 4)
                                            {
                                                // Safety case for channel 1 with Count 4: built like
                                                // the input case but from APSafetyOutputs, with
                                                // Direction In on each Channel and the entry's
                                                // optional ExtendedValueDescription on every
                                                // BoolView.
                                                int tmpIdx = 0;
                                                foreach (var item in new APSafetyIOMapping().APSafetyOutputs)
                                                {
                                                    tmpIOData[dataDirection].Channels.Add(new Channel());

                                                    tmpIOData[dataDirection].Channels[tmpIdx] = new Channel();
                                                    tmpIOData[dataDirection].Channels[tmpIdx].ChannelWidth = 1;
                                                    tmpIOData[dataDirection].Channels[tmpIdx].ChannelName = item.Description;

                                                    tmpIOData[dataDirection].Channels[tmpIdx].Bools = new ObservableCollection<BoolView>();
                                                    tmpIOData[dataDirection].Channels[tmpIdx].BitOffset = item.BitOffset;
                                                    tmpIOData[dataDirection].Channels[tmpIdx].Direction = Json_Handling.APDD_Basic.ChannelsDirection.In;

                                                    for (int arr = 0; arr < (int)item.BitCount; arr++)
                                                    {
                                                        BoolView bv = new BoolView((int)item.BitOffset + arr, false);

                                                        // ExtendedValueDescription is optional per mapping
                                                        // entry; when present, every bit of that entry gets
                                                        // the same description.
                                                        if (item.ExtendedValueDescription is not null)
                                                        {
                                                            bv.AddDescription(item.ExtendedValueDescription);
                                                        }

                                                        tmpIOData[dataDirection].Channels[tmpIdx].Bools.Add(bv);
                                                    }

                                                    tmpIdx++;
                                                }
                                            }
                                            else if (ModuleCode is 12311 && channel.ChannelId is 3 && channel_group.Count is 1)
                                            {
                                                // Safety case for channel 3 with Count 1: one
                                                // Channel per APSafetyInputChannelsMode entry, each
                                                // four bits wide and direction In. The size sums
                                                // further down count a width of 4 as half a byte.
                                                int tmpIdx = 0;
                                                foreach (var item in new APSafetyIOMapping().APSafetyInputChannelsMode)
                                                {
                                                    tmpIOData[dataDirection].Channels.Add(new Channel());

                                                    tmpIOData[dataDirection].Channels[tmpIdx] = new Channel();
                                                    tmpIOData[dataDirection].Channels[tmpIdx].ChannelWidth = 4;
                                                    tmpIOData[dataDirection].Channels[tmpIdx].ChannelName = item.Description;

                                                    tmpIOData[dataDirection].Channels[tmpIdx].Bytes = new ObservableCollection<ByteView>();
                                                    tmpIOData[dataDirection].Channels[tmpIdx].BitOffset = item.BitOffset;
                                                    tmpIOData[dataDirection].Channels[tmpIdx].Direction = Json_Handling.APDD_Basic.ChannelsDirection.In;

                                                    // One ByteView per mapping entry, placed at the
                                                    // entry's BitOffset; unlike the bit cases, BitCount
                                                    // is not used here.
                                                    ByteView bv = new ByteView((int)item.BitOffset, 0);

                                                    if (item.ExtendedValueDescription is not null)
                                                    {
                                                        bv.AddDescription(item.ExtendedValueDescription);
                                                    }

                                                    tmpIOData[dataDirection].Channels[tmpIdx].Bytes.Add(bv);

                                                    tmpIdx++;
                                                }
                                            }
                                            else
                                            {
                                                // Generic case: Count Channel views, each named from
                                                // channel.Name with "%d" replaced by its index, so
                                                // "Input %d" with Count 3 gives "Input 0", "Input 1"
                                                // and "Input 2".
                                                for (int i = 0; i < channel_group.Count; i++)
                                                {
                                                    tmpIOData[dataDirection].Channels.Add(new Channel());

                                                    tmpIOData[dataDirection].Channels[i] = new Channel();
                                                    // Width per element is Bits / ArraySize in integer
                                                    // division: Bits 16 with ArraySize 2 gives 8, so two
                                                    // ByteViews per Channel, and Bits 8 with ArraySize 1
                                                    // gives 8, so one ByteView.
                                                    tmpIOData[dataDirection].Channels[i].ChannelWidth = channel.Bits / channel.ArraySize;
                                                    tmpIOData[dataDirection].Channels[i].ChannelName = channel.Name.Replace("%d", i.ToString());
                                                    // Each Channel copies the slot's direction, so the
                                                    // views of an Inout channel read In in slots 0 and 1
                                                    // and Out in slot 2.
                                                    tmpIOData[dataDirection].Channels[i].Direction = tmpIOData[dataDirection].Direction;


                                                    // A scalar channel gets a single view with index 0,
                                                    // and its position lives only in the Channel's
                                                    // BitOffset. Bit views are laid out horizontally,
                                                    // byte and word views vertically, and widths other
                                                    // than 1, 8 and 16 get no view collection but still
                                                    // get an offset.
                                                    if (channel.ArraySize <= 1)
                                                    {
                                                        switch (tmpIOData[dataDirection].Channels[i].ChannelWidth)
                                                        {
                                                            case 1:
                                                                tmpIOData[dataDirection].Channels[i].Bools = new ObservableCollection<BoolView>();
                                                                tmpIOData[dataDirection].Channels[i].Bools.Add(new BoolView(0, false));
                                                                tmpIOData[dataDirection].Channels[i].Orientation = System.Windows.Forms.Orientation.Horizontal;
                                                                break;
                                                            case 8:
                                                                tmpIOData[dataDirection].Channels[i].Bytes = new ObservableCollection<ByteView>();
                                                                tmpIOData[dataDirection].Channels[i].Bytes.Add(new ByteView(0, 0));
                                                                tmpIOData[dataDirection].Channels[i].Orientation = System.Windows.Forms.Orientation.Vertical;
                                                                break;
                                                            case 16:
                                                                tmpIOData[dataDirection].Channels[i].Words = new ObservableCollection<WordView>();
                                                                tmpIOData[dataDirection].Channels[i].Words.Add(new WordView(0, 0));
                                                                tmpIOData[dataDirection].Channels[i].Orientation = System.Windows.Forms.Orientation.Vertical;
                                                                break;

                                                        }
                                                        // Repetition i starts i * width * ArraySize bits
                                                        // after the group's base: with base 4, width 1 and
                                                        // ArraySize 1, Channel 3 lands at bit 4 + 3 = 7.
                                                        tmpIOData[dataDirection].Channels[i].BitOffset = tmpIOData[dataDirection].BitOffset + (uint)(i * tmpIOData[dataDirection].Channels[i].ChannelWidth * (channel.ArraySize > 0 ? channel.ArraySize : 1));
                                                        // The continue skips the array-element handling
                                                        // below for scalar channels.
                                                        continue;
                                                    }

                                                    // Array channel: one view per element, indexed 0 to
                                                    // ArraySize - 1 relative to the Channel's own
                                                    // BitOffset.
                                                    switch (tmpIOData[dataDirection].Channels[i].ChannelWidth)
                                                    {
                                                        case 1:
                                                            tmpIOData[dataDirection].Channels[i].Bools = new ObservableCollection<BoolView>();
                                                            tmpIOData[dataDirection].Channels[i].Orientation = System.Windows.Forms.Orientation.Horizontal;
                                                            for (int arr = 0; arr < channel.ArraySize; arr++)
                                                            {
                                                                tmpIOData[dataDirection].Channels[i].Bools.Add(new BoolView(arr, false));
                                                            }
                                                            break;
                                                        case 8:
                                                            tmpIOData[dataDirection].Channels[i].Bytes = new ObservableCollection<ByteView>();
                                                            tmpIOData[dataDirection].Channels[i].Orientation = System.Windows.Forms.Orientation.Vertical;
                                                            for (int arr = 0; arr < channel.ArraySize; arr++)
                                                            {
                                                                tmpIOData[dataDirection].Channels[i].Bytes.Add(new ByteView(arr, 0));
                                                            }
                                                            break;
                                                        case 16:
                                                            tmpIOData[dataDirection].Channels[i].Words = new ObservableCollection<WordView>();
                                                            tmpIOData[dataDirection].Channels[i].Orientation = System.Windows.Forms.Orientation.Vertical;
                                                            for (int arr = 0; arr < channel.ArraySize; arr++)
                                                            {
                                                                tmpIOData[dataDirection].Channels[i].Words.Add(new WordView(arr, 0));
                                                            }
                                                            break;

                                                    }
                                                    // With base 0, Bits 32 and ArraySize 4, the width is
                                                    // 8, each Channel holds four ByteViews, and Channel
                                                    // 2 starts at 0 + 2 * 8 * 4 = 64.
                                                    tmpIOData[dataDirection].Channels[i].BitOffset = tmpIOData[dataDirection].BitOffset + (uint)(i * tmpIOData[dataDirection].Channels[i].ChannelWidth * (channel.ArraySize > 0 ? channel.ArraySize : 1));
                                                }
                                            }
                                        }
                                        // Only slots 0 and 1 with direction In or Inout are listed
                                        // as input. A slot 2 that reads In is dropped, so an In
                                        // channel yields one view in each input list.
                                        if (tmpIOData[dataDirection].Direction is Json_Handling.APDD_Basic.ChannelsDirection.Inout or Json_Handling.APDD_Basic.ChannelsDirection.In)
                                        {
                                            // Channel has inputs
                                            if (dataDirection == 0)
                                            {
                                                tmpIn.Add(tmpIOData[dataDirection]);
                                            }
                                            else if (dataDirection == 1)
                                            {
                                                tmpInPLC.Add(tmpIOData[dataDirection]);
                                            }
                                        }

                                        // Only slot 2 is ever listed as output, so an Out or Inout
                                        // channel yields exactly one output IOData and slots 0 and
                                        // 1 of an Out channel are dropped.
                                        if (tmpIOData[dataDirection].Direction is Json_Handling.APDD_Basic.ChannelsDirection.Inout or Json_Handling.APDD_Basic.ChannelsDirection.Out)
                                        {
                                            // Channel has outputs
                                            if (dataDirection == 2)
                                            {
                                                tmpOut.Add(tmpIOData[dataDirection]);
                                            }
                                        }
                                    }
                                }
                            }

                            // The collections are replaced as a whole rather than filled in place.
                            // Views built from input-direction data go to IODataOut and
                            // IODataOutPLC, views from output-direction data go to IODataIn, and
                            // the buffer sizes below follow the same assignment.
                            this.IODataOut = new ObservableCollection<IOData>(tmpIn);
                            this.IODataOutPLC = new ObservableCollection<IOData>(tmpInPLC);
                            this.IODataIn = new ObservableCollection<IOData>(tmpOut);

                            // Sizes the ProcessDataIn buffer from IODataIn. ChannelLengthIn ends
                            // up holding the width of the last Channel seen across all IOData
                            // items, and widths without a case add nothing.
                            foreach (IOData item in this.IODataIn)
                            {
                                UInt16 bools = 0, bytes = 0, bytes_4bit = 0, words = 0;
                                foreach (Channel subItem in item.Channels)
                                {
                                    switch (subItem.ChannelWidth)
                                    {
                                        case 1:
                                            this.ChannelLengthIn = 1;
                                            bools += (UInt16)subItem.Bools.Count;
                                            break;
                                        case 4:
                                            this.ChannelLengthIn = 4;
                                            bytes_4bit += (UInt16)subItem.Bytes.Count;
                                            break;
                                        case 8:
                                            this.ChannelLengthIn = 8;
                                            bytes += (UInt16)subItem.Bytes.Count;
                                            break;
                                        case 16:
                                            this.ChannelLengthIn = 16;
                                            words += (UInt16)subItem.Words.Count;
                                            break;
                                    }
                                }
                                // Per IOData item: whole bytes, plus bools rounded up to bytes,
                                // two bytes per word, and half-byte entries rounded up to bytes.
                                // For example, 10 bools, 2 bytes, 1 word and 3 half bytes give 2 +
                                // 2 + 2 + 2 = 8. Rounding happens per item, so two items of 4
                                // bools each take 2 bytes, not 1.
                                tmpInputDataLength += (UInt16)(((ushort)(bytes) + (UInt16)Math.Ceiling(bools / (double)8)) + ((words) * 2) + (UInt16)Math.Ceiling(bytes_4bit / (double)2));
                            }

                            // When Application.Current is null the buffer is not allocated at all.
                            // Otherwise it is created later on the UI thread, possibly after this
                            // method has already returned.
                            if (Application.Current is not null)
                            {
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    // The lambda reads tmpInputDataLength when the dispatcher runs
                                    // it; the local is not changed after the loop above, so it
                                    // still holds the final sum.
                                    this.ProcessDataIn = new byte[tmpInputDataLength];
                                }));
                            }

                            // The same summing is applied to IODataOut to size ProcessDataOut, and
                            // it leaves ChannelLengthOut at the width of the last Channel seen.
                            if (this.IODataOut is not null)
                            {
                                foreach (IOData item in this.IODataOut)
                                {
                                    UInt16 bools = 0, bytes = 0, bytes_4bit = 0, words = 0;
                                    foreach (Channel subItem in item.Channels)
                                    {
                                        switch (subItem.ChannelWidth)
                                        {
                                            case 1:
                                                this.ChannelLengthOut = 1;
                                                bools += (UInt16)subItem.Bools.Count;
                                                break;
                                            case 4:
                                                this.ChannelLengthOut = 4;
                                                bytes_4bit += (UInt16)subItem.Bytes.Count;
                                                break;
                                            case 8:
                                                this.ChannelLengthOut = 8;
                                                bytes += (UInt16)subItem.Bytes.Count;
                                                break;
                                            case 16:
                                                this.ChannelLengthOut = 16;
                                                words += (UInt16)subItem.Words.Count;
                                                break;
                                        }
                                    }
                                    tmpOutputDataLength += (UInt16)(((ushort)(bytes) + (UInt16)Math.Ceiling(bools / (double)8)) + ((words) * 2) + (UInt16)Math.Ceiling(bytes_4bit / (double)2));
                                }
                            }

                            if (Application.Current is not null)
                            {
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    this.ProcessDataOut = new byte[tmpOutputDataLength];
                                }));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The collections are only assigned after every group has been built, so
                        // an exception inside the loops leaves the previous ones in place. The
                        // parameter stage below still runs.
                        CreateLogEntry(LogLevel.Error, $"Exception occured, while parsing process data from APDD: {ex.Message}");
                    }

                    try
                    {
                        if (Application.Current is not null)
                        {
                            // The size is read before the lambda is queued, so a missing
                            // Parameters section throws inside this try instead of on the UI
                            // thread.
                            uint startupParameterSize = (uint)apddobject.basic.Parameters.StartupParameterSize;
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                this.StartupParameterSize = startupParameterSize;
                                // Parameters is recreated in this queued call. The Parameters.Add
                                // calls further down are queued after it at the same default
                                // dispatcher priority, so they run after it and fill the new
                                // collection.
                                Parameters = new ObservableCollection<ParameterGroup>();
                            }));
                        }

                        // When the parameter list holds id 20090, every variant of the APDD is
                        // listed, not just the matching one, and VariantChangeSupport is set once
                        // the list has at least one entry.
                        if (apddobject.basic.Parameters.ParameterList.Where(e => e.ParameterId == 20090).FirstOrDefault() is not null)
                        {
                            Variants = new ObservableCollection<string>(); // Module supports variants -> get them

                            foreach (var item in apddobject.basic.Variants.VariantList)
                            {
                                this.VariantChangeSupport = true;
                                // Entries read "Name (module code)". The entry carrying this
                                // module's code becomes SelectedVariant, so if codes repeat the
                                // last match wins.
                                Variants.Add($"{item.Name} ({item.VariantIdentification.ModuleCode})");
                                if (item.VariantIdentification.ModuleCode == this.ModuleCode)
                                {
                                    SelectedVariant = Variants.Last();
                                }
                            }
                        }

                        // Variant-level parameter groups join the ones collected from channel
                        // groups and channels; their order does not matter because only membership
                        // is tested.
                        if (VariantList.ParameterGroupIds is not null)
                        {
                            parameterGroupIds.AddRange(VariantList.ParameterGroupIds);
                        }

                        // Groups are built in APDD order and filtered to the ids collected above;
                        // a group id listed several times still yields one group.
                        foreach (var item in apddobject.basic.ParameterGroups)
                        {
                            if (parameterGroupIds.IndexOf(item.ParameterGroupId) != -1)
                            {
                                // Only valid parameter groups are taken
                                const string undefinedParam = "n/a";

                                // maxInstances tracks the highest FirstIndex + NumberOfInstances
                                // among the group's parameters and later sizes GroupInstances.
                                int maxInstances = 0;
                                var tmpGroup = new ParameterGroup();
                                tmpGroup.ParameterGroupName = item.Name;
                                tmpGroup.Parameters = new ObservableCollection<ParameterApdd>();
                                // Parameter ids that the APDD's parameter list does not contain
                                // are skipped without a log entry.
                                foreach (var param_ids in item.ParameterIds)
                                {
                                    var tmpParameter = apddobject.basic.Parameters.ParameterList.Where(e => e.ParameterId == param_ids).FirstOrDefault();
                                    if (tmpParameter is not null)
                                    {
                                        var tmpVal = new ParameterApdd(this.ApNetworkModelRef);
                                        tmpVal.ParamId = (uint)param_ids;
                                        tmpVal.IsVisible = true;
                                        // A parameter without FieldbusSettings is neither a
                                        // startup nor a fieldbus parameter.
                                        if (tmpParameter.FieldbusSettings is not null)
                                        {
                                            tmpVal.IsStartupParameter = tmpParameter.FieldbusSettings.IsStartupParameter;
                                            tmpVal.IsFieldbusParameter = true;
                                        }
                                        else
                                        {
                                            tmpVal.IsStartupParameter = false;
                                            tmpVal.IsFieldbusParameter = false;
                                        }

                                        // rawData keeps the text "n/a" when the type is unknown or
                                        // the default value does not convert. The try blocks below
                                        // swallow conversion errors so that the parameter is still
                                        // added with that text.
                                        string rawData = undefinedParam;

                                        // DataType is matched as an exact, case-sensitive string;
                                        // anything else is logged and typed APDD_UNKNOWN.
                                        switch (tmpParameter.DataDefinition.DataType)
                                        {
                                            case "UINT64":
                                                tmpVal.ParamType = APDDParamDataType.APDD_UINT64;
                                                try
                                                {
                                                    rawData = Convert.ToUInt64(tmpParameter.DataDefinition.DefaultValue).ToString();
                                                }
                                                catch
                                                {
                                                }
                                                break;
                                            case "UINT32":
                                                // Ids 12001 to 12006 are shown as IP addresses;
                                                // every other UINT32 stays a plain number.
                                                switch (tmpVal.ParamId)
                                                {
                                                    case 12001:
                                                    case 12002:
                                                    case 12003:
                                                    case 12004:
                                                    case 12005:
                                                    case 12006:
                                                        tmpVal.ParamType = APDDParamDataType.APDD_IP_ADDR;
                                                        // IPAddress(long) takes the lowest byte as the first
                                                        // octet, so 0x0100A8C0 becomes 192.168.0.1. This
                                                        // conversion has no try of its own, so a default
                                                        // value that does not convert ends the parameter
                                                        // stage at its catch.
                                                        tmpVal.IPAddress = new IPAddress(Convert.ToInt64(tmpParameter.DataDefinition.DefaultValue));
                                                        break;
                                                    default:
                                                        tmpVal.ParamType = APDDParamDataType.APDD_UINT32;
                                                        break;
                                                }
                                                // The raw text is the plain decimal number, for IP
                                                // parameters as well.
                                                try
                                                {
                                                    var uint32Val = Convert.ToUInt32(tmpParameter.DataDefinition.DefaultValue);
                                                    rawData = uint32Val.ToString();
                                                }
                                                catch
                                                {
                                                }
                                                break;
                                            case "UINT16":
                                                tmpVal.ParamType = APDDParamDataType.APDD_UINT16;
                                                try
                                                {
                                                    var uint16Val = Convert.ToUInt16(tmpParameter.DataDefinition.DefaultValue);
                                                    rawData = uint16Val.ToString();
                                                }
                                                catch
                                                {
                                                }
                                                break;
                                            case "UINT8":
                                                tmpVal.ParamType = APDDParamDataType.APDD_UINT8;
                                                try
                                                {
                                                    rawData = Convert.ToByte(tmpParameter.DataDefinition.DefaultValue).ToString();
                                                }
                                                catch
                                                {
                                                }
                                                break;
                                            case "INT16":
                                                tmpVal.ParamType = APDDParamDataType.APDD_INT16;
                                                try
                                                {
                                                    rawData = Convert.ToInt16(tmpParameter.DataDefinition.DefaultValue).ToString();
                                                }
                                                catch
                                                {
                                                }
                                                break;
                                            case "INT32":
                                                tmpVal.ParamType = APDDParamDataType.APDD_INT32;
                                                try
                                                {
                                                    var val = Convert.ToInt32(tmpParameter.DataDefinition.DefaultValue);
                                                    rawData = val.ToString();
                                                }
                                                catch
                                                {
                                                }
                                                break;
                                            case "INT64":
                                                tmpVal.ParamType = APDDParamDataType.APDD_INT64;
                                                try
                                                {
                                                    rawData = Convert.ToInt64(tmpParameter.DataDefinition.DefaultValue).ToString();
                                                }
                                                catch
                                                {
                                                }
                                                break;
                                            case "BOOL":
                                                tmpVal.ParamType = APDDParamDataType.APDD_BOOL;
                                                try
                                                {
                                                    // The raw text becomes "True" or "False", the way
                                                    // bool formats itself.
                                                    rawData = Convert.ToBoolean(tmpParameter.DataDefinition.DefaultValue).ToString();
                                                }
                                                catch
                                                {
                                                }
                                                break;
                                            case "CHAR":
                                                tmpVal.ParamType = APDDParamDataType.APDD_CHAR;
                                                try
                                                {
                                                    rawData = Convert.ToString(tmpParameter.DataDefinition.DefaultValue);
                                                }
                                                catch
                                                {
                                                }
                                                break;
                                            case "ENUM_ID":
                                                tmpVal.ParamType = APDDParamDataType.APDD_ENUM;
                                                // The enum type is found by id in the APDD metadata.
                                                // With no match, the parameter gets no value list
                                                // and no selection.
                                                var tmpEnum = apddobject.basic.Metadata.EnumDataTypes.Where(e => e.Id == (ushort)tmpParameter.DataDefinition.LimitEnumValues.EnumDataType).FirstOrDefault();
                                                if (tmpEnum is not null)
                                                {
                                                    // EnumParamType records the enum's declared storage
                                                    // type, while the values themselves are cast to
                                                    // ushort when the tuples are built.
                                                    switch (tmpEnum.DataType)
                                                    {
                                                        case "UINT64":
                                                            tmpVal.EnumParamType = APDDParamDataType.APDD_UINT64;
                                                            break;
                                                        case "UINT32":
                                                            tmpVal.EnumParamType = APDDParamDataType.APDD_UINT32;
                                                            break;
                                                        case "UINT16":
                                                            tmpVal.EnumParamType = APDDParamDataType.APDD_UINT16;
                                                            break;
                                                        case "UINT8":
                                                            tmpVal.EnumParamType = APDDParamDataType.APDD_UINT8;
                                                            break;
                                                        case "INT16":
                                                            tmpVal.EnumParamType = APDDParamDataType.APDD_INT16;
                                                            break;
                                                        case "INT32":
                                                            tmpVal.EnumParamType = APDDParamDataType.APDD_INT32;
                                                            break;
                                                        case "INT64":
                                                            tmpVal.EnumParamType = APDDParamDataType.APDD_INT64;
                                                            break;
                                                        case "BOOL":
                                                            tmpVal.EnumParamType = APDDParamDataType.APDD_BOOL;
                                                            break;
                                                        case "CHAR":
                                                            tmpVal.EnumParamType = APDDParamDataType.APDD_CHAR;
                                                            break;
                                                        default:
                                                            tmpVal.EnumParamType = APDDParamDataType.APDD_UNKNOWN;
                                                            CreateLogEntry(LogLevel.Error, $"Unknown ENUM parameter type, while parsing apdd file: {tmpEnum.DataType}");
                                                            break;
                                                    }

                                                    tmpVal.ParamValues = new ObservableCollection<ParameterTuple>();
                                                    foreach (var parameterValue in tmpEnum.EnumValues)
                                                    {
                                                        // Each enum entry becomes a ParameterTuple of its
                                                        // text and value, in APDD order.
                                                        tmpVal.ParamValues.Add(new ParameterTuple(parameterValue.Text, (ushort)parameterValue.Value));
                                                    }

                                                    if (tmpParameter.DataDefinition.DefaultValue is not null)
                                                    {
                                                        try
                                                        {
                                                            // The default value is converted to ushort and
                                                            // matched against the tuple values. A default with
                                                            // no matching entry leaves SelectedValue null until
                                                            // the fallback below.
                                                            var def_value = Convert.ToUInt16(tmpParameter.DataDefinition.DefaultValue);
                                                            tmpVal.SelectedValue = tmpVal.ParamValues.Where(e => e.Value == def_value).FirstOrDefault();
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }

                                                    // Fallback: the first enum entry becomes the
                                                    // selection, so an enum with at least one value ends
                                                    // up with one selected.
                                                    if (tmpVal.SelectedValue is null)
                                                    {
                                                        if (tmpVal.ParamValues.FirstOrDefault() is not null)
                                                        {
                                                            tmpVal.SelectedValue = tmpVal.ParamValues.FirstOrDefault();
                                                        }
                                                    }

                                                }
                                                break;
                                            default:
                                                tmpVal.ParamType = APDDParamDataType.APDD_UNKNOWN;
                                                CreateLogEntry(LogLevel.Error, $"Unknown parameter type, while parsing apdd file: {tmpParameter.DataDefinition.DataType}");
                                                break;
                                        }

                                        tmpVal.IsWritable = tmpParameter.IsWritable;

                                        tmpVal.ParamName = tmpParameter.DataDefinition.Name;
                                        // Sensor wrapper module has no unique parameter name, so take indexed name from AP AssistKit AP parameter library
                                        if (tmpParameter.ParameterInstances.Type > 0)
                                        {
                                            // An instance Type above 0 takes its name from
                                            // APDDParameterTypes, but only when the returned
                                            // entry's TypeId matches; otherwise the DataDefinition
                                            // name stays.
                                            APDDParameterType apddparamtype = APDDParameterTypes.GetParameterType(tmpParameter.ParameterInstances.Type);
                                            if (apddparamtype != null && apddparamtype.TypeId == tmpParameter.ParameterInstances.Type)
                                            {
                                                tmpVal.ParamName = apddparamtype.TypeName;
                                            }
                                        }
                                        tmpVal.Instances = new ObservableCollection<ushort>();

                                        // Instances run from FirstIndex for NumberOfInstances
                                        // values: FirstIndex 1 with 4 instances gives 1, 2, 3, 4,
                                        // and 0 instances give an empty list.
                                        for (int i = tmpParameter.ParameterInstances.FirstIndex; i < tmpParameter.ParameterInstances.FirstIndex + tmpParameter.ParameterInstances.NumberOfInstances; i++)
                                        {
                                            tmpVal.Instances.Add((ushort)i);
                                        }

                                        // With that example maxInstances becomes 5, so the group
                                        // later lists instances 0 to 4, which reaches one past the
                                        // highest instance.
                                        if (tmpParameter.ParameterInstances.FirstIndex + tmpParameter.ParameterInstances.NumberOfInstances > maxInstances)
                                        {
                                            maxInstances = tmpParameter.ParameterInstances.FirstIndex + tmpParameter.ParameterInstances.NumberOfInstances;
                                        }

                                        if (tmpVal.Instances is not null)
                                        {
                                            // Every instance starts with the same default text and
                                            // the same SelectedValue, so editing one instance
                                            // later does not start from a different value.
                                            tmpVal.RawDataInstances = new string[tmpVal.Instances.Count];
                                            for (int i = 0; i < tmpVal.RawDataInstances.Length; i++)
                                            {
                                                tmpVal.RawDataInstances[i] = rawData;
                                            }

                                            tmpVal.SelectedValueInstances = new ParameterTuple[tmpVal.Instances.Count];
                                            for (int i = 0; i < tmpVal.Instances.Count; i++)
                                            {
                                                tmpVal.SelectedValueInstances[i] = tmpVal.SelectedValue; // Default enum tuple
                                            }
                                        }

                                        tmpVal.RawData = rawData;

                                        // ArraySize 0 and 1 both mean a single element.
                                        if (tmpParameter.DataDefinition.ArraySize > 1)
                                        {
                                            tmpVal.ArrayLength = (uint)tmpParameter.DataDefinition.ArraySize;
                                        }
                                        else
                                        {
                                            tmpVal.ArrayLength = 1;
                                        }

                                        tmpGroup.Parameters.Add(tmpVal);
                                    }
                                }

                                // When no parameter of the group reaches beyond instance 0
                                // (maxInstances stays 0), the group gets no GroupInstances
                                // collection.
                                if (maxInstances > 0)
                                {
                                    tmpGroup.GroupInstances = new ObservableCollection<ushort>();
                                    for (ushort i = 0; i < maxInstances; i++)
                                    {
                                        tmpGroup.GroupInstances.Add(i);
                                    }
                                }

                                // Each group is queued to the UI thread separately; the groups
                                // appear in APDD order, after the queued call that recreated the
                                // collection.
                                if (Application.Current is not null)
                                {
                                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        Parameters.Add(tmpGroup);
                                    }));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception here stops the remaining groups, but groups already queued
                        // are still added; AP port parsing runs next.
                        CreateLogEntry(LogLevel.Error, $"Exception occured, while parsing parameters from APDD: {ex.Message}");
                    }

                    try
                    {
                        // Three slots indexed by AP port type minus one, so types outside 1 to 3
                        // are ignored. Names default to "n/a" and fieldbus and connector types to
                        // -1, and ports not found keep those defaults.
                        bool[] apStackAvailable = new bool[] { false, false, false };
                        string[] apStackName = new string[] { "n/a", "n/a", "n/a" };
                        double[] apStackFieldbusType = new double[] { -1, -1, -1 };
                        double[] apStackConnectorType = new double[] { -1, -1, -1 };

                        // Which part of the APDD describes the ports depends on its schema
                        // version: 14 reads apdd_v14, 15 and 16 read apdd_v15, and any other
                        // version falls back to the basic section.
                        switch (apddobject.basic.Description.ApddSchemaVersion)
                        {
                            case 14:
                                foreach (var port in apddobject.apdd_v14.CommunicationConfiguration.ApPorts.PortList)
                                {
                                    foreach (var fieldbusType in apddobject.apdd_v14.CommunicationConfiguration.ApPorts.FieldbusList)
                                    {
                                        // A port counts when some fieldbus entry of type 21 lists
                                        // its id among the refs in its FieldbusPortList. In schema
                                        // 14 only the name is stored, so fieldbus and connector
                                        // type stay -1.
                                        if (fieldbusType.FieldbusPortList.Where(e => e.Ref.Equals(port.Id)).FirstOrDefault() is not null)
                                        {
                                            if (fieldbusType.FieldbusType == 21 && port.Type >= 1 && port.Type <= 3)
                                            {
                                                apStackAvailable[(int)port.Type - 1] = true;
                                                apStackName[(int)port.Type - 1] = port.Name;
                                            }
                                        }
                                    }
                                }
                                break;
                            case 15:
                            case 16:
                                foreach (var port in apddobject.apdd_v15.CommunicationConfiguration.ApPorts.PortList)
                                {
                                    foreach (var fieldbusType in apddobject.apdd_v15.CommunicationConfiguration.ApPorts.FieldbusList)
                                    {
                                        if (fieldbusType.FieldbusPortList.Where(e => e.Ref.Equals(port.Id)).FirstOrDefault() is not null)
                                        {
                                            // Schemas 15 and 16 also accept fieldbus type 11 and
                                            // record fieldbus and connector type; a port of type 2
                                            // fills index 1. When several matching fieldbus
                                            // entries reference the same port, the last one
                                            // visited wins.
                                            if ((fieldbusType.FieldbusType == 21 || fieldbusType.FieldbusType == 11) && (port.Type >= 1 && port.Type <= 3))
                                            {
                                                apStackAvailable[(int)port.Type - 1] = true;
                                                apStackName[(int)port.Type - 1] = port.Name;
                                                apStackFieldbusType[(int)port.Type - 1] = fieldbusType.FieldbusType;
                                                apStackConnectorType[(int)port.Type - 1] = port.ConnectorType;
                                            }
                                        }
                                    }
                                }
                                break;
                            default:
                                // Other schemas only list ports: every port of type 1 to 3 is
                                // marked available, without a name, fieldbus type or connector
                                // type.
                                foreach (var item in apddobject.basic.CommunicationConfiguration.ApPorts.PortList)
                                {
                                    if (item.Type >= 1 && item.Type <= 3)
                                    {
                                        apStackAvailable[(int)item.Type - 1] = true;
                                        apStackName[(int)item.Type - 1] = "n/a"; // no name available
                                    }
                                }
                                break;
                        }

                        // All four arrays are replaced together, only after the switch has
                        // completed; an exception leaves the previous arrays in place.
                        this.APPortAvailability = apStackAvailable;
                        this.APPortName = apStackName;
                        this.APPortFieldbusType = apStackFieldbusType;
                        this.APPortConnectorType = apStackConnectorType;
                    }
                    catch (Exception ex)
                    {
                        CreateLogEntry(LogLevel.Error, $"Exception occured, while parsing AP Port infos from APDD: {ex.Message}");
                    }
                }
                catch (Exception ex)
                {
                    // Catches what the stage blocks do not, such as a side-loaded file that cannot
                    // be opened or an exception during the variant lookup; the log entry is then
                    // the only record of it.
                    CreateLogEntry(LogLevel.Error, $"Exception occured, while parsing APDD: {ex.Message}");
                }
            }
        }
    }
}
