/*
 * Attached bindable properties that switch three routing effects on and off for any view and store
 * their settings. Each effect has a Has… flag whose change callback routes to
 * HandlePropertyHasChanged. That method adds a fresh effect instance to the view's Effects when
 * the flag becomes true and removes the first matching instance otherwise. The other properties
 * only store values on the view: shadow radius, offsets and opacity, the highlight colour, and
 * which safe-area edges to exclude. This class never reads them. The Get and Set methods are
 * extension methods, so these values can be set from code as well as from markup.
 */
using Microsoft.Maui;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;

using System.Linq;

namespace DorleVan.Shared.Effects;

/// <summary>
/// View effects, Shadow, SelectableBackground, SafeAreaPadding.
/// </summary>
/// <remarks>
/// <seealso href="https://github.com/dotnet/maui/wiki/Shadow-Effect-How-To"/>
/// </remarks>
public static class ViewEffects
{
    #region Shadow effect

    /// <summary>
    /// Only this flag and the other two Has… properties have a change callback. The declaringType
    /// is the nested effect class, so each group of properties is registered against its effect
    /// type.
    /// </summary>
    public static readonly BindableProperty HasShadowProperty = BindableProperty.CreateAttached(
    propertyName: "HasShadow",
    returnType: typeof(bool),
    declaringType: typeof(ShadowEffect),
    defaultValue: default(bool),
    propertyChanged: OnHasShadowChanged);

    /// <summary>
    /// Unset shadow values fall back to radius 1, X offset 0, Y offset 5 and opacity 0.5. A view
    /// with only HasShadow set therefore carries a shadow offset 5 on Y at half opacity.
    /// </summary>
    public static readonly BindableProperty ShadowRadiusProperty = BindableProperty.CreateAttached(
        propertyName: "ShadowRadius",
        returnType: typeof(float),
        declaringType: typeof(ShadowEffect),
        defaultValue: 1F);

    public static readonly BindableProperty ShadowOffsetXProperty = BindableProperty.CreateAttached(
        propertyName: "ShadowOffsetX",
        returnType: typeof(float),
        declaringType: typeof(ShadowEffect),
        defaultValue: default(float));

    public static readonly BindableProperty ShadowOffsetYProperty = BindableProperty.CreateAttached(
        propertyName: "ShadowOffsetY",
        returnType: typeof(float),
        declaringType: typeof(ShadowEffect),
        defaultValue: 5F);

    public static readonly BindableProperty ShadowOpacityProperty = BindableProperty.CreateAttached(
        propertyName: "ShadowOpacity",
        returnType: typeof(float),
        declaringType: typeof(ShadowEffect),
        defaultValue: 0.5F);

    /// <summary>
    /// Changing the radius, offsets or opacity after the flag is on does not create the effect
    /// again; only toggling HasShadow adds or removes it.
    /// </summary>
    private static void OnHasShadowChanged(BindableObject bindable, object oldValue, object newValue)
    {
        HandlePropertyHasChanged<ShadowEffect>(bindable, oldValue, newValue);
    }

    /// <summary>
    /// The getter is an extension on BindableObject, so it works on any bindable object. The cast
    /// relies on the stored value being a bool, which the property's returnType requires when the
    /// value is set.
    /// </summary>
    public static bool GetHasShadow(this BindableObject view)
    {
        return (bool)view.GetValue(HasShadowProperty);
    }

    public static void SetHasShadow(this BindableObject view, bool value)
    {
        view.SetValue(HasShadowProperty, value);
    }

    public static float GetShadowRadius(this BindableObject view)
    {
        return (float)view.GetValue(ShadowRadiusProperty);
    }

    public static void SetShadowRadius(this BindableObject view, float value)
    {
        view.SetValue(ShadowRadiusProperty, value);
    }

    public static float GetShadowOffsetX(this BindableObject view)
    {
        return (float)view.GetValue(ShadowOffsetXProperty);
    }

    public static void SetShadowOffsetX(this BindableObject view, float value)
    {
        view.SetValue(ShadowOffsetXProperty, value);
    }

    public static float GetShadowOffsetY(this BindableObject view)
    {
        return (float)view.GetValue(ShadowOffsetYProperty);
    }

    public static void SetShadowOffsetY(this BindableObject view, float value)
    {
        view.SetValue(ShadowOffsetYProperty, value);
    }

    public static float GetShadowOpacity(this BindableObject view)
    {
        return (float)view.GetValue(ShadowOpacityProperty);
    }

    public static void SetShadowOpacity(this BindableObject view, float value)
    {
        view.SetValue(ShadowOpacityProperty, value);
    }

    /// <summary>
    /// A routing effect that holds no state of its own. Its public parameterless constructor
    /// satisfies the new() constraint that HandlePropertyHasChanged uses to create it.
    /// </summary>
    public class ShadowEffect : RoutingEffect
    {
        public ShadowEffect() { }
    }

    #endregion

    #region Selectable background effect

    public static readonly BindableProperty HasSelectableBackgroundProperty = BindableProperty.CreateAttached(
    propertyName: "HasSelectableBackground",
    returnType: typeof(bool),
    declaringType: typeof(SelectableBackgroundEffect),
    defaultValue: default(bool),
    propertyChanged: OnHasSelectableBackgroundChanged);

    /// <summary>
    /// The highlight colour defaults to gray when the view sets none.
    /// </summary>
    public static readonly BindableProperty SelectableBackgroundColorProperty = BindableProperty.CreateAttached(
        propertyName: "SelectableBackgroundColor",
        returnType: typeof(Color),
        declaringType: typeof(SelectableBackgroundEffect),
        defaultValue: Colors.Gray);

    private static void OnHasSelectableBackgroundChanged(BindableObject bindable, object oldValue, object newValue)
    {
        HandlePropertyHasChanged<SelectableBackgroundEffect>(bindable, oldValue, newValue);
    }

    public static bool GetHasSelectableBackground(this BindableObject view)
    {
        return (bool)view.GetValue(HasSelectableBackgroundProperty);
    }

    public static void SetHasSelectableBackground(this BindableObject view, bool value)
    {
        view.SetValue(HasSelectableBackgroundProperty, value);
    }

    public static Color GetSelectableBackgroundColor(this BindableObject view)
    {
        return (Color)view.GetValue(SelectableBackgroundColorProperty);
    }

    public static void SetSelectableBackgroundColor(this BindableObject view, Color value)
    {
        view.SetValue(SelectableBackgroundColorProperty, value);
    }

    /// <summary>
    /// Selectable background effect.
    /// </summary>
    public class SelectableBackgroundEffect : RoutingEffect
    {
        public SelectableBackgroundEffect() { }
    }

    #endregion

    #region SafeArea effect

    public static readonly BindableProperty HasSafeAreaPaddingProperty = BindableProperty.CreateAttached(
    propertyName: "HasSafeAreaPadding",
    returnType: typeof(bool),
    declaringType: typeof(SafeAreaPaddingEffect),
    defaultValue: default(bool),
    propertyChanged: OnHasSafeAreaPaddingChanged);

    /// <summary>
    /// The four Excludes… flags default to false and have no change callback. Changing them while
    /// the effect is attached leaves the existing effect instance in place.
    /// </summary>
    public static readonly BindableProperty ExcludesSafeAreaTopProperty = BindableProperty.CreateAttached(
    propertyName: "ExcludesSafeAreaTop",
    returnType: typeof(bool),
    declaringType: typeof(SafeAreaPaddingEffect),
    defaultValue: default(bool));

    public static readonly BindableProperty ExcludesSafeAreaBottomProperty = BindableProperty.CreateAttached(
    propertyName: "ExcludesSafeAreaBottom",
    returnType: typeof(bool),
    declaringType: typeof(SafeAreaPaddingEffect),
    defaultValue: default(bool));

    public static readonly BindableProperty ExcludesSafeAreaLeftProperty = BindableProperty.CreateAttached(
    propertyName: "ExcludesSafeAreaLeft",
    returnType: typeof(bool),
    declaringType: typeof(SafeAreaPaddingEffect),
    defaultValue: default(bool));

    public static readonly BindableProperty ExcludesSafeAreaRightProperty = BindableProperty.CreateAttached(
    propertyName: "ExcludesSafeAreaRight",
    returnType: typeof(bool),
    declaringType: typeof(SafeAreaPaddingEffect),
    defaultValue: default(bool));

    private static void OnHasSafeAreaPaddingChanged(BindableObject bindable, object oldValue, object newValue)
    {
        HandlePropertyHasChanged<SafeAreaPaddingEffect>(bindable, oldValue, newValue);
    }

    public static bool GetHasSafeAreaPadding(this BindableObject view)
    {
        return (bool)view.GetValue(HasSafeAreaPaddingProperty);
    }

    public static void SetHasSafeAreaPadding(this BindableObject view, bool value)
    {
        view.SetValue(HasSafeAreaPaddingProperty, value);
    }

    public static bool GetExcludesSafeAreaTop(this BindableObject view)
    {
        return (bool)view.GetValue(ExcludesSafeAreaTopProperty);
    }

    public static void SetExcludesSafeAreaTop(this BindableObject view, bool value)
    {
        view.SetValue(ExcludesSafeAreaTopProperty, value);
    }

    public static bool GetExcludesSafeAreaBottom(this BindableObject view)
    {
        return (bool)view.GetValue(ExcludesSafeAreaBottomProperty);
    }

    public static void SetExcludesSafeAreaBottom(this BindableObject view, bool value)
    {
        view.SetValue(ExcludesSafeAreaBottomProperty, value);
    }

    public static bool GetExcludesSafeAreaLeft(this BindableObject view)
    {
        return (bool)view.GetValue(ExcludesSafeAreaLeftProperty);
    }

    public static void SetExcludesSafeAreaLeft(this BindableObject view, bool value)
    {
        view.SetValue(ExcludesSafeAreaLeftProperty, value);
    }

    public static bool GetExcludesSafeAreaRight(this BindableObject view)
    {
        return (bool)view.GetValue(ExcludesSafeAreaRightProperty);
    }

    public static void SetExcludesSafeAreaRight(this BindableObject view, bool value)
    {
        view.SetValue(ExcludesSafeAreaRightProperty, value);
    }

    public class SafeAreaPaddingEffect : RoutingEffect
    {
        public SafeAreaPaddingEffect() { }
    }

    #endregion

    /// <summary>
    /// Shared toggle for all three effects. A bindable that is not a View is ignored, since only
    /// views have an Effects collection. Any new value other than a boxed true, including null,
    /// takes the removal path.
    /// </summary>
    private static void HandlePropertyHasChanged<T>(BindableObject bindable, object oldValue, object newValue) where T : RoutingEffect, new()
    {
        if (bindable is View view)
        {
            if (newValue is bool value && value)
            {
                // A new instance is added whenever the flag turns true. The change callback fires
                // only when the stored value actually changes, so setting true twice in a row adds
                // just one instance.
                view.Effects.Add(new T());
            }
            else
            {
                // Only the first effect assignable to T is removed, and the "is T" test also
                // matches subclasses of T. If no such effect is present, nothing changes.
                var effect = view.Effects.FirstOrDefault(e => e is T);
                if (effect != null)
                {
                    view.Effects.Remove(effect);
                }
            }
        }
    }
}
