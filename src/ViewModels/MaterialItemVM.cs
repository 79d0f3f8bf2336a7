/*
 * A selectable material tab item that extends MaterialModel with its header key as TranslationKey
 * and its MaterialType. It picks image or SVG icon visibility from the header key. Loading data
 * also marks the item selected.
 */
using System;
using System.Windows;
using MovieMaker.Models;

namespace MovieMaker.MaterialModule.ViewModels
{
    public class MaterialItemVM : Models.MaterialModel
    {
        private bool _isSelected;

        public Visibility ShowImgIcon { get; set; }

        public Visibility ShowSvgIcon { get; private set; }

        /// <summary>
        /// The setter is private, so SetSelected is the only way for outside code to change
        /// selection.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            private set => SetProperty(ref _isSelected, value);
        }

        public MaterialItemVM(string headerKey, FrameworkElement Content, string materialIcon,MaterialType type) : base(headerKey, Content, materialIcon)
        {
            TranslationKey = headerKey;
            Type = type;
            ShowImgIcon = Visibility.Collapsed;
            ShowSvgIcon = Visibility.Visible;
            // Only the filters header shows the image icon; every other header keeps the SVG icon
            // set just above.
            if (TranslationKey == "MaterialModule_Filters_Header")
            {
                ShowImgIcon = Visibility.Visible;
                ShowSvgIcon = Visibility.Collapsed;
            }
        }

        public override void LoadData()
        {
            base.LoadData();
            // Selection is set only after base loading finishes, so a freshly loaded item always
            // ends up selected.
            SetSelected(true);
        }

        public void SetSelected(bool selected)
        {
            IsSelected = selected;
        }
    }
}
