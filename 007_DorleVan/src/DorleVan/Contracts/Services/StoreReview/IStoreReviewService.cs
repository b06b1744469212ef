/*
 * Contract that initializes from the main activator and opens the store review page.
 */
using System.Threading.Tasks;
using ReactiveUI;

namespace DorleVan.Contracts.Services.StoreReview
{
    public interface IStoreReviewService
    {
        Task InitializeAsync(ViewModelActivator mainActivator);
        Task OpenStoreReviewPageAsync();   
    }
}
