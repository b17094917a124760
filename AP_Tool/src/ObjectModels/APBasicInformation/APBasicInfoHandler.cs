/*
 * Renders an APBasicInformation record as an indented, multi-line text report. It walks the module
 * hardware/software constants and then the module identification, with two spaces of indent per
 * nesting level. Where a byte packs several values, it splits out bit fields with shifts and masks
 * before printing them. The text comes back through the out parameter, and the return value is
 * always 0.
 */
namespace AP_Tool.ObjectModels.APBasicInformation
{
    public static class APBasicInfoHandler
    {
        public static int ConvertBasicInfoToText(APBasicInformation basic_info, out string readable_text)
        {
            // The out parameter must be assigned before it can be appended to, so it starts empty;
            // each later line begins with "\n", so the report has no trailing newline.
            readable_text = "";
            readable_text += "Additional Instances: " + basic_info.additional_instances.ToString();
            readable_text += "\nVersion: " + basic_info.version.ToString();
            readable_text += "\nModuleHwSwConstants";
            readable_text += "\n  PhyHwConstants";
            readable_text += "\n    NumberOfPorts: " + basic_info.moduleHwSwConstants.phyHwConstants.number_of_ports.ToString();
            // Each port byte packs the PHY mapping in bits 0 to 1 and the connector type in bits 2
            // to 4; for example, 0x0D (binary 1101) prints mapping 1 and connector type 3. Bits 5
            // to 7 are not shown.
            readable_text += "\n    In-Port PhyMapping: " + (basic_info.moduleHwSwConstants.phyHwConstants.in_port & 0x3).ToString();
            readable_text += "\n    In-Port ConnectorType: " + ((basic_info.moduleHwSwConstants.phyHwConstants.in_port >> 2) & 0x7).ToString();
            readable_text += "\n    Out-Port PhyMapping: " + (basic_info.moduleHwSwConstants.phyHwConstants.out_port & 0x3).ToString();
            readable_text += "\n    Out-Port ConnectorType: " + ((basic_info.moduleHwSwConstants.phyHwConstants.out_port >> 2) & 0x7).ToString();
            readable_text += "\n    T-Port PhyMapping: " + (basic_info.moduleHwSwConstants.phyHwConstants.t_port & 0x3).ToString();
            readable_text += "\n    T-Port ConnectorType: " + ((basic_info.moduleHwSwConstants.phyHwConstants.t_port >> 2) & 0x7).ToString();
            // Wire lengths and the processing times below are printed as raw numbers, with no unit
            // conversion; numeric ToString follows the current culture.
            readable_text += "\n    In-Port WireLength: " + basic_info.moduleHwSwConstants.phyHwConstants.in_port_wire_length.ToString();
            readable_text += "\n    Out-Port WireLength: " + basic_info.moduleHwSwConstants.phyHwConstants.out_port_wire_length.ToString();
            readable_text += "\n    T-Port WireLength: " + basic_info.moduleHwSwConstants.phyHwConstants.t_port_wire_length.ToString();
            readable_text += "\n  SyncSwConstants";
            readable_text += "\n    InputProcessingTime: " + basic_info.moduleHwSwConstants.syncSwConstants.input_processing_time.ToString();
            readable_text += "\n    OutputProcessingTime: " + basic_info.moduleHwSwConstants.syncSwConstants.output_processing_time.ToString();
            readable_text += "\n  OptionalFeatures";
            // The options byte holds one flag per bit, and each flag prints as 0 or 1; bits 0 to 5
            // are shown and bits 6 to 7 are not. For example, options 0x05 prints KokaInvisible 1,
            // KokaNeedProxy 0 and IsProxy 1.
            readable_text += "\n    KokaInvisible: " + (basic_info.moduleHwSwConstants.optionalFeatures.options & 0x01).ToString();
            readable_text += "\n    KokaNeedProxy: " + ((basic_info.moduleHwSwConstants.optionalFeatures.options >> 1) & 0x01).ToString();
            readable_text += "\n    IsProxy: " + ((basic_info.moduleHwSwConstants.optionalFeatures.options >> 2) & 0x01).ToString();
            readable_text += "\n    IsVirtual: " + ((basic_info.moduleHwSwConstants.optionalFeatures.options >> 3) & 0x01).ToString();
            readable_text += "\n    RecoveryModeActive: " + ((basic_info.moduleHwSwConstants.optionalFeatures.options >> 4) & 0x01).ToString();
            readable_text += "\n    NeedProxyTable: " + ((basic_info.moduleHwSwConstants.optionalFeatures.options >> 5) & 0x01).ToString();
            readable_text += "\n    NumberOfProxiedDevices: " + basic_info.moduleHwSwConstants.optionalFeatures.number_of_proxied_modules.ToString();
            readable_text += "\n    PreferredKoka: " + basic_info.moduleHwSwConstants.optionalFeatures.preferred_koka.ToString();
            readable_text += "\nModuleIdentification";
            readable_text += "\n  General";
            readable_text += "\n    ModuleCode: " + basic_info.moduleIdentification.general.module_code.ToString();
            readable_text += "\n    ModuleClass: " + basic_info.moduleIdentification.general.module_class.ToString();
            readable_text += "\n    AdvCommProfile: " + basic_info.moduleIdentification.general.advanced_communication_profile.ToString();
            readable_text += "\n  ProcessData";
            readable_text += "\n    InputSize: " + basic_info.moduleIdentification.processData.input_size.ToString();
            readable_text += "\n    OutputSize: " + basic_info.moduleIdentification.processData.output_size.ToString();
            readable_text += "\n    StartupParamSize: " + basic_info.moduleIdentification.processData.startup_parameter_size.ToString();
            readable_text += "\n    InputChCount: " + basic_info.moduleIdentification.processData.input_channel_count.ToString();
            readable_text += "\n    OutputChCount: " + basic_info.moduleIdentification.processData.output_channel_count.ToString();
            readable_text += "\n  RevisionData";
            readable_text += "\n    HWVersion: " + basic_info.moduleIdentification.revisionData.hardware_version.ToString();
            readable_text += "\n    FWVersionMajor: " + basic_info.moduleIdentification.revisionData.firmware_version_major.ToString();
            readable_text += "\n    FWVersionMinor: " + basic_info.moduleIdentification.revisionData.firmware_version_minor.ToString();
            readable_text += "\n    FWVersionPatch: " + basic_info.moduleIdentification.revisionData.firmware_version_patch.ToString();
            readable_text += "\n    FBSerialNumber: " + basic_info.moduleIdentification.revisionData.fieldbus_serial_number.ToString();
            // This value and order_text are concatenated without ToString, so a null value prints
            // as nothing after its label instead of throwing.
            readable_text += "\n    ProductKey: " + basic_info.moduleIdentification.revisionData.product_key;
            readable_text += "\n    SAPPartNumber: " + basic_info.moduleIdentification.revisionData.zallevia_part_number_device.ToString();
            readable_text += "\n    OrderText: " + basic_info.moduleIdentification.revisionData.order_text;

            // No branch returns any other value, so callers cannot tell success from anything else
            // through this result; a problem shows up only as an exception raised during
            // formatting.
            return 0;
        }
    }
}
