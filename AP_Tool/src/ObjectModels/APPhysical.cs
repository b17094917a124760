/*
 * Declares an internal class with no members or behaviour.
 */
namespace AP_Tool.ObjectModels
{
    class APPhysical
    {
    }
}
