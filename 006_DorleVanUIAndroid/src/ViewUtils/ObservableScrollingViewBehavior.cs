/*
 * Coordinator layout behavior for a scrolling view that depends only on an AppBarLayout. Each time
 * the app bar moves, it reports the app bar's Y position to a callback and then lets the standard
 * scrolling behavior place the view.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.CoordinatorLayout.Widget;
using Google.Android.Material.AppBar;
using Java.Lang;
using Object = Java.Lang.Object;

namespace DorleVan.UI.Android.ViewUtils;

public sealed class ObservableScrollingViewBehavior : AppBarLayout.ScrollingViewBehavior
{
    private readonly Action<float> _scrolledYAction;

    /// <summary>
    /// The runtime uses this constructor when it wraps an existing Java instance. Like the
    /// attribute constructor, it leaves the callback null, which the null-conditional invoke
    /// tolerates.
    /// </summary>
    public ObservableScrollingViewBehavior(nint javaReference, JniHandleOwnership transfer)
        : base(javaReference, transfer)
    {
    }

    public ObservableScrollingViewBehavior(Action<float> scrolledYAction)
    {
        _scrolledYAction = scrolledYAction;
    }

    public ObservableScrollingViewBehavior(Context context, IAttributeSet attrs)
        : base(context, attrs)
    {
    }

    public override bool LayoutDependsOn(CoordinatorLayout parent, Java.Lang.Object child, View dependency)
    {
        return dependency is AppBarLayout;
    }

    public override bool OnDependentViewChanged(CoordinatorLayout parent, Java.Lang.Object child, View dependency)
    {
        _scrolledYAction?.Invoke(dependency.GetY());
        // The callback runs before the base behavior repositions the child.
        return base.OnDependentViewChanged(parent, child, dependency);
    }
}
