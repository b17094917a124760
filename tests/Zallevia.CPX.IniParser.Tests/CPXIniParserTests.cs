/*
 * The tests encode INI catalogue text as code page 1252 bytes, pass it to CPXIniParser with an
 * optional developer flag, and check the modules, parameters, parameter text tables and error
 * codes it exposes. The shared Ini text holds one full module, one with Status=1, two with
 * Obsolete values, two parameters of different formats, a text table with a "#" entry and an error
 * section. Some tests append extra sections to that text. The error cases show that a parameter
 * section missing a required key fails only when Parameters is read, while an unsuitable file
 * fails while it is being constructed.
 */
using System.Text;
using Zallevia.CPX.IniParser;

namespace Zallevia.CPX.IniParser.Tests;

public class CPXIniParserTests
{
    private const string Ini = """
        ; catalogue of a test system
        [Catalog]
        Version=$Revision: 1.23 $

        [Module17]
        Code=17
        de_Type="8DE"
        gb_Type="8DI"
        de_Text="Eingangsmodul"
        gb_Text="Input module"
        Ordercode="CPX-8DE"
        TN="123456"
        Bitmap="8de.bmp"
        gb_Channels(1)="Inputs", 8, 1, 0, 0
        de_Channels(1)="Eingaenge", 8, 1, 0, 0
        ParamBytes=4
        ParamDefaults=0A 01
        Param(1)=5, 64, 0, 0, 8

        [Module18]
        Status=1
        de_Text="Entwicklung"
        gb_Text="Development"
        Channels(1)="-", 0, 0, 0, 0

        [Module19]
        Obsolete=4.20
        de_Text="Alt"
        gb_Text="Old"
        Channels(1)="-", 0, 0, 0, 0

        [Module20]
        Obsolete=4.30
        de_Text="Auslaufend"
        gb_Text="Phasing out"
        Channels(1)="-", 0, 0, 0, 0

        [Param5]
        de_Text="Diagnose"
        gb_Text="Diagnosis"
        Format=1
        Range=5 -10-20
        PrmText=3

        [Param6]
        de_Text="Filter"
        gb_Text="Filter"
        Format=2
        Range=3

        [PrmText3]
        de_Text(1)="Aus"
        gb_Text(1)="Off"
        de_Text(2)="#"
        gb_Text(2)="#"
        de_Text(3)="Ein"
        gb_Text(3)="On"

        [ErrorCodes]
        de_Text(2)="Kurzschluss"
        gb_Text(2)="Short circuit"
        """;

    private static CPXIniParser Parse(string ini, bool developer = false)
    {
        // On .NET Core and later, Encoding.GetEncoding(1252) throws unless the code pages provider
        // is registered first, and registering it again on each call does no harm.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        return new CPXIniParser(new MemoryStream(Encoding.GetEncoding(1252).GetBytes(ini)), developer);
    }

    [Fact]
    public void ParsesModulesParametersAndTexts()
    {
        CPXIniParser parser = Parse(Ini);

        // The version is the text between "$Revision:" and the closing "$", without the
        // surrounding spaces.
        Assert.Equal("1.23", parser.Version);

        CPXIniModule module = parser.Modules.Single(m => m.Id == 17);
        Assert.Equal(17, module.Code);
        Assert.Equal("Input module", module.Text["gb"]);
        Assert.Equal("8DE", module.Type["de"]);
        Assert.Equal("CPX-8DE", module.OrderCode);
        Assert.Equal(new[] { "8de.bmp" }, module.Bitmaps);
        // The gb_ and de_ Channels(1) lines merge into a single channel that carries one
        // description per language.
        Assert.Equal("Eingaenge", Assert.Single(module.Channels).Description["de"]);
        Assert.Equal(8, module.Channels[0].InputCount);
        // ParamBytes=4 sets the length and ParamDefaults fills the first two bytes, so the rest
        // stay zero: 0A 01 00 00.
        Assert.Equal(new byte[] { 0x0A, 0x01, 0, 0 }, module.ParamDefaults);
        Assert.Equal(CPXIniParamType.Module, Assert.Single(module.ParamAddresses).Type);
        Assert.Equal(64, module.MaxInputs);

        CPXIniParameter diagnosis = parser.Parameters.Items.Single(p => p.Id == 5);
        Assert.Equal("Diagnosis", diagnosis.Text["gb"]);
        Assert.Equal(CPXIniParamRangeType.ParameterBased, diagnosis.RangeType);
        // Range=5 -10-20 is read as default 5, minimum -10 and maximum 20, with the minus sign
        // kept on the first bound.
        Assert.Equal((5L, -10L, 20L), (diagnosis.Default, diagnosis.RangeMin, diagnosis.RangeMax));
        Assert.Equal(3, diagnosis.TextNumber);

        CPXIniParameter filter = parser.Parameters.Items.Single(p => p.Id == 6);
        // With Format=2, Range=3 holds only the default, and TextNumber is -1 because the section
        // has no PrmText key.
        Assert.Equal((CPXIniParamRangeType.ModuleBased, 3L, -1), (filter.RangeType, filter.Default, filter.TextNumber));

        // The "#" entry is left out and the others keep their indices.
        CPXIniParamText texts = Assert.Single(parser.Parameters.Texts);
        // Entry 2 is "#", so it is dropped, and entries 1 and 3 keep their original numbers rather
        // than being renumbered.
        Assert.Equal(new uint[] { 1, 3 }, texts.Items.Select(t => t.Index));
        // Items[1] is the entry with index 3, which is why the text is "On".
        Assert.Equal("On", texts.Items[1].Text["gb"]);

        CPXIniError error = Assert.Single(parser.ErrorCodes);
        // The error id comes from the number in de_Text(2) and gb_Text(2), and the messages are
        // kept per language.
        Assert.Equal((2, "Short circuit"), (error.Id, error.Messages["gb"]));
    }

    [Fact]
    public void ObsoleteAndDevelopmentModulesAreFiltered()
    {
        // Without the developer flag, Module18 (Status=1) and Module19 (Obsolete=4.20) are left
        // out, while Module20 (Obsolete=4.30) is kept; the flag restores only Module18.
        Assert.Equal(new[] { 17, 20 }, Parse(Ini).Modules.Select(m => m.Id).Order());
        Assert.Equal(new[] { 17, 18, 20 }, Parse(Ini, developer: true).Modules.Select(m => m.Id).Order());
        // Module20's only channel is described as "-", and the parser shows it as "Standard".
        Assert.Equal("Standard", Parse(Ini).Modules.Single(m => m.Id == 20).Channels[0].Description["gb"]);
    }

    [Fact]
    public void ModuleWithoutChannelsGetsDefaultChannel()
    {
        var parser = Parse(Ini + "\n[Module21]\nde_Text=\"Ohne Kanaele\"\ngb_Text=\"No channels\"\n");
        CPXIniModuleChannel channel = Assert.Single(parser.Modules.Single(m => m.Id == 21).Channels);
        Assert.Equal("Standard", channel.Description["de"]);
    }

    [Fact]
    public void ChannelAddressesOfCh1OutputsAreOutputs()
    {
        // Channel(0) to Channel(70) are outputs (CH0 0-63, CH1 64-127), Channel(128) is the first CH0 input.
        string channels = string.Concat(Enumerable.Range(0, 71).Append(128).Select(i => $"Channel({i})=1\n"));
        var parser = Parse(Ini + "\n[Module21]\nde_Text=\"Zwei Kanaele\"\ngb_Text=\"Two channels\"\n" + channels);
        List<CPXIniModuleChannelAddress> addresses = parser.Modules.Single(m => m.Id == 21).AdditionalChannelInfo;

        // Channel(70) falls in the CH1 output block, so it stays an output and keeps the number
        // 70.
        Assert.Equal((CPXIniModuleChannelType.Output, 70), (addresses[70].Type, addresses[70].Number));
        // Channel(128) is the first CH0 input, so its number restarts at 0.
        Assert.Equal((CPXIniModuleChannelType.Input, 0), (addresses[71].Type, addresses[71].Number));
    }

    [Fact]
    public void MissingRequiredKeyOrSectionThrows()
    {
        var parser = Parse(Ini + "\n[Param7]\ngb_Text=\"No format\"\nde_Text=\"Kein Format\"\n");
        // Parse succeeds, and the exception comes only when Parameters is read; the message gives
        // the section and key names in lower case.
        Exception missingKey = Assert.Throws<Exception>(() => parser.Parameters);
        Assert.Equal("Section 'param7' does not contain an entry for 'format'.", missingKey.Message);

        // A file with only a System section fails in the constructor with a different exception
        // type than the missing-key case.
        Assert.Throws<InvalidOperationException>(() => Parse("[System]\nTraceDefaults=01\n"));
    }
}
