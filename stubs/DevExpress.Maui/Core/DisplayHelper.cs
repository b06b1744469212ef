// Stand-in for DevExpress.Maui.Core's DisplayHelper: the main display's size in device-independent units, read from MAUI's DeviceDisplay.
using Microsoft.Maui.Devices;

namespace DevExpress.Maui.Core.Internal {
    public static class DisplayHelper {
        static EventHandler<DisplayInfoChangedEventArgs> mainDisplayInfoChanged;
        static bool hooked;

        /// <summary>
        /// Raised when DeviceDisplay reports a new main display info. Without a platform display
        /// (plain .NET) it is never raised.
        /// </summary>
        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged {
            add {
                Hook();
                mainDisplayInfoChanged += value;
            }
            remove => mainDisplayInfoChanged -= value;
        }

        public static double CurrentScreenWidth => Read(info => info.Width / Density(info));
        public static double CurrentScreenHeight => Read(info => info.Height / Density(info));
        internal static bool IsLandscape => CurrentScreenWidth > CurrentScreenHeight;

        static double Density(DisplayInfo info) => info.Density > 0 ? info.Density : 1;

        /// <summary>
        /// Without a platform display (plain .NET) DeviceDisplay throws; the size is then 0.
        /// </summary>
        static double Read(Func<DisplayInfo, double> selector) {
            try {
                return selector(DeviceDisplay.Current.MainDisplayInfo);
            } catch(Exception) {
                return 0;
            }
        }

        static void Hook() {
            if(hooked)
                return;
            hooked = true;
            try {
                DeviceDisplay.Current.MainDisplayInfoChanged += (sender, e) => mainDisplayInfoChanged?.Invoke(sender, e);
            } catch(Exception) {
            }
        }
    }
}
