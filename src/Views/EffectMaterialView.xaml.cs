/*
 * Lists visual effect materials and turns their mouse-move messages into drag-and-drop. The
 * constructor registers for List<MaterialModel> messages sent with
 * MaterialTokenType.VisualEffect_Token_MouseMove, and DoMouseMove passes each received list to a
 * DragDropFeedback bound to this view. The Refresh methods forward category data to the
 * EffectMaterialVM taken from DataContext.
 */
using System.Collections.Generic;
using MovieMaker.MaterialModule.Helper;
using MovieMaker.MaterialModule.Models;
using MovieMaker.MaterialModule.ViewModels;
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using MovieMaker.MVVM;
using System.Windows;
using System.Windows.Controls;
using MovieMaker.MaterialModule.CustomControls;
using GalaSoft.MvvmLight.Messaging;
using System.ComponentModel;
using MaterialModel = MovieMaker.Models.MaterialModel;

namespace MovieMaker.MaterialModule.Views
{
    /// <summary>
    /// EffectMaterialView.xaml 的交互逻辑
    /// </summary>
    public partial class EffectMaterialView : View
    {
        protected override System.Type VMType => typeof(EffectMaterialVM);

        private DragDropFeedback _dragDropFeedback;
        private EffectMaterialVM _ViewModel = null;

        public EffectMaterialView()
        {
            InitializeComponent();
            // In the designer the constructor stops here, so no drag feedback, messenger
            // registration, view model field or Loaded handler exists.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            _dragDropFeedback = new DragDropFeedback(this, 124, 70);

            Messenger.Default.Register<List<MaterialModel>>(this, MaterialTokenType.VisualEffect_Token_MouseMove, DoMouseMove);
            // Read once at construction; if DataContext is not an EffectMaterialVM the field stays
            // null and both Refresh methods do nothing.
            _ViewModel = DataContext as EffectMaterialVM;

            Loaded += EffectMaterialView_Loaded;
        }

        private void EffectMaterialView_Loaded(object sender, RoutedEventArgs e)
        {
            // Each load with leftover search text runs SearchCommand with an empty string.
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
