// Stand-in for the outside library ICSharpCode.AvalonEdit: a plain WPF text box shows and edits
// the editor's TextDocument; only the members the program uses are here.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using ICSharpCode.AvalonEdit.Document;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    /// <summary>
    /// Shows the text of Document in its TextArea; the text area edits the document's Text through
    /// a two-way binding.
    /// </summary>
    public class TextEditor : ContentControl
    {
        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register(nameof(Document), typeof(TextDocument), typeof(TextEditor), new PropertyMetadata(OnDocumentChanged));

        public TextEditor()
        {
            TextArea = new TextArea();
            Content = TextArea;
            Document = new TextDocument(string.Empty);
        }

        public TextArea TextArea { get; }

        public TextDocument Document
        {
            get { return (TextDocument)GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return TextArea.IsReadOnly; }
            set { TextArea.IsReadOnly = value; }
        }

        public event EventHandler DocumentChanged;

        private static void OnDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextEditor editor = (TextEditor)d;
            editor.TextArea.SetBinding(TextBox.TextProperty, new Binding(nameof(TextDocument.Text))
            {
                Source = e.NewValue,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            editor.DocumentChanged?.Invoke(editor, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The editing surface of a TextEditor: a multi-line text box.
    /// </summary>
    public class TextArea : TextBox
    {
        public TextArea()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }
    }
}
