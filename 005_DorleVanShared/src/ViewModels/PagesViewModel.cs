/*
 * Exposes one edition's pages and signals which page thumbnail to redraw. On activation, the
 * repository's page stream feeds Pages, and each non-empty Pages value drives a lookup of
 * downloaded thumbnails whose ids are mapped back to page positions. Clicks go the other way: the
 * chosen index is stored, then the sliding container is asked to close.
 */
using Page = DorleVan.Shared.Models.Editions.Pages.Page;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using DorleVan.Shared.Models.Download;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Download;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels;

public sealed class PagesViewModel : ViewModelBase, IPagesViewModel
{
    private readonly long _editionId;
    private readonly IMessageBus _messageBus;
    private readonly IEditionsRepository _editionsRepository;
    private readonly IDownloadService _downloadService;

    public PagesViewModel(
        long editionId,
        IMessageBus? messageBus = null,
        IEditionsRepository? editionsRepository = null,
        IDownloadService? downloadService = null,
        IScheduler? bindingScheduler = null) : base(bindingScheduler)
    {
        _editionId = editionId;
        // Dependencies not passed in are resolved from the Splat service locator.
        _messageBus = messageBus ?? Locator.Current.GetService<IMessageBus>()!;
        _editionsRepository = editionsRepository ?? Locator.Current.GetService<IEditionsRepository>()!;
        _downloadService = downloadService ?? Locator.Current.GetService<IDownloadService>()!;
        
        Initialize();
    }
    
    protected override void OnStartWithActivation(CompositeDisposable disposables)
    {
        InitPagesProperty(disposables);
        InitItemAtIndexToReloadProperty();
    }

    private void InitPagesProperty(CompositeDisposable disposables)
    {
        // Emissions equal to the current Pages are dropped so the property is not raised again,
        // and the current list, or an empty one, is the value before the first emission.
        _editionsRepository
            .GetPagesOfEdition(_editionId)
            .Where(x => !x.SequenceEqualSafe(Pages))
            .SubscribeOn(_bindingScheduler)
            .ToPropertyEx(
                this,
                x => x.Pages,
                Pages ?? new List<Page>())
            .DisposeWith(disposables);
    }
    
    /// <summary>
    /// Each PageThumbnail id is paired with the latest Pages to find its position; for page ids 7,
    /// 8, 9, thumbnail id 8 gives index 1, while an unmatched id gives -1 and is filtered out.
    /// </summary>
    private void InitItemAtIndexToReloadProperty() =>
        ItemAtIndexToReload = this
            .WhenAnyValue(x => x.Pages)
            .WhereHasItems()
            .Select(x => x[0].EditionId)
            .SelectMany(x => _downloadService
                .GetDownloadedFiles(x)
                .Where(f => f.FileType == typeof(PageThumbnail)))
            .Select(x => x.Id)
            .CombineLatest(this.WhenAnyValue(x => x.Pages).WhereHasItems(),
                (id, pages) => new List<Page>(pages).FindIndex(x => x.Id == id))
            .WhereGreaterEqualZero();

    /// <summary>
    /// The repository update runs before the close signal, and the caller must dispose the returned
    /// subscription to stop it.
    /// </summary>
    public IDisposable SetClickedPageIndexes(IObservable<int> clickedPageIndexes) =>
        clickedPageIndexes
            .Do(x => _editionsRepository.SetCurrentPageIndexOfEdition(_editionId, x, true))
            .Do(_ => _messageBus.SendMessage(new CloseSlidingViewContainerSignal()))
            .SubscribeSafe();

    [ObservableAsProperty]
    public IList<Page>? Pages { get; }
    /// <summary>
    /// Assigned only when activation starts, so it is null before then.
    /// </summary>
    public IObservable<int> ItemAtIndexToReload { get; private set; }
}
