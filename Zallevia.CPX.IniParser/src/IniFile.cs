/*
 * Reads an INI stream decoded as Windows-1252 and splits it into named sections, each a dictionary
 * of lowercase keys to trimmed values. Semicolons start comments, and square-bracket lines start
 * sections. IniSection then serves lookups, falling back from a language-prefixed key to a plain
 * key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;

namespace Zallevia.CPX.IniParser;

/// <summary>
/// Holds INI-File Contents
/// Ini file will be parsed and split in seperate Sections.
/// You can access the sections by the GetSection Method.
/// </summary>
/// <remarks></remarks>
class IniFile {
        public List<IniSection> Sections { get; set; }

        public IniFile(Stream iniFileStream) 
        {
            Sections = new List<IniSection>();

            StreamReader reader = null;
            try {
                // Code page 1252 is only available after the code-pages provider is registered.
                // Without this, GetEncoding(1252) throws on .NET Core.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                reader = new StreamReader(iniFileStream, Encoding.GetEncoding(1252));
                IniSection good = null;

                String line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();

                    if (line.StartsWith(";"))
                        continue;

                    int comment_pos;
                    // Everything from the first semicolon on is dropped, even inside a value, so
                    // "a = 5 ; note" becomes "a = 5".
                    if ((comment_pos = line.IndexOf(';')) != -1)
                        line = line.Substring(0, comment_pos).Trim();

                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        // A section is added only when the next header appears. The last one is
                        // added after the loop ends.
                        if (good != null)
                            Sections.Add(good);

                        good = new IniSection(line.Substring(1, line.Length - 2));
                    }
                    else
                    {
                        if (line.Length > 0)
                        {
                            int separator;
                            // Splits at the first '=', so the value may itself contain '='. Lines
                            // without '=' are ignored.
                            if ((separator = line.IndexOf("=")) != -1)
                            {
                                String key = line.Substring(0, separator).Trim().ToLower();
                                String value = line.Substring(separator + 1).Trim();

                                // Renames e_text keys to de_text, so ReadKey(name, "de") finds
                                // them through its language prefix.
                                if (key.StartsWith("e_text"))
                                    key = "d" + key;

                                try
                                {
                                    // A repeated key in one section makes Dictionary.Add throw.
                                    // The catch rethrows it with the section name added.
                                    good.Keys.Add(key, value);
                                }
                                catch (Exception ex)
                                {
                                    if (!String.IsNullOrWhiteSpace(good?.Name))
                                        throw new Exception("Error at section '" + good.Name + "' -> " + ex.Message, ex);
                                    else
                                        throw;
                                }
                            }
                        }
                    }
                }

                Sections.Add(good);
            } finally {
                // Closing the reader also closes the caller's stream.
                if (reader != null)
                    reader.Close();
            }
        }
    }

   class IniSection {
        public String Name;
        public Dictionary<string, string> Keys { get; private set; }

        public IniSection(String name)
        {
            Keys = new Dictionary<string, string>();
            Name = name.ToLower();
        }

        public Int32 ReadIntWithDefault(string key, Int32 def=0)
        {
            // Keys are stored lowercased, so lowering the key here makes lookups case-insensitive.
            key = key.ToLower();

            if (Keys.Keys.Contains(key))
                return int.Parse(Keys[key]);
            else
                return def;
        }

        public String ReadKey(String key, string preferredLanguage = null, Boolean optional = true)
        {
            key = key.ToLower();

            // With preferredLanguage "de" and key "Text", "de_text" is tried first, then "text".
            // If neither exists, the result is "" when optional, or an exception naming the
            // section when not.
            if ((preferredLanguage != null) && Keys.Keys.Contains($"{preferredLanguage}_{key}"))
                return Keys[$"{preferredLanguage}_{key}"];
            else if (Keys.Keys.Contains(key))
                return Keys[key];
            else if (optional)
                return "";
            else
                throw new Exception($"Section '{Name}' does not contain an entry for '{key}'.");
        }
    }
