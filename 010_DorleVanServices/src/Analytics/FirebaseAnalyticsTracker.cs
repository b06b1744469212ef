/*
 * Forwards events from the analytics service to Firebase Analytics. Simple events are logged at
 * once. A TimedStart event is stored with its start time in milliseconds, and a later TimedEnd
 * with the same name logs that stored start event with the elapsed time added. The subscription
 * and the Firebase instance are released together on Dispose.
 */
using Plugin.Firebase.Analytics;
using DorleVan.Models.Analytics;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using DorleVan.Contracts.Services.Analytics;

namespace DorleVan.Services.Analytics
{
    public sealed class FirebaseAnalyticsTracker : IAnalyticsTracker, IDisposable
    {
        const string ElapsedTime = "elapsedTime";

        readonly CompositeDisposable _disposables;
        readonly IFirebaseAnalytics _firebaseAnalytics;
        /// <summary>
        /// Pending timed starts, each paired with its Unix-millisecond start time.
        /// </summary>
        readonly IList<(AnalyticsEvent analyticsEvent, long startTime)> _timedEvents;

        public FirebaseAnalyticsTracker(
            IAnalyticsService analyticsService,
            IFirebaseAnalytics firebaseAnalytics)
        {
            _disposables = new CompositeDisposable();
            _firebaseAnalytics = firebaseAnalytics;

            _timedEvents = new List<(AnalyticsEvent analyticsEvent, long startTime)>();

            analyticsService
                .Events
                .SubscribeSafe(HandleLogEvent)
                .DisposeWith(_disposables);
        }

        void HandleLogEvent(AnalyticsEvent analyticsEvent)
        {
            switch (analyticsEvent.Type)
            {
                case AnalyticsEventType.Simple:
                    LogEvent(analyticsEvent);
                    break;

                case AnalyticsEventType.TimedStart:
                    TimeEvent(analyticsEvent);
                    break;

                case AnalyticsEventType.TimedEnd:
                    LogTimedEvent(analyticsEvent);
                    break;

                default:
                    // Any event type beyond the three handled here throws rather than being
                    // ignored.
                    throw new ArgumentOutOfRangeException($"Unknown type {analyticsEvent.Type} of {nameof(AnalyticsEvent)}");
            }
        }

        void LogEvent(AnalyticsEvent analyticsEvent)
        {
            _firebaseAnalytics.LogEvent(
                analyticsEvent.Name,
                analyticsEvent.Parameters);
        }

        void TimeEvent(AnalyticsEvent analyticsEvent) {
            _timedEvents.Add((analyticsEvent, DateTimeOffset.Now.ToUnixTimeMilliseconds()));
        }

        void LogTimedEvent(AnalyticsEvent analyticsEvent) 
        {
            // A TimedEnd with no stored start of the same name logs nothing; otherwise the stored
            // start event, not the end event, is what gets sent.
            if (_timedEvents.TryRemoveLast(x => x.analyticsEvent.Name == analyticsEvent.Name, out var timedEvent))
            {
                var storedEvent = timedEvent.analyticsEvent;
                // Example: start stored at 1000 ms and end at 3500 ms give an elapsedTime of 2500;
                // this writes into the start event's own Parameters.
                storedEvent.Parameters[ElapsedTime] = DateTimeOffset.Now.ToUnixTimeMilliseconds() - timedEvent.startTime;
                LogEvent(storedEvent);
            }
        }

        public bool IsEnabled
        {
            // Set-only; the value goes straight to Firebase's collection switch.
            set => _firebaseAnalytics.IsAnalyticsCollectionEnabled = value;
        }

        public void Dispose()
        {
            _disposables?.Dispose();
            _firebaseAnalytics?.Dispose();
        }
    }
}
