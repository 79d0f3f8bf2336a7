using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FFMpegCore;
using Microsoft.Win32;
using MovieMaker.Bll.Services;
using MovieMaker.Common.Utls;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.Model;

namespace MovieMaker.UICommon
{
    /// <summary>
    /// The open-file dialogs of the media library, and the model of an imported file, probed
    /// with ffprobe.
    /// </summary>
    public class FileOpration : IFileOpration
    {
        /// <summary>
        /// The frame rate given to audio and pictures, and the length of a picture on the timeline.
        /// </summary>
        public const double StillFps = 25;
        public const double StillDuration = 5;

        private readonly ILog _logger;
        private List<string> _errorFormatFiles = new List<string>();

        public FileOpration(ILog logger)
        {
            _logger = logger;
        }

        public List<string> GetFiles(bool multiSelect)
        {
            return Pick(multiSelect, MediaFiles.VideoExtensions.Concat(MediaFiles.AudioExtensions).Concat(MediaFiles.PictureExtensions));
        }

        public List<string> GetFilesWithoutAudio(bool multiSelect)
        {
            return Pick(multiSelect, MediaFiles.VideoExtensions.Concat(MediaFiles.PictureExtensions));
        }

        /// <summary>
        /// The files of the last pick that were left out for their format; read once.
        /// </summary>
        public List<string> GetErrorFormatFiles()
        {
            var files = _errorFormatFiles;
            _errorFormatFiles = new List<string>();
            return files;
        }

        private List<string> Pick(bool multiSelect, IEnumerable<string> extensions)
        {
            var allowed = extensions.ToList();
            string patterns = string.Join(";", allowed.Select(e => "*" + e));
            var dialog = new OpenFileDialog
            {
                Multiselect = multiSelect,
                Filter = $"Media files ({patterns})|{patterns}|All files (*.*)|*.*",
            };
            if (dialog.ShowDialog() != true)
            {
                return null;
            }
            _errorFormatFiles = dialog.FileNames.Where(f => !allowed.Contains(Path.GetExtension(f).ToLowerInvariant())).ToList();
            return dialog.FileNames.Except(_errorFormatFiles).ToList();
        }

        public MaterialModel GetModelByFileImport(string file, ThumbManager thumb, int index)
        {
            string category = MediaFiles.GetCategory(file);
            if (category == null || !File.Exists(file))
            {
                return null;
            }

            var model = new MaterialModel
            {
                DisplayName = Path.GetFileName(file),
                SourceFileAddress = file,
                FileSize = new FileInfo(file).Length,
                Category = category,
                Duration = StillDuration,
                Fps = StillFps,
                NotFoundThumImage = Path.Combine(PathUtils.AppPath, "images/defult/not_found.png"),
            };
            try
            {
                IMediaAnalysis analysis = FFProbe.Analyse(file);
                if (category != MediaType.Pictures)
                {
                    model.Duration = analysis.Duration.TotalSeconds;
                }
                if (category == MediaType.Videos)
                {
                    model._Type = MaterialType.VIDEO;
                    model.Fps = analysis.PrimaryVideoStream.FrameRate;
                }
                if (analysis.PrimaryVideoStream != null)
                {
                    model.Width = analysis.PrimaryVideoStream.Width;
                    model.Height = analysis.PrimaryVideoStream.Height;
                }
            }
            catch (Exception ex)
            {
                _logger?.Log(LogType.Error, "Probe of " + file + " failed", ex);
                return null;
            }
            model.FpsLength = TimeSpan.FromSeconds(model.Duration).ToString(@"hh\:mm\:ss");
            model.ThumImagePath = thumb.GetThumb(file, TimeSpan.FromSeconds(model.Duration));
            return model;
        }
    }
}
