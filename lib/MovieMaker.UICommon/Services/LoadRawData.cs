using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MovieMaker.UICommon
{
    /// <summary>
    /// A modal progress window: DoWork's handler runs on a BackgroundWorker once the window is
    /// shown, reporting (count, file name); the window closes itself when the work ends.
    /// </summary>
    public class LoadRawData : Window
    {
        private readonly BackgroundWorker _worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
        private readonly ProgressBar _progressBar = new ProgressBar { Height = 16, Margin = new Thickness(0, 8, 0, 8) };
        private readonly TextBlock _fileText = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        private bool _closed;

        public LoadRawData(string title, bool canCancel)
        {
            Title = title;
            Width = 420;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Owner = Application.Current?.MainWindow;

            var cancelButton = new Button { Content = "Cancel", Width = 80, HorizontalAlignment = HorizontalAlignment.Right, IsEnabled = canCancel };
            cancelButton.Click += (s, e) => _worker.CancelAsync();
            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(_fileText);
            panel.Children.Add(_progressBar);
            panel.Children.Add(cancelButton);
            Content = panel;

            _worker.ProgressChanged += (s, e) =>
            {
                _progressBar.Value = e.ProgressPercentage;
                _fileText.Text = e.UserState as string;
            };
            _worker.RunWorkerCompleted += (s, e) => Close();
            Loaded += (s, e) => _worker.RunWorkerAsync();
            // While the worker runs, the title bar's close does what the Cancel button does; the
            // window closes once the worker has stopped.
            Closing += (s, e) =>
            {
                if (_worker.IsBusy)
                {
                    e.Cancel = true;
                    if (canCancel)
                    {
                        _worker.CancelAsync();
                    }
                }
            };
            Closed += (s, e) => _closed = true;
        }

        public void SetMaxnum(int max)
        {
            _progressBar.Maximum = max;
        }

        public void DoWork(DoWorkEventHandler work)
        {
            _worker.DoWork += work;
        }

        /// <summary>
        /// Closes the window unless it has closed already.
        /// </summary>
        public new void Close()
        {
            if (!_closed)
            {
                base.Close();
            }
        }
    }

    /// <summary>
    /// A running progress bar shown while a list loads.
    /// </summary>
    public class LoadingControl : ContentControl
    {
        public LoadingControl()
        {
            HorizontalContentAlignment = HorizontalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
            Content = new ProgressBar { IsIndeterminate = true, Width = 120, Height = 6 };
        }
    }
}
