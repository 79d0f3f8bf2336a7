/*
 * Lists media materials, tracks selection counters, handles right-click selection and restarts the
 * on-screen guide on request. DoReShowGuide only raises a flag; the restart then happens on the
 * next Loaded, or in RefreshCategoryItems when the view is loaded and the new material list is
 * empty. ContextMenu_Opened makes the right-clicked item the only selection unless it is already
 * selected. Mouse-move messages sent with MaterialTokenType.Media_Token_MouseMove are logged per
 * material and handed to DragDropFeedback. The counter and Refresh methods forward to the
 * MediaMaterialVM read from DataContext.
 */
using System.Collections.Generic;
using MovieMaker.MaterialModule.CustomControls.CusListBox;
using MovieMaker.MaterialModule.Helper;
using MovieMaker.MaterialModule.Models;
using MovieMaker.MaterialModule.ViewModels;
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using MovieMaker.MVVM;
using System.Windows.Controls;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using MovieMaker.MaterialModule.CustomControls;
using GalaSoft.MvvmLight.Messaging;
using MovieMaker.GuideService.Interfaces;
using MovieMaker.DependencyInjection;
using System.Threading.Tasks;
using MaterialModel = MovieMaker.Models.MaterialModel;

namespace MovieMaker.MaterialModule.Views
{
    /// <summary>
    /// MediaMaterialView.xaml 的交互逻辑
    /// </summary>
    public partial class MediaMaterialView : View
    {
        protected override System.Type VMType => typeof(MediaMaterialVM);

        private DragDropFeedback _dragDropFeedback;
        private IGuideService _guideService;
        private MediaMaterialVM _ViewModel = null;
        /// <summary>
        /// Set by DoReShowGuide and cleared by ReStart; while true, Loaded and an empty
        /// RefreshCategoryItems trigger a guide restart.
        /// </summary>
        private bool _isResetGuide = false;

        public MediaMaterialView()
        {
            InitializeComponent();
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            _dragDropFeedback = new DragDropFeedback(this, 124, 70);
            // Subscribed only outside design mode, so right-click selection is not wired in the
            // designer.
            mediaListBox.listBox.ContextMenu.Opened += ContextMenu_Opened;

            Messenger.Default.Register<List<MaterialModel>>(this, MaterialTokenType.Media_Token_MouseMove, DoMouseMove);
            _ViewModel = DataContext as MediaMaterialVM;

            Loaded += MediaMaterialView_Loaded;
            _guideService = System.Windows.Application.Current.GetService<IGuideService>();
        }     

        private void MediaMaterialView_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_ViewModel.SearchContent))
                _ViewModel.SearchCommand.Execute(string.Empty);

            // Reassigned on every load; whenever the view model reports a selected item, keyboard
            // focus moves to the inner list box.
            _ViewModel.ListBoxItemSelected = (obj) =>
            {
                mediaListBox.listBox.Focus();
            };

            if (_isResetGuide)
            {
                ReStart();
            }
        }

        public void DoReShowGuide()
        {
            _isResetGuide = true;
        }

        /// <summary>
        /// Without a delay the guide restarts synchronously; with one, the flag is cleared first
        /// and the restart runs in a continuation 800 ms later.
        /// </summary>
        private void ReStart(bool isDelay = false)
        {
            _isResetGuide = false;
            if (!isDelay)
            {
                _guideService.ReStart();
                return;
            }
            Task.Delay(800).ContinueWith(t => {
                _guideService.ReStart();
            });
            _isResetGuide = false;
        }

        public void AddMaterialCounter(MaterialModel materialModel)
        {
            _ViewModel?.AddMaterialCounter(materialModel);
        }


        public void ReduceMaterialCounter(MaterialModel materialModel)
        {
            _ViewModel?.ReduceMaterialCounter(materialModel);
        }

        public void ClearMaterialSelectCounter()
        {
            _ViewModel?.ClearMaterialSelectCounter();
        }

        public void RefreshCategory(List<ICategory> categories)
        {
            _ViewModel?.RefreshCategory(categories);
        }

        public void RefreshCategoryItems(List<ICategory> categories, string categoryName, List<MaterialModel> materials)
        {
            // Taken before the view model refresh: with 3 entries in ItemsInfo this is true and a
            // restart is delayed; with 1 it is false and the restart is immediate.
            var hasImportItem = _ViewModel.ItemsInfo.Count > 1;
            _ViewModel?.RefreshCategoryItems(categories, categoryName, materials);
            if(this.IsLoaded && _isResetGuide && !materials.Any())
            {
                ReStart(hasImportItem);
            }
        }

        private void DoMouseMove(IEnumerable<MaterialModel> datas)
        {
            foreach (var material in datas)
            {
                m_logger.Log(LogFactory.LogType.INFO, "Drop Media name(" + material.DisplayName + ") category(" + material.Category + ")");
            }
            _dragDropFeedback.DoDragDrop(datas);
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            IListBoxItemData findItem = null;
            var clickPoint = Mouse.GetPosition(mediaListBox.listBox);
            var items = mediaListBox.listBox;
            // Walks every index but skips items whose container is not generated, so only realized
            // rows can be hit.
            for (int i = 0; i < items.Items.Count; i++)
            {
                var item = items.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
                if (item is null)
                {
                    continue;
                }
                // Each row rectangle is built in list box coordinates, the same space as the click
                // point; import items are never matched.
                var topLeft = item.TranslatePoint(new Point(0, 0), items);
                var itemRect = new Rect(topLeft.X, topLeft.Y, item.ActualWidth, item.ActualHeight);
                var data = item.DataContext as IListBoxItemData;
                if (data!=null && !data.IsImport)
                {
                    if (itemRect.Contains(clickPoint))
                    {
                        findItem = data;
                        break;
                    }
                }
            }
            if (findItem is null)
            {
                return;
            }

            // Right-clicking an already selected item keeps the current selection, so a
            // multi-selection survives opening the menu; for example, with A and B selected,
            // right-clicking A changes nothing.
            if (findItem.IsSelected)
            {
                return;
            }

            findItem.IsSelected = true;
            findItem.IsLastClickItem = true;
            findItem.LastTimeSelectionStatus = true;

            var mtvm = DataContext as MediaMaterialVM;
            if (mtvm is null)
            {
                return;
            }

            // Every other item is deselected and loses its last-click mark, and
            // LastTimeSelectionStatus is synced to its new state; right-clicking C while A is
            // selected leaves only C selected.
            foreach (var item in mtvm.ItemsInfo)
            {
                if (item!=findItem)
                {
                    if (item.IsSelected)
                    {
                        item.IsSelected = false;
                    }
                    item.IsLastClickItem = false;
                    item.LastTimeSelectionStatus = item.IsSelected;
                }
            }
        }
    }

}
