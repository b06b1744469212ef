// Stand-in for Plugin.Firebase's CrossFirebase: the Firebase project id the app reports with its push token; there is no Firebase project here.
namespace Plugin.Firebase.Android {
    public static class CrossFirebase {
        /// <summary>
        /// Set by the platform's initialisation; "local" until then.
        /// </summary>
        public static string ProjectId { get; set; } = "local";
    }
}
