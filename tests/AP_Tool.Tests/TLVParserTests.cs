using AP_Tool.Helper;

namespace AP_Tool.Tests;

/// <summary>
/// AP_Tool's TLV parser, which reads the IODD database, the system-analysis log and the diagnosis and
/// device-information records of an imported archive.
/// </summary>
public class TLVParserTests
{
    [Fact]
    public void ParserTakesListedRecordsWithinTheRangeAndSkipsAllElse()
    {
        // a 4-byte tag with a 2-byte length, as every caller reads them
        byte[] data = [0xEE, .."DIAG"u8, 2, 0, 1, 2, .."XXXX"u8, 1, 0, 9, 0, .."DIAG"u8, 1, 0, 3, .."DIAG"u8, 50, 0, 7];

        TLVParser.ParseTLVArray(ref data, 1, (uint)data.Length - 1, 2, 4, new List<string> { "DIAG" }, out List<TLV> all);
        TLVParser.ParseTLVArray(ref data, 1, 8, 2, 4, new List<string> { "DIAG" }, out List<TLV> first);

        // the unlisted record and the one whose length runs past the end are passed over
        Assert.Equal(new[] { new byte[] { 1, 2 }, new byte[] { 3 } }, all.Select(t => t.Value));
        Assert.Equal(new[] { "DIAG", "DIAG" }, all.Select(t => t.Tag));
        Assert.Equal(new byte[] { 1, 2 }, Assert.Single(first).Value);
    }
}
