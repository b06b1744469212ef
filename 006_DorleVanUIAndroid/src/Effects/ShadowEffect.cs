/*
 * Gives an Android view a drop shadow through elevation sized from the element's shadow radius. It
 * adds a white background first when the view has none. On detach, the background is set to
 * transparent and the elevation to zero.
 */
using System.Diagnostics.CodeAnalysis;
using Android.Graphics;
using Android.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Platform;
using Microsoft.Maui.Devices;
using DorleVan.Shared.Effects;
using AndroidX.Core.View;

namespace DorleVan.UI.Android.Effects;

public class ShadowEffect : PlatformEffect
{
    [DynamicDependency(DynamicallyAccessedMemberTypes.All, typeof(ShadowEffect))]
    public ShadowEffect()
    {
    }

    protected override void OnAttached()
    {
        var view = (global::Android.Views.View)(Container ?? Control);

        if (view is not null)
        {
            SetBackgroundColorIfNeeded(view);
            // The radius is treated as dp and scaled to pixels. For example, a radius of 4 at
            // density 2.75 gives an elevation of 11.
            ViewCompat.SetElevation(view, (float)(ViewEffects.GetShadowRadius(Element) * DeviceDisplay.MainDisplayInfo.Density));
        }
    }

    private static void SetBackgroundColorIfNeeded(global::Android.Views.View view)
    {
        // Android draws the elevation shadow from the background's outline, so a view without a
        // background casts no shadow.
        if (view.Background is null)
        {
            view.SetBackgroundColor(Color.White);
        }
    }

    protected override void OnDetached()
    {
        var view = (global::Android.Views.View)(Container ?? Control);

        if (view is not null)
        {
            // Clears the background regardless of whether it was added here or already present.
            view.SetBackgroundColor(Color.Transparent);
            ViewCompat.SetElevation((global::Android.Views.View)Container, 0);
        }
    }
}
