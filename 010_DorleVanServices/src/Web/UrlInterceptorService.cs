/*
 * Decides which URLs the app handles itself and acts on them. Mailto links open the email
 * composer, tel links open the phone dialer, and several dynamic link forms are reduced to a link
 * string passed to the dynamic link service. WillIntercept is the check and TryInterceptAsync the
 * action, and they test the same forms in their own order. Exceptions raised while acting become a
 * default error dialog.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using DorleVan.Contracts.Services.DynamicLink;
using DorleVan.Contracts.Services.Email;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.Services.Web;
using DorleVan.Localization;
using DorleVan.Models.Device;
using Xamarin.Essentials;

namespace DorleVan.Services.Web
{
    public sealed class UrlInterceptorService : IUrlInterceptorService
    {
        private const string SchemeMailTo = "mailto:";
        private const string SchemeTel = "tel:";
        private const string SchemeHttp = "http:";

        private readonly DeviceInfo _deviceInfo;
        private readonly IDynamicLinkService _dynamicLinkService;
        private readonly IEmailService _emailService;
        private readonly INavigationService _navigationService;
        private readonly IUserInteractionService _userInteractionService;

        public UrlInterceptorService(DeviceInfo deviceInfo,
                                     IDynamicLinkService dynamicLinkService,
                                     IEmailService emailService,
                                     INavigationService navigationService,
                                     IUserInteractionService userInteractionService)
        {
            _deviceInfo = deviceInfo;
            _dynamicLinkService = dynamicLinkService;
            _emailService = emailService;
            _navigationService = navigationService;
            _userInteractionService = userInteractionService;
        }

        public bool WillIntercept(string url)
        {
            // A null url is never intercepted. The prefixes use ordinal comparison, so they must
            // match case exactly.
            return url != null
                   && (url.StartsWith(SchemeMailTo, StringComparison.Ordinal)
                       || url.StartsWith(SchemeTel, StringComparison.Ordinal)
                       || _dynamicLinkService.IsDynamicPageLink(url)
                       || IsDynamicLinkAndroid(url)
                       || IsDynamicLinkiOS(url));
        }

        private bool IsDynamicLinkAndroid(string url)
        {
            return url.StartsWith("intent://", StringComparison.Ordinal) && url.Contains(_deviceInfo.AppIdentifier);
        }

        private bool IsDynamicLinkiOS(string url)
        {
            return url.StartsWith(_deviceInfo.AppIdentifier + "://" + "google/link", StringComparison.Ordinal)
                   || IsDeepLinkUrl(url);
        }

        private static bool IsDeepLinkUrl(string url)
        {
            var parameters = HttpUtility.ParseQueryString(new Uri(url).Query);
            return new Uri(url).PathAndQuery.StartsWith("/deeplink") && parameters.Get("profile_id") != null &&
                   parameters.Get("view") != null;
        }

        public async Task TryInterceptAsync(string url)
        {
            try
            {
                await InterceptAsync(url);
            }
            catch (Exception e)
            {
                // Every failure below ends here, including the exceptions thrown for unextractable
                // links, and is shown as a dialog with the exception attached.
                await _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e);
            }
        }

        private async Task InterceptAsync(string url)
        {
            if (url.StartsWith(SchemeMailTo, StringComparison.Ordinal))
            {
                await _emailService.ComposeViaMailtoUrlAsync(url);
            }
            else if (url.StartsWith(SchemeTel, StringComparison.Ordinal))
            {
                // Replace strips every "tel:" occurrence, leaving the number for the dialer.
                PhoneDialer.Open(url.Replace(SchemeTel, ""));
            }
            else
            {
                // Anything else is treated as a dynamic link. Extraction throws when the URL
                // matches none of the known forms.
                await HandleDynamicLinkUrlAsync(url);
            }
        }

        private async Task HandleDynamicLinkUrlAsync(string url)
        {
            var dynamicLink = await ExtractDynamicLinkAsync(url);
            _dynamicLinkService.OnDynamicLinkReceived(dynamicLink);
        }

        private async Task<string> ExtractDynamicLinkAsync(string url)
        {
            // Checked in this order, so a URL matching several forms goes to the dynamic link
            // service first, then is handled as iOS, then as Android.
            if (_dynamicLinkService.IsDynamicPageLink(url))
            {
                return await _dynamicLinkService.GetDynamicLinkAsync(url);
            }

            if (IsDynamicLinkiOS(url))
            {
                return ExtractDynamicLinkiOS(url);
            }

            if (IsDynamicLinkAndroid(url))
            {
                return ExtractDynamicLinkAndroid(url);
            }

            throw new Exception(
                "Dynamic link couldn't be extracted because url contains neither an iOS nor an android dynamic link");
        }

        private static string ExtractDynamicLinkiOS(string url)
        {
            if (IsDeepLinkUrl(url))
            {
                // A deep link URL is passed on whole. A google/link URL carries the link in
                // deep_link_id instead, and Get returns null when that parameter is absent.
                return url;
            }

            var parameters = HttpUtility.ParseQueryString(new Uri(url).Query);
            return parameters.Get("deep_link_id");
        }

        private static string ExtractDynamicLinkAndroid(string url)
        {
            var browserFallbackUrl = url.Split(';').First(x => x.Contains("browser_fallback_url"));
            var urlString = HttpUtility.UrlDecode(
                browserFallbackUrl.SubstringToEnd(browserFallbackUrl.IndexOf("=", StringComparison.Ordinal) +
                                                  1));
            if (urlString != null)
            {
                var parameters = HttpUtility.ParseQueryString(new Uri(urlString).Query);
                return parameters.Get("url");
            }

            throw new FormatException("Couldn't extract dynamic link from url: " + url);
        }
    }
}
