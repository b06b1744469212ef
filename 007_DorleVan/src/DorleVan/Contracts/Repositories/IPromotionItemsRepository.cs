/*
 * Declares a disposable contract for promotion items, exposing the items, a swipe interval, a
 * presence flag and banner ratios as observables.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using DorleVan.Models.Promotions;

namespace DorleVan.Contracts.Repositories
{
    public interface IPromotionItemsRepository : IDisposable
    {
        IObservable<IList<PromotionItem>> GetPromotionItems();

        IObservable<int> GetSwipeInterval();

        IObservable<bool> HasPromotionItems();

        /// <summary>
        /// Emits an unnamed tuple of three floats.
        /// </summary>
        IObservable<(float, float, float)> GetBannerRatios();

        IObservable<Unit> UpdatePromotions(string language);
    }
}
