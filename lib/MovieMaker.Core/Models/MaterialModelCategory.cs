/*
 * One category node of a material list, named once at construction. Its displayed name,
 * TranslatedName, comes from a translation key when one is set and otherwise from the raw name,
 * and an optional callback may rewrite it. Changes to Count and to TranslationKey both raise it,
 * and the [Translation] attribute makes it raise again on each language change.
 */
using System;
using System.Collections.Generic;
using MovieMaker.Models.Interfaces;
using MovieMaker.Translation;

namespace MovieMaker.Models.CustomerListBoxModel
{
    /// <summary>
    /// A category of a material list; a child's PathName is "Parent.Child".
    /// </summary>
    public class MaterialModelCategory : TranslationViewModel, ICategory
    {
        /// <summary>
        /// Children start empty and can be reached only through ICategory, because that property is
        /// implemented explicitly.
        /// </summary>
        private readonly List<ICategory> _children = new List<ICategory>();
        private int _count;
        private string _translationKey;

        public MaterialModelCategory(string categoryName, bool isDefault, int sortOrder, string icon, int count, bool isNew)
        {
            CategoryName = categoryName;
            Default = isDefault;
            SortOrder = sortOrder;
            Icon = icon;
            _count = count;
            IsNew = isNew;
        }

        public string CategoryName { get; }

        public bool Default { get; }

        public int SortOrder { get; }

        public string Icon { get; }

        public bool IsNew { get; }

        public int Count
        {
            get => _count;
            set
            {
                // SetProperty raises Count only on a real change, and TranslatedName is raised
                // with it so bindings reread the name after each such change.
                if (SetProperty(ref _count, value))
                {
                    OnPropertyChanged(nameof(TranslatedName));
                }
            }
        }

        public string ParentCategoryName { get; set; }

        List<ICategory> ICategory.Children => _children;

        /// <summary>
        /// With ParentCategoryName "Music" and CategoryName "Rock" this gives "Music.Rock"; a null
        /// or empty parent gives just "Rock".
        /// </summary>
        public string PathName => string.IsNullOrEmpty(ParentCategoryName) ? CategoryName : ParentCategoryName + "." + CategoryName;

        public string TranslationKey
        {
            get => _translationKey;
            set
            {
                _translationKey = value;
                OnPropertyChanged(nameof(TranslatedName));
            }
        }

        public Func<string, string> AfterTranslationCategoryName { get; set; }

        /// <summary>
        /// The translated name (the category name without a key), passed through
        /// AfterTranslationCategoryName when one is set.
        /// </summary>
        [Translation]
        public string TranslatedName
        {
            get
            {
                string name = string.IsNullOrEmpty(TranslationKey) ? CategoryName : TranslationKey._T();
                return AfterTranslationCategoryName == null ? name : AfterTranslationCategoryName(name);
            }
        }

        public override string ToString()
        {
            return CategoryName;
        }
    }
}
