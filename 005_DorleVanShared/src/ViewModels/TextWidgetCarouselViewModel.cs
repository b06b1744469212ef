/*
 * Drives a pager over all text widgets of one edition, opening at the widget it was created for.
 * On activation the edition's widgets are loaded and sorted, and each is wrapped in a view model
 * from the factory. The start index is derived from the given widget, and the current view model
 * is chosen from the selected or start page position. TextWidgets feeds every other derived
 * property, so all chains set up in OnStartWithActivation hang off it. When disposed, it waits 500
 * ms on the dispose scheduler, records the current widget's page as the edition's current page,
 * then disposes the page view models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using Genesis.Logging;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Scheduler;
using DorleVan.Shared.ViewModels.Factories;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels
{
    public sealed class TextWidgetCarouselViewModel : ViewModelBase, ITextWidgetCarouselViewModel
    {
        private readonly Widget _widget;
        private readonly TextWidgetViewModelFactory _textWidgetViewModelFactory;
        private readonly IEditionsRepository _editionsRepository;
        private readonly IWidgetsRepository _widgetsRepository;
        private readonly IScheduler _mainScheduler;
        /// <summary>
        /// _mainScheduler delivers InitialPagePosition; _disposeScheduler runs the delayed work in
        /// Dispose.
        /// </summary>
        private readonly IScheduler _disposeScheduler;

        public TextWidgetCarouselViewModel(
            Widget widget,
            TextWidgetViewModelFactory textWidgetViewModelFactory,
            IEditionsRepository editionsRepository = null,
            IWidgetsRepository widgetsRepository = null,
            IScheduler mainScheduler = null,
            IScheduler disposeScheduler = null,
            IScheduler bindingScheduler = null)
            : base(bindingScheduler: bindingScheduler)
        {
            _widget = widget;
            _textWidgetViewModelFactory = textWidgetViewModelFactory;
            _editionsRepository = editionsRepository ?? Locator.Current.GetService<IEditionsRepository>();
            _widgetsRepository = widgetsRepository ?? Locator.Current.GetService<IWidgetsRepository>();
            _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;
            _disposeScheduler = disposeScheduler ?? Locator.Current.GetService<ISchedulerService>().DisposeScheduler;
            
            Initialize();
        }

        [ObservableAsProperty]
        private Widget CurrentWidget { get; }
        
        [ObservableAsProperty]
        private IEnumerable<Widget> TextWidgets { get; }
        
        /// <summary>
        /// Set from outside. Each value of the assigned observable picks a page, and negative
        /// values are ignored.
        /// </summary>
        [Reactive]
        public IObservable<int> SelectedPagePosition { get; set; }
        
        [ObservableAsProperty]
        private IList<ITextWidgetViewModel> TextWidgetViewModels { get; }
        
        [ObservableAsProperty]
        public int InitialPagePosition { get; }
        
        public bool IsSharingAllowed => false;
        
        [ObservableAsProperty]
        public IWebTextViewModel CurrentViewModel { get; }
        
        [ObservableAsProperty]
        public IList<IWebTextViewModel> ViewModels { get; }

        protected override void OnStartWithActivation(CompositeDisposable disposables)
        {
            InitTextWidgetsProperty(disposables);
            InitViewModelsProperty(disposables);
            InitInitialPagePositionProperty(disposables);
            InitCurrentViewModelProperty(disposables);
        }

        private void InitTextWidgetsProperty(CompositeDisposable disposables)
        {
            _widgetsRepository.GetWidgets(_widget.EditionId, new[] { "text" })
                .Where(x => TextWidgets == null || !x.SequenceEqual(TextWidgets))
                .Select(x => x.OrderBy(y => y.PagePosition).ThenBy(y => y.Id))
                .ToPropertyEx(this, x => x.TextWidgets, TextWidgets)
                .DisposeWith(disposables);
        }
        
        private void InitViewModelsProperty(CompositeDisposable disposables)
        {
            this.WhenAnyValue(x => x.TextWidgets)
                .WhereNotNull()
                .Select(x => x.Select(y => _textWidgetViewModelFactory.Invoke(y)).ToList())
                .ToPropertyEx(this, x => x.TextWidgetViewModels)
                .DisposeWith(disposables);
            
            this.WhenAnyValue(x => x.TextWidgetViewModels)
                .WhereNotNull()
                .Select(x => x.Cast<IWebTextViewModel>().ToList())
                .ToPropertyEx(this, x => x.ViewModels)
                .DisposeWith(disposables);
        }
        
        private void InitInitialPagePositionProperty(CompositeDisposable disposables)
        {
            this.WhenAnyValue(x => x.TextWidgets)
                .WhereNotNull()
                .Select(x => Math.Max(0, x.IndexOf(_widget)))
                .ObserveOn(_mainScheduler)
                .ToPropertyEx(this, x => x.InitialPagePosition)
                .DisposeWith(disposables);
        }
        
        private void InitCurrentViewModelProperty(CompositeDisposable disposables)
        {
            // Merges user selections (negatives dropped) with the start position and pairs each
            // position with the latest view model list. Positions past the end are discarded: with
            // 4 view models, position 4 is dropped and position 2 picks the third. A new list
            // re-applies the last position. Publish().RefCount() shares one upstream subscription
            // between the two properties below.
            var currentViewModels = Observable
                .Merge(this.WhenAnyObservable(x => x.SelectedPagePosition).Where(x => x >= 0), this.WhenAnyValue(x => x.InitialPagePosition))
                .CombineLatest(this.WhenAnyValue(x => x.TextWidgetViewModels).WhereNotNull(), Tuple.Create)
                .Where(x => x.Item2.Count > x.Item1)
                .Select(x => x.Item2.ElementAt(x.Item1))
                .Publish()
                .RefCount();

            currentViewModels
                .ToPropertyEx(this, x => x.CurrentViewModel)
                .DisposeWith(disposables);

            currentViewModels
                .Select(x => x.Widget)
                .ToPropertyEx(this, x => x.CurrentWidget)
                .DisposeWith(disposables);
        }

        public void OnActivated(CompositeDisposable disposables)
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            
            // After half a second the current page is saved first, and only then are the page view
            // models disposed.
            _disposeScheduler.Schedule(TimeSpan.FromMilliseconds(500), () =>
            {
                ApplyCurrentEditionPageIndex();
                DisposeTextViewModels();
            });
        }

        private void ApplyCurrentEditionPageIndex()
        {
            // If no widget has been chosen yet, no page index is stored.
            if (CurrentWidget != null)
            {
                _editionsRepository.SetCurrentPageIndexOfEdition(CurrentWidget.EditionId, CurrentWidget.PageId, true);
            }
        }

        private void DisposeTextViewModels()
        {
            // ViewModels holds the factory-created instances, so this disposes them. Nothing
            // happens if the list was never built.
            ViewModels?.ForEach((_, x) => x.Dispose());
        }
    }
}
