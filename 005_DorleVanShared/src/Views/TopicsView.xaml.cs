/*
 * Wires the topics view to its view model while active: topic lists fill the collection view,
 * colour signals restyle the list and progress indicator, and display or size changes plus the
 * latest promotion signal set the view model's height. Every subscription is disposed when the
 * view deactivates.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CommunityToolkit.Maui.Extensions;
using Microsoft.Maui.Platform;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.UI.Resources;
using ReactiveUI;
using Splat;
using Microsoft.Maui.Devices;

namespace DorleVan.Shared.Views;

public partial class TopicsView
{
    public TopicsView()
        : base(null)
    {
        InitializeViewModel();
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            this.WhenAnyValue(x => x.ViewModel.TopicViewModels)
                .WhereNotNull()
                .Throttle(TimeSpan.FromMilliseconds(DeviceInfo.Platform == DevicePlatform.iOS ? 500 : 0))
                .ObserveOn(Schedulers.MainScheduler)
                .BindTo(this, x => x.CollectionView.ItemsSource)
                .DisposeWith(disposables);

            ColorsDictionary.ColorChangedSignals
                .StartWith(Unit.Default)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(_ =>
                {
                    CollectionView.BackgroundColor = ColorsDictionary.KioskBackground;
                    ProgressIndicator.Color = ColorsDictionary.ButtonPrimaryText;
                    ProgressIndicator.BackgroundColor = ColorsDictionary.ButtonPrimaryBackground;
                })
                .DisposeWith(disposables);

            Observable.FromEventPattern(DeviceDisplay.Current, "MainDisplayInfoChanged")
                .ToSignal()
                .StartWith(Unit.Default)
                .SelectMany(_ => Observable.FromEventPattern(CollectionView, nameof(CollectionView.SizeChanged)).FirstAsync())
                .CombineLatest(Locator.Current.GetService<IMessageBus>()!.ListenIncludeLatest<PromotionVisibilityHandledSignal>().WhereNotNull(),
                    (_, x) => x.ViewHeight)
                .Subscribe(promotionHeight => ViewModel!.ViewHeight = CollectionView.Height - (DeviceInfo.Platform == DevicePlatform.iOS ? 0 : promotionHeight))
                .DisposeWith(disposables);
        });
    }
}
