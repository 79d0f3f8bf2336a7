/*
 * Backs the motion material panel by passing the motion category and resource type to the shared
 * tree-list base, hiding the import button and tracking whether the timeline selection can take a
 * motion. Mouse moves and add commands first run the base handling, then broadcast the current DTO
 * on motion tokens for other modules to preview or apply. When GetDTOData returns null, nothing is
 * sent.
 */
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
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using MovieMaker.AutoTaskService.Interfaces;
	using static MovieMaker.MaterialModule.Resources.Culture.Language;
	using MovieMaker.UICommon.EnumType;

	/// <summary>
	/// 动图素材MVVM类
	/// </summary>
	public class MotionMaterialVM : TreeListBoxVM
	{
		#region 属性            

		#endregion

		#region 方法
		public MotionMaterialVM(ILog logger, IUserOperateData userOperateData, IDialogService dialogService, IGAService gAService, IAutoTaskJobService taskJobService) :
			base(MaterialCategoryType.medias, ResourceTypes.Photo, logger, userOperateData, dialogService, gAService, taskJobService)
		{
			ImportButtonVisibility = Visibility.Collapsed;
			SearchToolTipKey = "MaterialModule_Search_Motion";

			// Only the first selected timeline item is checked, and selection counts when its
			// ContentData is an AddClipContent. A null message clears the flag.
			Messenger.Default.Register<Tuple<List<ITimeLineItem>, double>>(this, TimeLineTokenType.TimeLineControl, (t) =>
			{
				IsTimeLineSelected = (t == null)
						? false
						: t.Item1.FirstOrDefault()?.ContentData is AddClipContent;
			});
		}

		public override void DoMouseMove(object obj)
		{
			base.DoMouseMove(obj);
			var dto = GetDTOData();
			if (dto == null)
				return;

			// The base handling of the move has already run before this broadcast.
			Messenger.Default.Send(dto, MaterialTokenType.Motion_Token_MouseMove);
		}

		public override void DoCmdAdd(object obj)
		{
			base.DoCmdAdd(obj);
			var dto = GetDTOData();
			if (dto == null)
				return;

			// Applying goes out on a message token, while the mouse-move preview uses a material
			// token.
			Messenger.Default.Send(dto, MessageTokenType.MotionApply);
		}

		#endregion
	}
}
