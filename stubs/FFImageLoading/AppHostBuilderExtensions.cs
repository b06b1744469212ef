// Stand-in for FFImageLoading.Maui's UseFFImageLoading: makes the shared ImageService available as a service.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace FFImageLoading.Maui {
    public static class AppHostBuilderExtensions {
        public static MauiAppBuilder UseFFImageLoading(this MauiAppBuilder builder) {
            builder.Services.AddSingleton(ImageService.Instance);
            return builder;
        }
    }
}
