/*
 * Markup extensions that resolve theme colors and re-resolve them when ThemeManager raises
 * ThemeChanged. The tone-based family picks a tone number from Light or Dark according to
 * ThemeManager.IsLightTheme, reads that tone from one palette of the current ThemeManager.Theme
 * and applies Alpha; ThemeColorExtension instead looks up a named scheme color by Key. Neither
 * needs the target type, so OnBeforeProvideValue is empty.
 */
using System;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using DevExpress.Maui.Core.Internal;

namespace DevExpress.Maui.Core {
    public abstract class ThemeColorExtensionBase : Internal.DynamicMarkupExtensionBase {
        public double Alpha { get; set; } = 1d;
        /// <summary>
        /// Tone indexes into the palette; each evaluation uses only the one matching the current
        /// theme.
        /// </summary>
        public int Light { get; set; } = 0;
        public int Dark { get; set; } = 0;
        protected abstract Color? GetTone(int tone);
        protected override object? GetValue() {
            var isLightTheme = ThemeManager.IsLightTheme;
            // ThemeManager.Theme is read on every call rather than cached, so UpdateValue after a
            // theme change picks up the new palettes.
            return GetTone(isLightTheme ? Light : Dark).OverrideAlpha(Alpha);
        }
        protected override void Subscribe() => ThemeManager.ThemeChanged += OnRequestedThemeChanged;
        protected override void Unsubscribe() => ThemeManager.ThemeChanged -= OnRequestedThemeChanged;
        protected override void OnBeforeProvideValue(Type propType) {
        }
        void OnRequestedThemeChanged(object? sender, EventArgs e) => UpdateValue();
    }
    /// <summary>
    /// Each subclass only chooses which palette of the current theme supplies the tone.
    /// </summary>
    public class ThemePrimaryColorExtension : ThemeColorExtensionBase {
        protected override Color? GetTone(int tone) => ThemeManager.Theme.Primary[tone];
    }

    public class ThemeSecondaryColorExtension : ThemeColorExtensionBase {
        protected override Color? GetTone(int tone) => ThemeManager.Theme.Secondary[tone];
    }
    public class ThemeTertiaryColorExtension : ThemeColorExtensionBase {
        protected override Color? GetTone(int tone) => ThemeManager.Theme.Tertiary[tone];
    }
    public class ThemeErrorColorExtension : ThemeColorExtensionBase {
        protected override Color? GetTone(int tone) => ThemeManager.Theme.Error[tone];
    }
    public class ThemeNeutralColorExtension : ThemeColorExtensionBase {
        protected override Color? GetTone(int tone) => ThemeManager.Theme.Neutral[tone];
    }
    public class ThemeNeutralVariantColorExtension : ThemeColorExtensionBase {
        protected override Color? GetTone(int tone) => ThemeManager.Theme.NeutralVariant[tone];
    }

    /// <summary>
    /// Key is the content property, so the scheme color can be given as the extension's positional
    /// argument in XAML.
    /// </summary>
    [ContentProperty(nameof(Key))]
    public class ThemeColorExtension : Internal.DynamicMarkupExtensionBase {
        public double Alpha { get; set; } = 1d;
        public ThemeColor Key { get; set; }
        protected override object? GetValue() => ThemeManager.Theme.Scheme[Key].OverrideAlpha(Alpha);
        protected override void Subscribe() => ThemeManager.ThemeChanged += OnRequestedThemeChanged;
        protected override void Unsubscribe() => ThemeManager.ThemeChanged -= OnRequestedThemeChanged;
        protected override void OnBeforeProvideValue(Type propType) {
        }
        void OnRequestedThemeChanged(object? sender, EventArgs e) => UpdateValue();
    }
}
