/*
 * Reads a JSON device description from a file or a string into a container that holds a
 * version-neutral view plus at most one version-specific model. Each read first deserializes the
 * text into the basic model to learn the schema version. It then deserializes the same text a
 * second time into the v13, v14 or v15 model chosen by that version. Results come back as integer
 * codes, with an exception message in msg. Optionally, the handler hooks the application domain's
 * assembly resolution so a request for Newtonsoft.Json is met from a loaded copy or from a fixed
 * system folder.
 */
using System;
using System.IO;
using System.Linq;

using Newtonsoft.Json;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Json_Handling.APDD_v15;

namespace Json_Handling
{
    /// <summary>
    /// Result container filled by the read methods: basic is set whenever the first parse returns
    /// an object, and one of the three versioned properties is set only when the schema version
    /// matches a case in the switch; the others stay null.
    /// </summary>
    public class APDD
    {
        public APDD() { }
        public Json_Handling.APDD_Basic.APDD basic { get; set; }
        public Json_Handling.APDD_v13.APDD apdd_v13 { get; set; }
        public Json_Handling.APDD_v14.APDD apdd_v14 { get; set; }
        public Json_Handling.APDD_v15.APDD apdd_v15 { get; set; }
    }

    public class APDD_Handler
    {
        /// <summary>
        /// Passing true subscribes the resolver to AssemblyResolve for the whole application
        /// domain, and false leaves resolution untouched; each instance created with true adds its
        /// own subscription.
        /// </summary>
        public APDD_Handler(bool team_event_handler)
        {
            if (team_event_handler == true)
            {
                AppDomain.CurrentDomain.AssemblyResolve += MyResolveEventHandler;
            }
            
        }

        /// <summary>
        /// Runs for every assembly the runtime cannot resolve, but answers only a request for
        /// Newtonsoft.Json, with either the loaded copy or the one from the fixed folder.
        /// </summary>
        private Assembly MyResolveEventHandler(object sender, ResolveEventArgs args)
        {
            try
            {
                // Only the simple name is compared, so a request for any version of
                // Newtonsoft.Json is answered; returning null for other names lets other resolve
                // handlers, or the normal load failure, take over.
                if (new AssemblyName(args.Name).Name != "Newtonsoft.Json")
                {
                    return null;
                }

                // Try to find the assembly in the current AppDomain
                var alreadyLoadedAssembly = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => a.GetName().Name == "Newtonsoft.Json")
                    .FirstOrDefault();

                // A copy that is already loaded wins over the file, so the assembly is not loaded
                // a second time from another path.
                if (alreadyLoadedAssembly != null)
                {
                    return alreadyLoadedAssembly;
                }

                // Load the assembly from a specific file path
                string pathTohardcodedFolder = @"C:\TEaM\system";
                string fileName = "Newtonsoft.Json";
                // If the DLL is missing from the folder or fails to load, LoadFrom throws, the
                // catch returns null, and the runtime then reports the original load failure.
                string assemblyPath = Path.Combine(pathTohardcodedFolder, fileName) + ".dll";                
                return Assembly.LoadFrom(assemblyPath);
            }
            catch
            {
                // If Load fails, return null
                return null;
            }
        }

        /// <summary>
        /// Return codes: 0 when the basic parse succeeds, even if the version matches no case; 1
        /// when reading the file or the basic parse throws; 2 when the basic parse yields null; 5
        /// when reading the version or the versioned parse throws. On code 5, basic is already
        /// filled.
        /// </summary>
        public int ReadAPDDFile(string filename, out Json_Handling.APDD apddobject, out string msg)
        {
            msg = "";
            // Created before the try so the out parameter holds a container on every return path,
            // including failures.
            apddobject = new APDD();
            try
            {
                string fileContent = System.IO.File.ReadAllText(filename);


                // The same settings serve both passes; MetadataPropertyHandling.Ignore makes the
                // reader treat properties such as $id, $ref and $type as ordinary data rather than
                // metadata.
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.PreserveReferencesHandling = PreserveReferencesHandling.Objects;
                settings.MetadataPropertyHandling = MetadataPropertyHandling.Ignore;

                // First pass: only the common fields are needed here, chiefly
                // Description.ApddSchemaVersion, which picks the model for the second pass.
                apddobject.basic = JsonConvert.DeserializeObject<APDD_Basic.APDD>(fileContent, settings);
                if (apddobject.basic != null)
                {
                    try
                    {
                        // A null Description throws here and lands in the inner catch with code 5.
                        // Example: version 16 parses into the v15 model, while version 11 or 17
                        // matches no case, so only basic is set and 0 is returned.
                        switch (apddobject.basic.Description.ApddSchemaVersion)
                        {
                            case 12:
                            case 13:
                                // Versions < 13 needs to be converted to 13, because the programmer didn't consider all values ...
                                apddobject.basic.Description.ApddSchemaVersion = 13;
                                // Only the basic copy's version is rewritten to 13; the v13 model
                                // is parsed from the unchanged text.
                                apddobject.apdd_v13 = JsonConvert.DeserializeObject<APDD_v13.APDD>(fileContent, settings);
                                break;
                            case 14:
                                apddobject.apdd_v14 = JsonConvert.DeserializeObject<APDD_v14.APDD>(fileContent, settings);
                                break;
                            case 15:
                            case 16:
                                // Schema versions 15 and 16 share the v15 model.
                                apddobject.apdd_v15 = JsonConvert.DeserializeObject<APDD_v15.APDD>(fileContent, settings);
                                break;
                        }
                        return 0;
                    }catch(Exception e)
                    {
                        msg = "Exception occured: " + e.Message;
                        return 5;
                    }
                    
                }

                // Reached when the JSON text deserializes to null, for example content that is the
                // literal null.
                return 2;

            }
            catch (Exception ex) 
            {
                // Covers unreadable files, malformed JSON and a missing required property in the
                // basic model; apddobject stays the empty container.
                msg = "Exception occured: " + ex.Message;                
                return 1;
            }            
        }

        /// <summary>
        /// This function is not very good, as we have an already deserialized version.
        /// But I have no time to refactor all of this ...
        /// </summary>
        /// <param name="content"></param>
        /// <param name="apddobject"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public int ReadAPDDString(string content, ref Json_Handling.APDD apddobject, ref string msg)
        {
            // Same two-pass logic as ReadAPDDFile, but with no inner try, so a failure in the
            // versioned parse or a null Description returns 1 instead of 5.
            msg = "";

            // Overwrites the caller's container at once, so any object passed in is discarded even
            // when parsing then fails.
            apddobject = new APDD();
            try
            {
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.PreserveReferencesHandling = PreserveReferencesHandling.Objects;
                settings.MetadataPropertyHandling = MetadataPropertyHandling.Ignore;

                apddobject.basic = JsonConvert.DeserializeObject<APDD_Basic.APDD>(content, settings);
                if (apddobject.basic != null)
                {
                    switch (apddobject.basic.Description.ApddSchemaVersion)
                    {
                        case 12:
                        case 13:
                            // Versions < 13 needs to be converted to 13, because the programmer didn't consider all values ...
                            apddobject.basic.Description.ApddSchemaVersion = 13;
                            apddobject.apdd_v13 = JsonConvert.DeserializeObject<APDD_v13.APDD>(content, settings);
                            break;
                        case 14:
                            apddobject.apdd_v14 = JsonConvert.DeserializeObject<APDD_v14.APDD>(content, settings);
                            break;
                        case 15:
                        case 16:
                            apddobject.apdd_v15 = JsonConvert.DeserializeObject<APDD_v15.APDD>(content, settings);
                            break;
                    }


                    // Also returned when the version matches no case, with only basic set.
                    return 0;

                }

                // Code 2: the text deserialized to null.
                return 2;

            }
            catch (Exception ex)
            {
                msg = "Exception occured: " + ex.Message;
                return 1;
            }
        }
    }
}
