/*
 * A view model for the filter material list, built on TreeListBoxVM with the Filter category and
 * resource type. Two handlers share the SelectedChanged token but take different payload types, so
 * each timeline model updates the same IsTimeLineSelected flag. Two commands publish the selected
 * DTOs for apply-to-all or apply-to-selected, and each also records an analytics event. A list of
 * ClientCategoryFile objects published on CategoryFileReload is passed to ReloadElems. The
 * mouse-move and add overrides mirror the elements view model but use the effect tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MovieMaker.AutoTaskService.Interfaces;
using MovieMaker.GAService.ITF;
using MovieMaker.GAService.Models;
using MovieMaker.GAService.Models.Material;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory.ITF;
using MovieMaker.MaterialModule.Models;
using MovieMaker.Models;
using MovieMaker.Models.Base;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.Interfaces.ProfessionalTrack;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model;
using MovieMaker.Models.Model.ProfessionalTrack.Enum;
using MovieMaker.Models.Model.ResourceUpdateModels;
using MovieMaker.Models.OperationFlow;
using MovieMaker.UICommon.Dialog;
using GalaSoft.MvvmLight.Messaging;
using EnumType = MovieMaker.Models.Model.EnumType;

namespace MovieMaker.MaterialModule.ViewModels
{
    public class FilterMaterialVM : TreeListBoxVM
    {
        public ICommand CmdApplyAll { get; private set; }
        public ICommand CmdApplySelected { get; private set; }

        public FilterMaterialVM(ILog in_logger, IUserOperateData in_userOperateData, IDialogService in_dialogService,IGAService gAService,
            IAutoTaskJobService taskJobService)
            : base(MaterialCategoryType.Filter, ResourceTypes.Filter, in_logger, in_userOperateData, in_dialogService, gAService, taskJobService)
        {
            ImportButtonVisibility = Visibility.Collapsed;
            SearchToolTipKey = "MaterialModule_Search_Filters";
            
            // Unlike the elements list, any AddClipContent item in the selection counts, not just
            // the first one.
            Messenger.Default.Register<Tuple<List<ITimeLineItem>, double>>(this, UICommon.EnumType.TimeLineTokenType.SelectedChanged, 
                (t) => { IsTimeLineSelected = t != null && t.Item1.Any(item => item.ContentData is AddClipContent); });
            

            // For track-item selections, only video or image clips count. A selection of other
            // item types leaves the flag false.
            Messenger.Default.Register<IList<ITrackItem>>(this, UICommon.EnumType.TimeLineTokenType.SelectedChanged,
                selectedTrackItems => {
                    IsTimeLineSelected = selectedTrackItems != null && selectedTrackItems.Any(s =>
                        s.TrackItemType == TrackItemType.VideoClip || s.TrackItemType == TrackItemType.ImageClip);
                });

            Messenger.Default.Register<List<ClientCategoryFile>>(this, EnumType.MessageTokenType.CategoryFileReload, ReloadElems);
            // CanExecute needs data, and every DTO must be downloaded. All returns true on an
            // empty list, so an empty non-null list still enables the command.
            CmdApplyAll = new CommandBase(DoApplyAll, o=>
            {
                var dtos = GetDTOData();
                return dtos != null && dtos.All(t => t.IsDownload);
            });
            // Same rule as apply-all, plus a qualifying timeline clip must be selected. With no
            // clip selected, the button stays disabled even for downloaded filters.
            CmdApplySelected = new CommandBase(DoApplySelected, o =>
            {
                var dtos = GetDTOData();
                return dtos != null && dtos.All(t => t.IsDownload) && IsTimeLineSelected;
            });
            SupportApplyToAll = true;
        }

        /// <summary>
        /// Publishes the DTOs to every clip's listener and then logs the GA event. A null DTO
        /// result exits before either step, so nothing is logged.
        /// </summary>
        public void DoApplyAll(object parameter)
        {
            var dtos = GetDTOData();
            if (dtos == null)
            {
                return;
            }
            Messenger.Default.Send(dtos, EnumType.MessageTokenType.FiltersApplyToAll);
            _gAService.RecordBehavior(new FiltersApplyToAllGaModel());
        }

        /// <summary>
        /// Same order as DoApplyAll: send FiltersApplyToSelected first, then record the
        /// selected-clips analytics event.
        /// </summary>
        public void DoApplySelected(object parameter)
        {
            var dtos = GetDTOData();
            if (dtos == null)
            {
                return;
            }
            Messenger.Default.Send(dtos, EnumType.MessageTokenType.FiltersApplyToSelected);
            _gAService.RecordBehavior(new FiltersApplyToSelectedClipsGaModel());
            
        }

        public override void DoMouseMove(object obj)
        {
            base.DoMouseMove(obj);
            var dtos = GetDTOData();
            if (dtos == null)
            {
                return;
            }
            // Filters use the effect mouse-move token rather than a filter-specific one.
            Messenger.Default.Send(dtos, MaterialTokenType.Effect_Token_MouseMove);
            
        }

        public override void DoCmdAdd(object obj)
        {
            base.DoCmdAdd(obj);
            var dtos = GetDTOData();
            if (dtos == null)
            {
                return;
            }
            // The add broadcast uses the effect add token, and only after base add handling and a
            // non-null DTO check.
            Messenger.Default.Send(dtos, EnumType.MessageTokenType.MeterialEffectCmdAdd);
        }
    }
}
