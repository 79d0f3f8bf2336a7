/*
 * Code-behind for the audio material list, bound to AudioMaterialVM, that forwards counter and
 * category refresh calls from other parts of the app to the view model. It listens for the audio
 * mouse-move message and starts a drag with a DPI-scaled feedback image for the dragged materials.
 * On each load it reruns the search with an empty string if search text is left over, and makes
 * item selection move keyboard focus to the list.
 */
using GalaSoft.MvvmLight.Messaging;
using MovieMaker.Common.Utls;
using MovieMaker.MaterialModule.CustomControls;
using MovieMaker.MaterialModule.Helper;
using MovieMaker.MaterialModule.Models;
using MovieMaker.MaterialModule.ViewModels;
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using MovieMaker.MVVM;
using System;
using System.Collections.Generic;
using System.Windows;
using MaterialModel = MovieMaker.Models.MaterialModel;

namespace MovieMaker.MaterialModule.Views
{
    public partial class AudioMaterialView : View
    {
        protected override Type VMType { get { return typeof(AudioMaterialVM); } }

        private AudioMaterialVM _ViewModel;
        private DragDropFeedback _dragDropFeedback;

        public AudioMaterialView()
        {
            InitializeComponent();
            Messenger.Default.Register<List<MaterialModel>>(this, MaterialTokenType.Audio_Token_MouseMove, DoMouseMove);
            this._ViewModel = (this.DataContext as AudioMaterialVM);

            ScreenUtil.GetSystemDPI(out double dpiX, out double dpiY);
            // The drag image is 56 px at 96 DPI and scales with it: 144 DPI gives 144/96*56 = 84,
            // and 120 DPI gives 70 after the int cast.
            var size = (int)(dpiX / 96 * 56);
            this._dragDropFeedback = new DragDropFeedback(this, size, size);
            Loaded += AudioMaterialView_Loaded;
        }

        private void AudioMaterialView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the view is shown again, so leftover search text triggers
            // the search command with an empty string each time.
            if(!string.IsNullOrEmpty(_ViewModel.SearchContent))
            {
                _ViewModel.SearchCommand.Execute(string.Empty);
            }

            // Assigned on every load, replacing the previous callback so only one focus handler is
            // kept.
            _ViewModel.ListBoxItemSelected = new Action<object>((obj) =>
            {
                audioListBox.listView.Focus();
            });
        }

        /// <summary>
        /// 外部调用来增加相应素材选中个数
        /// </summary>
        /// <param name="materialModel"></param>
        public void AddMaterialCounter(MaterialModel materialModel)
        {
            _ViewModel?.AddMaterialCounter(materialModel);
        }
        
        /// <summary>
        /// 外部调用来减少相应素材选中个数
        /// </summary>
        /// <param name="materialModel"></param>
        public void ReduceMaterialCounter(MaterialModel materialModel)
        {
            _ViewModel?.ReduceMaterialCounter(materialModel);
        }
       
        /// <summary>
        /// 清空相应素材选中个数
        /// </summary>
        public void ClearMaterialSelectCounter()
        {
            _ViewModel?.ClearMaterialSelectCounter();
        }

        /// <summary>
        /// 手动刷新分类菜单的内容
        /// </summary>
        public void RefreshCategory(List<ICategory> categories)
        {
            _ViewModel?.RefreshCategory(categories);
        }

        /// <summary>
        /// 手动刷新分类菜单对应的Items项内容
        /// </summary>
        public void RefreshCategoryItems(List<ICategory> categories, string categoryName, List<MaterialModel> materials)
        {
            _ViewModel?.RefreshCategoryItems(categories, categoryName, materials);
        }

        /// <summary>
        /// Logs each dragged material's display name and category, then passes the whole set to the
        /// drag feedback, which performs the drag-drop.
        /// </summary>
        private void DoMouseMove(IEnumerable<MaterialModel> datas)
        {
            foreach (var d in datas)
            {
                m_logger.Log(LogFactory.LogType.Info, "Drop Media name(" + d.DisplayName + ") category(" + d.Category + ")");
            }

            _dragDropFeedback.DoDragDrop(datas);
        }
    }
}
