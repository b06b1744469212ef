/*
 * Defines the contract for an auto-swiping promotion carousel with a read-write position, a swipe
 * interval and the item view models.
 */
using DynamicData;
using DorleVan.Shared.Models.Promotions;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;

namespace DorleVan.Shared.ViewModels;

public interface IPromotionCarouselViewModel : IReactiveObject, IEnableLogger, IDisposable, IActivatableViewModel
{
    /// <summary>
    /// Read-write, so both the view and the view model move it.
    /// </summary>
    public int CarouselPosition { get; set; }

    public int SwipeInterval { get; }

    public IList<IPromotionItemViewModel> PromotionItemViewModels { get; }
}
