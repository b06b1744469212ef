/*
 * Relays app lifecycle calls as push notifications: foreground and background transitions become
 * false and true on one stream, and closed views become their identifier strings on another.
 */
using System;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Reactive;
using System.Reactive.Concurrency;

using DorleVan.Contracts.Services.Lifecycle;

namespace DorleVan.Services.Lifecycle
{
    public sealed class LifecycleService : ILifecycleService
    {
        /// <summary>
        /// A plain Subject keeps no last value, so a late subscriber hears nothing until the next
        /// transition.
        /// </summary>
        private readonly ISubject<bool> _isInBackgroundSubject;
        private readonly ISubject<string> _closedViewSignalsSubject;


        public LifecycleService()
        {
            _isInBackgroundSubject = new Subject<bool>();
            _closedViewSignalsSubject = new Subject<string>();
        }


        public void WillEnterForeground ()
        {
            _isInBackgroundSubject.OnNext(false);
        }

        public void DidEnterBackground ()
        {
            _isInBackgroundSubject.OnNext(true);
        }

        public void DidCloseView (string viewIdentifier)
        {
            _closedViewSignalsSubject.OnNext(viewIdentifier);
        }


        /// <summary>
        /// AsObservable hides the subject, so consumers can subscribe but cannot push values.
        /// </summary>
        public IObservable<bool> IsInBackground { get { return _isInBackgroundSubject.AsObservable(); } }

        public IObservable<string> ClosedViewSignals { get { return _closedViewSignalsSubject.AsObservable(); } }

    }
}
