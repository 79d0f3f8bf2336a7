/*
 * A mutable property bag with no logic. One class serves every kind of material, and nothing here
 * checks which properties are set for which kind.
 */
namespace MovieMaker.Models
{
    /// <summary>
    /// The material record: a user's imported file, an online resource or the import tile.
    /// </summary>
    public class MaterialModel
    {
        public string ID { get; set; }

        public string DisplayName { get; set; }

        public string Category { get; set; }

        public string CategoryPathName { get; set; }

        /// <summary>
        /// Holds a MaterialType. VIDEO and Videos are the same value, so a comparison with either
        /// name matches.
        /// </summary>
        public MaterialType _Type { get; set; }

        public string SourceFileAddress { get; set; }

        public bool IsNotFound { get; set; }

        public bool IsDownload { get; set; }

        public string MaterialDownLoadUrl { get; set; }

        public string FullScreenUrl { get; set; }

        public string PlayUrl { get; set; }

        public string EditUrl { get; set; }

        public string TextVideoPath { get; set; }

        public string ThumImagePath { get; set; }

        public string NotFoundThumImage { get; set; }

        public double Duration { get; set; }

        public double Fps { get; set; }

        public long FileSize { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public string FpsLength { get; set; }
    }
}
