
/*
 * Holds three public filter fields, a port direction text plus fieldbus and connector type
 * numbers, which the constructor sets to "-" and -1.
 */
namespace AP_Tool.Views
{
    public class ModuleFilter
    {
        public string PortDirection;
        public double FieldbusType;
        public double ConnectorType;

        public ModuleFilter()
        {
            this.PortDirection = "-";
            this.FieldbusType = -1;
            this.ConnectorType = -1;
        }


    }
}
