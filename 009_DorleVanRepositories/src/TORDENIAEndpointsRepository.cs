/*
 * Exposes the URL endpoints for the current product's profile, kept in CurrentTORDENIAEndpoints.
 * That property follows both the stored endpoint records and the selected product from
 * IProductsRepository. When no product is selected yet, the first stored record is used; once one
 * is chosen, the record whose Id matches its ProfileId is used. The public URL properties read
 * that record directly. The string helpers build per-item and per-profile addresses from it or
 * from Base. Callers should check IsInitialized or IsInitializedSignals before reading these
 * members.
 */
namespace DorleVan.Repositories
{
    using ReactiveUI.Fody.Helpers;
    using DorleVan.Contracts.Repositories;
    using DorleVan.Models.Settings;
    using System;
    using System.Linq;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using ReactiveUI;
    using Realms;
    using Flurl;
    using Genesis.Logging;

    public sealed class TORDENIAEndpointsRepository : ReactiveObject, IPMXEndpointsRepository
    {
        readonly CompositeDisposable _disposables;
        readonly RealmProvider _realmProvider;
        readonly IProductsRepository _productsRepository;
        readonly IScheduler _realmScheduler;

        public TORDENIAEndpointsRepository(RealmProvider realmProvider, IProductsRepository productsRepository, IScheduler realmScheduler)
        {
            _disposables = new CompositeDisposable();
            _realmProvider = realmProvider;
            _productsRepository = productsRepository;
            _realmScheduler = realmScheduler;
            InitCurrentTORDENIAEndpointsProperty();
        }

        void InitCurrentTORDENIAEndpointsProperty()
        {
            // StartWith(default) gives CombineLatest a null product at once, so endpoints load
            // before any product is selected. ObserveOn moves product updates to the Realm
            // scheduler, because the selector reads Realm objects. When no record matches, nothing
            // is emitted and the property keeps its previous value.
            Observable.Defer(() => _realmProvider.Invoke()
                    .All<TORDENIAEndpoints>()
                    .AsObservable()
                    .CombineLatest(_productsRepository.GetCurrentProduct().StartWith(default(Models.Products.Product)).ObserveOn(_realmScheduler),
                        (endpoints, product) => endpoints.FirstOrDefault(x => product is null || x.Id == product.ProfileId))
                    .WhereNotNull()
                    .Select(x => x.CreateCopy()))
                .SubscribeOn(_realmScheduler)
                .ToPropertyEx(this, x => x.CurrentTORDENIAEndpoints)
                .DisposeWith(_disposables);
        }

        public void PersistEndpoints(TORDENIAEndpoints tordeniaEndpoints)
        {
            // The true argument makes Add update an existing record with the same primary key
            // instead of adding a duplicate.
            _realmProvider.Invoke().Add(tordeniaEndpoints, true);
        }

        /// <summary>
        /// Each ".json" occurrence becomes "/{id}.json". For example, ".../articles.json" with 42
        /// becomes ".../articles/42.json".
        /// </summary>
        public string Article(long articleId) => CurrentTORDENIAEndpoints.ArticlesUrl.Replace(".json", $"/{articleId}.json");
        public string Cover(long editionId) => CurrentTORDENIAEndpoints.CoversUrl.Replace(".json", $"/{editionId}.json");
        public string KioskFile(long kioskFileId) => CurrentTORDENIAEndpoints.KioskFilesUrl.Replace(".json", $"/{kioskFileId}.json");

        /// <summary>
        /// A profile URL ".../p.json" becomes ".../p/account". When it is null, Base is used
        /// instead.
        /// </summary>
        public string User(string profileUrl = null) => (profileUrl?.Replace(".json", "/") ?? Base).AppendPathSegment("account");

        public string ConnectedProfile(string profileToken) =>
            $"{String.Join("/", Base.Split('/').SkipLast(Base.EndsWith("/") ? 2 : 1))}".AppendPathSegment(profileToken) + "/";

        public void Dispose() => _disposables.Dispose();

        #region Properties

        /// <summary>
        /// The members below read CurrentTORDENIAEndpoints directly and throw while it is still
        /// null, so check this first.
        /// </summary>
        public bool IsInitialized => CurrentTORDENIAEndpoints != null;
        /// <summary>
        /// Base is set from outside and is not taken from the endpoints record. User with no
        /// argument and ConnectedProfile both depend on it.
        /// </summary>
        public string Base { get; set; }

        /// <summary>
        /// WhenAnyValue emits the current value first, so this starts with false until endpoints
        /// load.
        /// </summary>
        public IObservable<bool> IsInitializedSignals => this.WhenAnyValue(x => x.CurrentTORDENIAEndpoints).Select(x => x is not null);

        public string AccountChangeEmail => CurrentTORDENIAEndpoints.AccountChangeEmailUrl;
        public string AccountChangePassword => CurrentTORDENIAEndpoints.AccountChangePasswordUrl;
        public string ArticlesHost => CurrentTORDENIAEndpoints.ArticlesHostUrl;
        public string Articles => CurrentTORDENIAEndpoints.ArticlesUrl;
        public string Covers => CurrentTORDENIAEndpoints.CoversUrl;
        public string CrashLogs => CurrentTORDENIAEndpoints.CrashLogsUrl;
        public string KioskFiles => CurrentTORDENIAEndpoints.KioskFilesUrl;
        public string Login => CurrentTORDENIAEndpoints.LoginUrl;
        public string Logout => CurrentTORDENIAEndpoints.LogoutUrl;
        public string Places => CurrentTORDENIAEndpoints.PlacesUrl;
        public string PlacesCheck => CurrentTORDENIAEndpoints.PlacesCheckUrl;
        public string Promotions => CurrentTORDENIAEndpoints.PromotionsUrl;
        public string PushTokens => CurrentTORDENIAEndpoints.PushTokensUrl;
        public string Registration => CurrentTORDENIAEndpoints.RegistrationUrl;
        public string SearchArticles => CurrentTORDENIAEndpoints.SearchArticlesUrl;
        public string SearchCovers => CurrentTORDENIAEndpoints.SearchCoversUrl;
        public string SinglePurchaseReceipts => CurrentTORDENIAEndpoints.SinglePurchaseReceiptsUrl;
        public string Stories => CurrentTORDENIAEndpoints.StoriesUrl;
        public string StorySections => CurrentTORDENIAEndpoints.StorySectionsUrl;
        public string SubscriptionReceipts => CurrentTORDENIAEndpoints.SubscriptionReceiptsUrl;
        public string TranslationSettings => CurrentTORDENIAEndpoints.TranslationsUrl;
        public string UserCovers => CurrentTORDENIAEndpoints.UserCoversUrl;
        public string Vouchers => CurrentTORDENIAEndpoints.VouchersUrl;

        #endregion

        #region ObservableAsProperty
        
        /// <summary>
        /// Filled by ToPropertyEx from the pipeline built in the constructor.
        /// </summary>
        [ObservableAsProperty]
        TORDENIAEndpoints CurrentTORDENIAEndpoints { get; }

        #endregion
    }
}
