/*
 * HTML widget contract; all members come from IDownloadableWidgetViewModel.
 */
namespace DorleVan.Shared.ViewModels;

public interface IHtmlWidgetViewModel : IDownloadableWidgetViewModel
{
}
