/*
 * Base view model for material panels that show a tree of categories beside a list of items.
 * RefreshCategory rebuilds the root and child nodes from category data and selects the first root.
 * Selecting a root stores it in CategoryRoot and asks ApiClient for its items.
 * RefreshCategoryItems fills ItemsInfo from a material list and queues thumbnail loading on the
 * task job service. Search, selection by path and download-all all read CategoryRoot,
 * CurrentSelected and DownloadCategory, so CategoryRoot must be set before searching, relabelling
 * search results or looking up children by name.
 */
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models.CustomerListBoxModel;
using MovieMaker.Models.Interfaces;
using MovieMaker.MaterialModule.Models;
using MovieMaker.AutoTaskService.Interfaces;
using MovieMaker.UICommon.Dialog;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.AutoTaskService.Tasks;
using MovieMaker.Models.OperationFlow;
using MovieMaker.Translation;
using MovieMaker.GAService.ITF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MovieMaker.Models.Model.ResourceUpdateModels;
using MovieMaker.Models;
using System.Collections;

namespace MovieMaker.MaterialModule.ViewModels
{
    public abstract class TreeListBoxVM : MaterialModulesBase
    {
        /// <summary>
        /// 类目
        /// </summary>
        public MaterialCategoryItemModel CategoryRoot { get; private set; }

        /// <summary>
        /// Queue that takes the thumbnail loading jobs from RefreshCategoryItems and
        /// BatchLoadThumbImages.
        /// </summary>
        private readonly IAutoTaskJobService taskJobService;
        public TreeListBoxVM(
            MaterialCategoryType materialCategory,
            ResourceTypes resourceType,
            ILog in_logger,
            IUserOperateData in_userOperateData,
            IDialogService in_dialogService,
            IGAService gAService,
            IAutoTaskJobService taskJobService)
            : base(resourceType, in_logger, in_userOperateData, in_dialogService, gAService)
        {
            this.MaterialCategory = materialCategory;
            this.taskJobService = taskJobService;
        }

        public MaterialCategoryType MaterialCategory { get; }

        /// <summary>
        /// Raised by MaterialSearch with false when the search term is empty.
        /// </summary>
        public event DelegateRefreshData RefreshData;

        /// <summary>
        /// Raised on a left click of an item that is not yet selected, is downloaded and is not
        /// imported.
        /// </summary>
        public event DelegateItemSelected ItemSelected;

        public delegate void DelegateItemSelected(IListBoxItemData boxItemData);

        public delegate void DelegateRefreshData(bool isLoadCategory);

        /// <summary>
        /// 下载全部所属类目Name
        /// </summary>
        public string DownloadCategory { get; set; }

        private bool menuItemDownAllEnable = false;

        /// <summary>
        /// Holds the last result of CanDownloadAll so a menu item can bind to it.
        /// </summary>
        public bool MenuItemDownAllEnable
        {
            get
            {
                return menuItemDownAllEnable;
            }

            set
            {
                menuItemDownAllEnable = value;
                OnPropertyChanged(() => MenuItemDownAllEnable);
            }
        }

        #region 公共接口

        /// <summary>
        /// Rebuilds the tree from scratch. Every ICategory becomes a root whose label carries its
        /// count, and each of its children becomes a child node with a translation key built from
        /// the resource type. An empty list leaves Categories empty and nothing selected. Otherwise
        /// the first root is selected, which also starts loading its items.
        /// </summary>
        public virtual void RefreshCategory(List<ICategory> categories)
        {
            Categories.Clear();
            CategoryRoot = null;
            CurrentSelected = null;

            foreach (var c in categories)
            {
                // The root is built from the category's ToString, not CategoryName, and
                // AfterTranslationCategoryName appends the count to the translated text, so a
                // translated value Pop with Count 12 becomes "Pop (12)".
                var categoryRoot = new MaterialCategoryItemModel(c.ToString(), false, 0, null, c.Count, false)
                {
                    IsRoot = true,
                    ParentCategoryName = c.ParentCategoryName,
                    DisplayName = $"{c.ToString()} ({c.Count})",
                    TranslationKey = GetTranslationPrefix(c.ToString()),
                    AfterTranslationCategoryName = (val => $"{val} ({c.Count})")
                };

                c.Children.ForEach(t =>
                {
                    var category = new MaterialCategoryItemModel(t);
                    category.ParentCategoryName = t.ParentCategoryName;
                    // Only a child named exactly Trending is flagged hot.
                    category.IsHot = category.CategoryName == "Trending";
                    category.TranslationKey = GetTranslationPrefix(category.CategoryName);
                    categoryRoot.Children.Add(category);
                });

                this.Categories.Add(categoryRoot);
            }

            this.SetCategorySelectedByDefault();
        }

        /// <summary>
        /// Builds a translation key from a resource-type prefix and the name, with " &amp; ",
        /// spaces and hyphens turned into underscores. For Audio and "Hip-Hop &amp; Rap", the first
        /// replace gives "Hip-Hop_Rap" and the last gives "Hip_Hop_Rap", so the key is
        /// "Online_Material_Music_Hip_Hop_Rap". Replacing " &amp; " first yields one underscore
        /// rather than "_&amp;_".
        /// </summary>
        private string GetTranslationPrefix(string name)
        {
            string mainKey = string.Empty;
            switch (resourceType)
            {
                case MovieMaker.Models.Model.ResourceUpdateModels.ResourceTypes.Audio:
                    mainKey = "Online_Material_Music_";
                    break;
                case MovieMaker.Models.Model.ResourceUpdateModels.ResourceTypes.Text:
                    mainKey = "Online_Material_Text_";
                    break;
                case MovieMaker.Models.Model.ResourceUpdateModels.ResourceTypes.Effect:
                    mainKey = "Online_Material_Effect_";
                    break;
                case MovieMaker.Models.Model.ResourceUpdateModels.ResourceTypes.Transition:
                    mainKey = "Online_Material_Transition_";
                    break;
                case MovieMaker.Models.Model.ResourceUpdateModels.ResourceTypes.LUTFilter:
                    mainKey = "Online_Material_Filter_";
                    break;
                case MovieMaker.Models.Model.ResourceUpdateModels.ResourceTypes.Element:
                    mainKey = "Online_Material_Elements_";
                    break;
                case MovieMaker.Models.Model.ResourceUpdateModels.ResourceTypes.Animation:
                    mainKey = "Online_Material_Motion_";
                    break;
                // Any other resource type gets no prefix, so the key is just the normalized name.
                default:
                    mainKey = "";
                    break;
            }
            return mainKey + name.Replace(" & ", "_").Replace(" ", "_").Replace("-", "_");
        }

        /// <summary>
        /// Fills the item list and, when it is not empty, queues one job that loads thumbnails for
        /// the whole ItemsInfo collection.
        /// </summary>
        public virtual void RefreshCategoryItems(List<ICategory> categories, string categoryName, List<MovieMaker.Models.MaterialModel> materials)
        {
            RefreshCategoryItemList(categories, categoryName, materials);

            if (this.ItemsInfo.Count > 0)
            {
                this.taskJobService.AddTask(new QueueTask<IList>(this.LoadThumbImage, this.ItemsInfo, string.Empty, null));
            }
        }

        /// <summary>
        /// Replaces ItemsInfo with a proxy for each material. While a search term is present,
        /// Trending items are dropped, the root label shows the filtered count and per-root search
        /// counts are computed. The not-found message and the loading state are updated at the end
        /// in every case.
        /// </summary>
        public void RefreshCategoryItemList(List<ICategory> categories, string categoryName, List<MovieMaker.Models.MaterialModel> materials)
        {
            this.ItemsInfo.Clear();

            if (!string.IsNullOrWhiteSpace(this.SearchContent))
            {
                // Trending items are excluded both from search results and from the count put on
                // the root label.
                materials = materials.Where(m => m.Category != "Trending").ToList();
                this.SetCategoryRootCount(materials.Count);
            }

            materials.ForEach(t =>
            {
                var materialProxy = new MaterialModelProxy(t);
                // Each proxy gets its key from its own category name, normalized by
                // GetTranslationPrefix.
                materialProxy.TranslationKey = GetTranslationPrefix(materialProxy.CategoryName);
               
                this.ItemsInfo.Add(materialProxy);
            });

            if (!string.IsNullOrWhiteSpace(this.SearchContent))
            {
                this.CalculateSearchResult(true);
            }

            this.SetSearchView();
            this.LoadingComplete();
        }

        /// <summary>
        /// Relabels each root as "Name(Count)" with no space. When isShowSearchResult is true, the
        /// number is instead the count of loaded proxies whose CategoryPathName contains the root's
        /// name, so a root Pop counts an item with path "Music.Pop". IndexOf is a plain substring
        /// test. CategoryRoot, which must be non-null, is deselected while results are shown.
        /// </summary>
        public void CalculateSearchResult(bool isShowSearchResult)
        {
            var proxies = this.ItemsInfo.OfType<MaterialModelProxy>().ToList();
            foreach (var categoryItem in this.Categories.OfType<MaterialCategoryItemModel>().ToList())
            {
                categoryItem.DisplayName = $"{categoryItem.CategoryName}({categoryItem.Count})";
                if (isShowSearchResult)
                {
                    var count = proxies.Where(s => s.RealData.CategoryPathName.IndexOf(categoryItem.CategoryName) >= 0).ToList().Count();
                    categoryItem.DisplayName = $"{categoryItem.CategoryName}({count})";
                }

                this.OnPropertyChanged("CategoryNameTitle");
            }

            this.CategoryRoot.IsSelected = !isShowSearchResult;
        }

        /// <summary>
        /// Hides the not-found message first, then shows it again only when a search term is set
        /// and ItemsInfo is empty.
        /// </summary>
        protected override void SetSearchView()
        {
            if (this.SearchNotFoundVisibility != Visibility.Collapsed)
                this.SearchNotFoundVisibility = Visibility.Collapsed;

            if (!string.IsNullOrEmpty(this.SearchContent) && this.ItemsInfo.Count == 0)
            {
                this.SetSearchNotFoundText(this.SearchContent);
                this.SearchNotFoundVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Collects items of DownloadCategory that are neither downloaded nor downloading and
        /// passes them to Download. Nothing happens when none qualify.
        /// </summary>
        public override void DoDownloadAll(object obj)
        {
            var categories = this.ItemsInfo.ToList()
                .Where(i => i.CategoryName == this.DownloadCategory)
                .ToList()
                .Where(it => it.IsDownload == false && it.IsDownloading == false)
                .Select(it => it as MaterialModelProxy)
                .ToList();

            if (!categories.Any())
            {
                return;
            }

            this.Download(categories);
        }

        /// <summary>
        /// Empties the tree by refreshing with an empty list, shows the loading state, then asks
        /// ApiClient for the category tree of this panel's MaterialCategory.
        /// </summary>
        public override void LoadData()
        {
            this.RefreshCategory(new List<ICategory>());
            this.StartLoading();
            this.ApiClient.LoadCategory(this.MaterialCategory);
        }

        /// <summary>
        /// Requests every item under the current root's path. CategoryRoot must be set, which
        /// SetCategoryRoot does just before calling here.
        /// </summary>
        private void LoadCategoryItems()
        {
            this.StartLoading();
            this.ApiClient.LoadCategoryItems(this.MaterialCategory, this.CategoryRoot.PathName, string.Empty, string.Empty);
        }

        /// <summary>
        /// Runs an empty search only when a term is present, so an already empty box sends no
        /// request.
        /// </summary>
        public override void ClearSearch()
        {
            if (!string.IsNullOrWhiteSpace(this.SearchContent))
            {
                this.DoSearch(string.Empty);
            }
        }

        /// <summary>
        /// Sends the search, then expands the root only when the term is empty. In that case the
        /// labels go back to their stored counts and RefreshData is raised with false.
        /// </summary>
        protected override void MaterialSearch()
        {
            this.ApiClient.Search(this.MaterialCategory, this.SearchContent, string.Empty, string.Empty);

            CategoryRoot.IsExpanded = string.IsNullOrEmpty(SearchContent);
            if (CategoryRoot.IsExpanded)
            {
                SetCategoryRootCount(-1);
                RefreshData?.Invoke(false);
            }
        }

        /// <summary>
        /// Choosing the same path again returns early, so items are not reloaded. Otherwise the
        /// node is selected and made the root, the search term is cleared, the labels are reset and
        /// its items are requested.
        /// </summary>
        protected void SetCategoryRoot(MaterialCategoryItemModel categoryItem)
        {
            if (this.CategoryRoot != null && this.CategoryRoot.PathName == categoryItem.PathName)
            {
                return;
            }

            categoryItem.IsSelected = true;
            this.CategoryRoot = categoryItem;

            this.SearchContent = string.Empty;
            // A negative count makes SetCategoryRootCount show each root's stored Count.
            this.SetCategoryRootCount(-1);
            this.LoadCategoryItems();
        }

        #endregion

        #region 子类可重写

        /// <summary>
        /// True when at least one item of DownloadCategory is neither downloaded nor downloading.
        /// The result is also stored in MenuItemDownAllEnable.
        /// </summary>
        protected override bool CanDownloadAll(object obj)
        {
            var menustate = this.ItemsInfo
                .Where(i => i.CategoryName == this.DownloadCategory).Any(it => it.IsDownload == false && it.IsDownloading == false);
            MenuItemDownAllEnable = menustate;
            return menustate;
        }

        /// <summary>
        /// Records the clicked item's category as the download-all target, only for items that are
        /// neither imported nor downloaded. For any other item, DownloadCategory keeps its previous
        /// value.
        /// </summary>
        protected override void DoCmdPreviewMouseRightButtonDown(object obj)
        {
            base.DoCmdPreviewMouseRightButtonDown(obj);
            var itemData = obj as IListBoxItemData;
            if (itemData == null)
            {
                return;
            }

            //已下载或者已经被使用过
            if (itemData.IsImport || itemData.IsDownload)
            {
                return;
            }

            this.DownloadCategory = itemData.CategoryName;
        }

        /// <summary>
        /// Clicks on an already selected item return before the base handler runs.
        /// </summary>
        public override void DoCmdPreviewMouseLeftButtonDown(object obj)
        {
            var itemData = obj as IListBoxItemData;
            if (itemData == null)
            {
                return;
            }

            if (itemData.IsSelected)
            {
                return;
            }

            base.DoCmdPreviewMouseLeftButtonDown(obj);
            // Only a downloaded item that is not imported passes this check and raises
            // ItemSelected.
            if (itemData.IsImport || (!itemData.IsImport && !itemData.IsDownload))
            {
                return;
            }

            this.ItemSelected?.Invoke(itemData);
        }

        #endregion

        //通过壳类目名称获取根类目
        public MaterialCategoryItemModel GetCategoryRootByName(string categoryRootName)
        {
            // Checks top-level nodes only and returns the first one with this name, or null.
            foreach (var category in this.Categories.OfType<MaterialCategoryItemModel>())
            {
                if (category.CategoryName == categoryRootName)
                {
                    return category;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the path from the current root's name, a dot and the child name, so Music and Pop
        /// give "Music.Pop". It then searches the whole tree for a node with that PathName.
        /// CategoryRoot must not be null.
        /// </summary>
        public MaterialCategoryItemModel GetCategoryRootByChildName(string categoryName)
        {
            var pathName = this.CategoryRoot.CategoryName + "." + categoryName;
            return this.GetCategoryByPathName(this.Categories.OfType<MaterialCategoryItemModel>(), pathName);
        }

        /// <summary>
        /// Depth-first search that returns the first node, root or child, whose PathName equals the
        /// path, or null.
        /// </summary>
        private MaterialCategoryItemModel GetCategoryByPathName(IEnumerable<MaterialCategoryItemModel> materialCategories, string pathName)
        {
            foreach (var category in materialCategories)
            {
                if (category.PathName == pathName)
                {
                    return category;
                }

                if (category.Children.Any())
                {
                    var matchCategory = GetCategoryByPathName(category.Children, pathName);
                    if (matchCategory != null)
                    {
                        return matchCategory;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Queues thumbnails for the items from startIndex to endIndex inclusive, optionally
        /// limited to one category. The end moves to the last index when it runs past it or when
        /// fewer than five items would be left. With 30 items, start 0 and end 20, listCount is 29
        /// and remainCount is 9, so the end stays 20. End 26 gives remainCount 3 and stretches the
        /// batch to index 29.
        /// </summary>
        public void BatchLoadThumbImages(int startIndex, int endIndex, string categoryName)
        {
            var datas = this.ItemsInfo.ToList();
            if (!string.IsNullOrWhiteSpace(categoryName))
            {
                datas = this.ItemsInfo.Where(c => c.CategoryName == categoryName).ToList();
            }

            int loadCount = endIndex - startIndex;
            int listCount = datas.Count - 1;
            int remainCount = listCount - loadCount;

            if (endIndex > listCount || remainCount < 5)
            {
                endIndex = listCount;
            }

            var newItems = new List<MaterialModelProxy>();
            // Nothing here clamps startIndex. With an empty list the end becomes -1, the loop adds
            // nothing and an empty job is still queued.
            for (int i = startIndex; i <= endIndex; i++)
            {
                var data = datas[i] as MaterialModelProxy;
                newItems.Add(data);
            }

            this.taskJobService.AddTask(new QueueTask<IList>(this.LoadThumbImage, newItems, string.Empty, null));
        }

        /// <summary>
        /// Compares by parent and category name rather than by reference. CurrentSelected must not
        /// be null.
        /// </summary>
        public bool IsEqualsCategory(MaterialCategoryItemModel categoryItem)
        {
            return this.CurrentSelected.ParentCategoryName == categoryItem.ParentCategoryName
                && this.CurrentSelected.CategoryName == categoryItem.CategoryName;
        }

        /// <summary>
        /// Selects the first root and its first child with the root expanded. Returns early while
        /// the tree is empty.
        /// </summary>
        public void SetCategorySelectedByDefault()
        {
            if (!this.Categories.Any())
            {
                return;
            }
            var materialCategory = this.Categories.OfType<MaterialCategoryItemModel>().FirstOrDefault();
            this.SetCategoryRootByNameOfChildrenDefault(materialCategory.CategoryName, true);
        }

        /// <summary>
        /// Resets every root label to its bare name, or to "Name (Count)" when count is negative,
        /// then labels the current root with the given count. With -1, a root with Count 40 shows
        /// "Music (40)". With 12, the current root shows "Music (12)" and the other roots show
        /// plain names.
        /// </summary>
        public void SetCategoryRootCount(int count)
        {
            this.Categories.OfType<MaterialCategoryItemModel>().ToList().ForEach(c =>
            {
                c.DisplayName = c.CategoryName;
                if (count < 0)
                {
                    c.DisplayName = $"{c.CategoryName} ({c.Count})";
                }
            });

            if (this.CategoryRoot == null)
            {
                return;
            }

            this.CategoryRoot.DisplayName = $"{this.CategoryRoot.CategoryName} ({count})";
            if (count < 0)
            {
                this.CategoryRoot.DisplayName = $"{this.CategoryRoot.CategoryName} ({this.CategoryRoot.Count})";
            }
        }

        /// <summary>
        /// Selects the root and its first child. A root without children is selected alone.
        /// </summary>
        public void SetCategoryRootByNameOfChildrenDefault(string categoryName, bool isExpanded)
        {
            var categoryItem = this.Categories.OfType<MaterialCategoryItemModel>().FirstOrDefault(l => l.CategoryName == categoryName);
            if (categoryItem == null)
            {
                return;
            }

            // SetCategoryRoot may start an item load. CurrentSelected becomes the first child, or
            // null for a root without children, in which case the tree selection falls back to the
            // root's own path.
            this.SetCategoryRoot(categoryItem);

            categoryItem.IsExpanded = isExpanded;
            var child = categoryItem.Children.FirstOrDefault();
            this.CurrentSelected = child;

            this.SelectCategoryByPathName(child?.PathName ?? categoryItem.PathName, isExpanded);
        }

        /// <summary>
        /// A root node goes through the default-child path. A child node switches the root to its
        /// parent when needed, then becomes CurrentSelected and the selected tree node, with its
        /// root expanded.
        /// </summary>
        public void SetCategorySelectByPath(MaterialCategoryItemModel materialCategoryItem)
        {
            if (materialCategoryItem == null)
            {
                return;
            }
            var isExpanded = true;

            if (materialCategoryItem.IsRoot)
            {
                this.SetCategoryRootByNameOfChildrenDefault(materialCategoryItem.CategoryName, isExpanded);
                return;
            }

            // CategoryRoot must be set here. The parent is looked up among the roots only when it
            // differs from the current root.
            var categoryItem = this.CategoryRoot;
            if (categoryItem.CategoryName != materialCategoryItem.ParentCategoryName)
            {
                categoryItem = this.Categories.OfType<MaterialCategoryItemModel>().FirstOrDefault(c => c.CategoryName == materialCategoryItem.ParentCategoryName);
            }

            if (categoryItem == null)
            {
                return;
            }

            this.SetCategoryRoot(categoryItem);
            this.CurrentSelected = materialCategoryItem;

            this.SelectCategoryByPathName(materialCategoryItem.PathName, isExpanded);
        }

        private void SelectCategoryByPathName(string pathName, bool isExpanded)
        {
            // A dotted path such as "Music.Pop" splits into Music and Pop. A path without a dot
            // selects only the root of that name.
            string[] categoryNames = pathName.Split('.');
            SelectCategoryByPathName(this.Categories.OfType<MaterialCategoryItemModel>(), isExpanded, categoryNames);
        }

        /// <summary>
        /// Walks the tree, clearing every node's selection and expansion, then selecting the root
        /// named by the first segment and any non-root named by the second. For a single-segment
        /// path both names are the same, so a child carrying the root's name is also selected.
        /// </summary>
        private void SelectCategoryByPathName(IEnumerable<MaterialCategoryItemModel> materialCategories, bool isExpanded, params string[] categoryNames)
        {
            var rootCategoryName = categoryNames[0];
            var childrenCategoryName = categoryNames[0];
            if (categoryNames.Length > 1)
            {
                childrenCategoryName = categoryNames[1];
            }
            foreach (var categoryItem in materialCategories)
            {
                categoryItem.IsSelected = false;
                categoryItem.IsExpanded = false;
                if (categoryItem.IsRoot && categoryItem.CategoryName == rootCategoryName)
                {
                    categoryItem.IsSelected = true;
                    categoryItem.IsExpanded = isExpanded;
                }

                if (!categoryItem.IsRoot && categoryItem.CategoryName == childrenCategoryName)
                {
                    categoryItem.IsSelected = true;
                }

                // Only a selected node with a child of the second name passes both names down, so
                // the matching child is selected again after its siblings are cleared.
                if (categoryItem.IsSelected && categoryItem.Children.Any(c => c.CategoryName == childrenCategoryName))
                {
                    SelectCategoryByPathName(categoryItem.Children, isExpanded, rootCategoryName, childrenCategoryName);
                }
                else
                {
                    // An empty name matches no node, so the children of every other node are
                    // cleared too.
                    SelectCategoryByPathName(categoryItem.Children, isExpanded, string.Empty);
                }
            }
        }
    }
}
