/*
 * Loads an APDD file through APDD_Handler into one stored object and renders views of it as plain
 * text. parseAPDD must run first: it replaces the stored object, which getVariantListString and
 * getMetaDataVariant then read. getVariantListString supplies the names that select a variant.
 * getMetaDataVariant builds a long report for one variant by joining its ids against the shared
 * tables of ports, channel groups, channels, parameter groups, parameters and diagnoses, adding
 * apdd_v15 sections only when that part is present. The remaining two methods never touch the
 * stored object.
 */
using Json_Handling;

namespace AP_Tool.ObjectModels
{
    public class APDDHandling
    {
        /// <summary>
        /// Result of the latest parseAPDD call, replaced on every call and null until the first
        /// one. Every report method reads this one instance, so a later parse changes what they
        /// return.
        /// </summary>
        private APDD actual_apdd;
        /// <summary>
        /// Sets nothing up; no data is available until parseAPDD has run.
        /// </summary>
        public APDDHandling()
        {

        }

        /// <summary>
        /// Returns the code from APDD_Handler.ReadAPDDFile unchanged and passes its message back
        /// through msg. The parsed object goes straight into actual_apdd through the out argument,
        /// so whatever the handler writes there, success or not, becomes the stored state.
        /// </summary>
        public int parseAPDD(string filePath, out string msg)
        {
            msg = "";
            APDD_Handler aPDD_Handler = new APDD_Handler(false);
            return aPDD_Handler.ReadAPDDFile(filePath, out actual_apdd, out msg);
        }

        /// <summary>
        /// Returns 0 with the variant names, or 1 with a null list when no file has been parsed
        /// or the last parse failed. The names are the keys that getMetaDataVariant accepts.
        /// </summary>
        public int getVariantListString(out ICollection<string> variantList)
        {
            variantList = null;
            if (actual_apdd?.basic != null)
            {
                // ToList gives the caller its own new list of names, in the order of VariantList.
                variantList = actual_apdd.basic.Variants.VariantList.Select(item => item.Name).ToList();

                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Returns the report for the variant whose Name equals variant_name exactly (ordinal,
        /// case-sensitive string equality), or an empty string when nothing is parsed or no variant
        /// matches. Sections follow a fixed order: file description, communication, variant-wide
        /// identification, selected variant, its channel groups, its parameter groups, profiles,
        /// diagnoses. Each section is separated by a dashed line.
        /// </summary>
        public string getMetaDataVariant(string variant_name)
        {
            string data = "";
            if (actual_apdd != null)
            {
                // If several variants share a name, FirstOrDefault picks the first; null means no
                // output at all.
                Json_Handling.APDD_Basic.VariantList apdd_var = actual_apdd.basic.Variants.VariantList.FirstOrDefault(item => item.Name == variant_name);
                if (apdd_var != null)
                {
                    // description
                    data += $"--------------------------------------------------------------------------------------\n\n";
                    data += $" APDD Description \n\n";
                    // These header values come from the basic part and print as stored, the same
                    // for every selected variant.
                    data += $"   SchemaVersion   : {actual_apdd.basic.Description.ApddSchemaVersion}" + "\n";
                    data += $"   FileVersion     : {actual_apdd.basic.Description.FileVersion}" + "\n";
                    data += $"   FileVersionDate : {actual_apdd.basic.Description.FileVersionDate}" + "\n";
                    data += $"   GeneratedBy     : {actual_apdd.basic.Description.GeneratedBy}" + "\n\n";
                    data += $"--------------------------------------------------------------------------------------\n\n";

                    // communication
                    if (actual_apdd.apdd_v15 != null)
                    {
                        data += $" CommunicationConfiguration\n\n";
                        data += $"   ApPorts\n";
                        data += $"     FieldbusPortList\n\n";
                        // Each fieldbus entry prints its numeric FieldbusType, then a bracketed
                        // label chosen by the switch below; any value outside 0 to 21 prints
                        // [Unknown].
                        foreach (Json_Handling.APDD_v15.FieldbusList fb_item in actual_apdd.apdd_v15.CommunicationConfiguration.ApPorts.FieldbusList)
                        {
                            data += $"       FieldbusType      : {fb_item.FieldbusType}";
                            switch (fb_item.FieldbusType)
                            {
                                case 0:
                                    data += $" [reserved]\n";
                                    break;
                                case 1:
                                    data += $" [PROFINET]\n";
                                    break;
                                case 2:
                                    data += $" [EtherNet/IP]\n";
                                    break;
                                case 3:
                                    data += $" [EtherCAT]\n";
                                    break;
                                case 4:
                                    data += $" [PowerLink]\n";
                                    break;
                                case 5:
                                    data += $" [Sercos III]\n";
                                    break;
                                case 6:
                                    data += $" [PROFIBUS]\n";
                                    break;
                                case 7:
                                    data += $" [CANOpen]\n";
                                    break;
                                case 8:
                                    data += $" [DeviceNET]\n";
                                    break;
                                case 9:
                                    data += $" [CC-Link]\n";
                                    break;
                                case 10:
                                    data += $" [CC-IE]\n";
                                    break;
                                case 11:
                                    data += $" [Zallevia CPX Classic]\n";
                                    break;
                                case 12:
                                    data += $" [CIP]\n";
                                    break;
                                case 13:
                                    data += $" [HART Protocol]\n";
                                    break;
                                case 14:
                                    data += $" [Interbus]\n";
                                    break;
                                case 15:
                                    data += $" [IO-Link]\n";
                                    break;
                                case 16:
                                    data += $" [Modbus RTU/ASCII/TCP]\n";
                                    break;
                                case 17:
                                    data += $" [OPC]\n";
                                    break;
                                case 18:
                                    data += $" [OPC UA]\n";
                                    break;
                                case 19:
                                    data += $" [AS-i]\n";
                                    break;
                                case 20:
                                    data += $" [I-Port]\n";
                                    break;
                                case 21:
                                    data += $" [Zallevia AP]\n";
                                    break;
                                default:
                                    data += $" [Unknown]\n";
                                    break;
                            }
                            // Role is printed as its raw value, with no label lookup.
                            data += $"       Role              : {fb_item.Role}\n";
                            data += $"       FieldbusPortList\n\n";

                            // FieldbusPortList
                            foreach (Json_Handling.APDD_v15.FieldbusPortList ind_port in fb_item.FieldbusPortList)
                            {
                                Json_Handling.APDD_v15.PortList port_item = actual_apdd.apdd_v15.CommunicationConfiguration.ApPorts.PortList.FirstOrDefault(e => e.Id == ind_port.Ref);
                                // A Ref with no matching port prints nothing except the blank line
                                // below.
                                if(port_item != null)
                                {
                                    data += $"         Name            : {port_item.Name}" + "\n";
                                    // PortPriority, PhyMapping and Latency print as raw values;
                                    // only Type and ConnectorType get labels.
                                    data += $"         PortPriority    : {port_item.PortPriority}" + "\n";
                                    data += $"         Type            : {port_item.Type}";
                                    // Type values 1 to 4 map to direction labels; 0 and any other
                                    // value print [Unknown].
                                    switch (port_item.Type)
                                    {
                                        case 1:
                                            data += $" [In]\n";
                                            break;
                                        case 2:
                                            data += $" [Out]\n";
                                            break;
                                        case 3:
                                            data += $" [T]\n";
                                            break;
                                        case 4:
                                            data += $" [InOut]\n";
                                            break;
                                        default:
                                            data += $" [Unknown]\n";
                                            break;
                                    }
                                    data += $"         PhyMapping      : {port_item.PhyMapping}" + "\n";
                                    data += $"         Latency         : {port_item.Latency}" + "\n";
                                    data += $"         ConnectorType   : {port_item.ConnectorType}";
                                    // Several ConnectorType values share a label: 3, 4, 8 and 9
                                    // all print [Reserved], and 6 prints the same [Unknown] text
                                    // as any unlisted value, so only the printed number tells them
                                    // apart.
                                    switch (port_item.ConnectorType)
                                    {
                                        case 0:
                                            data        += $" [Socket]\n";
                                            break;
                                        case 1:
                                            data += $" [Backplane]\n";
                                            break;
                                        case 2:
                                            data += $" [Internal]\n";
                                            break;
                                        case 3:
                                        case 4:
                                        case 8:
                                        case 9:
                                            data += $" [Reserved]\n";
                                            break;
                                        case 5:
                                            data += $" [Non-AP backplane]\n";
                                            break;
                                        case 6:
                                            data += $" [Unknown]\n";
                                            break;
                                        case 7:
                                            data += $" [Unused]\n";
                                            break;
                                        case 10:
                                            data += $" [CPX-AP-A backplane]\n";
                                            break;
                                        case 11:
                                            data += $" [CPX-AP-E backplane]\n";
                                            break;
                                        case 50:
                                            data += $" [MPA-S CBUS backplane]\n";
                                            break;
                                        case 51:
                                            data += $" [VTSA CBUS backplane]\n";
                                            break;
                                        case 60:
                                            data += $" [Wireless]\n";
                                            break;
                                        default:
                                            data += $" [Unknown]\n";
                                            break;
                                    }
                                }
                                // Written for every port reference, found or not, so each
                                // reference takes at least one line.
                                data += "\n";
                            }                            
                        }
                    }
                    data += $"--------------------------------------------------------------------------------------\n\n";
                    

                    // APDD variants
                    data += $" APDD Variants \n\n";
                    // Variant-wide fields from the basic part, identical whichever variant is
                    // selected.
                    data += $"   DefaultModuleCode   : {actual_apdd.basic.Variants.DefaultModuleCode}" + "\n";

                    data += $"   DeviceIdentification: \n";
                    // Identification fields that refer to parameters print their ParameterId and
                    // ParameterInstance; the tab counts differ between rows and change only the
                    // spacing.
                    data += string.Format("     APAsicHwVersion   : Param Id={0}\tParam Inst={1}\n", actual_apdd.basic.Variants.DeviceIdentification.ApAsicHardwareVersion.ParameterId, actual_apdd.basic.Variants.DeviceIdentification.ApAsicHardwareVersion.ParameterInstance);
                    data += string.Format("     FieldbusSerialNo  : Param Id={0}\t\tParam Inst={1}\n", actual_apdd.basic.Variants.DeviceIdentification.FieldbusSerialNumber.ParameterId, actual_apdd.basic.Variants.DeviceIdentification.FieldbusSerialNumber.ParameterInstance);
                    data += string.Format("     FirmwareVersion   : Param Id={0}\t\tParam Inst={1}\n", actual_apdd.basic.Variants.DeviceIdentification.FirmwareVersion.ParameterId, actual_apdd.basic.Variants.DeviceIdentification.FirmwareVersion.ParameterInstance);
                    data += string.Format("     HardwareVersion   : Param Id={0}\tParam Inst={1}\n", actual_apdd.basic.Variants.DeviceIdentification.HardwareVersion.ParameterId, actual_apdd.basic.Variants.DeviceIdentification.HardwareVersion.ParameterInstance);
                    data += string.Format("     LibApVersion      : Param Id={0}\tParam Inst={1}\n", actual_apdd.basic.Variants.DeviceIdentification.LibApVersion.ParameterId, actual_apdd.basic.Variants.DeviceIdentification.LibApVersion.ParameterInstance);
                    if (actual_apdd.apdd_v15 != null)
                    {
                        // ProductCategory exists only in the apdd_v15 part, so it is inserted
                        // among the basic fields only when that part is present.
                        data += $"     ProductCategory   : {actual_apdd.apdd_v15.Variants.DeviceIdentification.ProductCategory}" + "\n";
                    }
                    data += $"     ProductFamily     : {actual_apdd.basic.Variants.DeviceIdentification.ProductFamily}" + "\n";
                    data += string.Format("     ProductKey        : Param Id={0}\tParam Inst={1}\n", actual_apdd.basic.Variants.DeviceIdentification.ProductKey.ParameterId, actual_apdd.basic.Variants.DeviceIdentification.ProductKey.ParameterInstance);
                    data += $"     VendorId          : {actual_apdd.basic.Variants.DeviceIdentification.VendorId}" + "\n";

                    if (actual_apdd.apdd_v15 != null)
                    {
                        // DeviceImage and the variant switch reference also come only from
                        // apdd_v15.
                        data += $"   DeviceImage         : {actual_apdd.apdd_v15.Variants.DeviceImage}" + "\n";
                        // ParameterIdVariantSwitch may be null even when apdd_v15 exists; its line
                        // is then left out.
                        if (actual_apdd.apdd_v15.Variants.ParameterIdVariantSwitch != null)
                        {
                            data += string.Format("   ParameterIdVarSwitch: Param Id={0}\tParam Inst={1}\n", actual_apdd.apdd_v15.Variants.ParameterIdVariantSwitch.ParameterId, actual_apdd.apdd_v15.Variants.ParameterIdVariantSwitch.ParameterInstance);
                        }
                    }
                    data += $"\n";

                    data += $"--------------------------------------------------------------------------------------\n\n";

                    data += string.Format(" Selected APDD Variant\n\n");
                    data += $"   Name        : {apdd_var.Name}" + "\n";
                    data += $"   Description : {apdd_var.Description}" + "\n";
                    // Variant Identification
                    data += $"   Variant Identification\n";
                    // Identification values of the selected variant itself, printed as stored.
                    data += $"     ConfiguratorCode      : {apdd_var.VariantIdentification.ConfiguratorCode}" + "\n";
                    data += $"     ZalleviaPartNumberDevice : {apdd_var.VariantIdentification.ZalleviaPartNumberDevice}" + "\n";
                    data += $"     ModuleClass           : {apdd_var.VariantIdentification.ModuleClass}" + "\n";
                    data += $"     ModuleCode            : {apdd_var.VariantIdentification.ModuleCode}" + "\n";
                    data += $"     NumberOfAPNodes       : {apdd_var.VariantIdentification.NumberOfApNodes}" + "\n";
                    data += $"     OrderText             : {apdd_var.VariantIdentification.OrderText}" + "\n";
                    data += "\n";

                    // Channel Groups
                    if (apdd_var.ChannelGroupIds != null)
                    {
                        data += $"   Channel Groups\n\n";

                        foreach (int ch_grp_id in apdd_var.ChannelGroupIds)
                        {
                            Json_Handling.APDD_Basic.ChannelGroups ch_grp = actual_apdd.basic.ChannelGroups.FirstOrDefault(e => e.ChannelGroupId == ch_grp_id);
                            if (ch_grp != null)
                            {
                                data += $"     ChannelGroupId    : {ch_grp.ChannelGroupId}" + "\n";
                                data += $"     Name              : {ch_grp.Name}" + "\n";
                                data += $"     Channels\n\n";

                                // Each entry here is a reference carrying ChannelId, Offset,
                                // BitOffset and Count; the channel definition itself is looked up
                                // in basic.Channels.
                                foreach (Json_Handling.APDD_Basic.Channels2 channel in ch_grp.Channels)
                                {
                                    data += $"       ChannelId   : {channel.ChannelId}" + "\n";
                                    data += $"       Offset      : {channel.Offset}" + "\n";
                                    data += $"       BitOffset   : {channel.BitOffset}" + "\n\n";

                                    // ch1 is looked up once and used for all Count copies and for
                                    // the parameter groups below, so every ChannelId a group
                                    // references must exist in basic.Channels.
                                    Json_Handling.APDD_Basic.Channels ch1 = actual_apdd.basic.Channels.FirstOrDefault(e => e.ChannelId == channel.ChannelId);
                                    // Count 0 prints no definition lines, but the channel's
                                    // parameter groups below are still printed.
                                    for (int i = 0; i < channel.Count; i++)
                                    {
                                        // The name acts as a template: %d becomes the format slot
                                        // {0}, filled with the copy index, so "Input %d" with
                                        // Count 3 prints "Input 0", "Input 1" and "Input 2"; a
                                        // name without %d repeats unchanged. Because the whole
                                        // name becomes a format string, any brace in it is read as
                                        // format syntax.
                                        data += string.Format("         Name        : " + ch1.Name.Replace("%d", "{0}") + "\n", i);
                                        data += $"         Description : {ch1.Description}" + "\n";
                                        data += $"         Direction   : {ch1.Direction}" + "\n";
                                        data += $"         DataType    : {ch1.DataType}" + "\n";
                                        data += $"         ArraySize   : {ch1.ArraySize}" + "\n";
                                        data += $"         Bits        : {ch1.Bits}" + "\n";
                                        data += "\n";
                                    }

                                    // Parameter groups attached to this channel use the same
                                    // lookups as the variant-level section further down, indented
                                    // four spaces deeper.
                                    if (ch1.ParameterGroupIds != null)
                                    {
                                        data += $"       Parameter Groups\n\n";
                                        foreach (int param_grp_id in ch1.ParameterGroupIds)
                                        {
                                            // A group id missing from basic.ParameterGroups is
                                            // skipped silently.
                                            Json_Handling.APDD_Basic.ParameterGroups par_grp = actual_apdd.basic.ParameterGroups.FirstOrDefault(e => e.ParameterGroupId == param_grp_id);
                                            if (par_grp != null)
                                            {
                                                data += $"         ParameterGroupId  : {par_grp.ParameterGroupId}" + "\n";
                                                data += $"         Name              : {par_grp.Name}" + "\n";
                                                data += $"         Parameters\n\n";

                                                // ParameterIds are long values matched against
                                                // ParameterList by ParameterId.
                                                foreach (long param in par_grp.ParameterIds)
                                                {
                                                    // An id with no entry still prints its number plus
                                                    // an error line, and continue skips the rest of the
                                                    // block; the variant-level loop reaches the same
                                                    // result with an else.
                                                    Json_Handling.APDD_Basic.ParameterList par_list = actual_apdd.basic.Parameters.ParameterList.FirstOrDefault(e => e.ParameterId == param);
                                                    if (par_list == null)
                                                    {
                                                        data += string.Format("           ParameterId       : {0}\n", param);
                                                        data += string.Format("           ERROR: Meta Data not available in APDD!\n\n");
                                                        continue;
                                                    }

                                                    data += string.Format("           ParameterId       : {0}\n", par_list.ParameterId);
                                                    data += string.Format("           DataDefinition\n");
                                                    data += string.Format("             Name            : {0}\n", par_list.DataDefinition.Name);
                                                    // Line breaks inside the description are followed by
                                                    // spaces so continuation lines are indented toward
                                                    // the value column instead of starting at the left
                                                    // margin.
                                                    data += string.Format("             Description     : {0}\n", par_list.DataDefinition.Description.Replace("\n", "\n                               "));
                                                    data += string.Format("             DataType        : {0}\n", par_list.DataDefinition.DataType);
                                                    data += string.Format("             DefaultValue    : {0}\n", par_list.DataDefinition.DefaultValue);
                                                    data += string.Format("           IsWriteable       : {0}\n", par_list.IsWritable);
                                                    data += string.Format("           StorageLocation   : {0}\n", par_list.StorageLocation);
                                                    data += string.Format("           ParameterInstances\n");
                                                    data += string.Format("             FirstIndex      : {0}\n", par_list.ParameterInstances.FirstIndex);
                                                    data += string.Format("             NumberOfInstances:{0}\n", par_list.ParameterInstances.NumberOfInstances);
                                                    data += "\n";
                                                }
                                            }
                                        }
                                        data += "\n";
                                    }
                                }
                            }
                        }
                    }

                    // Parameter Groups
                    if (apdd_var.ParameterGroupIds != null)
                    {
                        data += $"   Parameter Groups\n\n";
                        // Parameter groups attached directly to the variant, with the same lookup
                        // and missing-id handling as the channel-level ones.
                        foreach (int param_grp_id in apdd_var.ParameterGroupIds)
                        {
                            Json_Handling.APDD_Basic.ParameterGroups par_grp = actual_apdd.basic.ParameterGroups.FirstOrDefault(e => e.ParameterGroupId == param_grp_id);
                            if (par_grp != null)
                            {
                                data += $"     ParameterGroupId  : {par_grp.ParameterGroupId}" + "\n";
                                data += $"     Name              : {par_grp.Name}" + "\n";
                                data += $"     Parameters\n\n";

                                foreach (long param in par_grp.ParameterIds)
                                {
                                    Json_Handling.APDD_Basic.ParameterList par_list = actual_apdd.basic.Parameters.ParameterList.FirstOrDefault(e => e.ParameterId == param);
                                    // Unknown ids print the id and an error line instead of the
                                    // definition.
                                    if (par_list == null)
                                    {
                                        data += string.Format("       ParameterId       : {0}\n", param);
                                        data += string.Format("       ERROR: Meta Data not available in APDD!\n\n");
                                    }
                                    else
                                    {
                                        data += string.Format("       ParameterId       : {0}\n", par_list.ParameterId);
                                        data += string.Format("       DataDefinition\n");
                                        data += string.Format("         Name            : {0}\n", par_list.DataDefinition.Name);
                                        // Continuation lines of a multi-line description get a
                                        // fixed indent, as in the channel-level section.
                                        data += string.Format("         Description     : {0}\n", par_list.DataDefinition.Description.Replace("\n", "\n                         "));
                                        data += string.Format("         DataType        : {0}\n", par_list.DataDefinition.DataType);
                                        // Unlike the channel section, DefaultValue is also
                                        // re-indented here; a null default value prints
                                        // empty.
                                        data += string.Format("         DefaultValue    : {0}\n", par_list.DataDefinition.DefaultValue?.ToString()?.Replace("\n", "\n                          "));
                                        data += string.Format("       IsWriteable       : {0}\n", par_list.IsWritable);
                                        data += string.Format("       StorageLocation   : {0}\n", par_list.StorageLocation);
                                        data += string.Format("       ParameterInstances\n");
                                        data += string.Format("         FirstIndex      : {0}\n", par_list.ParameterInstances.FirstIndex);
                                        data += string.Format("         NumberOfInstances:{0}\n", par_list.ParameterInstances.NumberOfInstances);
                                        data += "\n";
                                    }
                                }
                            }
                        }
                    }



                    // The variant's own profile numbers, one per line; the heading appears only
                    // when Profile is not null.
                    if (apdd_var.Profile != null)
                    {
                        data += $"   Profile\n";
                        foreach (int profile_item in apdd_var.Profile)
                        {
                            data += $"     " + profile_item + "\n";
                        }
                        data += "\n";
                    }

                    data += $"--------------------------------------------------------------------------------------\n\n";

                    // Only the Profiles heading depends on Profiles and SupportedProfiles being
                    // present; the SupportedProfiles heading and the blank line after it are
                    // always written, so an absent list leaves an empty subsection.
                    if (actual_apdd.basic.Profiles != null)
                    {
                        if (actual_apdd.basic.Profiles.SupportedProfiles != null)
                        {
                            data += string.Format(" Profiles\n\n");
                        }
                    }

                    data += string.Format("   SupportedProfiles\n\n");
                    if (actual_apdd.basic.Profiles != null && actual_apdd.basic.Profiles.SupportedProfiles != null)
                    {
                        foreach (int profile_item in actual_apdd.basic.Profiles.SupportedProfiles)
                        {
                            // Supported profile numbers are indented three spaces, two fewer than
                            // the variant's own Profile entries.
                            data += "   " + profile_item + "\n";
                        }
                    }
                    data += "\n";                    

                    data += $"--------------------------------------------------------------------------------------\n\n";
                    data += string.Format(" Diagnoses\n\n");
                    // Diagnoses come from the shared table rather than from the variant, so every
                    // variant's report ends with the same full list.
                    foreach (Json_Handling.APDD_Basic.DiagnosisList diagnosis in actual_apdd.basic.Diagnoses.DiagnosisList)
                    {
                        data += "   " + diagnosis.DiagnosisId + "\n";
                        data += "   " + diagnosis.Name + "\n";
                        // Description and Guideline lines are re-indented by three spaces so
                        // multi-line text stays under the entry.
                        data += "   " + diagnosis.Description.Replace("\n", "\n   ") + "\n";
                        data += "   " + diagnosis.Guideline.Replace("\n", "\n   ") + "\n";
                        data += "\n";
                    }
                }
            }
            // Empty when nothing is parsed or no variant name matched.
            return data;
        }


        /// <summary>
        /// Adds the seconds to the Unix epoch in UTC and then converts to the machine's local time
        /// zone; for example 86400 gives midnight UTC one day after the epoch, shown as the
        /// matching local time. The ulong is widened to double for AddSeconds, and a result beyond
        /// DateTime's range throws ArgumentOutOfRangeException.
        /// </summary>
        public DateTime UnixTimeStampToDateTime(UInt64 unixTimeStamp)
        {
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dateTime = dateTime.AddSeconds(unixTimeStamp).ToLocalTime();
            return dateTime;
        }

        /// <summary>
        /// Returns only a separator line and a heading; it reads nothing from the parsed file.
        /// </summary>
        public string getAPDDMetaData()
        {
            string data = "";
            data += $"--------------------------------------------------------------------------------------\n";
            data += $" Container Meta \n\n";
            return data;
        }
    }
}
