// Stand-in for Plugin.Firebase's analytics: events are written to the debug output while collection is on, and sent nowhere.
using System.Diagnostics;

namespace Plugin.Firebase.Analytics {
    public interface IFirebaseAnalytics : IDisposable {
        void LogEvent(string eventName, IDictionary<string, object> parameters);
        bool IsAnalyticsCollectionEnabled { get; set; }
    }

    public class FirebaseAnalyticsImplementation : IFirebaseAnalytics {
        public bool IsAnalyticsCollectionEnabled { get; set; } = true;

        public void LogEvent(string eventName, IDictionary<string, object> parameters) {
            ArgumentException.ThrowIfNullOrEmpty(eventName);
            if(!IsAnalyticsCollectionEnabled)
                return;
            var values = parameters == null ? "" : string.Join(", ", parameters.Select(x => $"{x.Key}={x.Value}"));
            Debug.WriteLine($"[analytics] {eventName} {values}");
        }

        public void Dispose() {
        }
    }
}
