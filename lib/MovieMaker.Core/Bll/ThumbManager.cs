using System;
using System.IO;
using System.Linq;
using FFMpegCore;
using MovieMaker.Common.Utls;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models.Model;

namespace MovieMaker.Bll.Services
{
    /// <summary>
    /// Writes thumbnails of imported files into the cache: a frame of a video, a scaled copy of a
    /// picture, none for audio.
    /// </summary>
    public class ThumbManager
    {
        public const int ThumbWidth = 160;

        private readonly ILog _logger;
        private readonly string _cachePath;

        public ThumbManager(ILog logger, string cachePath)
        {
            _logger = logger;
            _cachePath = cachePath;
            Directory.CreateDirectory(cachePath);
        }

        /// <summary>
        /// The path of the file's thumbnail, or null when it has none or it can't be made.
        /// </summary>
        public string GetThumb(string file, TimeSpan duration)
        {
            string category = MediaFiles.GetCategory(file);
            if (category != MediaType.Videos && category != MediaType.Pictures)
            {
                return null;
            }

            string thumb = Path.Combine(_cachePath, MD5Utl.GetMD5String(file) + ".png");
            try
            {
                if (!File.Exists(thumb))
                {
                    if (category == MediaType.Videos)
                    {
                        // A height of 0 keeps the video's aspect ratio.
                        FFMpeg.Snapshot(file, thumb, new System.Drawing.Size(ThumbWidth, 0), TimeSpan.FromSeconds(Math.Min(1, duration.TotalSeconds / 2)));
                    }
                    else
                    {
                        // A height of -1 keeps the picture's aspect ratio.
                        FFMpegArguments.FromFileInput(file)
                            .OutputToFile(thumb, true, o => o.WithVideoFilters(f => f.Scale(ThumbWidth, -1)).WithFrameOutputCount(1))
                            .ProcessSynchronously();
                    }
                }
                return File.Exists(thumb) ? thumb : null;
            }
            catch (Exception ex)
            {
                _logger?.Log(LogType.Error, "Thumbnail of " + file + " failed", ex);
                return null;
            }
        }
    }

    /// <summary>
    /// The file kinds the media library takes, by extension.
    /// </summary>
    public static class MediaFiles
    {
        public static readonly string[] VideoExtensions = { ".mp4", ".mov", ".avi", ".wmv", ".mkv", ".flv", ".m4v", ".mpg", ".mpeg", ".webm" };
        public static readonly string[] AudioExtensions = { ".mp3", ".wav", ".wma", ".aac", ".m4a", ".flac", ".ogg" };
        public static readonly string[] PictureExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff" };

        /// <summary>
        /// "Videos", "Music" or "Pictures", or null for another format.
        /// </summary>
        public static string GetCategory(string file)
        {
            string extension = Path.GetExtension(file ?? string.Empty).ToLowerInvariant();
            if (VideoExtensions.Contains(extension)) return MediaType.Videos;
            if (AudioExtensions.Contains(extension)) return MediaType.Music;
            if (PictureExtensions.Contains(extension)) return MediaType.Pictures;
            return null;
        }
    }
}
