/*
 * Renders syslog lines into the SysLogFlowDoc flow document and holds the bindable values for the
 * ENGP, status, safety and byte-count fields. AddToSyslogFlowDocument parses each line's level and
 * module and registers new ones in SyslogLevel and SyslogModules. It then drops lines the current
 * selection filters out, colours the level keyword, and passes the rest to
 * CreateParagraphWithRegex, which greys the parenthesised part that ends in a colon.
 * CreateParagraphWithLinks turns URLs and drive paths into hyperlinks whose clicks go to
 * OpenHyperlink. The properties wrap backing fields and raise change notifications, and the string
 * ones accept "0x"-prefixed hex or decimal text and parse it into a numeric field.
 */
using AP_Tool.ObjectModels;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace AP_Tool.ViewModels
{

    public partial class APNetworkViewModel : ObservableObject
    {
        /// <summary>
        /// Turns one log line into a Paragraph and appends it to SysLogFlowDoc unless the module or
        /// level filter rejects it. Setting skip_filter to true bypasses both filters, but newly
        /// seen levels and modules are still registered. Every exception is swallowed, and because
        /// Blocks.Add is the last step, a failure anywhere discards the whole line.
        /// </summary>
        public void AddToSyslogFlowDocument(string text, bool skip_filter = false)
        {
            try
            {
                // With no document there is nowhere to render, so the line is ignored before any
                // level or module is registered.
                if (SysLogFlowDoc == null) return;
                Paragraph paragraph = new Paragraph();
                // Margin 20 combined with TextIndent -20 gives a hanging indent: the first line
                // starts at the left edge and wrapped lines are indented by 20.
                paragraph.Margin = new Thickness(20, 0, 0, 0);
                paragraph.FontFamily = new FontFamily("Segoe UI");
                paragraph.FontSize = 12;
                paragraph.Padding = new Thickness(0);
                paragraph.TextAlignment = TextAlignment.Left;
                paragraph.TextIndent = -20;
                paragraph.IsHyphenationEnabled = true;

                // IndexOf finds the first occurrence, case-sensitive under the current culture,
                // and returns -1 when absent. Only positions 2 to 19 count below, so a keyword
                // that appears later in the message text does not colour the line.
                int debugIndex = text.IndexOf("DEBUG");
                int infoIndex = text.IndexOf("INFO");
                int warnIndex = text.IndexOf("WARN");
                int errorIndex = text.IndexOf("ERROR");
                // Greedy pattern that spans from the first '(' to the last ')' directly followed
                // by ':'. For " app(main): started" it matches "(main):", and for "a(b): c(d): e"
                // it matches "(b): c(d):" as one piece.
                string regex_pattern = @"\((.*)\)(:)";

                // Expects four digit groups separated by ':', ':' and any single character (the
                // dot is unescaped), then a space, an upper-case level, a space, and a module name
                // of letters, '_' or '-' directly followed by '('. For "12:00:01.123 INFO
                // app(main): started" this gives loglevel "INFO" and moduleName "app". The match
                // is not anchored, so it may start anywhere in the line.
                Regex regex = new Regex(@"(([0-9]+?):([0-9]+?):([0-9]+?).([0-9]+?)\s)(?<loglevel>[A-Z]+)\s(?<moduleName>[a-zA-Z_-]*)\(", RegexOptions.None);
                Run run;

                Match match = regex.Match(text);
                string loglevel = "";
                string module_name = "";
                try
                {
                    // On a failed match the named group is unsuccessful and its Value is empty, so
                    // loglevel stays empty and nothing is registered.
                    loglevel = match.Groups["loglevel"].Value;
                    // Levels are deduplicated by exact Name. A name seen for the first time is
                    // added with true passed to SyslogModule, and an empty name is never added. A
                    // null SyslogLevel throws here, and the catch only skips registration.
                    if (loglevel != "" && SyslogLevel.FirstOrDefault(e => e.Name == loglevel) == null)
                    {
                        SyslogLevel.Add(new SyslogModule(loglevel, true));
                    }
                }
                catch
                {

                }

                try
                {
                    // Modules are registered the same way as levels, keyed by exact Name in
                    // SyslogModules.
                    module_name = match.Groups["moduleName"].Value;
                    if (module_name != "" && SyslogModules.FirstOrDefault(e => e.Name == module_name) == null)
                    {
                        SyslogModules.Add(new SyslogModule(module_name, true));
                    }
                }
                catch { }

                // Both filters must pass. A selected entry named "All" lets every value through;
                // otherwise an entry with the parsed name must exist and be selected. A line with
                // no parsed module or level matches no entry added by this method, so it survives
                // only through a selected "All".
                if (!skip_filter)
                {

                    // When the collection is null this filter is skipped rather than rejecting the
                    // line; the level check below behaves the same way.
                    if (SyslogModules != null)
                    {
                        if (SyslogModules.FirstOrDefault(e => e.Name == "All" && e.IsSelected) == null)
                        {
                            if (SyslogModules.FirstOrDefault(e => e.Name == module_name && e.IsSelected) == null)
                            {
                                return;
                            }
                        }
                    }
                    if (SyslogLevel != null)
                    {
                        if (SyslogLevel.FirstOrDefault(e => e.Name == "All" && e.IsSelected) == null)
                        {
                            if (SyslogLevel.FirstOrDefault(e => e.Name == loglevel && e.IsSelected) == null)
                            {
                                return;
                            }
                        }
                    }
                }

                // Branch order, not position, decides which keyword colours the line: INFO is
                // tried first, then DEBUG, WARN and ERROR. For "12:00:01.123 INFO app(main):
                // started", infoIndex is 13. The plain prefix is characters 0 to 11, the green run
                // is " INFO" starting at 12 for five characters, and the text from 17, "
                // app(main): started", goes to CreateParagraphWithRegex.
                if (infoIndex > 1 && infoIndex < 20)
                {
                    // Substring(0, index - 1) leaves out the character just before the keyword;
                    // that character is taken into the coloured run instead.
                    paragraph.Inlines.Add(new Run(text.Substring(0, infoIndex - 1)));
                    run = new Run(text.Substring(infoIndex - 1, 5));
                    run.Foreground = Brushes.Green;
                    paragraph.Inlines.Add(run);
                    // Skipping infoIndex + 4 passes over the four letters, so the remainder keeps
                    // its leading space.
                    CreateParagraphWithRegex(text.Substring(infoIndex + 4, text.Length - (infoIndex + 4)), regex_pattern, ref paragraph);
                }
                else if (debugIndex > 1 && debugIndex < 20)
                {
                    // DEBUG has five letters, so six characters are coloured and the remainder
                    // starts five characters past debugIndex.
                    paragraph.Inlines.Add(new Run(text.Substring(0, debugIndex - 1)));
                    run = new Run(text.Substring(debugIndex - 1, 6));
                    run.Foreground = Brushes.LightBlue;
                    paragraph.Inlines.Add(run);
                    CreateParagraphWithRegex(text.Substring(debugIndex + 5, text.Length - (debugIndex + 5)), regex_pattern, ref paragraph);
                }
                else if (warnIndex > 1 && warnIndex < 20)
                {
                    paragraph.Inlines.Add(new Run(text.Substring(0, warnIndex - 1)));
                    run = new Run(text.Substring(warnIndex - 1, 5));
                    // The hex colour string is converted to a new Brush on every warning line.
                    BrushConverter converter = new BrushConverter();
                    run.Foreground = (Brush)converter.ConvertFromString("#FEDD00");
                    paragraph.Inlines.Add(run);
                    CreateParagraphWithRegex(text.Substring(warnIndex + 4, text.Length - (warnIndex + 4)), regex_pattern, ref paragraph);
                }
                else if (errorIndex > 1 && errorIndex < 20)
                {
                    // ERROR, like DEBUG, needs a six-character run and a remainder starting five
                    // characters past the index.
                    paragraph.Inlines.Add(new Run(text.Substring(0, errorIndex - 1)));
                    run = new Run(text.Substring(errorIndex - 1, 6));
                    run.Foreground = Brushes.Red;
                    paragraph.Inlines.Add(run);
                    CreateParagraphWithRegex(text.Substring(errorIndex + 5, text.Length - (errorIndex + 5)), regex_pattern, ref paragraph);
                }
                else
                {
                    // Without a level keyword inside the window, the whole line, timestamp
                    // included, goes through the grey highlighting.
                    CreateParagraphWithRegex(text, regex_pattern, ref paragraph);
                }

                SysLogFlowDoc.Blocks.Add(paragraph);
            }
            catch { }
        }

        /// <summary>
        /// Appends text to the paragraph as plain runs and gray runs, one gray run for each match
        /// of pattern, compared case-insensitively. Matches arrive left to right without overlap,
        /// so start never passes the next match and every gap length is non-negative. Gaps and the
        /// tail may become empty runs.
        /// </summary>
        void CreateParagraphWithRegex(string text, string pattern, ref Paragraph paragraph)
        {
            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
            MatchCollection matches = regex.Matches(text);

            if (matches == null || matches.Count == 0)
            {
                // no match => return input as it is
                paragraph.Inlines.Add(text);

                return;
            }

            // start tracks the end of the previous match, so each iteration emits the gap since
            // then followed by the match itself.
            int start = 0;
            foreach (Match match in matches)
            {
                paragraph.Inlines.Add(new Run(text.Substring(start, match.Index - start)));
                Run run = new Run(text.Substring(match.Index, match.Length));

                run.Foreground = Brushes.Gray;
                paragraph.Inlines.Add(run);
                start = match.Index + match.Length;
            }
            // The tail begins at the same position start holds after the loop. For "(main):
            // started", the match at 0 with length 7 leaves the tail " started".
            paragraph.Inlines.Add(new Run(text.Substring(matches[matches.Count - 1].Index + matches[matches.Count - 1].Length,
                text.Length - (matches[matches.Count - 1].Index + matches[matches.Count - 1].Length))));
        }

        /// <summary>
        /// Appends text to the paragraph with every match turned into a clickable Hyperlink whose
        /// NavigateUri is the matched text. The gaps become plain runs, using the same gap-and-tail
        /// walk as CreateParagraphWithRegex.
        /// </summary>
        void CreateParagraphWithLinks(string text, ref Paragraph paragraph)
        {
            // The first alternative accepts http, https or ftp with a host whose last label has
            // two or three letters, or a dotted four-number address, then an optional port and a
            // run of path characters. The second takes a drive letter and ':\', then greedily
            // everything up to the last '.' followed by word characters. So "see C:\logs\a.txt and
            // b.log" yields "C:\logs\a.txt and b.log".
            Regex regex = new Regex(@"((http|https|ftp)\://(([a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,3})|(\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b))(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&%\$#\=~])*)|([a-zA-Z]:\\(.*)\.\w*)", RegexOptions.IgnoreCase);
            MatchCollection matches = regex.Matches(text);

            if (matches == null || matches.Count == 0)
            {
                // no match => return input as it is
                paragraph.Inlines.Add(text);

                return;
            }

            int start = 0;
            foreach (Match match in matches)
            {
                paragraph.Inlines.Add(new Run(text.Substring(start, match.Index - start)));
                Hyperlink hyper = new Hyperlink(new Run(text.Substring(match.Index, match.Length)));
                // new Uri throws UriFormatException for text it cannot parse, and nothing in this
                // method catches it, so the exception reaches the caller. A drive path such as
                // C:\logs\a.txt parses as an absolute file URI.
                hyper.NavigateUri = new Uri(text.Substring(match.Index, match.Length));
                hyper.IsEnabled = true;
                // OpenHyperlink handles Click and decides whether the target is actually opened.
                hyper.Click += OpenHyperlink;
                paragraph.Inlines.Add(hyper);
                start = match.Index + match.Length;
            }
            paragraph.Inlines.Add(new Run(text.Substring(matches[matches.Count - 1].Index + matches[matches.Count - 1].Length,
                text.Length - (matches[matches.Count - 1].Index + matches[matches.Count - 1].Length))));
        }

        /// <summary>
        /// Opens a clicked link's target through the shell. Only absolute URIs with scheme http,
        /// https or file are started, so ftp links built by CreateParagraphWithLinks are displayed
        /// but open nothing here. Failures when starting are swallowed.
        /// </summary>
        public void OpenHyperlink(object sender, EventArgs e)
        {
            var link = sender as Hyperlink;
            if (link == null) return;

            Uri url = link.NavigateUri;

            try
            {
                if (url.IsAbsoluteUri)
                {
                    if (url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps || url.Scheme == Uri.UriSchemeFile)
                    {
                        // UseShellExecute true lets the operating system choose the program for
                        // the URL or file instead of treating it as an executable path.
                        Process.Start(new ProcessStartInfo(url.AbsoluteUri) { UseShellExecute = true });
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Like most properties below, the setter stores the value and raises PropertyChanged on
        /// every write, even when nothing changed. Where the name is passed as a string literal, it
        /// must match the property name exactly or bindings are not notified; the setters that use
        /// nameof stay correct after a rename.
        /// </summary>
        public ushort APSystemState
        {
            get => _ap_systemstate;
            set
            {
                _ap_systemstate = value;
                OnPropertyChanged("APSystemState");
            }
        }

        public string parseMetaData
        {
            get => _parse_meta_data;
            set
            {
                _parse_meta_data = value;
                OnPropertyChanged("parseMetaData");
            }
        }

        public bool IsParseApdd
        {
            get => is_parse_apdd;
            set
            {
                is_parse_apdd = value;
                OnPropertyChanged(nameof(IsParseApdd));
            }
        }
        /// <summary>
        /// Selecting a variant also refreshes parseMetaData from apdd_parse_handling when both are
        /// non-null, which raises parseMetaData's notification before this property's own. Setting
        /// null leaves parseMetaData as it was.
        /// </summary>
        public string SelectedApddParseVariant
        {
            get => selected_apdd_parse_variant;
            set
            {
                selected_apdd_parse_variant = value;
                if(apdd_parse_handling!=null && selected_apdd_parse_variant!=null)
                {
                    parseMetaData = apdd_parse_handling.getMetaDataVariant(selected_apdd_parse_variant);
                }
                OnPropertyChanged(nameof(SelectedApddParseVariant));
            }
        }

        public List<string> SelectedApddParseVariantList
        {
            get => selected_apdd_parse_variant_list;
            set
            {
                selected_apdd_parse_variant_list = value;
                OnPropertyChanged(nameof(SelectedApddParseVariantList));
            }
        }
        public uint ENGP_Address
        {
            get => _engp_address;
            set
            {
                _engp_address = value;
                OnPropertyChanged("ENGP_Address");
            }
        }

        public uint ENGP_ParameterID
        {
            get => _engp_parameterid;
            set
            {

                _engp_parameterid = value;

                OnPropertyChanged("ENGP_ParameterID");


            }
        }
        /// <summary>
        /// Text with a "0x" prefix, matched case-insensitively, is parsed as hex and anything else
        /// as decimal, with the result written straight into _engp_parameterid; the text itself is
        /// kept as entered. "0x1A" and "26" both give 26, while "0x", "xyz" or "-1" make TryParse
        /// fail and store 0. The numeric field changes without raising ENGP_ParameterID's
        /// notification, and a null value throws from StartsWith.
        /// </summary>
        public string ENGP_ParameterIDString
        {
            get => _engp_parameteridstring;
            set
            {

                if (value.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
                {
                    _ = uint.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out _engp_parameterid);
                    _engp_parameteridstring = value;
                }
                else
                {
                    _ = uint.TryParse(value, out _engp_parameterid);
                    _engp_parameteridstring = value;
                }

                OnPropertyChanged("ENGP_ParameterIDString");


            }
        }

        public uint ENGP_FileID
        {
            get => _engp_fileid;
            set
            {
                _engp_fileid = value;
                OnPropertyChanged("ENGP_FileID");
            }
        }
        /// <summary>
        /// Same hex-or-decimal parsing as ENGP_ParameterIDString; it writes _engp_fileid without
        /// notifying ENGP_FileID.
        /// </summary>
        public string ENGP_FileIDString
        {
            get => _engp_fileidstring;
            set
            {
                if (value.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
                {
                    _ = uint.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out _engp_fileid);
                    _engp_fileidstring = value;
                }
                else
                {
                    _ = uint.TryParse(value, out _engp_fileid);
                    _engp_fileidstring = value;
                }
                OnPropertyChanged("ENGP_FileIDString");
            }
        }

        public string ENGP_FileNameString
        {
            get => _engp_filenamestring;
            set
            {
                _engp_filenamestring = value;
                OnPropertyChanged("ENGP_FileNameString");
            }
        }

        /// <summary>
        /// Parses like the other id strings into _engp_fileid_raw, then resets the related raw file
        /// settings through their own setters, each raising its own notification before this one.
        /// The test is on the text, so only exactly "1" picks the first preset; "0x1" or "01" also
        /// parse to 1 but take the else branch.
        /// </summary>
        public string ENGP_FileIDString_Raw
        {
            get => _engp_fileidstring_raw;
            set
            {
                if (value.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
                {
                    _ = uint.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out _engp_fileid_raw);
                    _engp_fileidstring_raw = value;
                }
                else
                {
                    _ = uint.TryParse(value, out _engp_fileid_raw);
                    _engp_fileidstring_raw = value;
                }
                if (_engp_fileidstring_raw == "1")
                {
                    ENGP_WriteLength_Raw = false;
                    // These values go through the hex-or-decimal setters: "2048" parses to 2048
                    // and "0x10000" to 65536.
                    ENGP_File_Erase_Block_Size_Raw = "2048";
                    ENGP_File_Erase_Raw = true;
                    ENGP_FileStartString_Raw = "0x10000";
                }
                else
                {
                    ENGP_WriteLength_Raw = true;
                    ENGP_File_Erase_Block_Size_Raw = "0";
                    ENGP_File_Erase_Raw = false;
                    // Here the erase size "0" parses to 0 and the start "0x04" parses to 4.
                    ENGP_FileStartString_Raw = "0x04";
                }
                OnPropertyChanged("ENGP_FileIDString_Raw");
            }
        }

        /// <summary>
        /// The text is kept as entered and parsed into _engp_filestart_raw, with 0 stored when
        /// parsing fails.
        /// </summary>
        public string ENGP_FileStartString_Raw
        {
            get => _engp_filestartstring_raw;
            set
            {
                if (value.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
                {
                    _ = uint.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out _engp_filestart_raw);
                    _engp_filestartstring_raw = value;
                }
                else
                {
                    _ = uint.TryParse(value, out _engp_filestart_raw);
                    _engp_filestartstring_raw = value;
                }
                OnPropertyChanged("ENGP_FileStartString_Raw");
            }
        }

        /// <summary>
        /// Parsed into _engp_filelength_raw by the same rule; "0x" with no digits gives 0.
        /// </summary>
        public string ENGP_FileLengthString_Raw
        {
            get => _engp_filelengthstring_raw;
            set
            {
                if (value.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
                {
                    _ = uint.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out _engp_filelength_raw);
                    _engp_filelengthstring_raw = value;
                }
                else
                {
                    _ = uint.TryParse(value, out _engp_filelength_raw);
                    _engp_filelengthstring_raw = value;
                }
                OnPropertyChanged("ENGP_FileLengthString_Raw");
            }
        }

        /// <summary>
        /// Same rule, with the result going into _engp_blockfilelength_raw.
        /// </summary>
        public string ENGP_BlockFileLengthString_Raw
        {
            get => _engp_blockfilelengthstring_raw;
            set
            {
                if (value.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
                {
                    _ = uint.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out _engp_blockfilelength_raw);
                    _engp_blockfilelengthstring_raw = value;
                }
                else
                {
                    _ = uint.TryParse(value, out _engp_blockfilelength_raw);
                    _engp_blockfilelengthstring_raw = value;
                }
                OnPropertyChanged("ENGP_BlockFileLengthString_Raw");
            }
        }

        /// <summary>
        /// Same rule, but the parsed number goes into _engp_eraseblocklength_raw, a field whose
        /// name differs from this property's.
        /// </summary>
        public string ENGP_File_Erase_Block_Size_Raw
        {
            get => _engp_file_erase_block_size_raw;
            set
            {
                if (value.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
                {
                    _ = uint.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out _engp_eraseblocklength_raw);
                    _engp_file_erase_block_size_raw = value;
                }
                else
                {
                    _ = uint.TryParse(value, out _engp_eraseblocklength_raw);
                    _engp_file_erase_block_size_raw = value;
                }
                OnPropertyChanged("ENGP_File_Erase_Block_Size_Raw");
            }
        }

        /// <summary>
        /// Overwritten by the ENGP_FileIDString_Raw presets: set to true only when the raw file id
        /// text is exactly "1".
        /// </summary>
        public bool ENGP_File_Erase_Raw
        {
            get => _engp_file_erase_raw;
            set
            {
                _engp_file_erase_raw = value;
                OnPropertyChanged("ENGP_File_Erase_Raw");
            }
        }

        public bool ENGP_VerifyWrite_Raw
        {
            get => _engp_verifywrite_raw;
            set
            {
                _engp_verifywrite_raw = value;
                OnPropertyChanged("ENGP_VerifyWrite_Raw");
            }
        }

        /// <summary>
        /// Also toggled by the ENGP_FileIDString_Raw presets, so any earlier value is replaced
        /// whenever the raw file id text is set.
        /// </summary>
        public bool ENGP_WriteLength_Raw
        {
            get => _engp_writelength_raw;
            set
            {
                _engp_writelength_raw = value;
                OnPropertyChanged("ENGP_WriteLength_Raw");
            }
        }


        /// <summary>
        /// Parses into a ushort, so values above 65535, such as "70000" or "0x10000", fail and
        /// leave _engp_apresetdelay at 0. Unlike most setters here, it returns early when the text
        /// is unchanged, so entering the same text again neither reparses nor notifies.
        /// </summary>
        public string ENGP_APResetDelayString
        {
            get => _engp_ap_reset_delay_string;
            set
            {
                if (Equals(value, _engp_ap_reset_delay_string)) return;

                if (value.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
                {
                    _ = ushort.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out _engp_apresetdelay);
                    _engp_ap_reset_delay_string = value;
                }
                else
                {
                    _ = ushort.TryParse(value, out _engp_apresetdelay);
                    _engp_ap_reset_delay_string = value;
                }
                OnPropertyChanged("ENGP_APResetDelayString");
            }
        }

        /// <summary>
        /// Notifies only when the flag actually changes.
        /// </summary>
        public bool ENGP_APResetFactory
        {
            get => _engp_ap_reset_factory;
            set
            {
                if (Equals(value, _engp_ap_reset_factory)) return;
                _engp_ap_reset_factory = value;
                OnPropertyChanged("ENGP_APResetFactory");
            }
        }

        public uint ENGP_MethodID
        {
            get => _engp_methodid;
            set
            {
                _engp_methodid = value;

                OnPropertyChanged("ENGP_MethodID");
            }
        }
        /// <summary>
        /// Same hex-or-decimal rule as the other id strings; it writes _engp_methodid without
        /// raising ENGP_MethodID's notification.
        /// </summary>
        public string ENGP_MethodIDString
        {
            get => _engp_methodidstring;
            set
            {

                if (value.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
                {
                    _ = uint.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out _engp_methodid);
                    _engp_methodidstring = value;
                }
                else
                {
                    _ = uint.TryParse(value, out _engp_methodid);
                    _engp_methodidstring = value;
                }

                OnPropertyChanged("ENGP_MethodIDString");
            }
        }
        public ushort ENGP_SystemState
        {
            get => _engp_systemstate;
            set
            {
                _engp_systemstate = value;
                OnPropertyChanged("ENGP_SystemState");
            }
        }
        /// <summary>
        /// The status setters from here on store any int as given and notify on each write. The
        /// exceptions are ResetDeviceStatus, FileWriteStatus and FileWriteRawStatus, which notify
        /// only when the value changes.
        /// </summary>
        public int SetSystemStateStatus
        {
            get => _setsystemstatestatus;
            set
            {
                _setsystemstatestatus = value;
                OnPropertyChanged("SetSystemStateStatus");
            }
        }
        public int GetSystemStateStatus
        {
            get => _getsystemstatestatus;
            set
            {
                _getsystemstatestatus = value;
                OnPropertyChanged("GetSystemStateStatus");
            }
        }
        public int RestartSystemStatus
        {
            get => _restartsystemstatus;
            set
            {
                _restartsystemstatus = value;
                OnPropertyChanged("RestartSystemStatus");
            }
        }
        public int APRestartSystemStatus
        {
            get => _ap_restartsystemstatus;
            set
            {
                _ap_restartsystemstatus = value;
                OnPropertyChanged("APRestartSystemStatus");
            }
        }
        public int APResetErrorStatus
        {
            get => _ap_reset_error_status;
            set
            {
                _ap_reset_error_status = value;
                OnPropertyChanged("APResetErrorStatus");
            }
        }


        /// <summary>
        /// Equality guard: writing the current status again raises no notification.
        /// </summary>
        public int ResetDeviceStatus
        {
            get => _resetdevicestatus;
            set
            {
                if (Equals(value, _resetdevicestatus)) return;
                _resetdevicestatus = value;
                OnPropertyChanged("ResetDeviceStatus");
            }
        }

        public int FileReadStatus
        {
            get => _filereadstatus;
            set
            {
                _filereadstatus = value;
                OnPropertyChanged("FileReadStatus");
            }
        }
        public int FileRead2Status
        {
            get => _fileread2status;
            set
            {
                _fileread2status = value;
                OnPropertyChanged("FileRead2Status");
            }
        }
        public int FileWrite2Status
        {
            get => _filewrite2status;
            set
            {
                _filewrite2status = value;
                OnPropertyChanged("FileWrite2Status");
            }
        }
        /// <summary>
        /// Writing the same status again raises nothing, unlike FileReadStatus, which notifies on
        /// every write.
        /// </summary>
        public int FileWriteStatus
        {
            get => _filewritestatus;
            set
            {
                if (value != _filewritestatus)
                {
                    _filewritestatus = value;
                    OnPropertyChanged("FileWriteStatus");
                }

            }
        }

        public int FileReadRawStatus
        {
            get => _filereadrawstatus;
            set
            {
                _filereadrawstatus = value;
                OnPropertyChanged("FileReadRawStatus");
            }
        }

        /// <summary>
        /// Notifies only on change, like FileWriteStatus.
        /// </summary>
        public int FileWriteRawStatus
        {
            get => _filewriterawstatus;
            set
            {
                if (value != _filewriterawstatus)
                {
                    _filewriterawstatus = value;
                    OnPropertyChanged("FileWriteRawStatus");
                }
            }
        }

        public int ParamReadStatus
        {
            get => _paramreadstatus;
            set
            {
                _paramreadstatus = value;
                OnPropertyChanged("ParamReadStatus");
            }
        }

        public int ParamWriteStatus
        {
            get => _paramwritestatus;
            set
            {
                _paramwritestatus = value;
                OnPropertyChanged("ParamWriteStatus");
            }
        }

        public ushort Safety_SrcAdr
        {
            get => _safety_src_adr;
            set
            {
                _safety_src_adr = value;
                OnPropertyChanged("Safety_SrcAdr");
            }
        }
        public ushort Safety_DstAdr
        {
            get => _safety_dst_adr;
            set
            {
                _safety_dst_adr = value;
                OnPropertyChanged("Safety_DstAdr");
            }
        }
        public int SafetyType2Status
        {
            get => _safety_type2_status;
            set
            {
                _safety_type2_status = value;
                OnPropertyChanged("SafetyType2Status");
            }
        }

        public uint ENGP_IOLinkVariant
        {
            get => _engp_iolinkvariant;
            set
            {
                _engp_iolinkvariant = value;
                OnPropertyChanged("ENGP_IOLinkVariant");
            }
        }

        /// <summary>
        /// The only setter in this class part that raises no notification, so bindings do not see
        /// changes made from code.
        /// </summary>
        public uint ENGP_ParameterInst
        {
            get => _engp_parameterinst;
            set
            {
                _engp_parameterinst = value;
            }
        }

        public ushort OutBytes
        {
            get => _outbytes;
            set
            {
                _outbytes = value;
                OnPropertyChanged("OutBytes");
            }
        }
        public ushort InBytes
        {
            get => _inbytes;
            set
            {
                _inbytes = value;
                OnPropertyChanged("InBytes");
            }
        }
        public ushort OutWordBytes
        {
            get => _outwordbytes;
            set
            {
                _outwordbytes = value;
                OnPropertyChanged("OutWordBytes");
            }
        }
        public ushort InWordBytes
        {
            get => _inwordbytes;
            set
            {
                _inwordbytes = value;
                OnPropertyChanged("InWordBytes");
            }
        }
        public string ENGP_Data
        {
            get => _engp_data;
            set
            {
                _engp_data = value;
                OnPropertyChanged("ENGP_Data");
            }
        }

        public string ENGP_RequestRawData
        {
            get => _engp_request_rawdata;
            set
            {
                _engp_request_rawdata = value;
                OnPropertyChanged("ENGP_RequestRawData");
            }
        }

        public string ENGP_ResponseRawData
        {
            get => _engp_response_rawdata;
            set
            {
                _engp_response_rawdata = value;
                OnPropertyChanged("ENGP_ResponseRawData");
            }
        }
        /// <summary>
        /// The decoded data strings notify only when the string value differs; their _Encoded
        /// counterparts notify on every set.
        /// </summary>
        public string ENGP_FullDiagImage_Data
        {
            get => _engp_fulldiagimage_data;
            set
            {
                if (_engp_fulldiagimage_data != value)
                {
                    _engp_fulldiagimage_data = value;
                    OnPropertyChanged("ENGP_FullDiagImage_Data");
                }
            }
        }

        /// <summary>
        /// Notifies on every set, even when the text is the same.
        /// </summary>
        public string ENGP_FullDiagImage_Data_Encoded
        {
            get => _engp_fulldiagimage_data_encoded;
            set
            {
                _engp_fulldiagimage_data_encoded = value;
                OnPropertyChanged(nameof(ENGP_FullDiagImage_Data_Encoded));
            }
        }

        public string ENGP_APBasicInfo_Data
        {
            get => _engp_ap_basic_info_data;
            set
            {
                if (_engp_ap_basic_info_data != value)
                {
                    _engp_ap_basic_info_data = value;
                    OnPropertyChanged(nameof(ENGP_APBasicInfo_Data));
                }
            }
        }

        public string ENGP_APBasicInfo_Data_Encoded
        {
            get => _engp_ap_basic_info_data_encoded;
            set
            {
                _engp_ap_basic_info_data_encoded = value;
                OnPropertyChanged(nameof(ENGP_APBasicInfo_Data_Encoded));
            }
        }

        public string ENGP_APInfoMem_Data
        {
            get => _engp_ap_info_mem_data;
            set
            {
                if (_engp_ap_info_mem_data != value)
                {
                    _engp_ap_info_mem_data = value;
                    OnPropertyChanged(nameof(ENGP_APInfoMem_Data));
                }
            }
        }

        public string ENGP_APInfoMem_Data_Encoded
        {
            get => _engp_ap_info_mem_data_encoded;
            set
            {
                _engp_ap_info_mem_data_encoded = value;
                OnPropertyChanged(nameof(ENGP_APInfoMem_Data_Encoded));
            }
        }

        public string ENGTSystemState
        {
            get => _engtsystemstate;
            set
            {
                _engtsystemstate = value;
                OnPropertyChanged(nameof(ENGTSystemState));
            }
        }

        /// <summary>
        /// Replacing the whole collection notifies here; changes inside the ObservableCollection
        /// are reported by the collection itself.
        /// </summary>
        public ObservableCollection<string> ENGP_Type
        {
            get => _engp_type;
            set
            {
                _engp_type = value;
                OnPropertyChanged(nameof(ENGP_Type));
            }
        }
    };

}
