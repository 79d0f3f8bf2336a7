/*
 * Backs the transition material panel and adds commands to apply the current transition DTO to
 * every clip or only to the selected clips, each followed by a GA behavior record. Both commands
 * are enabled only when every DTO entry is downloaded. The selected-clips command also needs
 * IsTimeLineSelected, which two timeline listeners keep up to date. Mouse moves and single adds
 * broadcast the DTO on transition tokens after the base handling runs.
 */
using System;
using System.Windows.Input;
using MovieMaker.Models.Base;
using MovieMaker.Models.Model.ResourceUpdateModels;
using MovieMaker.Models.OperationFlow;

namespace MovieMaker.MaterialModule.ViewModels
{
    using MovieMaker.Infrastructure.Interfaces;
    using MovieMaker.LogFactory.ITF;
    using MovieMaker.Models;
    using MovieMaker.Models.Interfaces;
    using MovieMaker.Models.Model.EnumType;
    using MovieMaker.UICommon.Dialog;
    using GAModels = GAService.Models.Material;
    using MovieMaker.GAService.ITF;
    using MovieMaker.MaterialModule.Models;
    using GalaSoft.MvvmLight.Messaging;
    using MovieMaker.Models.JsonModels;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using MovieMaker.AutoTaskService.Interfaces;
    using static MovieMaker.MaterialModule.Resources.Culture.Language;
    using MovieMaker.Models.Model.ProfessionalTrack.Enum;
    using MovieMaker.UICommon.EnumType;
    using MovieMaker.Models.Interfaces.ProfessionalTrack;

    /// <summary>
    /// 视频转场MVVM类
    /// </summary>
    public class TransitionMaterialVM : TreeListBoxVM
    {
        #region 属性            
        public ICommand CmdApplyAll { get; private set; }

        public ICommand CmdApplySelected { get; private set; }
        #endregion

        #region 方法
        public TransitionMaterialVM(ILog logger, IUserOperateData userOperateData, IDialogService dialogService, IGAService gAService, IAutoTaskJobService taskJobService) :
            base(MaterialCategoryType.transitions, ResourceTypes.Transition, logger, userOperateData, dialogService, gAService, taskJobService)
        {
            ImportButtonVisibility = Visibility.Collapsed;
            SearchToolTipKey = "MaterialModule_Search_Transitions";

            // When a resource category list is reread, ReloadElems rebuilds the elements.
            Messenger.Default.Register<List<ClientCategoryFile>>(this, MessageTokenType.ResourceCategoryRereaded, ReloadElems);

            // Apply-to-all is enabled only when GetDTOData returns a collection whose entries all
            // have IsDownload set. For example, a single entry that is not downloaded disables it.
            this.CmdApplyAll = new CommandBase(DoApplyAll, (o) =>
            {
                var dto = GetDTOData();
                return (dto == null) ? false :
                    dto.All(t => t.IsDownload);
            });

            // Apply-to-selected adds the timeline-selection condition on top of the same download
            // check.
            this.CmdApplySelected = new CommandBase(DoApplySelected, (o) =>
            {
                var dto = GetDTOData();
                if (dto != null && dto.All(t => t.IsDownload))
                {
                    return IsTimeLineSelected;
                }
                return false;
            });

            Messenger.Default.Register<Tuple<List<ITimeLineItem>, double>>(this, TimeLineTokenType.TimeLineControl, (t) =>
            {
                // A missing or empty selection clears the flag. Otherwise the flag is set when any
                // item's runtime type is named exactly MediaItem.
                if (t == null || t.Item1 == null || t.Item1.Count <= 0)
                {
                    this.IsTimeLineSelected = false;
                    return;
                }
                this.IsTimeLineSelected = t.Item1.Any(i => i.GetType().Name == "MediaItem");
            });

            // This uses the same token as above but a different message type, and MvvmLight
            // delivers by type, so whichever selection message arrives last decides
            // IsTimeLineSelected. Because && binds tighter than ||, title items count only when
            // IsTitleCerdits is true, while video and transition items always count.
            Messenger.Default.Register<IList<ITrackItem>>(this, TimeLineTokenType.TimeLineControl, selectedTrackItems =>
            {
                IsTimeLineSelected = selectedTrackItems != null && selectedTrackItems.Any(s => s.TrackItemType == TrackItemType.VideoTrackItem || s.TrackItemType == TrackItemType.TransitionTrackItem || s.TrackItemType == TrackItemType.TitleTrackItem && s.IsTitleCerdits);
            });
            SupportApplyToAll = true;
        }

        public void DoApplyAll(object parameter)
        {
            var dto = GetDTOData();
            if (dto == null)
                return;

            // The broadcast goes out before the GA event is recorded, and a null DTO skips both.
            Messenger.Default.Send(dto, MessageTokenType.TransitionApplyAll);
            this._gAService.RecordBehavior(new GAModels.TransitionsApplyToAllGaModel());
        }

        public void DoApplySelected(object parameter)
        {
            var dto = GetDTOData();
            if (dto == null)
                return;

            Messenger.Default.Send(dto, MessageTokenType.TransitionApplySelected);
            this._gAService.RecordBehavior(new GAModels.TransitionsApplyToSelectedcClipsGaModel());
        }

        public override void DoMouseMove(object obj)
        {
            base.DoMouseMove(obj);
            var dto = GetDTOData();
            if (dto == null)
                return;

            Messenger.Default.Send(dto, MaterialTokenType.Transition_Token_MouseMove);
        }

        public override void DoCmdAdd(object obj)
        {
            base.DoCmdAdd(obj);
            var dto = GetDTOData();
            if (dto == null)
                return;

            // A single add goes out as TransitionApply, separate from the apply-all and
            // apply-selected tokens.
            Messenger.Default.Send(dto, MessageTokenType.TransitionApply);
        }

        #endregion
    }
}
