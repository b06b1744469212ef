/*
 * Provides a store URL asynchronously as an observable string.
 */
using System;

namespace DorleVan.Contracts.Services.Sharing
{
    public interface IStoreUrlProvider
    {
        IObservable<string> GetUrl();
    }
}
