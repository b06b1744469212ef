/*
 * Declares a disposable cover repository keyed by edition id: Get methods return observables of
 * covers, Fetch methods return Unit observables signalling completion, and Persist and Delete
 * methods run synchronously.
 */
using System;
using System.Collections.Generic;
using System.Reactive;

using DorleVan.Models;
using DorleVan.Models.Categories;
using DorleVan.Models.Covers;

namespace DorleVan.Contracts.Repositories
{
    public interface ICoversRepository : IDisposable
    {
        IObservable<IList<Cover>> GetAllCovers();

        /// <summary>
        /// Selection depends on both the category and the MainViewTab, the same pair the page Fetch
        /// methods take.
        /// </summary>
        IObservable<IList<Cover>> GetCoversBy(CoverCategory category, MainViewTab tab);

        IObservable<IList<Cover>> GetDownloadedCovers();

        IObservable<IList<Cover>> GetLeastRecentlyOpenedCovers();

        IObservable<Cover> GetCover(long editionId);

        IObservable<Unit> FetchCoversPageBy(CoverCategory category, MainViewTab tab);

        IObservable<Unit> FetchNextCoversPageBy(CoverCategory category, MainViewTab tab);

        IObservable<Unit> FetchCover(long editionId);

        IObservable<Unit> FetchCoverIfNotAvailable(long editionId);

        /// <summary>
        /// Takes an explicit DateTimeOffset, so the caller decides which time is stored.
        /// </summary>
        IObservable<Unit> UpdateCoversLastOpenedDate(long editionId, DateTimeOffset date);

        /// <returns>Returns true if is fetching data, false otherwise</returns>
        IObservable<bool> IsFetchingData { get; }

        void PersistCovers(params Cover[] covers);

        void DeleteAllCoversPages();

        void DeleteAllUserCoversPages();

        /// <summary>
        /// A synchronous bool check rather than an observable, usable where an answer is needed at
        /// once.
        /// </summary>
        bool IsCoverOfFirstPage(long editionId, CoverCategory category);

        /// <summary>
        /// Takes a language string.
        /// </summary>
        void MigrateToMigrationV3IdPrefix(string language);
    }
}
