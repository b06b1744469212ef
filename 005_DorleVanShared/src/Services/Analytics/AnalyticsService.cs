/*
 * Relays tracked events to subscribers of Events through one subject, dropping them while
 * IsEnabled is false; the flag is checked per event, so toggling takes effect at once and nothing
 * is buffered.
 */
using System;
using System.Reactive.Subjects;
using DorleVan.Shared.Models.Analytics;

using static System.Reactive.Linq.Observable;

namespace DorleVan.Shared.Services.Analytics;

public sealed class AnalyticsService : IAnalyticsService
{
    private readonly ISubject<AnalyticsEvent> _eventsSubject;

    public AnalyticsService() => _eventsSubject = new Subject<AnalyticsEvent>();

    public void TrackEvent(AnalyticsEvent analyticsEvent) => _eventsSubject.OnNext(analyticsEvent);

    public bool IsEnabled { private get; set; }

    public IObservable<AnalyticsEvent> Events => _eventsSubject.Where(_ => IsEnabled);
}
