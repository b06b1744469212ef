// Replacement of the project's own missing DorleVan.Utility library: HttpUtility, written from its callers.
namespace DorleVan.Utility
{
    public static class HttpUtility
    {
        /// <summary>
        /// True for an absolute http or https URL.
        /// </summary>
        public static bool IsUrlValid(string url) =>
            Uri.TryCreate(url, UriKind.Absolute, out var uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

        /// <summary>
        /// The host of an absolute URL, or null.
        /// </summary>
        public static string GetHost(string url) =>
            Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.Host : null;
    }
}
