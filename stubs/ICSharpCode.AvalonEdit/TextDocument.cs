// Stand-in for the outside library ICSharpCode.AvalonEdit: the document is its text, with a
// change notice so a bound editor follows it.
using System.ComponentModel;

namespace ICSharpCode.AvalonEdit.Document
{
    public class TextDocument : INotifyPropertyChanged
    {
        private string text;

        public TextDocument(string initialText)
        {
            text = initialText;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
            }
        }
    }
}
