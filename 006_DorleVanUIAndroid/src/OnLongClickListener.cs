using Android.Views;
using Java.Lang;
using System;

namespace DorleVan.UI.Android;

/// <summary>
/// Implementation to deal with ClickHandler on an View instance
/// </summary>
public class OnLongClickListener : Java.Lang.Object, View.IOnLongClickListener
{
    /// <summary>
    /// The delegate's return value is passed back to Android as whether the long click was
    /// consumed.
    /// </summary>
    private readonly Func<View, bool> _func;

    public OnLongClickListener(Func<View, bool> func)
    {
        _func = func;
    }

    public bool OnLongClick(View view)
    {
        return _func(view);
    }
}
