/*
 * Collects tracked analytics events in one subject and republishes them to subscribers such as
 * trackers, gated by IsEnabled.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Models.Analytics;

namespace DorleVan.Services.Analytics
{
    public sealed class AnalyticsService : IAnalyticsService
    {
        readonly ISubject<AnalyticsEvent> _eventsSubject;

        public AnalyticsService()
        {
            _eventsSubject = new Subject<AnalyticsEvent>();
        }

        public void TrackEvent(AnalyticsEvent analyticsEvent)
        {
            _eventsSubject.OnNext(analyticsEvent);
        }

        public bool IsEnabled { private get; set; }

        /// <summary>
        /// IsEnabled is checked per event at delivery, so events tracked while it is false are
        /// dropped, not queued.
        /// </summary>
        public IObservable<AnalyticsEvent> Events => _eventsSubject.Where(_ => IsEnabled);
    }
}
