using AP_Tool.ObjectModels;

namespace AP_Tool.Tests;

public class IOLinkTestDeviceTests
{
    // The ISDU view switches the shown data between string, decimal and byte array.
    [Fact]
    public void AStringShownAsDecimalComesBackInItsOrder()
    {
        var device = new IOLinkTestDevice(null, 0, 1, null);
        device.s_ISDU_Type = "string";
        device.ISDU_Data = "ABC";

        device.s_ISDU_Type = "decimal";
        device.s_ISDU_Type = "string";

        Assert.Equal("ABC", device.ISDU_Data);
    }
}
