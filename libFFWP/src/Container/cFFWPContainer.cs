using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Hashing;
using System.Security.Cryptography;
using libFFWP.FFWP_Types;
using libFFWP.Image;
using libFFWP.Image.Compatibility;
using libFFWP.Image.DataBlobs;

namespace libFFWP.Container
{
    /// <summary>
    /// A firmware package (.ffwp) and its parser. Layout, all numbers little-endian; str is a u16
    /// byte count followed by UTF-8 bytes, pre four ASCII characters:
    /// <code>
    /// container meta, at 0:
    ///   pre "FFWP" | u32 total length of the meta (= offset of the first image) | u32 container
    ///   length (= file length) | u32 CRC-32 of all bytes after this field | 16 bytes MD5 of all
    ///   images | str FFWP version | str publisher | str description | str history | u64 release
    ///   time (Unix seconds) | u16 signature length + signature | u32 image count | TLV values up
    ///   to the end of the meta
    /// images, one after the other; each:
    ///   pre "FWIM" | u32 common header length | u32 header total length | u32 image total length
    ///   | u32 update procedure | u32 number of data blobs | str version | str description | str
    ///   history | (at the common header length) u32 byte count of the compatibility entries,
    ///   then entries | TLV values up to the header total length | data blobs
    /// compatibility entry: u16 type | u16 entry length (whole entry) | body; type 1 (MCHV):
    ///   u32 module code | u16 HW revision | str detailed compatibility text. Other types are skipped.
    /// TLV value: pre type | u32 length | data
    /// data blob: pre | u32 blob length (whole blob) | str name | u32 data length | data
    /// </code>
    /// </summary>
    public class cFFWPContainer
    {
        private const ushort MCHV_ENTRY = 1;
        private const int CRC_START = 16;

        public cFFWPContainerMeta pContainerMeta { get; set; } = new cFFWPContainerMeta();

        public List<cFFWPImage> pImages { get; set; } = new List<cFFWPImage>();

        /// <summary>
        /// Replaces what the container holds by the file's package. On a damaged package the
        /// result tells what is wrong; the images read before the fault are kept.
        /// </summary>
        public libFFWPErrors ParseFFWPFromFile(string filePath)
        {
            pContainerMeta = new cFFWPContainerMeta();
            pImages = new List<cFFWPImage>();
            byte[] file;
            try
            {
                file = File.ReadAllBytes(filePath);
            }
            catch (Exception)
            {
                return libFFWPErrors.GENERAL_ERROR;
            }

            byte[] md5;
            try
            {
                md5 = ReadContainerMeta(new FFWPReader(file, 0, file.Length), pContainerMeta);
                int offset = (int)pContainerMeta.iTotalLengthContainerMeta;
                for (uint i = 0; i < pContainerMeta.iImagesCount; i++)
                {
                    cFFWPImage image = ReadImage(new FFWPReader(file, offset, file.Length), (uint)offset);
                    pImages.Add(image);
                    offset += (int)image.pImageMeta.iImageTotalLength;
                }
            }
            catch (Exception e) when (e is EndOfStreamException || e is InvalidDataException)
            {
                return libFFWPErrors.err_Format;
            }

            if (pContainerMeta.iContainerLength != file.Length)
            {
                return libFFWPErrors.err_Format;
            }
            if (Crc32.HashToUInt32(file.AsSpan(CRC_START)) != pContainerMeta.iCRC32)
            {
                return libFFWPErrors.err_CRC32;
            }
            int imagesStart = (int)pContainerMeta.iTotalLengthContainerMeta;
            if (!MD5.HashData(file.AsSpan(imagesStart)).AsSpan().SequenceEqual(md5))
            {
                return libFFWPErrors.err_MD5;
            }
            return libFFWPErrors.OK;
        }

        /// <summary>Returns the stored MD5.</summary>
        private static byte[] ReadContainerMeta(FFWPReader r, cFFWPContainerMeta meta)
        {
            meta.strPreamble = Preamble(r, "FFWP");
            meta.iTotalLengthContainerMeta = r.U32();
            meta.iContainerLength = r.U32();
            meta.iCRC32 = r.U32();
            byte[] md5 = r.Bytes(16);
            meta.strMD5 = Convert.ToHexStringLower(md5);
            r.Limit(meta.iTotalLengthContainerMeta);
            meta.strFFWPVersion = r.Str();
            meta.strPublisher = r.Str();
            meta.strDescription = r.Str();
            meta.strHistory = r.Str();
            meta.iReleaseTimestamp = r.U64();
            byte[] signature = r.Bytes(r.U16());
            meta.pSignature = signature.Length > 0 ? Convert.ToHexStringLower(signature) : null;
            meta.iImagesCount = r.U32();
            meta.pTLV_Values = ReadTLVs(r);
            return md5;
        }

        private static cFFWPImage ReadImage(FFWPReader r, uint offset)
        {
            cFFWPImageMeta meta = new cFFWPImageMeta { iImageOffset = offset };
            meta.strPreamble = Preamble(r, "FWIM");
            meta.iCommonHeaderLength = r.U32();
            meta.iImageHeaderTotalLength = r.U32();
            meta.iImageTotalLength = r.U32();
            r.Limit(meta.iImageTotalLength);
            meta.iUpdateProcedure = r.U32();
            meta.iNumberOfDataBlobs = r.U32();
            meta.strVersionString = r.Str();
            meta.strDescription = r.Str();
            meta.strHistory = r.Str();
            r.UpTo(meta.iCommonHeaderLength);

            meta.pCompatibilityList.iLengthOfCompatibilityList = r.U32();
            FFWPReader list = r.Take(meta.pCompatibilityList.iLengthOfCompatibilityList);
            for (uint nr = 1; !list.AtEnd; nr++)
            {
                ushort type = list.U16();
                ushort length = list.U16();
                FFWPReader entry = list.Take(length - 4);
                if (type == MCHV_ENTRY)
                {
                    meta.pCompatibilityList.pCompatibilityList.Add(new cFFWPImageCompatibilityListEntryMCHV
                    {
                        iEntryNr = nr,
                        iEntryLength = length,
                        cModuleCode = entry.U32(),
                        cHWRev = entry.U16(),
                        strDetailledCompatString = entry.Str()
                    });
                }
            }
            meta.pTLV_Values = ReadTLVs(r.UpTo(meta.iImageHeaderTotalLength));

            for (uint i = 0; i < meta.iNumberOfDataBlobs; i++)
            {
                cFFWPImageDataBlob blob = new cFFWPImageDataBlob { strPreamble = r.Ascii(4), iLenOfDataBlob = r.U32() };
                FFWPReader body = r.Take(blob.iLenOfDataBlob - 8L);
                blob.strName = body.Str();
                blob.iLenOfData = body.U32();
                body.Take(blob.iLenOfData);
                meta.pDataBlobs.Add(blob);
            }
            return new cFFWPImage { pImageMeta = meta };
        }

        /// <summary>Reads TLV values up to the end of r.</summary>
        private static List<cTLV_Value> ReadTLVs(FFWPReader r)
        {
            List<cTLV_Value> values = new List<cTLV_Value>();
            while (!r.AtEnd)
            {
                cTLV_Value value = new cTLV_Value { strType = r.Ascii(4), iLen = r.U32() };
                value.pData = r.Bytes(value.iLen);
                values.Add(value);
            }
            return values;
        }

        private static string Preamble(FFWPReader r, string expected)
        {
            string preamble = r.Ascii(4);
            if (preamble != expected)
            {
                throw new InvalidDataException();
            }
            return preamble;
        }
    }
}
