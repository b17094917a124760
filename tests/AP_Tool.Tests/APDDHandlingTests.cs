using AP_Tool.ObjectModels;

namespace AP_Tool.Tests;

/// <summary>
/// Device description inspection (a .json file) through AP_Tool's APDDHandling, as
/// APNetworkViewModel.ParseFFWP calls it.
/// </summary>
public class APDDHandlingTests
{
    [Fact]
    public void DescriptionShowsTheVariantWithItsPortsChannelsAndParameters()
    {
        APDDHandling handling = new APDDHandling();
        Assert.Equal(0, handling.parseAPDD("Data/apdd.json", out string msg));
        Assert.Equal(0, handling.getVariantListString(out ICollection<string> variants));
        string text = handling.getMetaDataVariant(Assert.Single(variants));

        Assert.Contains("       FieldbusType      : 1 [PROFINET]\n", text);
        // the fieldbus port is found in the port list through its reference
        Assert.Contains("         Name            : X1\n", text);
        Assert.Contains("         ConnectorType   : 10 [CPX-AP-A backplane]\n", text);
        Assert.Contains("     ModuleCode            : 8001\n", text);
        Assert.Contains("         Name        : Input 0\n", text);
        Assert.Contains("         Name        : Input 1\n", text);
        Assert.Contains("         Description     : first\n                         second\n", text);
        Assert.Contains("       ParameterId       : 20001\n       ERROR: Meta Data not available in APDD!\n", text);
        Assert.Contains("   7\n   Short circuit\n", text);
        Assert.Equal("", handling.getMetaDataVariant("Variant B"));
    }

    [Fact]
    public void MissingDescriptionFileGivesNoVariants()
    {
        APDDHandling handling = new APDDHandling();

        Assert.Equal(1, handling.parseAPDD("Data/missing.json", out string msg));
        Assert.StartsWith("Exception occured: ", msg);
        // the view model asks for the variants after a failed parse as well
        Assert.Equal(1, handling.getVariantListString(out ICollection<string> variants));
        Assert.Null(variants);
    }
}
