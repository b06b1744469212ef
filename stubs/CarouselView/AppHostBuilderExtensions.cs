// Stand-in for CarouselView.Maui's UseMauiCarouselView: CarouselViewControl is a MAUI CarouselView, so there is nothing to register.
using Microsoft.Maui.Hosting;

namespace CarouselView {
    public static class AppHostBuilderExtensions {
        public static MauiAppBuilder UseMauiCarouselView(this MauiAppBuilder builder) => builder;
    }
}
