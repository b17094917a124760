namespace IODD_Parser.IODD1_0_1 {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.io-link.com/IODD/2009/11")]
    [System.Xml.Serialization.XmlRootAttribute("IODevice", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=false)]
    public partial class IODevice {
        
        private IODD_Common_101.DocumentInfoT documentInfoField;
        
        private ProfileBodyT profileBodyField;
        
        private CommNetworkProfileT commNetworkProfileField;
        
        private IODD_Common_101.ExternalTextCollectionT externalTextCollectionField;
        
        /// <remarks/>
        public IODD_Common_101.DocumentInfoT DocumentInfo {
            get {
                return this.documentInfoField;
            }
            set {
                this.documentInfoField = value;
            }
        }
        
        /// <remarks/>
        public ProfileBodyT ProfileBody {
            get {
                return this.profileBodyField;
            }
            set {
                this.profileBodyField = value;
            }
        }
        
        /// <remarks/>
        public CommNetworkProfileT CommNetworkProfile {
            get {
                return this.commNetworkProfileField;
            }
            set {
                this.commNetworkProfileField = value;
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
    public partial class ProfileBodyT {
        
        private DeviceIdentityT deviceIdentityField;
        
        private DeviceFunctionT deviceFunctionField;
        
        /// <remarks/>
        public DeviceIdentityT DeviceIdentity {
            get {
                return this.deviceIdentityField;
            }
            set {
                this.deviceIdentityField = value;
            }
        }
        
        /// <remarks/>
        public DeviceFunctionT DeviceFunction {
            get {
                return this.deviceFunctionField;
            }
            set {
                this.deviceFunctionField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11")]
    public partial class DeviceIdentityT {
        
        private IODD_Common_101.TextRefT vendorTextField;
        
        private DeviceIdentityTVendorLogo vendorLogoField;
        
        private DeviceVariantCollectionT deviceVariantCollectionField;
        
        private ushort vendorIdField;
        
        private string vendorNameField;
        
        private uint deviceIdField;
        
        /// <remarks/>
        public IODD_Common_101.TextRefT VendorText {
            get {
                return this.vendorTextField;
            }
            set {
                this.vendorTextField = value;
            }
        }
        
        /// <remarks/>
        public DeviceIdentityTVendorLogo VendorLogo {
            get {
                return this.vendorLogoField;
            }
            set {
                this.vendorLogoField = value;
            }
        }
        
        /// <remarks/>
        public DeviceVariantCollectionT DeviceVariantCollection {
            get {
                return this.deviceVariantCollectionField;
            }
            set {
                this.deviceVariantCollectionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ushort vendorId {
            get {
                return this.vendorIdField;
            }
            set {
                this.vendorIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string vendorName {
            get {
                return this.vendorNameField;
            }
            set {
                this.vendorNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public uint deviceId {
            get {
                return this.deviceIdField;
            }
            set {
                this.deviceIdField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.io-link.com/IODD/2009/11")]
    public partial class DeviceIdentityTVendorLogo {
        
        private string nameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11")]
    public partial class DeviceVariantCollectionT {
        
        private DeviceVariantT[] deviceVariantField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DeviceVariant")]
        public DeviceVariantT[] DeviceVariant {
            get {
                return this.deviceVariantField;
            }
            set {
                this.deviceVariantField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11")]
    public partial class DeviceVariantT {
        
        private string productIdField;
        
        private string deviceSymbolField;
        
        private string deviceIconField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string productId {
            get {
                return this.productIdField;
            }
            set {
                this.productIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string deviceSymbol {
            get {
                return this.deviceSymbolField;
            }
            set {
                this.deviceSymbolField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string deviceIcon {
            get {
                return this.deviceIconField;
            }
            set {
                this.deviceIconField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11")]
    public partial class DeviceFunctionT {
        
        private IODD_Common_101.DatatypeCollectionT datatypeCollectionField;
        
        private IODD_Common_101.VariableCollectionT variableCollectionField;
        
        private IODD_Common_101.ProcessDataCollectionT processDataCollectionField;
        
        private UserInterfaceT userInterfaceField;
        
        /// <remarks/>
        public IODD_Common_101.DatatypeCollectionT DatatypeCollection {
            get {
                return this.datatypeCollectionField;
            }
            set {
                this.datatypeCollectionField = value;
            }
        }
        
        /// <remarks/>
        public IODD_Common_101.VariableCollectionT VariableCollection {
            get {
                return this.variableCollectionField;
            }
            set {
                this.variableCollectionField = value;
            }
        }
        
        /// <remarks/>
        public IODD_Common_101.ProcessDataCollectionT ProcessDataCollection {
            get {
                return this.processDataCollectionField;
            }
            set {
                this.processDataCollectionField = value;
            }
        }
        
        /// <remarks/>
        public UserInterfaceT UserInterface {
            get {
                return this.userInterfaceField;
            }
            set {
                this.userInterfaceField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11")]
    public partial class UserInterfaceT {
        
        private IODD_Common_101.MenuCollectionT menuCollectionField;
        
        private IODD_Common_101.MenuSetT observerRoleMenuSetField;
        
        private IODD_Common_101.MenuSetT maintenanceRoleMenuSetField;
        
        private IODD_Common_101.MenuSetT specialistRoleMenuSetField;
        
        /// <remarks/>
        public IODD_Common_101.MenuCollectionT MenuCollection {
            get {
                return this.menuCollectionField;
            }
            set {
                this.menuCollectionField = value;
            }
        }
        
        /// <remarks/>
        public IODD_Common_101.MenuSetT ObserverRoleMenuSet {
            get {
                return this.observerRoleMenuSetField;
            }
            set {
                this.observerRoleMenuSetField = value;
            }
        }
        
        /// <remarks/>
        public IODD_Common_101.MenuSetT MaintenanceRoleMenuSet {
            get {
                return this.maintenanceRoleMenuSetField;
            }
            set {
                this.maintenanceRoleMenuSetField = value;
            }
        }
        
        /// <remarks/>
        public IODD_Common_101.MenuSetT SpecialistRoleMenuSet {
            get {
                return this.specialistRoleMenuSetField;
            }
            set {
                this.specialistRoleMenuSetField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IOLinkCommNetworkProfileT))]
    public abstract partial class CommNetworkProfileT {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11")]
    public partial class IOLinkCommNetworkProfileT : CommNetworkProfileT {
        
        private IOLinkTransportLayersT transportLayersField;
        
        private string iolinkRevisionField;
        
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
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string iolinkRevision {
            get {
                return this.iolinkRevisionField;
            }
            set {
                this.iolinkRevisionField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11")]
    public partial class IOLinkTransportLayersT {
        
        private IOLinkInterfaceT physicalLayerField;
        
        /// <remarks/>
        public IOLinkInterfaceT PhysicalLayer {
            get {
                return this.physicalLayerField;
            }
            set {
                this.physicalLayerField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11")]
    public partial class IOLinkInterfaceT {
        
        private IOLinkInterfaceTBaudrate baudrateField;
        
        private uint minCycleTimeField;
        
        private bool sioSupportedField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public IOLinkInterfaceTBaudrate baudrate {
            get {
                return this.baudrateField;
            }
            set {
                this.baudrateField = value;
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
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11")]
    public enum IOLinkInterfaceTBaudrate {
        
        /// <remarks/>
        COM1,
        
        /// <remarks/>
        COM2,
        
        /// <remarks/>
        COM3,
    }
}
