using System.Net;
using System.Net.Sockets;
using ConfiguratorCode_Handling;
using ConfiguratorService;

namespace ConfiguratorCode_Handling.Tests;

public class ConfiguratorHandlingTests
{
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Theory]
    [InlineData("73E", ConfiguratorSystemType.AP_I)]
    [InlineData("70E", ConfiguratorSystemType.AP_A)]
    [InlineData("99X", ConfiguratorSystemType.Undefined)]
    public void DecryptsCodeIntoSystemThroughService(string head, ConfiguratorSystemType type)
    {
        using var service = new ConfiguratorServiceStandIn(FreePort());
        ConfiguratorHandling.ServiceAddress = service.Address;

        int result = new ConfiguratorHandling().DecryptConfiguratorCode(head + "-A1B-C2D", out ConfiguratorSystem system);

        Assert.Equal(0, result);
        Assert.Equal(type, system.type);
        Assert.Equal(new[] { (1, "A1B"), (2, "C2D") }, system.modules.Select(m => (m.Id, m.IdentCode)));
    }

    [Fact]
    public void NoServiceListeningGivesMinusTwo()
    {
        ConfiguratorHandling.ServiceAddress = $"http://127.0.0.1:{FreePort()}/ConfiguratorService/ConfiguratorService";

        Assert.Equal(-2, new ConfiguratorHandling().DecryptConfiguratorCode("73E-A1B", out ConfiguratorSystem system));
        Assert.Null(system);
    }

    [Fact]
    public void ParsesResponseAndRejectsReplyThatDoesNotParse()
    {
        var response = new ConfiguratorResponse();
        string xml = "<Envelope><Data><Characteristics><Item Name=\"X_PL03_B2\"><Ident>A1B</Ident></Item></Characteristics></Data></Envelope>";

        Assert.Equal(0, response.ParseResponse(xml));
        Assert.Equal("A1B", response.Envelope.Data.Characteristics.Items.Single(i => i.Name == "X_PL03_B2").Ident);

        Assert.Equal(-1, response.ParseResponse("<Envelope><Data>"));
        Assert.Null(response.Envelope);
    }
}
