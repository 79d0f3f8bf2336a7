/*
 * A view model for the elements material list, built on TreeListBoxVM with the Elements category
 * and resource type, with the import button hidden. It listens for timeline selection changes to
 * track whether a clip is selected. After the base mouse-move and add handling, it broadcasts the
 * current DTO data on element-specific Messenger tokens, and sends nothing when that data is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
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
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model;
using MovieMaker.Models.Model.ResourceUpdateModels;
using MovieMaker.Models.OperationFlow;
using MovieMaker.UICommon.Dialog;
using GalaSoft.MvvmLight.Messaging;
using EnumType = MovieMaker.Models.Model.EnumType;

namespace MovieMaker.MaterialModule.ViewModels
{
    public class ElementsMaterialVM : TreeListBoxVM
    {
        public ElementsMaterialVM(ILog in_logger, IUserOperateData in_userOperateData, IDialogService in_dialogService, IGAService gAService,
            IAutoTaskJobService taskJobService)
            : base(MaterialCategoryType.Elements, ResourceTypes.Elements, in_logger, in_userOperateData, in_dialogService, gAService, taskJobService)
        {
            ImportButtonVisibility = Visibility.Collapsed;
            SearchToolTipKey = "MaterialModule_Search_Elements";

            // The flag is true only when a message arrives and the first selected item carries
            // AddClipContent; an empty list makes FirstOrDefault return null, so the flag is
            // false.
            Messenger.Default.Register<Tuple<List<ITimeLineItem>, double>>(this, UICommon.EnumType.TimeLineTokenType.SelectedChanged, 
                (t) => { IsTimeLineSelected = t != null && t.Item1.FirstOrDefault()?.ContentData is AddClipContent; });
        }
        
        public override void DoMouseMove(object obj)
        {
            // The base handler runs first, so the element broadcast follows whatever shared
            // mouse-move work it does.
            base.DoMouseMove(obj);
            var dtos = GetDTOData();
            if (dtos == null)
            {
                return;
            }
            Messenger.Default.Send(dtos, MaterialTokenType.Elements_Token_MouseMove);
        }

        public override void DoCmdAdd(object obj)
        {
            // The add broadcast goes out after the base add work, and only when GetDTOData returns
            // non-null data.
            base.DoCmdAdd(obj);
            var dtos = GetDTOData();
            if (dtos == null)
            {
                return;
            }
            Messenger.Default.Send(dtos, EnumType.MessageTokenType.MeterialElementsCmdAdd);
        }
    }
}
