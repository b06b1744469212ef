/*
 * Holds the translation settings that match the current profile and UI language, and fetches new
 * ones on request. UpdateTranslations loads settings from the endpoint service, stores them in
 * Realm and raises a fetching flag while it runs. The Realm observer then refreshes the property,
 * and GetTranslations passes on each non-null value.
 */
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Globalization;
using DorleVan.Shared.Models.Products;
using DorleVan.Shared.Models.Settings;
using DorleVan.Shared.Services.TORDENIA;
using Realms;

namespace DorleVan.Shared.Repositories;

public sealed class TranslationsRepository : ReactiveObject, ITranslationsRepository
{
    private readonly RealmProvider _realmProvider;
    private readonly IPMXEndpointsService _tordeniaEndpointsService;
    private readonly IProductsRepository _productsRepository;
    private readonly IScheduler _realmScheduler;
    private readonly CompositeDisposable _disposables;
    private readonly ISubject<bool> _isFetchingDataSubject;

    public TranslationsRepository(
        RealmProvider realmProvider,
        IPMXEndpointsService tordeniaEndpointsService,
        IProductsRepository productsRepository,
        IScheduler realmScheduler)
    {
        _realmProvider = realmProvider;
        _tordeniaEndpointsService = tordeniaEndpointsService;
        _productsRepository = productsRepository;
        _realmScheduler = realmScheduler;
        _disposables = new CompositeDisposable();

        // A BehaviorSubject, so a late subscriber to IsFetchingData gets the current state at
        // once, starting with false.
        _isFetchingDataSubject = new BehaviorSubject<bool>(false);
        InitCurrentTranslationSettingsProperty();
    }

    [ObservableAsProperty]
    private TranslationSettings? CurrentTranslationSettings { get; } = null!;

    private void InitCurrentTranslationSettingsProperty()
    {
        Observable
            .Defer(() =>
                Observable.CombineLatest(
                        _realmProvider()
                            .All<TranslationSettings>()
                            .AsObservable(),
                        _productsRepository
                            .GetCurrentProduct()
                            .StartWith(default(Product))
                            .ObserveOn(_realmScheduler),
                        (settings, product) => settings
                            .FirstOrDefault(x =>
                                (product == null || x.ProfileId == product.ProfileId) &&
                                x.Locale == CultureInfo.CurrentUICulture.TwoLetterISOLanguageName
                            )?.CreateCopy()
                    )
                    .SubscribeOn(_realmScheduler)
            )
            .ToPropertyEx(this, x => x.CurrentTranslationSettings)
            .DisposeWith(_disposables);
    }

    public IObservable<Unit> UpdateTranslations()
    {
        // The flag goes true when this method is called, before anyone subscribes. The fetch
        // itself is deferred until subscription, and the flag goes false after each value and on
        // error.
        _isFetchingDataSubject.OnNext(true);
        return Observable
            .Defer(() => _tordeniaEndpointsService
                .GetTranslations()
                .ObserveOn(_realmScheduler)
                .Do(PersistTranslationSettings)
                .ToSignal()
            )
            .Do(_ => { _isFetchingDataSubject.OnNext(false); })
            .DoOnError(_ => _isFetchingDataSubject.OnNext(false));
    }

    private void PersistTranslationSettings(TranslationSettings translationSettings)
    {
        Realm realm = _realmProvider();
        using Transaction transaction = realm.BeginWrite();
        // Builds the primary key from profile and locale, for example "3_de", so update: true
        // replaces the stored row for that pair.
        translationSettings.Id = $"{translationSettings.ProfileId}_{translationSettings.Locale}";
        realm.Add(translationSettings, update: true);
        transaction.Commit();
        realm.Refresh();
    }
    
    public IObservable<TranslationSettings> GetTranslations()
    {
        return this
            .WhenAnyValue(x => x.CurrentTranslationSettings)
            .WhereNotNull();
    }

    public IObservable<bool> IsFetchingData => _isFetchingDataSubject.AsObservable();

    public void Dispose() => _disposables.Dispose();
}
