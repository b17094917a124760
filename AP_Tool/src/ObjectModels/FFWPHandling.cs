/*
 * Reads firmware container files through libFFWP and answers questions about their contents.
 * parseFFWP loads a file into the single container held in pCont, and GetImage, getMetaData and
 * getImageOffset all read that same container, so a file must be parsed before the others give
 * meaningful results. GetImage picks an image whose compatibility list matches a module code and
 * hardware revision. getMetaData renders the container and image headers as indented text, and
 * getImageOffset combines parsing and matching to report where the chosen image lies.
 */
using libFFWP;
using libFFWP.Container;
using libFFWP.Image;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using libFFWP.FFWP_Types;
using libFFWP.Image.Compatibility;
using System.Text;
using System.Windows;

namespace AP_Tool.ObjectModels
{
    public class FFWPHandling
    {


        private cFFWPContainer pCont = new cFFWPContainer();



        public FFWPHandling()
        {
            pCont = new cFFWPContainer();
        }
        /// <summary>
        /// Returns the library's error code unchanged; GENERAL_ERROR is reported only when there is
        /// no container.
        /// </summary>
        public libFFWPErrors parseFFWP(string filePath)
        {
            if(pCont != null)
            {
                return pCont.ParseFFWPFromFile(filePath);
            } else
            {
                return libFFWPErrors.GENERAL_ERROR;
            }
        }
        /// <summary>
        /// Counts seconds from the Unix epoch in UTC and then converts the result to the machine's
        /// local time zone, so 3600 gives one hour after the epoch shown in local time. Values too
        /// large for DateTime make AddSeconds throw.
        /// </summary>
        public DateTime UnixTimeStampToDateTime(ulong unixTimeStamp)
        {
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dateTime = dateTime.AddSeconds(unixTimeStamp).ToLocalTime();
            return dateTime;
        }

        /// <summary>
        /// Returns the first image whose compatibility list holds an MCHV entry with the requested
        /// module code and either the requested hardware revision or 65535, which matches any
        /// revision. Returns null when nothing matches, when no images are loaded, or when any
        /// exception occurs during the search.
        /// </summary>
        public cFFWPImage GetImage(uint module_code, ushort hw_rev, bool skipCheck)
        {
            try
            {

                if (pCont.pImages != null)
                {
                    foreach (cFFWPImage pImage in pCont.pImages)
                    {
                        // This is checked inside the loop, so skipCheck returns the first image
                        // without looking at its compatibility list at all.
                        if (skipCheck)
                        {
                            return pImage;
                        }
                        foreach (IFFWPImageCompatibilityListEntry entry in pImage.pImageMeta.pCompatibilityList.pCompatibilityList)
                        {
                            cFFWPImageCompatibilityListEntryMCHV mchv = entry as cFFWPImageCompatibilityListEntryMCHV;
                            if (mchv == null)
                            {
                                continue;
                            }
                            // Example: an entry with cHWRev 65535 and cModuleCode 5 matches
                            // module_code 5 with any hw_rev, while an entry with cHWRev 2 matches
                            // only hw_rev 2.
                            if (mchv.cHWRev.Equals((ushort)65535) || mchv.cHWRev.Equals(hw_rev))
                            {
                                if (mchv.cModuleCode.Equals(module_code))
                                {
                                    return pImage;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }

            // Reached both when nothing matched and when the catch block swallowed an exception,
            // so callers cannot tell these cases apart.
            return null;

        }


        /// <summary>
        /// Builds a multi-line report in this order: the container header fields, the container's
        /// TLV values, and then, for each image, its header, TLV values, MCHV compatibility entries
        /// and data blobs. It reads pContainerMeta directly, so it expects parseFFWP to have
        /// succeeded first.
        /// </summary>
        public string getMetaData()
        {
            string metaData = "";
            cFFWPContainerMeta contMeta = pCont.pContainerMeta;
            metaData += "--------------------------------------------------------------------------------------\n";
            metaData += " Container Meta \n\n";
            metaData += " Preamble    : " + contMeta.strPreamble.ToString() + "\n";
            metaData += " CRC32       : " + contMeta.iCRC32.ToString() + "\n";
            metaData += " Hash        : " + contMeta.strMD5 + "\n";
            metaData += " Signature   : " + contMeta.pSignature?.ToString() + "\n";
            metaData += " ContainerVersion       : " + contMeta.strFFWPVersion.ToString() + "\n";
            metaData += " TotalLengthMetaField   : " + contMeta.iContainerLength.ToString() + "\n";
            metaData += " TotalImageCount        : " + contMeta.iTotalLengthContainerMeta.ToString() + "\n";
            DateTime tmpRelease = UnixTimeStampToDateTime(contMeta.iReleaseTimestamp);
            metaData += " ReleaseDate            : " + tmpRelease.ToString() + "\n";
            metaData += " ImageCount             : " + contMeta.iImagesCount.ToString() + "\n";
            metaData += " strDescription         : " + contMeta.strDescription + "\n";
            // Indents every following history line under its label, then trims trailing spaces and
            // newlines so that a history ending in a newline leaves no dangling indent; "a\nb\n"
            // becomes "a\n   b".
            metaData += " strHistory             : " + contMeta.strHistory.Replace("\n", "\n   ").TrimEnd(' ', '\n') + "\n";
            metaData += " strPublisher           : " + contMeta.strPublisher + "\n";



            if (contMeta.pTLV_Values != null)
            {
                foreach (cTLV_Value tmpTLVValue in contMeta.pTLV_Values)
                {
                    metaData += "  pTLV_Value            : Type=" + tmpTLVValue.strType + "\n                          Len=" + tmpTLVValue.iLen.ToString() + "\n";
                    // Only ILVS payloads are decoded, as ASCII text; for other types only the type
                    // and length are shown.
                    if (tmpTLVValue.strType.Equals("ILVS"))
                    {
                        metaData += "                          Data=" + System.Text.Encoding.ASCII.GetString(tmpTLVValue.pData) + "\n";
                    }
                    else
                    {
                        metaData += "                          Data not encoded for type\n";
                    }
                }
            }

            if (pCont.pImages != null)
            {
                foreach (cFFWPImage tmpImg in pCont.pImages)
                {
                    metaData += " pImage: " + tmpImg.pImageMeta.strPreamble + "\n";
                    metaData += "   Preamble                : " + tmpImg.pImageMeta.strPreamble + "\n";
                    metaData += "   iImageTotalLength       : " + tmpImg.pImageMeta.iImageTotalLength.ToString() + "\n";
                    metaData += "   iImageHeaderTotalLength : " + tmpImg.pImageMeta.iImageHeaderTotalLength.ToString() + "\n";
                    metaData += "   iCommonHeaderLength     : " + tmpImg.pImageMeta.iCommonHeaderLength.ToString() + "\n";
                    metaData += "   iNumberOfDataBlobs      : " + tmpImg.pImageMeta.iNumberOfDataBlobs.ToString() + "\n";
                    metaData += "   iUpdateProcedure        : " + tmpImg.pImageMeta.iUpdateProcedure.ToString() + "\n";

                    metaData += "   strDescription          : " + tmpImg.pImageMeta.strDescription + "\n";
                    metaData += "   strHistory              : " + tmpImg.pImageMeta.strHistory.Replace("\n", "\n     ").TrimEnd(' ', '\n') + "\n";
                    metaData += "   strSoftwareVersion      : " + tmpImg.pImageMeta.strVersionString + "\n";


                    if (tmpImg.pImageMeta.pTLV_Values != null)
                    {
                        foreach (cTLV_Value tmpTLVValue in tmpImg.pImageMeta.pTLV_Values)
                        {
                            metaData += "   pTLV_Value              : Type=" + tmpTLVValue.strType + "\n                             Len=" + tmpTLVValue.iLen.ToString() + "\n";
                            if (tmpTLVValue.strType.Equals("ILVS"))
                            {
                                metaData += "                             Data=" + System.Text.Encoding.ASCII.GetString(tmpTLVValue.pData) + "\n";
                            }
                            else
                            {
                                metaData += "                             Data not encoded for type\n";
                            }
                        }
                    }

                    cFFWPImageCompatibilityList compatList = tmpImg.pImageMeta.pCompatibilityList;

                    metaData += "\n   Compatibility List len : " + compatList.iLengthOfCompatibilityList.ToString() + "\n";
                    //Compatibility List
                    foreach (IFFWPImageCompatibilityListEntry entry in compatList.pCompatibilityList)
                    {
                        // Compatibility entries that are not MCHV are skipped, so fewer entries
                        // can appear here than the list length printed above suggests.
                        cFFWPImageCompatibilityListEntryMCHV mchv = entry as cFFWPImageCompatibilityListEntryMCHV;
                        if (mchv != null)
                        {
                            metaData += "   Compatibility Entry " + mchv.iEntryNr.ToString() + ":\n";
                            metaData += "     iEntryLength                 : " + mchv.iEntryLength.ToString() + "\n";
                            metaData += "     cModuleCode                  : " + mchv.cModuleCode.ToString() + "\n";
                            metaData += "     cHWRev                       : " + mchv.cHWRev.ToString() + "\n";
                            metaData += "     strDetailledCompatString     : " + mchv.strDetailledCompatString.ToString() + "\n";
                        }
                    }

                    metaData += "\n";

                    //DataBlobs
                    foreach (libFFWP.Image.DataBlobs.cFFWPImageDataBlob blob in tmpImg.pImageMeta.pDataBlobs)
                    {
                        metaData += "   DataBlob\n";
                        metaData += "     strPreamble                  : " + blob.strPreamble + "\n";
                        metaData += "     strName                      : " + blob.strName + "\n";
                        metaData += "     iLenOfData                   : " + blob.iLenOfData.ToString() + "\n";
                        metaData += "     iLenOfDataBlob               : " + blob.iLenOfDataBlob.ToString() + "\n";
                    }
                }

            }
            return metaData;
        }


        /// <summary>
        /// Returns 0 and the image's iImageOffset when the file parses with OK and an image matches
        /// moduleCode and hwRevision; otherwise it returns -1 and offset stays 0.
        /// </summary>
        public int getImageOffset(string filePath, uint moduleCode, ushort hwRevision, out uint offset)
        {
            int res = -1;
            // Assigned before any work, so the out parameter has a value on every return path, as
            // C# requires.
            offset = 0;
            libFFWPErrors fileParseResult = parseFFWP(filePath);
            // Runs even when parsing failed; in that case the result is ignored, because the check
            // below needs both a match and an OK parse.
            cFFWPImage img = GetImage(moduleCode, hwRevision, false);
            if (img != null && fileParseResult == libFFWPErrors.OK)
            {
                offset = img.pImageMeta.iImageOffset;
                return 0;
            }
            return res;
        }
    }
}
