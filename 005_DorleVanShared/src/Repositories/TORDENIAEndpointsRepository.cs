/*
 * Resolves the endpoint URLs for the current product and builds request URLs from them. A live
 * Realm query of stored endpoint records is combined with the current product from the products
 * repository. The matching record is copied into CurrentTORDENIAEndpoints, which every URL getter
 * and builder reads. Base is set separately and feeds User and ConnectedProfile.
 */
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Flurl;
using DorleVan.Shared.Models.Products;
using DorleVan.Shared.Models.Settings;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Realms;

namespace DorleVan.Shared.Repositories;

public sealed class TORDENIAEndpointsRepository : ReactiveObject, IPMXEndpointsRepository, IDisposable
{
    private readonly CompositeDisposable _disposables;
    private readonly RealmProvider _realmProvider;
    private readonly IProductsRepository _productsRepository;
    private readonly IScheduler _realmScheduler;

    [ObservableAsProperty] private TORDENIAEndpoints? CurrentTORDENIAEndpoints { get; }

    public TORDENIAEndpointsRepository(RealmProvider realmProvider, IProductsRepository productsRepository, IScheduler realmScheduler)
    {
        _disposables = [];
        _realmProvider = realmProvider;
        _productsRepository = productsRepository;
        _realmScheduler = realmScheduler;

        InitCurrentTORDENIAEndpointsProperty();
    }

    /// <summary>
    /// StartWith lets a result appear before any product is chosen, taking the first record; after
    /// that, the record whose Id equals the product's ProfileId is used. ObserveOn keeps the
    /// selector on the realm thread, where the Realm objects live. When nothing matches,
    /// WhereNotNull drops the result, so the previous endpoints stay.
    /// </summary>
    private void InitCurrentTORDENIAEndpointsProperty() =>
        Observable.Defer(() =>
                _realmProvider.Invoke()
                    .All<TORDENIAEndpoints>()
                    .AsObservable()
                    .CombineLatest(
                        _productsRepository.GetCurrentProduct().StartWith(default(Product)).ObserveOn(_realmScheduler),
                        (endpoints, product) =>
                            endpoints.FirstOrDefault(x => product == null || x.Id == product.ProfileId))
                    .WhereNotNull()
                    .Select(x => x.CreateCopy()))
            .SubscribeOn(_realmScheduler)
            .ToPropertyEx(this, x => x.CurrentTORDENIAEndpoints)
            .DisposeWith(_disposables);

    /// <summary>
    /// Upserts by primary key. It opens no transaction, so the caller must be inside a Realm write.
    /// </summary>
    public void PersistEndpoints(TORDENIAEndpoints tordeniaEndpoints) =>
        _realmProvider.Invoke().Add(tordeniaEndpoints, true);

    #region Building URLs

    /// <summary>
    /// Every ".json" is replaced: ".../articles.json" with id 42 becomes ".../articles/42.json".
    /// Like the getters below, this throws if no endpoints are loaded yet.
    /// </summary>
    public string Article(long articleId) =>
        CurrentTORDENIAEndpoints!.ArticlesUrl.Replace(".json", $"/{articleId}.json");

    public string Cover(long editionId) =>
        CurrentTORDENIAEndpoints!.CoversUrl.Replace(".json", $"/{editionId}.json");

    public string KioskFile(long kioskFileId) =>
        CurrentTORDENIAEndpoints!.KioskFilesUrl.Replace(".json", $"/{kioskFileId}.json");

    /// <summary>
    /// A profile URL ".../p.json" becomes ".../p/account"; with null, "account" is appended to Base
    /// instead.
    /// </summary>
    public string User(string? profileUrl = null) =>
        (profileUrl?.Replace(".json", "/") ?? Base).AppendPathSegment("account");

    public string ConnectedProfile(string profileToken)
    {
        var baseParts = Base.Split('/');
        var configProfile = string.Join("/", baseParts.SkipLast(Base.EndsWith("/") ? 2 : 1));
        
        return configProfile.AppendPathSegment(profileToken) + "/"; // so that it "dissapears" with AppendPathSegment
    }

    public void Dispose() => _disposables.Dispose();

    #endregion

    #region publics

    public bool IsInitialized => CurrentTORDENIAEndpoints != null;
    /// <summary>
    /// WhenAnyValue emits the current state on subscribe and then again on each change.
    /// </summary>
    public IObservable<bool> IsInitializedSignals => this.WhenAnyValue(x => x.CurrentTORDENIAEndpoints).Select(x => x != null);

    /// <summary>
    /// Must be assigned before User is called without a profile URL, and before ConnectedProfile.
    /// </summary>
    public string Base { get; set; } = null!;
    public string AccountChangeEmail => CurrentTORDENIAEndpoints!.AccountChangeEmailUrl;
    public string AccountChangePassword => CurrentTORDENIAEndpoints!.AccountChangePasswordUrl;
    public string ArticlesHost => CurrentTORDENIAEndpoints!.ArticlesHostUrl;
    public string Articles => CurrentTORDENIAEndpoints!.ArticlesUrl;
    public string Covers => CurrentTORDENIAEndpoints!.CoversUrl;
    public string CrashLogs => CurrentTORDENIAEndpoints!.CrashLogsUrl;
    public string KioskFiles => CurrentTORDENIAEndpoints!.KioskFilesUrl;
    public string Login => CurrentTORDENIAEndpoints!.LoginUrl;
    public string Logout => CurrentTORDENIAEndpoints!.LogoutUrl;
    public string Places => CurrentTORDENIAEndpoints!.PlacesUrl;
    public string PlacesCheck => CurrentTORDENIAEndpoints!.PlacesCheckUrl;
    public string Promotions => CurrentTORDENIAEndpoints!.PromotionsUrl;
    public string PushTokens => CurrentTORDENIAEndpoints!.PushTokensUrl;
    public string Registration => CurrentTORDENIAEndpoints!.RegistrationUrl;
    public string SearchArticles => CurrentTORDENIAEndpoints!.SearchArticlesUrl;
    public string SearchCovers => CurrentTORDENIAEndpoints!.SearchCoversUrl;
    public string SinglePurchaseReceipts => CurrentTORDENIAEndpoints!.SinglePurchaseReceiptsUrl;
    public string SubscriptionReceipts => CurrentTORDENIAEndpoints!.SubscriptionReceiptsUrl;
    public string TranslationSettings => CurrentTORDENIAEndpoints!.TranslationsUrl;
    public string UserCovers => CurrentTORDENIAEndpoints!.UserCoversUrl;
    public string Vouchers => CurrentTORDENIAEndpoints!.VouchersUrl;

    #endregion
}
