/*
 * Downloaded covers contract; all members come from ICoversViewModel.
 */
namespace DorleVan.Shared.ViewModels;

public interface IDownloadedCoversViewModel : ICoversViewModel
{
}
