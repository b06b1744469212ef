/*
 * Shows the text widgets of one edition as a swipeable carousel of article view models, opening at
 * the page of the widget it was built for. On activation, repository widgets flow into a sorted
 * list, then into child view models made by the factory, and then into the current view model
 * picked by page position. The initial position and every non-negative selected position drive
 * which child and widget are current. Disposal later saves the current widget's page to the
 * edition and disposes the children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.ViewModels;
using DorleVan.Contracts.ViewModels.Factories;
using DorleVan.Models.Editions.Widgets;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Genesis.Logging;
using Genesis.Observables;

namespace DorleVan.ViewModels
{
    public sealed class TextWidgetCarouselViewModel : ViewModelBase, ITextWidgetCarouselViewModel
    {
        private readonly Widget _widget;
        private readonly TextWidgetViewModelFactory _textWidgetViewModelFactory;
        private readonly IEditionsRepository _editionsRepository;
        private readonly IWidgetsRepository _widgetsRepository;
        private readonly IScheduler _mainScheduler;
        private readonly IScheduler _disposeScheduler;

        /// <summary>
        /// Optional dependencies left null are resolved from the Splat locator, so tests can pass
        /// their own repositories and schedulers.
        /// </summary>
        public TextWidgetCarouselViewModel(Widget widget,
            TextWidgetViewModelFactory textWidgetViewModelFactory,
            IEditionsRepository? editionsRepository = null,
            IWidgetsRepository? widgetsRepository = null,
            IScheduler? mainScheduler = null,
            IScheduler? disposeScheduler = null,
            IScheduler? bindingScheduler = null) : base(bindingScheduler)
        {
            _widget = widget;
            _textWidgetViewModelFactory = textWidgetViewModelFactory;

            _editionsRepository = editionsRepository ?? Locator.Current.GetService<IEditionsRepository>();
            _widgetsRepository = widgetsRepository ?? Locator.Current.GetService<IWidgetsRepository>();

            _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;
            _disposeScheduler = disposeScheduler ?? Locator.Current.GetService<ISchedulerService>().DisposeScheduler;

            Initialize();
        }

        /// <summary>
        /// Every subscription is added to the given disposables, so they end together; each later
        /// step reads a property filled by an earlier one.
        /// </summary>
        protected override void OnStartWithActivation(CompositeDisposable disposables)
        {
            InitTextWidgetsProperty(disposables);
            InitViewModelsProperty(disposables);
            InitInitialPagePositionProperty(disposables);
            InitCurrentViewModelProperty(disposables);
        }

        private void InitTextWidgetsProperty(CompositeDisposable disposables)
        {
            // An emission passes only while no list is held yet or when it differs element by
            // element from the held list. It is then ordered by PagePosition and then Id, so
            // positions (2, Id 5), (1, Id 9), (1, Id 3) become Ids 3, 9, 5.
            _widgetsRepository.GetWidgets(_widget.EditionId, new[] { "text" })
                .Where(x => TextWidgets == null || !x.SequenceEqual(TextWidgets))
                .Select(x => x.OrderBy(y => y.PagePosition).ThenBy(y => y.Id))
                .ToPropertyEx(this, x => x.TextWidgets, TextWidgets)
                .DisposeWith(disposables);
        }

        private void InitViewModelsProperty(CompositeDisposable disposables)
        {
            // ToList builds each view model once per widget list, rather than on every enumeration
            // of the projection.
            this.WhenAnyValue(x => x.TextWidgets)
                .WhereNotNull()
                .Select(x => x.Select(y => _textWidgetViewModelFactory(y)).ToList())
                .ToPropertyEx(this, x => x.TextWidgetViewModels)
                .DisposeWith(disposables);

            // Every factory product must implement IWebTextViewModel, or Cast throws while the
            // list is built.
            this.WhenAnyValue(x => x.TextWidgetViewModels)
                .WhereNotNull()
                .Select(x => x.Cast<IWebTextViewModel>().ToList())
                .ToPropertyEx(this, x => x.ViewModels)
                .DisposeWith(disposables);
        }

        private void InitInitialPagePositionProperty(CompositeDisposable disposables)
        {
            // A negative index, as for a widget not in the list, becomes page 0; a widget in third
            // place gives 2.
            this.WhenAnyValue(x => x.TextWidgets)
                .WhereNotNull()
                .Select(x => Math.Max(0, x.IndexOf(_widget)))
                .ObserveOn(_mainScheduler)
                .ToPropertyEx(this, x => x.InitialPagePosition)
                .DisposeWith(disposables);
        }

        private void InitCurrentViewModelProperty(CompositeDisposable disposables)
        {
            // Every non-negative page gets through, including a swipe back to the first article.
            var selectedPagePositionObservable = this.WhenAnyObservable(x => x.SelectedPagePosition)
                .Where(x => x >= 0);

            // Merging in the initial position lets a current view model be picked before the user
            // selects any page.
            var whenSomethingChanged = Observable.Merge(
                selectedPagePositionObservable,
                this.WhenAnyValue(x => x.InitialPagePosition));

            // A position at or past the end of the list yields no article and is skipped.
            // Publish with RefCount lets CurrentViewModel and
            // CurrentWidget share one subscription and one lookup per change.
            var pagePositionAndTextWidgetViewModels = whenSomethingChanged
                .CombineLatest(
                    this.WhenAnyValue(x => x.TextWidgetViewModels)
                        .WhereHasItems(),
                    (x, y) => y.ElementAtOrDefault(x))
                .WhereNotNull()
                .Publish()
                .RefCount();

            // The as conversion yields null for a child that is not an IWebTextViewModel.
            pagePositionAndTextWidgetViewModels.Select(x => x as IWebTextViewModel)
                .ToPropertyEx(this, x => x.CurrentViewModel)
                .DisposeWith(disposables);

            pagePositionAndTextWidgetViewModels.Select(x => x.Widget)
                .ToPropertyEx(this, x => x.CurrentWidget)
                .DisposeWith(disposables);
        }

        public void OnActivated(CompositeDisposable disposables)
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The base is disposed first; after 500 ms the edition's page index is saved, and only
            // then are the children disposed.
            _disposeScheduler.Schedule(TimeSpan.FromMilliseconds(500),
                () =>
                {
                    ApplyCurrentEditionPageIndex();
                    DisposeTextViewModels();
                });
        }

        private void ApplyCurrentEditionPageIndex()
        {
            // No page is saved if no widget was ever made current.
            if (CurrentWidget != null)
            {
                _editionsRepository.SetCurrentPageIndexOfEdition(CurrentWidget.EditionId, CurrentWidget.PageId,
                    autoSynchronize: true);
            }
        }

        private void DisposeTextViewModels()
        {
            // Nothing happens if ViewModels was never populated; the index argument is ignored.
            ViewModels?.ForEach((_, x) => x.Dispose());
        }

        [ObservableAsProperty]
        private Widget? CurrentWidget { get; }

        [ObservableAsProperty]
        private IEnumerable<Widget>? TextWidgets { get; }

        [ObservableAsProperty]
        private IList<ITextWidgetViewModel> TextWidgetViewModels { get; }

        /// <summary>
        /// Settable from outside; WhenAnyObservable follows whichever observable is assigned most
        /// recently.
        /// </summary>
        [Reactive]
        public IObservable<int> SelectedPagePosition { get; set; }

        [ObservableAsProperty]
        public int InitialPagePosition { get; }

        /// <summary>
        /// Always false, so the carousel never allows sharing.
        /// </summary>
        public bool IsSharingAllowed => false;

        [ObservableAsProperty]
        public IWebTextViewModel? CurrentViewModel { get; }

        [ObservableAsProperty]
        public IList<IWebTextViewModel> ViewModels { get; }
    }
}
