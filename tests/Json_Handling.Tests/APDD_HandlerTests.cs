/*
 * Tests APDD_Handler reading APDD JSON. The basic model is filled first, then the versioned model
 * that matches ApddSchemaVersion, and only that one; the other versioned fields stay null.
 * ReadAPDDFile returns 0 on success with an empty message. It returns 1 when reading fails, 2 for
 * null content and 5 when the versioned model misses a key. ReadAPDDString takes ref arguments, so
 * callers must initialise them.
 */
namespace Json_Handling.Tests;

public class APDD_HandlerTests
{
    /// <summary>
    /// Each test gets its own handler, because xunit builds a new class instance per test.
    /// </summary>
    private readonly APDD_Handler handler = new APDD_Handler(false);

    [Fact]
    public void ReadAPDDFile_V15File_FillsBasicAndV15Model()
    {
        int rc = handler.ReadAPDDFile("Data/apdd_v15.json", out APDD apdd, out string msg);

        Assert.Equal(0, rc);
        Assert.Equal("", msg);
        Assert.Equal(15, apdd.basic.Description.ApddSchemaVersion);
        Assert.Equal(8001, apdd.basic.Variants.DefaultModuleCode);
        var variant = apdd.basic.Variants.VariantList.Single().VariantIdentification;
        Assert.Equal(8001, variant.ModuleCode);
        Assert.Equal("VA", variant.ConfiguratorCode);
        Assert.Equal("en", apdd.apdd_v15.Description.Language);
        Assert.Equal("X1", apdd.apdd_v15.CommunicationConfiguration.ApPorts.PortList.Single().Name);
        Assert.Null(apdd.apdd_v13);
        Assert.Null(apdd.apdd_v14);
    }

    [Fact]
    public void ReadAPDDFile_MissingFile_Returns1()
    {
        int rc = handler.ReadAPDDFile("Data/missing.json", out _, out string msg);

        Assert.Equal(1, rc);
        // The message is built from a fixed prefix and the caught exception.
        Assert.StartsWith("Exception occured: ", msg);
    }

    [Fact]
    public void ReadAPDDFile_NullContent_Returns2()
    {
        Assert.Equal(2, handler.ReadAPDDFile("Data/null.json", out APDD apdd, out _));
        // Even with code 2, the out APDD is an object whose basic model is null.
        Assert.Null(apdd.basic);
    }

    [Fact]
    public void ReadAPDDFile_KeyMissingInVersionedModel_Returns5()
    {
        // Language is required by the 1.5 model only, so the basic pass still succeeds.
        string path = Path.GetTempFileName();
        try
        {
            // Renaming the key leaves the basic fields intact, so the failure can only come from
            // the 1.5 pass.
            File.WriteAllText(path, File.ReadAllText("Data/apdd_v15.json").Replace("\"Language\": \"en\"", "\"Lang\": \"en\""));

            int rc = handler.ReadAPDDFile(path, out APDD apdd, out string msg);

            Assert.Equal(5, rc);
            Assert.Contains("Language", msg);
            Assert.NotNull(apdd.basic);
        }
        finally
        {
            // The temporary file is deleted even if an assert fails.
            File.Delete(path);
        }
    }

    [Fact]
    public void ReadAPDDString_Version12_IsReadAsVersion13()
    {
        string text = File.ReadAllText("Data/apdd_v15.json").Replace("\"ApddSchemaVersion\": 15", "\"ApddSchemaVersion\": 12");

        APDD apdd = null;
        string msg = "";
        int rc = handler.ReadAPDDString(text, ref apdd, ref msg);

        Assert.Equal(0, rc);
        // Schema version 12 is rewritten to 13 in the basic description, and the 1.3 model is the
        // one filled.
        Assert.Equal(13, apdd.basic.Description.ApddSchemaVersion);
        Assert.NotNull(apdd.apdd_v13);
        Assert.Null(apdd.apdd_v15);
    }
}
