/*
 * Declares a timer whose Begin returns a handle and whose EventSignals emit analytics event types.
 */
using System;
using DorleVan.Models.Analytics;

namespace DorleVan.Contracts.Services.Analytics
{
    public interface IAnalyticsEventTimer
    {
        IDisposable Begin();

        IObservable<AnalyticsEventType> EventSignals { get; }
    }
}
