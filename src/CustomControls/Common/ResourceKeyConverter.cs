using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MovieMaker.MaterialModule.CustomControls.Common
{
    /// <summary>
    /// Finds the resource whose key is the first value, from the element given as the second.
    /// </summary>
    public class ResourceKeyConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values[0] is string key && values[1] is FrameworkElement element ? element.TryFindResource(key) : null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The module's text of a key, for XAML: {common:Translate Key}.
    /// </summary>
    public class TranslateExtension : System.Windows.Markup.MarkupExtension
    {
        public TranslateExtension(string key)
        {
            Key = key;
        }

        public string Key { get; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return MovieMaker.Translation.LanguageExtend._T(Key);
        }
    }
}
