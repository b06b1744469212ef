using System.Threading.Tasks;

namespace DorleVan.Contracts.Services.Analytics
{
    /// <summary>
    /// Service definition to show a dialog letting the user opt in or out of the collection and evaluation of analytics events.
    /// </summary>
    public interface IAnalyticsDialogService
    {
        /// <summary>
        /// Task to handle showing the opt in dialog for the analytics.
        /// </summary>
        Task HandleShowOptInDialogAsync();
    }
}
