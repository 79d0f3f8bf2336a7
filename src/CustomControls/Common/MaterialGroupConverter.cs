/*
 * Turns the first bound value into display text by passing its string form to LanguageExtend._T
 * and returning the result; any further bound values are ignored, and converting back throws.
 */
using MovieMaker.Translation;
using System;
using System.Globalization;
using System.Windows.Data;

namespace MovieMaker.MaterialModule.CustomControls.Common
{
    public class MaterialGroupConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return LanguageExtend._T(values[0].ToString());
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
