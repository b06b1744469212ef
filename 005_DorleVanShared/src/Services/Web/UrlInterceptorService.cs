/*
 * Decides whether a URL opened in the app should be handled inside the app, and handles it. Mailto
 * links open an email composer, tel links open the phone dialer, and dynamic or deep links are
 * reduced to a link string that goes to the dynamic link service. WillIntercept and InterceptAsync
 * use the same checks, but InterceptAsync treats anything that is not mailto or tel as a dynamic
 * link. Failures during handling are shown as an error dialog instead of being thrown.
 */
using DeviceInfo = DorleVan.Shared.Models.Device.DeviceInfo;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Maui.ApplicationModel.Communication;
using DorleVan.Shared.Models.Device;
using DorleVan.Shared.Services.DynamicLink;
using DorleVan.Shared.Services.Email;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.UserInteraction;

namespace DorleVan.Shared.Services.Web
{
    public sealed class UrlInterceptorService : IUrlInterceptorService
    {
        private const string SchemeMailTo = "mailto:";
        private const string SchemeTel = "tel:";
        private readonly DeviceInfo _deviceInfo;
        private readonly IDynamicLinkService _dynamicLinkService;
        private readonly IEmailService _emailService;
        private readonly INavigationService _navigationService;
        private readonly IUserInteractionService _userInteractionService;

        public UrlInterceptorService(DeviceInfo deviceInfo, IDynamicLinkService dynamicLinkService, IEmailService emailService,
            INavigationService navigationService, IUserInteractionService userInteractionService)
        {
            _deviceInfo = deviceInfo;
            _dynamicLinkService = dynamicLinkService;
            _emailService = emailService;
            _navigationService = navigationService;
            _userInteractionService = userInteractionService;
        }

        public bool WillIntercept(string url)
        {
            // A null URL is never intercepted. The scheme checks are ordinal and case-sensitive,
            // so "MAILTO:" does not match.
            return url != null && (url.StartsWith(SchemeMailTo, StringComparison.Ordinal) || url.StartsWith(SchemeTel, StringComparison.Ordinal) ||
                                   _dynamicLinkService.IsDynamicPageLink(url) || IsDynamicLinkAndroid(url) || IsDynamicLinkiOS(url));
        }

        private bool IsDynamicLinkAndroid(string url)
        {
            // An Android link counts only when it uses the intent scheme and contains the app
            // identifier somewhere in the string.
            return url.StartsWith("intent://", StringComparison.Ordinal) && url.Contains(_deviceInfo.AppIdentifier);
        }

        private bool IsDynamicLinkiOS(string url)
        {
            return url.StartsWith($"{_deviceInfo.AppIdentifier}://google/link", StringComparison.Ordinal) || IsDeepLinkUrl(url);
        }

        private static bool IsDeepLinkUrl(string url)
        {
            var queryStringParameters = HttpUtility.ParseQueryString(new Uri(url).Query);
            return new Uri(url).PathAndQuery.StartsWith("/deeplink") && queryStringParameters.Get("profile_id") != null && queryStringParameters.Get("view") != null;
        }

        public async Task TryInterceptAsync(string url)
        {
            try
            {
                await InterceptAsync(url);
            }
            catch (Exception exception)
            {
                // Every exception, including a link that could not be extracted, ends in the
                // default error dialog.
                await _userInteractionService.ShowErrorDialogAsync(Translations.error_default, exception);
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
                // Replace strips every "tel:" occurrence, so "tel:+4912345" dials "+4912345".
                PhoneDialer.Open(url.Replace(SchemeTel, ""));
            }
            else
            {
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
            // Page links are checked first, then iOS links, then Android links. A URL matching
            // none of them throws.
            if (_dynamicLinkService.IsDynamicPageLink(url))
                return await _dynamicLinkService.GetDynamicLinkAsync(url);
            if (IsDynamicLinkiOS(url))
                return ExtractDynamicLinkiOS(url);
            if (IsDynamicLinkAndroid(url))
                return ExtractDynamicLinkAndroid(url);

            throw new Exception("Dynamic link couldn't be extracted because url contains neither an iOS nor an android dynamic link");
        }

        private static string ExtractDynamicLinkiOS(string url)
        {
            // A deep link URL is passed on whole. Otherwise the deep_link_id query parameter is
            // returned, which is null when it is absent.
            return IsDeepLinkUrl(url) ? url : HttpUtility.ParseQueryString(new Uri(url).Query).Get("deep_link_id");
        }

        private static string ExtractDynamicLinkAndroid(string url)
        {
            var intentData = url.Split(';').First(x => x.Contains("browser_fallback_url"));
            var encodedUrl = HttpUtility.UrlDecode(intentData.SubstringToEnd(intentData.IndexOf("=", StringComparison.Ordinal) + 1));
            if (encodedUrl != null)
                return HttpUtility.ParseQueryString(new Uri(encodedUrl).Query).Get("url");
            throw new FormatException("Couldn't extract dynamic link from url: " + url);
        }
    }
}
