// Stand-in for the maker's outside library Zallevia.CustomWindow: shows the standard file and
// folder dialogs and hosts a custom dialog's content in a window.
using System.Windows;
using Microsoft.Win32;
using Zallevia.DialogService;

namespace Zallevia.CustomWindow
{
    public class ZalleviaDialogService : IDialogService
    {
        public Task<DialogResult> ShowOpenFileDialogAsync(FileDialogViewModel viewModel)
        {
            return ShowFileDialog(new OpenFileDialog(), viewModel);
        }

        public Task<DialogResult> ShowSaveFileDialogAsync(FileDialogViewModel viewModel)
        {
            return ShowFileDialog(new SaveFileDialog(), viewModel);
        }

        private static Task<DialogResult> ShowFileDialog(FileDialog dialog, FileDialogViewModel viewModel)
        {
            dialog.Title = viewModel.Title;
            dialog.Filter = viewModel.Filter;
            dialog.InitialDirectory = viewModel.InitialDirectory;
            dialog.CheckFileExists = viewModel.CheckFileExists;
            dialog.CheckPathExists = viewModel.CheckPathExists;
            dialog.FileName = viewModel.FileName;
            if (dialog.ShowDialog() != true)
                return Task.FromResult(DialogResult.Cancel);
            viewModel.FileName = dialog.FileName;
            return Task.FromResult(DialogResult.OK);
        }

        public Task<DialogResult> ShowFolderBrowserDialogAsync(FolderBrowserDialogViewModel viewModel)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = viewModel.Title,
                UseDescriptionForTitle = true,
                InitialDirectory = viewModel.InitialDirectory,
                SelectedPath = viewModel.SelectedPath
            };
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return Task.FromResult(DialogResult.Cancel);
            viewModel.SelectedPath = dialog.SelectedPath;
            return Task.FromResult(DialogResult.OK);
        }

        /// <summary>
        /// Completes when the window closes: OK when the dialog asked to close, Cancel when the
        /// user closed the window. Closing the window fires ClosingRequired, so the dialog's
        /// handlers also run in the second case.
        /// </summary>
        public Task<DialogResult> ShowCustomDialogAsync(ICustomDialog dialog)
        {
            TaskCompletionSource<DialogResult> closed = new TaskCompletionSource<DialogResult>();
            DialogResult result = DialogResult.Cancel;
            Window window = new Window
            {
                Title = dialog.Caption,
                Content = dialog.Content,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            EventHandler closeWindow = (sender, e) =>
            {
                result = DialogResult.OK;
                window.Close();
            };
            dialog.ClosingRequired += closeWindow;
            window.Closed += (sender, e) =>
            {
                dialog.ClosingRequired -= closeWindow;
                if (result == DialogResult.Cancel)
                    dialog.FireClosingRequired();
                closed.SetResult(result);
            };
            // Modal once the dispatcher is free, so the caller's window is up and blocked behind it.
            window.Dispatcher.BeginInvoke(new Action(() => window.ShowDialog()));
            return closed.Task;
        }
    }
}
