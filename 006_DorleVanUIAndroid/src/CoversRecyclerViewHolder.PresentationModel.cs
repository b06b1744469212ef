using Android.Views;
using DorleVan.Shared.Models;

namespace DorleVan.UI.Android
{
    public partial class CoversRecyclerViewHolder
    {
        /// <summary>
        /// Applies the cover's display state: download views and progress, downloaded corner icon,
        /// selection, folder size and publish date.
        /// </summary>
        private void HandlePresentationModelChange(CoverPresentationModel model)
        {
            HandleShowingDownloadViews(model.ShowsDownloadViews);
            // The progress is a fraction; the bar counts in percent.
            _downloadBar.Max = 100;
            _downloadBar.AnimateProgress((int)(model.DownloadProgress * 100));
            _downloadedCornerIcon.Visibility = model.ShowsDownloadCornerIcon ? ViewStates.Visible : ViewStates.Gone;

            HandleSelectionMode(model.SelectionMode);
            _selectionIcon.Icon = model.IsSelected ? _iconCircleCheckmarkFilled : _iconCircleCheckmark;
            if (!model.IsSelectable)
            {
                _selectionIcon.Visibility = ViewStates.Gone;
            }

            _folderSizeLabel.Text = ((long)(model.FolderSize * 1024 * 1024)).ToFileSize();
            _folderSizeLabel.Visibility = model.ShowsFolderSize ? ViewStates.Visible : ViewStates.Gone;
            _publishedAtLabel.Visibility = model.ShowsPublishDate ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
