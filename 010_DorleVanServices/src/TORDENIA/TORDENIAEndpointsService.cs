/*
 * Exposes the app's backend calls as observables built on Flurl. Each public method takes a URL
 * from the endpoints repository and passes it to a generic Get, Post, Patch or Delete helper. The
 * helper adds headers and runs the call through DecorateRequest, which waits for the network check
 * and applies a timeout. Authorized calls read the token and user agent, set through the
 * write-only properties, at the moment the request runs. They can also send a cached ETag as
 * If-None-Match. After each Flurl call, the response's ETag goes into the shared cache under the
 * request's absolute URI, so later calls to the same URL can use it.
 */
using System;
using System.Net.Http;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.NetworkState;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Models;
using DorleVan.Models.Articles;
using DorleVan.Models.Billing;
using DorleVan.Models.Categories;
using DorleVan.Models.Covers;
using DorleVan.Models.Device;
using DorleVan.Models.KioskFiles;
using DorleVan.Models.Promotions;
using DorleVan.Models.Search;
using DorleVan.Models.Settings;
using DorleVan.Models.Stories;
using DorleVan.Models.Subscriptions;
using DorleVan.Models.Users;
using DorleVan.Models.Voucher;
using Flurl.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Reactive;
using System.Reactive.Linq;
using Microsoft.AspNetCore.WebUtilities;

namespace DorleVan.Services.TORDENIA
{
	public sealed class TORDENIAEndpointsService : IPMXEndpointsService, IDisposable
	{

		/// <summary>
		/// Covers the whole chain in DecorateRequest, both the network check and the HTTP call; if
		/// no value arrives within 30 seconds the observable errors with a TimeoutException.
		/// </summary>
		const int TimeOutThresholdInSeconds = 30;
		/// <summary>
		/// Invoked on every request, so the X-PreviewApp header follows the current value instead
		/// of one fixed at construction.
		/// </summary>
		readonly Func<bool> _isPreviewApp;
		/// <summary>
		/// Called once per request, because each call builds a new HttpClient around a new handler.
		/// </summary>
		readonly Func<HttpMessageHandler> _httpMessageHandlerFactory;
		readonly IETagCache _eTagCache;
		readonly IPMXEndpointsRepository _tordeniaEndpointsRepository;
		readonly INetworkStateService _networkStateService;

		/// <summary>
		/// Empty until assigned through AuthToken; while it is null or empty, authorized calls go
		/// out with no Authorization header.
		/// </summary>
		string _authToken;
		string _userAgent;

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
			// FlurlHttp.Configure changes Flurl's global settings, so these hooks apply to every
			// Flurl call in the process, and constructing another instance replaces them with that
			// instance's handlers.
			ConfigureFlurl();
		}

		void ConfigureFlurl()
		{
			Flurl.Http.FlurlHttp.Configure(settings =>
			{
				// With every status allowed, Flurl does not throw on non-success codes; the calls
				// that return a model check the status themselves (FlurlExtensions).
				settings.AllowedHttpStatusRange = "*";
				settings.BeforeCallAsync = x => OnBeforeRequest(x.HttpRequestMessage);
				settings.AfterCallAsync = x => OnAfterRequest(x.HttpRequestMessage, x.HttpResponseMessage);
			});
		}

		async static Task OnBeforeRequest(HttpRequestMessage request)
		{
		}

		async Task OnAfterRequest(HttpRequestMessage request, HttpResponseMessage response)
		{
			// Runs for every response, including non-success ones, since all statuses are allowed;
			// the key is the full absolute URI, query string included.
			_eTagCache.SaveETag(request.RequestUri.AbsoluteUri, response);
		}

		public IObservable<T> UnauthorizedGet<T>(string url)
		{
			// Sends only the default headers: no User-Agent, no Authorization and no
			// If-None-Match.
			return DecorateRequest<T>(url, async (ct) =>
			{
				return await url.WithClient(CreateFlurlClient())
				                .WithHeaders(GetDefaultHeaders(), overrideSameNameHeaders: true)
				                .GetAndReceiveAsync<T>(ct);
			});
		}

		IObservable<T> DecorateRequest<T>(string url, Func<CancellationToken, Task<T>> requestFunc)
		{
			if (!string.IsNullOrEmpty(url))
			{
				// Each value from VerifyNetwork starts one request; FromAsync cancels its token
				// when the subscription is disposed, for example when the timeout fires. Nothing
				// runs until subscription, and each new subscriber repeats the network check and
				// the request.
				return _networkStateService.VerifyNetwork()
					.SelectMany(_ => Observable.FromAsync(requestFunc))
				                   .Timeout(TimeSpan.FromSeconds(TimeOutThresholdInSeconds));
			}
			// A null or empty URL yields an observable that completes at once with no value,
			// skipping both the network check and the timeout.
			return Observable.Empty<T>();
		}

		IFlurlClient CreateFlurlClient()
		{
			return new FlurlClient(new HttpClient(_httpMessageHandlerFactory()));
		}

		IDictionary<string, string> GetDefaultHeaders()
		{
			// bool.ToString gives "True" or "False" for X-PreviewApp; callers add authorization
			// headers afterwards with override enabled, so those win on any clash.
			return new Dictionary<string, string>
			{
				{ "Accept", "application/json" },
				{ "X-PreviewApp", _isPreviewApp.Invoke().ToString() }
			};
		}

		public IObservable<T> Get<T>(string url, bool shouldAttachEtag = true)
		{
			return DecorateRequest<T>(url, async (ct) =>
			{
				return await url.WithClient(CreateFlurlClient())
				                .WithHeaders(GetDefaultHeaders(), overrideSameNameHeaders: true)
				                .WithHeaders(GetAuthorizationHeaders(url, shouldAttachEtag), overrideSameNameHeaders: true)
				                .GetAndReceiveAsync<T>(ct);
			});
		}

		/// <summary>
		/// Built fresh for each request, so a token or user agent set after the observable was
		/// created but before it runs is still used.
		/// </summary>
		IDictionary<string, string> GetAuthorizationHeaders(string url, bool shouldAttachEtag)
		{
			Dictionary<string, string> headers = new Dictionary<string, string>();

			// Any on a string is true only for a non-empty value, so an empty user agent is left
			// out rather than sent blank.
			if (_userAgent != null && _userAgent.Any())
			{
				headers.Add("User-Agent", _userAgent);
			}
			if (_authToken != null && _authToken.Any())
			{
				// The token is sent with a "Token " prefix, e.g. a token abc123 becomes the header
				// value "Token abc123".
				headers.Add("Authorization", $"Token {_authToken}");
			}
			if (shouldAttachEtag)
			{
				// The lookup uses the URL string as passed, which for the language variants
				// already includes the query parameter.
				string eTag = _eTagCache.GetETag(url);
				if (!string.IsNullOrEmpty(eTag))
				{
					headers.Add("If-None-Match", eTag);
				}
			}

			return headers;
		}

		IObservable<T> ParameterizedGet<T>(string url, string name, string value, bool shouldAttachEtag = true)
		{
			if (!string.IsNullOrEmpty(url))
			{
				// AddQueryString appends with "?" or with "&" if a query already exists, and
				// encodes the value; e.g. "/covers" with language "de" becomes
				// "/covers?language=de".
				return Get<T>(QueryHelpers.AddQueryString(url, name, value), shouldAttachEtag);
			}
			return Observable.Empty<T>();
		}

		/// <summary>
		/// Sends a JSON null body with only the default headers, and returns a Unit signal instead
		/// of a parsed model.
		/// </summary>
		public IObservable<Unit> PostEmpty(string url)
		{
			return DecorateRequest<IFlurlResponse>(url, async (ct) =>
			{
				return await url.WithClient(CreateFlurlClient())
				                .WithHeaders(GetDefaultHeaders(), overrideSameNameHeaders: true)
				                .PostJsonAsync(null, ct);
			}).ToSignal();
		}

		public IObservable<TResult> Post<TBody, TResult>(string url, TBody body, bool shouldAttachEtag = true)
		{
			return DecorateRequest<TResult>(url, async (ct) =>
			{
				return await url.WithClient(CreateFlurlClient())
				                .WithHeaders(GetDefaultHeaders(), overrideSameNameHeaders: true)
				                .WithHeaders(GetAuthorizationHeaders(url, shouldAttachEtag), overrideSameNameHeaders: true)
				                .PostAndReceiveAsync<TBody, TResult>(body, ct);
			});
		}

		/// <summary>
		/// VerifySinglePurchaseReceipt and PostPushToken land here, because a call with one
		/// inferable type argument cannot bind to the two-type-argument overload.
		/// </summary>
		IObservable<Unit> Post<TBody>(string url, TBody body, bool shouldAttachEtag = true)
		{
			return DecorateRequest<IFlurlResponse>(url, async (ct) =>
			{
				return await url.WithClient(CreateFlurlClient())
				                .WithHeaders(GetDefaultHeaders(), overrideSameNameHeaders: true)
				                .WithHeaders(GetAuthorizationHeaders(url, shouldAttachEtag), overrideSameNameHeaders: true)
				                .PostJsonAsync(body, ct);
			}).ToSignal();
		}

		public IObservable<TResult> UnauthorizedPost<TBody, TResult>(string url, TBody body)
		{
			return DecorateRequest<TResult>(url, async (ct) =>
			{
				return await url.WithClient(CreateFlurlClient())
				                .WithHeaders(GetDefaultHeaders(), overrideSameNameHeaders: true)
				                .PostAndReceiveAsync<TBody, TResult>(body, ct);
			});
		}

		public IObservable<TResult> Patch<TBody, TResult>(string url, TBody body, bool shouldAttachEtag = true)
		{
			return DecorateRequest<TResult>(url, async (ct) =>
			{
				return await url.WithClient(CreateFlurlClient())
				                .WithHeaders(GetDefaultHeaders(), overrideSameNameHeaders: true)
				                .WithHeaders(GetAuthorizationHeaders(url, shouldAttachEtag), overrideSameNameHeaders: true)
				                .PatchAndReceiveAsync<TBody, TResult>(body, ct);
			});
		}

		IObservable<TResult> Delete<TResult>(string url)
		{
			return DecorateRequest<TResult>(url, async ct =>
			{
				// A status of 300 or above throws instead of being parsed as the model.
				return await url.WithClient(CreateFlurlClient())
				                .WithHeaders(GetDefaultHeaders(), overrideSameNameHeaders: true)
				                .WithHeaders(GetAuthorizationHeaders(url, false), overrideSameNameHeaders: true)
				                .DeleteAndReceiveAsync<TResult>(ct);
			});
		}

		public IObservable<User> CreateAnonymousUser(DeviceInfoContainer deviceData, string profileUrl = null)
		{
			// Goes through UnauthorizedPost, so the request carries only the default headers.
			return UnauthorizedPost<DeviceInfoContainer, User>(_tordeniaEndpointsRepository.User(profileUrl), deviceData);
		}

		public IObservable<User> UpdateCurrentUser(string profileUrl = null)
		{
			// Sends no If-None-Match, so the server cannot reply 304 against a cached version of
			// the user.
			return Get<User>(_tordeniaEndpointsRepository.User(profileUrl), shouldAttachEtag: false);
		}

		public IObservable<User> RegisterUser(UserContainer userContainer)
		{
			return Post<UserContainer, User>(_tordeniaEndpointsRepository.Registration, userContainer);
		}

		public IObservable<User> LoginUser(UserContainer userContainer)
		{
			return Post<UserContainer, User>(_tordeniaEndpointsRepository.Login, userContainer);
		}

		public IObservable<User> LogoutUser(DeviceInfoContainer deviceInfo)
		{
			return Post<DeviceInfoContainer, User>(_tordeniaEndpointsRepository.Logout, deviceInfo);
		}

		public IObservable<User> DeleteUser(string profileUrl = null)
		{
			// Reuses the same profile URL as UpdateCurrentUser and CreateAnonymousUser, but with
			// the DELETE verb; Delete never attaches an ETag.
			return Delete<User>(_tordeniaEndpointsRepository.User(profileUrl));
		}

		public IObservable<User> ChangeUserEmail(AccountChange accountChange)
		{
			// ETags are off for both account-change patches, as they are for voucher redemption.
			return Patch<AccountChange, User>(_tordeniaEndpointsRepository.AccountChangeEmail, accountChange, false);
		}

		public IObservable<User> ChangeUserPassword(AccountChange accountChange)
		{
			return Patch<AccountChange, User>(_tordeniaEndpointsRepository.AccountChangePassword, accountChange, false);
		}

		public IObservable<ProfileSettings> GetProfileSettings(string profileUrl = null)
		{
			// With no profile URL, the settings are read from the repository's base address.
			return Get<ProfileSettings>(profileUrl ?? _tordeniaEndpointsRepository.Base);
		}

		public IObservable<StoryChannel> GetStoryChannel()
		{
			return UnauthorizedGet<StoryChannel>(_tordeniaEndpointsRepository.Stories);
		}

		public IObservable<StorySectionsContainer> GetStorySectionsContainer()
		{
			return UnauthorizedGet<StorySectionsContainer>(_tordeniaEndpointsRepository.StorySections);
		}

		public IObservable<Cover> GetCover(long editionId)
		{
			return Get<Cover>(_tordeniaEndpointsRepository.Cover(editionId));
		}

		public IObservable<Article> GetArticle(long articleId)
		{
			return Get<Article>(_tordeniaEndpointsRepository.Article(articleId));
		}

		public IObservable<KioskFile> GetKioskFile(long kioskFileId)
		{
			return Get<KioskFile>(_tordeniaEndpointsRepository.KioskFile(kioskFileId));
		}

		public IObservable<Unit> VerifySinglePurchaseReceipt(PurchaseReceiptContainer receipt)
		{
			// Returns only a completion signal; the receipt result is not parsed into a model.
			return Post(_tordeniaEndpointsRepository.SinglePurchaseReceipts, receipt);
		}

		public IObservable<PurchasedSubscriptionsContainer> VerifySubscriptionReceipt(PurchaseReceiptContainer receipt)
		{
			return Post<PurchaseReceiptContainer, PurchasedSubscriptionsContainer>(_tordeniaEndpointsRepository.SubscriptionReceipts, receipt);
		}

		public IObservable<VoucherResponse> RedeemVoucher(VoucherCode voucherCode)
		{
			return Post<VoucherCode, VoucherResponse>(_tordeniaEndpointsRepository.Vouchers, voucherCode, false);
		}

		public IObservable<ArticlesPage> GetArticleSearchResults(SearchArgs args, string language)
		{
			return PostFilteredByLanguage<SearchArgs, ArticlesPage>(_tordeniaEndpointsRepository.SearchArticles, args, language);
		}

		public IObservable<CoversPage> GetCoverSearchResults(SearchArgs args, string language)
		{
			return PostFilteredByLanguage<SearchArgs, CoversPage>(_tordeniaEndpointsRepository.SearchCovers, args, language);
		}

		public IObservable<Unit> PostPushToken(PushToken token)
		{
			return Post<PushToken>(_tordeniaEndpointsRepository.PushTokens, token);
		}

		public IObservable<PromotionsContainer> GetPromotions(string language)
		{
			return GetFilteredByLanguage<PromotionsContainer>(_tordeniaEndpointsRepository.Promotions, language, false);
		}

		public IObservable<TranslationSettings> GetTranslations()
		{
			return Get<TranslationSettings>(_tordeniaEndpointsRepository.TranslationSettings);
		}

		IObservable<TResult> PostFilteredByLanguage<TBody, TResult>(string url, TBody body, string language, bool shouldAttachEtag = true)
		{
			// The literal "undefined" means no language filter, so the plain URL is used; any
			// other value, including an empty one, is added as a language query parameter.
			if (language != "undefined")
			{
				return ParameterizedPost<TBody, TResult>(url, body, "language", language, shouldAttachEtag);
			}
			return Post<TBody, TResult>(url, body, shouldAttachEtag);
		}

		IObservable<TResult> ParameterizedPost<TBody, TResult>(string url, TBody body, string name, string value, bool shouldAttachEtag = true)
		{
			if (!string.IsNullOrEmpty(url))
			{
				return Post<TBody, TResult>(QueryHelpers.AddQueryString(url, name, value), body, shouldAttachEtag);
			}
			return Observable.Empty<TResult>();
		}

		public IObservable<ArticlesPage> GetArticlesPageOfCategory(ArticleCategory category, string language)
		{
			// A ParentId of -1 marks the root category, which uses the repository's general list;
			// any other category uses its own articles URL. The same rule applies to covers, user
			// covers and kiosk files below.
			string url = category.ParentId == -1L
				            ? _tordeniaEndpointsRepository.Articles
				            : category.ArticlesUrl;
			return GetFilteredByLanguage<ArticlesPage>(url, language);
		}

		IObservable<T> GetFilteredByLanguage<T>(string url, string language, bool shouldAttachEtag = true)
		{
			if (language != "undefined")
			{
				return ParameterizedGet<T>(url, "language", language, shouldAttachEtag);
			}
			return Get<T>(url, shouldAttachEtag);
		}

		public IObservable<CoversPage> GetCoversPageBy(CoverCategory category, string language)
		{
			string url = category.ParentId == -1L
				            ? _tordeniaEndpointsRepository.Covers
				            : category.CoversUrl;
			return GetCoversPageBy(url, language);
		}

		IObservable<CoversPage> GetCoversPageBy(string url, string language, bool shouldAttachEtag = true)
		{
			return GetFilteredByLanguage<CoversPage>(url, language, shouldAttachEtag);
		}

		public IObservable<CoversPage> GetUserCoversPageBy(CoverCategory category, string language)
		{
			string url = category.ParentId == -1L
				            ? _tordeniaEndpointsRepository.UserCovers
				            : category.UserCoversUrl;
			// User covers are fetched without If-None-Match, unlike the general covers list, which
			// keeps the default of true.
			return GetCoversPageBy(url, language, shouldAttachEtag: false);
		}

		public IObservable<KioskFilesPage> GetKioskFilesPageOfCategory(KioskFileCategory category, string language)
		{
			string url = category.ParentId == -1L
				            ? _tordeniaEndpointsRepository.KioskFiles
				            : category.KioskFilesUrl;
			return GetFilteredByLanguage<KioskFilesPage>(url, language);
		}

		public void RemoveETag(string key)
		{
			// Removing the entry for a URL makes the next authorized call to that exact key go out
			// without If-None-Match.
			_eTagCache.RemoveETag(key);
		}

		public void ClearETagCache()
		{
			// Empties the whole shared cache, so no request sends If-None-Match until new
			// responses store ETags again.
			_eTagCache.Clear();
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// Write-only; the value is read when each authorized request builds its headers.
		/// </summary>
		public string AuthToken { set => _authToken = value; }

		public string UserAgent { set => _userAgent = value; }

		/// <summary>
		/// True only when both the token and the user agent are non-empty; the request methods do
		/// not check this themselves.
		/// </summary>
		public bool IsInitialized => !string.IsNullOrEmpty(_authToken)
									  && !string.IsNullOrEmpty(_userAgent);
	}
}
