/*
 * Collects log4net events in memory and processes them once a second on a background loop. Each
 * pass formats the events, appends them to a size-limited AP_Tool.log in the temp folder and shows
 * them in a TextDocument bound to the log view. The constructor that takes the main window view
 * model attaches a MemoryAppender to the root logger and starts the loop, which ends when that
 * model's ToolCancellationToken is cancelled. The parameterless constructor does none of this, so
 * GetLogMemoryAppender then returns null and no entries are collected.
 */
using CommunityToolkit.Mvvm.Input;
using Zallevia.CustomWindow.BackstageViewModels;
using Zallevia.Theme.Icons;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository.Hierarchy;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Document;
using System.Threading.Tasks;
using log4net.Core;
using System.Threading;

namespace AP_Tool.ViewModels
{
    public partial class LoggingViewModel : BackstageItemViewModel
    {
        private log4net.Appender.MemoryAppender logMemoryAppender;
        private string logFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "AP_Tool", "AP_Tool.log");
        private const int maxFileSize = 5000000;

        private MainWindowViewModel mainWindowViewModelRef;
        private TextDocument textDocument = new TextDocument("");

        public LoggingViewModel()
        {
            Caption = "Log";
            Icon = ControlIcons.GetIcon("file-text2");
        }

        public LoggingViewModel(MainWindowViewModel main_window_model)
        {
            Caption = "Log";
            Icon = ControlIcons.GetIcon("file-text2");
            mainWindowViewModelRef = main_window_model;

            logMemoryAppender = new MemoryAppender();
            logMemoryAppender.ActivateOptions();

            // Setting the root level to All lets every event reach the memory appender.
            // BasicConfigurator.Configure also adds log4net's default console appender to the same
            // root.
            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();
            hierarchy.Root.AddAppender(logMemoryAppender);
            hierarchy.Root.Level = log4net.Core.Level.All;
            BasicConfigurator.Configure(hierarchy);

            // UpdateLogEntriesTask is async void, so this lambda returns once the loop's first
            // await yields, and nothing awaits the loop's completion.
            Task.Factory.StartNew(async () =>
            {
                UpdateLogEntriesTask(main_window_model.ToolCancellationToken);
            });
        }

        public MainWindowViewModel MainWindowViewModelRef
        {
            get
            {
                return mainWindowViewModelRef;
            }
            set { 
                mainWindowViewModelRef = value;
            }
        }

        public TextDocument TextDocument
        {
            get
            {
                return textDocument;
            }
            set
            {
                textDocument = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Appends raw text to the view only, adding no newline and writing nothing to the log
        /// file.
        /// </summary>
        public void AddLogEntry(string message) 
        {
            TextDocument.Text += message;
        }

        public MemoryAppender GetLogMemoryAppender() 
        {
            return logMemoryAppender;
        }

        [RelayCommand]
        private void ClearLogEntries()
        {
            lock (TextDocument.Text)
            {
                TextDocument.Text = string.Empty;
            }
        }

        private async Task<int> UpdateLogEntries()
        {
            string msg = "";

            // PopAllEvents returns the buffered events and empties the buffer, so each event is
            // formatted once.
            var logEvents = logMemoryAppender.PopAllEvents();
            foreach (LoggingEvent logEvent in logEvents)
            {
                string threadName = "";
                int instanceID = 0;
                try
                {
                    // For a missing property, Convert.ToInt32 gives 0 and Convert.ToString gives
                    // an empty string. A value that fails conversion ends the try early, so a bad
                    // InstanceID also leaves threadName empty.
                    instanceID = Convert.ToInt32(logEvent.Properties["InstanceID"]);
                    threadName = Convert.ToString(logEvent.Properties["ThreadNameOrig"]);
                }
                catch { }
                // Each line holds the time to hundredths of a second, then [instance id][thread
                // name], the level, a colon and the message.
                string message = String.Format("{0} [{1}][{2}] {3}: {4}\n", logEvent.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss.ff"), instanceID, threadName, logEvent.Level, logEvent.RenderedMessage);
                msg += message;
            }
            
            if (msg != "")
            {
                // Check File size > 5MB?
                try
                {
                    FileInfo fi = new FileInfo(logFilePath);
                    // Above 5,000,000 bytes, the oldest third is dropped by byte count: a
                    // 6,000,000-byte file keeps its last 4,000,000 bytes, and the cut can fall
                    // inside a line. A missing file makes Length throw, which the empty catch
                    // absorbs.
                    if (fi.Length > maxFileSize)
                    {
                        byte[] file = System.IO.File.ReadAllBytes(logFilePath);
                        await System.IO.File.WriteAllBytesAsync(logFilePath, file.Skip(file.Length / 3).ToArray());
                    }
                }
                catch { }
                try
                {
                    // The folder is created before appending, so the first write works when the
                    // temp subfolder does not exist yet. Write errors are ignored, and the text
                    // still reaches the view.
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(logFilePath));
                    await System.IO.File.AppendAllTextAsync(logFilePath, msg);
                }
                catch { }

                var thisDispatcher = Application.Current.Dispatcher;
                // Invoke runs synchronously on the UI thread, which owns the TextDocument, so this
                // pass waits until the text has been added.
                thisDispatcher.Invoke(() => 
                {
                    lock (TextDocument.Text)
                    {
                        TextDocument.Text += msg;
                    }
                });
            }
            return 1;
        }

        public async void UpdateLogEntriesTask(CancellationToken token)
        {
            while (true)
            {
                try
                {
                    // Cancellation during the delay throws TaskCanceledException, which ends the
                    // loop. The explicit check covers cancellation that arrives just as the delay
                    // completes.
                    await Task.Delay(1000, token);
                    if (token.IsCancellationRequested) break;
                    await UpdateLogEntries();
                }
                catch (TaskCanceledException)
                { 
                    break;
                }
            }
        }
    }
}
