/*
 * Hides or shows the top bar as content scrolls and closes the actions drop-down when summary
 * navigation or sharing starts. The subscriptions are added to the caller's disposables, so they
 * live as long as that collection does.
 */
using System;
using System.Linq;
using ReactiveUI;
using System.Reactive;
using DorleVan.Shared.Extensions;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reactive.Subjects;
using static DorleVan.Shared.Utils.Schedulers;
using ReactiveUI.Maui;
using DorleVan.Shared.Views.Base;
using System.Reactive.Disposables;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.Models.CustomEventArgs;

namespace DorleVan.Shared.Views;

public partial class ContentsCarouselView : ContentViewBase<IContentsCarouselViewModel>
{
    void RegisterScrollToTopBarBinding(CompositeDisposable disposables)
    {
        // Only changes of direction pass, so three Down signals in a row yield one call; any
        // signals in the first 500 ms after subscribing are dropped.
        MessageBus.Current.Listen<ContentItemScrolledSignal>()
            .Select(x => x.Scroll.Direction)
            .DistinctUntilChanged()
            .Skip(TimeSpan.FromMilliseconds(500)) // Prevents the bar from appearing on open
            .Subscribe(HandleShowingTopBar)
            .DisposeWith(disposables);

        // WhenAnyObservable follows the current ViewModel and CurrentViewModel, so the commands
        // being watched change when they do.
        this.WhenAnyObservable(x => x.ViewModel!.NavigateToContentSummaryViewCommand.IsExecuting)
            .Merge(
                this.WhenAnyObservable(x => x.ViewModel!.CurrentViewModel.ShareCommand.IsExecuting))
            .WhereIsTrue()
            .ObserveOn(MainScheduler)
            .Subscribe(_ => AnimateActionsDropDownOutAsync().Ignore())
            .DisposeWith(disposables);
    }

    /// <summary>
    /// Starts the drop-down animation without awaiting it.
    /// </summary>
    void HandleIsExecutingScrollingChanged(bool isExecuting) => AnimateActionsDropDownOutAsync().Ignore();
}
