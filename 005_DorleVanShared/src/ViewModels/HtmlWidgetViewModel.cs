/*
 * View model for an HTML widget that adds no behaviour of its own: all download, file and
 * analytics work comes from DownloadableWidgetViewModel. The constructor forwards the widget and
 * any optional dependencies unchanged, then calls Initialize.
 */
using System.Reactive.Concurrency;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Download;
using DorleVan.Shared.Services.File;

namespace DorleVan.Shared.ViewModels
{
	public sealed class HtmlWidgetViewModel : DownloadableWidgetViewModel, IHtmlWidgetViewModel
	{
		#region Constructors

		public HtmlWidgetViewModel(Widget widget, IAnalyticsService? analyticsService = null, IDownloadFileService? downloadFileService = null, IFileService? fileService = null, IAnalyticsEventTimer? analyticsEventTimer = null, IScheduler? bindingScheduler = null)
			: base(widget, analyticsService, downloadFileService, fileService, analyticsEventTimer, bindingScheduler)
		{
			Initialize();
		}

		#endregion
	}
}
