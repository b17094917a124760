namespace IODD_Parser.IODD1_1 {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.io-link.com/IODD/2010/10")]
    [System.Xml.Serialization.XmlRootAttribute("IODevice", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=false)]
    public partial class IODevice {
        
        private IODD_Common.DocumentInfoT documentInfoField;
        
        private ProfileBodyT profileBodyField;
        
        private CommNetworkProfileT commNetworkProfileField;
        
        private IODD_Common.ExternalTextCollectionT externalTextCollectionField;
        
        /// <remarks/>
        public IODD_Common.DocumentInfoT DocumentInfo {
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
        public IODD_Common.ExternalTextCollectionT ExternalTextCollection {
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public partial class DeviceIdentityT {
        
        private IODD_Common.TextRefT vendorTextField;
        
        private DeviceIdentityTVendorLogo vendorLogoField;
        
        private IODD_Common.TextRefT deviceNameField;
        
        private DeviceVariantCollectionT deviceVariantCollectionField;
        
        private ushort vendorIdField;
        
        private string vendorNameField;
        
        private uint deviceIdField;
        
        /// <remarks/>
        public IODD_Common.TextRefT VendorText {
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
        public IODD_Common.TextRefT DeviceName {
            get {
                return this.deviceNameField;
            }
            set {
                this.deviceNameField = value;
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
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.io-link.com/IODD/2010/10")]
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public partial class DeviceVariantT {
        
        private string deviceSymbolField;
        
        private string deviceIconField;
        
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public partial class DeviceFunctionT {
        
        private IODD_Common.DatatypeCollectionT datatypeCollectionField;
        
        private IODD_Common.VariableCollectionT variableCollectionField;
        
        private IODD_Common.ProcessDataCollectionT processDataCollectionField;
        
        private UserInterfaceT userInterfaceField;
        
        /// <remarks/>
        public IODD_Common.DatatypeCollectionT DatatypeCollection {
            get {
                return this.datatypeCollectionField;
            }
            set {
                this.datatypeCollectionField = value;
            }
        }
        
        /// <remarks/>
        public IODD_Common.VariableCollectionT VariableCollection {
            get {
                return this.variableCollectionField;
            }
            set {
                this.variableCollectionField = value;
            }
        }
        
        /// <remarks/>
        public IODD_Common.ProcessDataCollectionT ProcessDataCollection {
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public partial class UserInterfaceT {
        
        private IODD_Common.MenuCollectionT menuCollectionField;
        
        private MenuSetT observerRoleMenuSetField;
        
        private MenuSetT maintenanceRoleMenuSetField;
        
        private MenuSetT specialistRoleMenuSetField;
        
        /// <remarks/>
        public IODD_Common.MenuCollectionT MenuCollection {
            get {
                return this.menuCollectionField;
            }
            set {
                this.menuCollectionField = value;
            }
        }
        
        /// <remarks/>
        public MenuSetT ObserverRoleMenuSet {
            get {
                return this.observerRoleMenuSetField;
            }
            set {
                this.observerRoleMenuSetField = value;
            }
        }
        
        /// <remarks/>
        public MenuSetT MaintenanceRoleMenuSet {
            get {
                return this.maintenanceRoleMenuSetField;
            }
            set {
                this.maintenanceRoleMenuSetField = value;
            }
        }
        
        /// <remarks/>
        public MenuSetT SpecialistRoleMenuSet {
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IOLinkCommNetworkProfileT))]
    public abstract partial class CommNetworkProfileT {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public partial class IOLinkTransportLayersT {
        
        private IOLinkPhysicalLayerT physicalLayerField;
        
        /// <remarks/>
        public IOLinkPhysicalLayerT PhysicalLayer {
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public partial class IOLinkTestConfigT {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public partial class IOLinkTestConfig7T {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public partial class ProductRefT {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public partial class CableConnectionT : ConnectionT {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public partial class OtherConnectionT : ConnectionT {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="M12-5ConnectionT", Namespace="http://www.io-link.com/IODD/2010/10")]
    public partial class M125ConnectionT : ConnectionT {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="M12-4ConnectionT", Namespace="http://www.io-link.com/IODD/2010/10")]
    public partial class M124ConnectionT : ConnectionT {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public partial class M8ConnectionT : ConnectionT {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public partial class M5ConnectionT : ConnectionT {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public partial class WireAnyT : WireT {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public partial class Wire4T : WireT {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public partial class Wire3T : WireT {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public partial class Wire1T : WireT {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public enum WireColorT {
        
        /// <remarks/>
        BK,
        
        /// <remarks/>
        BN,
        
        /// <remarks/>
        RD,
        
        /// <remarks/>
        OG,
        
        /// <remarks/>
        YE,
        
        /// <remarks/>
        GN,
        
        /// <remarks/>
        BU,
        
        /// <remarks/>
        VT,
        
        /// <remarks/>
        GY,
        
        /// <remarks/>
        WH,
        
        /// <remarks/>
        PK,
        
        /// <remarks/>
        GD,
        
        /// <remarks/>
        TQ,
        
        /// <remarks/>
        SR,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public enum WireFunctionT {
        
        /// <remarks/>
        NC,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("L+")]
        L,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("L-")]
        L1,
        
        /// <remarks/>
        P24,
        
        /// <remarks/>
        N24,
        
        /// <remarks/>
        Other,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("C/Q")]
        CQ,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public enum IOLinkPhysicalLayerTBitrate {
        
        /// <remarks/>
        COM1,
        
        /// <remarks/>
        COM2,
        
        /// <remarks/>
        COM3,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    public enum IOLinkCommNetworkProfileTCompatibleWith {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("V1.0")]
        V10,
    }
}
