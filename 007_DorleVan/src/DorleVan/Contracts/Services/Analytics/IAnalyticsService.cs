/*
 * Declares a service with a write-only enabled flag, a TrackEvent method and an Events observable
 * of analytics events.
 */
using System;
using DorleVan.Models.Analytics;

namespace DorleVan.Contracts.Services.Analytics
{
    public interface IAnalyticsService
    {
        bool IsEnabled { set; }

        void TrackEvent(AnalyticsEvent analyticsEvent);

        IObservable<AnalyticsEvent> Events { get; }
    }
}
