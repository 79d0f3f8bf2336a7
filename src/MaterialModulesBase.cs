/*
 * Shared view-model base for one kind of material library (voice, music, image, video and so on,
 * set by resourceType) that drives downloads, progress and thumbnails for the items in ItemsInfo.
 * The constructor hooks ItemsInfo changes, registers DownLoadProgressUpdate with ApiClient for its
 * resource type, and subscribes to the project-created and project-opened messages, both of which
 * end in ClearSearch. Download requests all go through Download to ApiClient, and progress events
 * come back matched by material ID and are copied onto each matching proxy. Thumbnails are loaded
 * by LoadThumbImage, which reuses a per-ID ImageSource cache before reading from disk. GetDTOData
 * hands out the selected materials whose files still exist, in selection order.
 */
using GalaSoft.MvvmLight.Messaging;
using MovieMaker.Bll.Interfaces;
using MovieMaker.Common.Utls;
using MovieMaker.GAService.ITF;
using MovieMaker.GAService.Models;
using MovieMaker.GAService.Models.App;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.CustomerListBoxModel;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.Model;
using MovieMaker.Models.Model.RatioModel;
using MovieMaker.Models.Model.ResourceUpdateModels;
using MovieMaker.Translation;
using MovieMaker.UICommon.Dialog;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using EnumType = MovieMaker.Models.Model.EnumType;

namespace MovieMaker.MaterialModule
{
    public abstract class MaterialModulesBase : MaterialListBoxViewModelBase
    {
        protected ResourceTypes resourceType;     // 素材类型，语音、音乐、图片、视频等等
        /// <summary>
        /// Keyed by material ID; LoadThumbImage reads it before touching disk, and
        /// ConvertImageSource fills it only when resourceType is not Image.
        /// </summary>
        private ConcurrentDictionary<string, ImageSource> _dicImageSourceCache;
        public IMaterialLoader loader;

        #region 构造函数---------------
        public MaterialModulesBase(ResourceTypes resourceType, ILog in_logger, IUserOperateData in_userOperateData, IDialogService in_dialogService, IGAService gAService)
            : base(in_logger, in_userOperateData, in_dialogService, gAService)
        {
            this.resourceType = resourceType;       // 给变量赋值

            _dicImageSourceCache = new ConcurrentDictionary<string, ImageSource>();

            // 添加事件
            this.ItemsInfo.CollectionChanged += OnEventCollectionChanged;

            // 设置素材库下载进度的监听事件
            ApiClient.SetDownLoadProgressUp(resourceType, DownLoadProgressUpdate);

            //events
            Messenger.Default.Register<AspectRatioModel>(this, EnumType.MessageTokenType.Project_New_Success_Token, CreateProject);
            // Both handlers only call ClearSearch, so a new or reopened project starts with no
            // search filter applied.
            Messenger.Default.Register<Tuple<string, bool>>(this, EnumType.MessageTokenType.Project_Open_Success_Token, OpenProject);
        }
        #endregion ---------------------

        #region 公有函数-----------

        public void ReloadElems(IEnumerable<ClientCategoryFile> datas)
        {
        }

        /// <summary>
        /// Records the click with the analytics service and the user-operation log, then opens a
        /// browser at the "utb_url" setting from the exe config.
        /// </summary>
        public override void DoYoutubeDownload(object obj)
        {
            _gAService?.RecordBehavior(new DownloadYouTubeClick());
            m_userOperateData.GeneralOperate("Download YouTube", "Download YouTube Clicked.", false);

            string url = string.Empty;
            // for youtube item, open the specify page at youtube download page
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (config != null
                && config.AppSettings.Settings.AllKeys.Contains("utb_url"))
            {
                url = config.AppSettings.Settings["utb_url"].Value;
                // Only a Japanese UI (alias "ja") gets the URL passed through
                // ConvertToUrlLanguage; every other language uses the configured value unchanged.
                url = Application.Current.GetCurrentLanguage()?.Alias == "ja" ? Application.Current.ConvertToUrlLanguage(url) : url;
            }

            // Covers both a missing "utb_url" key and an empty value; either way an error is
            // logged and no browser opens.
            if (string.IsNullOrEmpty(url))
            {
                m_logger.Log(LogType.Error, "YouTube download url is empty");
                return;
            }

            url = _gAService.ConvertToUrl(url, "downloadyoutubevideo");
            SystemWebBrowserUtil.Open(url);
        }

        public override void DoDownloadAll(object obj)
        {
            // Items already downloaded or still downloading are left out, so finished or in-flight
            // materials are not requested again.
            List<MaterialModelProxy> modelProxys = ItemsInfo.Where(it => !it.IsDownload && !it.IsDownloading)
                                                                .Select(it => it as MaterialModelProxy).ToList();
            // With nothing left to fetch, ApiClient is not called at all.
            if (modelProxys.Any())
            {
                Download(modelProxys);
            }
        }

        /// <summary>
        /// Callback registered with ApiClient in the constructor; events for another resource type
        /// are ignored.
        /// </summary>
        public virtual void DownLoadProgressUpdate(DownloadEventHandleModel model)
        {
            if (model.ResourceType != resourceType) { return; }
            if (resourceType == ResourceTypes.Music)
            {
                Console.WriteLine($"model.ProgressValue={model.ProgressValue}");
            }

            // Matching by ID means every list entry for the same material gets the update, not
            // just the first.
            var modelProxys = ItemsInfo.Where(s => s.ID == model.MaterialModel.ID).ToList();
            if (modelProxys == null || modelProxys.Count <= 0) { return; }
            // Each match gets the download flags and progress plus the file path and play, edit,
            // full-screen and text-video URLs from the event, so the item can be used once the
            // flags show it is downloaded.
            modelProxys.ForEach(data =>
            {
                (data as MaterialModelProxy).IsDownload = model.MaterialModel.IsDownload;
                (data as MaterialModelProxy).IsDownloading = model.IsDownloading;
                (data as MaterialModelProxy).DnldProgress = model.ProgressValue;
                MaterialModelProxy target = (data as MaterialModelProxy);
                target.RealData.SourceFileAddress = model.MaterialModel.SourceFileAddress;
                target.RealData.FullScreenUrl = model.MaterialModel.FullScreenUrl;
                target.RealData.PlayUrl = model.MaterialModel.PlayUrl;
                target.RealData.EditUrl = model.MaterialModel.EditUrl;
                target.RealData.TextVideoPath = model.MaterialModel.TextVideoPath;
            });
        }

        /// <summary>
        /// A double-click follows the same path as the download command.
        /// </summary>
        public override void DoDoubleClickDnld(object obj)
        {
            DoDownload(obj);
        }

        /// <summary>
        /// Does nothing unless the argument is a MaterialModelProxy with a non-empty
        /// MaterialDownLoadUrl, so items with no download link are never sent to ApiClient.
        /// </summary>
        public override void DoDownload(object obj)
        {
            if (obj == null || !(obj is MaterialModelProxy))
            {
                return;
            }

            MaterialModelProxy selectedItem = obj as MaterialModelProxy;
            if (!string.IsNullOrEmpty(selectedItem?.RealData?.MaterialDownLoadUrl))
            {
                Download(new List<MaterialModelProxy>() { selectedItem });
            }
        }

        public void Download(List<MaterialModelProxy> modelProxies)
        {
            // Progress for these items comes back through DownLoadProgressUpdate for the same
            // resourceType.
            ApiClient.Download(resourceType, modelProxies);
        }

        /// <summary>
        /// Counts change only if the proxy was actually in ItemsInfo; removing an absent item
        /// leaves them untouched. Example: deleting an item of category "Pop" takes all.Count from
        /// 10 to 9 and the Pop category count from 4 to 3.
        /// </summary>
        protected void DeleteMaterialModelProxy(MaterialModelProxy modelProxy, ICategory all)
        {
            if (modelProxy == null) { return; }
            if (this.ItemsInfo.Remove(modelProxy))
            {
                if (all != null)
                {
                    all.Count -= 1;
                }

                // The category name is compared ignoring case; if none matches, a warning is
                // logged after the total in all has already been reduced.
                ICategory targetCategory = Categories.FirstOrDefault(a => a.CategoryName.Equals(modelProxy.CategoryName, StringComparison.OrdinalIgnoreCase));
                if (targetCategory == null)
                {
                    m_logger.Log(LogType.Warn, "DeleteMaterialModelProxy, Category not found：" + modelProxy.CategoryName);
                    return;
                }

                targetCategory.Count -= 1;
            }
        }

        /// <summary>
        /// 获取选中的素材数据
        /// </summary>
        /// <returns></returns>
        protected virtual List<MaterialModel> GetDTOData()
        {
            //遍历，检查文件是否存在！
            foreach (IListBoxItemData data in ItemsInfo)
            {
                // Only selected items are rechecked on disk; one whose source file has gone is
                // flagged IsNotFound and deselected.
                if (data.IsSelected)
                {
                    data.IsNotFound = !(System.IO.File.Exists((data as MaterialModelProxy).RealData.SourceFileAddress));
                    if (data.IsNotFound)
                    {
                        data.IsSelected = false;
                    }
                }
            }

            // Sorting by SelectedTime returns materials in the order the user picked them.
            var selectData = ItemsInfo.Where(t => t.IsSelected && !t.IsNotFound).OrderBy(t => t.SelectedTime).Select(t => (t as MaterialModelProxy).RealData);
            if (selectData.Count() <= 0)
            {
                // Returns null rather than an empty list when nothing selected is left, so callers
                // have to check for null.
                return null;
            }
            return selectData.ToList();
        }
        #endregion ---------------------

        #region 私有函数----------------

        /// <summary>
        /// Items in the "None" category are skipped; otherwise a cached ImageSource is reused, and
        /// on a miss the image is loaded from disk.
        /// </summary>
        protected void LoadThumbImage(IList materials)
        {
            foreach (MaterialModelProxy material in materials)
            {
                if (material.CategoryName == "None")
                {
                    continue;
                }

                if (_dicImageSourceCache.TryGetValue(material.ID, out ImageSource imgSource))
                {
                    material.ImgSource = imgSource;
                }
                else
                {
                    ConvertImageSource(material);
                }
            }
        }

        /// <summary>
        /// Only video materials get a derived thumbnail path, built from NotFoundThumImage when the
        /// source is missing and from ImgPath otherwise; other types use ImgPath directly. If the
        /// resulting file does not exist, nothing is assigned.
        /// </summary>
        private void ConvertImageSource(MaterialModelProxy material)
        {
            if (String.IsNullOrEmpty(material.ImgPath))
            {
                return;
            }

            string filePath = material.ImgPath;

            try
            {
                string originalFileName = filePath;
                if (material.RealData._Type == MaterialType.VIDEO)
                {
                    if (material.RealData.IsNotFound)
                    {
                        originalFileName = material.RealData.NotFoundThumImage;
                    }
                    originalFileName = ImageSourceUtil.GetThumbImageOfMaterialView(originalFileName, material.ID);
                }

                if (System.IO.File.Exists(originalFileName))
                {
                    material.ThumbImage = originalFileName;
                    filePath = originalFileName;
                    ImageSource imgSource = ImageSourceUtil.GetImageSource(filePath);
                    // Image libraries never store thumbnails in the cache, so they are read from
                    // disk on each load.
                    if (resourceType != ResourceTypes.Image)
                    {
                        _dicImageSourceCache[material.ID] = imgSource;
                    }
                    material.ImgSource = imgSource;
                }
            }
            catch (Exception ex)
            {
                // The error is written to the console and swallowed, so one bad file does not stop
                // LoadThumbImage from handling the rest of the list.
                Console.WriteLine($"load image source [get thumb image]: {ex.Message} -- file : {material.ImgPath}");
                return;
            }
        }

        private void CreateProject(AspectRatioModel ratioModel)
        {
            ClearSearch();
        }

        private void OpenProject(Tuple<string, bool> tuple)
        {
            ClearSearch();
        }

        private void OnEventCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add actions in an Image library load thumbnails here; other resource types do
            // not load them on collection changes.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null && e.NewItems.Count > 0 && resourceType == ResourceTypes.Image)
            {
                LoadThumbImage(e.NewItems);
            }
        }

        #endregion ---------------------
    }
}
