/*
 * Builds the MAUI app for embedding in a host. It registers compatibility, community toolkit,
 * DevExpress, carousel and image-loading support, plus one custom font, on a single builder. It
 * then lets the caller's optional callback adjust that builder before Build produces the app.
 */
using System;
using CarouselView;
using CommunityToolkit.Maui;
using DevExpress.Maui;
using Microsoft.Maui.Controls.Compatibility.Hosting;
using Microsoft.Maui.Controls.Embedding;
using Microsoft.Maui.Hosting;
using DevExpress.Maui.CollectionView;
using FFImageLoading.Maui;
using Microsoft.Maui;

namespace DorleVan.Shared;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp(Action<MauiAppBuilder> additional = null)
    {
        var builder = MauiApp.CreateBuilder();

        builder
            .UseMauiEmbeddedApp<App>()
            .UseMauiCompatibility()
            .UseMauiCommunityToolkit()
            .UseDevExpress(false)
            .UseDevExpressCollectionView()
            .UseMauiCarouselView()
            .UseFFImageLoading()
            .ConfigureFonts(fonts => { fonts.AddFont("custom.ttf", "custom"); });

        DevExpress.Maui.CollectionView.Initializer.Init();

        // With no callback passed, the app is built with the default setup unchanged.
        additional?.Invoke(builder);

        return builder.Build();
    }
}
