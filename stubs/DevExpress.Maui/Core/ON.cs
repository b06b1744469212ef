// Stand-in for DevExpress.Maui.Core's ON helper: picks a value by display size class or by orientation.
using Microsoft.Maui.Graphics;
using DevExpress.Maui.Core.Internal;

namespace DevExpress.Maui.Core {
    public static class ON {
        // Thresholds in device-independent units, as (shorter side, longer side) of the screen.
        public static Size DefaultScreenSmallThreshold { get; } = new(320, 568);
        public static Size DefaultScreenMediumThreshold { get; } = new(375, 667);
        public static Size DefaultScreenLargeThreshold { get; } = new(600, 960);
        public static Size DefaultScreenExtraLargeThreshold { get; } = new(840, 1200);

        /// <summary>
        /// Picks by the whole screen: a class applies when both sides reach its threshold. The
        /// values run from extra small to extra large; an unset class falls back to the nearest
        /// smaller set one, then to the nearest larger one.
        /// </summary>
        public static object DisplaySizeCore(object unset, object extraSmall, object small, object medium, object large, object extraLarge,
            Size smallThreshold, Size mediumThreshold, Size largeThreshold, Size extraLargeThreshold) {
            var width = DisplayHelper.CurrentScreenWidth;
            var height = DisplayHelper.CurrentScreenHeight;
            var screen = new Size(Math.Min(width, height), Math.Max(width, height));
            bool Reaches(Size threshold) => screen.Width >= threshold.Width && screen.Height >= threshold.Height;
            var index = Reaches(extraLargeThreshold) ? 4 : Reaches(largeThreshold) ? 3 : Reaches(mediumThreshold) ? 2 : Reaches(smallThreshold) ? 1 : 0;
            return Pick(unset, index, extraSmall, small, medium, large, extraLarge);
        }

        /// <summary>
        /// Picks by one screen dimension against single-dimension thresholds, with the same
        /// fallback as DisplaySizeCore.
        /// </summary>
        public static object ScreenSizeCore(double screenSize, object unset, object extraSmall, object small, object medium, object large, object extraLarge,
            double smallThreshold, double mediumThreshold, double largeThreshold, double extraLargeThreshold) {
            var index = screenSize >= extraLargeThreshold ? 4 : screenSize >= largeThreshold ? 3 : screenSize >= mediumThreshold ? 2 : screenSize >= smallThreshold ? 1 : 0;
            return Pick(unset, index, extraSmall, small, medium, large, extraLarge);
        }

        /// <summary>
        /// The landscape value when the main display is wider than high; an unset value falls
        /// back to the other one.
        /// </summary>
        public static object Orientation(object portrait, object landscape) {
            var unset = MarkupExtensionBase.Unset;
            var chosen = DisplayHelper.IsLandscape ? landscape : portrait;
            var other = DisplayHelper.IsLandscape ? portrait : landscape;
            return chosen != unset ? chosen : other != unset ? other : null;
        }

        /// <summary>
        /// Calls the handler with the owner each time the main display turns between portrait and
        /// landscape; disposing the result stops it.
        /// </summary>
        public static IDisposable OrientationChanged(object owner, Action<object> handler) {
            var wasLandscape = DisplayHelper.IsLandscape;
            EventHandler<Microsoft.Maui.Devices.DisplayInfoChangedEventArgs> onChanged = (_, _) => {
                var isLandscape = DisplayHelper.IsLandscape;
                if(isLandscape == wasLandscape)
                    return;
                wasLandscape = isLandscape;
                handler(owner);
            };
            DisplayHelper.MainDisplayInfoChanged += onChanged;
            return new Unsubscriber(() => DisplayHelper.MainDisplayInfoChanged -= onChanged);
        }

        static object Pick(object unset, int index, params object[] values) {
            for(var i = index; i >= 0; i--)
                if(values[i] != unset)
                    return values[i];
            for(var i = index + 1; i < values.Length; i++)
                if(values[i] != unset)
                    return values[i];
            return null;
        }

        sealed class Unsubscriber(Action unsubscribe) : IDisposable {
            Action unsubscribe = unsubscribe;
            public void Dispose() {
                unsubscribe?.Invoke();
                unsubscribe = null;
            }
        }
    }
}
