/*
 * Lists element materials and starts drag-and-drop when a mouse-move message arrives. Messages of
 * type List<MaterialModel> sent with MaterialTokenType.Elements_Token_MouseMove reach DoMouseMove,
 * which hands the list to a DragDropFeedback created for this view. RefreshCategory and
 * RefreshCategoryItems pass their arguments straight to the ElementsMaterialVM found in
 * DataContext at construction.
 */
using System.Collections.Generic;
using System.Windows;
using MovieMaker.MaterialModule.CustomControls.CusListBox;
using MovieMaker.MaterialModule.Helper;
using MovieMaker.MaterialModule.Models;
using MovieMaker.MaterialModule.ViewModels;
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using MovieMaker.MVVM;
using System.Windows.Controls;
using System.ComponentModel;
using GalaSoft.MvvmLight.Messaging;
using MaterialModel = MovieMaker.Models.MaterialModel;

namespace MovieMaker.MaterialModule.Views
{
    /// <summary>
    /// ElementsMaterialView.xaml 的交互逻辑
    /// </summary>
    public partial class ElementsMaterialView : View
    {
        protected override System.Type VMType => typeof(ElementsMaterialVM);

        private DragDropFeedback _dragDropFeedback;
        private ElementsMaterialVM _ViewModel = null;

        public ElementsMaterialView()
        {
            InitializeComponent();
            // Design mode returns after InitializeComponent, so the messenger registration and the
            // Loaded subscription below are skipped.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            _dragDropFeedback = new DragDropFeedback(this, 124, 70);

            Messenger.Default.Register<List<MaterialModel>>(this, MaterialTokenType.Elements_Token_MouseMove, DoMouseMove);
            // Stays null when DataContext is not an ElementsMaterialVM, and the null-conditional
            // calls below then become no-ops.
            _ViewModel = DataContext as ElementsMaterialVM;

            Loaded += ElementsMaterialView_Loaded;            
        }     

        private void ElementsMaterialView_Loaded(object sender, RoutedEventArgs e)
        {
            // The Loaded handler reads the view model without a null check, so it needs the
            // DataContext to be an ElementsMaterialVM.
            if (!string.IsNullOrEmpty(_ViewModel.SearchContent))
                _ViewModel.SearchCommand.Execute(string.Empty);
        }


        public void RefreshCategory(List<ICategory> categories)
        {
            _ViewModel?.RefreshCategory(categories);
        }

        public void RefreshCategoryItems(List<ICategory> categories, string categoryName, List<MaterialModel> materials)
        {
            _ViewModel?.RefreshCategoryItems(categories, categoryName, materials);
        }

        private void DoMouseMove(IEnumerable<MaterialModel> obj)
        {

            _dragDropFeedback.DoDragDrop(obj);
        }
    }
}
