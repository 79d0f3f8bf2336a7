using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace MovieMaker.Translation
{
    /// <summary>
    /// Looks keys up in the string tables registered with it, in the current UI culture.
    /// </summary>
    public static class LanguageExtend
    {
        private static readonly List<ResourceManager> _tables = new List<ResourceManager>();

        /// <summary>
        /// Raised after SetLanguage, so translated texts can be read again.
        /// </summary>
        public static event Action LanguageChanged;

        public static void Register(ResourceManager table)
        {
            lock (_tables)
            {
                if (!_tables.Contains(table))
                {
                    _tables.Add(table);
                }
            }
        }

        public static void SetLanguage(CultureInfo culture)
        {
            CultureInfo.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            LanguageChanged?.Invoke();
        }

        /// <summary>
        /// The text of the key with the arguments formatted in; an unknown key comes back as itself.
        /// </summary>
        public static string _T(this string key, params object[] args)
        {
            if (string.IsNullOrEmpty(key))
            {
                return key;
            }

            string text = null;
            lock (_tables)
            {
                foreach (var table in _tables)
                {
                    text = table.GetString(key, CultureInfo.CurrentUICulture);
                    if (text != null)
                    {
                        break;
                    }
                }
            }

            if (text == null)
            {
                return key;
            }
            return args == null || args.Length == 0 ? text : string.Format(text, args);
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class TranslationAttribute : Attribute
    {
        public TranslationAttribute()
        {
        }

        public TranslationAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }
}
