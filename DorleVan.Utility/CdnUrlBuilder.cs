// Replacement of the project's own missing DorleVan.Utility library: the CDN URL builder, written from its callers.
namespace DorleVan.Utility
{
    /// <summary>
    /// Builds the URL of a resized copy of an image on the profile's CDN:
    /// {CdnUrl}?url={image url}&amp;aspect=..&amp;width=..&amp;height=..&amp;quality=..&amp;gravity=..,
    /// with only the parameters that were set, width and height in pixels (times Density).
    /// </summary>
    public sealed class CdnUrlBuilder
    {
        private readonly List<(string key, string value)> _parameters = new();
        private string _url;

        /// <summary>
        /// The CDN base URL from the profile settings.
        /// </summary>
        public static string CdnUrl { get; set; }

        /// <summary>
        /// The screen density that turns sizes in device-independent units into pixels.
        /// </summary>
        public static float Density { get; set; } = 1;

        public static bool HasCdnUrl() => !string.IsNullOrEmpty(CdnUrl);

        public CdnUrlBuilder SetUrl(string url)
        {
            _url = url;
            return this;
        }

        public CdnUrlBuilder SetAspect(string aspect) => Set("aspect", aspect);

        public CdnUrlBuilder SetWidth(int width) => Set("width", ToPixels(width));

        public CdnUrlBuilder SetHeight(int height) => Set("height", ToPixels(height));

        public CdnUrlBuilder SetQuality(int quality) => Set("quality", quality.ToString());

        public CdnUrlBuilder SetGravity(string gravity) => Set("gravity", gravity);

        /// <summary>
        /// The CDN URL, or the image URL itself while there is no CDN.
        /// </summary>
        public string Build()
        {
            if (!HasCdnUrl() || string.IsNullOrEmpty(_url))
            {
                return _url;
            }

            var query = _parameters
                .Prepend((key: "url", value: _url))
                .Select(x => $"{x.key}={Uri.EscapeDataString(x.value)}");
            return $"{CdnUrl}?{string.Join("&", query)}";
        }

        private CdnUrlBuilder Set(string key, string value)
        {
            _parameters.RemoveAll(x => x.key == key);
            if (!string.IsNullOrEmpty(value))
            {
                _parameters.Add((key, value));
            }

            return this;
        }

        private static string ToPixels(int size) => ((int)Math.Round(size * Density)).ToString();
    }
}
