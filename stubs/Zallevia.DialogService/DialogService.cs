// Stand-in for the maker's outside library Zallevia.DialogService: the dialog service contract and
// the view models it fills; Zallevia.CustomWindow.ZalleviaDialogService shows the dialogs.
namespace Zallevia.DialogService
{
    public enum DialogResult
    {
        OK,
        Cancel
    }

    public interface IDialogService
    {
        Task<DialogResult> ShowOpenFileDialogAsync(FileDialogViewModel viewModel);
        Task<DialogResult> ShowSaveFileDialogAsync(FileDialogViewModel viewModel);
        Task<DialogResult> ShowFolderBrowserDialogAsync(FolderBrowserDialogViewModel viewModel);
        Task<DialogResult> ShowCustomDialogAsync(ICustomDialog dialog);
    }

    /// <summary>
    /// FileName is the suggested name before and the chosen file after the dialog.
    /// </summary>
    public class FileDialogViewModel
    {
        public string Title { get; set; }
        public string Filter { get; set; }
        public string InitialDirectory { get; set; }
        public bool CheckFileExists { get; set; } = true;
        public bool CheckPathExists { get; set; } = true;
        public string FileName { get; set; }
    }

    /// <summary>
    /// SelectedPath is the preselected folder before and the chosen folder after the dialog.
    /// </summary>
    public class FolderBrowserDialogViewModel
    {
        public string Title { get; set; }
        public string InitialDirectory { get; set; }
        public string SelectedPath { get; set; }
    }

    /// <summary>
    /// A dialog whose Content is shown in a window; the window closes when ClosingRequired fires.
    /// </summary>
    public interface ICustomDialog
    {
        string Caption { get; set; }
        object Content { get; set; }
        event EventHandler ClosingRequired;
        void FireClosingRequired();
    }

    public class CustomDialogViewModel : ICustomDialog
    {
        public string Caption { get; set; }
        public object Content { get; set; }
        public event EventHandler ClosingRequired;

        public void FireClosingRequired()
        {
            ClosingRequired?.Invoke(this, EventArgs.Empty);
        }
    }
}
