/*
 * Backs the text material panel by passing the title category and resource type to the shared
 * tree-list base, hiding import and tracking whether the timeline selection can take a title.
 * Mouse moves and add commands run the base handling, then broadcast the current DTO on text or
 * title tokens for other modules to preview or apply. When GetDTOData returns null, nothing is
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
	using static MovieMaker.MaterialModule.Resources.Culture.Language;
	using MovieMaker.AutoTaskService.Interfaces;
	using MovieMaker.UICommon.EnumType;

	/// <summary>
	/// 文字素材MVVM类
	/// </summary>
	public class TextMaterialVM : TreeListBoxVM
	{
		#region 属性            

		#endregion

		#region 方法
		public TextMaterialVM(ILog logger, IUserOperateData userOperateData, IDialogService dialogService, IGAService gAService, IAutoTaskJobService taskJobService) :
			base(MaterialCategoryType.title, ResourceTypes.Title, logger, userOperateData, dialogService, gAService, taskJobService)
		{
			ImportButtonVisibility = Visibility.Collapsed;
			SearchToolTipKey = "MaterialModule_Search_Text";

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
			Messenger.Default.Send(dto, MaterialTokenType.Text_Token_MouseMove);
		}

		public override void DoCmdAdd(object obj)
		{
			base.DoCmdAdd(obj);
			var dto = GetDTOData();
			if (dto == null)
				return;

			// Applying a text item is sent as TitleApply, matching the Title resource type given
			// to the base.
			Messenger.Default.Send(dto, MessageTokenType.TitleApply);
		}

		#endregion
	}
}
