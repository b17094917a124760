namespace IODD_Parser.IODD1_1 {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CableConnectionT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OtherConnectionT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(M125ConnectionT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(M124ConnectionT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(M8ConnectionT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(M5ConnectionT))]
    public abstract partial class ConnectionT {
        
        private ProductRefT[] productRefField;
        
        private IODD_Common.TextRefT descriptionField;
        
        private WireT wire1Field;
        
        private WireT wire2Field;
        
        private WireT wire3Field;
        
        private WireT wire4Field;
        
        private WireT wire5Field;
        
        private WireT wire6Field;
        
        private WireT wire7Field;
        
        private WireT wire8Field;
        
        private WireT wire9Field;
        
        private string connectionSymbolField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ProductRef")]
        public ProductRefT[] ProductRef {
            get {
                return this.productRefField;
            }
            set {
                this.productRefField = value;
            }
        }

        /// <remarks/>
        public IODD_Common.TextRefT Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }

        /// <remarks/>
        public WireT Wire1 {
            get {
                return this.wire1Field;
            }
            set {
                this.wire1Field = value;
            }
        }
        
        /// <remarks/>
        public WireT Wire2 {
            get {
                return this.wire2Field;
            }
            set {
                this.wire2Field = value;
            }
        }
        
        /// <remarks/>
        public WireT Wire3 {
            get {
                return this.wire3Field;
            }
            set {
                this.wire3Field = value;
            }
        }
        
        /// <remarks/>
        public WireT Wire4 {
            get {
                return this.wire4Field;
            }
            set {
                this.wire4Field = value;
            }
        }
        
        /// <remarks/>
        public WireT Wire5 {
            get {
                return this.wire5Field;
            }
            set {
                this.wire5Field = value;
            }
        }
        
        /// <remarks/>
        public WireT Wire6 {
            get {
                return this.wire6Field;
            }
            set {
                this.wire6Field = value;
            }
        }
        
        /// <remarks/>
        public WireT Wire7 {
            get {
                return this.wire7Field;
            }
            set {
                this.wire7Field = value;
            }
        }
        
        /// <remarks/>
        public WireT Wire8 {
            get {
                return this.wire8Field;
            }
            set {
                this.wire8Field = value;
            }
        }
        
        /// <remarks/>
        public WireT Wire9 {
            get {
                return this.wire9Field;
            }
            set {
                this.wire9Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string connectionSymbol {
            get {
                return this.connectionSymbolField;
            }
            set {
                this.connectionSymbolField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(WireAnyT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Wire4T))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Wire3T))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Wire1T))]
    public partial class WireT {
        
        private IODD_Common.TextRefT nameField;
        
        private WireColorT colorField;
        
        private bool colorFieldSpecified;
        
        private WireFunctionT functionField;
        
        private bool functionFieldSpecified;

        /// <remarks/>
        public IODD_Common.TextRefT Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public WireColorT color {
            get {
                return this.colorField;
            }
            set {
                this.colorField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool colorSpecified {
            get {
                return this.colorFieldSpecified;
            }
            set {
                this.colorFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public WireFunctionT function {
            get {
                return this.functionField;
            }
            set {
                this.functionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool functionSpecified {
            get {
                return this.functionFieldSpecified;
            }
            set {
                this.functionFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public partial class IOLinkTestT {
        
        private IOLinkTestConfigT config1Field;
        
        private IOLinkTestConfigT config2Field;
        
        private IOLinkTestConfigT config3Field;
        
        private IOLinkTestConfig7T config7Field;

        /// <remarks/>
        public IOLinkTestConfigT Config1 {
            get {
                return this.config1Field;
            }
            set {
                this.config1Field = value;
            }
        }
        
        /// <remarks/>
        public IOLinkTestConfigT Config2 {
            get {
                return this.config2Field;
            }
            set {
                this.config2Field = value;
            }
        }
        
        /// <remarks/>
        public IOLinkTestConfigT Config3 {
            get {
                return this.config3Field;
            }
            set {
                this.config3Field = value;
            }
        }
        
        /// <remarks/>
        public IOLinkTestConfig7T Config7 {
            get {
                return this.config7Field;
            }
            set {
                this.config7Field = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public partial class IOLinkWirelessPhysicalLayerT {
        
        private ConnectionT[] connectionField;
        
        private uint minCycleTimeField;
        
        private string maxTxPowerField;
        
        private bool doubleSlotField;
        
        private bool isABridgeField;
        
        private bool isLowPowerDeviceField;

        public IOLinkWirelessPhysicalLayerT() {
            this.isABridgeField = false;
            this.isLowPowerDeviceField = false;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Connection")]
        public ConnectionT[] Connection {
            get {
                return this.connectionField;
            }
            set {
                this.connectionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public uint minCycleTime {
            get {
                return this.minCycleTimeField;
            }
            set {
                this.minCycleTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string maxTxPower {
            get {
                return this.maxTxPowerField;
            }
            set {
                this.maxTxPowerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool doubleSlot {
            get {
                return this.doubleSlotField;
            }
            set {
                this.doubleSlotField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool isABridge {
            get {
                return this.isABridgeField;
            }
            set {
                this.isABridgeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool isLowPowerDevice {
            get {
                return this.isLowPowerDeviceField;
            }
            set {
                this.isLowPowerDeviceField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public partial class IOLinkPhysicalLayerT {
        
        private ConnectionT[] connectionField;
        
        private IOLinkPhysicalLayerTBitrate bitrateField;
        
        private uint minCycleTimeField;
        
        private bool sioSupportedField;
        
        private byte mSequenceCapabilityField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Connection")]
        public ConnectionT[] Connection {
            get {
                return this.connectionField;
            }
            set {
                this.connectionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public IOLinkPhysicalLayerTBitrate bitrate {
            get {
                return this.bitrateField;
            }
            set {
                this.bitrateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public uint minCycleTime {
            get {
                return this.minCycleTimeField;
            }
            set {
                this.minCycleTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool sioSupported {
            get {
                return this.sioSupportedField;
            }
            set {
                this.sioSupportedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte mSequenceCapability {
            get {
                return this.mSequenceCapabilityField;
            }
            set {
                this.mSequenceCapabilityField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public partial class IOLinkCommNetworkProfileT : CommNetworkProfileT {
        
        private IOLinkTransportLayersT transportLayersField;
        
        private IOLinkTestT testField;
        
        private string iolinkRevisionField;
        
        private IOLinkCommNetworkProfileTCompatibleWith compatibleWithField;
        
        private bool compatibleWithFieldSpecified;

        public IOLinkCommNetworkProfileT() {
            this.iolinkRevisionField = "V1.1";
        }

        
        /// <remarks/>
        public IOLinkTransportLayersT TransportLayers {
            get {
                return this.transportLayersField;
            }
            set {
                this.transportLayersField = value;
            }
        }

        /// <remarks/>
        public IOLinkTestT Test {
            get {
                return this.testField;
            }
            set {
                this.testField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string iolinkRevision {
            get {
                return this.iolinkRevisionField;
            }
            set {
                this.iolinkRevisionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public IOLinkCommNetworkProfileTCompatibleWith compatibleWith {
            get {
                return this.compatibleWithField;
            }
            set {
                this.compatibleWithField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool compatibleWithSpecified {
            get {
                return this.compatibleWithFieldSpecified;
            }
            set {
                this.compatibleWithFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public partial class MenuSetT {
        
        private IODD_Common.UIMenuRefSimpleT identificationMenuField;
        
        private IODD_Common.UIMenuRefSimpleT parameterMenuField;
        
        private IODD_Common.UIMenuRefSimpleT observationMenuField;
        
        private IODD_Common.UIMenuRefSimpleT diagnosisMenuField;

        /// <remarks/>
        public IODD_Common.UIMenuRefSimpleT IdentificationMenu {
            get {
                return this.identificationMenuField;
            }
            set {
                this.identificationMenuField = value;
            }
        }
        
        /// <remarks/>
        public IODD_Common.UIMenuRefSimpleT ParameterMenu {
            get {
                return this.parameterMenuField;
            }
            set {
                this.parameterMenuField = value;
            }
        }
        
        /// <remarks/>
        public IODD_Common.UIMenuRefSimpleT ObservationMenu {
            get {
                return this.observationMenuField;
            }
            set {
                this.observationMenuField = value;
            }
        }
        
        /// <remarks/>
        public IODD_Common.UIMenuRefSimpleT DiagnosisMenu {
            get {
                return this.diagnosisMenuField;
            }
            set {
                this.diagnosisMenuField = value;
            }
        }
    }
}
