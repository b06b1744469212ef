/*
 * Shows promotion items in a carousel and links it to the view model both ways: the view model
 * gets a stream of valid carousel positions, and the carousel takes its items from the view
 * model's list, with the item binding disposed on deactivation.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CarouselView.FormsPlugin.Abstractions;
using DorleVan.Contracts.ViewModels;
using DorleVan.UI.Utils;
using DorleVan.UI.Views.Base;
using ReactiveUI;
using Xamarin.Forms.Xaml;

namespace DorleVan.UI.Views
{
    [XamlCompilation( XamlCompilationOptions.Compile )]
    public partial class PromotionCarouselPage : ContentPageBase<IPromotionCarouselViewModel>
    {
        public PromotionCarouselPage() : base( null )
        {
            InitializeViewModel();
            InitializeComponent();
            this.WhenActivated( disposables =>
            {
                // Out-of-range positions such as -1 are dropped, so with 3 items only 0 to 2 pass;
                // the count is read when each event arrives.
                ViewModel.CurrentPosition = Observable.FromEventPattern<PositionSelectedEventArgs>( Carousel, "PositionSelected" )
                                                    .Select( x => x.EventArgs.NewValue )
                                                    .Where( x => x >= 0 && x < ViewModel.PromotionItemViewModels.Count );

                Schedulers.BindingScheduler.Schedule( () =>
                {
                    // Each non-null list replaces the carousel's items on the main scheduler.
                    this.WhenAnyValue( x => x.ViewModel.PromotionItemViewModels )
                        .WhereNotNull()
                        .ObserveOn( Schedulers.MainScheduler )
                        .SubscribeSafe( x => Carousel.ItemsSource = x )
                        .DisposeWith( disposables );
                } );
            } );
        }
    }
}
