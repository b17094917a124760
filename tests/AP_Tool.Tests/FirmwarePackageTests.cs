/*
 * Builds a small firmware package in memory, writes it to a temporary file and checks what
 * FFWPHandling reads from it: the meta data text, which image a module code and hardware revision
 * select, and where that image starts in the file. Bytes lays out the fields, Image builds one
 * image, and Package wraps two images in the package header with its MD5 and CRC32. Every test
 * starts from the same bytes and deletes its temporary file in a finally block.
 */
using System.Buffers.Binary;
using System.IO.Hashing;
using System.Security.Cryptography;
using System.Text;
using AP_Tool.ObjectModels;
using libFFWP.FFWP_Types;

namespace AP_Tool.Tests;

/// <summary>
/// Firmware package inspection and image choice through AP_Tool's FFWPHandling, on a
/// package built here from the layout described at libFFWP's cFFWPContainer.
/// </summary>
public class FirmwarePackageTests
{
    /// <summary>Little-endian bytes of the parts; a string is a u16 byte count and UTF-8 bytes.</summary>
    private static byte[] Bytes(params object[] parts)
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter w = new BinaryWriter(stream);
        foreach (object part in parts)
        {
            // A part of any other type, such as a plain int or byte literal, matches no case and
            // is written as nothing, so numbers need a u, UL or cast to reach the output.
            switch (part)
            {
                // The count is of UTF-8 bytes, not characters; for example "app" becomes 03 00 61
                // 70 70.
                case string s: w.Write((ushort)Encoding.UTF8.GetByteCount(s)); w.Write(Encoding.UTF8.GetBytes(s)); break;
                case byte[] b: w.Write(b); break;
                case uint u: w.Write(u); break;
                case ushort h: w.Write(h); break;
                case ulong l: w.Write(l); break;
            }
        }
        return stream.ToArray();
    }

    /// <summary>One image for module code and HW revision, with an ILVS value and one data blob.</summary>
    private static byte[] Image(uint moduleCode, ushort hwRev, string version)
    {
        byte[] common = Bytes(1u, 1u, version, "Main firmware", "fixes\nmore\n");
        byte[] entry = Bytes((ushort)1, (ushort)(12 + 3), moduleCode, hwRev, "any");
        byte[] rest = Bytes((uint)entry.Length, entry, "ILVS"u8.ToArray(), 3u, "img"u8.ToArray());
        // The 18 is the blob's own total size: 4 bytes of magic, 4 for the length, 5 for "app", 4
        // for the 1u and 1 data byte.
        byte[] blob = Bytes("BLOB"u8.ToArray(), 18u, "app", 1u, new byte[] { 0xAA });
        // Offset of the blob from the image's start: 16 bytes of magic and three u32 offsets, then
        // the common and rest parts.
        uint header = (uint)(16 + common.Length + rest.Length);
        // After the magic come the end of the common part, the start of the blob and the end of
        // the image, all counted from the image's start.
        return Bytes("FWIM"u8.ToArray(), 16u + (uint)common.Length, header, header + (uint)blob.Length, common, rest, blob);
    }

    private static byte[] Package()
    {
        // The second image's HW revision 0xFFFF is the one the tests expect to match any requested
        // revision.
        byte[] images = Bytes(Image(0x3014, 3, "2.1.0"), Image(0x82, 0xFFFF, "3.0.0"));
        byte[] meta = Bytes("1.0", "Test publisher", "Test package", "1.0 first\n", 1700000000UL, (ushort)0, 2u);
        // The fixed header is 32 bytes: magic, two u32 offsets, the CRC field and the 16-byte MD5,
        // so metaLength is where the images begin.
        uint metaLength = 32u + (uint)meta.Length;
        // The 0u holds the place of the CRC32 field at offset 12; the MD5 covers only the images.
        byte[] file = Bytes("FFWP"u8.ToArray(), metaLength, metaLength + (uint)images.Length, 0u, MD5.HashData(images), meta, images);
        // The CRC32 covers everything after its own field, MD5 included, so it has to be written
        // last; changing any byte from offset 16 on breaks it.
        BinaryPrimitives.WriteUInt32LittleEndian(file.AsSpan(12), Crc32.HashToUInt32(file.AsSpan(16)));
        return file;
    }

    private static string Write(byte[] file)
    {
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, file);
        return path;
    }

    [Fact]
    public void PackageShowsItsMetaDataAndGivesTheDeviceItsImageOffset()
    {
        string path = Write(Package());
        try
        {
            FFWPHandling handling = new FFWPHandling();
            Assert.Equal(libFFWPErrors.NoError, handling.parseFFWP(path));
            string text = handling.getMetaData();

            Assert.Contains(" strPublisher           : Test publisher\n", text);
            Assert.Contains(" ImageCount             : 2\n", text);
            Assert.Contains("   strSoftwareVersion      : 3.0.0\n", text);
            Assert.Contains("   strHistory              : fixes\n     more\n", text);
            Assert.Contains("Type=ILVS\n                             Len=3\n                             Data=img\n", text);
            // 130 and 65535 are the second image's 0x82 and 0xFFFF in decimal.
            Assert.Contains("     cModuleCode                  : 130\n     cHWRev                       : 65535\n", text);
            Assert.Contains("     strName                      : app\n", text);

            // the firmware update hands this offset to the device: it points at the second image
            Assert.Equal(0, handling.getImageOffset(path, 0x82, 7, out uint offset));
            byte[] file = File.ReadAllBytes(path);
            Assert.Equal("FWIM", Encoding.ASCII.GetString(file, (int)offset, 4));
            // 4 bytes of magic and three u32 offsets, then the two 1u fields of the common part,
            // give 4 + 5 * 4; the 2 skips the version string's length, landing on the '3' of
            // "3.0.0".
            Assert.Equal((byte)'3', file[offset + 4 + 5 * 4 + 2]);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void ImageIsChosenByModuleCodeAndHardwareRevision()
    {
        string path = Write(Package());
        try
        {
            FFWPHandling handling = new FFWPHandling();
            handling.parseFFWP(path);

            Assert.Equal("2.1.0", handling.GetImage(0x3014, 3, false)?.pImageMeta.strVersionString);
            // HW revision 3 is stored exactly in the first image, so revision 4 matches no image.
            Assert.Null(handling.GetImage(0x3014, 4, false));
            Assert.Equal("3.0.0", handling.GetImage(0x82, 1, false)?.pImageMeta.strVersionString);
            // Module code 0x3015 appears in neither image.
            Assert.Null(handling.GetImage(0x3015, 3, false));
            // with the firmware check disabled the first image is taken for any module
            Assert.Equal("2.1.0", handling.GetImage(0x3015, 3, true)?.pImageMeta.strVersionString);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void DamagedOrMissingPackageGivesNoImageOffset()
    {
        byte[] file = Package();
        // Flipping the last byte changes the second image's blob data byte, so the stored CRC32 no
        // longer matches.
        file[^1] ^= 0xFF;
        string path = Write(file);
        try
        {
            FFWPHandling handling = new FFWPHandling();
            Assert.Equal(libFFWPErrors.err_CRC32, handling.parseFFWP(path));
            // the images are read all the same, so only the parse result keeps the device from
            // getting a damaged image
            Assert.NotNull(handling.GetImage(0x82, 1, false));
            // With the CRC check failing, getImageOffset gives -1 and leaves the offset at 0.
            Assert.Equal(-1, handling.getImageOffset(path, 0x82, 1, out uint offset));
            Assert.Equal(0u, offset);
        }
        finally
        {
            File.Delete(path);
        }
        // The file is deleted by now, so a missing path also gives -1.
        Assert.Equal(-1, new FFWPHandling().getImageOffset(path, 0x82, 1, out _));
    }
}
