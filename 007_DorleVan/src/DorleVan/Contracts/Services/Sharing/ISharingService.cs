/*
 * Shares the app, signalling completion through a single Unit observable.
 */
using System;
using System.Reactive;

namespace DorleVan.Contracts.Services.Sharing
{
    public interface ISharingService
    {
        IObservable<Unit> ShareApp();
    }
}
