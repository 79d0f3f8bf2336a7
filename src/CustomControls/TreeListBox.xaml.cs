using MovieMaker.MaterialModule.Models;
using MovieMaker.MaterialModule.ViewModels;
using MovieMaker.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace MovieMaker.MaterialModule.CustomControls
{
    /// <summary>
    /// The category tree beside the item list grouped by category. The tree and the list follow
    /// each other, and the thumbnails of the items that come into view are loaded.
    /// </summary>
    public partial class TreeListBox : UserControl
    {
        private TreeListBoxVM m_vm;
        private ScrollViewer m_scrollViewer;
        /// <summary>
        /// The vertical band of each group of the list, rebuilt after each layout of new items.
        /// </summary>
        private List<GroupViewItemModel> m_groups = new List<GroupViewItemModel>();
        /// <summary>
        /// Set while the list scrolls to a category chosen in the tree, so the scroll does not
        /// choose a category in turn.
        /// </summary>
        private bool m_isScrollingToCategory;
        /// <summary>
        /// Set from a change of the items until the list has scrolled after it, so a refresh of
        /// many items scrolls once.
        /// </summary>
        private bool m_isScrollPending;

        public TreeListBox()
        {
            InitializeComponent();
            DataContextChanged += TreeListBox_DataContextChanged;
        }

        #region 视图模型
        private void TreeListBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (m_vm != null)
            {
                m_vm.RefreshData -= Vm_RefreshData;
                m_vm.ItemSelected -= Vm_ItemSelected;
                m_vm.ItemsInfo.CollectionChanged -= ItemsInfo_CollectionChanged;
            }
            m_vm = e.NewValue as TreeListBoxVM;
            if (m_vm != null)
            {
                m_vm.RefreshData += Vm_RefreshData;
                m_vm.ItemSelected += Vm_ItemSelected;
                m_vm.ItemsInfo.CollectionChanged += ItemsInfo_CollectionChanged;
            }
        }

        /// <summary>
        /// A reload of the categories starts over; otherwise the list goes back to the current category.
        /// </summary>
        private void Vm_RefreshData(bool isLoadCategory)
        {
            if (isLoadCategory)
            {
                m_vm.LoadData();
                return;
            }
            ScrollToCurrentCategory();
        }

        private void Vm_ItemSelected(IListBoxItemData boxItemData)
        {
            listView.ScrollIntoView(boxItemData);
            listView.Focus();
        }

        /// <summary>
        /// New items are laid out first; then the bands are measured and the list shows the
        /// category chosen in the tree.
        /// </summary>
        private void ItemsInfo_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (m_isScrollPending)
            {
                return;
            }
            m_isScrollPending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                m_isScrollPending = false;
                ScrollToCurrentCategory();
            }));
        }
        #endregion

        #region 树
        private void CategoryNode_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_vm == null || !((sender as FrameworkElement)?.DataContext is MaterialCategoryItemModel category))
            {
                return;
            }
            m_vm.SetCategorySelectByPath(category);
            ScrollToCurrentCategory();
        }
        #endregion

        #region 滚动
        /// <summary>
        /// Scrolls the list to its first group.
        /// </summary>
        public void ScrollToDefault()
        {
            GetScrollViewer()?.ScrollToTop();
        }

        private void ScrollToCurrentCategory()
        {
            var scrollViewer = GetScrollViewer();
            if (scrollViewer == null || m_vm?.CurrentSelected == null)
            {
                return;
            }
            BuildGroups();
            var group = m_groups.FirstOrDefault(g => g.Name == m_vm.CurrentSelected.CategoryName);
            if (group == null)
            {
                return;
            }
            m_isScrollingToCategory = true;
            scrollViewer.ScrollToVerticalOffset(group.StartOffSetY);
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => m_isScrollingToCategory = false));
        }

        /// <summary>
        /// The group at the top of the view becomes the tree's category, and the thumbnails of the
        /// items in view are loaded.
        /// </summary>
        private void listView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (m_vm == null || m_vm.CategoryRoot == null)
            {
                return;
            }
            if (e.ExtentHeightChange != 0 || m_groups.Count == 0)
            {
                BuildGroups();
            }

            double top = e.VerticalOffset;
            double bottom = top + e.ViewportHeight;
            if (!m_isScrollingToCategory && string.IsNullOrEmpty(m_vm.SearchContent))
            {
                var topGroup = m_groups.FirstOrDefault(g => g.EndOffSetY > top);
                var category = topGroup == null ? null : m_vm.GetCategoryRootByChildName(topGroup.Name);
                if (category != null && (m_vm.CurrentSelected == null || !m_vm.IsEqualsCategory(category)))
                {
                    m_vm.SetCategorySelectByPath(category);
                }
            }

            foreach (var group in m_groups.Where(g => g.EndOffSetY > top && g.StartOffSetY < bottom))
            {
                LoadVisibleThumbImages(group.Name, top, bottom);
            }
        }

        private void LoadVisibleThumbImages(string categoryName, double top, double bottom)
        {
            var items = m_vm.ItemsInfo.Where(i => i.CategoryName == categoryName).ToList();
            int first = -1;
            int last = -1;
            bool missing = false;
            for (int i = 0; i < items.Count; i++)
            {
                if (!(listView.ItemContainerGenerator.ContainerFromItem(items[i]) is FrameworkElement container) || !container.IsVisible)
                {
                    continue;
                }
                double y = container.TransformToAncestor(m_scrollViewer).Transform(new Point(0, 0)).Y + m_scrollViewer.VerticalOffset;
                if (y + container.ActualHeight > top && y < bottom)
                {
                    first = first < 0 ? i : first;
                    last = i;
                    missing |= (items[i] as MovieMaker.Models.CustomerListBoxModel.MaterialModelProxy)?.ImgSource == null;
                }
            }
            if (missing)
            {
                m_vm.BatchLoadThumbImages(first, last, categoryName);
            }
        }

        private void BuildGroups()
        {
            var scrollViewer = GetScrollViewer();
            var view = CollectionViewSource.GetDefaultView(listView.ItemsSource);
            m_groups = new List<GroupViewItemModel>();
            if (scrollViewer == null || view?.Groups == null)
            {
                return;
            }
            foreach (CollectionViewGroup group in view.Groups)
            {
                if (listView.ItemContainerGenerator.ContainerFromItem(group) is GroupItem groupItem && groupItem.IsVisible)
                {
                    m_groups.Add(new GroupViewItemModel
                    {
                        Name = group.Name as string,
                        StartOffSetY = groupItem.TransformToAncestor(scrollViewer).Transform(new Point(0, 0)).Y + scrollViewer.VerticalOffset,
                        Height = groupItem.ActualHeight,
                    });
                }
            }
        }

        private ScrollViewer GetScrollViewer()
        {
            if (m_scrollViewer == null && VisualTreeHelper.GetChildrenCount(listView) > 0)
            {
                m_scrollViewer = (VisualTreeHelper.GetChild(listView, 0) as Border)?.Child as ScrollViewer;
            }
            return m_scrollViewer;
        }
        #endregion
    }
}
