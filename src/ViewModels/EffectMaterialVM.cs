/*
 * Visual effects category of the material list. Both overrides run the base behavior first, then
 * broadcast the `GetDTOData` list through the default `Messenger` under effect-specific tokens.
 * Dragging uses the visual-effect mouse-move token and adding uses `AddVisualEffectMaterial`. A
 * null list stops the broadcast.
 */
using System.Collections.Generic;
using MovieMaker.AutoTaskService.Interfaces;
using MovieMaker.Bll.Interfaces;
using MovieMaker.Config;
using MovieMaker.GAService.ITF;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.Model;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.Models.Model.ResourceUpdateModels;
using MovieMaker.Models.OperationFlow;
using MovieMaker.UICommon.Dialog;
using MovieMaker.MaterialModule.Models;
using MovieMaker.MaterialModule.ViewModels;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using MaterialModel = MovieMaker.Models.MaterialModel;

namespace MovieMaker.MaterialModule.ViewModels
{
    public class EffectMaterialVM : TreeListBoxVM
    {
        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="in_logger">日誌</param>
        /// <param name="in_userOperateData">RU流程</param>
        /// <param name="in_dialogService">dlg服務</param>
        /// <param name="gAService">GA工具</param>
        /// <param name="taskJobService">任務服務</param>
        public EffectMaterialVM(ILog in_logger, IUserOperateData in_userOperateData, IDialogService in_dialogService,IGAService gAService, IAutoTaskJobService taskJobService)
            : base(MaterialCategoryType.Effects, ResourceTypes.Effect, in_logger, in_userOperateData, in_dialogService, gAService, taskJobService)
        {
            // The import button is hidden for effects, and searches use the effects tooltip key.
            this.ImportButtonVisibility = Visibility.Collapsed;
            this.SearchToolTipKey = "MaterialModule_Search_Effects";
        }

        /// <summary>
        /// Whatever the base drag handling does, the selected list is also sent for the view's drag
        /// handling; a null list sends nothing.
        /// </summary>
        public override void DoMouseMove(object obj)
        {
            base.DoMouseMove(obj);

            //所有被選取的item
            List<MaterialModel> items = GetDTOData();

            if (items == null)
                return;

            Messenger.Default.Send(items, MaterialTokenType.VisualEffect_Token_MouseMove);
        }

        /// <summary>
        /// The base add runs first, then the same selected list is sent under the visual-effect add
        /// token, so listeners of both messages may receive it.
        /// </summary>
        public override void DoCmdAdd(object obj)
        {
            base.DoCmdAdd(obj);

            //所有被選取的item
            List<MaterialModel> items = GetDTOData();

            if (items == null)
                return;

            // broadcast
            Messenger.Default.Send(items, MessageTokenType.AddVisualEffectMaterial);
        }
    }
}
