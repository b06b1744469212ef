/*
 * Lifecycle hub: three notification methods report foreground, background and view closing, and
 * these are read back as background-state and closed-view-id observables.
 */
using System;

namespace DorleVan.Shared.Services.Lifecycle
{
    public interface ILifecycleService
    {
        IObservable<bool> IsInBackground { get; }

        IObservable<string> ClosedViewSignals { get; }

        void WillEnterForeground();

        void DidEnterBackground();

        void DidCloseView(string viewIdentifier);
    }
}
