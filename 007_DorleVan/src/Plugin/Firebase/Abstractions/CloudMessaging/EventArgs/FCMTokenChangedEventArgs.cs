namespace Plugin.Firebase.Abstractions.CloudMessaging.EventArgs
{
    /// <summary>
    /// Use to inform when the Firebase token changes.
    /// </summary>
    public sealed class FCMTokenChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FCMTokenChangedEventArgs"/> class.
        /// </summary>
        /// <param name="token">Firebase token</param>
        public FCMTokenChangedEventArgs(string token)
        {
            // Holds the new token as given, without checks. Null or empty reaches handlers
            // unchanged.
            Token = token;
        }

        /// <summary>
        /// Gets the Firebase token
        /// </summary>
        public string Token { get; }
    }
}
