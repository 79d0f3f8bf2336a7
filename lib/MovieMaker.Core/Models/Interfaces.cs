/*
 * Contracts through which the list controls and the timeline read their items: a category tree
 * node, the state of one list item, the list box's own data context, and a timeline or track
 * entry.
 */
using System;
using System.Collections.Generic;
using MovieMaker.Models.Model.ProfessionalTrack.Enum;

namespace MovieMaker.Models.Interfaces
{
    public interface ICategory
    {
        string CategoryName { get; }

        bool Default { get; }

        int SortOrder { get; }

        string Icon { get; }

        /// <summary>
        /// Count is the only settable member, so a category's item total can be updated after the
        /// tree is built.
        /// </summary>
        int Count { get; set; }

        bool IsNew { get; }

        string ParentCategoryName { get; }

        List<ICategory> Children { get; }
    }

    public interface IListBoxItemData
    {
        string ID { get; }

        string CategoryName { get; }

        bool IsSelected { get; set; }

        bool IsNotFound { get; set; }

        bool IsDownload { get; }

        bool IsDownloading { get; }

        bool IsImport { get; }

        bool IsSystem { get; }

        /// <summary>
        /// IsAdded and LastTimeSelectionStatus are write-only, so the list can set them but can't
        /// read them back through this interface.
        /// </summary>
        bool IsAdded { set; }

        DateTime SelectedTime { get; }

        bool LastTimeSelectionStatus { set; }

        bool IsLastClickItem { get; set; }

        DateTime LastClickTime { get; }
    }

    /// <summary>
    /// What CustomerListBox expects of its DataContext.
    /// </summary>
    public interface ICustomerListBoxData
    {
        ICategory CurrentSelected { get; }

        void UnSelectedAll();
    }

    public interface ITimeLineItem
    {
        object ContentData { get; }
    }
}

namespace MovieMaker.Models.Interfaces.ProfessionalTrack
{
    public interface ITrackItem
    {
        TrackItemType TrackItemType { get; }

        bool IsTitleCerdits { get; }
    }
}
