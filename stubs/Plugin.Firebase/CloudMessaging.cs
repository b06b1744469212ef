// Stand-in for Plugin.Firebase's cloud messaging: a push token made on the device, and notifications that reach the app only when the platform side hands them in; nothing is sent or received over a network.
using System.Security.Cryptography;
using Plugin.Firebase.CloudMessaging.EventArgs;

namespace Plugin.Firebase.CloudMessaging {
    public sealed class FCMNotification {
        public FCMNotification(string body = null, string title = null, IDictionary<string, string> data = null) {
            this.body = body;
            this.title = title;
            Data = data;
        }

        readonly string body;
        readonly string title;

        /// <summary>
        /// The given body, else Data["body"], else "".
        /// </summary>
        public string Body => body ?? (Data != null && Data.TryGetValue("body", out var value) ? value : "");
        /// <summary>
        /// The given title, else Data["title"], else "".
        /// </summary>
        public string Title => title ?? (Data != null && Data.TryGetValue("title", out var value) ? value : "");
        public IDictionary<string, string> Data { get; }
    }

    public interface IFirebaseCloudMessaging : IDisposable {
        Task CheckIfValidAsync();
        Task<string> GetTokenAsync();
        event EventHandler<FCMTokenChangedEventArgs> TokenChanged;
        event EventHandler<FCMNotificationReceivedEventArgs> NotificationReceived;
        event EventHandler<FCMNotificationTappedEventArgs> NotificationTapped;
    }

    public class FirebaseCloudMessagingImplementation : IFirebaseCloudMessaging {
        static readonly Lazy<FirebaseCloudMessagingImplementation> instance = new(() => new FirebaseCloudMessagingImplementation());
        readonly Lazy<string> token = new(() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_'));

        public static FirebaseCloudMessagingImplementation Instance => instance.Value;
        /// <summary>
        /// The notification channel the platform posts notifications to.
        /// </summary>
        public static string ChannelId { get; set; }

        /// <summary>
        /// Nothing to set up: there is no messaging service.
        /// </summary>
        public static void Initialize() {
        }

        /// <summary>
        /// No delivery metrics exist here, so there is nothing to export.
        /// </summary>
        public static void ExportDeliveryMetricsToBigQuery(bool export) {
        }

        /// <summary>
        /// The token made here never changes, so this is never raised.
        /// </summary>
#pragma warning disable CS0067
        public event EventHandler<FCMTokenChangedEventArgs> TokenChanged;
#pragma warning restore CS0067
        public event EventHandler<FCMNotificationReceivedEventArgs> NotificationReceived;
        public event EventHandler<FCMNotificationTappedEventArgs> NotificationTapped;

        /// <summary>
        /// Messaging needs no service here, so it is always usable.
        /// </summary>
        public Task CheckIfValidAsync() => Task.CompletedTask;

        /// <summary>
        /// A random token made on first use, the same for the life of this instance.
        /// </summary>
        public Task<string> GetTokenAsync() => Task.FromResult(token.Value);

        /// <summary>
        /// Called by the platform when a notification arrives while the app runs.
        /// </summary>
        public void OnNotificationReceived(FCMNotification notification) =>
            NotificationReceived?.Invoke(this, new FCMNotificationReceivedEventArgs(notification));

        /// <summary>
        /// Called by the platform when the user taps a notification.
        /// </summary>
        public void OnNotificationTapped(FCMNotification notification) =>
            NotificationTapped?.Invoke(this, new FCMNotificationTappedEventArgs(notification));

        public void Dispose() {
        }
    }
}

namespace Plugin.Firebase.CloudMessaging.EventArgs {
    public sealed class FCMTokenChangedEventArgs(string token) : System.EventArgs {
        public string Token { get; } = token;
    }

    public sealed class FCMNotificationReceivedEventArgs(FCMNotification notification) : System.EventArgs {
        public FCMNotification Notification { get; } = notification;
    }

    public sealed class FCMNotificationTappedEventArgs(FCMNotification notification) : System.EventArgs {
        public FCMNotification Notification { get; } = notification;
    }
}
