/*
 * Wraps a single product as a list item with a fixed height, forwarding its display fields and
 * offering three commands built once in the constructor. Selecting hands the product to the
 * repository as current, and navigating opens its detail view. Deleting first shows a confirmation
 * dialog, then moves to the realm scheduler and removes the product only for button index 0.
 * Errors in the delete flow trigger an error dialog before reaching CatchAndLogException.
 */
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models.Products;
using DorleVan.Models.UserInteraction;
using DorleVan.Utility;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

#nullable enable

namespace DorleVan.ViewModels
{
    public sealed class ProductViewModel : IProductViewModel
    {
        private readonly Product _product;
        private readonly INavigationService _navigationService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IProductsRepository _productsRepository;
        /// <summary>
        /// Scheduler on which the dialog result is handled, so the repository delete runs there.
        /// </summary>
        private readonly IScheduler _realmScheduler;

        public ProductViewModel(
            Product product,
            double height,
            INavigationService navigationService,
            IUserInteractionService userInteractionService,
            IProductsRepository productsRepository,
            IScheduler realmScheduler)
        {
            _product = product;
            _navigationService = navigationService;
            _userInteractionService = userInteractionService;
            _productsRepository = productsRepository;
            _realmScheduler = realmScheduler;

            Height = height;

            InitCommands();
        }

        #region Properties

        public double Height { get; }

        public string? BackgroundColorHex => _product.BackgroundColorHex;

        public string? ImageUrl => _product.ImageUrl;

        public string? Description => _product.Description;

        public bool IsPreview => _product.IsPreview;

        #endregion

        #region Commands

        /// <summary>
        /// Emits whatever disposable NavigateToProductDetailView returns; nothing in this class
        /// disposes it.
        /// </summary>
        public ReactiveCommand<Unit, IDisposable> NavigateToProductDetailViewCommand { get; private set; } = null!;

        public ReactiveCommand<Unit, Unit> SetCurrentProductCommand { get; private set; } = null!;

        public ReactiveCommand<Unit, Unit> DeleteProductCommand { get; private set; } = null!;

        /// <summary>
        /// Commands are assigned here rather than at their declarations because their lambdas read
        /// instance fields, which C# field initializers cannot reference.
        /// </summary>
        private void InitCommands()
        {
            SetCurrentProductCommand = ReactiveCommand.Create(() => _productsRepository.SetCurrentProduct(_product));
            DeleteProductCommand = ReactiveCommand.CreateFromObservable(PromptDeleteProduct);
            NavigateToProductDetailViewCommand = ReactiveCommand.Create(() => _navigationService.NavigateToProductDetailView(_product));
        }

        private IObservable<Unit> PromptDeleteProduct()
        {
            return
                _userInteractionService
                    .ShowAsDialogAsync(new UserInfoBuilder()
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

        #endregion

        /// <summary>
        /// Only index 0 deletes; for example, a result of 1 leaves the product in place and still
        /// returns Unit, so the command completes normally either way.
        /// </summary>
        private Unit DeleteProductIfNeeded(int buttonIndex)
        {
            if (buttonIndex == 0)
                _productsRepository.DeleteProduct(_product.Id);

            return Unit.Default;
        }

        /// <summary>
        /// Hashes only the URL and color while Equals also compares Height; items equal under
        /// Equals still share a hash, because their URL and color match.
        /// </summary>
        public override int GetHashCode() => (ImageUrl, BackgroundColorHex).GetHashCode();

        public override bool Equals(object? obj)
        {
            // Accepts any IProductViewModel, not just this class; the product Id and preview flag
            // play no part, so two items with the same height, image and color count as equal.
            return obj is IProductViewModel other && (Height, ImageUrl, BackgroundColorHex).Equals((other.Height, other.ImageUrl, other.BackgroundColorHex));
        }
    }
}
