/*
 * Provides a view model for HTML widgets that adds nothing to DownloadableWidgetViewModel beyond
 * passing the widget and its optional services through to the base constructor and then calling
 * Initialize.
 */
using System.Reactive.Concurrency;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Download;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.Widgets;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Editions.Widgets;
using DorleVan.Models.Signals;
using DorleVan.Utility;
using Splat;

namespace DorleVan.ViewModels
{
    public sealed class HtmlWidgetViewModel : DownloadableWidgetViewModel, IHtmlWidgetViewModel
    {
        public HtmlWidgetViewModel(
            Widget widget,
            IAnalyticsService analyticsService = null,
            IDownloadFileService downloadFileService = null,
            IFileService fileService = null,
            IAnalyticsEventTimer analyticsEventTimer = null,
            IScheduler bindingScheduler = null) : base(
            widget,
            analyticsService,
            downloadFileService,
            fileService,
            analyticsEventTimer,
            bindingScheduler)
        {
            // Runs only after the base constructor has received the widget and every service.
            Initialize();
        }
    }
}
