using System;
using System.Globalization;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;

namespace MovieMaker.DependencyInjection
{
    /// <summary>
    /// The container the host builds, reached from WPF code.
    /// </summary>
    public static class ServiceLocatorExtensions
    {
        public static IServiceProvider Provider { get; set; }

        public static T GetService<T>(this Application app)
        {
            return Provider.GetService<T>();
        }
    }
}

namespace MovieMaker.Translation
{
    public class LanguageInfo
    {
        public LanguageInfo(string alias)
        {
            Alias = alias;
        }

        /// <summary>
        /// The two-letter code of the language, e.g. "ja".
        /// </summary>
        public string Alias { get; }
    }

    public static class LanguageApplicationExtensions
    {
        public static LanguageInfo GetCurrentLanguage(this Application app)
        {
            return new LanguageInfo(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
        }

        /// <summary>
        /// The same page under the language's folder, e.g. https://host/page to https://host/ja/page.
        /// </summary>
        public static string ConvertToUrlLanguage(this Application app, string url)
        {
            var builder = new UriBuilder(url);
            builder.Path = "/" + app.GetCurrentLanguage().Alias + builder.Path;
            return builder.Uri.ToString();
        }
    }
}
