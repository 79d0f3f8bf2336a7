// Stand-in for the editor's timeline: it shows no track, and answers what the panel adds with the
// messages the timeline would send (the use counters, the added marks, the selection).
using System.Collections.Generic;
using System.Linq;
using MovieMaker.Bll;
using MovieMaker.Models;
using MovieMaker.Models.Interfaces.ProfessionalTrack;
using MovieMaker.Models.Model;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.Models.Model.ProfessionalTrack.Enum;
using MovieMaker.UICommon.EnumType;
using GalaSoft.MvvmLight.Messaging;

namespace MovieMaker.MaterialHost
{
    /// <summary>
    /// The timeline's part around the panel: what is added is counted, the media files added are
    /// marked as added and become the timeline's selection.
    /// </summary>
    internal static class TimeLineStandIn
    {
        public static void RaiseAddMaterial(List<MaterialModel> materials)
        {
            materials.ForEach(m => MaterialService.Current.RaiseMaterialEvent(MaterialEventType.AddMaterial, m));
        }

        /// <summary>
        /// The media files placed on the timeline: a video is a video clip, a picture an image
        /// clip, both on the video track; music is no clip of a video track.
        /// </summary>
        public static void AddFileToMain(List<MaterialModel> materials)
        {
            RaiseAddMaterial(materials);
            Messenger.Default.Send(materials.Select(m => m.ID).ToList(), MessageTokenType.MediaMaterial__AddSuccessId_Receive);
            var clips = materials.Where(m => m.Category == MediaType.Videos || m.Category == MediaType.Pictures).ToList();
            Messenger.Default.Send<IList<ITrackItem>>(clips.Select(m => new TrackItem(m.Category == MediaType.Pictures ? TrackItemType.ImageClip : TrackItemType.VideoClip)).ToList<ITrackItem>(), TimeLineTokenType.SelectedChanged);
            Messenger.Default.Send<IList<ITrackItem>>(clips.Select(m => new TrackItem(TrackItemType.VideoTrackItem)).ToList<ITrackItem>(), TimeLineTokenType.TimeLineControl);
        }

        private class TrackItem : ITrackItem
        {
            public TrackItem(TrackItemType trackItemType)
            {
                TrackItemType = trackItemType;
            }

            public TrackItemType TrackItemType { get; }

            public bool IsTitleCerdits => false;
        }
    }
}
