using Android.Views;

namespace DorleVan.UI.Android.Adapters
{
	/// <summary>
	/// The Event that was passed back, when a Long Click Event happened on ListItem.
	/// </summary>
	/// <typeparam name="T">Type of the Item</typeparam>
	public class ItemLongClickedEventArgs<T> : View.LongClickEventArgs
	{
		/// <summary>
		/// Item Clicked
		/// </summary>
		public T ClickedItem { get; set; }

		/// <summary>
		/// Instantiates a new instance of ItemLongClickedEventArgs class.
		/// </summary>
		/// <param name="handled">Value indicating whether event.</param>
		/// <param name="clickedItem">Clicked item.</param>
		public ItemLongClickedEventArgs(bool handled, T clickedItem) : base(handled)
		{
			// The handled flag is kept by the base long-click args; this only carries the item so
			// handlers need not look it up by position.
			ClickedItem = clickedItem;
		}
	}
}
