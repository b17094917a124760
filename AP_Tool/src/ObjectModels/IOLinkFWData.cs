namespace AP_Tool.ObjectModels {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.io-link.com/iolfw/2016")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/iolfw/2016", IsNullable=false)]
    public partial class IOLinkFWData {
        
        private DocumentInfoT documentInfoField;
        
        private MetaInfoT metaInfoField;
        
        private BlobT blobField;
        
        private uint crcField;
        
        public DocumentInfoT DocumentInfo {
            get {
                return this.documentInfoField;
            }
            set {
                this.documentInfoField = value;
            }
        }
        
        public MetaInfoT MetaInfo {
            get {
                return this.metaInfoField;
            }
            set {
                this.metaInfoField = value;
            }
        }
        
        public BlobT Blob {
            get {
                return this.blobField;
            }
            set {
                this.blobField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public uint crc {
            get {
                return this.crcField;
            }
            set {
                this.crcField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/iolfw/2016")]
    public partial class DocumentInfoT {
        
        private string versionField;
        
        private System.DateTime releaseDateField;
        
        private string copyrightField;
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="date")]
        public System.DateTime releaseDate {
            get {
                return this.releaseDateField;
            }
            set {
                this.releaseDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string copyright {
            get {
                return this.copyrightField;
            }
            set {
                this.copyrightField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/iolfw/2016")]
    public partial class BlobT {
        
        private string fileNameField;
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string fileName {
            get {
                return this.fileNameField;
            }
            set {
                this.fileNameField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/iolfw/2016")]
    public partial class ResourceT {
        
        private string idField;
        
        private string fileNameField;
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string fileName {
            get {
                return this.fileNameField;
            }
            set {
                this.fileNameField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/iolfw/2016")]
    public partial class HardwareIdKeyT {
        
        private string idPatternField;
        
        private string productNameField;
        
        private string productIdField;
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string idPattern {
            get {
                return this.idPatternField;
            }
            set {
                this.idPatternField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string productName {
            get {
                return this.productNameField;
            }
            set {
                this.productNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string productId {
            get {
                return this.productIdField;
            }
            set {
                this.productIdField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/iolfw/2016")]
    public partial class DescriptionT {
        
        private string langField;
        
        private string descriptionField;
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="language")]
        public string lang {
            get {
                return this.langField;
            }
            set {
                this.langField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/iolfw/2016")]
    public partial class MetaInfoT {
        
        private DescriptionT[] fWDescriptionCollectionField;
        
        private HardwareIdKeyT[] hardwareIdKeyCollectionField;
        
        private ResourceT[] additionalResourceCollectionField;
        
        private DescriptionT[] infoMessageCollectionField;
        
        private ushort vendorIdField;
        
        private string vendorNameField;
        
        private string fwRevisionField;
        
        private bool fwPasswordRequiredField;
        
        private ushort fwActivationRetryCountField;
        
        public MetaInfoT() {
            this.fwPasswordRequiredField = false;
            this.fwActivationRetryCountField = ((ushort)(3));
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("FWDescription", IsNullable=false)]
        public DescriptionT[] FWDescriptionCollection {
            get {
                return this.fWDescriptionCollectionField;
            }
            set {
                this.fWDescriptionCollectionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("HardwareIdKey", IsNullable=false)]
        public HardwareIdKeyT[] HardwareIdKeyCollection {
            get {
                return this.hardwareIdKeyCollectionField;
            }
            set {
                this.hardwareIdKeyCollectionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Resource", IsNullable=false)]
        public ResourceT[] AdditionalResourceCollection {
            get {
                return this.additionalResourceCollectionField;
            }
            set {
                this.additionalResourceCollectionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("InfoMessage", IsNullable=false)]
        public DescriptionT[] InfoMessageCollection {
            get {
                return this.infoMessageCollectionField;
            }
            set {
                this.infoMessageCollectionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public ushort vendorId {
            get {
                return this.vendorIdField;
            }
            set {
                this.vendorIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string vendorName {
            get {
                return this.vendorNameField;
            }
            set {
                this.vendorNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string fwRevision {
            get {
                return this.fwRevisionField;
            }
            set {
                this.fwRevisionField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public bool fwPasswordRequired {
            get {
                return this.fwPasswordRequiredField;
            }
            set {
                this.fwPasswordRequiredField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(typeof(ushort), "3")]
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public ushort fwActivationRetryCount {
            get {
                return this.fwActivationRetryCountField;
            }
            set {
                this.fwActivationRetryCountField = value;
            }
        }
    }
}
