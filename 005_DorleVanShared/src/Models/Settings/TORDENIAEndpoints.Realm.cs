/*
 * Holds a set of service endpoint URLs as a Realm-persisted object that is filled from a JSON
 * document of HAL-style links. Newtonsoft.Json passes each linked object to a private, write-only
 * property marked Ignored, and that setter keeps only the link's Href in a public string property.
 * Realm stores those strings and never the link objects. The URL properties have private setters,
 * so other classes only read them. CreateCopy, Equals and GetHashCode all work over the same tuple
 * of Id and URL fields.
 */
using System;
using Newtonsoft.Json;
using DorleVan.Shared.Models.Settings;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models.Settings
{
    /// <summary>
    /// Sealed Realm model that meets its copy contract through CreateCopy, which returns a detached
    /// instance.
    /// </summary>
    public sealed class TORDENIAEndpoints : RealmObject, ICanBeCopied<TORDENIAEndpoints>
    {
        #region Id

        /// <summary>
        /// Realm keeps Id unique across stored objects. The internal setter lets code in this
        /// assembly assign it, and it stays 0 until someone does. DoNotNotify tells
        /// PropertyChanged.Fody not to weave change notifications into this property.
        /// </summary>
        [PrimaryKey]
        [DoNotNotify]
        public long Id { get; internal set; }

        #endregion

        #region JSON Mapping

        /// <summary>
        /// Having no getter, this property is only read from JSON and is never written back out.
        /// Ignored keeps the JsonHalLink type out of the Realm schema.
        /// </summary>
        [JsonProperty("account_change_email")] [Ignored]
        private JsonHalLink AccountChangeEmailLink
        {
            // A JSON null link sets the URL to null. If the key is absent, the setter never runs
            // and AccountChangeEmailUrl keeps whatever value it already had.
            set => AccountChangeEmailUrl = value?.Href;
        }

        [JsonProperty("account_change_password")] [Ignored]
        private JsonHalLink AccountChangePasswordLink
        {
            set => AccountChangePasswordUrl = value?.Href;
        }

        /// <summary>
        /// The JSON key "google_purchases" feeds SinglePurchaseReceiptsUrl, so the key and the
        /// property name do not match.
        /// </summary>
        [JsonProperty("google_purchases")] [Ignored]
        private JsonHalLink SinglePurchaseReceiptsLink
        {
            set => SinglePurchaseReceiptsUrl = value?.Href;
        }

        [JsonProperty("articles_host")]
        [Ignored]
        private JsonHalLink ArticlesHostLink
        {
            set => ArticlesHostUrl = value?.Href;
        }

        [JsonProperty("articles_v2")]
        [Ignored]
        private JsonHalLink ArticlesLink
        {
            set => ArticlesUrl = value?.Href;
        }

        /// <summary>
        /// The JSON key "editions" fills CoversUrl.
        /// </summary>
        [JsonProperty("editions")]
        [Ignored]
        private JsonHalLink CoversLink
        {
            set => CoversUrl = value?.Href;
        }

        [JsonProperty("crashlogs")] 
        [Ignored]
        private JsonHalLink CrashLogsLink
        {
            set => CrashLogsUrl = value?.Href;
        }

        /// <summary>
        /// The JSON key "downloads" fills KioskFilesUrl.
        /// </summary>
        [JsonProperty("downloads")] [Ignored]
        private JsonHalLink KioskFilesLink
        {
            set => KioskFilesUrl = value?.Href;
        }

        [JsonProperty("login")] [Ignored]
        private JsonHalLink LoginLink
        {
            set => LoginUrl = value?.Href;
        }

        [JsonProperty("logout")] [Ignored]
        private JsonHalLink LogoutLink
        {
            set => LogoutUrl = value?.Href;
        }

        [JsonProperty("places")] [Ignored]
        private JsonHalLink PlacesLink
        {
            set => PlacesUrl = value?.Href;
        }

        [JsonProperty("places_check")] [Ignored]
        private JsonHalLink PlacesCheckLink
        {
            set => PlacesCheckUrl = value?.Href;
        }

        [JsonProperty("promotions")] [Ignored]
        private JsonHalLink PromotionsLink
        {
            set => PromotionsUrl = value?.Href;
        }

        /// <summary>
        /// The JSON key "fcm_tokens" fills PushTokensUrl.
        /// </summary>
        [JsonProperty("fcm_tokens")] [Ignored]
        private JsonHalLink PushTokensLink
        {
            set => PushTokensUrl = value?.Href;
        }

        [JsonProperty("registration")] [Ignored]
        private JsonHalLink RegistrationLink
        {
            set => RegistrationUrl = value?.Href;
        }

        [JsonProperty("search_articles")] [Ignored]
        private JsonHalLink SearchArticlesLink
        {
            set => SearchArticlesUrl = value?.Href;
        }

        /// <summary>
        /// The JSON key "search" fills SearchCoversUrl, which Realm stores under the column name
        /// SearchUrl.
        /// </summary>
        [JsonProperty("search")] [Ignored]
        private JsonHalLink SearchCoversLink
        {
            set => SearchCoversUrl = value?.Href;
        }

        [JsonProperty("google_subscriptions")] [Ignored]
        private JsonHalLink SubscriptionReceiptsLink
        {
            set => SubscriptionReceiptsUrl = value?.Href;
        }

        [JsonProperty("translations")] [Ignored]
        private JsonHalLink TranslationsLink
        {
            set => TranslationsUrl = value?.Href;
        }

        /// <summary>
        /// The JSON key "user_editions" fills UserCoversUrl.
        /// </summary>
        [JsonProperty("user_editions")] [Ignored]
        private JsonHalLink UserCoversLink
        {
            set => UserCoversUrl = value?.Href;
        }

        [JsonProperty("vouchers")] [Ignored]
        private JsonHalLink VouchersLink
        {
            set => VouchersUrl = value?.Href;
        }

        #endregion

        #region Properties

        /// <summary>
        /// These string properties are the persisted state. Their private setters are reached by
        /// the link setters above and by CreateCopy's object initializer.
        /// </summary>
        [DoNotNotify]
        public string AccountChangeEmailUrl { get; private set; }

        [DoNotNotify]
        public string AccountChangePasswordUrl { get; private set; }

        [DoNotNotify]
        public string AnonymousUserUrl { get; private set; }

        [DoNotNotify]
        public string ArticlesHostUrl { get; private set; }

        [DoNotNotify]
        public string ArticlesUrl { get; private set; }

        [DoNotNotify]
        public string BaseUrl { get; private set; }

        [DoNotNotify]
        public string CoversUrl { get; private set; }

        [DoNotNotify]
        public string CrashLogsUrl { get; private set; }

        [DoNotNotify]
        public string KioskFilesUrl { get; private set; }

        [DoNotNotify]
        public string LoginUrl { get; private set; }

        [DoNotNotify]
        public string LogoutUrl { get; private set; }

        [DoNotNotify]
        public string PlacesUrl { get; private set; }

        [DoNotNotify]
        public string PlacesCheckUrl { get; private set; }

        [DoNotNotify]
        public string PromotionsUrl { get; private set; }

        [DoNotNotify]
        public string PushTokensUrl { get; private set; }

        [DoNotNotify]
        public string RegistrationUrl { get; private set; }

        [DoNotNotify]
        public string SearchArticlesUrl { get; private set; }

        /// <summary>
        /// MapTo makes Realm store this property in a column named SearchUrl. Any Realm query or
        /// schema work must use that stored name rather than the C# name.
        /// </summary>
        [MapTo("SearchUrl")]
        [DoNotNotify]
        public string SearchCoversUrl { get; private set; }

        /// <summary>
        /// Realm stores this property in the column CoverReceiptsUrl. In JSON it is filled from the
        /// "google_purchases" key.
        /// </summary>
        [MapTo("CoverReceiptsUrl")]
        [DoNotNotify]
        public string SinglePurchaseReceiptsUrl { get; private set; }

        [DoNotNotify]
        public string SubscriptionReceiptsUrl { get; private set; }

        [DoNotNotify]
        public string TranslationsUrl { get; private set; }

        [DoNotNotify]
        public string UserCoversUrl { get; private set; }

        [DoNotNotify]
        public string VouchersUrl { get; private set; }

        #endregion

        #region Ctor

        /// <summary>
        /// Realm needs a public parameterless constructor to build managed objects. Newtonsoft.Json
        /// and CreateCopy also create instances through it.
        /// </summary>
        public TORDENIAEndpoints()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds a new unmanaged object by reading each listed property from this one. Strings are
        /// immutable, so the two objects can safely share the references. The copy keeps the same
        /// Id, so it is a detached snapshot of the same primary key, and later changes to the
        /// stored object are not reflected in it.
        /// </summary>
        public TORDENIAEndpoints CreateCopy()
            => new()
            {
                Id = Id,
                AccountChangeEmailUrl = AccountChangeEmailUrl,
                AccountChangePasswordUrl = AccountChangePasswordUrl,
                ArticlesHostUrl = ArticlesHostUrl,
                ArticlesUrl = ArticlesUrl,
                CoversUrl = CoversUrl,
                CrashLogsUrl = CrashLogsUrl,
                KioskFilesUrl = KioskFilesUrl,
                LoginUrl = LoginUrl,
                LogoutUrl = LogoutUrl,
                PlacesUrl = PlacesUrl,
                PlacesCheckUrl = PlacesCheckUrl,
                PromotionsUrl = PromotionsUrl,
                PushTokensUrl = PushTokensUrl,
                RegistrationUrl = RegistrationUrl,
                SearchArticlesUrl = SearchArticlesUrl,
                SearchCoversUrl = SearchCoversUrl,
                SinglePurchaseReceiptsUrl = SinglePurchaseReceiptsUrl,
                SubscriptionReceiptsUrl = SubscriptionReceiptsUrl,
                TranslationsUrl = TranslationsUrl,
                UserCoversUrl = UserCoversUrl,
                VouchersUrl = VouchersUrl
            };

        /// <summary>
        /// Hashes a 22-element value tuple, which ValueTuple nests past its seventh element. Each
        /// element's default hash is combined, and null strings are allowed. It covers the same
        /// fields as Equals, so objects that compare equal always hash alike.
        /// </summary>
        public override int GetHashCode() => (
            Id,
            AccountChangeEmailUrl, AccountChangePasswordUrl,
            ArticlesHostUrl, ArticlesUrl,
            CoversUrl, CrashLogsUrl,
            KioskFilesUrl, LoginUrl, LogoutUrl,
            PlacesUrl, PlacesCheckUrl,
            PromotionsUrl, PushTokensUrl,
            RegistrationUrl, SearchArticlesUrl,
            SearchCoversUrl, SinglePurchaseReceiptsUrl, SubscriptionReceiptsUrl,
            TranslationsUrl, UserCoversUrl, VouchersUrl).GetHashCode();

        /// <summary>
        /// A null or non-TORDENIAEndpoints argument fails the type test and returns false.
        /// Otherwise the two tuples are compared element by element with default comparers, which
        /// compare strings ordinally and case-sensitively. For example, objects that differ only in
        /// Id, or only in the letter case of LoginUrl, are not equal.
        /// </summary>
        public override bool Equals(object? obj) => obj is TORDENIAEndpoints equ && (
            Id,
            AccountChangeEmailUrl, AccountChangePasswordUrl,
            ArticlesHostUrl, ArticlesUrl,
            CoversUrl, CrashLogsUrl,
            KioskFilesUrl, LoginUrl, LogoutUrl,
            PlacesUrl, PlacesCheckUrl,
            PromotionsUrl, PushTokensUrl,
            RegistrationUrl, SearchArticlesUrl,
            SearchCoversUrl, SinglePurchaseReceiptsUrl, SubscriptionReceiptsUrl,
            TranslationsUrl, UserCoversUrl, VouchersUrl)
            .Equals((
                equ.Id,
                equ.AccountChangeEmailUrl, equ.AccountChangePasswordUrl,
                equ.ArticlesHostUrl, equ.ArticlesUrl,
                equ.CoversUrl, equ.CrashLogsUrl,
                equ.KioskFilesUrl, equ.LoginUrl, equ.LogoutUrl,
                equ.PlacesUrl, equ.PlacesCheckUrl,
                equ.PromotionsUrl, equ.PushTokensUrl,
                equ.RegistrationUrl, equ.SearchArticlesUrl,
                equ.SearchCoversUrl, equ.SinglePurchaseReceiptsUrl, equ.SubscriptionReceiptsUrl,
                equ.TranslationsUrl, equ.UserCoversUrl, equ.VouchersUrl));

        #endregion
    }
}
