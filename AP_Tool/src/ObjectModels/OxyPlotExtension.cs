/*
 * Empty internal class with no members, state or behaviour.
 */
namespace AP_Tool.ObjectModels
{
    internal class OxyPlotExtension 
    {

    }
}
