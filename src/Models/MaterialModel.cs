/*
 * Describes one material panel: a translation key whose translated text forms the header, the
 * content element, an icon, a type and a version. Flicker and IsNew are flags that notify bindings
 * of changes. LoadData starts loading the content's list view model once per instance.
 * MaterialHeaderFlicker carries only the type and version pair.
 */
using MovieMaker.MaterialModule.ViewModels;
using MovieMaker.Models.Interfaces;
using MovieMaker.Translation;
using System;
using System.Windows;

namespace MovieMaker.MaterialModule.Models
{
    public class MaterialModel : TranslationViewModel
    {
        public string TranslationKey { get; set; }
        [Translation]
        public string MaterialHeader
        {
            get
            {
                // Computed from TranslationKey on every read and has no backing field of its own.
                return TranslationKey._T();
            }
        }
        public MovieMaker.Models.MaterialType Type { get; set; }

        public string Version { get; set; }

        private bool _flicker;
        public bool Flicker
        {
            get
            {
                return this._flicker;
            }

            set
            {
                SetProperty(ref this._flicker, value, "Flicker");
            }
        }

     
        public FrameworkElement MaterialContent { get; set; }

        public string MaterialIcon { get; set; }

        private bool _isNew = false;

        public bool IsNew
        {
            get
            {
                return _isNew;
            }
            set
            {
                _isNew = value;
                this.OnPropertyChanged("IsNew");
            }
        }

        private bool m_isLoad = false;

        public virtual void LoadData()
        {
            // The flag is set before the content check, so a later call does nothing even if this
            // call found no list view model.
            if (m_isLoad) return;

            m_isLoad = true;
            // MaterialContent must be non-null here. Only a MaterialListBoxViewModelBase data
            // context is loaded, and any other type is ignored.
            if (this.MaterialContent.DataContext != null)
            {
                var listBoxModule = this.MaterialContent.DataContext as MaterialListBoxViewModelBase;
                if (listBoxModule != null)
                {
                    listBoxModule.LoadData();
                }
            }
        }

        public MaterialModel(string header, FrameworkElement Content, string materialIcon)
        {
            this.TranslationKey = header;
            this.MaterialContent = Content;
            this.MaterialIcon = materialIcon;
        }
        public MaterialModel(string header, FrameworkElement Content, string materialIcon, bool isNew) : this(header, Content, materialIcon)
        {
            this.IsNew = isNew;
        }
    }

    public class MaterialHeaderFlicker
    {
        public MovieMaker.Models.MaterialType Type { get; set; }

        public string Version { get; set; }
    }
}
