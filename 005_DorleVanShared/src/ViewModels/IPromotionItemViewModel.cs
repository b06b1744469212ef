/*
 * Defines the contract for one promotion item that exposes its data, display texts, an info flag
 * and a tap command.
 */
using Genesis.Logging;
using DorleVan.Shared.Models.Promotions;
using ReactiveUI;
using System.Reactive;

namespace DorleVan.Shared.ViewModels;

public interface IPromotionItemViewModel : ICanBeCopied<IPromotionItemViewModel>
{
    /// <summary>
    /// The parameter is nullable, so callers may pass null.
    /// </summary>
    public bool ContentEquals(IPromotionItemViewModel? other);

    public PromotionItem PromotionItem { get; }

    public string? ImageUrl { get; }

    public string? Title { get; }

    public string? Date { get; }

    public string? Info { get; }

    public bool ShowsInfo { get; }

    public ReactiveCommand<Unit, Unit> HandleItemTappedCommand { get; }
}
