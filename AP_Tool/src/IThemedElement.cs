/*
 * Interface for an element described by type, name, description, assembly and link, plus a test
 * image switch.
 */
using System.Text.Json.Serialization;

namespace AP_Tool
{
    public interface IThemedElement
    {
        string TypeOfElement { get; }
        string NameOfElement { get; }
        string Description { get; }
        string Assembly { get; }
        string Link { get; }

        bool CreateTestImage { get; }
    }
}
