/*
 * Maps a number to visibility: the bound value's text is parsed as an int, 0 gives Visible and any
 * other number, such as 3, gives Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MovieMaker.MaterialModule.CustomControls.Common
{
    public class IntToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value, or text that is not a whole number, makes this throw rather than fall
            // back to Collapsed.
            if (int.Parse(value.ToString()) == 0)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Not used
            throw new NotImplementedException();
        }
    }
}
