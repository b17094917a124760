// Stand-in for the outside library ICSharpCode.AvalonEdit: the folding manager keeps the folds
// computed for a text area; this stand-in draws no folding margin.
using System.IO;
using System.Xml;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Folding
{
    public class FoldingManager
    {
        private FoldingManager(TextArea textArea)
        {
            TextArea = textArea;
        }

        internal TextArea TextArea { get; private set; }

        /// <summary>
        /// Start and end offsets in the document text, from '&lt;' of the start tag to after '&gt;'
        /// of the end tag.
        /// </summary>
        internal List<(int StartOffset, int EndOffset)> Foldings { get; } = new List<(int StartOffset, int EndOffset)>();

        public static FoldingManager Install(TextArea textArea)
        {
            return new FoldingManager(textArea);
        }

        public static void Uninstall(FoldingManager manager)
        {
            manager.Foldings.Clear();
            manager.TextArea = null;
        }
    }

    /// <summary>
    /// Folds every XML element that spans more than one line.
    /// </summary>
    public class XmlFoldingStrategy
    {
        public void UpdateFoldings(FoldingManager manager, TextDocument document)
        {
            string text = document.Text;
            List<int> lineStarts = new List<int> { 0 };
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\n')
                    lineStarts.Add(i + 1);
            }

            manager.Foldings.Clear();
            Stack<(int Offset, int Line)> openElements = new Stack<(int Offset, int Line)>();
            using (XmlReader reader = XmlReader.Create(new StringReader(text)))
            {
                IXmlLineInfo lineInfo = (IXmlLineInfo)reader;
                while (reader.Read())
                {
                    // The reader's position is that of the name, just after "<" or "</".
                    int nameOffset = lineStarts[lineInfo.LineNumber - 1] + lineInfo.LinePosition - 1;
                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        openElements.Push((nameOffset - 1, lineInfo.LineNumber));
                    }
                    else if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        (int startOffset, int startLine) = openElements.Pop();
                        if (lineInfo.LineNumber > startLine)
                            manager.Foldings.Add((startOffset, text.IndexOf('>', nameOffset) + 1));
                    }
                }
            }
        }
    }
}
