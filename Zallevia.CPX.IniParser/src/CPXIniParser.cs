/*
 * Reads a CPX INI description from a stream and turns it into typed objects: two class catalogs,
 * system defaults, regular modules, CP modules, four parameter groups with their text lists,
 * channels, units and error codes. The constructor parses the whole stream into an IniFile and
 * reads the version at once. Every other result is built by its property on first read, from
 * sections found by exact name or by name prefix, and then cached in a private field. Most lists
 * come from numbered keys such as Param(1), Param(2)… read until the first empty value, with
 * comma-separated fields converted to integers; malformed entries are usually rethrown as an
 * Exception naming the key and section. Parameters and channels look up their units through the
 * Units property, so reading them also builds the unit list.
 */
namespace Zallevia.CPX.IniParser;

using Zallevia.CPX.IniParser.Data;

public class CPXIniParser
{
    /// <summary>
    /// Key stem for a module's numbered sync entries, read in GetModules as $_cbus_sync(1),
    /// $_cbus_sync(2) and so on.
    /// </summary>
    private const string CBusSyncEntry = "$_cbus_sync";
    /// <summary>
    /// The only access codes GetCBusSyncParamAccessRight recognises after upper-casing; any other
    /// code becomes AccessRight.Undefined.
    /// </summary>
    private const string CBusSyncAccessRight_Read = "R";
    private const string CBusSyncAccessRight_Write = "W";
    private const string CBusSyncAccessRight_ReadWrite = "RW";

    /// <summary>
    /// Set only by the constructor; every Get method reads its sections from here.
    /// </summary>
    private IniFile iniFile;
    /// <summary>
    /// When true, GetModules also keeps module sections whose Status is not 0.
    /// </summary>
    private bool developer;

    /// <summary>
    /// Order matters: the catalog readers take Start and Stop from the line of the last language,
    /// and GetErrorTexts checks only the first language to decide whether a code exists.
    /// </summary>
    private readonly string[] languages = ["de", "gb"];
    /// <summary>
    /// Backing fields for the lazy properties. Null means not built yet, and a Get method that
    /// throws leaves its field null, so the next read tries again.
    /// </summary>
    private CPXIniClassCollection catalog;
    private CPXIniClassCollection _cpxToolCatalog;
    private CPXIniSystem system;
    private List<CPXIniModule> modules;
    private List<CPXIniCPModule> _CPIModules;
    private CPXIniParameterCollection parameters;
    private List<CPXIniError> errortexts;
    private List<CPXIniChannel> channels;
    private List<CPXIniUnit> units;

    public string Version { get; set; }

    /// <summary>
    /// A stream without a section named exactly "catalog" makes First throw
    /// InvalidOperationException here, before any other data is read.
    /// </summary>
    public CPXIniParser(Stream iniFileStream, bool developer)
    {
        this.iniFile = new IniFile(iniFileStream);
        this.developer = developer;
        // Trim removes any of the single characters in " $Revision:" from both ends, not the word
        // as a whole, so "$Revision: 57 $" becomes "57".
        this.Version = this.iniFile.Sections.First(x => x.Name == "catalog").ReadKey("Version", null, false).Trim(" $Revision:".ToCharArray());
    }

    /// <summary>
    /// Built from the "catalogmt" section on first read and cached, so every caller gets the same
    /// collection instance and sees changes made through it.
    /// </summary>
    public CPXIniClassCollection Catalog
    {
        get
        {
            if (this.catalog == null)
            {
                this.catalog = this.GetCatalgoue();
            }
            return this.catalog;
        }
    }

    /// <summary>
    /// Same lazy caching as Catalog, written with ??= and reading the "catalogcpxtool" section.
    /// </summary>
    public CPXIniClassCollection CPXToolCatalog => this._cpxToolCatalog ??= this.GetCPXToolCatalgoue();

    public CPXIniSystem CpxSystem
    {
        get
        {
            if (this.system == null)
            {
                this.system = this.GetSystem();
            }
            return this.system;
        }
    }

    /// <summary>
    /// Holds only sections numbered below 1000, already filtered by Status and Obsolete in
    /// GetModules.
    /// </summary>
    public List<CPXIniModule> Modules
    {
        get
        {
            if (this.modules == null)
            {
                this.modules = this.GetModules();
            }
            return this.modules;
        }
    }

    /// <summary>
    /// Holds sections module1000 to module1999, renumbered from 0.
    /// </summary>
    public List<CPXIniCPModule> CPIModules
    {
        get
        {
            if (this._CPIModules == null)
            {
                this._CPIModules = this.GetCPIModules();
            }
            return this._CPIModules;
        }
    }

    /// <summary>
    /// The field is assigned before the groups are read. If any group throws, a partly filled
    /// collection stays cached, and later reads return it without parsing again.
    /// </summary>
    public CPXIniParameterCollection Parameters
    {
        get
        {
            if (this.parameters == null)
            {
                this.parameters = new CPXIniParameterCollection();
                this.parameters.Items = this.GetParameters(CPXIniParameterGroup.Param);
                this.parameters.ItemsS = this.GetParameters(CPXIniParameterGroup.ParamS);
                this.parameters.ItemsC = this.GetParameters(CPXIniParameterGroup.ParamC);
                this.parameters.ItemsT = this.GetParameters(CPXIniParameterGroup.ParamT);
                // Each group takes sections by its own name prefix. Unit references in any group
                // build Units first.
                this.parameters.Texts = this.GetParameterTexts();
            }
            return this.parameters;
        }
    }

    public List<CPXIniChannel> Channels
    {
        get
        {
            if (this.channels == null)
            {
                this.channels = this.GetChannels();
            }
            return this.channels;
        }
    }

    public List<CPXIniUnit> Units
    {
        get
        {
            if (this.units == null)
            {
                this.units = this.GetUnits();
            }
            return this.units;
        }
    }

    /// <summary>
    /// Only codes 0 through 499 are looked up, so a code of 500 or more in the errorcodes section
    /// is never returned.
    /// </summary>
    public List<CPXIniError> ErrorCodes
    {
        get
        {
            if (this.errortexts == null)
            {
                this.errortexts = this.GetErrorTexts(0, 500);
            }
            return this.errortexts;
        }
    }

    /// <summary>
    /// Reads Class(0), Class(1)… once per language and returns at the first empty value, so a gap
    /// ends the catalog, and a class missing in any language is dropped together with every class
    /// after it. Each value has the form start, stop, "name": the name comes from the third field
    /// of each language's line, Start and Stop from the first two fields. For example, `0, 99,
    /// "Digital"` gives Start 0, Stop 99 and the name Digital. A line with fewer than three fields
    /// throws IndexOutOfRangeException unwrapped.
    /// </summary>
    private CPXIniClassCollection GetCatalgoue()
    {
        var line = "";
        var collection = new CPXIniClassCollection();
        var section = this.iniFile.Sections.First(x => x.Name == "catalogmt");
        collection.Classes = new List<CPXIniClass>();
        var pointer = 0;
        while (true)
        {
            var @class = new CPXIniClass();
            @class.Name = new CPXIniText();
            @class.Id = pointer;
            foreach (var language in this.languages)
            {
                line = section.ReadKey(string.Format("Class({0})", pointer), language);
                if (line == "")
                {
                    return collection;
                }
                @class.Name.Add(language, line.Split(',')[2].Trim().Trim('"'));
            }
            // line still holds the value of the last language read, "gb", so that language's
            // numbers win if the languages disagree.
            @class.Start = Convert.ToInt32(line.Split(',')[0].Trim());
            @class.Stop = Convert.ToInt32(line.Split(',')[1].Trim());
            collection.Classes.Add(@class);
            ++pointer;
        }
    }

    /// <summary>
    /// Same loop and value format as GetCatalgoue, only on the "catalogcpxtool" section; changing
    /// the format means changing both methods.
    /// </summary>
    private CPXIniClassCollection GetCPXToolCatalgoue()
    {
        var line = "";
        var collection = new CPXIniClassCollection();
        var section = this.iniFile.Sections.First(x => x.Name == "catalogcpxtool");
        collection.Classes = new List<CPXIniClass>();
        var num = 0;
        while (true)
        {
            var @class = new CPXIniClass();
            @class.Name = new CPXIniText();
            @class.Id = num;
            foreach (var language in this.languages)
            {
                line = section.ReadKey(string.Format("Class({0})", num), language);
                if (line == "")
                {
                    return collection;
                }
                @class.Name.Add(language, line.Split(',')[2].Trim().Trim('"'));
            }
            @class.Start = Convert.ToInt32(line.Split(',')[0].Trim());
            @class.Stop = Convert.ToInt32(line.Split(',')[1].Trim());
            collection.Classes.Add(@class);
            ++num;
        }
    }

    private CPXIniSystem GetSystem()
    {
        var cpxIniSystem = new CPXIniSystem();
        var iniParamAddressList = new List<CPXIniParamAddress>();
        var iniSection = this.iniFile.Sections.First(x => x.Name == "system");
        // The value is space-separated hexadecimal bytes: "00 1F 80" gives {0x00, 0x1F, 0x80}, and
        // an empty value gives an empty array. A token that is not hex throws FormatException
        // unwrapped.
        var str1 = iniSection.ReadKey("SysParamDefaults");
        var strArray1 = str1.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        cpxIniSystem.SystemParamDefaults = strArray1.Select(x => Convert.ToByte(x, 16)).ToArray();
        var str2 = iniSection.ReadKey("TraceDefaults");
        var strArray2 = str2.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        cpxIniSystem.TraceParamDefaults = strArray2.Select(x => Convert.ToByte(x, 16)).ToArray();
        // Trace entries are numbered from 1 and end at the first empty value. Each entry has four
        // integers and is stored as a ParamT address.
        var num = 1;
        while (true)
        {
            try
            {
                var str3 = iniSection.ReadKey("Trace(" + num + ")");
                if (str3 == "")
                {
                    break;
                }
                var strArray3 = str3.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                iniParamAddressList.Add(new CPXIniParamAddress(CPXIniParameterGroup.ParamT, Convert.ToInt32(strArray3[0].Trim()), Convert.ToInt32(strArray3[1].Trim()), Convert.ToInt32(strArray3[2].Trim()), Convert.ToInt32(strArray3[3].Trim())));
            }
            catch
            {
                // The try covers the read and all four conversions, so a missing field or a
                // non-number becomes one Exception naming the entry, such as Trace(3), and the
                // section.
                throw new Exception("Malformed entry 'Trace(" + num + ")' in section '" + iniSection.Name + "'.");
            }
            ++num;
        }
        cpxIniSystem.TraceParameters = iniParamAddressList;
        return cpxIniSystem;
    }

    private string GetChannelDescription(string parsedChannelDescription)
    {
        // "-" is the placeholder description, used both by the default channel GetModules builds
        // for modules without Channels(1) and by explicit "-" entries; any other text passes
        // through unchanged.
        return parsedChannelDescription == "-" ? "Standard" : parsedChannelDescription;
    }

    /// <summary>
    /// Builds one module per section named "module" plus an integer below 1000. Sections with a
    /// non-numeric suffix, or numbered 1000 and up, are skipped here; GetCPIModules reads the 1000
    /// to 1999 range. Each numbered key family below (Bitmap, Channels, Channel, ReadOnly,
    /// SysParam, the sync entries) is read until its first empty value.
    /// </summary>
    private List<CPXIniModule> GetModules()
    {
        var modules = new List<CPXIniModule>();
        foreach (var iniModule in this.iniFile.Sections.Where(x => x.Name.StartsWith("module")))
        {
            var module = new CPXIniModule();
            if (int.TryParse(iniModule.Name.Substring("module".Length), out var result) && result < 1000)
            {
                module.Status = iniModule.ReadIntWithDefault("Status", 0);
                // Status defaults to 0, so a section without a Status key is always kept; other
                // values appear only in developer mode.
                if (this.developer || module.Status == 0)
                {
                    // Obsolete is parsed as System.Version and needs at least a major.minor form,
                    // or the constructor throws. Modules obsolete at 4.21 or earlier are dropped
                    // even for developers; "4.3" counts as earlier because minor 3 is below 21.
                    var str1 = iniModule.ReadKey("Obsolete");
                    if (str1 != "")
                    {
                        module.Obsolete = new Version(str1);
                        if (module.Obsolete <= new Version("4.21"))
                        {
                            continue;
                        }
                    }
                    module.Text = new CPXIniText();
                    module.Type = new CPXIniText();
                    module.Description = new CPXIniText();
                    module.Code = iniModule.ReadIntWithDefault("Code", 0);
                    module.Subcode = iniModule.ReadIntWithDefault("Subcode", 0);
                    foreach (var str in this.languages)
                    {
                        module.Type.Add(str, (str1 = iniModule.ReadKey("Type", str)).Trim('"'));
                        module.Text.Add(str, iniModule.ReadKey("Text", str, false).Trim('"'));
                        module.Description.Add(str, iniModule.ReadKey("Description", str).Trim('"'));
                    }
                    module.Id = result;
                    module.OrderCode = iniModule.ReadKey("Ordercode").Trim('"');
                    module.OrderText = iniModule.ReadKey("Ordertext").Trim('"');
                    module.PartNumber = iniModule.ReadKey("TN").Trim('"');
                    // Bitmaps[0] is always the unnumbered Bitmap value, even when it is empty;
                    // Bitmap(1), Bitmap(2)… follow it.
                    module.Bitmaps = [];
                    module.Bitmaps.Add(iniModule.ReadKey("Bitmap").Trim('"'));
                    for (var index = 1; (str1 = iniModule.ReadKey("Bitmap(" + index + ")").Trim('"')) != ""; ++index)
                    {
                        module.Bitmaps.Add(str1);
                    }
                    module.SVG = iniModule.ReadKey("SVG").Trim('"');
                    // ClassID is -1 when the section has no Class key.
                    module.ClassID = iniModule.ReadIntWithDefault("Class", -1);
                    module.Channels = [];
                    string s;
                    var index1 = 1;
                    while (true)
                    {
                        s = iniModule.ReadKey($"Channels({index1})", "gb");
                        if (s == "")
                        {
                            // A missing Channels(1) becomes a default entry named "-" (shown as
                            // Standard) with four zeros, so every module has at least one channel.
                            // A missing Channels(n) for n above 1 ends the list.
                            if (index1 != 1)
                            {
                                break;
                            }
                            s = "\"-\", 0, 0, 0, 0";
                        }
                        // The gb value must start with a quote, or a bare Exception without a
                        // message is thrown. It must also contain a closing quote directly
                        // followed by a comma, or Substring throws.
                        if (!s.StartsWith("\""))
                        {
                            throw new Exception();
                        }
                        var iniText = new CPXIniText();
                        var description1 = s.Substring(1, s.IndexOf("\",") - 1);
                        iniText.Add("gb", this.GetChannelDescription(description1.Trim()));
                        // For the synthesized default the gb key is still empty, so s keeps the
                        // default. Otherwise s becomes the de value, which supplies both the de
                        // description and the four numbers.
                        s = iniModule.ReadKey($"Channels({index1})", "gb") == "" ? s : iniModule.ReadKey($"Channels({index1})", "de");
                        var description2 = s.Substring(1, s.IndexOf("\",") - 1);
                        // Skipping the description's length plus 3 drops the opening quote, the
                        // description, the closing quote and the comma. For `"Input", 0, 8, 1, 2`,
                        // IndexOf finds 6, the description is Input, and the remainder ` 0, 8, 1,
                        // 2` gives 0, 8, 1, 2.
                        s = s.Substring(description2.Length + 3);
                        iniText.Add("de", this.GetChannelDescription(description2.Trim()));
                        var channelValues = s.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        module.Channels.Add(new CPXIniModuleChannel(iniText, Convert.ToInt32(channelValues[0].Trim()), Convert.ToInt32(channelValues[1].Trim()), Convert.ToInt32(channelValues[2].Trim()), Convert.ToInt32(channelValues[3].Trim())));
                        ++index1;
                    }
                    module.AdditionalChannelInfo = [];
                    int index2;
                    // Indices run in two separate sequences, Channel(0) upward and Channel(128)
                    // upward. Each stops at its first empty value, so indices between the end of
                    // the first sequence and 128 are never read. Each value is a single integer
                    // stored with its index.
                    for (index2 = 0; (s = iniModule.ReadKey("Channel(" + index2 + ")")) != ""; ++index2)
                    {
                        module.AdditionalChannelInfo.Add(new CPXIniModuleChannelAddress(index2, Convert.ToInt32(s.Trim())));
                    }
                    for (var index3 = 128; (s = iniModule.ReadKey("Channel(" + index3 + ")")) != ""; ++index3)
                    {
                        module.AdditionalChannelInfo.Add(new CPXIniModuleChannelAddress(index3, Convert.ToInt32(s.Trim())));
                    }
                    module.ParamBytes = iniModule.ReadIntWithDefault("ParamBytes", -1);
                    var str2 = iniModule.ReadKey("ParamDefaults");
                    var strArray = str2.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    // A negative ParamBytes (-1 when absent) sizes the array to the number of
                    // defaults. Otherwise ParamBytes fixes the length and missing trailing bytes
                    // stay 0: ParamBytes 4 with "0A 01" gives {0x0A, 0x01, 0, 0). More defaults
                    // than ParamBytes make the loop run past the array and throw
                    // IndexOutOfRangeException.
                    if (module.ParamBytes < 0)
                    {
                        module.ParamDefaults = new byte[strArray.Length];
                    }
                    else
                    {
                        module.ParamDefaults = new byte[module.ParamBytes];
                    }
                    for (var index4 = 0; index4 < strArray.Length; ++index4)
                    {
                        module.ParamDefaults[index4] = Convert.ToByte(strArray[index4], 16);
                    }
                    module.ParamAddresses = this.GetParamAddresses(iniModule).ToList();
                    module.ReadOnlyParamAddresses = [];
                    // ReadOnly entries have five integers, like Param entries. The try covers only
                    // the parsing, because the read happens in the loop condition.
                    for (index2 = 1; (s = iniModule.ReadKey("ReadOnly(" + index2 + ")")) != ""; ++index2)
                    {
                        try
                        {
                            var str3 = s.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            module.ReadOnlyParamAddresses.Add(new CPXIniParamAddress(CPXIniParameterGroup.Param, Convert.ToInt32(str3[0].Trim()), Convert.ToInt32(str3[1].Trim()), Convert.ToInt32(str3[2].Trim()), Convert.ToInt32(str3[3].Trim()), Convert.ToInt32(str3[4].Trim())));
                        }
                        catch
                        {
                            throw new Exception("Malformed entry 'ReadOnly(" + index2 + ")' in section '" + iniModule.Name + "'.");
                        }
                    }
                    module.SysParamAddresses = [];
                    // SysParam entries have four integers and are stored in the ParamS group.
                    for (index2 = 1; (s = iniModule.ReadKey("SysParam(" + index2 + ")")) != ""; ++index2)
                    {
                        try
                        {
                            var strArray2 = s.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            module.SysParamAddresses.Add(new CPXIniParamAddress(CPXIniParameterGroup.ParamS, Convert.ToInt32(strArray2[0].Trim()), Convert.ToInt32(strArray2[1].Trim()), Convert.ToInt32(strArray2[2].Trim()), Convert.ToInt32(strArray2[3].Trim())));
                        }
                        catch
                        {
                            throw new Exception("Malformed entry 'SysParam(" + index2 + ")' in section '" + iniModule.Name + "'.");
                        }
                    }
                    module.ExcludeFrom = [];
                    // Names are comma-separated and trimmed: "A, B" gives A and B, and empty
                    // fields between adjacent commas are dropped.
                    var str4 = iniModule.ReadKey("$_exclude_from");
                    if (str4.Length > 0)
                    {
                        var strArray2 = str4.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        foreach (var str5 in strArray2)
                        {
                            module.ExcludeFrom.Add(str5.Trim());
                        }
                    }
                    module.CBusSyncSettings = [];
                    // Each entry has the form parameter id, default, offline access, online
                    // access. For example, "12, 0, R, RW" gives id 12, default 0, offline Read and
                    // online ReadWrite. An unknown access code becomes Undefined instead of an
                    // error; only missing fields or non-integer numbers throw, and that message
                    // names the key stem but not the index.
                    for (index2 = 1; (s = iniModule.ReadKey($"{CBusSyncEntry}({index2})")) != ""; ++index2)
                    {
                        try
                        {
                            var strArray2 = s.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            var setting = new CBusSyncSetting
                            {
                                ParameterId = Convert.ToInt32(strArray2[0].Trim()),
                                DefaultValue = Convert.ToInt32(strArray2[1].Trim()),
                                OfflineAccess = this.GetCBusSyncParamAccessRight(strArray2[2].Trim()),
                                OnlineAccess = this.GetCBusSyncParamAccessRight(strArray2[3].Trim()),
                            };
                            module.CBusSyncSettings.Add(setting);
                        }
                        catch
                        {
                            throw new Exception($"Malformed entry '{CBusSyncEntry}' in section '{iniModule.Name}'. Expected format: <parameterid>, <default value>, <offlineAccess>, <onlineAccess>");
                        }
                    }
                    // MaxIO is "inputs, outputs". Without the key both limits are 64; a value with
                    // one field throws IndexOutOfRangeException unwrapped.
                    var temp = iniModule.ReadKey("MaxIO");
                    if (temp.Length > 0)
                    {
                        var temps = temp.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        module.MaxInputs = Convert.ToInt32(temps[0].Trim());
                        module.MaxOutputs = Convert.ToInt32(temps[1].Trim());
                    }
                    else
                    {
                        module.MaxInputs = 64;
                        module.MaxOutputs = 64;
                    }
                    modules.Add(module);
                }
            }
        }
        return modules;
    }

    private AccessRight GetCBusSyncParamAccessRight(string accessRightString)
    {
        // Upper-casing makes the match case-insensitive: "rw" gives ReadWrite, while "WR" or an
        // empty string gives Undefined.
        accessRightString = accessRightString.ToUpper();
        if (accessRightString == CBusSyncAccessRight_Read)
        {
            return AccessRight.Read;
        }

        if (accessRightString == CBusSyncAccessRight_Write)
        {
            return AccessRight.Write;
        }

        if (accessRightString == CBusSyncAccessRight_ReadWrite)
        {
            return AccessRight.ReadWrite;
        }

        return AccessRight.Undefined;
    }

    /// <summary>
    /// Handles sections module1000 to module1999 and stores their number minus 1000, so module1003
    /// gets Id 3. Here the developer flag and Status are ignored, and Obsolete is recorded without
    /// dropping the module.
    /// </summary>
    private List<CPXIniCPModule> GetCPIModules()
    {
        var iniCpModuleList = new List<CPXIniCPModule>();
        foreach (var iniCpModule in this.iniFile.Sections.FindAll(section => section.Name.StartsWith("module")))
        {
            var cpxIniCpModule1 = new CPXIniCPModule();
            if (int.TryParse(iniCpModule.Name.Substring("module".Length), out var result))
            {
                var cpxIniCpModule2 = cpxIniCpModule1;
                cpxIniCpModule2.Id = result;
                if (cpxIniCpModule2.Id >= 1000 && cpxIniCpModule2.Id <= 1999)
                {
                    CPXIniText text;
                    string description;
                    cpxIniCpModule2.Id -= 1000;
                    cpxIniCpModule2.Text = new CPXIniText();
                    foreach (var language in this.languages)
                    {
                        cpxIniCpModule2.Text.Add(language, iniCpModule.ReadKey("Text", language, false).Trim('"'));
                    }
                    // Section module1000 (Id 0) gets only its texts; no channel or parameters are
                    // read for it.
                    if (cpxIniCpModule2.Id == 0)
                    {
                        iniCpModuleList.Add(cpxIniCpModule2);
                    }
                    else
                    {
                        var str = iniCpModule.ReadKey("Obsolete");
                        if (str != "")
                        {
                            cpxIniCpModule2.Obsolete = new Version(str);
                        }
                        // Only Channels(1) is read, and it is required. An empty or unquoted gb
                        // value fails the quote check and throws a bare Exception.
                        var line = iniCpModule.ReadKey("Channels(1)", "gb");
                        if (!line.StartsWith("\""))
                        {
                            throw new Exception();
                        }
                        text = new CPXIniText();
                        description = line.Substring(1, line.IndexOf("\",") - 1);
                        text.Add("gb", this.GetChannelDescription(description.Trim()));
                        // The de value is read without a check here; its description and its four
                        // numbers are used, with the same plus-3 skip as in GetModules.
                        line = iniCpModule.ReadKey("Channels(1)", "de");
                        description = line.Substring(1, line.IndexOf("\",") - 1);
                        line = line.Substring(description.Length + 3);
                        text.Add("de", this.GetChannelDescription(description.Trim()));
                        var strArray = line.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        cpxIniCpModule2.Channel = new CPXIniModuleChannel(text, Convert.ToInt32(strArray[0].Trim()), Convert.ToInt32(strArray[1].Trim()), Convert.ToInt32(strArray[2].Trim()), Convert.ToInt32(strArray[3].Trim()));
                        cpxIniCpModule2.ParamAddresses = this.GetParamAddresses(iniCpModule).ToList();
                        iniCpModuleList.Add(cpxIniCpModule2);
                    }
                }
            }
        }
        return iniCpModuleList;
    }

    /// <summary>
    /// Shared by GetModules and GetCPIModules. Reads Param(1), Param(2)… until the first empty
    /// value; each entry has five integers in the Param group. Any missing field or non-number is
    /// rethrown with the entry and section named.
    /// </summary>
    private IEnumerable<CPXIniParamAddress> GetParamAddresses(IniSection iniSection)
    {
        List<CPXIniParamAddress> iniParamAddressList = [];
        var index = 1;
        while (true)
        {
            try
            {
                var str = iniSection.ReadKey("Param(" + index + ")");
                if (str == "")
                {
                    break;
                }
                var strArray = str.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                iniParamAddressList.Add(new CPXIniParamAddress(CPXIniParameterGroup.Param, Convert.ToInt32(strArray[0].Trim()), Convert.ToInt32(strArray[1].Trim()), Convert.ToInt32(strArray[2].Trim()), Convert.ToInt32(strArray[3].Trim()), Convert.ToInt32(strArray[4].Trim())));
            }
            catch
            {
                throw new Exception("Malformed entry 'Param(" + index + ")' in section '" + iniSection.Name + "'.");
            }
            ++index;
        }
        return iniParamAddressList;
    }

    /// <summary>
    /// Turns each section of the chosen group into a parameter, with its texts, format,
    /// sub-parameter addresses, range, unit and text-list number. The section name minus the group
    /// prefix must convert to an integer, or the section is skipped without error.
    /// </summary>
    private List<CPXIniParameter> GetParameters(CPXIniParameterGroup group)
    {
        List<IniSection> iniSectionList;
        string sectionspecifier;
        switch (group)
        {
            case CPXIniParameterGroup.ParamS:
                iniSectionList = this.iniFile.Sections.FindAll(s => s.Name.StartsWith("params"));
                sectionspecifier = "params";
                break;
            case CPXIniParameterGroup.ParamT:
                iniSectionList = this.iniFile.Sections.FindAll(s => s.Name.StartsWith("paramt"));
                sectionspecifier = "paramt";
                break;
            case CPXIniParameterGroup.ParamC:
                iniSectionList = this.iniFile.Sections.FindAll(s => s.Name.StartsWith("paramc"));
                sectionspecifier = "paramc";
                break;
            // The Param group takes every "param…" section except those claimed by the other three
            // prefixes, so "param12" is included and "params3" is not.
            case CPXIniParameterGroup.Param:
            default:
                iniSectionList = this.iniFile.Sections.FindAll(s =>
                {
                    // The non-short-circuit | evaluates all three tests but gives the same result
                    // as ||.
                    if (s.Name.StartsWith("params") | s.Name.StartsWith("paramt") | s.Name.StartsWith("paramc"))
                    {
                        return false;
                    }
                    return s.Name.StartsWith("param") ? true : false;
                });
                sectionspecifier = "param";
                break;
        }
        var list = new List<CPXIniParameter>();
        foreach (var param in iniSectionList)
        {
            var iniParameter = new CPXIniParameter();
            iniParameter.Text = new CPXIniText();
            try
            {
                // A bare "param" section, or one with a non-numeric suffix, fails this conversion
                // and is skipped.
                iniParameter.Id = Convert.ToInt32(param.Name.Substring(sectionspecifier.Length));
            }
            catch
            {
                continue;
            }

            foreach (var language in this.languages)
            {
                iniParameter.Text.Add(language, param.ReadKey("Text", language, false).Trim('"'));
            }
            // The Format value is cast to CPXIniParamFormat without a range check, and a
            // conversion failure propagates unwrapped.
            iniParameter.Format = (CPXIniParamFormat)Convert.ToInt32(param.ReadKey("Format", null, false));
            iniParameter.SubParameterAddresses = new List<CPXIniParamAddress>();
            // Sub-parameter entries use the same five-integer form as GetParamAddresses and end at
            // the first empty Param(n).
            for (var index = 1; ; ++index)
            {
                try
                {
                    var s = param.ReadKey("Param(" + index + ")");
                    if (s == "")
                    {
                        break;
                    }
                    var temps = s.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    iniParameter.SubParameterAddresses.Add(new CPXIniParamAddress(CPXIniParameterGroup.Param, Convert.ToInt32(temps[0].Trim()), Convert.ToInt32(temps[1].Trim()), Convert.ToInt32(temps[2].Trim()), Convert.ToInt32(temps[3].Trim()), Convert.ToInt32(temps[4].Trim())));
                }
                catch
                {
                    throw new Exception("Malformed entry 'Param(" + index + ")' in section '" + param.Name + "'.");
                }
            }
            try
            {
                var str = param.ReadKey("Range");
                if (str == "")
                {
                    iniParameter.RangeType = CPXIniParamRangeType.ModuleBased;
                }
                else
                {
                    // Range forms: empty gives ModuleBased with no default; "3" gives ModuleBased
                    // with Default 3; "0 1-255" gives ParameterBased with Default 0, min 1 and max
                    // 255. "0 -10-20" splits at the last '-' into min -10 and max 20. A value
                    // containing '-' but no space, such as "-3", makes Substring throw; every
                    // failure is rethrown as a Range parsing error.
                    var s = str.Trim();
                    if (s.Contains("-"))
                    {
                        iniParameter.RangeType = CPXIniParamRangeType.ParameterBased;
                        iniParameter.Default = Convert.ToInt64(s.Substring(0, s.IndexOf(' ')));
                        s = s.Substring(s.IndexOf(' ')).Trim();
                        if (s.StartsWith("-"))
                        {
                            iniParameter.RangeMin = Convert.ToInt64(s.Substring(0, s.LastIndexOf('-')));
                            iniParameter.RangeMax = Convert.ToInt64(s.Substring(s.LastIndexOf('-') + 1));
                        }
                        else
                        {
                            var strArray = s.Split("-".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            iniParameter.RangeMin = Convert.ToInt64(strArray[0].Trim());
                            iniParameter.RangeMax = Convert.ToInt64(strArray[1].Trim());
                        }
                    }
                    else
                    {
                        iniParameter.RangeType = CPXIniParamRangeType.ModuleBased;
                        iniParameter.Default = Convert.ToInt64(s);
                    }
                }
            }
            catch
            {
                throw new Exception("Parsing error in 'Range' of '" + param.Name + "'.");
            }
            try
            {
                var temp = param.ReadKey("Unit");
                if (temp != "")
                {
                    var temps = temp.Split(',');
                    if (temp != "")
                    {
                        // The value is "unit id, a, b, c, d". The unit is looked up in Units by
                        // id, which builds Units if needed, and null is passed when no unit has
                        // that id. Fewer than five fields or a non-integer is rethrown as a Unit
                        // parsing error.
                        iniParameter.UnitAddress = new CPXIniUnitAddress(this.Units.Find(u => u.Id == Convert.ToInt32(temps[0])), Convert.ToInt32(temps[1]), Convert.ToInt32(temps[2]), Convert.ToInt32(temps[3]), Convert.ToInt32(temps[4]));
                    }
                }
            }
            catch
            {
                throw new Exception("Parsing error in 'Unit' of '" + param.Name + "'.");
            }
            // -1 means the parameter names no prmtext section. A non-numeric value throws
            // unwrapped.
            var str1 = param.ReadKey("PrmText");
            if (str1 == "")
            {
                iniParameter.TextNumber = -1;
            }
            else
            {
                iniParameter.TextNumber = Convert.ToInt32(str1);
            }

            list.Add(iniParameter);
        }
        return list;
    }

    /// <summary>
    /// Builds one text list per section named "prmtext" plus an integer. The filter uses the
    /// lowercase prefix, and the cut uses "PrmText", which has the same length.
    /// </summary>
    private List<CPXIniParamText> GetParameterTexts()
    {
        var iniParamTextList = new List<CPXIniParamText>();
        List<uint> uintList = [];
        foreach (var param in this.iniFile.Sections.FindAll(p => p.Name.StartsWith("prmtext")))
        {
            if (int.TryParse(param.Name.Substring("PrmText".Length), out int number))
            {
                var cpxIniParamText = new CPXIniParamText() { Id = number };
                uintList.Clear();
                // Entry numbers are collected from every key not starting with "gb", by trimming
                // the characters of "de_text()" from both ends: "de_text(12)" becomes 12. A key
                // that does not reduce to a number makes uint.Parse throw unwrapped.
                foreach (var key in param.Keys.Keys)
                {
                    if (!key.StartsWith("gb"))
                    {
                        uintList.Add(uint.Parse(key.Trim("de_text()".ToCharArray())));
                    }
                }
                // Sorting gives ascending entry numbers. The list is cleared for each section
                // because it is reused.
                uintList.Sort();

                cpxIniParamText.Items = new List<CPXIniParamTextEntry>();
                foreach (var index in uintList)
                {
                    var iniText = new CPXIniText();
                    foreach (var language in this.languages)
                    {
                        iniText.Add(language, param.ReadKey("Text(" + index + ")", language, false).Trim('"'));
                    }
                    // An entry whose text, after quote trimming, is exactly "#" in any language is
                    // left out of the list.
                    if (!(iniText).Any(x => x.Value == "#"))
                    {
                        cpxIniParamText.Items.Add(new CPXIniParamTextEntry(index, iniText));
                    }
                }
                iniParamTextList.Add(cpxIniParamText);
            }
        }
        return iniParamTextList;
    }

    /// <summary>
    /// Scans every code in [start, stop) one by one, so unlike the numbered-key loops a gap does
    /// not end the scan.
    /// </summary>
    private List<CPXIniError> GetErrorTexts(int start, int stop)
    {
        var errors = new List<CPXIniError>();
        var codes = this.iniFile.Sections.First(x => x.Name == "errorcodes");
        for (var i = start; i < stop; i++)
        {
            // A code counts only when its first-language text is non-empty, so a code with only gb
            // text is skipped.
            if (codes.ReadKey("Text(" + i.ToString() + ")", languages[0]) != "")
            {
                var cpxIniGroup = new CPXIniError();
                cpxIniGroup.Id = i;
                cpxIniGroup.Messages = new CPXIniText();
                for (var l = 0; l < languages.Length; l++)
                {
                    cpxIniGroup.Messages[languages[l]] = codes.ReadKey("Text(" + i.ToString() + ")", languages[l], false).Trim('"');
                }
                errors.Add(cpxIniGroup);
            }
        }
        return errors;
    }

    /// <summary>
    /// Builds one channel per section named "channel" plus an integer. Unit, Text and Format are
    /// each optional.
    /// </summary>
    private List<CPXIniChannel> GetChannels()
    {
        var channels = new List<CPXIniChannel>();
        var iniSectionList = this.iniFile.Sections.FindAll(section => section.Name.StartsWith("channel"));
        string[] tempArray;
        foreach (var section in iniSectionList)
        {
            if (int.TryParse(section.Name.Substring("Channel".Length), out var number))
            {
                var cpxIniChannel = new CPXIniChannel(number);
                // Same five-field unit form as parameters, but not wrapped: a bad field propagates
                // its own exception, and an unknown unit id gives a null unit.
                var temp = section.ReadKey("Unit");
                tempArray = temp.Split(',');
                if (temp != "")
                {
                    cpxIniChannel.UnitAddress = new CPXIniUnitAddress(this.Units.Find(u => u.Id == Convert.ToInt32(tempArray[0])), Convert.ToInt32(tempArray[1]), Convert.ToInt32(tempArray[2]), Convert.ToInt32(tempArray[3]), Convert.ToInt32(tempArray[4]));
                }

                // The texts are set only when the gb text is non-empty. Each language is trimmed
                // of whitespace and then of quotes.
                temp = section.ReadKey("Text", "gb");
                if (temp != "")
                {
                    var text = new CPXIniText();
                    foreach (var language in this.languages)
                    {
                        text.Add(language, section.ReadKey("Text", language, false).Trim().Trim("\"".ToCharArray()));
                    }
                    cpxIniChannel.SetText(text);
                }

                temp = section.ReadKey("Format");
                if (temp != "")
                {
                    cpxIniChannel.Format = (CPXIniParamFormat)int.Parse(temp);
                    // HasFormat marks that Format came from the section, since it is set only when
                    // the key is present.
                    cpxIniChannel.HasFormat = true;
                }
                channels.Add(cpxIniChannel);
            }
        }
        return channels;
    }

    /// <summary>
    /// Builds one unit per section named "unit" plus an integer. A section with no matching keys
    /// still yields a unit with an empty info list.
    /// </summary>
    private List<CPXIniUnit> GetUnits()
    {
        var units = new List<CPXIniUnit>();
        foreach (var iniSection in this.iniFile.Sections.FindAll(section => section.Name.StartsWith("unit")))
        {
            if (!int.TryParse(iniSection.Name.Substring("Unit".Length), out int unitNumber))
            {
                continue;
            }

            var unitInfo = new List<CPXIniUnitInfo>();
            // Unlike the section filters, this key filter ignores case.
            var src = iniSection.Keys.Where(p => p.Key.StartsWith("unit", StringComparison.OrdinalIgnoreCase));
            foreach (var kvp in src)
            {
                // The level is the first parenthesised number in the key, so "Unit(2)" gives 2;
                // keys without one are skipped.
                var match = System.Text.RegularExpressions.Regex.Match(kvp.Key, @"\((\d+)\)");
                if (!match.Success || !int.TryParse(match.Groups[1].Value, out var unitLevel))
                {
                    continue;
                }

                // The value holds three integers and a name with quotes trimmed from its ends:
                // `1,0,3,"mV"` gives 1, 0, 3 and mV. Fewer than four fields throws
                // IndexOutOfRangeException unwrapped.
                var parts = kvp.Value.Split(',');
                unitInfo.Add(new CPXIniUnitInfo(
                    unitLevel,
                    Convert.ToInt32(parts[0]),
                    Convert.ToInt32(parts[1]),
                    Convert.ToInt32(parts[2]),
                    parts[3].Trim("\"".ToCharArray())
                ));
            }

            // Info entries keep the order in which Keys enumerates them; they are not sorted by
            // level.
            units.Add(new CPXIniUnit(unitNumber, unitInfo));
        }

        return units;
    }
}
