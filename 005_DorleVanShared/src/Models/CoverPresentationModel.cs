/*
 * Immutable bundle of the flags and numbers a cover view needs to draw download state, selection
 * state, folder size and publish date. Callers build it only through Create and compare instances
 * by value, so an unchanged model can be recognized.
 */
namespace DorleVan.Shared.Models
{
    public class CoverPresentationModel
    {
        /// <summary>
        /// Several bool arguments sit side by side, so argument order matters; showDownloadViews
        /// feeds ShowsDownloadViews.
        /// </summary>
        public static CoverPresentationModel Create(bool showsDownloadCornerIcon, bool showDownloadViews, float downloadProgress, SelectionMode selectionMode, bool isSelectable, bool isSelected, float folderSize, bool showsFolderSize, bool showsPublishDate)
        {
            return new CoverPresentationModel
            {
                ShowsDownloadCornerIcon = showsDownloadCornerIcon,
                ShowsDownloadViews = showDownloadViews,
                DownloadProgress = downloadProgress,
                SelectionMode = selectionMode,
                IsSelectable = isSelectable,
                IsSelected = isSelected,
                FolderSize = folderSize,
                ShowsFolderSize = showsFolderSize,
                ShowsPublishDate = showsPublishDate,
            };
        }

        public bool ShowsDownloadCornerIcon { get; private set; }
        public bool ShowsDownloadViews { get; private set; }
        public float DownloadProgress { get; private set; }
        public SelectionMode SelectionMode { get; private set; }
        public bool IsSelectable { get; private set; }
        public bool IsSelected { get; private set; }
        public float FolderSize { get; private set; }
        public bool ShowsFolderSize { get; private set; }
        public bool ShowsPublishDate { get; private set; }

        /// <summary>
        /// Equality covers all nine properties through a value tuple, so two models built from the
        /// same arguments are equal and hash alike; the floats use float.Equals, so a NaN progress
        /// equals a NaN progress.
        /// </summary>
        public override bool Equals(object obj) => obj is CoverPresentationModel model && Equals(model);
        private bool Equals(CoverPresentationModel other) => (ShowsDownloadCornerIcon, ShowsDownloadViews, DownloadProgress, SelectionMode, IsSelectable, IsSelected, FolderSize, ShowsFolderSize, ShowsPublishDate).Equals((other.ShowsDownloadCornerIcon, other.ShowsDownloadViews, other.DownloadProgress, other.SelectionMode, other.IsSelectable, other.IsSelected, other.FolderSize, other.ShowsFolderSize, other.ShowsPublishDate));
        public override int GetHashCode() => (ShowsDownloadCornerIcon, ShowsDownloadViews, DownloadProgress, SelectionMode, IsSelectable, IsSelected, FolderSize, ShowsFolderSize, ShowsPublishDate).GetHashCode();
        /// <summary>
        /// Only three properties appear here, so two models that print the same may still differ.
        /// </summary>
        public override string ToString() => $"[{nameof(CoverPresentationModel)}: {nameof(ShowsDownloadCornerIcon)}={ShowsDownloadCornerIcon}, {nameof(SelectionMode)}={SelectionMode}, {nameof(DownloadProgress)}={DownloadProgress}]";
    }
}
