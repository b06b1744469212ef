/*
 * Makes an Android view show a touch ripple on top of whatever background it already has. The
 * ripple color comes from the shared element's selectable background color. Detaching does
 * nothing, so the ripple drawable stays on the view.
 */
using System.Diagnostics.CodeAnalysis;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Controls.Platform;
using DorleVan.Shared.Effects;

namespace DorleVan.UI.Android.Effects;

public class SelectableBackgroundEffect : PlatformEffect
{
    [DynamicDependency(DynamicallyAccessedMemberTypes.All, typeof(SelectableBackgroundEffect))]
    public SelectableBackgroundEffect()
    {
    }

    protected override void OnAttached()
    {
        // Prefers the native control and falls back to the container; ShadowEffect uses the
        // opposite order.
        var view = (global::Android.Views.View)(Control ?? Container);
        var backgroundColor = ViewEffects.GetSelectableBackgroundColor(Element).ToAndroid();
        var colorStateList = new ColorStateList(new[] { new int[1] }, new[] { (int)backgroundColor });
        var backgroundDrawable = view.Background;

        // The old background becomes the ripple's content layer, so it stays visible under the
        // ripple. With a null mask, the ripple is clipped to that content.
        view.SetBackground(new RippleDrawable(colorStateList, backgroundDrawable, null));
    }

    protected override void OnDetached()
    {
    }
}
