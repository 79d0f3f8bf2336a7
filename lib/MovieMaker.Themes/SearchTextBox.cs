/*
 * Adds a bindable Command to a TextBox and runs it with the current text when Enter is pressed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MovieMaker.Themes
{
    /// <summary>
    /// A text box that runs Command with its text when Enter is pressed.
    /// </summary>
    public class SearchTextBox : TextBox
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(SearchTextBox));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Only Enter is acted on, and only when CanExecute accepts the text; the key is marked
            // handled only after the command has run.
            if (e.Key == Key.Enter && Command != null && Command.CanExecute(Text))
            {
                Command.Execute(Text);
                e.Handled = true;
            }
        }
    }
}
