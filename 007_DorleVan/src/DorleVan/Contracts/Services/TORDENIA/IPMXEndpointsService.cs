/*
 * Declares the backend HTTP client as observables. It offers generic unauthorized GET, ETag-aware
 * GET and POST, and empty POST helpers, plus typed endpoints for users, settings, articles,
 * covers, stories, purchases, vouchers, search, push tokens and promotions. AuthToken and
 * UserAgent are set from outside, and IsInitialized reports readiness. ETag entries can be removed
 * per key or all at once.
 */
using System;
using System.Reactive;

using DorleVan.Models;
using DorleVan.Models.Articles;
using DorleVan.Models.Billing;
using DorleVan.Models.Categories;
using DorleVan.Models.Covers;
using DorleVan.Models.Device;
using DorleVan.Models.Promotions;
using DorleVan.Models.Search;
using DorleVan.Models.Settings;
using DorleVan.Models.Stories;
using DorleVan.Models.Subscriptions;
using DorleVan.Models.Users;
using DorleVan.Models.Voucher;

namespace DorleVan.Contracts.Services.TORDENIA
{
    public interface IPMXEndpointsService : IDisposable
    {
        /// <summary>
        /// Write-only, so the token cannot be read back through this interface.
        /// </summary>
        string AuthToken { set; }

        string UserAgent { set; }


        bool IsInitialized { get; }


        IObservable<T> UnauthorizedGet<T>(string url);

        /// <summary>
        /// shouldAttachEtag defaults to true, so callers must pass false to send the request
        /// without one.
        /// </summary>
        IObservable<T> Get<T>(string url, bool shouldAttachEtag = true);

        IObservable<TResult> Post<TBody, TResult>(string url, TBody body, bool shouldAttachEtag = true);

        /// <summary>
        /// Yields Unit, so no typed response body is returned.
        /// </summary>
        IObservable<Unit> PostEmpty(string url);


        /// <summary>
        /// Every account call returns a User. Anonymous creation and logout take device info, while
        /// register and login take a UserContainer.
        /// </summary>
        IObservable<User> CreateAnonymousUser(DeviceInfoContainer deviceInfo);

        IObservable<User> RegisterUser(UserContainer userContainer);

        IObservable<User> LoginUser(UserContainer userContainer);

        IObservable<User> LogoutUser(DeviceInfoContainer deviceInfo);

        IObservable<User> UpdateCurrentUser();


        IObservable<ProfileSettings> GetProfileSettings();


        IObservable<ArticlesPage> GetArticlesPageOfCategory(ArticleCategory category, string language);

        IObservable<CoversPage> GetCoversPageBy(CoverCategory category, string language);

        IObservable<CoversPage> GetUserCoversPageBy(CoverCategory category, string language);


        IObservable<StoryChannel> GetStoryChannel();

        IObservable<StorySectionsContainer> GetStorySectionsContainer();


        IObservable<Article> GetArticle(long articleId);

        IObservable<Cover> GetCover(long editionId);


        /// <summary>
        /// Single purchase verification yields Unit, while subscription verification returns the
        /// purchased subscriptions container.
        /// </summary>
        IObservable<Unit> VerifySinglePurchaseReceipt(PurchaseReceiptContainer receipt);

        IObservable<PurchasedSubscriptionsContainer> VerifySubscriptionReceipt(PurchaseReceiptContainer receipt);


        IObservable<VoucherResponse> RedeemVoucher(VoucherCode voucherCode);


        IObservable<ArticlesPage> GetArticleSearchResults(SearchArgs searchArgs, string language);

        IObservable<CoversPage> GetCoverSearchResults(SearchArgs searchArgs, string language);


        IObservable<Unit> PostPushToken(PushToken token);


        IObservable<PromotionsContainer> GetPromotions(string language);


        void RemoveETag(string key);

        void ClearETagCache();
    }
}
