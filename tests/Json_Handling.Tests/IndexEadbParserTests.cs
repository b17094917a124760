/*
 * Tests IndexEadbParser. It reads an index.eadb.json file and prints one "code;status;" line to
 * the console for each AP module of each product whose development status lies inside an inclusive
 * range of DevelopmentStates. The printed output is captured by CaptureConsole. Return codes: 0
 * for success, 1 for a failed file read, 2 for a null index and 5 for an exception while printing.
 */
using Json_Handling.Index_EADB;

namespace Json_Handling.Tests;

// The only class that redirects Console.Out; xunit runs the tests of one class one after another.
public class IndexEadbParserTests
{
    private readonly IndexEadbParser parser = new IndexEadbParser();

    /// <summary>
    /// Swaps Console.Out for a StringWriter and restores the original in finally, so an exception
    /// in the action cannot leave the console redirected.
    /// </summary>
    private static string CaptureConsole(Action action)
    {
        TextWriter original = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(original);
        }
        return writer.ToString();
    }

    [Fact]
    public void ReadIndexAndPrintModules_PrintsModulesWithinInclusiveStatusRange()
    {
        Assert.Equal(0, parser.ReadEADBIndexFile("Data/index.eadb.json", out IndexEadb index, out _));
        int rc = -1;

        // rc is assigned inside the lambda because CaptureConsole only returns the text.
        string output = CaptureConsole(() => rc = parser.PrintAPModules(index, DevelopmentStates.INTERNAL, DevelopmentStates.TESTING, out _));

        Assert.Equal(0, rc);
        // Both bounds are inclusive: INTERNAL and TESTING modules appear, in the order the index
        // lists them. Splitting on the newline with empty entries removed drops the trailing empty
        // line.
        Assert.Equal(new[] { "110;Internal;", "111;Internal;", "130;Testing;" },
            output.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
    }

    [Fact]
    public void ReadEADBIndexFile_MissingFile_Returns1()
    {
        int rc = parser.ReadEADBIndexFile("Data/missing.json", out _, out string msg);

        Assert.Equal(1, rc);
        Assert.StartsWith("Exception occured: ", msg);
    }

    [Fact]
    public void PrintAPModules_NullIndex_Returns2()
    {
        Assert.Equal(2, parser.PrintAPModules(null, DevelopmentStates.NEW, DevelopmentStates.DEPRECATED, out _));
    }

    [Fact]
    public void PrintAPModules_ProductInRangeWithoutStartupApdds_Returns5()
    {
        // A product in the range but with no startup APDD list makes printing fail partway.
        var index = new IndexEadb { Index = new Json_Handling.Index_EADB.Index { ProductList = new[] { new Productlist { ProductName = "NoApdds", DevelopmentStatus = 20 } } } };
        int rc = -1;
        string msg = null;

        string output = CaptureConsole(() => rc = parser.PrintAPModules(index, DevelopmentStates.DEVELOPMENT, DevelopmentStates.DEVELOPMENT, out msg));

        Assert.Equal(5, rc);
        Assert.StartsWith("Exception occured: ", msg);
        // The failure comes before any line is written, so the captured output stays empty.
        Assert.Equal("", output);
    }
}
