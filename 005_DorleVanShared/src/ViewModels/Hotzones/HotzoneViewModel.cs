/*
 * Base for every hotzone on a page. It holds a copy of the widget, the hotzone's rectangle, page
 * index and optional icon, and exposes a command that runs the subclass's signal builder. It also
 * offers a highlight stream that subclasses can mute, and a progress flag that is only wired up
 * when an icon is present. Subclasses call Initialize at the end of their constructors, after
 * assigning their own dependencies, because the command setup reads those dependencies.
 */
using System;
using System.Drawing;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.Services.Scheduler;
using DorleVan.Shared.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels.Hotzones {
    public abstract class HotzoneViewModel : ViewModelBase, IHotzoneViewModel {
        private readonly IScheduler _mainScheduler;

        protected abstract IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal();

        /// <summary>
        /// Emits one Unit per allowed highlight request. Views subscribe through
        /// AnimateHighlightSignals.
        /// </summary>
        private readonly ISubject<Unit> _animateHighlightSignals;

        [Reactive]
        public string IconType { get; protected set; }

        protected HotzoneViewModel(RectangleF hotzoneRect, int pagesIndex, Widget widget, string iconType, IScheduler mainScheduler = null, IScheduler bindingScheduler = null) : base(bindingScheduler) {
            // Works on a copy, so later changes to the caller's widget don't reach this hotzone.
            Widget = widget.CreateCopy();
            // Without an injected scheduler, the main scheduler is resolved from the service
            // locator.
            _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;
            _animateHighlightSignals = new Subject<Unit>();

            PagesIndex = pagesIndex;
            Rect = hotzoneRect;
            IconType = iconType;
        }

        protected override void OnStart(CompositeDisposable disposables) {
            InitCommands();
        }

        private void InitCommands() {
            // Any error from the subclass pipeline is turned into an error signal value, so the
            // command emits that value rather than faulting. Results are delivered on the main
            // scheduler.
            CreateWidgetSignal = ReactiveCommand.CreateFromObservable((Unit _) => HandleCreateWidgetSignal()
                .Catch((Exception e) => Observable.Return(ReaderWidgetSignal.AsError(e))), outputScheduler: _mainScheduler);
        }

        protected override void OnStartWithActivation(CompositeDisposable disposables) {
            InitShowsProgressIndicatorPropertyIfNeeded(disposables);
        }

        private void InitShowsProgressIndicatorPropertyIfNeeded(CompositeDisposable disposables) {
            // Without an icon, ShowsProgressIndicator is never bound and stays false.
            if (HasIcon) {
                InitShowsProgressIndicatorProperty(disposables);
            }
        }

        protected virtual void InitShowsProgressIndicatorProperty(CompositeDisposable disposables) {
            this.WhenAnyObservable(x => x.CreateWidgetSignal.IsExecuting)
                .ToPropertyEx(this, x => x.ShowsProgressIndicator)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Subclasses return false to mute AnimateHighlightIfAllowed.
        /// </summary>
        protected virtual bool ShouldAnimate() => true;

        public void AnimateHighlightIfAllowed() {
            if (ShouldAnimate()) {
                _animateHighlightSignals.OnNext(Unit.Default);
            }
        }

        public Widget Widget { get; }

        public int PagesIndex { get; }

        public bool HasIcon => !string.IsNullOrEmpty(IconType);

        public RectangleF Rect { get; }

        public IObservable<Unit> AnimateHighlightSignals => _animateHighlightSignals;

        public ReactiveCommandBase<Unit, ReaderWidgetSignal> CreateWidgetSignal { get; private set; }

        [ObservableAsProperty]
        public bool ShowsProgressIndicator { get; }
    }
}
