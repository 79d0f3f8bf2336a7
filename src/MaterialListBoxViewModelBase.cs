/*
 * Holds the state shared by the list panels of the material library: the items and categories
 * bound to the view, the current category, the search text and its not-found message, the sort
 * choice, the import button and the loading flag. The constructor builds commands that route
 * clicks and menu choices to virtual handlers, most of them empty here, so a derived panel
 * supplies the loading, searching, sorting, downloading and importing. Setting CurrentSelected
 * calls LoadCategoryItems. The search command stores the text and then calls MaterialSearch, and
 * the sort command stores the property or direction and then calls MaterialSort. The base keeps
 * the selection rules: a plain left click selects one item, select-all skips import entries, and
 * download-all is enabled while some item is neither downloaded nor downloading.
 */
using MovieMaker.Bridge;
using MovieMaker.GAService.ITF;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models.Base;
using MovieMaker.Models.Interfaces;
using MovieMaker.Translation;
using MovieMaker.UICommon.Dialog;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace MovieMaker.MaterialModule
{
    /// <summary>
    /// Base view model of every list panel: the items and categories, the current category,
    /// search, sort, the import button, loading, and the commands over the virtual handlers that
    /// the panels override.
    /// </summary>
    public abstract class MaterialListBoxViewModelBase : TranslationViewModel, ICustomerListBoxData
    {
        /// <summary>
        /// These are handed in by the derived panel's constructor and kept for the derived panels'
        /// handlers.
        /// </summary>
        protected ILog m_logger;
        protected IUserOperateData m_userOperateData;
        protected IDialogService m_dialogService;
        protected IGAService _gAService;

        /// <summary>
        /// Written only through CurrentSelected's setter, so every change of category goes through
        /// the reload there.
        /// </summary>
        private ICategory _currentSelected;
        private string _searchContent;
        /// <summary>
        /// The not-found message and the import button (below) both start hidden; a derived panel
        /// shows them.
        /// </summary>
        private Visibility _searchNotFoundVisibility = Visibility.Collapsed;
        private string _searchNotFoundText;
        private string _searchToolTipKey;
        private Visibility _importButtonVisibility = Visibility.Collapsed;
        private string _importButtonTextKey;
        private string _importButtonText;
        private string _sortProperty;
        private string _sortDirection;
        private bool _canSort;
        private bool _canTypeSort;
        private bool _canTimeSort;
        private bool _supportDelete;
        private bool _supportApplyToAll;
        private bool _isTimeLineSelected;
        private bool _isLoading;

        #region 构造函数
        protected MaterialListBoxViewModelBase(ILog in_logger, IUserOperateData in_userOperateData, IDialogService in_dialogService, IGAService gAService)
        {
            m_logger = in_logger;
            m_userOperateData = in_userOperateData;
            m_dialogService = in_dialogService;
            _gAService = gAService;
            ApiClient = new ApiClient();

            // Import, thumbnail loading and download progress change the items from worker threads.
            ItemsInfo = new ObservableCollection<IListBoxItemData>();
            // The collection itself is the lock object. WPF takes that lock while reading the
            // collection for the view, so code that changes ItemsInfo off the UI thread has to
            // hold lock(ItemsInfo) for the two to agree. Categories works the same way with its
            // own lock.
            BindingOperations.EnableCollectionSynchronization(ItemsInfo, ItemsInfo);
            Categories = new ObservableCollection<ICategory>();
            BindingOperations.EnableCollectionSynchronization(Categories, Categories);

            // A string parameter is searched for; any other parameter, null included, falls back
            // to the text already in SearchContent. Executing the command with no parameter
            // therefore runs the current search again.
            SearchCommand = new CommandBase(p => DoSearch(p as string ?? SearchContent));
            SortCommand = new CommandBase(DoSort);
            AddCommand = new CommandBase(DoCmdAdd);
            ImportCommand = new CommandBase(DoImport);
            SelectAllCommand = new CommandBase(DoSelectAll);
            DownloadCommand = new CommandBase(DoDownload);
            // The button's enabled state comes from CanDownloadAll, which is evaluated against the
            // current ItemsInfo.
            DownloadAllCommand = new CommandBase(DoDownloadAll, CanDownloadAll);
            DoubleClickDnldCommand = new CommandBase(DoDoubleClickDnld);
            YoutubeDownloadCommand = new CommandBase(DoYoutubeDownload);
            MouseMoveCommand = new CommandBase(DoMouseMove);
            PreviewMouseLeftButtonDownCommand = new CommandBase(DoCmdPreviewMouseLeftButtonDown);
            PreviewMouseRightButtonDownCommand = new CommandBase(DoCmdPreviewMouseRightButtonDown);
        }
        #endregion

        #region 属性
        protected ApiClient ApiClient { get; }

        public ObservableCollection<IListBoxItemData> ItemsInfo { get; }

        public ObservableCollection<ICategory> Categories { get; }

        /// <summary>
        /// Choosing another category loads its items.
        /// </summary>
        public ICategory CurrentSelected
        {
            get => _currentSelected;
            set
            {
                // LoadCategoryItems runs only when SetProperty reports a change. By then the new
                // value is already stored, so the loader can read CurrentSelected.
                if (SetProperty(ref _currentSelected, value))
                {
                    LoadCategoryItems();
                }
            }
        }

        public string SearchContent { get => _searchContent; set => SetProperty(ref _searchContent, value); }

        public Visibility SearchNotFoundVisibility { get => _searchNotFoundVisibility; set => SetProperty(ref _searchNotFoundVisibility, value); }

        public string SearchNotFoundText { get => _searchNotFoundText; private set => SetProperty(ref _searchNotFoundText, value); }

        public string SearchToolTipKey
        {
            get => _searchToolTipKey;
            set
            {
                // Only the change of SearchToolTip is raised, so bindings re-read the translated
                // text; the key's own change is not announced.
                _searchToolTipKey = value;
                OnPropertyChanged(nameof(SearchToolTip));
            }
        }

        [Translation]
        public string SearchToolTip => SearchToolTipKey._T();

        public Visibility ImportButtonVisibility { get => _importButtonVisibility; set => SetProperty(ref _importButtonVisibility, value); }

        public string ImportButtonTextKey
        {
            get => _importButtonTextKey;
            set
            {
                _importButtonTextKey = value;
                OnPropertyChanged(nameof(ImportButtonTextTitle));
            }
        }

        [Translation]
        public string ImportButtonTextTitle => ImportButtonTextKey._T();

        public string ImportButtonText { get => _importButtonText; set => SetProperty(ref _importButtonText, value); }

        public string SortProperty { get => _sortProperty; set => SetProperty(ref _sortProperty, value); }

        public string SortDirection { get => _sortDirection; set => SetProperty(ref _sortDirection, value); }

        public bool CanSort { get => _canSort; set => SetProperty(ref _canSort, value); }

        public bool CanTypeSort { get => _canTypeSort; set => SetProperty(ref _canTypeSort, value); }

        public bool CanTimeSort { get => _canTimeSort; set => SetProperty(ref _canTimeSort, value); }

        public bool SupportDelete { get => _supportDelete; set => SetProperty(ref _supportDelete, value); }

        public bool SupportApplyToAll { get => _supportApplyToAll; set => SetProperty(ref _supportApplyToAll, value); }

        public bool IsTimeLineSelected { get => _isTimeLineSelected; set => SetProperty(ref _isTimeLineSelected, value); }

        /// <summary>
        /// Changed only through StartLoading and LoadingComplete, which derived panels call around
        /// their work.
        /// </summary>
        public bool IsLoading { get => _isLoading; private set => SetProperty(ref _isLoading, value); }
        #endregion

        #region 命令
        public ICommand SearchCommand { get; }

        /// <summary>
        /// The user's choice of sort: "Ascending" or "Descending" sets the direction, any other
        /// parameter the property; the list is re-sorted.
        /// </summary>
        public ICommand SortCommand { get; }

        public ICommand AddCommand { get; }

        public ICommand ImportCommand { get; }

        public ICommand SelectAllCommand { get; }

        public ICommand DownloadCommand { get; }

        public ICommand DownloadAllCommand { get; }

        public ICommand DoubleClickDnldCommand { get; }

        public ICommand YoutubeDownloadCommand { get; }

        public ICommand MouseMoveCommand { get; }

        public ICommand PreviewMouseLeftButtonDownCommand { get; }

        public ICommand PreviewMouseRightButtonDownCommand { get; }
        #endregion

        #region 公共接口
        public void UnSelectedAll()
        {
            // The loop runs over a copy, so a change to ItemsInfo during the loop cannot break the
            // enumeration. LastTimeSelectionStatus is cleared along with IsSelected, so no earlier
            // selection state is left on any item.
            foreach (var item in ItemsInfo.ToList())
            {
                item.IsSelected = false;
                item.LastTimeSelectionStatus = false;
            }
        }

        protected void SetSearchNotFoundText(string searchContent)
        {
            // The search text is passed as an argument to the translated template. A panel calls
            // this itself before showing SearchNotFoundVisibility.
            SearchNotFoundText = LanguageExtend._T("MaterialModule_Search_Not_Found", searchContent);
        }

        protected void StartLoading()
        {
            IsLoading = true;
        }

        protected void LoadingComplete()
        {
            IsLoading = false;
        }

        protected void DoSearch(string searchContent)
        {
            // The text is stored first, so an override of MaterialSearch reads the new value from
            // SearchContent.
            SearchContent = searchContent;
            MaterialSearch();
        }

        private void DoSort(object parameter)
        {
            string choice = parameter as string;
            // The comparison is exact and case-sensitive. "Name" sets only SortProperty, a later
            // "Descending" sets only SortDirection, and "ascending" in lower case would become the
            // property. A non-string parameter gives null, which clears SortProperty.
            if (choice == "Ascending" || choice == "Descending")
            {
                SortDirection = choice;
            }
            else
            {
                SortProperty = choice;
            }
            MaterialSort();
        }
        #endregion

        #region 子类可重写
        public virtual void LoadData()
        {
        }

        public virtual void ClearSearch()
        {
            // The search is cleared only when there is text, so an empty box causes no search. The
            // text is reset to an empty string, not to null.
            if (!string.IsNullOrEmpty(SearchContent))
            {
                DoSearch(string.Empty);
            }
        }

        protected virtual void SetSearchView()
        {
        }

        protected virtual void MaterialSearch()
        {
        }

        protected virtual void MaterialSort()
        {
        }

        protected virtual void LoadCategoryItems()
        {
        }

        protected virtual void SelectAllCategories()
        {
        }

        protected virtual bool CanDownloadAll(object obj)
        {
            // The result is true when at least one item is neither downloaded nor downloading, and
            // false for an empty list. For example, with two items downloaded and one still
            // downloading, it is false.
            return ItemsInfo.Any(it => !it.IsDownload && !it.IsDownloading);
        }

        public virtual void DoYoutubeDownload(object obj)
        {
        }

        public virtual void DoDownloadAll(object obj)
        {
        }

        public virtual void DoDoubleClickDnld(object obj)
        {
        }

        public virtual void DoDownload(object obj)
        {
        }

        protected virtual void DoCmdPreviewMouseRightButtonDown(object obj)
        {
        }

        /// <summary>
        /// A plain click selects the item alone and makes it the anchor of a later shift-click.
        /// </summary>
        public virtual void DoCmdPreviewMouseLeftButtonDown(object obj)
        {
            // A parameter that is not an item leaves the selection untouched.
            if (!(obj is IListBoxItemData item))
            {
                return;
            }
            foreach (var other in ItemsInfo.ToList())
            {
                // On the interface type, != compares references, so only the exact clicked object
                // keeps its state. Every other item loses its selection, its
                // LastTimeSelectionStatus and its anchor mark.
                if (other != item)
                {
                    other.IsSelected = false;
                    other.LastTimeSelectionStatus = false;
                    other.IsLastClickItem = false;
                }
            }
            item.IsSelected = true;
            item.LastTimeSelectionStatus = true;
            item.IsLastClickItem = true;
        }

        /// <summary>
        /// The item added is taken into the selection.
        /// </summary>
        public virtual void DoCmdAdd(object obj)
        {
            // Only IsSelected is set here; LastTimeSelectionStatus and the anchor stay as they
            // were, unlike a plain click.
            if (obj is IListBoxItemData item && !item.IsSelected)
            {
                item.IsSelected = true;
            }
        }

        public virtual void DoDelete(object obj)
        {
        }

        public virtual void DoSelectAll(object obj)
        {
            // Import entries are left out. A list with the import tile and three materials ends
            // with three items selected. The loop runs over a copy, as in UnSelectedAll.
            foreach (var item in ItemsInfo.Where(t => !t.IsImport).ToList())
            {
                item.IsSelected = true;
                item.LastTimeSelectionStatus = true;
            }
        }

        public virtual void DoMouseMove(object obj)
        {
        }

        public virtual void DoImport(object obj)
        {
        }
        #endregion
    }
}
