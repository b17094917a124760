/*
 * Turns IODD XML into object graphs with XmlSerializer, in one of two class sets: the IODD1_1
 * types or the IODD1_0_1 types. A device description can come from a file path or from a byte
 * array. The caller picks the method that matches the file's schema version, because nothing here
 * detects the version. The standard definitions and unit definitions for each version are read
 * from XML resources embedded in this assembly. Each public getter loads its resource on first use
 * and keeps the result in a static field, and later calls reuse that cached object.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using IODD_Parser.IODD1_1;

namespace IODD_Parser
{
    public static class IODD_Parser
    {
        #region - private fields -

        /// <summary>
        /// Each cache is null until its resource has been read successfully. A failed read also
        /// leaves it null, so the next getter call tries again.
        /// </summary>
        static IODDStdDef.IODDStandardDefinitionsT iODDStandardDefinitions;
        static IODDStdDef.IODDStandardUnitDefinitionsT iODDStandardUnitDefinitions;
        static IODDStdDef101.IODDStandardDefinitionsT iODDStandardDefinitions101;
        static IODDStdDef101.IODDStandardUnitDefinitionsT iODDStandardUnitDefinitions101;

        #endregion

        #region - internal methods -


        /// <summary>
        /// This method serializes the given file and all inclusive files to the
        /// <see cref="IODD_Parser.IODD1_1.IODevice"/>-class of the IODD_Parser.
        /// </summary>
        /// <param name="filePath">The path of the desired IODD file.</param>
        /// <param name="ioLinkDevice">The resulting <see cref="IODD_Parser.IODD1_1.IODevice"/>-class.</param>
        public static void Parse_IODD(string filePath, out IODevice ioLinkDevice)
        {
            // Exceptions from a missing file, an unreadable path or malformed XML are not caught
            // and reach the caller. In that case the out value is never returned.
            ioLinkDevice = null;
            XmlSerializer serializer = new XmlSerializer(typeof(IODevice));
            // The using block closes the file even when Deserialize throws.
            using (StreamReader reader = new StreamReader(filePath))
            {
                ioLinkDevice = serializer.Deserialize(reader) as IODevice;
            };
        }


        /// <summary>
        /// This method serializes the given file content to the
        /// <see cref="IODD_Parser.IODD1_1.IODevice"/>-class of the IODD_Parser.
        /// </summary>
        /// <param name="bytes">The content of the desired IODD file.</param>
        /// <param name="ioLinkDevice">The resulting <see cref="IODD_Parser.IODD1_1.IODevice"/>-class.</param>
        public static void Parse_IODD(byte[] bytes, out IODevice ioLinkDevice)
        {
            ioLinkDevice = null;
            XmlSerializer serializer = new XmlSerializer(typeof(IODevice));
            // Because the raw bytes are handed to the serializer as a stream, the XML reader works
            // out the encoding from the bytes and the XML declaration itself.
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                ioLinkDevice = serializer.Deserialize(stream) as IODevice;
            };
        }


        public static IODDStdDef.IODDStandardDefinitionsT GetIODDStandardDefinitions()
        {
            // There is no locking. Two threads making the first call at the same time can both
            // parse the resource, and the last assignment wins.
            if (iODDStandardDefinitions == null)
            {
                Parse_IODD_StandardDefinitions(out iODDStandardDefinitions);
            }

            return iODDStandardDefinitions;
        }


        static void Parse_IODD_StandardDefinitions(out IODDStdDef.IODDStandardDefinitionsT ioLinkStdDefinition)
        {
            ioLinkStdDefinition = null;
            Assembly assembly = Assembly.GetExecutingAssembly();
            // A manifest resource name is built from the project's default namespace, the folder
            // path and the file name, joined with dots. Moving or renaming the XML file changes
            // this name.
            string resourceName = "IODD_Parser.IODDDefinitions.IODD-StandardDefinitions1.1.xml";

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(IODDStdDef.IODDStandardDefinitionsT));

                // If no resource has this name, GetManifestResourceStream returns null. The
                // StreamReader constructor then throws, and the catch below handles that.
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        ioLinkStdDefinition = serializer.Deserialize(streamReader) as IODDStdDef.IODDStandardDefinitionsT;
                    };
                };
            }
            catch
            {
                // Every failure is swallowed here, so the out value keeps the null set at the top
                // of the method. GetIODDStandardDefinitions then returns null instead of throwing.
                return;
            }
        }


        public static IODDStdDef.IODDStandardUnitDefinitionsT GetIODDStandardUnitDefinitions()
        {
            if (iODDStandardUnitDefinitions == null)
            {
                // Works like GetIODDStandardDefinitions, but loads the unit definitions into their
                // own cache.
                Parse_IODD_StandardUnitDefinitions(out iODDStandardUnitDefinitions);
            }

            return iODDStandardUnitDefinitions;
        }

        static void Parse_IODD_StandardUnitDefinitions(out IODDStdDef.IODDStandardUnitDefinitionsT ioLinkStdUnitDefinition)
        {
            ioLinkStdUnitDefinition = null;
            Assembly assembly = Assembly.GetExecutingAssembly();
            string resourceName = "IODD_Parser.IODDDefinitions.IODD-StandardUnitDefinitions1.1.xml";


            try
            {
                // Clearing the value again inside the try means a failure anywhere in the block
                // still ends with null.
                ioLinkStdUnitDefinition = null;
                XmlSerializer serializer = new XmlSerializer(typeof(IODDStdDef.IODDStandardUnitDefinitionsT));

                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        ioLinkStdUnitDefinition = serializer.Deserialize(streamReader) as IODDStdDef.IODDStandardUnitDefinitionsT;
                    };
                };
            }
            catch (Exception exception)
            {
                // A failed load returns with a null result, and the exception is not passed on.
                return;
            }
        }



        /// <summary>
        /// This method serializes the given file and all inclusive files to the
        /// <see cref="IODD_Parser.IODD1_0_1.IODevice"/>-class of the IODD_Parser.
        /// </summary>
        /// <param name="filePath">The path of the desired IODD file.</param>
        /// <param name="ioLinkDevice">The resulting <see cref="IODD_Parser.IODD1_0_1.IODevice"/>-class.</param>
        public static void Parse_IODD_101(string filePath, out IODD1_0_1.IODevice ioLinkDevice)
        {
            // This mirrors Parse_IODD, but deserializes into the IODD1_0_1 classes, which are
            // separate from the IODD1_1 classes. Errors from the file or the XML reach the caller.
            ioLinkDevice = null;
            XmlSerializer serializer = new XmlSerializer(typeof(IODD1_0_1.IODevice));
            using (StreamReader reader = new StreamReader(filePath))
            {
                ioLinkDevice = serializer.Deserialize(reader) as IODD1_0_1.IODevice;
            };
        }

        /// <summary>
        /// This method serializes the given file content to the
        /// <see cref="IODD_Parser.IODD1_0_1.IODevice"/>-class of the IODD_Parser.
        /// </summary>
        /// <param name="bytes">The content of the desired IODD file.</param>
        /// <param name="ioLinkDevice">The resulting <see cref="IODD_Parser.IODD1_0_1.IODevice"/>-class.</param>
        public static void Parse_IODD_101(byte[] bytes, out IODD1_0_1.IODevice ioLinkDevice)
        {
            ioLinkDevice = null;
            XmlSerializer serializer = new XmlSerializer(typeof(IODD1_0_1.IODevice));
            // The bytes are read in place from memory, so no temporary file is written.
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                ioLinkDevice = serializer.Deserialize(stream) as IODD1_0_1.IODevice;
            };
        }


        public static IODDStdDef101.IODDStandardDefinitionsT GetIODDStandardDefinitions101()
        {
            // This caches independently of the 1.1 definitions, so each schema version loads only
            // the resource it needs.
            if (iODDStandardDefinitions101 == null)
            {
                Parse_IODD_StandardDefinitions_101(out iODDStandardDefinitions101);
            }

            return iODDStandardDefinitions101;
        }


        static void Parse_IODD_StandardDefinitions_101(out IODDStdDef101.IODDStandardDefinitionsT ioLinkStdDefinition)
        {
            ioLinkStdDefinition = null;
            Assembly assembly = Assembly.GetExecutingAssembly();
            // This resource is the 1.0.1 counterpart of the 1.1 standard definitions. Its name has
            // to match the embedded file exactly.
            string resourceName = "IODD_Parser.IODDDefinitions.IODD-StandardDefinitions1.0.1.xml";

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(IODDStdDef101.IODDStandardDefinitionsT));

                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        ioLinkStdDefinition = serializer.Deserialize(streamReader) as IODDStdDef101.IODDStandardDefinitionsT;
                    };
                };
            }
            catch
            {
                // As in the 1.1 loader, a missing or invalid resource gives a null result and no
                // exception.
                return;
            }
        }


        public static IODDStdDef101.IODDStandardUnitDefinitionsT GetIODDStandardUnitDefinitions101()
        {
            // A null here means the unit definitions have not been loaded yet, or the last attempt
            // failed. In both cases the parse runs again.
            if (iODDStandardUnitDefinitions101 == null)
            {
                Parse_IODD_StandardUnitDefinitions_101(out iODDStandardUnitDefinitions101);
            }

            return iODDStandardUnitDefinitions101;
        }

        static void Parse_IODD_StandardUnitDefinitions_101(out IODDStdDef101.IODDStandardUnitDefinitionsT ioLinkStdUnitDefinition)
        {
            ioLinkStdUnitDefinition = null;
            Assembly assembly = Assembly.GetExecutingAssembly();
            string resourceName = "IODD_Parser.IODDDefinitions.IODD-StandardUnitDefinitions1.0.1.xml";


            try
            {
                // As in the 1.1 unit loader, any exception inside the try leaves the out value
                // null.
                ioLinkStdUnitDefinition = null;
                XmlSerializer serializer = new XmlSerializer(typeof(IODDStdDef101.IODDStandardUnitDefinitionsT));

                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        ioLinkStdUnitDefinition = serializer.Deserialize(streamReader) as IODDStdDef101.IODDStandardUnitDefinitionsT;
                    };
                };
            }
            catch (Exception exception)
            {
                // The caller of GetIODDStandardUnitDefinitions101 sees only a null return and gets
                // no detail about why the load failed.
                return;
            }
        }


        #endregion
    }
}
