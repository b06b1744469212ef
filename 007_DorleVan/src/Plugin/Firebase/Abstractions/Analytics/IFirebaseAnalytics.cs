using System.Collections.Generic;

namespace Plugin.Firebase.Abstractions.Analytics
{
    /// <summary>
    /// Disposable, so whoever creates the instance owns its release.
    /// </summary>
    public interface IFirebaseAnalytics : System.IDisposable
    {
        void LogEvent(string eventName, IDictionary<string, object> parameters);

        /// <summary>
        /// Tuple form of the parameters. Each item pairs a parameter name with its value.
        /// </summary>
        void LogEvent(string eventName, params (string, object)[] parameters);

        /// <summary>
        /// Analytics collection enabled
        /// </summary>
        /// <value>true or false</value>
        /// <remarks>Disables Analytics collection. Use setAnalyticsCollectionEnabled(false).  Disabling Analytics will prevent the collection and upload of Analytics data when an app instance is running. </remarks>
        bool IsAnalyticsCollectionEnabled { set; }
    }
}
