/*
 * Keeps a tab's URL and how its links open. The link behavior is stored as a string for Realm and
 * JSON and exposed as a WebViewLinkBehavior enum; the constructor and the OpenVia getter convert
 * between the two.
 */
using Newtonsoft.Json;
using Realms;
using System;

namespace DorleVan.Models.Settings
{
	public sealed class WebViewTabSettings : RealmObject, ICanBeCopied<WebViewTabSettings>
	{
		[JsonProperty("url")]
		[PropertyChanged.DoNotNotify]
		public string Url { get; private set; }

		[JsonProperty("open_via")]
		[PropertyChanged.DoNotNotify]
		private string OpenVia_ { get; set; }

		public WebViewLinkBehavior OpenVia
		{
			get
			{
                // Any other stored string throws, including the null left by the parameterless
                // constructor. Equals and GetHashCode read this property too, so they throw in the
                // same cases.
                return OpenVia_ switch
                {
                    "inline" => WebViewLinkBehavior.Inline,
                    "internal_browser" => WebViewLinkBehavior.InternalBrowser,
                    "external_browser" => WebViewLinkBehavior.ExternalBrowser,
                    _ => throw new NotSupportedException("Unknown WebViewLinkBehavior: " + OpenVia_),
                };
            }
		}

		public WebViewTabSettings() { }

		public WebViewTabSettings(string url, WebViewLinkBehavior openVia)
		{
			Url = url;
			OpenVia_ = openVia switch
            {
                WebViewLinkBehavior.Inline => "inline",
                WebViewLinkBehavior.InternalBrowser => "internal_browser",
                WebViewLinkBehavior.ExternalBrowser => "external_browser",
                _ => throw new NotSupportedException($"Unknown {nameof(WebViewLinkBehavior)}: {openVia}"),
            };
		}

		public override bool Equals(object obj)
		{
			return obj is WebViewTabSettings settings && (Url, OpenVia).Equals((settings.Url, settings.OpenVia));
		}

		public override int GetHashCode()
		{
			return (Url, OpenVia).GetHashCode();
		}

		/// <summary>
		/// Copies the raw string, so no conversion runs and an unknown value is carried over
		/// unchanged.
		/// </summary>
		public WebViewTabSettings CreateCopy()
		{
			return new WebViewTabSettings
			{
				Url = Url,
				OpenVia_ = OpenVia_
			};
		}
	}
}
