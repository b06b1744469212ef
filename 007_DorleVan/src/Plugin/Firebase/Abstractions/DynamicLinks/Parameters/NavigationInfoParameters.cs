namespace Plugin.Firebase.Abstractions.DynamicLinks.Parameters
{
    /// <summary>
    /// Additional information that may be required for Dynamic Link navigation
    /// </summary>
    public sealed class NavigationInfoParameters
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationInfoParameters"/> class.
        ///
        /// Use this method to set an option forcing a user to open a web page instead
        /// of a mobile app while clicking a Dynamic Link
        /// </summary>
        /// <param name="forcedRedirectEnabled">True, to force using the browser (ignoring installed apps)</param>
        public NavigationInfoParameters(bool forcedRedirectEnabled)
        {
            // This is the only place the value is set, because the property has no setter. A
            // different redirect choice needs a new instance rather than a change to this one.
            ForcedRedirectEnabled = forcedRedirectEnabled;
        }

        /// <summary>
        /// Used to forced redirect every time the app is open from an email link
        /// </summary>
        public bool ForcedRedirectEnabled { get; }
    }
}
