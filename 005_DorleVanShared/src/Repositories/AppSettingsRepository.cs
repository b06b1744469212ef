/*
 * Reads build settings from a JSON stream once, then keeps the ProfileSettings, BrandingSettings
 * and TopicSettings properties in step with Realm and with the current product. ProfileSettings is
 * the root: branding and topic settings are derived from its nested objects, and changes to
 * branding and profile push the API base URL and the CDN URL into other components.
 * UpdateProfileSettings fetches settings through the endpoints service, fills in default branding
 * and writes them in one Realm transaction, which the Realm query then re-emits into the
 * properties. Every subscription is held in one CompositeDisposable that Dispose releases.
 */
using Genesis.Logging;
using Newtonsoft.Json;
using DorleVan.Shared.Models.Categories.Topics;
using DorleVan.Shared.Models.Products;
using DorleVan.Shared.Models.Settings;
using DorleVan.Shared.Services.TORDENIA;
using DorleVan.Utility;
using Realms;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using static System.Reactive.Linq.Observable;

namespace DorleVan.Shared.Repositories;

public sealed class AppSettingsRepository : ReactiveObject, IAppSettingsRepository, IDisposable
{
    private readonly CompositeDisposable _disposables;
    private readonly RealmProvider _realmProvider;
    private readonly IPMXEndpointsService _tordeniaEndpointsService;
    private readonly IArticleCategoriesRepository _articleCategoriesRepository;
    private readonly ICoverCategoriesRepository _coverCategoriesRepository;
    private readonly IKioskFileCategoriesRepository _kioskFileCategoriesRepository;
    private readonly IExternalLinksRepository _externalLinksRepository;
    private readonly IPMXEndpointsRepository _tordeniaEndpointsRepository;
    private readonly IProductsRepository _productsRepository;
    private readonly ISubscriptionsRepository _subscriptionsRepository;
    private readonly ITopicsRepository _topicsRepository;
    /// <summary>
    /// Realm instances and live objects are tied to the thread that opened them, so Realm queries,
    /// copies and writes are moved onto this scheduler.
    /// </summary>
    private readonly IScheduler _realmScheduler;

    public AppSettingsRepository(
        Stream buildSettingsFileStream,
        RealmProvider realmProvider,
        IPMXEndpointsService tordeniaEndpointsService,
        IArticleCategoriesRepository articleCategoriesRepository,
        ICoverCategoriesRepository coverCategoriesRepository,
        IKioskFileCategoriesRepository kioskFileCategoriesRepository,
        IExternalLinksRepository externalLinksRepository,
        IPMXEndpointsRepository tordeniaEndpointsRepository,
        IProductsRepository productsRepository,
        ISubscriptionsRepository subscriptionsRepository,
        ITopicsRepository topicsRepository,
        IScheduler realmScheduler)
    {
        _disposables = new CompositeDisposable();
        _realmProvider = realmProvider;
        // BuildSettings can be null after deserializing, which is why InitBaseUrl,
        // InitBrandingSettingsProperty and ApplyDefaultBrandingIfDeactivated all guard it.
        BuildSettings = JsonConvert.DeserializeObject<BuildSettings>(new StreamReader(buildSettingsFileStream).ReadToEnd());
        _tordeniaEndpointsService = tordeniaEndpointsService;
        _articleCategoriesRepository = articleCategoriesRepository;
        _coverCategoriesRepository = coverCategoriesRepository;
        _kioskFileCategoriesRepository = kioskFileCategoriesRepository;
        _externalLinksRepository = externalLinksRepository;
        _tordeniaEndpointsRepository = tordeniaEndpointsRepository;
        _productsRepository = productsRepository;
        _subscriptionsRepository = subscriptionsRepository;
        _topicsRepository = topicsRepository;
        _realmScheduler = realmScheduler;

        // The URL subscribers are set up before the three derived properties; they react to
        // ProfileSettings and BrandingSettings on every change, so they also see values those
        // properties produce later.
        InitBaseUrl();
        InitCdnUrlBuilder();
        InitProfileSettingsProperty();
        InitBrandingSettingsProperty();
        InitTopicSettingsProperty();
    }

    private void InitBaseUrl()
    {
        // StartWith gives the endpoints repository the build's base URL before any branding
        // arrives; nulls are dropped, and "%locale%" becomes the two-letter UI language, so
        // ".../%locale%/api" with a de-DE UI culture becomes ".../de/api".
        this.WhenAnyValue(x => x.BrandingSettings.BaseUrl)
            .StartWith(BuildSettings?.BaseUrl)
            .WhereNotNull()
            .SubscribeSafe(x => _tordeniaEndpointsRepository.Base = x.Replace("%locale%", CultureInfo.CurrentUICulture.TwoLetterISOLanguageName))
            .DisposeWith(_disposables);
    }

    private void InitCdnUrlBuilder()
    {
        // Only non-null CdnUrl values reach the static CdnUrlBuilder, so a later profile without
        // one keeps the previous CDN URL in place.
        this.WhenAnyValue(x => x.ProfileSettings)
            .Where(x => x?.CdnUrl != null)
            .SubscribeSafe(x => CdnUrlBuilder.CdnUrl = x.CdnUrl)
            .DisposeWith(_disposables);
    }

    private void InitProfileSettingsProperty()
    {
        // Defer opens the Realm only on subscription, and SubscribeOn puts that on the Realm
        // scheduler. Each change to the stored profiles is combined with the current product;
        // StartWith(null) lets a value emit before any product exists. With no product the first
        // stored profile is taken, otherwise the one whose Id equals product.ProfileId; if none
        // matches, nothing is emitted and the property keeps its last value. The property holds
        // what CreateCopy returns, not the Realm result.
        Defer(() => _realmProvider()
            .All<ProfileSettings>()
            .AsObservable()
            .CombineLatest(
                _productsRepository.GetCurrentProductNullable().StartWith((Product)null).ObserveOn(_realmScheduler),
                (settings, product) => settings.FirstOrDefault(x => product == null || x.Id == product.ProfileId)
            )
            .WhereNotNull()
            .Select(x => x.CreateCopy()))
            .SubscribeOn(_realmScheduler)
            .ToPropertyEx(this, x => x.ProfileSettings)
            .DisposeWith(_disposables);
    }

    private void InitBrandingSettingsProperty()
    {
        // Starts as BuildSettings.DefaultBranding and is replaced when ProfileSettings carries
        // non-null branding; a profile with null branding leaves the previous value.
        this.WhenAnyValue(x => x.ProfileSettings.BrandingSettings)
            .WhereNotNull()
            .SubscribeOn(_realmScheduler)
            .Select(x => x.CreateCopy())
            .ToPropertyEx(this, x => x.BrandingSettings, BuildSettings?.DefaultBranding)
            .DisposeWith(_disposables);
    }

    private void InitTopicSettingsProperty()
    {
        // Unlike branding, null passes through via x?.CreateCopy(), so TopicSettings becomes null
        // when the profile has no topic settings.
        this.WhenAnyValue(x => x.ProfileSettings.TopicSettings)
            .SubscribeOn(_realmScheduler)
            .Select(x => x?.CreateCopy())
            .ToPropertyEx(this, x => x.TopicSettings)
            .DisposeWith(_disposables);
    }

    /// <summary>
    /// Results are moved onto the Realm scheduler before the two Do steps because persisting writes
    /// to Realm; default branding is applied first so the stored profile already carries it.
    /// ToSignal reduces the result to Unit.
    /// </summary>
    public IObservable<Unit> UpdateProfileSettings(string profileUrl = null) =>
        FetchProfileSettings(profileUrl)
            .ObserveOn(_realmScheduler)
            .Do(ApplyDefaultBrandingIfDeactivated)
            .Do(PersistProfileSettings)
            .ToSignal();

    private IObservable<ProfileSettings> FetchProfileSettings(string profileUrl = null) =>
        _tordeniaEndpointsService.GetProfileSettings(profileUrl);

    private void ApplyDefaultBrandingIfDeactivated(ProfileSettings profileSettings)
    {
        // Without BuildSettings the branding stays null, and InitBrandingSettingsProperty then
        // filters it out.
        if (profileSettings.BrandingSettings == null && BuildSettings != null)
        {
            profileSettings.BrandingSettings = BuildSettings.DefaultBranding;
        }
    }

    private void PersistProfileSettings(ProfileSettings profileSettings)
    {
        // The deletions and the upsert share one write transaction; if any step throws before
        // Commit, disposing the uncommitted transaction rolls all of them back.
        var realm = _realmProvider();

        using var transaction = realm.BeginWrite();
        // persist
        _tordeniaEndpointsRepository.PersistEndpoints(profileSettings.TORDENIAEndpoints);
        _articleCategoriesRepository.RemoveOldCategories(profileSettings.Id, profileSettings.ArticleCategories);
        _coverCategoriesRepository.RemoveOldCategories(profileSettings.Id, profileSettings.CoverCategories);
        _kioskFileCategoriesRepository.RemoveOldCategories(profileSettings.Id, profileSettings.KioskFileCategories);
        _productsRepository.DeleteProducts(profileSettings.Id);
        _externalLinksRepository.DeleteExternalLinks(profileSettings.Id);
        _subscriptionsRepository.DeleteSubscriptionTypes(profileSettings.Id);
        _topicsRepository.DeleteTopics(profileSettings.Id);
        // update: true overwrites a stored profile with the same primary key instead of failing on
        // the duplicate.
        realm.Add(profileSettings, update: true);
        // end persist
        transaction.Commit();
        // Refresh lets this thread's Realm see the commit at once, so the ProfileSettings query
        // feeding InitProfileSettingsProperty notifies.
        realm.Refresh();
    }

    /// <summary>
    /// Emits on every change to the stored profiles, giving null when no profile has the given id.
    /// </summary>
    public IObservable<string> GetShopLogoUrl(long profileId) =>
        Defer(() => _realmProvider()
            .All<ProfileSettings>()
            .AsObservable()
            .Select(x => x.FirstOrDefault(a => a.Id == profileId)?.BrandingSettings.ShopLogoUrl))
            .SubscribeOn(_realmScheduler);

    public void Dispose() => _disposables.Dispose();

    public BuildSettings BuildSettings { get; }

    [ObservableAsProperty] public ProfileSettings ProfileSettings { get; }

    [ObservableAsProperty] public BrandingSettings BrandingSettings { get; }

    [ObservableAsProperty] public TopicSettings TopicSettings { get; }
}
