/*
 * Checks TCITPF_Parser.Parse_TCIFile against a sample pid file and against temporary files that
 * hold no pid file. Success returns 0 with a filled interface; a refusal returns a nonzero code
 * and leaves the out value null.
 */
using TCI_Handling;

namespace TCI_Handling.Tests;

public class TCITPF_ParserTests
{
    [Fact]
    public void PidFileGivesTheSelectedDevicesAddress()
    {
        int rc = TCITPF_Parser.Parse_TCIFile("Data/system.pid", out TCITPF1_1.InvocationInterface tempIf);

        Assert.Equal(0, rc);
        // the chain App.OnStartup follows for "-pid <file>"
        string ip = tempIf.SubsystemList.FirstOrDefault().DeviceList.FirstOrDefault(dev => dev.IsSelected).ParameterList.FirstOrDefault(par => par.Name == "IPAddress").Value;
        Assert.Equal("192.168.0.20", ip);
    }

    [Theory]
    [InlineData("this is no xml", 1)]
    [InlineData("<Topology><SubsystemList /></Topology>", 2)]
    [InlineData("<InvocationInterface><SubsystemList><Subsystem><DeviceList><Device IsSelected=\"maybe\" /></DeviceList></Subsystem></SubsystemList></InvocationInterface>", 2)]
    public void FileThatIsNoPidFileIsRefused(string content, int expected)
    {
        // Each case gets a fresh temporary file, which the finally block deletes even when an
        // assertion fails.
        string path = Path.GetTempFileName();
        try
        {
            File.WriteAllText(path, content);

            // Text that is no XML gives 1; well-formed XML with another root element, or with an
            // IsSelected value such as "maybe", gives 2.
            Assert.Equal(expected, TCITPF_Parser.Parse_TCIFile(path, out TCITPF1_1.InvocationInterface tempIf));
            Assert.Null(tempIf);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
