/*
 * Declares the contracts the view models depend on: recording user operations, choosing files to
 * import and turning one into a MaterialModel, driving the guide, and reporting analytics
 * behavior. Several classes here have no members, so only their types exist.
 */
using System.Collections.Generic;
using MovieMaker.Bll.Services;
using MovieMaker.Models;
using MovieMaker.Models.OperationFlow;

namespace MovieMaker.Infrastructure.Interfaces
{
    /// <summary>
    /// Records the user's operations.
    /// </summary>
    public interface IUserOperateData
    {
        void GeneralOperate(string operate, string description, bool flag);

        void SourceMateriaOperate(OperateCommand command, string name, string extension, string fileSize, string resolution, string length, string description, MaterialModel material);
    }

    /// <summary>
    /// The open-file dialogs and the model of an imported file.
    /// </summary>
    public interface IFileOpration
    {
        List<string> GetFilesWithoutAudio(bool multiSelect);

        List<string> GetFiles(bool multiSelect);

        List<string> GetErrorFormatFiles();

        /// <summary>
        /// Builds the MaterialModel of one chosen file, with the given ThumbManager available to
        /// make its thumbnail.
        /// </summary>
        MaterialModel GetModelByFileImport(string file, ThumbManager thumb, int index);
    }
}

namespace MovieMaker.GuideService.Interfaces
{
    public interface IGuideService
    {
        bool IsShowGuide();

        void SetCache(string key, object value);

        void Next();

        void Close();

        void ReStart();

        void CloseView();

        void Complete();
    }
}

namespace MovieMaker.GAService.ITF
{
    public interface IGAService
    {
        /// <summary>
        /// Takes any object, so instances of the member-less classes below can be passed here,
        /// where only their type tells one behavior from another.
        /// </summary>
        void RecordBehavior(object behavior);

        string ConvertToUrl(string url, string tag);
    }
}

namespace MovieMaker.GAService.Models.App
{
    public class DownloadYouTubeClick
    {
    }
}

namespace MovieMaker.GAService.Models.Material
{
    public class FiltersApplyToAllGaModel
    {
    }

    public class FiltersApplyToSelectedClipsGaModel
    {
    }

    public class TransitionsApplyToAllGaModel
    {
    }

    public class TransitionsApplyToSelectedcClipsGaModel
    {
    }
}

namespace MovieMaker.Bll.Interfaces
{
    public interface IMaterialLoader
    {
    }
}
