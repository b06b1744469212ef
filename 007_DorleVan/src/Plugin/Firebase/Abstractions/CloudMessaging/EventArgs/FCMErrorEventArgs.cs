namespace Plugin.Firebase.Abstractions.CloudMessaging.EventArgs
{
    /// <summary>
    /// Use to check if an error was lunched on Firebase.
    /// </summary>
    public sealed class FCMErrorEventArgs : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FCMErrorEventArgs"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        public FCMErrorEventArgs(string message)
        {
            // Stored as given, without checks, so handlers should be ready for a null or empty
            // message.
            Message = message;
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        public string Message { get; }
    }
}
