/*
 * Lists text materials and starts drag-and-drop when mouse-move messages arrive. Messages of type
 * List<MaterialModel> sent with MaterialTokenType.Text_Token_MouseMove reach DoMouseMove, which
 * logs each material's display name and category and then hands the list to a DragDropFeedback
 * created for this view. Both Refresh methods pass their arguments to the TextMaterialVM read from
 * DataContext at construction.
 */
using System.Collections.Generic;
using MovieMaker.MaterialModule.Helper;
using MovieMaker.MaterialModule.Models;
using MovieMaker.MaterialModule.ViewModels;
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using MovieMaker.MVVM;
using System.Windows;
using MovieMaker.MaterialModule.CustomControls;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Controls;
using System.ComponentModel;
using MaterialModel = MovieMaker.Models.MaterialModel;

namespace MovieMaker.MaterialModule.Views
{
    /// <summary>
    /// TextMaterialView.xaml 的交互逻辑
    /// </summary>
    public partial class TextMaterialView : View
    {
        protected override System.Type VMType => typeof(TextMaterialVM);

        private DragDropFeedback _dragDropFeedback;
        private TextMaterialVM _ViewModel = null;
        public TextMaterialView()
        {
            InitializeComponent();
            // The designer path returns early, leaving the drag feedback, view model field and
            // subscriptions unset.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            _dragDropFeedback = new DragDropFeedback(this, 124, 70);

            Messenger.Default.Register<List<MaterialModel>>(this, MaterialTokenType.Text_Token_MouseMove, DoMouseMove);
            // A null result makes the Refresh methods no-ops, but the Loaded handler still needs a
            // TextMaterialVM.
            _ViewModel = DataContext as TextMaterialVM;
            Loaded += TextMaterialView_Loaded;
        }

        private void TextMaterialView_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs the search command with an empty string only when search text remains at load
            // time.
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
            // Every material in the message is logged before the drag begins.
            foreach (var material in obj)
            {
                m_logger.Log(LogFactory.LogType.INFO, "Drop Text name(" + material.DisplayName + ") category(" + material.Category + ")");
            }
            _dragDropFeedback.DoDragDrop(obj);
        }
    }
}
