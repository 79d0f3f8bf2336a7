/*
 * Plain data classes passed between the material library and its panels: online version info per
 * tab kind, the payload of material events, the project and import lists of a file filter, sort
 * settings, and the media-library category names. Several classes have no members.
 */
using System.Collections.Generic;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.OperationFlow;

namespace MovieMaker.Models
{
    /// <summary>
    /// The server's newest content version of one tab kind.
    /// </summary>
    public class OnlineMaterialType
    {
        public bool IsNew { get; set; }

        public MaterialType MaterialType { get; set; }

        public string Version { get; set; }
    }

    /// <summary>
    /// Payload of the material event callback.
    /// </summary>
    public class MaterialEventEntity
    {
        /// <summary>
        /// Status names the change being reported, from adding a material to refreshing a
        /// category's items.
        /// </summary>
        public MaterialEventType Status { get; set; }

        public MaterialModel Material { get; set; }

        public MaterialCategoryType Type { get; set; }

        public List<ICategory> Categories { get; set; }

        public string CategoryName { get; set; }

        public List<MaterialModel> Materials { get; set; }
    }
}

namespace MovieMaker.Models.Model
{
    public class FilterImportMaterialEntity
    {
        /// <summary>
        /// The lists are stored as given, not copied; the properties can't be reassigned, but the
        /// lists themselves stay changeable.
        /// </summary>
        public FilterImportMaterialEntity(List<MaterialModel> projectMaterials, List<MaterialModel> importMaterials)
        {
            ProjectMaterials = projectMaterials;
            ImportMaterials = importMaterials;
        }

        public List<MaterialModel> ProjectMaterials { get; }

        public List<MaterialModel> ImportMaterials { get; }
    }

    public class MaterialSortConfig
    {
        public string SortField { get; set; }

        public string SortWay { get; set; }
    }

    /// <summary>
    /// Category names of the media library.
    /// </summary>
    public static class MediaType
    {
        /// <summary>
        /// These strings are what MediaFiles.GetCategory returns and what ThumbManager compares
        /// against, so renaming one changes both sides at once.
        /// </summary>
        public const string Videos = "Videos";
        public const string Music = "Music";
        public const string Pictures = "Pictures";
    }
}

namespace MovieMaker.Models.Model.RatioModel
{
    public class AspectRatioModel
    {
    }
}

namespace MovieMaker.Models.Model.ResourceUpdateModels
{
    public class DownloadEventHandleModel
    {
        public ResourceTypes ResourceType { get; set; }

        public double ProgressValue { get; set; }

        public MaterialModel MaterialModel { get; set; }

        public bool IsDownloading { get; set; }
    }

    public class ClientCategoryFile
    {
    }
}

namespace MovieMaker.Models.JsonModels
{
    public class AddClipContent
    {
    }
}
