/*
 * Wraps one product for a list cell, exposing its display fields and a fixed height set by the
 * creator, plus three commands. Selecting marks the product current in the repository, and
 * navigating asks the navigation service to open its detail view. Deleting first shows a confirm
 * dialog, then switches to the realm scheduler and removes the product by id only when the first
 * button was chosen. Equality compares height, image URL and color, while the hash uses only URL
 * and color, so objects that are equal still hash alike.
 */
using DorleVan.Shared.Models.Products;
using DorleVan.Shared.Models.UserInteraction;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.UserInteraction;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace DorleVan.Shared.ViewModels
{
    public sealed class ProductViewModel : IProductViewModel
    {
        private readonly Product _product;
        private readonly INavigationService _navigationService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IProductsRepository _productsRepository;
        private readonly IScheduler _realmScheduler;

        public double Height { get; }
        public string BackgroundColorHex => _product.BackgroundColorHex;
        public string ImageUrl => _product.ImageUrl;
        public string Description => _product.Description;
        public bool IsPreview => _product.IsPreview;

        /// <summary>
        /// Its output is the IDisposable that the navigation service returns for the navigation.
        /// </summary>
        public ReactiveCommand<Unit, IDisposable> NavigateToProductDetailViewCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> SetCurrentProductCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> DeleteProductCommand { get; private set; }

        public ProductViewModel(
            Product product,
            double height,
            INavigationService navigationService,
            IUserInteractionService userInteractionService,
            IProductsRepository productsRepository,
            IScheduler realmScheduler)
        {
            _product = product;
            Height = height;
            _navigationService = navigationService;
            _userInteractionService = userInteractionService;
            _productsRepository = productsRepository;
            _realmScheduler = realmScheduler;

            InitCommands();
        }

        private void InitCommands()
        {
            SetCurrentProductCommand = ReactiveCommand.Create(() =>
            {
                _productsRepository.SetCurrentProduct(_product);
            });

            DeleteProductCommand = ReactiveCommand.CreateFromObservable(PromptDeleteProduct);

            NavigateToProductDetailViewCommand = ReactiveCommand.Create(() =>
                _navigationService.NavigateToProductDetailView(_product));
        }

        /// <summary>
        /// The dialog task becomes an observable, and ObserveOn moves the repository call onto the
        /// realm scheduler. Errors from the dialog or the delete go to DoOnError, which requests
        /// the error dialog, and then through CatchAndLogException.
        /// </summary>
        private IObservable<Unit> PromptDeleteProduct()
        {
            return _userInteractionService.ShowAsDialogAsync(new UserInfoBuilder()
                    .WithTitle(Translations.alert_dialog_delete_product_title)
                    .WithCancelButton(Translations.cancel)
                    .WithDefaultButton(Translations.ok)
                    .Build())
                .ToObservable()
                .ObserveOn(_realmScheduler)
                .Select(DeleteProductIfNeeded)
                .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
                .CatchAndLogException();
        }

        /// <summary>
        /// Index 0 deletes the product with this product's id; any other index, such as 1, leaves
        /// the repository untouched.
        /// </summary>
        private Unit DeleteProductIfNeeded(int buttonIndex)
        {
            if (buttonIndex == 0)
            {
                _productsRepository.DeleteProduct(_product.Id);
            }

            return Unit.Default;
        }

        /// <summary>
        /// Uses two of the three fields that Equals compares, which keeps equal objects on the same
        /// hash.
        /// </summary>
        public override int GetHashCode()
        {
            return (ImageUrl, BackgroundColorHex).GetHashCode();
        }

        /// <summary>
        /// Accepts any IProductViewModel, not just this class, and compares Height as an exact
        /// double.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is IProductViewModel productViewModel &&
                   (Height, ImageUrl, BackgroundColorHex)
                   .Equals((productViewModel.Height, productViewModel.ImageUrl, productViewModel.BackgroundColorHex));
        }
    }
}
