/*
 * Provides a store URL and an App Store track id as observables.
 */
using System;

namespace DorleVan.Shared.Services.Sharing
{
    public interface IStoreUrlProvider
    {
        IObservable<string> GetUrl();
        IObservable<string> GetAppstoreTrackId();
    }
}
