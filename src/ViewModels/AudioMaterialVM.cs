/*
 * Tracks how many times each audio material is in use on the timeline and shows that count on the
 * list items, and handles selection, adding and dragging for the audio list. Counts live in
 * `_dicSelectCounter`, keyed by material ID plus its `IsNotFound` flag. `AddMaterialCounter`,
 * `ReduceMaterialCounter` and `ClearMaterialSelectCounter` update that dictionary and every
 * matching `MaterialModelProxy` in `ItemsInfo`. `RefreshCategoryItems` calls
 * `RestoreSelectCounter` after the base refresh, so counts carry over to whatever items the list
 * then holds. Clicks pick Shift-range, Ctrl-toggle, import or plain handling. Adding and dragging
 * send the `GetDTOData` list through the default `Messenger` under audio-specific tokens.
 */
using MovieMaker.AutoTaskService.Interfaces;
using MovieMaker.Bll.Interfaces;
using MovieMaker.Config;
using MovieMaker.GAService.ITF;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.CustomerListBoxModel;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.Model;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.Models.Model.ResourceUpdateModels;
using MovieMaker.Models.OperationFlow;
using MovieMaker.UICommon;
using MovieMaker.UICommon.Dialog;
using MovieMaker.MaterialModule.Models;
using MovieMaker.MaterialModule.ViewModels;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MaterialModel = MovieMaker.Models.MaterialModel;

namespace MovieMaker.MaterialModule.ViewModels
{
    /// <summary>
    /// Audio category of `TreeListBoxVM`: it adds timeline-use counters on top of the base list and
    /// overrides click, add and drag handling.
    /// </summary>
    class AudioMaterialVM : TreeListBoxVM
    {
        /// <summary>
        /// Called with the clicked object only after a plain left press, one with no Shift or Ctrl
        /// on a non-import item, and only after the base handler has run.
        /// </summary>
        public Action<object> ListBoxItemSelected { get; set; }

        /// <summary>
        /// 紀錄素材在時間軸上選取的次數
        /// </summary>
        private Dictionary<string, int> _dicSelectCounter;

        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="in_logger">日誌</param>
        /// <param name="in_userOperateData">RU流程</param>
        /// <param name="in_dialogService">dlg服務</param>
        /// <param name="gAService">GA工具</param>
        /// <param name="taskJobService">任務服務</param>
        public AudioMaterialVM(ILog in_logger,IUserOperateData in_userOperateData, IDialogService in_dialogService, IGAService gAService, IAutoTaskJobService taskJobService)
            : base(MaterialCategoryType.Audio, ResourceTypes.Audio, in_logger, in_userOperateData, in_dialogService, gAService, taskJobService)
        {
            // The import button is hidden for this category, and searches use the audio tooltip
            // key.
            this.ImportButtonVisibility = Visibility.Collapsed;
            this.SearchToolTipKey = "MaterialModule_Search_Audio";
            _dicSelectCounter = new Dictionary<string, int>();
        }

        /// <summary>
        /// 區分在時間軸上是否有項目被使用的功能
        /// </summary>
        public override void RefreshCategoryItems(List<ICategory> categories, string categoryName, List<MaterialModel> materials)
        {
            base.RefreshCategoryItems(categories, categoryName, materials);
            // Restoring runs after the base refresh so the stored counts are written onto the
            // items present once that refresh finishes.
            this.RestoreSelectCounter();
        }

        public void AddMaterialCounter(MaterialModel materialModel)
        {
            // The key joins ID and flag with '|'; e.g. ID "a1" with `IsNotFound` false gives
            // "a1|False", which `RestoreSelectCounter` splits and reads back with `bool.Parse`.
            string keyString = materialModel.ID + "|" + materialModel.IsNotFound.ToString();
            int selectCounter = 0;
            // A missing key leaves selectCounter at 0, so the first add stores 1.
            _dicSelectCounter.TryGetValue(keyString, out selectCounter);
            selectCounter++;
            _dicSelectCounter[keyString] = selectCounter;

            // Every proxy with the same ID and flag gets the new count and is deselected, so
            // duplicates of one material in the list all show the same number.
            foreach (var p in ItemsInfo.Where(t => t.ID == materialModel.ID && t.IsNotFound == materialModel.IsNotFound))
            {
                if (p is MaterialModelProxy)
                {
                    var dataObj = p as MaterialModelProxy;
                    dataObj.SelectCounter = selectCounter;
                    dataObj.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Mirror of `AddMaterialCounter`, but the count never goes below 0: a count of 1 becomes
        /// 0, and a missing key gives -1, which is clamped to 0.
        /// </summary>
        public void ReduceMaterialCounter(MaterialModel materialModel)
        {
            string keyString = materialModel.ID + "|" + materialModel.IsNotFound.ToString();
            int selectCounter = 0;
            _dicSelectCounter.TryGetValue(keyString, out selectCounter);
            selectCounter--;

            if (selectCounter < 0)
                selectCounter = 0;

            // The key is kept even at 0, so a later restore writes 0 back onto matching items
            // rather than leaving them as the refresh set them.
            _dicSelectCounter[keyString] = selectCounter;

            foreach (var p in ItemsInfo.Where(t => t.ID == materialModel.ID && t.IsNotFound == materialModel.IsNotFound))
            {
                if (p is MaterialModelProxy)
                {
                    var dataObj = p as MaterialModelProxy;
                    dataObj.SelectCounter = selectCounter;
                    dataObj.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Drops every stored count, clears the search text and zeroes `SelectCounter` on all
        /// proxies; selection flags are left as they are.
        /// </summary>
        public void ClearMaterialSelectCounter()
        {
            _dicSelectCounter.Clear();
            this.SearchContent = null;

            foreach (var p in ItemsInfo)
            {
                if (p is MaterialModelProxy)
                {
                    var dataObj = p as MaterialModelProxy;
                    dataObj.SelectCounter = 0;
                }
            }
        }

        /// <summary>
        /// Rebuilds ID and flag from each stored key and writes the count onto matching proxies; a
        /// key with no '|' is read as flag false.
        /// </summary>
        private void RestoreSelectCounter()
        {
            bool isNotFound = false;
            foreach (var p in _dicSelectCounter)
            {
                isNotFound = false;
                var keyArray = p.Key.Split('|');
                if (keyArray.Length > 1)
                {
                    // `bool.Parse` accepts only "True"/"False" in any case; keys written by Add
                    // and Reduce always hold `bool.ToString` output here.
                    isNotFound = bool.Parse(keyArray[1]);
                }
                var id = keyArray[0];
                // Every matching entry gets the stored count back, as Add and Reduce update every
                // match.
                foreach (var p1 in ItemsInfo.Where(t => t.ID == id && t.IsNotFound == isNotFound))
                {
                    if (p1 is MaterialModelProxy)
                    {
                        var dataObj = p1 as MaterialModelProxy;
                        dataObj.SelectCounter = p.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Makes sure the clicked item is selected, then broadcasts the whole selected list under
        /// `AddMaterial`; a null argument or a null list ends early without sending.
        /// </summary>
        public override void DoCmdAdd(object obj)
        {
            if (obj == null)
                return;

            var me = obj as IListBoxItemData;
            if (!me.IsSelected)
            {
                me.IsSelected = true;
            }
            //所有被選取的item
            List<MaterialModel> items = GetDTOData();

            if (items == null)
                return;

            Messenger.Default.Send(items, MessageTokenType.AddMaterial);
        }

        /// <summary>
        /// A drag starts only when neither Ctrl nor Shift is held, so modifier clicks stay
        /// selection gestures; the selected list goes out under the audio mouse-move token.
        /// </summary>
        public override void DoMouseMove(object obj)
        {
            if (obj == null)
                return;

            var modifiers = Keyboard.Modifiers;
            var isDoCTRLSelect = (modifiers & ModifierKeys.Control) != 0;
            var isDoShiftSelect = (modifiers & ModifierKeys.Shift) != 0;
            if (!isDoCTRLSelect && !isDoShiftSelect)
            {
                //所有被選取的item
                List<MaterialModel> items = GetDTOData();

                if (items == null)
                    return;

                Messenger.Default.Send(items, MaterialTokenType.Audio_Token_MouseMove);
            }
        }

        public override void DoCmdPreviewMouseLeftButtonDown(object obj)
        {
            var me = obj as IListBoxItemData;
            if (me == null)
                return;

            // Import entries are never selected; pressing one clears its selection state and
            // starts `DoImport` instead.
            if (me.IsImport)
            {
                me.IsSelected = false;
                me.LastTimeSelectionStatus = false;

                this.DoImport(me);
                return;
            }

            var modifiers = Keyboard.Modifiers;
            var isDoShiftSelect = (modifiers & ModifierKeys.Shift) != 0;
            var isDoCTRLSelect = (modifiers & ModifierKeys.Control) != 0;
            if (isDoShiftSelect)//shift
            {
                //紀錄前次點選位置
                IOrderedEnumerable<IListBoxItemData> hisData = ItemsInfo.Where(t => t.IsLastClickItem == true).OrderBy(t => t.LastClickTime);
                // With no last-clicked item, the anchor defaults to index 0, so a Shift-click
                // selects from the top of the list.
                int oldIndex = 0;
                if (hisData != null && hisData.Count() > 0)
                {
                    // Among items flagged as last clicked, the one with the latest `LastClickTime`
                    // is the anchor.
                    var p = hisData.LastOrDefault();
                    oldIndex = ItemsInfo.IndexOf(p);
                }
                //現在點選位置
                int newIndex = ItemsInfo.IndexOf(me);
                //產生正確選取list
                int startIndex = oldIndex;
                int endIndex = newIndex;
                // Ordering the two ends lets the range work in either direction, e.g. anchor 5 and
                // click 2 give start 2 and end 5, selecting items 2 to 5 and deselecting the rest.
                if (oldIndex > newIndex)
                {
                    startIndex = newIndex;
                    endIndex = oldIndex;
                }

                for (int i = 0; i < ItemsInfo.Count; i++)
                {
                    var p = ItemsInfo[i];
                    // Import entries keep their state and are never added to the range.
                    if (!p.IsImport)
                    {
                        if (i >= startIndex && i <= endIndex)
                        {
                            if (!p.IsSelected)
                            {
                                p.IsSelected = true;
                            }
                            p.LastTimeSelectionStatus = true;
                        }
                        else
                        {
                            if (p.IsSelected)
                            {
                                p.IsSelected = false;
                            }
                            p.LastTimeSelectionStatus = false;
                        }
                    }
                }

                // This branch leaves `IsLastClickItem` untouched, so the same anchor serves
                // repeated Shift-clicks.
                me.IsSelected = true;
                return;
            }
            else if (isDoCTRLSelect)//ctrl
            {
                // Ctrl toggles the item and marks it as last clicked, making it an anchor
                // candidate for a later Shift-click.
                me.IsSelected = !me.IsSelected;
                me.LastTimeSelectionStatus = me.IsSelected;
                me.IsLastClickItem = true;
                return;
            }
            // A plain click goes to the base handling first, then to the optional callback.
            base.DoCmdPreviewMouseLeftButtonDown(obj);

            if (ListBoxItemSelected != null)
                ListBoxItemSelected(obj);
        }
    }
}
