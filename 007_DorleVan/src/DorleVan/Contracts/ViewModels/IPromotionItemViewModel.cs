/*
 * Contract for one promotion entry, with an id, display fields and the ability to be copied.
 */
namespace DorleVan.Contracts.ViewModels
{
    public interface IPromotionItemViewModel : ICanBeCopied<IPromotionItemViewModel>
    {
        /// <summary>
        /// Compares content separately from reference equality.
        /// </summary>
        bool ContentEquals(IPromotionItemViewModel other);
        long PromotionItemId { get; }
        string ImageUrl { get; }
        string Title { get; }
        string Date { get; }
        string Info { get; }
        string PromotionType { get; }
        bool ShowsInfo { get; }
    }
}
