/*
 * Checks the IO-Link description database: adding description files through
 * IOLinkHelpers.AddToDataBase, and writing, appending and reading the database file through
 * IODDDBFile in format versions 1 and 2. xUnit builds a new instance for each test, so each test
 * gets its own temporary folder, and Dispose deletes it with everything written inside.
 * Description copies the sample description into a folder named after the version, with the
 * version text replaced, so one sample can be added as distinct versions.
 */
using AP_Tool.Helper;
using AP_Tool.ObjectModels.APIODD;
using IODD_Parser.IODD1_1;

namespace AP_Tool.Tests;

/// <summary>
/// The IO-Link device database: IOLinkHelpers.AddToDataBase, as the IODD import
/// calls it for each description file, and IODDDBFile, which writes and reads the database file.
/// </summary>
public class IODDDatabaseTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>The test description in a folder of its own with the pictures it names.</summary>
    private string Description(string version)
    {
        // One folder per version keeps two copies with the same file name apart.
        string folder = Directory.CreateDirectory(Path.Combine(dir, version)).FullName;
        foreach (string picture in new[] { "test-ts-pic.png", "test-ts-icon.png", "test-logo.png" })
            File.WriteAllText(Path.Combine(folder, picture), picture);
        string path = Path.Combine(folder, "Sensor-IODD1.1.xml");
        // Only the text "V1.2.3" is replaced, so for that version the copy equals the sample.
        File.WriteAllText(path, File.ReadAllText("Data/Sensor-IODD1.1.xml").Replace("V1.2.3", version));
        return path;
    }

    private static int Add(string db, string path)
    {
        IODD_Parser.IODD_Parser.Parse_IODD(path, out IODevice device);
        // The message from AddToDataBase is dropped; only the return code is checked.
        return IOLinkHelpers.AddToDataBase(db, device, path, out _);
    }

    [Fact]
    public void EachDescriptionVersionIsAddedOnceWithItsFiles()
    {
        string db = Path.Combine(dir, "iodd_db.apiodd");
        string first = Description("V1.2.3");

        // 0 on the first add; adding the same version again gives 1, and the read-back below shows
        // it leaves a single entry for that version.
        Assert.Equal(0, Add(db, first));
        Assert.Equal(1, Add(db, first));
        Assert.Equal(0, Add(db, Description("V1.2.4")));

        IODDDBFile.ParseIODDDB(File.ReadAllBytes(db), out List<IODDItem> items, out byte version);
        Assert.Equal(2, version);
        // Two entries, in the order they were added.
        Assert.Equal(new[] { "V1.2.3", "V1.2.4" }, items.Select(i => i.Version));
        IODDItem item = items[0];
        Assert.Equal((888, 4660u, new DateTime(2024, 5, 6), "Sensor-IODD1.1.xml"), (item.VendorId, item.DeviceId, item.ReleaseDate, item.FileName));
        Assert.Equal(("test-ts-pic.png", "test-ts-icon.png", "test-logo.png", "test-ts-con-pic.png"), (item.FileImageName, item.FileIconName, item.FileVendorLogo, item.FileConnector));
        // The logo is checked by content, so it must be the copy of the file Description wrote,
        // found under the entry's folder in the same directory as the database.
        Assert.Equal("test-logo.png", File.ReadAllText(Path.Combine(dir, item.FolderName, item.FileVendorLogo)));
        Assert.True(File.Exists(Path.Combine(dir, item.FolderName, item.FileName)));
    }

    [Fact]
    public void VersionOneDatabaseIsReadAndAForeignFileGivesNoEntries()
    {
        string db = Path.Combine(dir, "old.apiodd");
        IODDItem old = new IODDItem { VendorId = 26, DeviceId = 70000, ReleaseDate = new DateTime(2019, 1, 2), Version = "V1.0", FileName = "Old-IODD1.1.xml" };
        // The last argument selects the file format version, here 1.
        IODDDBFile.WriteNewFile(db, new List<IODDItem> { old }, 1);

        IODDDBFile.ParseIODDDB(File.ReadAllBytes(db), out List<IODDItem> items, out byte version);
        Assert.Equal(1, version);
        // The whole item is compared, so every field set here has to survive format version 1.
        Assert.Equal(old, Assert.Single(items));

        // Bytes that are not a database give no items and version 0 rather than an exception.
        IODDDBFile.ParseIODDDB("<IODevice />"u8.ToArray(), out items, out version);
        Assert.Empty(items);
        Assert.Equal(0, version);
    }

    [Fact]
    public void DatabaseLargerThan64KBIsReadWhole()
    {
        string db = Path.Combine(dir, "large.apiodd");
        // 600 items with distinct names push the file past 65536 bytes, which the next assert
        // makes sure of, so reading has to go beyond the first 64 KB.
        List<IODDItem> written = Enumerable.Range(0, 600).Select(i => new IODDItem((ushort)i, (uint)i, $"Device{i}-IODD1.1.xml",
            new DateTime(2024, 1, 1), "V1.0", "pic.png", "icon.png", "logo.png", "con.png", $"Vendor_{i}_V1.0", null, null, IODDVersion.IODD_1_1)).ToList();
        IODDDBFile.WriteNewFile(db, written, 2);
        Assert.True(new FileInfo(db).Length > 65536);

        IODDDBFile.ParseIODDDB(File.ReadAllBytes(db), out List<IODDItem> items, out _);

        Assert.Equal(600, items.Count);
        // The last item's name shows the end of the file was read, not only that the count is
        // right.
        Assert.Equal("Device599-IODD1.1.xml", items[^1].FileName);
    }

    [Fact]
    public void VersionTwoFileIsWrittenForAnItemWithoutConnector()
    {
        // a 1.0.1 description has no connection symbol, so its item carries none
        string db = Path.Combine(dir, "new.apiodd");
        // null for the connector: the item read back carries an empty string there, as checked
        // below.
        IODDItem old = new IODDItem(26, 70000, "Old-IODD1.0.1.xml", new DateTime(2019, 1, 2), "V1.0", "pic.png", "icon.png", "logo.png", null,
            "Vendor_70000_V1.0", "Vendor", "Old", IODDVersion.IODD_1_0_1);

        IODDDBFile.WriteNewFile(db, new List<IODDItem> { old }, 2);

        IODDDBFile.ParseIODDDB(File.ReadAllBytes(db), out List<IODDItem> items, out byte version);
        Assert.Equal(2, version);
        IODDItem item = Assert.Single(items);
        Assert.Equal((old.VendorId, old.DeviceId, old.ReleaseDate, old.Version, old.FileName, old.FolderName), (item.VendorId, item.DeviceId, item.ReleaseDate, item.Version, item.FileName, item.FolderName));
        Assert.Equal((old.FileImageName, old.FileIconName, old.FileVendorLogo, ""), (item.FileImageName, item.FileIconName, item.FileVendorLogo, item.FileConnector));
    }

    [Fact]
    public void VersionTwoItemWithoutFolderIsAppended()
    {
        string db = Path.Combine(dir, "append.apiodd");
        IODDItem first = new IODDItem(26, 1, "First.xml", new DateTime(2019, 1, 2), "V1.0", "pic.png", "icon.png", "logo.png", "con.png", "First", null, null, IODDVersion.IODD_1_1);
        // No folder, connector or picture names are set on this item; it must still come back
        // equal after the append.
        IODDItem second = new IODDItem { VendorId = 26, DeviceId = 2, ReleaseDate = new DateTime(2020, 3, 4), Version = "V2.0", FileName = "Second.xml" };
        IODDDBFile.WriteNewFile(db, new List<IODDItem> { first }, 2);

        // Appending keeps the first item and adds the second after it.
        IODDDBFile.AppendToFile(db, new List<IODDItem> { second }, 2);

        IODDDBFile.ParseIODDDB(File.ReadAllBytes(db), out List<IODDItem> items, out _);
        Assert.Equal(new[] { "First.xml", "Second.xml" }, items.Select(i => i.FileName));
        Assert.Equal(second, items[1]);
    }
}
