/*
 * Holds the translation settings for the current profile and UI language, fetches new ones from an
 * endpoint service, and stores them in the realm. Persisted settings land in the same realm query
 * that feeds the cached property, so a successful fetch reaches GetTranslations subscribers
 * through that cache. A subject tracks whether a fetch is running.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Models.Products;
using DorleVan.Models.Settings;
using DorleVan.Utility.Extensions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using DorleVan.Utility.Observables;
using Genesis.Logging;
using System.Reactive;
using Realms;

namespace DorleVan.Repositories
{
    public sealed class TranslationsRepository : ReactiveObject, ITranslationsRepository, IDisposable
    {
        private readonly RealmProvider _realmProvider;
        private readonly IPMXEndpointsService _tordeniaEndpointsService;
        private readonly IProductsRepository _productsRepository;
        private readonly IScheduler _realmScheduler;
        private readonly CompositeDisposable _disposables;
        /// <summary>
        /// A BehaviorSubject starting at false, so each new IsFetchingData subscriber immediately
        /// receives the current state.
        /// </summary>
        private readonly ISubject<bool> _isFetchingDataSubject;

        [ObservableAsProperty] private TranslationSettings CurrentTranslationSettings { get; }

        public TranslationsRepository(RealmProvider realmProvider, IPMXEndpointsService tordeniaEndpointsService, IProductsRepository productsRepository, IScheduler realmScheduler)
        {
            _realmProvider = realmProvider;
            _tordeniaEndpointsService = tordeniaEndpointsService;
            _productsRepository = productsRepository;
            _realmScheduler = realmScheduler;
            _disposables = new CompositeDisposable();
            _isFetchingDataSubject = new BehaviorSubject<bool>(false);

            InitCurrentTranslationSettingsProperty();
        }

        /// <summary>
        /// Takes the first settings whose profile matches (any profile while the product is null)
        /// and whose Locale equals CurrentUICulture's two-letter code, for example "de" for German
        /// cultures. The culture is read on each emission, so a culture change applies only at the
        /// next realm or product change.
        /// </summary>
        private void InitCurrentTranslationSettingsProperty() =>
            Observable.Defer(() =>
                    _realmProvider().All<TranslationSettings>()
                        .AsObservable()
                        .CombineLatest(_productsRepository.GetCurrentProduct().StartWith(null as Product).ObserveOn(_realmScheduler), (settings, product) =>
                            settings.FirstOrDefault(x => (product == null || x.ProfileId == product.ProfileId) && x.Locale == CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)?.CreateCopy()))
                .SubscribeOn(_realmScheduler)
                .ToPropertyEx(this, x => x.CurrentTranslationSettings)
                .DisposeWith(_disposables);

        public IObservable<Unit> UpdateTranslations()
        {
            // The flag is raised when the method is called, before anyone subscribes to the
            // returned observable.
            _isFetchingDataSubject.OnNext(true);
            // Defer makes each subscription call GetTranslations anew. The flag is cleared when a
            // signal is emitted or when the sequence errors.
            return Observable.Defer(() =>
                _tordeniaEndpointsService.GetTranslations().ObserveOn(_realmScheduler)
                    .Do(PersistTranslationSettings)
                    .ToSignal())
                .Do(_ => _isFetchingDataSubject.OnNext(false))
                .DoOnError(_ => _isFetchingDataSubject.OnNext(false));
        }

        private void PersistTranslationSettings(TranslationSettings translationSettings)
        {
            var realm = _realmProvider();
            using var transaction = realm.BeginWrite();
            // The id combines profile and locale, for example profile 7 and "en" give "7_en". A
            // later fetch for the same pair overwrites that row instead of adding one.
            translationSettings.Id = $"{translationSettings.ProfileId}_{translationSettings.Locale}";
            realm.Add(translationSettings, true);
            transaction.Commit();
            // Refresh lets the All<TranslationSettings> stream see this commit, which updates
            // CurrentTranslationSettings.
            realm.Refresh();
        }

        /// <summary>
        /// Filters out the null present before any settings exist or when none match the profile
        /// and locale.
        /// </summary>
        public IObservable<TranslationSettings> GetTranslations() => this.WhenAnyValue(x => x.CurrentTranslationSettings).WhereNotNull();

        public IObservable<bool> IsFetchingData => _isFetchingDataSubject.AsObservable();

        public void Dispose() => _disposables.Dispose();
    }
}
