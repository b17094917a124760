/*
 * Builds the full list of known module identities from fixed lists of module codes grouped by AP
 * system. The constructor sorts each group, asks APHelpers.GetImagePath for each code's type name,
 * looks up a variant name through APHelpers.GetAPDD and creates an APModuleId, which in turn loads
 * that type's embedded JSON to find its ports. Entries are appended group by group.
 */
using AP_Tool.Helper;
using System.Collections.Generic;
using System.Linq;
using Json_Handling.APDD_Basic;

namespace AP_Tool.ObjectModels
{
    /// <summary>
    /// Catalogue of module identities; all work happens in the constructor.
    /// </summary>
    public class APModuleIds
    {
        #region Fields
        /// <summary>
        /// Public list holding the result; order is group by group, ascending code within each
        /// group.
        /// </summary>
        public List<APModuleId> AP_Modules;
        /// <summary>
        /// Optional configuration passed on to APHelpers.GetAPDD for every variant-name lookup; may
        /// be null.
        /// </summary>
        private AdditionalModuleConfiguration _additional_module_configuration;
        /// <summary>
        /// Codes for the AP_I system; each group list decides the APSystemType given to its
        /// modules.
        /// </summary>
        private List<ushort> ids_api = new List<ushort>() { 8196, 8197, 8198, 8199, 8200, 8201, 8202, 8205, 8206, 8207, 8208, 8209, 8210, 8211, 8212, 8213, 8321, 8322, 8323, 8324, 8325, 8326, 8500, 8501, 8502, 8504, 8505, 8506, 8511, 8512, 8513, 8514 };
        private List<ushort> ids_apa = new List<ushort>() { 12289, 12290, 12291, 12292, 12293, 12294, 12295, 12296, 12297, 12298, 12299, 12300, 12301, 12302, 12303, 12304, 12305, 12306, 12307, 12308, 12309, 12311, 12314, 12414, 12415, 12417, 12418, 12419, 12421, 12422 };
        private List<ushort> ids_pneu = new List<ushort>() { 8203, 8204, 8224, 8225, 8226, 8228, 8229, 8231, 8232, 8233, 8234, 8236, 8237, 8238, 8272, 8273, 8274, 8275, 8276, 8277, 8278, 8285, 8286, 8287, 8288, 8289, 8290, 8292, 8293, 8294, 8295, 8296, 8297, 8298, 8299, 8300, 8301, 8302, 8303, 8304, 8305, 8306, 8307, 8308, 8309, 8310, 8311, 8319, 8352, 8353, 8354, 12352, 12353, 12354, 12355, 12356, 12357, 12358, 12359, 12370, 12371, 20544, 20545, 20546, 20547, 20548, 20549, 20550, 20551, 20552, 20553, 20554, 20555, 20556, 20557, 20558 };
        /// <summary>
        /// Empty, so the engineering loop adds no entries.
        /// </summary>
        private List<ushort> ids_eng = new List<ushort>();
        private List<ushort> ids_ap_l = new List<ushort>() { 16384, 16385 };
        /// <summary>
        /// Empty, so the controller loop adds no entries.
        /// </summary>
        private List<ushort> ids_ap_control = new List<ushort>();
        #endregion
        #region Constructors
        /// <summary>
        /// default constructor, creating list and initializing the modules
        /// </summary>
        public APModuleIds(AdditionalModuleConfiguration additionalModuleConfiguration = null)
        {
            _additional_module_configuration = additionalModuleConfiguration;
            AP_Modules = new List<APModuleId>();
            // Sorting makes each group appear in ascending code order whatever order the literals
            // were written in.
            ids_api = ids_api.OrderBy(x => x).ToList();
            ids_apa = ids_apa.OrderBy(x => x).ToList();
            ids_pneu = ids_pneu.OrderBy(x => x).ToList();
            ids_ap_l = ids_ap_l.OrderBy(x => x).ToList();
            ids_eng = ids_eng.OrderBy(x => x).ToList();
            ids_ap_control = ids_ap_control.OrderBy(x => x).ToList();
            foreach (ushort i in ids_api)
            {
                // Only the name output is used, and it becomes the module Type, which also picks
                // the embedded JSON resource; the type and status outputs are discarded.
                AP_Tool.Helper.APHelpers.GetImagePath(i, out string name, out string type, out double[,] status);
                // Each new APModuleId reads and parses its JSON resource, so building this list
                // costs one resource load per code.
                AP_Modules.Add(new APModuleId(i, name, GetVariantName(i, name), APSystemType.AP_I));
            }
            foreach (ushort i in ids_apa)
            {
                AP_Tool.Helper.APHelpers.GetImagePath(i, out string name, out string type, out double[,] status);
                AP_Modules.Add(new APModuleId(i, name, GetVariantName(i, name), APSystemType.AP_A));
            }
            foreach (ushort i in ids_pneu)
            {
                AP_Tool.Helper.APHelpers.GetImagePath(i, out string name, out string type, out double[,] status);
                AP_Modules.Add(new APModuleId(i, name, GetVariantName(i, name), APSystemType.Pneumatics));
            }
            foreach (ushort i in ids_ap_l)
            {
                AP_Tool.Helper.APHelpers.GetImagePath(i, out string name, out string type, out double[,] status);
                AP_Modules.Add(new APModuleId(i, name, GetVariantName(i, name), APSystemType.AP_L));
            }
            foreach (ushort i in ids_ap_control)
            {
                AP_Tool.Helper.APHelpers.GetImagePath(i, out string name, out string type, out double[,] status);
                AP_Modules.Add(new APModuleId(i, name, GetVariantName(i, name), APSystemType.Controller));
            }
            foreach (ushort i in ids_eng)
            {
                AP_Tool.Helper.APHelpers.GetImagePath(i, out string name, out string type, out double[,] status);
                AP_Modules.Add(new APModuleId(i, name, GetVariantName(i, name), APSystemType.Engineering_Production));
            }
        }

        private string GetVariantName(ushort module_code, string type)
        {
            // GetAPDD receives the optional configuration together with the module code and type
            // name.
            var apddOverview = AP_Tool.Helper.APHelpers.GetAPDD(_additional_module_configuration, module_code, type);
            // Picks the first variant whose identification carries this exact module code; a null
            // result from GetAPDD makes this null through the ?. operator.
            var variantList = apddOverview?.basic.Variants.VariantList.Where(v => v.VariantIdentification.ModuleCode == module_code).FirstOrDefault();
            if (variantList != null)
                return variantList.Name;
            // Without a matching variant the type name itself is used as the display name.
            return type;
        }
        #endregion
    }
}
