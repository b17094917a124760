/*
 * Turns topology JSON from a file, a string or a UTF-8 byte array into an APTopology_v1 or
 * APTopology_v2 object. The file and byte-array entry points only produce text and pass it to
 * ReadTopologyText. That method parses once to read the schema version and again into the matching
 * model. Results come back through out parameters: the model as object, the version, a message and
 * an integer code.
 */
using Json_Handling;


using System;
using System.Text;
using System.IO;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Json_Handling
{
    public class Topology_Handler
    {
        /// <summary>
        /// Returns code 1 with version -1 only when reading the file fails; parse errors come from
        /// ReadTopologyText, which catches its own exceptions.
        /// </summary>
        public int ReadTopologyFile(string filename, out object topobject, out int version, out string msg)
        {
            try
            {
                string fileContent = System.IO.File.ReadAllText(filename);

                return ReadTopologyText(fileContent, out topobject, out version, out msg);

                
            }
            catch (Exception ex)
            {
                topobject = null;
                version = -1;
                msg = "Exception occured: " + ex.Message;
                return 1;
            }
        }


        public int ReadTopologyText(string text, out object topobject, out int version, out string msg)
        {
            // All outputs are reset first, so every return path leaves them defined.
            BaseAPTopology baseAPTopology = null;
            version = -1;
            msg = "";
            topobject = null;
            try
            {
                // Uses default serializer settings, unlike the APDD reader; a missing Description,
                // GeneratedBy or FileVersion throws here and yields code 1.
                baseAPTopology = JsonConvert.DeserializeObject<BaseAPTopology>(text);

                if (baseAPTopology != null)
                {
                    // version is set before the second parse, so if that parse throws, code 1
                    // comes back with version still holding the value read.
                    version = baseAPTopology.Description.TopologySchemaVersion;

                    // Example: a value of 0, including a file without TopologySchemaVersion,
                    // selects the v1 model; 2 or 3 selects v2.
                    if (version < 2)
                    {
                        APTopology_v1 apTopology = JsonConvert.DeserializeObject<Json_Handling.APTopology_v1>(text);

                        if (apTopology == null)
                        {
                            msg += "Failed to parse topology file with version < 2. Check topology file.";
                            return 10;
                        }
                        else
                        {
                            topobject = apTopology;
                        }
                        
                    }
                    else if(version >= 2)
                    {
                        APTopology_v2 apTopology = JsonConvert.DeserializeObject<Json_Handling.APTopology_v2>(text);

                        if (apTopology == null)
                        {
                            msg += $"Failed to parse topology file with version {version}. Check topology file.";
                            return 10;
                        }
                        else
                        {
                            topobject = apTopology;
                        }

                        /* workaround for issue with json_handling library, which doesn't parse 
                         * ApDeviceList entries, if ApAsicList exists.
                         */
                        if (apTopology.ApDeviceList == null)
                        {
                            // Both properties now refer to the same list object, so a change
                            // through one shows in the other; if ApAsicList is also null,
                            // ApDeviceList stays null.
                            apTopology.ApDeviceList = apTopology.ApAsicList;
                            // Example: NumberOfApAsics 4 gives a NumberOfApDevices with Count 4,
                            // replacing any value read from the file.
                            apTopology.NumberOfApDevices = new NumberOfApDevices(apTopology.NumberOfApAsics);
                        }
                    }
                    else
                    {
                        msg += "Topology version is unknown Failed to parse topology file with unknown version. Check topology file.";
                        topobject = null;
                        return 10;
                    }
                }
                else
                {
                    // Text that deserializes to null, such as the literal null, ends here with
                    // code 10.
                    msg += "Failed to parse topology file with unknown version. Check topology file.";
                    return 10;
                }
            }
            catch (Exception ex)
            {                
                // Covers malformed JSON, missing required properties and numbers that do not fit
                // their field types.
                msg = "Exception occured: " + ex.Message;
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Bytes are decoded as UTF-8 and a leading byte order mark is dropped before parsing.
        /// </summary>
        public int ReadTopologyArray(byte[] array, out object topobject, out int version, out string msg)
        {
            // A null array throws ArgumentNullException to the caller here, since no try surrounds
            // this line.
            string text = Encoding.UTF8.GetString(array).TrimStart('\uFEFF');


            return ReadTopologyText(text, out topobject, out version, out msg);
        }
    }
}
