namespace Plugin.Firebase.Abstractions.DynamicLinks.EventArgs
{
    /// <summary>
    /// Use to inform when receive a deep link
    /// </summary>
    public sealed class DynamicLinkReceivedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicLinkReceivedEventArgs"/> class.
        /// </summary>
        /// <param name="link">The received dynamic link.</param>
        public DynamicLinkReceivedEventArgs(string link)
        {
            // Stored unparsed and unchecked, so handlers get exactly the string passed in,
            // including null or empty.
            Link = link;
        }

        /// <summary>
        /// Gets the received dynamic link.
        /// </summary>
        public string Link { get; }
    }
}
