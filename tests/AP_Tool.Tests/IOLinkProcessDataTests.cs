using AP_Tool.Helper;
using AP_Tool.ObjectModels;

namespace AP_Tool.Tests;

/// <summary>
/// IO-Link process data and parameter fields: IOLinkHelpers.SetSimpleDataTypeValue writes a
/// field at its bit offset, GetSimpleDataTypeValue reads it back.
/// </summary>
public class IOLinkProcessDataTests
{
    [Fact]
    public void SignedAndFloatFieldsReadBackWhatWasWritten()
    {
        byte[] integer = new byte[4];
        IOLinkHelpers.SetSimpleDataTypeValue(integer, 0, 32, IOLinkSimpleDataTypeE.IntegerT, -2);
        Assert.Equal(-2, IOLinkHelpers.GetSimpleDataTypeValue(integer, 0, 32, IOLinkSimpleDataTypeE.IntegerT));

        // a float in the upper 4 of 6 bytes
        byte[] data = new byte[6];
        IOLinkHelpers.SetSimpleDataTypeValue(data, 16, 32, IOLinkSimpleDataTypeE.Float32T, 1.5f);
        Assert.Equal(1.5f, IOLinkHelpers.GetSimpleDataTypeValue(data, 16, 32, IOLinkSimpleDataTypeE.Float32T));
    }

    [Fact]
    public void ANegativeValueInANarrowSignedFieldReadsBackNegative()
    {
        // a 12-bit signed field 4 bits into 2 bytes
        byte[] data = new byte[2];
        IOLinkHelpers.SetSimpleDataTypeValue(data, 4, 12, IOLinkSimpleDataTypeE.IntegerT, -3);
        Assert.Equal(-3, IOLinkHelpers.GetSimpleDataTypeValue(data, 4, 12, IOLinkSimpleDataTypeE.IntegerT));
    }
}
