/*
 * A Xamarin.Forms page that shows a view model's products in a CollectionView and closes itself
 * through a constructor-supplied callback. On activation it subscribes to the product list and to
 * close signals, moving both onto the main scheduler, and these subscriptions end when the page
 * deactivates. A separate color subscription starts in the constructor and lasts until the page
 * disappears. Size changes pass the collection view's height back to the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Contracts.ViewModels;
using DorleVan.UI.Resources;
using DorleVan.UI.Utils;
using DorleVan.UI.Views.Base;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorleVan.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductsPage : ContentPageBase<IProductsViewModel>
    {
        private readonly Action _closeAction;
        
        /// <summary>
        /// Created once in the constructor and disposed in OnDisappearing.
        /// </summary>
        private IDisposable _colorsDisposables;
        
        public ProductsPage(Action closeAction)
        {
            _closeAction = closeAction;

            InitializeComponent();
            InitializeViewModel();
            InitColors();

            this.WhenActivated(disposables =>
            {
                this
                    .WhenAnyValue(x => x.ViewModel.ProductViewModels)
                    .WhereHasItems()
                    .DistinctUntilChangedLists()
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(SetProductViewModels)
                    .DisposeWith(disposables);

                // WhenAnyObservable follows the current ViewModel's CloseSignals, so swapping the
                // view model moves the subscription to the new one.
                this
                    .WhenAnyObservable(x => x.ViewModel.CloseSignals)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(_ => _closeAction.Invoke())
                    .DisposeWith(disposables);
            });
        }

        private void InitColors()
        {
            // StartWith applies the current colors at once, before any change signal arrives.
            _colorsDisposables = ColorsDictionary.ColorChangedSignals
                .StartWith(Unit.Default)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(_ =>
                {
                    BackgroundColor = ColorsDictionary.KioskHeaderBackground;
                    CollectionView.BackgroundColor = ColorsDictionary.KioskBackground;
                });
        }

        private void SetProductViewModels(IList<IProductViewModel> productViewModels)
        {
            // Fewer than four items give one column, so three products give one column and four or
            // more give two.
            CollectionView.ItemsLayout = new GridItemsLayout(productViewModels.Count < 4 ? 1 : 2, ItemsLayoutOrientation.Vertical);
            CollectionView.ItemsSource = productViewModels;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Skipped while no view model is attached.
            if (ViewModel != null)
            {
                ViewModel.CollectionViewHeight = CollectionView.Height;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _colorsDisposables?.Dispose();
        }
    }
}
