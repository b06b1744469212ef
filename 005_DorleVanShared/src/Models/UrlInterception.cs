/*
 * Immutable record of whether a URL was intercepted, together with the URL and its referring URL.
 * Equality and hashing compare all three values, while ToString leaves out the referring URL.
 */
using System;

namespace DorleVan.Shared.Models
{
    public sealed class UrlInterception
    {
        public UrlInterception(bool isIntercepted, string url, string referringUrl)
        {
            IsIntercepted = isIntercepted;
            Url = url;
            ReferringUrl = referringUrl;
        }

        public bool IsIntercepted { get; }
        public string Url { get; }
        public string ReferringUrl { get; }

        /// <summary>
        /// Any argument that is not a UrlInterception, including null, yields false.
        /// </summary>
        public override bool Equals(object obj) => obj is UrlInterception interception && Equals(interception);
        private bool Equals(UrlInterception other) => (IsIntercepted, Url, ReferringUrl).Equals((other.IsIntercepted, other.Url, other.ReferringUrl));
        public override int GetHashCode() => (IsIntercepted, Url, ReferringUrl).GetHashCode();
        public override string ToString() => $"[{nameof(UrlInterception)}: {nameof(IsIntercepted)}={IsIntercepted}, {nameof(Url)}={Url}]";
    }
}
