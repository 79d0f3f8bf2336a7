using System;
using System.Collections.Generic;
using System.Linq;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.Model.ResourceUpdateModels;
using MovieMaker.Models.OperationFlow;

namespace MovieMaker.Bll
{
    /// <summary>
    /// The material library behind ApiClient: the media library of the open project and the
    /// online resources. Requests are answered through the material event handler.
    /// </summary>
    public partial class MaterialService
    {
        /// <summary>
        /// The instance ApiClient talks to; the host sets it at start.
        /// </summary>
        public static MaterialService Current { get; set; }

        private readonly ILog _logger;
        private readonly Dictionary<ResourceTypes, Action<DownloadEventHandleModel>> _progressHandlers = new Dictionary<ResourceTypes, Action<DownloadEventHandleModel>>();

        /// <param name="libraryFile">The JSON file of the media library.</param>
        /// <param name="thumbFolder">Where online thumbnails are cached.</param>
        /// <param name="resourceFolder">Where downloaded resources are kept.</param>
        /// <param name="serverUrl">The resource server, e.g. http://127.0.0.1:5080/.</param>
        public MaterialService(ILog logger, string libraryFile, string thumbFolder, string resourceFolder, string serverUrl)
        {
            _logger = logger;
            _libraryFile = libraryFile;
            _thumbFolder = thumbFolder;
            _resourceFolder = resourceFolder;
            _serverUri = new Uri(serverUrl.EndsWith("/") ? serverUrl : serverUrl + "/");
            LoadLibrary();
        }

        /// <summary>
        /// The single receiver of every answer and event.
        /// </summary>
        public Action<MaterialEventEntity> MaterialEventHandler { get; set; }

        public void SetDownloadProgress(ResourceTypes resourceType, Action<DownloadEventHandleModel> progress)
        {
            lock (_progressHandlers)
            {
                _progressHandlers.TryGetValue(resourceType, out var handlers);
                _progressHandlers[resourceType] = handlers + progress;
            }
        }

        /// <summary>
        /// Raises an event of the editor (AddMaterial, ReduceMaterial, ClearSelect).
        /// </summary>
        public void RaiseMaterialEvent(MaterialEventType status, MaterialModel material)
        {
            MaterialEventHandler?.Invoke(new MaterialEventEntity { Status = status, Material = material });
        }

        public void LoadCategory(MaterialCategoryType type)
        {
            List<ICategory> categories = type == MaterialCategoryType.Media ? GetMediaCategories(_materials) : GetOnlineCategories(type, true);
            Raise(MaterialEventType.RefreshCategory, type, categories, null, null);
        }

        public void LoadCategoryItems(MaterialCategoryType type, string categoryName, string sortProperty, string sortDirection)
        {
            if (type == MaterialCategoryType.Media)
            {
                LoadMediaItems(categoryName, sortProperty, sortDirection);
            }
            else
            {
                LoadOnlineItems(type, categoryName);
            }
        }

        /// <summary>
        /// Matches display names, ignoring case, across the whole library or catalog; an empty
        /// text lists the current category again. The media library lists the matches of the
        /// current category and counts the matches of every category.
        /// </summary>
        public void Search(MaterialCategoryType type, string searchContent, string sortProperty, string sortDirection)
        {
            if (type == MaterialCategoryType.Media)
            {
                SearchMedia(searchContent, sortProperty, sortDirection);
            }
            else
            {
                SearchOnline(type, searchContent);
            }
        }

        private static bool Matches(MaterialModel material, string searchContent)
        {
            return (material.DisplayName ?? string.Empty).IndexOf(searchContent, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void Raise(MaterialEventType status, MaterialCategoryType type, List<ICategory> categories, string categoryName, List<MaterialModel> materials)
        {
            MaterialEventHandler?.Invoke(new MaterialEventEntity
            {
                Status = status,
                Type = type,
                Categories = categories,
                CategoryName = categoryName,
                Materials = materials,
            });
        }
    }
}
