/*
 * Decides whether an element tied to a TextBlock shows. It is Visible when the TextBlock's text,
 * measured in its own font, size and flow direction, is wider than the space it was laid out in.
 * It is Collapsed otherwise, or when the value is null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace MovieMaker.MaterialModule.CustomControls.CusListBox
{
    public class TrimmedTextBlockVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }
            // A non-null value that is not a TextBlock makes this cast throw.
            var textBlock = (TextBlock)value;
            if (IsTextTrimmed(textBlock))
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        private bool IsTextTrimmed(TextBlock textBlock)
        {
            var typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);

            var formattedText = new FormattedText(
                textBlock.Text,
                System.Threading.Thread.CurrentThread.CurrentCulture,
                textBlock.FlowDirection,
                typeface,
                textBlock.FontSize,
                textBlock.Foreground);

            // Both widths are truncated and 1 unit of slack is allowed. For example, text 121.7
            // wide in a block 120.4 wide compares 121 > 121, so it counts as not trimmed.
            return (int)formattedText.Width > (int)textBlock.ActualWidth+1;
        }
    }
}
