/*
 * Holds a hot stream of analytics event-type signals fed through a private subject, into which
 * SignalTimedEnd pushes TimedEnd.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Lifecycle;
using DorleVan.Models.Analytics;

namespace DorleVan.Services.Analytics
{
    public sealed class AnalyticsEventTimer : IAnalyticsEventTimer
    {
        readonly ILifecycleService _lifecycleService;
        readonly ISubject<AnalyticsEventType> _eventSignalsSubject;

        public AnalyticsEventTimer(
            ILifecycleService lifecycleService)
        {
            _lifecycleService = lifecycleService;
            _eventSignalsSubject = new Subject<AnalyticsEventType>();
        }

        /// <summary>
        /// DistinctUntilChanged drops repeats per subscriber, so two TimedEnd signals in a row
        /// reach an observer once; each read of this property builds a new pipeline.
        /// </summary>
        public IObservable<AnalyticsEventType> EventSignals => _eventSignalsSubject
            .DistinctUntilChanged();

        void SignalTimedEnd()
        {
            _eventSignalsSubject.OnNext(AnalyticsEventType.TimedEnd);
        }
    }
}
