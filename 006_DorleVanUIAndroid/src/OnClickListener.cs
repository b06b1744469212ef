using Android.Views;
using Java.Lang;
using System;

namespace DorleVan.UI.Android
{
    /// <summary>
    /// Implementation to deal with ClickHandler on an View instance
    /// </summary>
    public class OnClickListener : Java.Lang.Object, View.IOnClickListener
    {
        /// <summary>
        /// Adapts a managed delegate to Android's click listener interface.
        /// </summary>
        private readonly Action<View> _action;

        public OnClickListener(Action<View> action)
        {
            _action = action;
        }

        public void OnClick(View view)
        {
            _action(view);
        }
    }
}
