using System.Windows;

namespace MovieMaker.UICommon.Dialog
{
    public enum ButtonType
    {
        Ok,
    }

    public class DialogOptions
    {
        public string DialogTitle { get; set; }

        public ButtonType Buttons { get; set; }

        public string DialogMessage { get; set; }
    }

    public interface IDialogService
    {
        void ShowMessageDialog(DialogOptions options);
    }

    /// <summary>
    /// Modal message boxes over the main window.
    /// </summary>
    public class DialogService : IDialogService
    {
        public void ShowMessageDialog(DialogOptions options)
        {
            var owner = Application.Current?.MainWindow;
            MessageBoxButton buttons = MessageBoxButton.OK;
            if (owner == null)
            {
                MessageBox.Show(options.DialogMessage, options.DialogTitle, buttons);
                return;
            }
            MessageBox.Show(owner, options.DialogMessage, options.DialogTitle, buttons);
        }
    }
}

namespace MovieMaker.UICommon.EnumType
{
    public enum TimeLineTokenType
    {
        TimeLineControl,
        SelectedChanged,
    }
}
