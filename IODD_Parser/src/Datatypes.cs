namespace IODD_Parser
{
    /// <summary>
    /// Holder class for <c>using static IODD_Parser.Datatypes;</c> imports of consumers. It declares no
    /// members of its own.
    /// </summary>
    public static class Datatypes
    {
    }
}
