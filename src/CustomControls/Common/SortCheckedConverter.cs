using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MovieMaker.MaterialModule.CustomControls.Common
{
    public class SortCheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = false;
            // The converter is true only when the value's text equals the parameter's text, for
            // example "Name" == "Name". Null or unset values give false.
            if (value != null && value != DependencyProperty.UnsetValue)
            {
                result = value.ToString() == parameter.ToString();
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the option being checked writes its parameter back, so the bound value becomes
            // its own value; the option being unchecked leaves the source as it is.
            return value is bool isChecked && isChecked ? parameter : Binding.DoNothing;
        }
    }
}
