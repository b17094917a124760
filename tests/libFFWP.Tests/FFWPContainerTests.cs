/*
 * Builds FFWP packages byte by byte, writes them to temporary files and checks what
 * cFFWPContainer.ParseFFWPFromFile reads back. Package writes the container meta and appends one
 * image from Image. It then fills in the meta length at 4 and the total length at 8, followed by
 * the MD5 at 16 and the CRC32 at 12, in that order. The tests compare the parsed fields with these
 * bytes, corrupt copies to check the error and kept image count, and check that a failed read
 * drops earlier images.
 */
using System.Buffers.Binary;
using System.IO.Hashing;
using System.Security.Cryptography;
using System.Text;
using libFFWP;
using libFFWP.Container;
using libFFWP.FFWP_Types;
using libFFWP.Image;
using libFFWP.Image.Compatibility;

namespace libFFWP.Tests;

/// <summary>
/// Reads packages built here from the layout described at cFFWPContainer, the way AP_Tool's
/// FFWPHandling reads them.
/// </summary>
public class FFWPContainerTests
{
    /// <summary>
    /// A u16 byte count is followed by the UTF-8 bytes, so "app" takes 5 bytes and "" takes 2.
    /// </summary>
    private static void Str(BinaryWriter w, string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        w.Write((ushort)bytes.Length);
        w.Write(bytes);
    }

    /// <summary>
    /// The type goes out as its raw ASCII characters, four here, then a u32 length; that length is
    /// the character count, which equals the byte count only for ASCII text.
    /// </summary>
    private static void Tlv(BinaryWriter w, string type, string text)
    {
        w.Write(Encoding.ASCII.GetBytes(type));
        w.Write((uint)text.Length);
        w.Write(Encoding.ASCII.GetBytes(text));
    }

    /// <summary>Writes a u32 length at pos of the stream written by w.</summary>
    private static void Patch(BinaryWriter w, int pos, long value)
    {
        long end = w.BaseStream.Position;
        w.BaseStream.Position = pos;
        w.Write((uint)value);
        w.BaseStream.Position = end;
    }

    private static byte[] Image()
    {
        BinaryWriter w = new BinaryWriter(new MemoryStream());
        w.Write("FWIM"u8);
        // These 12 zero bytes reserve the u32 fields at 4, 8 and 12, which Patch fills once each
        // section's end is known; Patch restores the stream position so writing goes on at the
        // end.
        w.Write(new byte[12]);
        w.Write(2u);
        w.Write(1u);
        Str(w, "2.1.0");
        Str(w, "Main firmware");
        Str(w, "2.1.0 fixes\n");
        Patch(w, 4, w.BaseStream.Position);
        // 33 is the byte total of the three entries below: 15 + 6 + 12.
        w.Write(33u);
        // Each entry starts with a u16 type and a u16 length counting all its fields. Type 1 then
        // holds a u32 module code, a u16 HW revision and a string, 2+2+4+2+5 = 15 bytes. The
        // 6-byte type-2 entry below is the one the parser skips, so iEntryNr reads 1 and 3.
        w.Write((ushort)1); w.Write((ushort)15); w.Write(0x82u); w.Write((ushort)0xFFFF); Str(w, "any");
        w.Write((ushort)2); w.Write((ushort)6); w.Write((ushort)0);
        w.Write((ushort)1); w.Write((ushort)12); w.Write(0x3014u); w.Write((ushort)3); Str(w, "");
        Tlv(w, "ILVS", "img");
        Patch(w, 8, w.BaseStream.Position);
        w.Write("BLOB"u8);
        // 18 covers the whole blob: 4 preamble + 4 length + 5 name + 4 data length + 1 data byte.
        w.Write(18u);
        Str(w, "app");
        w.Write(1u);
        w.Write((byte)0xAA);
        Patch(w, 12, w.BaseStream.Position);
        return ((MemoryStream)w.BaseStream).ToArray();
    }

    private static byte[] Package()
    {
        BinaryWriter w = new BinaryWriter(new MemoryStream());
        w.Write("FFWP"u8);
        // These 28 zero bytes reserve the meta length at 4, the total length at 8, the CRC32 at 12
        // and the 16-byte MD5 at 16.
        w.Write(new byte[28]);
        Str(w, "1.0");
        Str(w, "Test publisher");
        Str(w, "Test package");
        Str(w, "1.0 first release\n");
        w.Write(1700000000UL);
        w.Write((ushort)0);
        w.Write(1u);
        Tlv(w, "ILVS", "abc");
        // The meta ends here, so this length is also where the image starts, which the test checks
        // through iImageOffset.
        Patch(w, 4, w.BaseStream.Position);
        w.Write(Image());
        Patch(w, 8, w.BaseStream.Position);
        byte[] file = ((MemoryStream)w.BaseStream).ToArray();
        // The MD5 covers everything after the meta. It has to be stored before the CRC is
        // computed, because the CRC range from offset 16 includes the MD5.
        MD5.HashData(file.AsSpan(BitConverter.ToInt32(file, 4))).CopyTo(file, 16);
        SetCrc(file);
        return file;
    }

    private static void SetCrc(byte[] file)
    {
        BinaryPrimitives.WriteUInt32LittleEndian(file.AsSpan(12), Crc32.HashToUInt32(file.AsSpan(16)));
    }

    private static cFFWPContainer Parse(byte[] file, out libFFWPErrors err)
    {
        string path = Path.GetTempFileName();
        try
        {
            File.WriteAllBytes(path, file);
            cFFWPContainer container = new cFFWPContainer();
            err = container.ParseFFWPFromFile(path);
            return container;
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void PackageGivesItsMetaDataAndCompatibleImage()
    {
        byte[] file = Package();
        cFFWPContainer container = Parse(file, out libFFWPErrors err);

        Assert.Equal(libFFWPErrors.NoError, err);
        cFFWPContainerMeta meta = container.pContainerMeta;
        Assert.Equal(("1.0", "Test publisher", 1u, 1700000000UL), (meta.strFFWPVersion, meta.strPublisher, meta.iImagesCount, meta.iReleaseTimestamp));
        Assert.Equal(Convert.ToHexStringLower(MD5.HashData(file.AsSpan((int)meta.iTotalLengthContainerMeta))), meta.strMD5);
        Assert.Null(meta.pSignature);
        Assert.Equal("abc", Encoding.ASCII.GetString(Assert.Single(meta.pTLV_Values).pData));

        cFFWPImageMeta image = Assert.Single(container.pImages).pImageMeta;
        // the offset handed to the device points at the image in the file
        Assert.Equal("FWIM", Encoding.ASCII.GetString(file, (int)image.iImageOffset, 4));
        Assert.Equal(("2.1.0", 2u, "img"), (image.strVersionString, image.iUpdateProcedure, Encoding.ASCII.GetString(image.pTLV_Values[0].pData)));
        // the entry of type 2 is skipped, so every entry casts to MCHV as GetImage does
        var entries = image.pCompatibilityList.pCompatibilityList.Cast<cFFWPImageCompatibilityListEntryMCHV>()
            .Select(e => (e.iEntryNr, e.cModuleCode, e.cHWRev, e.strDetailledCompatString));
        Assert.Equal(new[] { (1u, 0x82u, (ushort)0xFFFF, "any"), (3u, 0x3014u, (ushort)3, "") }, entries);
        var blob = Assert.Single(image.pDataBlobs);
        Assert.Equal(("BLOB", "app", 1u, 18u), (blob.strPreamble, blob.strName, blob.iLenOfData, blob.iLenOfDataBlob));
    }

    [Theory]
    [InlineData("data changed", libFFWPErrors.err_CRC32, 1)]
    [InlineData("hash wrong", libFFWPErrors.err_MD5, 1)]
    [InlineData("truncated", libFFWPErrors.err_Format, 0)]
    [InlineData("no package", libFFWPErrors.err_Format, 0)]
    public void DamagedPackageIsReported(string damage, libFFWPErrors expected, int imagesKept)
    {
        byte[] file = Package();
        switch (damage)
        {
            case "data changed":
                // Flipping the last byte breaks only the CRC; the parsed image is still kept.
                file[^1] ^= 0xFF;
                break;
            case "hash wrong":
                // This changes the stored MD5 and recomputes the CRC, so the CRC check passes and
                // only the MD5 check fails.
                file[16] ^= 0xFF;
                SetCrc(file);
                break;
            case "truncated":
                file = file[..^3];
                break;
            case "no package":
                file[0] = (byte)'X';
                break;
        }

        cFFWPContainer container = Parse(file, out libFFWPErrors err);

        Assert.Equal(expected, err);
        Assert.Equal(imagesKept, container.pImages.Count);
    }

    [Fact]
    public void UnreadableFileClearsThePreviousPackage()
    {
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, Package());
        cFFWPContainer container = new cFFWPContainer();
        Assert.Equal(libFFWPErrors.FFWP_FILE_OK, container.ParseFFWPFromFile(path));
        File.Delete(path);

        // The deleted file can't be read; the container reports GENERAL_ERROR and drops the image
        // from the first parse.
        Assert.Equal(libFFWPErrors.GENERAL_ERROR, container.ParseFFWPFromFile(path));
        Assert.Empty(container.pImages);
    }
}
