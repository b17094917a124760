/*
 * Describes extra modules and saves the collected list as XML. Each module has a code, type,
 * display name, image and APDD file paths, connector offsets and a system type.
 * AdditionalModuleConfiguration owns an observable collection of AdditionalModule items and writes
 * itself with XmlSerializer to a fixed file under the user's application data folder. The full
 * AdditionalModule constructor reads the APDD JSON file to replace the default name, which is
 * taken from the type, with the name of the matching variant. Clone reuses that constructor.
 */
using AP_Tool.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace AP_Tool.ObjectModels
{
    public class AdditionalModuleConfiguration
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor. Version then stays 0 and the
        /// module collection starts empty.
        /// </summary>
        public AdditionalModuleConfiguration()
        {

        }

        public AdditionalModuleConfiguration(ushort _version)
        {
            Version = _version;
        }
        private ushort version;
        public ushort Version
        {
            get { return version; }
            set
            {
                version = value;
            }
        }

        private ObservableCollection<AdditionalModule> additionalModulesV1 = new ObservableCollection<AdditionalModule>();
        [XmlArray]
        public ObservableCollection<AdditionalModule> AdditionalModulesV1
        {
            get
            {
                return additionalModulesV1;
            }
            set
            {
                additionalModulesV1 = value;
            }
        }
        /// <summary>
        /// Serializes this object, Version and every module in AdditionalModulesV1, to modules.xml
        /// in the AP_Tool\AdaptedModules folder of the roaming application data path. StreamWriter
        /// replaces any existing file but does not create the folder. A missing folder or an I/O
        /// error therefore reaches the caller as an exception; when the method does return, it
        /// returns 0.
        /// </summary>
        public int WriteConfig()
        {
            string cfgPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "AP_Tool", "AdaptedModules", "modules.xml");
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(AdditionalModuleConfiguration));
            using (TextWriter writer = new StreamWriter(cfgPath))
            {
                xmlSerializer.Serialize(writer, this);
            }

            return 0;
        }
    }
    public class AdditionalModule: ObservableObject, ICloneable
    {
        /// <summary>
        /// Defaults mark a module as unset: code 0, empty strings, system type Unknown and three
        /// connector offset pairs of -1. Name is left null.
        /// </summary>
        public AdditionalModule()
        {
            ModuleCode = 0;
            ImagePath = "";
            APDDPath = "";
            // Three inner arrays of two values each, all -1.
            ConnectorOffset = new double[3][] { new double[2] { -1, -1 }, new double[2] { -1, -1 }, new double[2] { -1, -1 } };
            SystemType = APSystemType.Unknown;
            Type = "";
        }
        /// <summary>
        /// Name starts as the type text. It is replaced only when the APDD file parses into an
        /// object with a basic section that contains a variant whose module code equals
        /// module_code. If several variants match, the first one wins.
        /// </summary>
        public AdditionalModule(ushort module_code, string _type, string image_path, string apdd_path, double[][] connector_offset, APSystemType system_type)
        {
            ModuleCode = module_code;
            ImagePath = image_path;
            APDDPath = apdd_path;
            ConnectorOffset = connector_offset;
            SystemType = system_type;
            Type = _type;
            Name = _type;

            // Any failure while opening or parsing the file is swallowed, leaving Name equal to
            // the type. Examples are a missing path or a variant without identification data.
            try
            {
                Json_Handling.APDD_Handler APDD_Handler = new Json_Handling.APDD_Handler(false);

                using (FileStream fs = new FileStream(apdd_path, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        string s = sr.ReadToEnd();
                        string errors = "";
                        Json_Handling.APDD APDD = null;
                        // Text written into errors is not inspected; only whether APDD comes back
                        // non-null decides the next step.
                        APDD_Handler.ReadAPDDString(s, ref APDD, ref errors);

                        if(APDD != null && APDD.basic != null)
                        {
                            // Example: module_code 42, with variants coded 41 and 42, yields the
                            // second variant's name.
                            Json_Handling.APDD_Basic.VariantList variant = APDD.basic.Variants.VariantList.Where(v => v.VariantIdentification.ModuleCode == module_code).FirstOrDefault();
                            if (variant != null)
                            {
                                Name = variant.Name;
                            }
                        }

                    }
                }
            }
            catch(Exception ex)
            { 
            }
        }

        private ushort moduleCode;
        public ushort ModuleCode
        {
            get { return moduleCode; }
            set {
                moduleCode = value;
                OnPropertyChanged();
            }
        }

        private string type;
        public string Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
                OnPropertyChanged();
            }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set {
                name = value;
                OnPropertyChanged();
            }
        }

        private string imagePath;
        public string ImagePath
        {
            get { return imagePath; }
            set { 
                imagePath = value;
                OnPropertyChanged();
            }
        }

        private string aPDDPath;
        public string APDDPath
        {
            get { return aPDDPath; }
            set {
                aPDDPath = value;
                OnPropertyChanged();
            }
        }

        private double[][] connectorOffset;
        public double[][] ConnectorOffset
        {
            get { 
                return connectorOffset; 
            }
            set { 
                connectorOffset = value;
                OnPropertyChanged();
            }
        }

        private APSystemType systemType;
        public APSystemType SystemType
        {
            get { return systemType; }
            set {
                systemType = value;
                OnPropertyChanged();
            }
        }

        public object Clone()
        {
            // The clone goes through the full constructor, so it rereads the APDD file and
            // recomputes Name instead of copying it. The outer offset array and each inner pair
            // are copied.
            AdditionalModule cloned_model = new AdditionalModule(ModuleCode, Type, ImagePath, APDDPath, ConnectorOffset.Select(o => (double[])o?.Clone()).ToArray(), SystemType);
            return cloned_model;
        }
    }
}
