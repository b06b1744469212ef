namespace Plugin.Firebase.Abstractions.DynamicLinks.EventArgs
{
    /// <summary>
    /// Use to inform when there is a problem to receive dynamic link
    /// </summary>
    public sealed class DynamicLinkFailedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicLinkFailedEventArgs"/> class.
        /// </summary>
        /// <param name="message">The fail message.</param>
        public DynamicLinkFailedEventArgs(string message)
        {
            // Stored as given, without checks, so handlers should be ready for a null or empty
            // message.
            Message = message;
        }

        /// <summary>
        /// Gets the fail message.
        /// </summary>
        public string Message { get; }
    }
}
