/*
 * Drives the products grid: builds one view model per product, sized to the measured collection
 * view, shows the shop header logo, and lets certain builds add products through a three-field
 * prompt. Commands are created in the constructor. OnStart then hooks error display for the add
 * command and binds HeaderLogoUrl and ProductViewModels, all disposed with the given
 * CompositeDisposable. The product list is rebuilt whenever the repository emits a new list or the
 * height changes. CloseSignals relays the repository's current-product-selected stream unchanged.
 */
using DeviceInfo = DorleVan.Shared.Models.Device.DeviceInfo;
using DynamicData;
using DorleVan.Shared.Models.Device;
using DorleVan.Shared.Models.Products;
using DorleVan.Shared.Models.UserInteraction;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.ViewModels.Factories;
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

namespace DorleVan.Shared.ViewModels
{
    public sealed class ProductsViewModel : ViewModelBase, IProductsViewModel
    {
        private readonly DeviceInfo _deviceInfo;
        private readonly ProductViewModelFactory _productViewModelFactory;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IProductsRepository _productsRepository;
        private readonly IScheduler _realmScheduler;

        /// <summary>
        /// Written by the view once it is measured; only the item sizing pipeline reads it.
        /// </summary>
        [Reactive]
        public double CollectionViewHeight { private get; set; }
        
        public ReactiveCommand<Unit, Unit> AddProductCommand { get; private set; }
        public IObservable<Unit> CloseSignals => _productsRepository.CurrentProductSelectedSignals;
        [ObservableAsProperty]
        public IList<IProductViewModel> ProductViewModels { get; }
        [ObservableAsProperty]
        public string HeaderLogoUrl { get; }

        /// <summary>
        /// True only for the three app identifiers listed; any other identifier, including null,
        /// falls to the default and yields false.
        /// </summary>
        public bool CanAddProducts
        {
            get
            {
                switch (_deviceInfo.AppIdentifier)
                {
                    case "com.dorlevan.pmxmultikiosk":
                    case "com.dorlevan.qamultikiosk":
                    case "com.dorlevan.development": return true;
                    default:                             return false;
                }
            }
        }

        public ProductsViewModel(
            DeviceInfo deviceInfo,
            ProductViewModelFactory productViewModelFactory,
            IUserInteractionService userInteractionService,
            IAppSettingsRepository appSettingsRepository,
            IProductsRepository productsRepository,
            IScheduler realmScheduler,
            IScheduler bindingScheduler = null) : base(bindingScheduler)
        {
            _deviceInfo = deviceInfo;
            _productViewModelFactory = productViewModelFactory;
            _userInteractionService = userInteractionService;
            _appSettingsRepository = appSettingsRepository;
            _productsRepository = productsRepository;
            _realmScheduler = realmScheduler;

            // Assigns AddProductCommand ahead of Initialize, so the command is already set
            // whenever OnStart subscribes to its ThrownExceptions.
            InitCommands();

            Initialize();
        }

        private void InitCommands()
        {
            AddProductCommand = ReactiveCommand.CreateFromObservable(PromptAddProduct);
        }

        /// <summary>
        /// The three input fields are id, password and name, in that order, and AddProductIfNeeded
        /// reads the entered texts by those positions.
        /// </summary>
        private IObservable<Unit> PromptAddProduct()
        {
            return _userInteractionService.ShowAsPromptAsync(new UserInfoBuilder()
                    .WithTitle(Translations.alert_dialog_add_product_title)
                    .WithInputField(new DialogInputFieldConfig(null, "Id", false, true))
                    .WithInputField(new DialogInputFieldConfig(null, Translations.hint_password))
                    .WithInputField(new DialogInputFieldConfig(null, Translations.hint_name))
                    .WithCancelButton(Translations.cancel)
                    .WithDefaultButton(Translations.ok)
                    .Build())
                .ToObservable()
                .ObserveOn(_realmScheduler)
                .Select(AddProductIfNeeded);
        }

        /// <summary>
        /// Button 0 adds the product. For example, texts "42", "pw" and "Shop" give AddProduct(42,
        /// "pw", "Shop"). A non-numeric or out-of-range id makes long.Parse throw, and the
        /// exception surfaces through AddProductCommand.ThrownExceptions.
        /// </summary>
        private Unit AddProductIfNeeded(DialogPromptResult promptResult)
        {
            if (promptResult.ButtonIndex == 0)
            {
                _productsRepository.AddProduct(
                    long.Parse(promptResult.Texts[0]),
                    promptResult.Texts[1],
                    promptResult.Texts[2]);
            }

            return Unit.Default;
        }

        protected override void OnStart(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            InitCommandErrorHandling(disposables);
            InitProperties(disposables);
        }

        /// <summary>
        /// Unlike the delete flow in ProductViewModel, the add observable does not catch errors
        /// itself, so failures such as a bad id reach this handler, which logs them and shows the
        /// error dialog.
        /// </summary>
        private void InitCommandErrorHandling(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            AddProductCommand
                .ThrownExceptions
                .LogThrownException()
                .SubscribeSafe(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
                .DisposeWith(disposables);
        }

        private void InitProperties(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            InitHeaderLogoUrlProperty(disposables);
            InitProductViewModelsProperty(disposables);
        }

        /// <summary>
        /// The logo URL is looked up for the build's profile id.
        /// </summary>
        private void InitHeaderLogoUrlProperty(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            _appSettingsRepository
                .GetShopLogoUrl(_appSettingsRepository.BuildSettings.ProfileId)
                .ToPropertyEx(this, x => x.HeaderLogoUrl)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// CombineLatest waits until both the product list and a height that passes
        /// WhereGreaterZero have emitted. Until then the property holds the empty list given as its
        /// initial value.
        /// </summary>
        private void InitProductViewModelsProperty(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            _productsRepository
                .GetProducts(_appSettingsRepository.BuildSettings.ProfileId)
                .CombineLatest(this
                                   .WhenAnyValue(x => x.CollectionViewHeight)
                                   .WhereGreaterZero(),
                               Tuple.Create)
                .Select(x => CreateProductViewModels(x.Item1, x.Item2))
                .ToPropertyEx(this, x => x.ProductViewModels, new List<IProductViewModel>())
                .DisposeWith(disposables);
        }

        private IList<IProductViewModel> CreateProductViewModels(IList<Product> products, double collectionViewHeight)
        {
            // Items are a quarter of the height from 8 products on, otherwise half. For example, a
            // height of 800 with 8 products gives 200 each, while 5 products gives 400 each.
            var itemViewHeight = collectionViewHeight / (products.Count >= 8 ? 4 : 2);

            return products
                .Select(x => _productViewModelFactory(x, itemViewHeight))
                .ToList();
        }
    }
}
