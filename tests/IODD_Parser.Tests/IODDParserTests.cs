/*
 * Tests the IODD parser against two sample device description files, one for IODD 1.1 and one for
 * 1.0.1, and against the standard definition and unit tables it provides. The model does not hold
 * texts, menus or datatypes inline. Items point to each other by id, so most tests follow a
 * reference by hand: a textId into ExternalTextCollection.PrimaryLanguage, a menuId into
 * MenuCollection, or a datatypeId into DatatypeCollection. The 1.1 tests share Parse11. Other
 * tests cover the byte-array overloads, the failure cases, and the standard definitions, which the
 * parser hands back as the same instance on every call.
 */
using IODD_Parser.IODD_Common;
using IODD_Parser.IODD1_1;

namespace IODD_Parser.Tests;

public class IODDParserTests
{
    /// <summary>
    /// Relative paths, so they resolve against the working directory of the test run; the 1.1 and
    /// 1.0.1 files are told apart in later asserts by deviceId 4660 versus 4661.
    /// </summary>
    private const string Iodd11 = "Data/Sensor-IODD1.1.xml";
    private const string Iodd101 = "Data/Sensor-IODD1.0.1.xml";

    /// <summary>
    /// Parses Iodd11 through the path overload and returns the out device; any exception from the
    /// parser propagates and fails the calling test.
    /// </summary>
    private static IODevice Parse11()
    {
        IODD_Parser.Parse_IODD(Iodd11, out IODevice device);
        return device;
    }

    [Fact]
    public void Parse_IODD_Iodd11File_ReadsDeviceIdentity()
    {
        IODevice device = Parse11();

        var identity = device.ProfileBody.DeviceIdentity;
        Assert.Equal(888, identity.vendorId);
        Assert.Equal("Test Vendor", identity.vendorName);
        Assert.Equal(4660u, identity.deviceId);
        // The device name is stored only as a textId, so it is looked up among the primary
        // language's Items; Single fails if no text or more than one text carries that id.
        Assert.Equal("Test Sensor", device.ExternalTextCollection.PrimaryLanguage.Items.Single(t => t.id == identity.DeviceName.textId).value);
        Assert.Equal("V1.2.3", device.DocumentInfo.version);
        // releaseDate is compared with midnight of that day, so the file must give a plain date
        // with no time part.
        Assert.Equal(new DateTime(2024, 5, 6), device.DocumentInfo.releaseDate);
        Assert.Equal("test-logo.png", identity.VendorLogo.name);
        Assert.Equal("test-ts-icon.png", identity.DeviceVariantCollection.DeviceVariant[0].deviceIcon);
        // CommNetworkProfile is typed as a base class; Assert.IsType checks the exact runtime type
        // and returns the cast object for the nested asserts.
        var profile = Assert.IsType<IOLinkCommNetworkProfileT>(device.CommNetworkProfile);
        Assert.Equal("V1.1", profile.iolinkRevision);
        Assert.Equal(IOLinkPhysicalLayerTBitrate.COM2, profile.TransportLayers.PhysicalLayer.bitrate);
        Assert.Equal(17, profile.TransportLayers.PhysicalLayer.mSequenceCapability);
        // Single also asserts that the physical layer lists exactly one connection.
        var connection = Assert.IsType<M124ConnectionT>(profile.TransportLayers.PhysicalLayer.Connection.Single());
        Assert.Equal("test-ts-con-pic.png", connection.connectionSymbol);
    }

    [Fact]
    public void Parse_IODD_Iodd11File_ReadsVariablesWithTheirDatatypes()
    {
        var variables = Parse11().ProfileBody.DeviceFunction.VariableCollection;

        var variable = variables.Variable.Single();
        // One tuple compares five fields at once; the casts give each expected element the type of
        // the field it is compared with.
        Assert.Equal(("V_Mode", (ushort)64, AccessRightsT.rw, "1", "TI_Mode"), (variable.id, variable.index, variable.accessRights, variable.defaultValue, variable.Name.textId));
        var datatype = Assert.IsType<UIntegerT>(variable.Item);
        Assert.Equal(8, datatype.bitLength);
        // Items mixes single values and ranges in document order: index 0 must be the single value
        // 1 and index 1 a range.
        Assert.Equal(1ul, Assert.IsType<UIntegerValueT>(datatype.Items[0]).value);
        Assert.IsType<UIntegerValueRangeT>(datatype.Items[1]);
        // Standard variables are only referenced here, and the reference's items restrict them;
        // the value "130" stays a string in this model.
        var systemCommand = variables.StdVariableRef.Single(v => v.id == "V_SystemCommand");
        Assert.Equal("130", Assert.IsType<StdSingleValueRefT>(systemCommand.Items.Single()).value);
        // The product name arrives as the defaultValue of its standard variable reference and
        // matches the device name text checked in the identity test.
        Assert.Equal("Test Sensor", variables.StdVariableRef.Single(v => v.id == "V_ProductName").defaultValue);
    }

    [Fact]
    public void Parse_IODD_Iodd11File_ReadsRoleMenusAndTheirItems()
    {
        var ui = Parse11().ProfileBody.DeviceFunction.UserInterface;

        Assert.Equal("M_Ident", ui.SpecialistRoleMenuSet.IdentificationMenu.menuId);
        // A role menu set may leave out a menu; the missing entry reads as null rather than as an
        // empty object.
        Assert.Null(ui.ObserverRoleMenuSet.ParameterMenu);
        // Follows the observer's identification menuId into the menu collection to reach the menu
        // definition itself.
        var menu = ui.MenuCollection.Menu.Single(m => m.id == ui.ObserverRoleMenuSet.IdentificationMenu.menuId);
        Assert.Equal("TI_Menu_Ident", menu.Name.textId);
        Assert.Null(Assert.IsType<UIVariableRefT>(menu.Items[0]).Button);
        // The first item is a plain variable reference with no Button. The second carries a Button
        // whose buttonValue is "130", the same value as the system command restriction.
        Assert.Equal("130", Assert.IsType<UIVariableRefT>(menu.Items[1]).Button.buttonValue);
        var menuRef = Assert.IsType<UIMenuRefT>(menu.Items[2]);
        // The menu reference carries a condition on V_Mode having value 1. subindexSpecified false
        // means the condition names no subindex.
        Assert.Equal(("M_Param", "V_Mode", (byte)1, false), (menuRef.menuId, menuRef.Condition.variableId, menuRef.Condition.value, menuRef.Condition.subindexSpecified));
        // Follows menuRef into M_Param, which must hold exactly one item.
        var restricted = Assert.IsType<UIVariableRefT>(ui.MenuCollection.Menu.Single(m => m.id == menuRef.menuId).Items.Single());
        // unitCode "1001" is the code that the unit definitions test resolves to "°C".
        Assert.Equal(("1001", AccessRightsT.wo), (restricted.unitCode, restricted.accessRightRestriction));
    }

    [Fact]
    public void Parse_IODD_Iodd11File_ReadsProcessDataThroughTheDatatypeCollection()
    {
        var function = Parse11().ProfileBody.DeviceFunction;

        var processDataIn = function.ProcessDataCollection.ProcessData.Single().ProcessDataIn;
        Assert.Equal(("PD_In", (ushort)16, "TI_PdIn"), (processDataIn.id, processDataIn.bitLength, processDataIn.Name.textId));
        // Process data does not carry its type inline; Item is a DatatypeRefT whose id is resolved
        // through DatatypeCollection on the next line.
        var datatypeId = Assert.IsType<DatatypeRefT>(processDataIn.Item).datatypeId;
        var record = Assert.IsType<RecordT>(function.DatatypeCollection.Datatype.Single(d => d.id == datatypeId));
        Assert.Equal((ushort)16, record.bitLength);
        Assert.False(record.subindexAccessSupported);
        // The record's 16 bits are split into a 15-bit integer starting at bit offset 1 and a
        // boolean at subindex 2; the boolean's offset is not checked.
        Assert.Equal(15, Assert.IsType<IntegerT>(record.RecordItem[0].Item).bitLength);
        Assert.Equal((ushort)1, record.RecordItem[0].bitOffset);
        Assert.IsType<BooleanT>(record.RecordItem[1].Item);
        Assert.Equal(("TI_Switch", (byte)2), (record.RecordItem[1].Name.textId, record.RecordItem[1].subindex));
    }

    [Fact]
    public void Parse_IODD_101_Iodd101File_ReadsIdentityVariableMenuAndProcessData()
    {
        // The 1.0.1 model lives in separate namespaces, IODD1_0_1 and IODD_Common_101. Its texts
        // sit in Text rather than Items, and its physical layer has baudrate where 1.1 has
        // bitrate.
        IODD_Parser.Parse_IODD_101(Iodd101, out IODD1_0_1.IODevice device);

        var identity = device.ProfileBody.DeviceIdentity;
        // vendorId is cast to int so that all three tuple elements line up with the expected
        // literals.
        Assert.Equal((888, "Test Vendor", 4661u), ((int)identity.vendorId, identity.vendorName, identity.deviceId));
        Assert.Equal("TS-0", identity.DeviceVariantCollection.DeviceVariant.Single().productId);
        Assert.Equal("Sensors for tests", device.ExternalTextCollection.PrimaryLanguage.Text.Single(t => t.id == identity.VendorText.textId).value);
        var profile = Assert.IsType<IODD1_0_1.IOLinkCommNetworkProfileT>(device.CommNetworkProfile);
        Assert.Equal(IODD1_0_1.IOLinkInterfaceTBaudrate.COM3, profile.TransportLayers.PhysicalLayer.baudrate);
        var function = device.ProfileBody.DeviceFunction;
        var variable = function.VariableCollection.Variable.Single();
        Assert.Equal(("V_Limit", IODD_Common_101.AccessRightsT.ro, "-5"), (variable.id, variable.accessRights, variable.defaultValue));
        Assert.Equal(16, Assert.IsType<IODD_Common_101.IntegerT>(variable.Item).bitLength);
        var menu = function.UserInterface.MenuCollection.Menu.Single(m => m.id == function.UserInterface.ObserverRoleMenuSet.IdentificationMenu.menuId);
        Assert.Equal("1342", Assert.IsType<IODD_Common_101.UIVariableRefT>(menu.Items[0]).unitCode);
        // In 1.0.1 the buttonValue is a field of the variable reference itself, not of a nested
        // Button.
        Assert.Equal("130", Assert.IsType<IODD_Common_101.UIVariableRefT>(menu.Items[1]).buttonValue);
        var processDataIn = function.ProcessDataCollection.ProcessData.Single().ProcessDataIn;
        Assert.Equal((ushort)8, processDataIn.bitLength);
        Assert.IsType<IODD_Common_101.UIntegerT>(processDataIn.Item);
    }

    [Fact]
    public void Parse_IODD_Bytes_ReadTheSameContentAsTheFile()
    {
        // The byte-array overloads get the raw file contents. Matching device ids show they
        // produce the same model as the path overloads.
        IODD_Parser.Parse_IODD(File.ReadAllBytes(Iodd11), out IODevice device);
        IODD_Parser.Parse_IODD_101(File.ReadAllBytes(Iodd101), out IODD1_0_1.IODevice device101);

        Assert.Equal(4660u, device.ProfileBody.DeviceIdentity.deviceId);
        Assert.Equal(4661u, device101.ProfileBody.DeviceIdentity.deviceId);
    }

    [Theory]
    [InlineData("Data/NotAnIodd.xml")]
    [InlineData(Iodd101)]
    public void Parse_IODD_FileThatIsNoIodd11_ThrowsAndLeavesTheDeviceNull(string path)
    {
        // The device is set to a new instance first, so the later Assert.Null proves the parser
        // itself wrote null to the out parameter before throwing.
        IODevice device = new IODevice();

        // A valid 1.0.1 file is rejected by the 1.1 parser just like a non-IODD file, both with
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => IODD_Parser.Parse_IODD(path, out device));
        Assert.Null(device);
    }

    [Fact]
    public void Parse_IODD_101_FileThatIsNoIodd_Throws()
    {
        Assert.Throws<InvalidOperationException>(() => IODD_Parser.Parse_IODD_101("Data/NotAnIodd.xml", out _));
        // A missing path surfaces as a plain FileNotFoundException, not wrapped in the parser's
        // InvalidOperationException.
        Assert.Throws<FileNotFoundException>(() => IODD_Parser.Parse_IODD_101("Data/Missing.xml", out _));
    }

    [Fact]
    public void GetIODDStandardDefinitions_BothVersions_LookUpSystemCommand()
    {
        var definitions = IODD_Parser.GetIODDStandardDefinitions();
        var definitions101 = IODD_Parser.GetIODDStandardDefinitions101();

        var variable = definitions.VariableCollection.Variable.Single(v => v.id == "V_SystemCommand");
        // The standard system command is defined with index 2, write-only access, and a name
        // resolved through the definitions' own text collection.
        Assert.Equal(("System Command", (ushort)2, AccessRightsT.wo), (definitions.ExternalTextCollection.PrimaryLanguage.Items.Single(t => t.id == variable.Name.textId).value, variable.index, variable.accessRights));
        Assert.Contains(Assert.IsType<UIntegerT>(variable.Item).Items, v => ((UIntegerValueT)v).value == 130);
        var variable101 = definitions101.VariableCollection.Variable.Single(v => v.id == "V_SystemCommand");
        Assert.Equal(("System Command", (ushort)2), (definitions101.ExternalTextCollection.PrimaryLanguage.Text.Single(t => t.id == variable101.Name.textId).value, variable101.index));
        // Repeated calls must return the very same object, so the definitions are parsed once and
        // then reused.
        Assert.Same(definitions, IODD_Parser.GetIODDStandardDefinitions());
        Assert.Same(definitions101, IODD_Parser.GetIODDStandardDefinitions101());
    }

    [Fact]
    public void GetIODDStandardDefinitions_ResolveEveryStandardVariableTheDeviceReferences()
    {
        var definitions = IODD_Parser.GetIODDStandardDefinitions();

        // Every standard variable the sample device references must have a definition; a device
        // with no references would pass without checking anything.
        foreach (var reference in Parse11().ProfileBody.DeviceFunction.VariableCollection.StdVariableRef)
            Assert.Contains(definitions.VariableCollection.Variable, v => v.id == reference.id);
        var locks = definitions.VariableCollection.Variable.Single(v => v.id == "V_DeviceAccessLocks");
        var record = Assert.IsType<RecordT>(locks.Item);
        Assert.Equal(((ushort)12, AccessRightsT.rw, (ushort)16), (locks.index, locks.accessRights, record.bitLength));
        Assert.All(record.RecordItem, item => Assert.IsType<BooleanT>(item.Item));
        // The access-locks record is four booleans at bit offsets 0 to 3 in ascending order,
        // inside a 16-bit record.
        Assert.Equal(new ushort[] { 0, 1, 2, 3 }, record.RecordItem.Select(item => item.bitOffset));
    }

    [Fact]
    public void GetIODDStandardUnitDefinitions_BothVersions_LookUpUnitByCode()
    {
        var units = IODD_Parser.GetIODDStandardUnitDefinitions();
        var units101 = IODD_Parser.GetIODDStandardUnitDefinitions101();

        Assert.Equal("°C", units.UnitCollection.Unit.Single(u => u.code == "1001").abbr);
        // Unit codes are strings. "1342" is the unitCode used by the 1.0.1 sample menu.
        Assert.Equal("%", units101.UnitCollection.Unit.Single(u => u.code == "1342").abbr);
        Assert.Same(units, IODD_Parser.GetIODDStandardUnitDefinitions());
        Assert.Same(units101, IODD_Parser.GetIODDStandardUnitDefinitions101());
    }
}
