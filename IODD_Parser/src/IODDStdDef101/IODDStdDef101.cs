namespace IODD_Parser.IODDStdDef101 {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11")]
    [System.Xml.Serialization.XmlRootAttribute("IODDStandardDefinitions", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=false)]
    public partial class IODDStandardDefinitionsT {
        
        private IODD_Common_101.IODDStandardVariableCollectionT variableCollectionField;
        
        private IODD_Common_101.ExternalTextCollectionT externalTextCollectionField;
        
        /// <remarks/>
        public IODD_Common_101.IODDStandardVariableCollectionT VariableCollection {
            get {
                return this.variableCollectionField;
            }
            set {
                this.variableCollectionField = value;
            }
        }
        
        /// <remarks/>
        public IODD_Common_101.ExternalTextCollectionT ExternalTextCollection {
            get {
                return this.externalTextCollectionField;
            }
            set {
                this.externalTextCollectionField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11")]
    [System.Xml.Serialization.XmlRootAttribute("IODDStandardUnitDefinitions", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=false)]
    public partial class IODDStandardUnitDefinitionsT {
        
        private UnitCollectionT unitCollectionField;
        
        /// <remarks/>
        public UnitCollectionT UnitCollection {
            get {
                return this.unitCollectionField;
            }
            set {
                this.unitCollectionField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11")]
    public partial class UnitCollectionT {
        
        private UnitCollectionTUnit[] unitField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Unit")]
        public UnitCollectionTUnit[] Unit {
            get {
                return this.unitField;
            }
            set {
                this.unitField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.io-link.com/IODD/2009/11")]
    public partial class UnitCollectionTUnit {
        
        private string codeField;
        
        private string abbrField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string abbr {
            get {
                return this.abbrField;
            }
            set {
                this.abbrField = value;
            }
        }
    }
}
