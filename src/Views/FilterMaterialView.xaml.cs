/*
 * Lists filter materials, drives the step of the on-screen guide that uses the first filter, and
 * starts drag-and-drop from mouse-move messages sent with
 * MaterialTokenType.Effect_Token_MouseMove. When the guide is showing, RefreshCategoryItems and
 * later Loaded events pass the first material to ShowGuideView. ShowGuideView asks the view model
 * to download that item if needed, waits 500 ms, then on the UI thread either closes the guide or
 * stores the thumbnail path and advances it. DoMouseMove logs every dragged material before
 * handing the list to DragDropFeedback.
 */
using MovieMaker.GuideService.Interfaces;
using System.Windows.Controls;
using System.Collections.Generic;
using MovieMaker.MaterialModule.Helper;
using MovieMaker.MaterialModule.Models;
using MovieMaker.MaterialModule.ViewModels;
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using MovieMaker.MVVM;
using System.Linq;
using System.Windows;
using MovieMaker.MaterialModule.CustomControls;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using MovieMaker.DependencyInjection;
using MovieMaker.Models.CustomerListBoxModel;
using System.ComponentModel;
using MaterialModel = MovieMaker.Models.MaterialModel;

namespace MovieMaker.MaterialModule.Views
{
    /// <summary>
    /// FilterMaterialView.xaml 的交互逻辑
    /// </summary>
    public partial class FilterMaterialView : View
    {
        protected override System.Type VMType => typeof(FilterMaterialVM);

        private IGuideService _guideService;
        private DragDropFeedback _dragDropFeedback;
        private FilterMaterialVM _ViewModel = null;
        /// <summary>
        /// False until the first Loaded finishes, so the guide branch in the Loaded handler only
        /// runs on the second and later loads.
        /// </summary>
        private bool _isLoad = false;
        public FilterMaterialView()
        {
            InitializeComponent();
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            _dragDropFeedback = new DragDropFeedback(this, 124, 70);

            Messenger.Default.Register<List<MaterialModel>>(this, MaterialTokenType.Effect_Token_MouseMove, DoMouseMove);
            _ViewModel = DataContext as FilterMaterialVM;

            Loaded += FilterMaterialView_Loaded;
            _guideService = System.Windows.Application.Current.GetService<IGuideService>();
        }

        private void FilterMaterialView_Loaded(object sender, RoutedEventArgs e)
        {
            // Leftover search text takes priority: the search runs with an empty string and the
            // guide step is skipped for this load.
            if (!string.IsNullOrEmpty(_ViewModel.SearchContent))
                _ViewModel.SearchCommand.Execute(string.Empty);
            else if (_guideService.IsShowGuide() && _isLoad)
            {
                // Scrolls the list to its default position before the first item is read for the
                // guide.
                this.effectListBox.ScrollToDefault();
                // An item that is not a MaterialModelProxy, or an empty list, gives null here, and
                // ShowGuideView then closes the guide.
                var firstItem = _ViewModel.ItemsInfo.FirstOrDefault() as MaterialModelProxy;
                ShowGuideView(firstItem?.RealData);
            }
            _isLoad = true;
        }

        private void ShowGuideView(MaterialModel material)
        {
            // Returns at once when no guide is showing, so no download or delayed step happens.
            if (!_guideService.IsShowGuide()) return;
            AutoDownloadFirstItem(material);
            // The continuation may run off the UI thread, so the guide calls are marshalled back
            // through the dispatcher.
            Task.Delay(500)
            .ContinueWith(t =>
            {                
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (material == null)
                    {
                        _guideService?.Close();
                        return;
                    }
                    // The thumbnail path is cached under the key "FilterGuidImage" before Next.
                    _guideService?.SetCache("FilterGuidImage", material.ThumImagePath);
                    _guideService?.Next();
                });                
            });
        }

        private void AutoDownloadFirstItem(MaterialModel firstItem)
        {
            // Works only while the guide is showing and only for an item not yet downloaded; the
            // item is wrapped in a new MaterialModelProxy and sent as a one-element list.
            if (firstItem == null || !_guideService.IsShowGuide())
                return;
            if (!firstItem.IsDownload)
            {
                var itemProxy = new MaterialModelProxy(firstItem);
                _ViewModel?.Download(new List<MaterialModelProxy>() { itemProxy });
            }
        }

        public void RefreshCategory(List<ICategory> categories)
        {
            _ViewModel?.RefreshCategory(categories);
        }

        public void RefreshCategoryItems(List<ICategory> categories, string categoryName, List<MaterialModel> materials)
        {
            _ViewModel?.RefreshCategoryItems(categories, categoryName, materials);
            // materials must not be null, because Any and FirstOrDefault would throw. With an
            // empty list ShowGuideView receives null and closes the guide.
            if (materials.Any())
            {
                var item = materials.FirstOrDefault();
                AutoDownloadFirstItem(item);
            }
            // Runs even for an empty list, which passes null and closes the guide.
            ShowGuideView(materials.FirstOrDefault());
        }

        private void DoMouseMove(IEnumerable<MaterialModel> obj)
        {
            foreach (var material in obj)
            {
                m_logger.Log(LogFactory.LogType.INFO, "Drop Effect name(" + material.DisplayName + ") category(" + material.Category + ")");
            }
            _dragDropFeedback.DoDragDrop(obj);
        }
    }
}
