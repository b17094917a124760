/*
 * Loads the file named by the bound string into an AvalonEdit TextDocument. It returns null when
 * the name is null, does not end in "xml" (ignoring case under the current culture), or cannot be
 * read. Conversion back is not supported.
 */
using System;
using System.Globalization;
using System.IO;
using ICSharpCode.AvalonEdit.Document;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;


namespace AP_Tool.Views
{
    [ValueConversion(typeof(string), typeof(TextDocument))]
    public sealed class TextDocumentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                string? IODDFilename = value as string;
                if (IODDFilename is null || !IODDFilename.EndsWith("xml", StringComparison.CurrentCultureIgnoreCase))
                {
                    return null;
                }
                // The whole file is read synchronously on the UI thread every time the binding
                // converts.
                return new TextDocument(File.ReadAllText(IODDFilename));
            }
            catch { }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Unable to convert an IDocumentPaginatorSource to a string path.");
        }
    }
}
