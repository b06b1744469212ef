// Stand-in for DevExpress.Maui's UseDevExpress: registers the DevExpress MVVM services of part 001.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using DevExpress.Maui.Core;
using DevExpress.Maui.Mvvm;

namespace DevExpress.Maui {
    public static class AppHostBuilderExtensions {
        /// <summary>
        /// No localized DevExpress strings ship here, so useLocalization changes nothing.
        /// </summary>
        public static MauiAppBuilder UseDevExpress(this MauiAppBuilder builder, bool useLocalization = false) {
            builder.Services.AddSingleton<INavigationService, NavigationService>();
            builder.Services.AddSingleton<IPrintService, PrintService>();
            builder.Services.AddSingleton<ISaveFilePicker, SaveFilePicker>();
            return builder;
        }
    }
}
