using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using MovieMaker.Models.Interfaces;
using MovieMaker.Translation;

namespace MovieMaker.Models.CustomerListBoxModel
{
    /// <summary>
    /// A tile of a material list around its MaterialModel: selection, download progress,
    /// thumbnail and use counter.
    /// </summary>
    public class MaterialModelProxy : IListBoxItemData, INotifyPropertyChanged
    {
        private bool _isSelected;
        private bool _isNotFound;
        private bool _isDownload;
        private bool _isDownloading;
        private double _dnldProgress;
        private bool _isImport;
        private bool _isAdded;
        private bool _lastTimeSelectionStatus;
        private bool _isLastClickItem;
        private ImageSource _imgSource;
        private string _thumbImage;
        private string _translationKey;
        private string _displayNameKey;
        private int _selectCounter;

        public event PropertyChangedEventHandler PropertyChanged;

        public MaterialModelProxy(MaterialModel realData)
        {
            RealData = realData;
            _isNotFound = realData.IsNotFound;
            _isDownload = realData.IsDownload;
        }

        public MaterialModel RealData { get; }

        public string ID => RealData.ID;

        public string Name => RealData.DisplayName ?? string.Empty;

        /// <summary>
        /// The caption: the translated DisplayNameKey where one is set, else the material's name.
        /// </summary>
        public string DisplayName => string.IsNullOrEmpty(DisplayNameKey) ? RealData.DisplayName : DisplayNameKey._T();

        public string CategoryName => RealData.Category;

        /// <summary>
        /// Online resources are system items; the user's own files are not.
        /// </summary>
        public bool IsSystem => !string.IsNullOrEmpty(RealData.MaterialDownLoadUrl);

        public string ImgPath => RealData.ThumImagePath;

        public DateTime SelectedTime { get; private set; }

        public DateTime LastClickTime { get; private set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value && !_isSelected)
                {
                    SelectedTime = DateTime.Now;
                }
                Set(ref _isSelected, value);
            }
        }

        public bool IsNotFound { get => _isNotFound; set => Set(ref _isNotFound, value); }

        public bool IsDownload { get => _isDownload; set => Set(ref _isDownload, value); }

        public bool IsDownloading { get => _isDownloading; set => Set(ref _isDownloading, value); }

        public double DnldProgress { get => _dnldProgress; set => Set(ref _dnldProgress, value); }

        public bool IsImport { get => _isImport; set => Set(ref _isImport, value); }

        public bool IsAdded { get => _isAdded; set => Set(ref _isAdded, value); }

        public bool LastTimeSelectionStatus { get => _lastTimeSelectionStatus; set => Set(ref _lastTimeSelectionStatus, value); }

        public bool IsLastClickItem
        {
            get => _isLastClickItem;
            set
            {
                if (value)
                {
                    LastClickTime = DateTime.Now;
                }
                Set(ref _isLastClickItem, value);
            }
        }

        public ImageSource ImgSource { get => _imgSource; set => Set(ref _imgSource, value); }

        public string ThumbImage { get => _thumbImage; set => Set(ref _thumbImage, value); }

        public string TranslationKey { get => _translationKey; set => Set(ref _translationKey, value); }

        public string DisplayNameKey
        {
            get => _displayNameKey;
            set
            {
                Set(ref _displayNameKey, value);
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public int SelectCounter { get => _selectCounter; set => Set(ref _selectCounter, value); }

        private void Set<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            storage = value;
            OnPropertyChanged(propertyName);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
