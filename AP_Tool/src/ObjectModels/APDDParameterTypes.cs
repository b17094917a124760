/*
 * Holds a fixed lookup table of parameter type descriptions and returns the entry whose TypeId
 * matches, or the type's default value when none does.
 */
namespace AP_Tool.ObjectModels
{
    public static class APDDParameterTypes
    {
        private static List<APDDParameterType> APParameterTypes = new List<APDDParameterType>
        {
            new APDDParameterType(13, "Temperature Values\nInst. 0: AP-ASIC\nInst. 1: ext. µC\n", "Instance number 0: AP ASIC temperature\nInstance number 1: External MCU temperature"),
        };

        public static APDDParameterType GetParameterType(int type_id)
        {
            // Linear search over the table, which holds one entry.
            return APParameterTypes.FirstOrDefault(e => e.TypeId == type_id);    
        }
    }
}
