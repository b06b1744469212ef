/*
 * Loads build settings from a JSON stream, then exposes the active profile's settings as reactive
 * properties read from the Realm store, and keeps the endpoint base URL and the CDN URL in step
 * with them. ProfileSettings feeds BrandingSettings and TopicSettings, and BrandingSettings in
 * turn feeds the base URL. UpdateProfileSettings fetches settings from the service, fills in
 * default branding, and rewrites the profile's stored data in one write transaction, which the
 * Realm query behind ProfileSettings then observes. All subscriptions share one
 * CompositeDisposable that Dispose releases.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Newtonsoft.Json;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Models.Settings;
using DorleVan.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Realms;

namespace DorleVan.Repositories
{
    public sealed class AppSettingsRepository : ReactiveObject, IAppSettingsRepository
    {
        readonly CompositeDisposable _disposables;
        readonly RealmProvider _realmProvider;
        readonly IPMXEndpointsService _tordeniaEndpointsService;

        readonly IArticleCategoriesRepository _articleCategoriesRepository;
        readonly ICoverCategoriesRepository _coverCategoriesRepository;
        readonly IKioskFileCategoriesRepository _kioskFileCategoriesRepository;
        readonly IExternalLinksRepository _externalLinksRepository;
        readonly IPMXEndpointsRepository _tordeniaEndpointsRepository;
        readonly IProductsRepository _productsRepository;
        readonly ISubscriptionsRepository _subscriptionsRepository;
        readonly ITopicsRepository _topicsRepository;

        readonly IScheduler _realmScheduler;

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
            IScheduler realmScheduler
        )
        {
            _disposables = new CompositeDisposable();
            _realmProvider = realmProvider;

            // BuildSettings must be assigned before the Init calls below, because they read it for
            // the starting base URL and the initial branding.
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

            // These run last because each subscribes at once and reads the fields assigned above.
            InitBaseUrl();
            InitCdnUrlBuilder();
            InitProfileSettingsProperty();
            InitBrandingSettingsProperty();
            InitTopicSettingsProperty();
        }

        void InitBaseUrl()
        {
            // The build settings' URL is emitted first, and branding URLs follow; null values are
            // dropped. %locale% becomes the two-letter UI language, so "api/%locale%/" under a
            // German UI becomes "api/de/".
            this.WhenAnyValue(x => x.BrandingSettings.BaseUrl)
                .StartWith(BuildSettings?.BaseUrl)
                .WhereNotNull()
                .SubscribeSafe(x => _tordeniaEndpointsRepository.Base = x.Replace("%locale%", CultureInfo.CurrentUICulture.TwoLetterISOLanguageName))
                .DisposeWith(_disposables);
        }

        void InitCdnUrlBuilder()
        {
            // Profiles with no CdnUrl are skipped, so CdnUrlBuilder keeps the last URL it was
            // given.
            this.WhenAnyValue(x => x.ProfileSettings)
                .Where(x => x?.CdnUrl != null)
                .SubscribeSafe(x => CdnUrlBuilder.CdnUrl = x.CdnUrl)
                .DisposeWith(_disposables);
        }

        void InitProfileSettingsProperty()
        {
            // Defer gets the Realm instance only at subscription time, on _realmScheduler. The
            // product stream starts with null, so settings emit before any product is known. While
            // the product is null the first stored profile is picked; otherwise it is the profile
            // whose Id equals the product's ProfileId. No match yields null, which is filtered
            // out, so the property keeps its previous value.
            Observable.Defer(() => _realmProvider.Invoke().All<ProfileSettings>().AsObservable().CombineLatest(_productsRepository.GetCurrentProductNullable().StartWith((Models.Products.Product)null).ObserveOn(_realmScheduler), (settings, product) => settings.FirstOrDefault(x => product == null || x.Id == product.ProfileId)).WhereNotNull().Select(x => x.CreateCopy()))
                                 .SubscribeOn(_realmScheduler)
                                 .ToPropertyEx(this, _ => _.ProfileSettings)
                                 .DisposeWith(_disposables);
        }

        void InitBrandingSettingsProperty()
        {
            // Starts at the build's default branding; a profile without branding is dropped here,
            // leaving the last branding in place.
            this.WhenAnyValue(x => x.ProfileSettings.BrandingSettings)
                .WhereNotNull()
                .SubscribeOn(_realmScheduler)
                .Select(x => x.CreateCopy())
                .ToPropertyEx(this, x => x.BrandingSettings, initialValue: BuildSettings?.DefaultBranding)
                .DisposeWith(_disposables);
        }

        void InitTopicSettingsProperty()
        {
            // Unlike branding, null is passed on, so TopicSettings becomes null when the profile
            // has none.
            this.WhenAnyValue(x => x.ProfileSettings.TopicSettings)
                .SubscribeOn(_realmScheduler)
                .Select(x => x?.CreateCopy())
                .ToPropertyEx(this, x => x.TopicSettings)
                .DisposeWith(_disposables);
        }

        /// <summary>
        /// Default branding is applied before persisting so the stored record already carries it.
        /// Both steps run on _realmScheduler, the scheduler the Realm reads also use.
        /// </summary>
        public IObservable<Unit> UpdateProfileSettings(string profileUrl = null)
        {
            return FetchProfileSettings(profileUrl)
                .ObserveOn(_realmScheduler)
                .Do(ApplyDefaultBrandingIfDeactivated)
                .Do(PersistProfileSettings)
                .ToSignal();
        }

        IObservable<ProfileSettings> FetchProfileSettings(string profileUrl = null) => _tordeniaEndpointsService.GetProfileSettings(profileUrl);

        void ApplyDefaultBrandingIfDeactivated(ProfileSettings profileSettings)
        {
            // If BuildSettings is null the branding stays null and is stored that way.
            if (profileSettings.BrandingSettings == null && BuildSettings != null) {
                profileSettings.BrandingSettings = BuildSettings.DefaultBranding;
            }
        }

        void PersistProfileSettings(ProfileSettings profileSettings)
        {
            var realm = _realmProvider.Invoke();
            // All deletions and the add share one transaction; if any step throws before Commit,
            // disposing the uncommitted transaction rolls it back. Adding with update set to true
            // replaces a stored profile with the same primary key, and Refresh makes this Realm
            // instance see the commit at once.
            using (var transaction = realm.BeginWrite()) {
                _tordeniaEndpointsRepository.PersistEndpoints(profileSettings.TORDENIAEndpoints);
                _articleCategoriesRepository.RemoveOldCategories(profileSettings.Id, profileSettings.ArticleCategories);
                _coverCategoriesRepository.RemoveOldCategories(profileSettings.Id, profileSettings.CoverCategories);
                _kioskFileCategoriesRepository.RemoveOldCategories(profileSettings.Id, profileSettings.KioskFileCategories);
                _productsRepository.DeleteProducts(profileSettings.Id);
                _externalLinksRepository.DeleteExternalLinks(profileSettings.Id);
                _subscriptionsRepository.DeleteSubscriptionTypes(profileSettings.Id);
                _topicsRepository.DeleteTopics(profileSettings.Id);
                realm.Add(profileSettings, true);
                transaction.Commit();
                realm.Refresh();
            }
        }

        public IObservable<string> GetShopLogoUrl(long profileId)
        {
            // Re-emits on every change to the stored profiles, giving null when no profile has
            // this id.
            return Observable.Defer(() => _realmProvider
                                          .Invoke()
                                          .All<ProfileSettings>()
                                          .AsObservable()
                                          .Select(x => x.FirstOrDefault(a => a.Id == profileId)?.BrandingSettings.ShopLogoUrl))
                             .SubscribeOn(_realmScheduler);
        }

        /// <summary>
        /// Ends every pipeline set up in the constructor.
        /// </summary>
        public void Dispose() => _disposables.Dispose();

        public BuildSettings BuildSettings { get; }
        /// <summary>
        /// These properties have no setter here; ToPropertyEx in the Init methods supplies their
        /// values.
        /// </summary>
        [ObservableAsProperty] public ProfileSettings ProfileSettings { get; }
        [ObservableAsProperty] public BrandingSettings BrandingSettings { get; }
        [ObservableAsProperty] public DorleVan.Models.Categories.Topics.TopicSettings TopicSettings { get; }
    }
}
