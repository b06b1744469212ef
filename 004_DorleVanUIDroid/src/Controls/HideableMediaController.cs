/*
 * Makes a MediaController that stays on screen unless IsHidingAllowed is set, because Hide does
 * nothing while that flag is false.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Widget;

namespace DorleVan.UI.Droid.Controls
{
    public class HideableMediaController : MediaController
    {
        /// <summary>
        /// Starts false, so controls remain visible until a caller turns hiding on.
        /// </summary>
        public bool IsHidingAllowed { get; set; }

        public HideableMediaController(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        public HideableMediaController(Context context) : base(context)
        {
        }

        public override void Hide()
        {
            if (IsHidingAllowed)
            {
                base.Hide();
            }
        }
    }
}
