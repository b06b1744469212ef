// Stand-in for Microsoft.Maui.Controls.Compatibility: UseMauiCompatibility and Forms.Init; there are no Xamarin.Forms renderers to set up here.
using Microsoft.Maui;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls.Compatibility.Hosting {
    public static class AppHostBuilderExtensions {
        public static MauiAppBuilder UseMauiCompatibility(this MauiAppBuilder builder) => builder;
    }
}

namespace Microsoft.Maui.Controls.Compatibility {
    public static class Forms {
        /// <summary>
        /// The context of the last Init.
        /// </summary>
        public static IMauiContext MauiContext { get; private set; }

        public static void Init(IMauiContext context) {
            MauiContext = context ?? throw new ArgumentNullException(nameof(context));
        }
    }
}
