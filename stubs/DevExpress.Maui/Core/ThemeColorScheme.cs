// Stand-in for DevExpress.Maui.Core's ThemeColor and ThemeColorScheme: named color roles, each a palette tone that differs between light and dark themes.
using Microsoft.Maui.Graphics;

namespace DevExpress.Maui.Core {
    public enum ThemeColor {
        Primary, OnPrimary, PrimaryContainer, OnPrimaryContainer,
        Secondary, OnSecondary, SecondaryContainer, OnSecondaryContainer,
        Tertiary, OnTertiary, TertiaryContainer, OnTertiaryContainer,
        Error, OnError, ErrorContainer, OnErrorContainer,
        Background, OnBackground, Surface, OnSurface, SurfaceVariant, OnSurfaceVariant,
        Outline, OutlineVariant, InverseSurface, InverseOnSurface, InversePrimary, Shadow, Scrim
    }

    /// <summary>
    /// Looks a role up in the theme's palettes when asked, so it follows ThemeManager.IsLightTheme.
    /// </summary>
    public class ThemeColorScheme {
        readonly Theme theme;

        public ThemeColorScheme(Theme theme) {
            this.theme = theme;
        }

        public Color this[ThemeColor color] {
            get {
                var (palette, light, dark) = Role(color);
                return palette[ThemeManager.IsLightTheme ? light : dark];
            }
        }

        (TonalPalette palette, int light, int dark) Role(ThemeColor color) => color switch {
            ThemeColor.Primary => (theme.Primary, 40, 80),
            ThemeColor.OnPrimary => (theme.Primary, 100, 20),
            ThemeColor.PrimaryContainer => (theme.Primary, 90, 30),
            ThemeColor.OnPrimaryContainer => (theme.Primary, 10, 90),
            ThemeColor.Secondary => (theme.Secondary, 40, 80),
            ThemeColor.OnSecondary => (theme.Secondary, 100, 20),
            ThemeColor.SecondaryContainer => (theme.Secondary, 90, 30),
            ThemeColor.OnSecondaryContainer => (theme.Secondary, 10, 90),
            ThemeColor.Tertiary => (theme.Tertiary, 40, 80),
            ThemeColor.OnTertiary => (theme.Tertiary, 100, 20),
            ThemeColor.TertiaryContainer => (theme.Tertiary, 90, 30),
            ThemeColor.OnTertiaryContainer => (theme.Tertiary, 10, 90),
            ThemeColor.Error => (theme.Error, 40, 80),
            ThemeColor.OnError => (theme.Error, 100, 20),
            ThemeColor.ErrorContainer => (theme.Error, 90, 30),
            ThemeColor.OnErrorContainer => (theme.Error, 10, 90),
            ThemeColor.Background or ThemeColor.Surface => (theme.Neutral, 99, 10),
            ThemeColor.OnBackground or ThemeColor.OnSurface => (theme.Neutral, 10, 90),
            ThemeColor.SurfaceVariant => (theme.NeutralVariant, 90, 30),
            ThemeColor.OnSurfaceVariant => (theme.NeutralVariant, 30, 80),
            ThemeColor.Outline => (theme.NeutralVariant, 50, 60),
            ThemeColor.OutlineVariant => (theme.NeutralVariant, 80, 30),
            ThemeColor.InverseSurface => (theme.Neutral, 20, 90),
            ThemeColor.InverseOnSurface => (theme.Neutral, 95, 20),
            ThemeColor.InversePrimary => (theme.Primary, 80, 40),
            ThemeColor.Shadow or ThemeColor.Scrim => (theme.Neutral, 0, 0),
            _ => throw new ArgumentOutOfRangeException(nameof(color))
        };
    }
}
