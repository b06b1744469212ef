/*
 * Once the view is activated, it watches the view model's promotion item list and gives each
 * non-null list to the carousel as its items.
 */
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using ReactiveUI;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Shared.Views.Base;

namespace DorleVan.Shared.Views;

public partial class PromotionCarouselView : ContentViewBase<IPromotionCarouselViewModel>
{
    public PromotionCarouselView()
        : base(null)
    {
        InitializeViewModel();
        InitializeComponent();

        this.WhenActivated(
            disposables =>
            {
                // The subscription is set up through the binding scheduler, and it is disposed
                // with the activation's disposables.
                Schedulers.BindingScheduler.Schedule(
                    () =>
                    {
                        // A null list is skipped, so the carousel keeps its previous items. The
                        // assignment is observed on the main scheduler.
                        this.WhenAnyValue(x => x.ViewModel.PromotionItemViewModels)
                            .WhereNotNull()
                            .ObserveOn(Schedulers.MainScheduler)
                            .SubscribeSafe(x => { Carousel.ItemsSource = x; })
                            .DisposeWith(disposables);
                    });
            });
    }
}
