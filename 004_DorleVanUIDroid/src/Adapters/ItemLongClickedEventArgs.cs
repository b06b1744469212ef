/*
 * Long-click event arguments that also carry the item whose view was long-clicked.
 */
using Android.Views;

namespace DorleVan.UI.Droid.Adapters
{
    public class ItemLongClickedEventArgs<T> : View.LongClickEventArgs
    {
        public ItemLongClickedEventArgs(bool handled, T clickedItem) : base(handled)
        {
            ClickedItem = clickedItem;
        }

        public T ClickedItem { get; set; }
    }
}
