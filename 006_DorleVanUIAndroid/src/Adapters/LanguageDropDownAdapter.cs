using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

using DorleVan.Resources.Assets.Language;
using DorleVan.Shared.Constants;
using DorleVan.UI.Resources;

using Resources = Android.Content.Res.Resources;

namespace DorleVan.UI.Android.Adapters
{
	/// <summary>
	/// Represents the spinner adapter of languages.
	/// </summary>
	public sealed class LanguageDropDownAdapter : BaseAdapter
	{
		private readonly Context _context;

		/// <summary>
		/// Cached once because the dimension below comes back in pixels and must be divided by
		/// density to be given in scaled units.
		/// </summary>
		private readonly float _density;

		/// <summary>
		/// Instantiates a new instance of LanguageDropDownAdapter class.
		/// </summary>
		/// <param name="context">Application context.</param>
		public LanguageDropDownAdapter(Context context)
		{
			_context = context;
			// Density is read from the context given here, so it reflects the display metrics at
			// construction time.
			_density = _context.Resources.DisplayMetrics.Density;
		}

		/// <summary>
		/// Gets or sets language codes in adapter.
		/// </summary>
		public IList<string> LanguageCodes { private get; set; }

		/// <summary>
		/// How many items are in the data set represented by this Adapter.
		/// </summary>
		public override int Count => LanguageCodes?.Count ?? 0;

		/// <summary>
		/// Returns the data associated with the specified position in the data set.
		/// </summary>
		/// <param name="position">Position to get data of.</param>
		public override Java.Lang.Object GetItem(int position) => LanguageCodes[position];

		/// <summary>
		/// Item id of item at position specified.
		/// </summary>
		/// <param name="position">Position to get item id of.</param>
		public override long GetItemId(int position) => position;

		/// <summary>
		/// Creates a TextView.
		/// </summary>
		/// <returns>Instance of TextView class.</returns>
		private TextView CreateTextView()
		{
			var textView = new TextView(_context);
			textView.SetTextAppearanceSave(AppStyles.TextMenu);
			// GetDimension returns pixels; dividing by density turns it back into dp, e.g. 32 px
			// at density 2 gives 16, then applied as sp.
			textView.SetTextSize(ComplexUnitType.Sp, _context.Resources.GetDimension(Resource.Dimension.publications_nav_menu_font_size) / _density);
			textView.SetTextColor(ColorsDictionary.KioskText);
			return textView;
		}
	}
}
