/*
 * Text widget carousel contract; all members come from IWebTextCarouselViewModel.
 */
namespace DorleVan.Shared.ViewModels;

public interface ITextWidgetCarouselViewModel : IWebTextCarouselViewModel
{
}
