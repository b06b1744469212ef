// Stand-in for DevExpress.Maui.Core's ThemeManager and ThemeSeedColor: the current theme, whether it is light, and the predefined seed colors.
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace DevExpress.Maui.Core {
    public enum ThemeSeedColor { Purple, DeepSeaBlue, Teal, Green, Brown, Red }

    public static class ThemeManager {
        static Theme theme;
        static EventHandler themeChanged;
        static Application hookedApplication;

        /// <summary>
        /// Setting a theme raises ThemeChanged; the first read without one builds it from the
        /// first seed color.
        /// </summary>
        public static Theme Theme {
            get => theme ??= new Theme(ThemeSeedColor.Purple);
            set {
                theme = value;
                themeChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised when Theme is set and when the application's requested theme changes.
        /// </summary>
        public static event EventHandler ThemeChanged {
            add {
                HookApplication();
                themeChanged += value;
            }
            remove => themeChanged -= value;
        }

        public static bool IsLightTheme => Application.Current?.RequestedTheme != AppTheme.Dark;

        public static Color GetSeedColor(ThemeSeedColor seedColor) => seedColor switch {
            ThemeSeedColor.Purple => Color.FromArgb("#6750A4"),
            ThemeSeedColor.DeepSeaBlue => Color.FromArgb("#1E5A9C"),
            ThemeSeedColor.Teal => Color.FromArgb("#006A6A"),
            ThemeSeedColor.Green => Color.FromArgb("#386A20"),
            ThemeSeedColor.Brown => Color.FromArgb("#7D5260"),
            ThemeSeedColor.Red => Color.FromArgb("#B3261E"),
            _ => throw new ArgumentOutOfRangeException(nameof(seedColor))
        };

        static void HookApplication() {
            var application = Application.Current;
            if(application == null || application == hookedApplication)
                return;
            hookedApplication = application;
            application.RequestedThemeChanged += (_, _) => themeChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
