/*
 * Takes foreground and background transition calls and exposes IsInBackground as an observable
 * flag.
 */
using System;

namespace DorleVan.Contracts.Services.Lifecycle
{
    public interface ILifecycleService
    {
        void WillEnterForeground();

        void DidEnterBackground();


        IObservable<bool> IsInBackground { get; }
    }
}
