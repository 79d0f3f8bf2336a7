/*
 * Code-behind for the transition list. In the constructor it takes its view model from
 * `DataContext` and registers for `List<MaterialModel>` messages under the transition mouse-move
 * token. Each such message starts a drag through `DragDropFeedback`. Refresh calls are passed to
 * the view model, and on load any leftover search text makes the search command run.
 */
using MovieMaker.LogFactory;
using MovieMaker.MaterialModule.Helper;
using MovieMaker.MaterialModule.Models;
using MovieMaker.MaterialModule.ViewModels;
using MovieMaker.MVVM;
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using MaterialModel = MovieMaker.Models.MaterialModel;

namespace MovieMaker.MaterialModule.Views
{
    public partial class TransitionMaterialView : View
    {
        private DragDropFeedback _dragDropFeedback;
        TransitionMaterialVM _ViewModel;

        protected override Type VMType
        {
            get { return typeof(TransitionMaterialVM); }
        }

        /// <summary>
        /// 建構子
        /// </summary>
        public TransitionMaterialView()
        {
            InitializeComponent();

            // In the designer the constructor stops here, so no drag feedback, message
            // registration, view model or `Loaded` handler is set up.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            this._dragDropFeedback = new DragDropFeedback(this, 124, 70);
            Messenger.Default.Register<List<MaterialModel>>(this, MaterialTokenType.Transition_Token_MouseMove, DoMouseMove);

            // The `as` cast gives null for any other `DataContext`; the refresh methods guard with
            // `?.`.
            _ViewModel = this.DataContext as TransitionMaterialVM;
            this.Loaded += TransitionMaterialView_Loaded;
        }


        private void TransitionMaterialView_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs only when search text is left over, and the command receives an empty
            // string as its parameter.
            if (!String.IsNullOrEmpty(_ViewModel.SearchContent))
                _ViewModel.SearchCommand.Execute(string.Empty);
        }


        /// <summary>
        /// 更新左側分類顯示
        /// </summary>
        public void RefreshCategory(List<ICategory> categories)
        {
            _ViewModel?.RefreshCategory(categories);
        }

        /// <summary>
        /// 更新右側項目顯示
        /// </summary>
        public void RefreshCategoryItems(List<ICategory> categories, string categoryName, List<MaterialModel> materials)
        {
            _ViewModel?.RefreshCategoryItems(categories, categoryName, materials);
        }

        /// <summary>
        /// 處理鼠標移動按下事件
        /// </summary>
        /// <param name="obj">拖拉對象集合</param>
        private void DoMouseMove(IEnumerable<MaterialModel> obj)
        {
            // Each dragged material's name and category is logged before the whole collection is
            // handed to the drag feedback in one call.
            foreach (var item in obj)
                m_logger.Log(LogType.Info, $"Drop Transition name({item.DisplayName}) category({item.Category})", null);
            this._dragDropFeedback.DoDragDrop(obj);
        }
    }
}
