/*
 * Declares attached bindable properties that turn four platform effects on or off for a view from
 * XAML or code. Each Has* property has a change callback that passes the new value to
 * HandlePropertyHasChanged<T>, which adds or removes the matching RoutingEffect in the view's
 * Effects collection. The other properties only store colors, orientation, shadow metrics and edge
 * flags on the view. Nothing in this class reads them, so they matter only to code that reads them
 * back from the view. Every property has a static Get/Set extension pair on BindableObject.
 */
using System.Linq;
using Xamarin.Forms;

namespace DorleVan.UI.Effects
{
    public static class ViewEffects
    {
        #region Gradient

        /// <summary>
        /// Defaults to false, so a view has no GradientEffect until this is set to true. The
        /// OnHasGradientChanged callback is what adds or removes the effect.
        /// </summary>
        public static readonly BindableProperty HasGradientProperty = BindableProperty.CreateAttached("HasGradient", typeof(bool), typeof(GradientEffect), false, BindingMode.OneWay, null, OnHasGradientChanged);
        /// <summary>
        /// Both gradient colors default to white, so a gradient switched on without either color
        /// set has white at both its start and its end.
        /// </summary>
        public static readonly BindableProperty GradientColor1Property = BindableProperty.CreateAttached("GradientColors1", typeof(Color), typeof(GradientEffect), Color.White, BindingMode.OneWay);
        public static readonly BindableProperty GradientColor2Property = BindableProperty.CreateAttached("GradientColors2", typeof(Color), typeof(GradientEffect), Color.White, BindingMode.OneWay);
        /// <summary>
        /// Reuses StackOrientation as the gradient direction, with Vertical as the default.
        /// </summary>
        public static readonly BindableProperty GradientOrientationProperty = BindableProperty.CreateAttached("GradientOrientation", typeof(StackOrientation), typeof(GradientEffect), StackOrientation.Vertical, BindingMode.OneWay);

        /// <summary>
        /// Bindable properties invoke this only when the stored value actually changes. Setting
        /// HasGradient to true twice therefore adds one GradientEffect, not two.
        /// </summary>
        static void OnHasGradientChanged(BindableObject bindable, object oldValue, object newValue)
        {
            HandlePropertyHasChanged<GradientEffect>(bindable, oldValue, newValue);
        }

        /// <summary>
        /// The extension form lets callers write view.GetHasGradient(). GetValue returns the false
        /// default when nothing has been set.
        /// </summary>
        public static bool GetHasGradient(this BindableObject view)
        {
            return (bool)view.GetValue(HasGradientProperty);
        }

        /// <summary>
        /// SetValue fires OnHasGradientChanged when the value differs from the current one, so this
        /// is how code outside XAML attaches or detaches the effect.
        /// </summary>
        public static void SetHasGradient(this BindableObject view, bool value)
        {
            view.SetValue(HasGradientProperty, value);
        }

        public static Color GetGradientColor1(this BindableObject view)
        {
            return (Color)view.GetValue(GradientColor1Property);
        }

        public static void SetGradientColors1(this BindableObject view, Color value)
        {
            view.SetValue(GradientColor1Property, value);
        }

        public static Color GetGradientColor2(this BindableObject view)
        {
            return (Color)view.GetValue(GradientColor2Property);
        }

        public static void SetGradientColors2(this BindableObject view, Color value)
        {
            view.SetValue(GradientColor2Property, value);
        }

        public static StackOrientation GetGradientOrientation(this BindableObject view)
        {
            return (StackOrientation)view.GetValue(GradientOrientationProperty);
        }

        public static void SetGradientOrientation(this BindableObject view, StackOrientation value)
        {
            view.SetValue(GradientOrientationProperty, value);
        }

        #endregion

        #region Shadow

        /// <summary>
        /// Uses the same on/off pattern as the gradient: true adds a ShadowEffect to the view and
        /// false removes it.
        /// </summary>
        public static readonly BindableProperty HasShadowProperty = BindableProperty.CreateAttached("HasShadow", typeof(bool), typeof(ShadowEffect), false, BindingMode.OneWay, null, OnHasShadowChanged);
        /// <summary>
        /// Shadow defaults are radius 1, X offset 0, Y offset 5 and opacity 0.5. An unconfigured
        /// shadow is therefore shifted 5 along Y only, at half opacity.
        /// </summary>
        public static readonly BindableProperty ShadowRadiusProperty = BindableProperty.CreateAttached("ShadowRadius", (typeof(float)), typeof(ShadowEffect), 1f, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty ShadowOffsetXProperty = BindableProperty.CreateAttached("ShadowOffsetX", (typeof(float)), typeof(ShadowEffect), 0f, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty ShadowOffsetYProperty = BindableProperty.CreateAttached("ShadowOffsetY", (typeof(float)), typeof(ShadowEffect), 5f, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty ShadowOpacityProperty = BindableProperty.CreateAttached("ShadowOpacity", (typeof(float)), typeof(ShadowEffect), .5f, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Uses the same delegation as OnHasGradientChanged, with ShadowEffect as the type to add
        /// or remove.
        /// </summary>
        static void OnHasShadowChanged(BindableObject bindable, object oldValue, object newValue)
        {
            HandlePropertyHasChanged<ShadowEffect>(bindable, oldValue, newValue);
        }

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

        #endregion

        #region Has Selectable Background

        /// <summary>
        /// True adds a SelectableBackgroundEffect. SelectableBackgroundColor defaults to gray and,
        /// like the other settings, is only stored here.
        /// </summary>
        public static readonly BindableProperty HasSelectableBackgroundProperty = BindableProperty.CreateAttached("HasSelectableBackground", typeof(bool), typeof(SelectableBackgroundEffect), false, BindingMode.OneWay, null, OnHasSelectableBackgroundChanged);
        public static readonly BindableProperty SelectableBackgroundColorProperty = BindableProperty.CreateAttached("SelectableBackgroundColor", typeof(Color), typeof(GradientEffect), Color.Gray, BindingMode.OneWay);

        public static bool GetHasSelectableBackground(this BindableObject view)
        {
            return (bool)view.GetValue(HasSelectableBackgroundProperty);
        }

        public static void SetHasSelectableBackground(this BindableObject view, bool value)
        {
            view.SetValue(HasSelectableBackgroundProperty, value);
        }

        static void OnHasSelectableBackgroundChanged(BindableObject bindable, object oldValue, object newValue)
        {
            HandlePropertyHasChanged<SelectableBackgroundEffect>(bindable, oldValue, newValue);
        }

        public static Color GetSelectableBackgroundColor(this BindableObject view)
        {
            return (Color)view.GetValue(SelectableBackgroundColorProperty);
        }

        public static void SetSelectableBackgroundColor(this BindableObject view, Color value)
        {
            view.SetValue(SelectableBackgroundColorProperty, value);
        }

        #endregion

        #region Safe Area Padding

        /// <summary>
        /// True adds a SafeAreaPaddingEffect. The four Excludes flags default to false, so no edge
        /// is marked excluded unless set. Each flag only records an edge, and nothing in this class
        /// acts on it.
        /// </summary>
        public static readonly BindableProperty HasSafeAreaPaddingProperty = BindableProperty.CreateAttached("HasSafeAreaPadding", typeof(bool), typeof(SafeAreaPaddingEffect), false, BindingMode.OneWay, null, OnHasSafeAreaPaddingChanged);
        public static readonly BindableProperty ExcludesSafeAreaTopProperty = BindableProperty.CreateAttached("ExcludesSafeAreaTop", typeof(bool), typeof(SafeAreaPaddingEffect), false, BindingMode.OneWay);
        public static readonly BindableProperty ExcludesSafeAreaBottomProperty = BindableProperty.CreateAttached("ExcludesSafeAreaBottom", typeof(bool), typeof(SafeAreaPaddingEffect), false, BindingMode.OneWay);
        public static readonly BindableProperty ExcludesSafeAreaLeftProperty = BindableProperty.CreateAttached("ExcludesSafeAreaLeft", typeof(bool), typeof(SafeAreaPaddingEffect), false, BindingMode.OneWay);
        public static readonly BindableProperty ExcludesSafeAreaRightProperty = BindableProperty.CreateAttached("ExcludesSafeAreaRight", typeof(bool), typeof(SafeAreaPaddingEffect), false, BindingMode.OneWay);

        public static bool GetHasSafeAreaPadding(this BindableObject view)
        {
            return (bool)view.GetValue(HasSafeAreaPaddingProperty);
        }

        /// <summary>
        /// Setting false here removes an attached SafeAreaPaddingEffect only when the current value
        /// was true, because the callback runs only on a change.
        /// </summary>
        public static void SetHasSafeAreaPadding(this BindableObject view, bool value)
        {
            view.SetValue(HasSafeAreaPaddingProperty, value);
        }

        /// <summary>
        /// Delegates with SafeAreaPaddingEffect as the effect type, in the same way as the other
        /// callbacks.
        /// </summary>
        static void OnHasSafeAreaPaddingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            HandlePropertyHasChanged<SafeAreaPaddingEffect>(bindable, oldValue, newValue);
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

        #endregion

        #region Generics

        /// <summary>
        /// All four change callbacks share this handler. T picks the effect type, and the new()
        /// constraint lets a fresh instance be created each time the effect is switched on.
        /// Bindables that are not a View, such as a Cell, are ignored without error, because only
        /// View has an Effects collection.
        /// </summary>
        static void HandlePropertyHasChanged<T>(BindableObject bindable, object oldValue, object newValue) where T : RoutingEffect, new()
        {
            if (bindable is View view)
            {
                // Only a boxed true counts as on, so false, null or any non-bool value takes the
                // removal branch. For example, SetHasShadow(true) adds one ShadowEffect, and a
                // later SetHasShadow(false) removes it.
                if (newValue is bool && (bool)newValue)
                {
                    view.Effects.Add(new T());
                }
                else
                {
                    // Finds the first effect whose type is T or derives from T, and skips removal
                    // if none is attached. Only one instance is removed, so an extra T added
                    // directly to Effects elsewhere would stay.
                    var effect = view.Effects.FirstOrDefault(e => e is T);
                    if (effect != null)
                    {
                        view.Effects.Remove(effect);
                    }
                }
            }
        }

        #endregion

        #region Effects

        /// <summary>
        /// Xamarin.Forms resolves this id, group DorleVan plus effect name GradientEffect, against
        /// platform effects exported under that group and name. The platform implementation does
        /// the actual drawing.
        /// </summary>
        public class GradientEffect : RoutingEffect
        {
            public GradientEffect() : base("DorleVan.GradientEffect")
            {

            }
        }

        /// <summary>
        /// Resolved by the id DorleVan.ShadowEffect, in the same way as GradientEffect.
        /// </summary>
        public class ShadowEffect : RoutingEffect
        {
            public ShadowEffect() : base("DorleVan.ShadowEffect")
            {

            }
        }

        /// <summary>
        /// Resolved by the id DorleVan.SelectableBackgroundEffect. Because the type is nested, its
        /// full name is ViewEffects.SelectableBackgroundEffect.
        /// </summary>
        public class SelectableBackgroundEffect : RoutingEffect
        {
            public SelectableBackgroundEffect() : base("DorleVan.SelectableBackgroundEffect")
            {

            }
        }

        /// <summary>
        /// Resolved by the id DorleVan.SafeAreaPaddingEffect. The parameterless constructor
        /// satisfies the new() constraint that HandlePropertyHasChanged uses.
        /// </summary>
        public class SafeAreaPaddingEffect : RoutingEffect
        {
            public SafeAreaPaddingEffect() : base("DorleVan.SafeAreaPaddingEffect")
            {

            }
        }

        #endregion
    }
}
