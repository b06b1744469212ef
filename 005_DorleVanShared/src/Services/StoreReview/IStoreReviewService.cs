/*
 * Initialised with the main ViewModelActivator; separately opens the store review page.
 */
using System.Threading.Tasks;
using ReactiveUI;

namespace DorleVan.Shared.Services.StoreReview
{
    public interface IStoreReviewService
    {
        Task InitializeAsync(ViewModelActivator mainActivator);

        Task OpenStoreReviewPageAsync();
    }
}
