// Stand-in for CommunityToolkit.Maui's UseMauiCommunityToolkit: the snackbar needs no platform setup here, so there is nothing to register.
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui {
    public static class AppBuilderExtensions {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}
