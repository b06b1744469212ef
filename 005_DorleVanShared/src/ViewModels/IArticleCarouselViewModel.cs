/*
 * Article carousel contract; all members come from IWebTextCarouselViewModel.
 */
namespace DorleVan.Shared.ViewModels;

public interface IArticleCarouselViewModel : IWebTextCarouselViewModel
{
}
