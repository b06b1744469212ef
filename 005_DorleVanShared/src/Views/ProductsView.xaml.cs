/*
 * Code-behind for a view that shows product view models in a collection view and colors itself
 * from a shared color dictionary, reapplying colors on every color-change signal. While activated,
 * it pushes each changed, non-empty product list from the view model into the collection view on
 * the main scheduler. When the view model signals close, it closes the view and drops the color
 * subscription.
 */
using System.Reactive.Disposables;
using static DorleVan.Shared.Utils.Schedulers;
using Splat;
using System.Reactive;
using System.Reactive.Linq;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.Views.Base;

// ReSharper disable once CheckNamespace
using ReactiveUI;
using DorleVan.UI.Resources;

namespace DorleVan.Shared.Views;

public partial class ProductsView : ContentViewBase<IProductsViewModel>
{
    /// <summary>
    /// Kept outside the activation disposables, so colors keep updating across deactivation until a
    /// close signal.
    /// </summary>
    private IDisposable? _colorsDisposables;

    public ProductsView(Action<bool> closeAction)
        : base(closeAction)
    {
        InitializeViewModel();
        InitializeComponent();
        // Must follow InitializeComponent, because StartWith makes the handler set the
        // CollectionView background immediately.
        InitColors();

        CollectionView.SizeChanged += OnCollectionViewSizeChanged;

        this.WhenActivated(disposables =>
        {
            this.WhenAnyValue(x => x.ViewModel.ProductViewModels)
                .WhereHasItems()
                .DistinctUntilChangedLists()
                .ObserveOn(MainScheduler)
                .SubscribeSafe(SetProductViewModels)
                .DisposeWith(disposables);

            this
                .WhenAnyObservable(x => x.ViewModel.CloseSignals)
                .ObserveOn(MainScheduler)
                .Do(_ => CloseViewAsync(true).Ignore())
                .Do(_ => _colorsDisposables?.Dispose())
                .SubscribeSafe()
                .DisposeWith(disposables);
        });
    }

    private void OnCollectionViewSizeChanged(object? sender, EventArgs e)
    {
        ViewModel!.CollectionViewHeight = CollectionView.Height;
        // Detaching here makes this one-shot, so only the first measured height reaches the view
        // model.
        CollectionView.SizeChanged -= OnCollectionViewSizeChanged;
    }

    private void InitColors()
    {
        _colorsDisposables = ColorsDictionary.ColorChangedSignals
            .StartWith(Unit.Default)
            .ObserveOn(MainScheduler)
            .SubscribeSafe(_ =>
            {
                BackgroundColor = ColorsDictionary.KioskHeaderBackground;
                CollectionView.BackgroundColor = ColorsDictionary.KioskBackground;
            });
    }

    private void SetProductViewModels(IList<IProductViewModel> productViewModels)
    {
        // Fewer than four products get one column, otherwise two; for example, 3 items give 1
        // column and 4 give 2.
        CollectionView.ItemsLayout = new GridItemsLayout(productViewModels.Count < 4 ? 1 : 2,
            ItemsLayoutOrientation.Vertical);
        CollectionView.ItemsSource = productViewModels;
    }
}
