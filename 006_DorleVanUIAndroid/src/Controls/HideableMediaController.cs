/*
 * Wraps MediaController so its Hide calls do nothing unless IsHidingAllowed is set; that flag
 * defaults to false, which keeps the controls showing.
 */
using Android.Content;
using Android.Runtime;
using Android.Widget;

namespace DorleVan.UI.Android.Controls;

public class HideableMediaController : MediaController
{
    public bool IsHidingAllowed { get; set; }

    public HideableMediaController(nint handle, JniHandleOwnership ownership) : base(handle, ownership) { }
    public HideableMediaController(Context context) : base(context) { }

    public override void Hide()
    {
        if (IsHidingAllowed)
        {
            base.Hide();
        }
    }
}
