namespace Plugin.Firebase.Abstractions.CloudMessaging.EventArgs
{
    /// <summary>
    /// Use to receive notifications from Firebase.
    /// </summary>
    public sealed class FCMNotificationReceivedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FCMNotificationReceivedEventArgs"/> class.
        /// </summary>
        /// <param name="notification">The notification received from Firebase.</param>
        public FCMNotificationReceivedEventArgs(FCMNotification notification)
        {
            // Not checked for null. FCMNotification.Empty() gives an instance whose Body and Title
            // read as empty strings.
            Notification = notification;
        }

        /// <summary>
        /// Gets the notification received from Firebase.
        /// </summary>
        public FCMNotification Notification { get; }
    }
}
