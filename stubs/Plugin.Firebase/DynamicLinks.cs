// Stand-in for Plugin.Firebase's dynamic links: links are built on the device in Firebase's long-link form (no shortening service), and a received link is resolved by reading its "link" parameter.
using System.Web;
using Plugin.Firebase.DynamicLinks.EventArgs;
using Plugin.Firebase.DynamicLinks.Parameters;

namespace Plugin.Firebase.DynamicLinks {
    public interface IShortDynamicLink {
        Uri ShortLink { get; }
    }

    public interface IDynamicLinkBuilder {
        IDynamicLinkBuilder SetLink(string link);
        IDynamicLinkBuilder SetDomainUriPrefix(string domainUriPrefix);
        IDynamicLinkBuilder SetiOSParameters(iOSParameters parameters);
        IDynamicLinkBuilder SetAndroidParameters(AndroidParameters parameters);
        IDynamicLinkBuilder SetSocialMetaTagParameters(SocialMetaTagParameters parameters);
        Task<IShortDynamicLink> BuildShortDynamicLinkAsync();
    }

    public interface IFirebaseDynamicLinks : IDisposable {
        /// <summary>
        /// The last link received, or null.
        /// </summary>
        string GetDynamicLink();
        /// <summary>
        /// The deep link inside a dynamic link URL, or null when the URL carries none.
        /// </summary>
        Task<string> GetDynamicLinkAsync(string url);
        IDynamicLinkBuilder CreateDynamicLink();
        event EventHandler<DynamicLinkReceivedEventArgs> DynamicLinkReceived;
    }

    public class FirebaseDynamicLinksImplementation : IFirebaseDynamicLinks {
        static readonly object gate = new();
        static string currentLink;
        static EventHandler<DynamicLinkReceivedEventArgs> received;

        /// <summary>
        /// Called by the platform with the URL the app was opened with: its deep link becomes the
        /// current link and is raised to every DynamicLinkReceived handler. A URL without one is
        /// ignored.
        /// </summary>
        public static void HandleDynamicLink(string url) {
            var link = Resolve(url);
            if(link == null)
                return;
            EventHandler<DynamicLinkReceivedEventArgs> handlers;
            lock(gate) {
                currentLink = link;
                handlers = received;
            }
            handlers?.Invoke(null, new DynamicLinkReceivedEventArgs(link));
        }

        public event EventHandler<DynamicLinkReceivedEventArgs> DynamicLinkReceived {
            add {
                lock(gate)
                    received += value;
            }
            remove {
                lock(gate)
                    received -= value;
            }
        }

        public string GetDynamicLink() {
            lock(gate)
                return currentLink;
        }

        public Task<string> GetDynamicLinkAsync(string url) => Task.FromResult(Resolve(url));

        public IDynamicLinkBuilder CreateDynamicLink() => new DynamicLinkBuilder();

        public void Dispose() {
        }

        /// <summary>
        /// Only the link query parameter is read, so a short link with no query, such as one
        /// Firebase issued, resolves to null here, whereas Firebase looks a short link up over the
        /// network.
        /// </summary>
        static string Resolve(string url) {
            if(!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return null;
            return HttpUtility.ParseQueryString(uri.Query)["link"];
        }

        sealed class DynamicLinkBuilder : IDynamicLinkBuilder {
            string link;
            string domainUriPrefix;
            iOSParameters iOS;
            AndroidParameters android;
            SocialMetaTagParameters social;

            public IDynamicLinkBuilder SetLink(string link) {
                this.link = link;
                return this;
            }
            public IDynamicLinkBuilder SetDomainUriPrefix(string domainUriPrefix) {
                this.domainUriPrefix = domainUriPrefix;
                return this;
            }
            public IDynamicLinkBuilder SetiOSParameters(iOSParameters parameters) {
                iOS = parameters;
                return this;
            }
            public IDynamicLinkBuilder SetAndroidParameters(AndroidParameters parameters) {
                android = parameters;
                return this;
            }
            public IDynamicLinkBuilder SetSocialMetaTagParameters(SocialMetaTagParameters parameters) {
                social = parameters;
                return this;
            }

            /// <summary>
            /// The long link: the domain prefix with the link and every given parameter in the
            /// query; empty parameters are left out.
            /// </summary>
            public Task<IShortDynamicLink> BuildShortDynamicLinkAsync() {
                if(string.IsNullOrEmpty(link) || string.IsNullOrEmpty(domainUriPrefix))
                    throw new InvalidOperationException("A dynamic link needs a link and a domain URI prefix.");
                var query = new List<(string key, string value)> {
                    ("link", link),
                    ("apn", android?.PackageName), ("afl", android?.FallbackUrl),
                    ("amv", android?.MinimumVersion > 0 ? android.MinimumVersion.ToString() : null),
                    ("ibi", iOS?.BundleId), ("isi", iOS?.AppStoreId), ("ius", iOS?.CustomScheme), ("ifl", iOS?.FallbackUrl),
                    ("ipbi", iOS?.IPadBundleId), ("ipfl", iOS?.IPadFallbackUrl), ("imv", iOS?.MinimumAppVersion),
                    ("st", social?.Title), ("sd", social?.DescriptionText), ("si", social?.ImageUrl)
                };
                var longLink = domainUriPrefix.TrimEnd('/') + "/?" + string.Join("&", query
                    .Where(x => !string.IsNullOrEmpty(x.value))
                    .Select(x => $"{x.key}={Uri.EscapeDataString(x.value)}"));
                // ShortLink here is the long link itself, not a short URL from Firebase's
                // shortening service.
                return Task.FromResult<IShortDynamicLink>(new ShortDynamicLink(new Uri(longLink)));
            }
        }

        sealed record ShortDynamicLink(Uri ShortLink) : IShortDynamicLink;
    }
}

namespace Plugin.Firebase.DynamicLinks.EventArgs {
    public sealed class DynamicLinkReceivedEventArgs(string link) : System.EventArgs {
        public string Link { get; } = link;
    }
}

namespace Plugin.Firebase.DynamicLinks.Parameters {
    public sealed class AndroidParameters(string packageName, string fallbackUrl = null, int minimumVersion = 0) {
        public string PackageName { get; } = packageName;
        public string FallbackUrl { get; } = fallbackUrl;
        public int MinimumVersion { get; } = minimumVersion;
    }

    public sealed class iOSParameters(string bundleId, string appStoreId = null, string customScheme = null, string fallbackUrl = null,
        string iPadBundleId = null, string iPadFallbackUrl = null, string minimumAppVersion = null) {
        public string BundleId { get; } = bundleId;
        public string AppStoreId { get; } = appStoreId;
        public string CustomScheme { get; } = customScheme;
        public string FallbackUrl { get; } = fallbackUrl;
        public string IPadBundleId { get; } = iPadBundleId;
        public string IPadFallbackUrl { get; } = iPadFallbackUrl;
        public string MinimumAppVersion { get; } = minimumAppVersion;
    }

    public sealed class SocialMetaTagParameters(string title, string descriptionText = null, string imageUrl = null) {
        public string Title { get; } = title;
        public string DescriptionText { get; } = descriptionText;
        public string ImageUrl { get; } = imageUrl;
    }
}
