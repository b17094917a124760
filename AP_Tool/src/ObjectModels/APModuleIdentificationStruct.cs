/*
 * Copies the identity data of an APModule into an APModuleIdentification, using zero for sizes and
 * firmware parts that are missing or cannot be parsed.
 */
using System;
using System.Runtime.InteropServices;

namespace AP_Tool.ObjectModels
{
    /// <summary>
    /// Methods for converting an APModule
    /// </summary>
    public static class APModuleIdentificationMethods
    {
        /// <summary>
        /// Convert an APModule
        /// </summary>
        /// <param name="apModule">AP Module</param>
        /// <returns>APModuleIdentifcation</returns>
        public static APModuleIdentification ConvertAPModule(APModule apModule)
        {
            APModuleIdentification tmpModule = new();
            tmpModule.module_code = (uint)apModule.ModuleCode;
            if (apModule.ProcessDataIn != null)
            {
                // Input and output sizes are the lengths of the process data arrays; a null array
                // gives size 0.
                tmpModule.input_size = (ushort)apModule.ProcessDataIn.Length;
            }
            else
            {
                tmpModule.input_size = 0;
            }
            if (apModule.ProcessDataOut != null)
            {
                tmpModule.output_size = (ushort)apModule.ProcessDataOut.Length;
            }
            else
            {
                tmpModule.output_size = 0;
            }
            tmpModule.startup_parameter_size = apModule.StartupParameterSize;
            tmpModule.hardware_version = 0;
            tmpModule.hardware_version = apModule.HWVersion;
            string[] SWVersions = null;
            if (!string.IsNullOrEmpty(apModule.SWRevision))
            {
                // Splitting on 'v', 'V', '.' and '-' with empty entries removed turns "v1.2.3"
                // into "1", "2", "3" and "V2.10.0-4" into "2", "10", "0", "4".
                SWVersions = apModule.SWRevision.Split(new char[] { 'v', 'V', '.', '-' }, StringSplitOptions.RemoveEmptyEntries);
            }
            tmpModule.firmware_version_major = 0;
            tmpModule.firmware_version_minor = 0;
            tmpModule.firmware_version_patch = 0;
            // Fewer than three parts leaves major, minor and patch at 0; parts after the third are
            // ignored.
            if (SWVersions != null && SWVersions.Length >= 3)
            {
                // A part that fails to parse, such as "300" which exceeds a byte, sets that field
                // to 0 because TryParse writes 0 on failure.
                byte.TryParse(SWVersions[0], out tmpModule.firmware_version_major);
                byte.TryParse(SWVersions[1], out tmpModule.firmware_version_minor);
                byte.TryParse(SWVersions[2], out tmpModule.firmware_version_patch);
            }
            tmpModule.fieldbus_serial_number = apModule.SerialNumber;
            tmpModule.product_key = apModule.ProductKey;
            tmpModule.zallevia_part_number_device = apModule.ZalleviaPartNumberDevice;
            tmpModule.order_text = apModule.OrderText;
            return tmpModule;
        }
    }
}
