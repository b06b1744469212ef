using DorleVan.Shared.Models.Editions;

namespace DorleVan.UI.Android.Adapters;

public partial class BookmarksRecyclerViewHolder
{
	/// <summary>
	/// Shows the bookmarked page: its image at cell size and its page number. A holder without a
	/// bookmark keeps what it shows.
	/// </summary>
	private void SetBookmarkViews(Bookmark bookmark)
	{
		if (bookmark == null)
		{
			return;
		}

		var pageNumber = bookmark.Page?.Position.ToString() ?? string.Empty;
		SetImage(bookmark.ImagePath, CalcImageSize());
		PageNumberLabel.Text = pageNumber;
		SetupColors();
		ItemView.SetAccessibilityLabel($"{Translations.acc_label_bookmark}, {pageNumber}");
		ItemView.SetAccessibilityHint(Translations.acc_hint_bookmark_click, Translations.acc_hint_bookmark_long_click);
	}
}
