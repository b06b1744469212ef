/*
 * Wraps the backend REST API in cold observables, one public method per endpoint, with URLs taken
 * from the endpoints repository. Each call goes through DecorateRequest, which waits for the
 * network check, runs the Flurl request on a new client and fails with a timeout after 30 seconds.
 * Headers are built per request: the defaults on every call, plus User-Agent, token and
 * If-None-Match on the authorized ones. The Flurl hooks installed by the constructor store each
 * response's ETag in the shared cache, so a later authorized request for the same URL can send it
 * back. Until the token and user agent are set, authorized calls still go out, just without those
 * headers.
 */
using System.Net;
using System.Net.Http;
using System.Reactive;
using Flurl;
using Flurl.Http;
using Genesis.Logging;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Articles;
using DorleVan.Shared.Models.Billing;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Device;
using DorleVan.Shared.Models.KioskFiles;
using DorleVan.Shared.Models.Promotions;
using DorleVan.Shared.Models.Search;
using DorleVan.Shared.Models.Settings;
using DorleVan.Shared.Models.Subscriptions;
using DorleVan.Shared.Models.Users;
using DorleVan.Shared.Models.Voucher;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.NetworkState;
using ReactiveUI;
using System.Reactive.Linq;
using DorleVan.Shared.Extensions;

namespace DorleVan.Shared.Services.TORDENIA
{
    /// <summary>
    /// Only the token, the user agent and the shared ETag cache carry state from one call to the
    /// next; every request builds its client and headers anew.
    /// </summary>
    public sealed class TORDENIAEndpointsService : IPMXEndpointsService
    {
        /// <summary>
        /// Covers the whole chain in DecorateRequest, so time spent in the network check counts
        /// toward the same 30 seconds as the HTTP call.
        /// </summary>
        private const int TimeOutThresholdInSeconds = 30;

        /// <summary>
        /// Evaluated on every request, so a change in its answer shows up in the X-PreviewApp
        /// header of the next call without rebuilding the service.
        /// </summary>
        private readonly Func<bool> _isPreviewApp;
        /// <summary>
        /// Called once per request by CreateFlurlClient; each request wraps whatever handler it
        /// returns.
        /// </summary>
        private readonly Func<HttpMessageHandler> _httpMessageHandlerFactory;
        private readonly IETagCache _eTagCache;
        private readonly IPMXEndpointsRepository _tordeniaEndpointsRepository;
        private readonly INetworkStateService _networkStateService;
        
        /// <summary>
        /// Read when the headers are built inside the request function, so a new value applies to
        /// every request that starts after it is set, including a new subscription to an older
        /// observable.
        /// </summary>
        private string _authToken;
        private string _userAgent;

        public string AuthToken
        {
            set => _authToken = value;
        }

        public string UserAgent
        {
            set => _userAgent = value;
        }

        /// <summary>
        /// Reports readiness only; requests are not blocked when it is false, they just go out
        /// without the missing headers.
        /// </summary>
        public bool IsInitialized => !string.IsNullOrEmpty(_userAgent) && !string.IsNullOrEmpty(_authToken);

        public TORDENIAEndpointsService(Func<bool> isPreviewApp, 
                                   Func<HttpMessageHandler> httpMessageHandlerFactory,
                                   IETagCache eTagCache,
                                   IPMXEndpointsRepository tordeniaEndpointsRepository,
                                   INetworkStateService networkStateService)
        {
            _isPreviewApp = isPreviewApp;
            _httpMessageHandlerFactory = httpMessageHandlerFactory;
            _eTagCache = eTagCache;
            _tordeniaEndpointsRepository = tordeniaEndpointsRepository;
            _networkStateService = networkStateService;

            // The hooks installed here are lambdas that capture this instance, so responses are
            // saved into this instance's ETag cache.
            ConfigureFlurl();
        }

        private void ConfigureFlurl()
        {
            // FlurlHttp.Configure edits Flurl's global settings, so constructing a second instance
            // replaces these hooks with ones bound to that instance.
            FlurlHttp.Configure(settings =>
            {
                // Every HTTP status counts as success here, so Flurl never throws on 4xx, 5xx or
                // 304 responses. The calls that return a model check the status themselves
                // (FlurlExtensions); the others see no status exception.
                settings.AllowedHttpStatusRange = "*";
                settings.BeforeCallAsync = x => OnBeforeRequest(x.HttpRequestMessage);
                settings.AfterCallAsync = x => OnAfterRequest(x.HttpRequestMessage, x.HttpResponseMessage);
            });
        }

        private static async Task OnBeforeRequest(HttpRequestMessage request)
        {
        }

        private async Task OnAfterRequest(HttpRequestMessage request, HttpResponseMessage response)
        {
            // Runs after every call whatever the status, since all statuses are allowed. The key
            // is the request's absolute URI including its query string, so a later GetETag(url)
            // finds the tag only when url is passed in that same form.
            _eTagCache.SaveETag(request.RequestUri.AbsoluteUri, response);
        }

        private IObservable<T> DecorateRequest<T>(string url, Func<CancellationToken, Task<T>> requestFunc)
        {
            // An empty or null URL gives a sequence that completes with no value and no error, so
            // neither the network check nor the HTTP call happens and subscribers see only
            // completion.
            if (string.IsNullOrEmpty(url)) return Observable.Empty<T>();

            // Nothing runs until subscription, and each subscription repeats the check and the
            // request. FromAsync hands the request a token that is cancelled when the subscription
            // is disposed, which the timeout does when it fires, so a timed-out request is
            // cancelled rather than left running.
            return _networkStateService.VerifyNetwork()
                                       .SelectMany(_ => Observable.FromAsync(requestFunc))
                                       .Timeout(TimeSpan.FromSeconds(TimeOutThresholdInSeconds));
        }

        private IFlurlClient CreateFlurlClient()
        {
            // A new HttpClient is built on each request around the handler the factory returns at
            // that moment.
            var client = new HttpClient(_httpMessageHandlerFactory());
            return new FlurlClient(client);
        }

        private IDictionary<string, string> GetDefaultHeaders()
        {
            Dictionary<string, string> defaultHeaders = new Dictionary<string, string>();
            defaultHeaders.Add("Accept", "application/json");

            // bool.ToString gives "True" or "False", and that exact text is the header value.
            defaultHeaders.Add("X-PreviewApp", _isPreviewApp().ToString());

            return defaultHeaders;
        }

        private IDictionary<string, string> GetAuthorizationHeaders(string url, bool shouldAttachEtag)
        {
            Dictionary<string, string> authorizationHeader = new Dictionary<string, string>();

            // Null or empty values are skipped rather than sent, so before initialization the
            // request goes out without these headers.
            if (_userAgent != null && _userAgent.Any())
                authorizationHeader.Add("User-Agent", _userAgent);

            if (_authToken != null && _authToken.Any())
                authorizationHeader.Add("Authorization", $"Token {_authToken}");

            // Looks up the URL as passed in, including any language query added earlier; with no
            // stored tag the header is left out and the request is unconditional.
            if (shouldAttachEtag)
            {
                var etag = _eTagCache.GetETag(url);
                if (!string.IsNullOrEmpty(etag))
                    authorizationHeader.Add("If-None-Match", etag);
            }

            return authorizationHeader;
        }

        /// <summary>
        /// Sends only the default headers: no User-Agent, token or If-None-Match, even after
        /// initialization.
        /// </summary>
        public IObservable<T> UnauthorizedGet<T>(string url) => DecorateRequest<T>(url, ct => url.WithClient(CreateFlurlClient()).WithHeaders(GetDefaultHeaders()).GetAndReceiveAsync<T>(ct));

        /// <summary>
        /// With the default shouldAttachEtag a cached ETag is sent, so the server may answer an
        /// unchanged resource with 304 and no body.
        /// </summary>
        public IObservable<T> Get<T>(string url, bool shouldAttachEtag = true) => DecorateRequest<T>(url, ct => url.WithClient(CreateFlurlClient()).WithHeaders(GetDefaultHeaders())
                                                                                                                           .WithHeaders(GetAuthorizationHeaders(url, shouldAttachEtag))
                                                                                                                           .GetAndReceiveAsync<T>(ct));

        private IObservable<T> ParameterizedGet<T>(string url, string name, string value, bool shouldAttachEtag = true)
        {
            // Checked before AddQueryString, which cannot take a null URI, so an empty URL ends
            // with the same empty sequence as in DecorateRequest.
            if (string.IsNullOrEmpty(url)) return Observable.Empty<T>();
            // AddQueryString encodes the pair and picks ? or & from the URL; for example
            // "/articles?page=2" with language=de becomes "/articles?page=2&language=de".
            url = Microsoft.AspNetCore.WebUtilities.QueryHelpers.AddQueryString(url, name, value);
            return Get<T>(url, shouldAttachEtag);
        }

        /// <summary>
        /// Sends a JSON body of null with only the default headers, and the response is reduced to
        /// a Unit signal.
        /// </summary>
        public IObservable<Unit> PostEmpty(string url) => DecorateRequest(url, ct => url.WithClient(CreateFlurlClient()).WithHeaders(GetDefaultHeaders()).PostJsonAsync(null, ct)).ToSignal();

        public IObservable<TResult> Post<TBody, TResult>(string url, TBody body, bool shouldAttachEtag = true) => DecorateRequest<TResult>(url, ct => url.WithClient(CreateFlurlClient()).WithHeaders(GetDefaultHeaders())
                                                                                                                                                        .WithHeaders(GetAuthorizationHeaders(url, shouldAttachEtag))
                                                                                                                                                        .PostAndReceiveAsync<TBody, TResult>(body, ct));

        /// <summary>
        /// Used for endpoints whose reply is not read; the caller gets only completion or an error.
        /// </summary>
        private IObservable<Unit> Post<TBody>(string url, TBody body, bool shouldAttachEtag = true) => DecorateRequest(url, ct => url.WithClient(CreateFlurlClient()).WithHeaders(GetDefaultHeaders())
                                                                                                                                       .WithHeaders(GetAuthorizationHeaders(url, shouldAttachEtag))
                                                                                                                                       .PostJsonAsync(body, ct)).ToSignal();
        
        /// <summary>
        /// Same as Post but with the default headers only, so no credentials or ETag go out.
        /// </summary>
        public IObservable<TResult> UnauthorizedPost<TBody, TResult>(string url, TBody body) => DecorateRequest<TResult>(url, ct => url.WithClient(CreateFlurlClient()).WithHeaders(GetDefaultHeaders())
                                                                                                                                                 .PostAndReceiveAsync<TBody, TResult>(body, ct));

        /// <summary>
        /// Same header rules as Post; both callers here pass false, so account changes are never
        /// sent with If-None-Match.
        /// </summary>
        public IObservable<TResult> Patch<TBody, TResult>(string url, TBody body, bool shouldAttachEtag = true) => DecorateRequest(url, ct => url.WithClient(CreateFlurlClient()).WithHeaders(GetDefaultHeaders())
                                                                                                                                                       .WithHeaders(GetAuthorizationHeaders(url, shouldAttachEtag))
                                                                                                                                                       .PatchAndReceiveAsync<TBody, TResult>(body, ct));

        /// <summary>
        /// The response body is read as JSON after the DELETE completes; a status of 300 or above
        /// throws instead, as for the other calls that return a model.
        /// </summary>
        private IObservable<TResult> Delete<TResult>(string url) => DecorateRequest(url, ct => url.WithClient(CreateFlurlClient()).WithHeaders(GetDefaultHeaders())
                                                                                                                               .WithHeaders(GetAuthorizationHeaders(url, false))
                                                                                                                               .DeleteAndReceiveAsync<TResult>(ct));

        /// <summary>
        /// Goes out without credentials or ETag, with the device data as the JSON body.
        /// </summary>
        public IObservable<User> CreateAnonymousUser(DeviceInfoContainer deviceData, string profileUrl = null) => UnauthorizedPost<DeviceInfoContainer, User>(_tordeniaEndpointsRepository.User(profileUrl), deviceData);

        /// <summary>
        /// Skipping the ETag makes the request unconditional, so the user comes back in full rather
        /// than as a 304.
        /// </summary>
        public IObservable<User> UpdateCurrentUser(string profileUrl = null) => Get<User>(_tordeniaEndpointsRepository.User(profileUrl), shouldAttachEtag: false);

        /// <summary>
        /// Registration, login and logout all use the authorized Post with the default ETag
        /// setting.
        /// </summary>
        public IObservable<User> RegisterUser(UserContainer userContainer) => Post<UserContainer, User>(_tordeniaEndpointsRepository.Registration, userContainer);

        public IObservable<User> LoginUser(UserContainer userContainer) => Post<UserContainer, User>(_tordeniaEndpointsRepository.Login, userContainer);

        public IObservable<User> LogoutUser(DeviceInfoContainer deviceInfo) => Post<DeviceInfoContainer, User>(_tordeniaEndpointsRepository.Logout, deviceInfo);

        /// <summary>
        /// Targets the same user URL as UpdateCurrentUser; Delete never attaches an ETag.
        /// </summary>
        public IObservable<User> DeleteUser(string profileUrl = null) => Delete<User>(_tordeniaEndpointsRepository.User(profileUrl));

        public IObservable<User> ChangeUserEmail(AccountChange accountChange) => Patch<AccountChange, User>(_tordeniaEndpointsRepository.AccountChangeEmail, accountChange, false);

        public IObservable<User> ChangeUserPassword(AccountChange accountChange) => Patch<AccountChange, User>(_tordeniaEndpointsRepository.AccountChangePassword, accountChange, false);

        /// <summary>
        /// A null profileUrl falls back to the repository's base URL.
        /// </summary>
        public IObservable<ProfileSettings> GetProfileSettings(string profileUrl = null) => Get<ProfileSettings>(profileUrl ?? _tordeniaEndpointsRepository.Base);

        public IObservable<Cover> GetCover(long editionId) => Get<Cover>(_tordeniaEndpointsRepository.Cover(editionId));

        public IObservable<Article> GetArticle(long articleId) => Get<Article>(_tordeniaEndpointsRepository.Article(articleId));

        public IObservable<KioskFile> GetKioskFile(long kioskFileId) => Get<KioskFile>(_tordeniaEndpointsRepository.KioskFile(kioskFileId));

        /// <summary>
        /// Single-purchase receipts use the body-only Post, so the caller learns only success or
        /// failure, while subscription receipts below return the parsed container.
        /// </summary>
        public IObservable<Unit> VerifySinglePurchaseReceipt(PurchaseReceiptContainer receipt) => Post(_tordeniaEndpointsRepository.SinglePurchaseReceipts, receipt);

        public IObservable<PurchasedSubscriptionsContainer> VerifySubscriptionReceipt(PurchaseReceiptContainer receipt) => Post<PurchaseReceiptContainer, PurchasedSubscriptionsContainer>(_tordeniaEndpointsRepository.SubscriptionReceipts, receipt);

        public IObservable<VoucherResponse> RedeemVoucher(VoucherCode voucherCode) => Post<VoucherCode, VoucherResponse>(_tordeniaEndpointsRepository.Vouchers, voucherCode, false);

        /// <summary>
        /// Both searches send args as the POST body and the language as a query parameter.
        /// </summary>
        public IObservable<ArticlesPage> GetArticleSearchResults(SearchArgs args, string language) => PostFilteredByLanguage<SearchArgs, ArticlesPage>(_tordeniaEndpointsRepository.SearchArticles, args, language);

        public IObservable<CoversPage> GetCoverSearchResults(SearchArgs args, string language) => PostFilteredByLanguage<SearchArgs, CoversPage>(_tordeniaEndpointsRepository.SearchCovers, args, language);

        public IObservable<Unit> PostPushToken(PushToken token) => Post(_tordeniaEndpointsRepository.PushTokens, token);

        /// <summary>
        /// Promotions skip the ETag, so each call fetches them unconditionally.
        /// </summary>
        public IObservable<PromotionsContainer> GetPromotions(string language) => GetFilteredByLanguage<PromotionsContainer>(_tordeniaEndpointsRepository.Promotions, language, false);

        public IObservable<TranslationSettings> GetTranslations() => Get<TranslationSettings>(_tordeniaEndpointsRepository.TranslationSettings);

        private IObservable<TResult> PostFilteredByLanguage<TBody, TResult>(string url, TBody body, string language, bool shouldAttachEtag = true)
        {
            // Only the exact string "undefined" skips the filter; null or empty does not equal it
            // and is passed on to AddQueryString as the language value.
            if (language != "undefined")
                return ParameterizedPost<TBody, TResult>(url, body, "language", language, shouldAttachEtag);
            return Post<TBody, TResult>(url, body, shouldAttachEtag);
        }

        private IObservable<TResult> ParameterizedPost<TBody, TResult>(string url, TBody body, string name, string value, bool shouldAttachEtag = true)
        {
            if (string.IsNullOrEmpty(url))
                return Observable.Empty<TResult>();

            url = Microsoft.AspNetCore.WebUtilities.QueryHelpers.AddQueryString(url, name, value);
            return Post<TBody, TResult>(url, body, shouldAttachEtag);
        }

        public IObservable<ArticlesPage> GetArticlesPageOfCategory(ArticleCategory category, string language)
        {
            // The category's own URL wins; a category with a null ArticlesUrl reads the
            // repository's general Articles URL, still with the language filter.
            var currentUrl = category.ArticlesUrl ?? _tordeniaEndpointsRepository.Articles;
            return GetFilteredByLanguage<ArticlesPage>(currentUrl, language);
        }

        private IObservable<T> GetFilteredByLanguage<T>(string url, string language, bool shouldAttachEtag = true)
        {
            // Same "undefined" rule as PostFilteredByLanguage, applied to GET.
            if (language != "undefined")
                return ParameterizedGet<T>(url, "language", language, shouldAttachEtag);
            return Get<T>(url, shouldAttachEtag);
        }

        public IObservable<CoversPage> GetCoversPageBy(CoverCategory category, string language)
        {
            var currentUrl = category.CoversUrl ?? _tordeniaEndpointsRepository.Covers;
            return GetCoversPageBy(currentUrl, language);
        }

        private IObservable<CoversPage> GetCoversPageBy(string url, string language, bool shouldAttachEtag = true) => GetFilteredByLanguage<CoversPage>(url, language, shouldAttachEtag);

        public IObservable<CoversPage> GetUserCoversPageBy(CoverCategory category, string language)
        {
            var currentUrl = category.UserCoversUrl ?? _tordeniaEndpointsRepository.UserCovers;
            // User covers are fetched without ETag, unlike the general covers above, which use the
            // default.
            return GetCoversPageBy(currentUrl, language, shouldAttachEtag: false);
        }

        public IObservable<KioskFilesPage> GetKioskFilesPageOfCategory(KioskFileCategory category, string language)
        {
            var currentUrl = category.KioskFilesUrl ?? _tordeniaEndpointsRepository.KioskFiles;
            return GetFilteredByLanguage<KioskFilesPage>(currentUrl, language);
        }

        /// <summary>
        /// After removal the next authorized request for that URL is sent without If-None-Match;
        /// the key must match the absolute URI saved in OnAfterRequest.
        /// </summary>
        public void RemoveETag(string key) => _eTagCache.RemoveETag(key);

        /// <summary>
        /// Clears every stored tag, so all following requests are unconditional until new responses
        /// are saved.
        /// </summary>
        public void ClearETagCache() => _eTagCache.Clear();

        public void Dispose()
        {

        }
    }
}
