/*
 * Presents the pages of one edition and reports which page positions need their thumbnails
 * reloaded. On activation, the page list is bound from the editions repository, and download
 * notifications for page thumbnails are matched against that list to yield indexes. Clicked
 * indexes flow back the other way: each is stored as the edition's current page, and a signal is
 * sent to close the sliding container.
 */
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Download;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Editions.Pages;
using DorleVan.Models.Extensions;
using DorleVan.Models.Signals;
using DorleVan.Utility.Extensions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace DorleVan.ViewModels
{
    public sealed class PagesViewModel : ViewModelBase, IPagesViewModel
    {
        private readonly long _editionId;
        private readonly IMessageBus _messageBus;
        private readonly IEditionsRepository _editionsRepository;
        private readonly IDownloadService _downloadService;
        private readonly IScheduler _bindingScheduler;

        /// <summary>
        /// Any dependency left null is resolved from the Splat locator. The binding scheduler then
        /// comes from the scheduler service.
        /// </summary>
        public PagesViewModel(long editionId, IMessageBus? messageBus = null, IEditionsRepository? editionsRepository = null, IDownloadService? downloadService = null, IScheduler? bindingScheduler = null) : base(bindingScheduler)
        {
            _editionId = editionId;
            _messageBus = messageBus ?? Locator.Current.GetService<IMessageBus>();
            _editionsRepository = editionsRepository ?? Locator.Current.GetService<IEditionsRepository>();
            _downloadService = downloadService ?? Locator.Current.GetService<IDownloadService>();
            _bindingScheduler = bindingScheduler ?? Locator.Current.GetService<ISchedulerService>().BindingScheduler;
            Initialize();
        }

        protected override void OnStartWithActivation(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            InitPagesProperty(disposables);
            InitItemAtIndexToReloadProperty();
        }

        private void InitPagesProperty(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            // Emissions equal to the current list are dropped, so Pages is not reassigned with
            // identical content. The seed keeps any existing list, or else starts empty.
            _editionsRepository.GetPagesOfEdition(_editionId)
                .Where(x => !x.SequenceEqualSafe(Pages))
                .SubscribeOn(_bindingScheduler)
                .ToPropertyEx(this, x => x.Pages, Pages ?? new List<Page>())
                .DisposeWith(disposables);
        }

        private void InitItemAtIndexToReloadProperty()
        {
            // The edition id is taken from the first page. Only downloads of page thumbnails for
            // that edition are kept, and each is reduced to its id.
            var firstPartOfIndexToReload = this.WhenAnyValue(x => x.Pages)
                .WhereHasItems()
                .Select(x => x[0].EditionId)
                .SelectMany(x => _downloadService
                    .GetDownloadedFiles(x)
                    .Where(f => f.FileType == typeof(PageThumbnail)))
                .Select(x => x.Id);

            // CombineLatest recomputes the index when either the latest thumbnail id or Pages
            // changes. For example, with page Ids [10, 11, 12] and thumbnail id 11, the index is
            // 1. An id of 99 gives -1 and is filtered out.
            ItemAtIndexToReload = firstPartOfIndexToReload.CombineLatest(
                    this.WhenAnyValue(x => x.Pages)
                        .WhereHasItems(),
                        (id, pages) => new List<Page>(pages).FindIndex(x => x.Id == id))
                .WhereGreaterEqualZero();
        }

        /// <summary>
        /// The caller owns the returned subscription and must dispose it to stop handling clicks.
        /// </summary>
        public IDisposable SetClickedPageIndexes(IObservable<int> clickedPageIndexes)
        {
            return clickedPageIndexes
                .Do(x => _editionsRepository.SetCurrentPageIndexOfEdition(_editionId, x, true))
                .Do(_ => _messageBus.SendMessage(new CloseSlidingViewContainerSignal()))
                .SubscribeSafe();
        }

        [ObservableAsProperty] public IList<Page> Pages { get; }

        /// <summary>
        /// Stays unset until activation runs InitItemAtIndexToReloadProperty.
        /// </summary>
        public IObservable<int> ItemAtIndexToReload { get; private set; }
    }
}
