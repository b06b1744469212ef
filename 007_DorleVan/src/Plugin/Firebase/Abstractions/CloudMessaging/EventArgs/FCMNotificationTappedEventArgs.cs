namespace Plugin.Firebase.Abstractions.CloudMessaging.EventArgs
{
    /// <summary>
    /// Use to check when the user tap to some push notification.
    /// </summary>
    public sealed class FCMNotificationTappedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FCMNotificationTappedEventArgs"/> class.
        /// </summary>
        /// <param name="notification">The notification receive.</param>
        public FCMNotificationTappedEventArgs(FCMNotification notification)
        {
            // Stored without a null check. This type does not derive from System.EventArgs, so it
            // cannot be passed where an EventArgs is required.
            Notification = notification;
        }

        /// <summary>
        /// Gets the notification receive
        /// </summary>
        public FCMNotification Notification { get; }
    }
}
