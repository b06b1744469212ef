/*
 * Contract for updating and reading translation settings and reporting whether a fetch is in
 * progress.
 */
using System;
using System.Reactive;

using DorleVan.Models.Settings;

namespace DorleVan.Contracts.Repositories
{
    public interface ITranslationsRepository : IDisposable
    {
        IObservable<Unit> UpdateTranslations();
        IObservable<TranslationSettings> GetTranslations();
        IObservable<bool> IsFetchingData { get; }
    }
}
