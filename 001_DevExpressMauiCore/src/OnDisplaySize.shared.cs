/*
 * Markup extensions that choose one of five size-tiered values for a XAML property.
 * OnDisplaySizeExtension resolves once: it finds the target property's type, converts every tier
 * value to it, and hands the values and Size thresholds to ON.DisplaySizeCore. The screen width
 * and height extensions share a dynamic base that converts the tiers once into private fields,
 * then recomputes through ON.ScreenSizeCore from the current screen dimension whenever the main
 * display info changes. Their double thresholds default to one axis of the same default Size
 * thresholds.
 */
using System;
using System.Reflection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Extensions.DependencyInjection;

namespace DevExpress.Maui.Core {
    public class OnDisplaySizeExtension : Internal.MarkupExtensionBase {
        public Object? ExtraLarge { get; set; } = Unset;
        public Object? Large { get; set; } = Unset;
        public Object? Medium { get; set; } = Unset;
        public Object? Small { get; set; } = Unset;
        public Object? ExtraSmall { get; set; } = Unset;
        public Size ExtraLargeThreshold { get; set; } = ON.DefaultScreenExtraLargeThreshold;
        public Size LargeThreshold { get; set; } = ON.DefaultScreenLargeThreshold;
        public Size MediumThreshold { get; set; } = ON.DefaultScreenMediumThreshold;
        public Size SmallThreshold { get; set; } = ON.DefaultScreenSmallThreshold;
        public IValueConverter? Converter { get; set; }
        public object? ConverterParameter { get; set; }

        public override object? ProvideValue(IServiceProvider serviceProvider) {
            // A null service provider and a provider without IProvideValueTarget both end in this
            // ArgumentException rather than a null dereference.
            var provideValueTarget = serviceProvider?.GetService<IProvideValueTarget>() ?? throw new ArgumentException("serviceProvider does not provide valid IProvideValueTarget service.");
            BindableProperty? property = null;
            PropertyInfo? propertyInfo = null;
            Type? propType = null;
            // Inside a Style Setter the target object is the Setter, so the bindable property
            // comes from Setter.Property; otherwise the target property is either a
            // BindableProperty or a plain CLR PropertyInfo.
            if(provideValueTarget.TargetObject is Setter setter) {
                property = setter.Property;
            } else if(provideValueTarget.TargetProperty is BindableProperty bindableProperty) {
                property = bindableProperty;
            } else if(provideValueTarget.TargetProperty is PropertyInfo currentPropertyInfo) {
                propertyInfo = currentPropertyInfo;
            }
            // The BindableProperty type wins when present; when no branch above matched, both
            // sources are null and the method throws.
            propType = property?.ReturnType ?? propertyInfo?.PropertyType;
            if(propType == null)
                throw new InvalidOperationException("Cannot determine property type.");
            // All five tiers go through the same converter and parameter, so whichever value is
            // chosen later is already in the target type.
            var extraLargeValue = Convert(ExtraLarge, propType, Converter, ConverterParameter);
            var largeValue = Convert(Large, propType, Converter, ConverterParameter);
            var mediumValue = Convert(Medium, propType, Converter, ConverterParameter);
            var smallValue = Convert(Small, propType, Converter, ConverterParameter);
            var extraSmallValue = Convert(ExtraSmall, propType, Converter, ConverterParameter);
            // Unset comes first, then values and thresholds both in ascending order from
            // ExtraSmall to ExtraLarge; there is no ExtraSmall threshold, so four thresholds bound
            // five tiers.
            return ON.DisplaySizeCore(Unset, extraSmallValue, smallValue, mediumValue, largeValue, extraLargeValue, SmallThreshold, MediumThreshold, LargeThreshold, ExtraLargeThreshold);
        }
    }

    /// <summary>
    /// Subclasses supply only the threshold defaults and which screen dimension to measure;
    /// conversion, subscription and selection live here.
    /// </summary>
    public abstract class OnScreenSizeExtensionBase : Internal.DynamicMarkupExtensionBase {
        public Object? ExtraLarge { get; set; } = Unset;
        public Object? Large { get; set; } = Unset;
        public Object? Medium { get; set; } = Unset;
        public Object? Small { get; set; } = Unset;
        public Object? ExtraSmall { get; set; } = Unset;
        public abstract double ExtraLargeThreshold { get; set; }
        public abstract double LargeThreshold { get; set; }
        public abstract double MediumThreshold { get; set; }
        public abstract double SmallThreshold { get; set; }
        protected abstract double GetCurrentScreenSize();
        /// <summary>
        /// Converted tier values filled by OnBeforeProvideValue; they stay null until it runs, and
        /// GetValue reads them on every recomputation.
        /// </summary>
        Object? el;
        Object? l;
        Object? m;
        Object? s;
        Object? es;
        public IValueConverter? Converter { get; set; }
        public object? ConverterParameter { get; set; }
        protected override void OnBeforeProvideValue(Type propType) {
            el = Convert(ExtraLarge, propType, Converter, ConverterParameter);
            l = Convert(Large, propType, Converter, ConverterParameter);
            m = Convert(Medium, propType, Converter, ConverterParameter);
            s = Convert(Small, propType, Converter, ConverterParameter);
            es = Convert(ExtraSmall, propType, Converter, ConverterParameter);
        }
        /// <summary>
        /// The handler on the static display event is removed in Unsubscribe; while attached, the
        /// event keeps this extension referenced.
        /// </summary>
        protected override void Subscribe() => Internal.DisplayHelper.MainDisplayInfoChanged += OnMainDisplayInfoChanged;
        protected override void Unsubscribe() => Internal.DisplayHelper.MainDisplayInfoChanged -= OnMainDisplayInfoChanged;
        protected override object? GetValue() {
            // Read fresh on every call, so each display change re-selects a tier from the cached
            // values without converting them again.
            var screenSize = GetCurrentScreenSize();
            return ON.ScreenSizeCore(screenSize, Unset, es, s, m, l, el, SmallThreshold, MediumThreshold, LargeThreshold, ExtraLargeThreshold);
        }
        void OnMainDisplayInfoChanged(object? sender, Microsoft.Maui.Devices.DisplayInfoChangedEventArgs e) => UpdateValue();
    }

    public class OnScreenWidthExtension : OnScreenSizeExtensionBase{
        protected override double GetCurrentScreenSize() => Internal.DisplayHelper.CurrentScreenWidth;
        /// <summary>
        /// Each width threshold is the Width of the matching default Size threshold, so horizontal
        /// defaults agree with OnDisplaySizeExtension.
        /// </summary>
        public override double ExtraLargeThreshold { get; set; } = ON.DefaultScreenExtraLargeThreshold.Width;
        public override double LargeThreshold { get; set; } = ON.DefaultScreenLargeThreshold.Width;
        public override double MediumThreshold { get; set; } = ON.DefaultScreenMediumThreshold.Width;
        public override double SmallThreshold { get; set; } = ON.DefaultScreenSmallThreshold.Width;
    }

    public class OnScreenHeightExtension : OnScreenSizeExtensionBase{
        protected override double GetCurrentScreenSize() => Internal.DisplayHelper.CurrentScreenHeight;
        /// <summary>
        /// Same pattern for height, taking each default threshold's Height.
        /// </summary>
        public override double ExtraLargeThreshold { get; set; } = ON.DefaultScreenExtraLargeThreshold.Height;
        public override double LargeThreshold { get; set; } = ON.DefaultScreenLargeThreshold.Height;
        public override double MediumThreshold { get; set; } = ON.DefaultScreenMediumThreshold.Height;
        public override double SmallThreshold { get; set; } = ON.DefaultScreenSmallThreshold.Height;
    }
}
