/*
 * Backs the product list screen: it loads the products for the build's profile, sizes each item
 * from the collection height, and lets three app identifiers add products through a three-field
 * prompt. The constructor creates the add command before Initialize, and OnStart wires command
 * error handling and two generated properties into the CompositeDisposable it receives. The item
 * list is rebuilt whenever the repository emits a new product list or the height changes.
 * CloseSignals forwards the repository's current-product signals unchanged.
 */
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Contracts.ViewModels.Factories;
using DorleVan.Localization;
using DorleVan.Models.Device;
using DorleVan.Models.Products;
using DorleVan.Models.UserInteraction;
using DorleVan.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

#nullable enable

namespace DorleVan.ViewModels
{
    public sealed class ProductsViewModel : ViewModelBase, IProductsViewModel
    {
        private readonly DeviceInfo _deviceInfo;
        private readonly ProductViewModelFactory _productViewModelFactory;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IProductsRepository _productsRepository;
        private readonly IScheduler _realmScheduler;

        public ProductsViewModel(
            DeviceInfo deviceInfo,
            ProductViewModelFactory productViewModelFactory,
            IUserInteractionService userInteractionService,
            IAppSettingsRepository appSettingsRepository,
            IProductsRepository productsRepository,
            IScheduler realmScheduler,
            IScheduler? bindingScheduler = null) : base(bindingScheduler)
        {
            _deviceInfo = deviceInfo;
            _productViewModelFactory = productViewModelFactory;
            _userInteractionService = userInteractionService;
            _appSettingsRepository = appSettingsRepository;
            _productsRepository = productsRepository;
            _realmScheduler = realmScheduler;

            InitCommands();
            // InitCommands runs first so AddProductCommand is non-null before OnStart reads its
            // ThrownExceptions.
            Initialize();
        }

        /// <summary>
        /// Public setter, private getter: the value is read only through WhenAnyValue, and each
        /// change recomputes every item height.
        /// </summary>
        [Reactive] public double CollectionViewHeight { private get; set; }

        public IObservable<Unit> CloseSignals => _productsRepository.CurrentProductSelectedSignals;

        /// <summary>
        /// With ReactiveUI.Fody, an extern getter marked ObservableAsProperty gets a generated body
        /// backed by the ToPropertyEx call in InitProductViewModelsProperty.
        /// </summary>
        public extern IList<IProductViewModel> ProductViewModels { [ObservableAsProperty] get; }

        public extern string? HeaderLogoUrl { [ObservableAsProperty] get; }

        /// <summary>
        /// Only these exact identifiers return true; any other value, including null, fails the
        /// pattern and yields false.
        /// </summary>
        public bool CanAddProducts => _deviceInfo.AppIdentifier is "com.dorlevan.pmxmultikiosk" or "com.dorlevan.qamultikiosk" or "com.dorlevan.development";

        public ReactiveCommand<Unit, Unit> AddProductCommand { get; private set; } = null!;

        #region Commands

        private void InitCommands()
        {
            AddProductCommand = ReactiveCommand.CreateFromObservable(PromptAddProduct);
        }

        /// <summary>
        /// Field order is id, password, name; AddProductIfNeeded relies on those positions as
        /// Texts[0], [1] and [2]. This flow has no inline error handling, so failures reach
        /// ThrownExceptions.
        /// </summary>
        private IObservable<Unit> PromptAddProduct()
        {
            return
                _userInteractionService
                    .ShowAsPromptAsync(new UserInfoBuilder().WithTitle(Translations.alert_dialog_add_product_title)
                    .WithInputField(new DialogInputFieldConfig(null, "Id", false, true))
                    .WithInputField(new DialogInputFieldConfig(null, Translations.hint_password, false, false))
                    .WithInputField(new DialogInputFieldConfig(null, Translations.hint_name, false, false))
                    .WithCancelButton(Translations.cancel)
                    .WithDefaultButton(Translations.ok)
                    .Build())
                    .ToObservable()
                    .ObserveOn(_realmScheduler)
                    .Select(AddProductIfNeeded);
        }

        private Unit AddProductIfNeeded(DialogPromptResult promptResult)
        {
            // Only button index 0 adds. long.Parse throws on an id such as "12a" or one beyond the
            // long range, which fails this execution and surfaces through ThrownExceptions.
            if (promptResult.ButtonIndex == 0)
                _productsRepository.AddProduct(long.Parse(promptResult.Texts[0]), promptResult.Texts[1], promptResult.Texts[2]);

            return Unit.Default;
        }

        #endregion

        #region Property loading and error handling

        protected override void OnStart(CompositeDisposable disposables)
        {
            InitCommandErrorHandling(disposables);
            InitProperties(disposables);
        }

        private void InitCommandErrorHandling(CompositeDisposable disposables)
        {
            // Subscribing to ThrownExceptions is what keeps ReactiveCommand from routing add
            // failures to its default unhandled-exception handler; here they are logged and shown
            // in an error dialog.
            AddProductCommand.ThrownExceptions.LogThrownException()
                .SubscribeSafe(e =>
                {
                    _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e);
                })
                .DisposeWith(disposables);
        }

        private void InitProperties(CompositeDisposable disposables)
        {
            InitHeaderLogoUrlProperty(disposables);
            InitProductViewModelsProperty(disposables);
        }

        private void InitHeaderLogoUrlProperty(CompositeDisposable disposables)
        {
            // The logo URL for the build's profile id flows straight into HeaderLogoUrl until the
            // disposables are disposed.
            _appSettingsRepository
                    .GetShopLogoUrl(_appSettingsRepository.BuildSettings.ProfileId)
                    .ToPropertyEx(this, x => x.HeaderLogoUrl)
                    .DisposeWith(disposables);
        }

        private void InitProductViewModelsProperty(CompositeDisposable disposables)
        {
            _productsRepository
                .GetProducts(_appSettingsRepository.BuildSettings.ProfileId)
                .CombineLatest(this.WhenAnyValue(x => x.CollectionViewHeight).WhereGreaterZero(), Tuple.Create)
                .Select(x => CreateProductViewModels(x.Item1, x.Item2))
                .ToPropertyEx(this, x => x.ProductViewModels, new List<IProductViewModel>())
                .DisposeWith(disposables);
        }

        #endregion

        private IList<IProductViewModel> CreateProductViewModels(IList<Product> products, double collectionViewHeight)
        {
            // Eight or more products split the height into quarters, and fewer split it into
            // halves. For example, a height of 800 gives 200 per item for 10 products and 400 per
            // item for 5.
            var itemViewHeight = collectionViewHeight / (products.Count >= 8 ? 4 : 2);

            return products
                .Select(x => _productViewModelFactory(x, itemViewHeight))
                .ToList();
        }
    }
}
