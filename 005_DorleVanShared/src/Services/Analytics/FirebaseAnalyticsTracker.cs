/*
 * Forwards analytics events to Firebase Analytics. Normal events are logged straight away; a
 * BeginTimed event is stored with its start time, and an EndTimed event with the same name logs
 * that stored event with its duration added. IsEnabled switches Firebase collection itself, and
 * Dispose ends the subscription and releases the Firebase instance.
 */
using Plugin.Firebase.Analytics;
using DorleVan.Shared.Models.Analytics;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;

using static System.Reactive.Linq.Observable;

namespace DorleVan.Shared.Services.Analytics;

public sealed class FirebaseAnalyticsTracker : IAnalyticsTracker, IDisposable
{
    private const string ElapsedTime = "elapsedTime";

    private readonly CompositeDisposable _disposables;
    private readonly IFirebaseAnalytics _firebaseAnalytics;
    /// <summary>
    /// Pending timed events with their Unix start time in milliseconds; an entry stays until an
    /// EndTimed event with the same name arrives.
    /// </summary>
    private readonly IList<(AnalyticsEvent analyticsEvent, long dateTimeMilliseconds)> _timedEvents;

    public FirebaseAnalyticsTracker(IAnalyticsService analyticsService, IFirebaseAnalytics firebaseAnalytics)
    {
        _disposables = new CompositeDisposable();
        _firebaseAnalytics = firebaseAnalytics;
        _timedEvents = new List<(AnalyticsEvent analyticsEvent, long dateTimeMilliseconds)>();

        analyticsService.Events.SubscribeSafe(HandleLogEvent).DisposeWith(_disposables);
    }

    private void HandleLogEvent(AnalyticsEvent analyticsEvent)
    {
        switch (analyticsEvent.Type)
        {
            case AnalyticsEventType.Normal:
                LogEvent(analyticsEvent);
                break;

            case AnalyticsEventType.BeginTimed:
                TimeEvent(analyticsEvent);
                break;

            case AnalyticsEventType.EndTimed:
                LogTimedEvent(analyticsEvent);
                break;

            default:
                throw new ArgumentOutOfRangeException($"Unknown type {analyticsEvent.Type} of {nameof(AnalyticsEvent)}");
        }
    }

    private void LogEvent(AnalyticsEvent analyticsEvent) =>
        _firebaseAnalytics.LogEvent(analyticsEvent.Name, analyticsEvent.Parameters);

    private void TimeEvent(AnalyticsEvent analyticsEvent) =>
        _timedEvents.Add((analyticsEvent, DateTimeOffset.Now.ToUnixTimeMilliseconds()));

    private void LogTimedEvent(AnalyticsEvent analyticsEvent)
    {
        // An end with no stored begin of the same name is ignored. The event sent is the stored
        // begin event, so its parameters are used, with "elapsedTime" added: a begin at 1000 ms
        // and an end at 4500 ms give 3500.
        if (_timedEvents.TryRemoveLast(x => x.analyticsEvent.Name == analyticsEvent.Name, out var timedEvent))
        {
            var (endedEvent, beginDateTimeMilliseconds) = timedEvent;
            endedEvent.Parameters[ElapsedTime] =
                DateTimeOffset.Now.ToUnixTimeMilliseconds() - beginDateTimeMilliseconds;
            LogEvent(endedEvent);
        }
    }

    /// <summary>
    /// Write-only: it sets Firebase's collection flag directly and keeps no copy of it.
    /// </summary>
    public bool IsEnabled
    {
        set => _firebaseAnalytics.IsAnalyticsCollectionEnabled = value;
    }

    public void Dispose()
    {
        _disposables?.Dispose();
        _firebaseAnalytics?.Dispose();
    }
}
