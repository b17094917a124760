/*
 * Plain data model for a parsed CPX catalog: classes, modules, channels, parameters with their bit
 * positions, unit scaling data, and texts keyed by language. Most types only hold values. The few
 * that compute something derive facts from raw numbers: a module's kind from its Code and ClassID,
 * and a parameter's or channel's direction and index from a raw type or address value.
 * CPXIniParameterCollection links a CPXIniParamAddress to its CPXIniParameter by using the
 * address's Group to pick one of four lists, then matching Number against Id. CPXIniText chooses
 * its display language once, the first time any text is rendered.
 */
using System;
using System.Collections.Generic;
using Zallevia.CPX.IniParser.Data;

namespace Zallevia.CPX.IniParser;

public class CPXIniCatalog {
    public int ClassCount { get; set; }
    public int ModuleCount { get; set; }
    public List<CPXIniClass> Classes { get; set; }
}

public class CPXIniChannel {
    public CPXIniChannel(int Id) {
        this.Id = Id;
    }
    public int Id { get; private set; }
    /// <summary>
    /// Setting text through this method also raises HasText. Assigning the Text property directly
    /// leaves HasText unchanged.
    /// </summary>
    public void SetText(CPXIniText Text) {
        HasText = true;
        this.Text = Text;
    }
    public bool HasText { get; set; }

    /// <summary>
    /// HasUnit is not stored. It follows UnitAddress, while HasFormat must be set separately from
    /// Format.
    /// </summary>
    public bool HasUnit => UnitAddress != null;
    public bool HasFormat { get; set; }
    public CPXIniText Text { get; set; }
    public CPXIniParamFormat Format { get; set; }
    public CPXIniUnitAddress UnitAddress { get; set; }
}

public class CPXIniClass {
    public CPXIniText Name { get; set; }       //Short Name e.g. Digital Input
    public int Id { get; set; }            //Class Id e.g. 17
    public int Start { get; set; }
    public int Stop { get; set; }
}

public class CPXIniClassCollection {
    /// <summary>
    /// Returns the first class whose Id equals i, or null when none matches, because List.Find
    /// returns the default for a reference type.
    /// </summary>
    public CPXIniClass GetById(int i)
    {
        return Classes.Find(
            delegate (CPXIniClass c)
            {
                return c.Id == i;
            }
        );
    }
    public List<CPXIniClass> Classes { get; set; }
}

public class CPXIniCPModule {
    public int Id { get; set; }
    public CPXIniText Text { get; set; }                      //CPM Name, e.g. 10 x E/A
    public CPXIniModuleChannel Channel { get; set; }
    public List<CPXIniParamAddress> ParamAddresses { get; set; }
    public Version Obsolete { get; set; }       //Module is obsolete with given version

    public override string ToString()
    {
        return Text.ToString();
    }
}

public class CPXIniError {
    public int Id { get; set; }
    public CPXIniText Messages { get; set; }
}

public class CPXIniModule {
    /// <summary>
    /// Both bounds are inclusive, so every range check below includes its end values.
    /// </summary>
    private bool IsInRange (int from, int value, int to) {
        return (from <= value && value <= to);
    }

    public int Id { get; set; }

    public int Code { get; set; }
    public int Subcode { get; set; }
    public CPXIniText Text { get; set; }
    public CPXIniText Type { get; set; }
    public CPXIniText Description { get; set; }
    public int Status { get; set; }
    public String SVG { get; set; }
    public List<String> Bitmaps { get; set; }
    public Version Obsolete { get; set; }
    public String PartNumber { get; set; }
    public int ClassID { get; set; }
    public String OrderCode { get; set; }

    public String OrderText { get; set; }
    public List<CPXIniModuleChannel> Channels { get; set; }
    public List<CPXIniModuleChannelAddress> AdditionalChannelInfo { get; set; }
    public int ParamBytes { get; set; }
    public byte[] ParamDefaults { get; set; }
    public List<CPXIniParamAddress> ParamAddresses { get; set; }
    public List<CPXIniParamAddress> ReadOnlyParamAddresses { get; set; }
    public List<CPXIniParamAddress> SysParamAddresses { get; set; }
    public List<String> ExcludeFrom { get; set; }
    public List<CBusSyncSetting> CBusSyncSettings { get; set; }
    public int MaxInputs { get; set; }
    public int MaxOutputs { get; set; }

    /// <summary>
    /// Codes 80 through 127 count as pneumatic modules. Codes 64 through 79 count as pneumatic
    /// interfaces, so Code 70 is an interface but not a module.
    /// </summary>
    public bool IsPneumaticModule { get => IsInRange(80, Code, 127); }
    public bool IsPneumaticInterface { get => IsInRange(64, Code, 79); }
    /// <summary>
    /// Electric means any Code outside 64 through 127. Code 63 or 128 is electric, and Code 70 or
    /// 100 is not.
    /// </summary>
    public bool IsElectricModule { get => !IsInRange(64, Code, 127); }
    public bool IsMasterModule { get => IsInRange(202, Code, 245); }
    public bool IsCPIModule { get => Code == 195; }
    /// <summary>
    /// A module is selectable only with more than one channel entry, and Code 195 is excluded even
    /// then.
    /// </summary>
    public bool HasSelectableChannel { get => (Channels.Count > 1 && !IsCPIModule); }
    public bool IsCTELModule { get => Code == 194; }
    /// <summary>
    /// Based on ClassID, not Code. Any class outside 40 through 49 counts as CPX, and a ClassID of
    /// 45 counts as CPX-E.
    /// </summary>
    public bool IsCPXModule { get => !IsCPXEModule; }
    public bool IsCPXEModule { get => IsInRange(40, ClassID, 49); }

    /// <summary>
    /// Item1 is compared with Code and Item2 with Subcode, so the tuple order matters: (195, 2)
    /// matches Code 195 with Subcode 2.
    /// </summary>
    public bool HasIdentity(Tuple<int,int> identity) {
        return identity.Item1 == Code && identity.Item2 == Subcode;
    }
}

public class CPXIniModuleChannel {
    public CPXIniModuleChannel(CPXIniText description, int inputcount, int inputwidth, int outputcount, int outputwidth) {
        Description = description;
        InputCount = inputcount;
        InputWidth = inputwidth;
        OutputCount = outputcount;
        OutputWidth = outputwidth;
    }
    public CPXIniText Description { get; set; }    // Channel description e.g. 0/1l (8 DI)
    public int InputCount { get; set; }
    public int InputWidth { get; set; }
    public int OutputCount { get; set; }
    public int OutputWidth { get; set; }

    public override string ToString()
    {
        return Description.ToString();
    }
}

public class CPXIniModuleChannelAddress {
    /// <summary>
    /// Stores the raw combined value. Number and Type both decode it on each read.
    /// </summary>
    public CPXIniModuleChannelAddress(int number, int channelsection) {
        this.number = number;

        ChannelSection = channelsection;
    }

    private int number;
    /// <summary>
    /// Number folds the raw value back to a channel-relative index. For example, raw 5 gives 5 as
    /// an output, raw 70 gives 70 as an output, and raw 133 gives 5 as an input.
    /// </summary>
    public int Number {                     //Outputs CH0 -> 0 - 63, CH1 -> 64 - 127 ; Inputs CH0 -> 128 - 191, CH1 -> 192 - 255

        get {
            if (number <= 127)
                return number;
            else
                return number - 128;
        }
    }
    public int ChannelSection { get; set; }
    public CPXIniModuleChannelType Type {
        get {
            // The split is the same 127 boundary that Number uses, so Type and Number always agree
            // on the raw value.
            if (number <= 127)
                return CPXIniModuleChannelType.Output;
            else
                return CPXIniModuleChannelType.Input;
        }
    }
}


public enum CPXIniModuleChannelType {
    Input = 0,
    Output = 1
}

//Describe the position of a parameter by its GROUP, TYPE and NUMBER
public class CPXIniParamAddress {
    /// <summary>
    /// The raw type value encodes location and channel. 64 means the module itself, with Channel
    /// set to -1. 0 through 63 is an output channel equal to the value. 128 through 193 is an input
    /// channel offset by 128, so 130 gives input channel 2.
    /// </summary>
    public CPXIniParamAddress(CPXIniParameterGroup group, int number, int type, int startbyte, int startbit, int length) {
        Group = group;
        Number = number;
        if (type == 64) {
            Type = CPXIniParamType.Module;

            Channel = -1;
        } else if (type < 64 && type >= 0) {
            Type = CPXIniParamType.Output;

            Channel = type;
        } else if (type >= 128 && type <= 193) {
            Type = CPXIniParamType.Input;

            Channel = type - 128;
        }

        StartByte = startbyte;
        StartBit = startbit;
        Length = length;
    }

    /// <summary>
    /// For addresses that have no type code. These are always Other with Channel -1, so callers can
    /// tell them apart from channel-bound parameters.
    /// </summary>
    public CPXIniParamAddress(CPXIniParameterGroup group, int number, int startbyte, int startbit, int length) {
        Group = group;
        Number = number;

        StartByte = startbyte;
        StartBit = startbit;
        Length = length;
        Channel = -1;

        Type = CPXIniParamType.Other;
    }

    public CPXIniParameterGroup Group { get; set; }    //CPM, SYS, CH0 or CH1?
    public int Number { get; set; }                        //The parameter number is unique within all groups

    public CPXIniParamType Type { get; set; }     //Where is this parameter located on its group?
    public int Channel { get; set; }                       //Which channel?

    public int StartByte { get; set; }              //From which byte on?
    public int StartBit { get; set; }              //And at which bit exactly?
    public int Length { get; set; }              //And how many bits long?
}

public enum CPXIniParamType {
    Module = 0,
    Input = 1,
    Output = 2,
    Other = 3
}

public enum CPXIniParameterGroup {
    Param = 0,
    ParamS = 1,
    ParamC = 2,
    ParamT = 3
}

public class CPXIniParameter {
    public int Id { get; set; }                                         //The unique parameter number within all groups
    public CPXIniText Text { get; set; }                                //The name of the parameter
    public CPXIniParamFormat Format { get; set; }                       //The format of the parameter
    public CPXIniParamRangeType RangeType { get; set; }                 //Is the range based on the module or on anther parameters?
    public List<CPXIniParamAddress> SubParameterAddresses { get; set; }    //In case of a range (based on another param), wich parameters?
    public long Default { get; set; }                                   //The default value
    public long RangeMin { get; set; }                                  //Range minimum
    public long RangeMax { get; set; }                                  //Range maximum
    public int TextNumber { get; set; }                                 //Id of the list with the possible named values
    public CPXIniUnitAddress UnitAddress { get; set; }
}

public enum CPXIniParamRangeType {
    ModuleBased = 0,                    //Module defines min and max
    ParameterBased = 1,                 //A subparameter defines min and max
}

public class CPXIniParameterCollection {
    public List<CPXIniParameter> Items { get; set; }
    public List<CPXIniParameter> ItemsS { get; set; }
    public List<CPXIniParameter> ItemsT { get; set; }
    public List<CPXIniParameter> ItemsC { get; set; }

    public List<CPXIniParamText> Texts { get; set; }
    /// <summary>
    /// Searches only the list for group c. It returns null when no parameter there has that Id,
    /// because ids are matched per group.
    /// </summary>
    public CPXIniParameter Get(CPXIniParameterGroup c, int id)
    {
        return
             GetGroupByEnum(c).Find(
                        delegate (CPXIniParameter d)
                        {
                            return d.Id == id;
                        }
           );
    }
    /// <summary>
    /// Same lookup as above, keyed by the address's Group and Number. Its Channel and bit fields
    /// play no part in finding the parameter.
    /// </summary>
    public CPXIniParameter Get(CPXIniParamAddress c)
    {
        return
             GetGroupByEnum(c.Group).Find(
                        delegate (CPXIniParameter d)
                        {
                            return d.Id == c.Number;
                        }
           );
    }

    //Get all the parameters that belong to the given group
    public List<CPXIniParameter> GetGroupByEnum(CPXIniParameterGroup c)
    {
        // A CPXIniParameterGroup value outside the four named ones falls through to the Param list
        // instead of failing.
        switch (c) {
            case CPXIniParameterGroup.Param:
                return Items;
            case CPXIniParameterGroup.ParamS:
                return ItemsS;
            case CPXIniParameterGroup.ParamT:
                return ItemsT;
            case CPXIniParameterGroup.ParamC:
                return ItemsC;
        }

        return Items;
    }
}

public class CPXIniParamText {
    public int Id { get; set; }
    public List<CPXIniParamTextEntry> Items { get; set; }
}

public class CPXIniParamTextEntry {
    public CPXIniParamTextEntry(uint index, CPXIniText text) {
        Index = index;
        Text = text;
    }

    public uint Index { get; set; }
    public CPXIniText Text { get; set; }
    public override string ToString()
    {
        return Text.ToString();
    }
}

public enum CPXIniParamFormat {
    CPX_FORMAT_DEFAULT = 0,
    CPX_FORMAT_SIGNED = 1,
    CPX_FORMAT_UNSIGNED = 2,
    CPX_FORMAT_OCTAL = 3,
    CPX_FORMAT_HEX = 4,
    CPX_FORMAT_IPADDRESS = 7,
    CPX_FORMAT_PERCENT = 8,
    CPX_FORMAT_SIGNED_G = 11,
    CPX_FORMAT_UNSIGNED_G = 12,
    CPX_FORMAT_OCTAL_G = 13,
    CPX_FORMAT_HEX_G = 14,
    CPX_FORMAT_BINARY = 16,
    CPX_FORMAT_MACADDR = 20,
    CPX_FORMAT_TEXT = 32,
    CPX_FORMAT_BITCODE = 64,
    CPX_FORMAT_MULTI_NONAME = 65,
    CPX_FORMAT_MULTI = 66
}

public class CPXIniSystem {
    public byte[] SystemParamDefaults { get; set; }
    public byte[] TraceParamDefaults { get; set; }
    public List<CPXIniParamAddress> TraceParameters { get; set; }
}

public class CPXIniText : Dictionary<string, string> {
    /// <summary>
    /// Static, so one language choice is shared by every text instance for the life of the process.
    /// </summary>
    private static string _currentLanguage = string.Empty;
    private static string currentLanguage {
        get {
            // The empty string means "not chosen yet". The UI culture is read only on first use,
            // so later culture changes on any thread are ignored.
            if (_currentLanguage == string.Empty) {
                // A German UI gives "de". Every other culture falls back to "gb", so those two
                // keys are the ones texts need to provide.
                if (System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "de")
                    _currentLanguage = "de";
                else
                    _currentLanguage = "gb";
            }

            return _currentLanguage;
        }
    }
    public override string ToString() {
        // Uses the dictionary indexer, so a text that lacks an entry for the chosen language
        // throws KeyNotFoundException instead of returning an empty string.
        return this[currentLanguage];
    }
}

public class CPXIniUnitAddress {
    /// <param name="Unit">In CPX address space, where is the unit present?</param>
    /// <param name="Byte">Where does the parameter start on the given unit-resolution level?</param>
    public CPXIniUnitAddress(CPXIniUnit Unit, int Reserved, int Byte, int Bit, int Length) {
        // The Byte and Bit arguments are stored as StartByte and StartBit. Reserved is kept as
        // given.
        this.Unit = Unit;
        this.Reserved = Reserved;

        this.StartByte = Byte;
        this.StartBit = Bit;
        this.Length = Length;
    }

    /// <summary>
    /// Lets callers build the address by setting properties one at a time.
    /// </summary>
    public CPXIniUnitAddress() {

    }

    public CPXIniUnit Unit { get; set; }
    public int Reserved { get; set; }
    public int StartByte { get; set; }
    public int StartBit { get; set; }
    public int Length { get; set; }
}

public class CPXIniUnit {
    /// <summary>
    /// The id of the unit section is kept as Id. Infos holds that section's per-entry format,
    /// resolution, precision and unit text.
    /// </summary>
    public CPXIniUnit(int sectionId, List<CPXIniUnitInfo> infos) {
        Id = sectionId;
        Infos = infos;
    }

    public int Id { get; set; }
    public List<CPXIniUnitInfo> Infos { get; set; }
}

public class CPXIniUnitInfo {
    /// <param name="id">The assigned section id, ues by paraneters</param>
    /// <param name="format">Format value</param>
    /// <param name="resolution">Resolution value</param>
    /// <param name="precision">Precision value</param>
    /// <param name="unit">Unit Text</param>

    public CPXIniUnitInfo(int id, int format, int resolution, int precision, string unit) {
        Id = id;

        Format = format;
        Resolution = resolution;
        Precision = precision;
        Unit = unit;
    }

    public int Id { get; set; }
    public int Format { get; set; }
    public int Resolution { get; set; }
    public int Precision { get; set; }
    public string Unit { get; set; }
}
