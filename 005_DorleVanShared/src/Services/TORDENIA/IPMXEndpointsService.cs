/*
 * Declares the HTTP endpoint layer. It has a write-only auth token and user agent, generic GET,
 * POST and PATCH helpers with optional ETag attachment, and typed calls for users, profile
 * settings, articles, covers, kiosk files, purchases, vouchers, search, push tokens, promotions
 * and translations, each returning an observable. ETag entries can be removed by key or cleared
 * through the same service.
 */
using System;
using System.Reactive;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Articles;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Device;
using DorleVan.Shared.Models.KioskFiles;
using DorleVan.Shared.Models.Search;
using DorleVan.Shared.Models.Settings;
using DorleVan.Shared.Models.Users;
using DorleVan.Shared.Models.Voucher;
using DorleVan.Shared.Models.Promotions;
using DorleVan.Shared.Models.Subscriptions;
using DorleVan.Shared.Models.Billing;

namespace DorleVan.Shared.Services.TORDENIA
{
    public interface IPMXEndpointsService : IDisposable
    {
        /// <summary>
        /// Both settings are write-only, so callers cannot read back what they set.
        /// </summary>
        string? AuthToken { set; }

        string? UserAgent { set; }

        bool IsInitialized { get; }
        
        IObservable<T> UnauthorizedGet<T>(string url);

        /// <summary>
        /// shouldAttachEtag defaults to true on Get, Post and Patch, so a caller opts out by
        /// passing false.
        /// </summary>
        IObservable<T> Get<T>(string url, bool shouldAttachEtag = true);

        IObservable<TResult> Post<TBody, TResult>(string url, TBody body, bool shouldAttachEtag = true);

        IObservable<TResult> Patch<TBody, TResult>(string url, TBody body, bool shouldAttachEtag = true);

        /// <summary>
        /// Takes only a url and returns Unit, with no body type and no ETag flag.
        /// </summary>
        IObservable<Unit> PostEmpty(string url);

        /// <summary>
        /// profileUrl is optional here and also on DeleteUser, UpdateCurrentUser and
        /// GetProfileSettings.
        /// </summary>
        IObservable<User> CreateAnonymousUser(DeviceInfoContainer deviceInfo, string? profileUrl = null);

        IObservable<User> RegisterUser(UserContainer userContainer);

        IObservable<User> LoginUser(UserContainer userContainer);

        IObservable<User> LogoutUser(DeviceInfoContainer deviceInfo);

        IObservable<User> DeleteUser(string? profileUrl = null);

        IObservable<User> UpdateCurrentUser(string? profileUrl = null);

        /// <summary>
        /// Email and password changes share the AccountChange payload.
        /// </summary>
        IObservable<User> ChangeUserEmail(AccountChange accountChange);

        IObservable<User> ChangeUserPassword(AccountChange accountChange);

        IObservable<ProfileSettings> GetProfileSettings(string? profileUrl = null);

        /// <summary>
        /// Listing and search calls take a language string next to their category or search args.
        /// </summary>
        IObservable<ArticlesPage> GetArticlesPageOfCategory(ArticleCategory category, string language);

        IObservable<CoversPage> GetCoversPageBy(CoverCategory category, string language);

        IObservable<CoversPage> GetUserCoversPageBy(CoverCategory category, string language);

        IObservable<Article> GetArticle(long articleId);

        IObservable<Cover> GetCover(long editionId);
        
        IObservable<KioskFile> GetKioskFile(long kioskFileId);

        IObservable<KioskFilesPage> GetKioskFilesPageOfCategory(KioskFileCategory category, string language);

        /// <summary>
        /// Single purchases return Unit, while subscription receipts return a
        /// PurchasedSubscriptionsContainer.
        /// </summary>
        IObservable<Unit> VerifySinglePurchaseReceipt(PurchaseReceiptContainer receipt);

        IObservable<PurchasedSubscriptionsContainer> VerifySubscriptionReceipt(PurchaseReceiptContainer receipt);

        IObservable<VoucherResponse> RedeemVoucher(VoucherCode voucherCode);

        IObservable<ArticlesPage> GetArticleSearchResults(SearchArgs searchArgs, string language);

        IObservable<CoversPage> GetCoverSearchResults(SearchArgs searchArgs, string language);

        IObservable<Unit> PostPushToken(PushToken token);

        IObservable<PromotionsContainer> GetPromotions(string language);

        IObservable<TranslationSettings> GetTranslations();
        
        void RemoveETag(string key);
        
        void ClearETagCache();
    }
}
