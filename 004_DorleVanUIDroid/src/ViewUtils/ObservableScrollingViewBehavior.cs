/*
 * AppBarLayout scrolling behavior that does the usual scrolling-view layout and also reports the
 * app bar's Y position to a callback each time the app bar changes.
 */
using System;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.CoordinatorLayout.Widget;
using Google.Android.Material.AppBar;
using Object = Java.Lang.Object;

namespace DorleVan.UI.Droid.ViewUtils;

public sealed class ObservableScrollingViewBehavior : AppBarLayout.ScrollingViewBehavior
{
    private readonly Action<float> _scrolledYAction;

    /// <summary>
    /// The runtime and XML-inflation constructors leave the callback null, so only the
    /// Action&lt;float&gt; constructor produces a behavior that reports anything.
    /// </summary>
    public ObservableScrollingViewBehavior(IntPtr javaReference, JniHandleOwnership transfer)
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


    public override bool LayoutDependsOn(CoordinatorLayout parent, Object child, View dependency)
    {
        // Only an AppBarLayout counts as a dependency, so only its changes reach
        // OnDependentViewChanged.
        return dependency is AppBarLayout;
    }

    public override bool OnDependentViewChanged(CoordinatorLayout parent, Object child, View dependency)
    {
        _scrolledYAction?.Invoke(dependency.GetY());
        return base.OnDependentViewChanged(parent, child, dependency);
    }
}
