/*
 * Builds tooltip content from a bound TextBlock and offers its Text only when the text is long.
 * The width threshold comes from the converter parameter and is 100 by default.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace MovieMaker.MaterialModule.CustomControls.Common
{
    public class TextToolTipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            var txt = value as TextBlock;

            // A value that is not a TextBlock gives an empty string rather than null.
            if (txt == null)
                return string.Empty;

            var threshold = 100;

            // TryParse sets the out value to 0 when it fails, so the default of 100 is restored
            // here: a parameter of "150" gives 150, and one of "wide" gives 100.
            if (parameter != null && !int.TryParse(parameter.ToString(), out threshold))
            {
                threshold = 100;
            }

            // The tooltip is returned only when the measured text is at least threshold wide.
            // Returning null means no tooltip appears.
            if (MeasureString(txt).Width < threshold)
            {
                return null;
            }

            return txt.Text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }

        private Size MeasureString(TextBlock textBlock)
        {
            // Width is measured at a fixed size of 12 in the TextBlock's typeface, not at its
            // FontSize, so the threshold is compared against 12-unit text.
            var formattedText = new FormattedText(
                                     textBlock.Text,
                                     CultureInfo.CurrentCulture,
                                     System.Windows.FlowDirection.LeftToRight,
                                     new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
                                     12,
                                     Brushes.Black,
                                     new NumberSubstitution());
            return new Size(formattedText.Width, formattedText.Height);
        }
    }
}
