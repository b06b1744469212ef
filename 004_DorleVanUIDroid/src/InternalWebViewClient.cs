/*
 * Keeps link navigation inside the WebView: mailto links are handed to an email app through a send
 * intent, and every other URL loads in the same view.
 */
using Android.Webkit;
using Android.Content;
using Android.Net;

namespace DorleVan.UI.Droid
{
	public class InternalWebViewClient : WebViewClient
	{
		/// <summary>
		/// Returning true tells the WebView that this client has handled the URL, so the only load
		/// is the one HandleUrl starts.
		/// </summary>
		public override bool ShouldOverrideUrlLoading(WebView view, string url)
		{
			HandleUrl(view, url);
			return (true);
		}

		void HandleUrl(WebView view, string url)
		{
			if (MailTo.IsMailTo(url))
			{
				SendMailToIntent(view, url);
			}
			else
			{
				view.LoadUrl(url);
			}
		}

		private void SendMailToIntent(WebView view, string url)
		{
			var mt = MailTo.Parse(url);

			var intent = new Intent(Intent.ActionSend);
			intent.SetType("text/plain");
			// To and Cc are each wrapped in a single-element array because these extras take
			// arrays of addresses.
			intent.PutExtra(Intent.ExtraEmail, new string[] { mt.To });
			intent.PutExtra(Intent.ExtraSubject, mt.Subject);
			intent.PutExtra(Intent.ExtraCc, new string[] { mt.Cc });
			intent.PutExtra(Intent.ExtraText, mt.Body);
			view.Context.StartActivity(intent);
		}

#pragma warning disable 0672 // deprecated member

		/// <summary>
		/// The request-based overload takes the same path using the request URL's string form.
		/// </summary>
		public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
		{
			HandleUrl(view, request.Url.ToString());
			return (true);
		}
	}
}
