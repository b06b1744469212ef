/*
 * Base for tappable page hotzones. It holds the widget, the rectangle, the page index and an
 * optional icon type. Its command turns a tap into a ReaderWidgetSignal built by the subclass's
 * HandleCreateWidgetSignal. OnStart creates that command on the main scheduler and wraps it so any
 * error arrives as an AsError signal. When an icon is present, activation binds
 * ShowsProgressIndicator to the command's IsExecuting. Highlight requests pass through
 * AnimateHighlightIfAllowed, which subclasses can veto through ShouldAnimate.
 */
using System;
using System.Drawing;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Editions.Widgets;
using DorleVan.Models.Signals;

namespace DorleVan.ViewModels.Hotzones
{
    public abstract class HotzoneViewModel : ViewModelBase, IHotzoneViewModel
    {
        private readonly IScheduler _mainScheduler;
        /// <summary>
        /// A plain Subject has no replay, so subscribers see only highlight requests made after
        /// they subscribe.
        /// </summary>
        private readonly ISubject<Unit> _animateHighlightSignals;

        public Widget Widget { get; }

        public int PagesIndex { get; }

        [Reactive]
        public string IconType { get; protected set; }

        [ObservableAsProperty]
        public bool ShowsProgressIndicator { get; }

        /// <summary>
        /// Computed on each read, so it follows IconType changes made through the protected setter.
        /// </summary>
        public bool HasIcon => !string.IsNullOrEmpty(IconType);

        public RectangleF Rect { get; }

        public IObservable<Unit> AnimateHighlightSignals => _animateHighlightSignals;

        /// <summary>
        /// Stays null until OnStart runs InitCommands.
        /// </summary>
        public ReactiveCommandBase<Unit, ReaderWidgetSignal> CreateWidgetSignal { get; private set; }

        protected HotzoneViewModel(RectangleF hotzoneRect, int pagesIndex, Widget widget, string iconType,
            IScheduler mainScheduler = null, IScheduler bindingScheduler = null)
            : base(bindingScheduler)
        {
            // Subclasses read the object returned by CreateCopy, not the instance passed in.
            Widget = widget.CreateCopy();
            // A null argument falls back to the main scheduler of the located ISchedulerService.
            _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;

            _animateHighlightSignals = new Subject<Unit>();

            PagesIndex = pagesIndex;
            Rect = hotzoneRect;
            IconType = iconType;
        }

        protected override void OnStart(CompositeDisposable disposables)
        {
            InitCommands();
        }

        private void InitCommands()
        {
            // The Catch turns a failure into one error signal value, so callers get the error as a
            // signal instead of as a failed execution.
            CreateWidgetSignal = ReactiveCommand.CreateFromObservable<Unit, ReaderWidgetSignal>(_ =>
                HandleCreateWidgetSignal().Catch((Exception e) =>
                    Observable.Return(ReaderWidgetSignal.AsError(e))), scheduler: _mainScheduler);
        }

        protected abstract IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal();

        protected override void OnStartWithActivation(CompositeDisposable disposables)
        {
            InitShowsProgressIndicatorPropertyIfNeeded(disposables);
        }

        private void InitShowsProgressIndicatorPropertyIfNeeded(CompositeDisposable disposables)
        {
            // HasIcon is checked once at activation. Without an icon, ShowsProgressIndicator is
            // never bound and keeps its default of false.
            if (HasIcon)
            {
                InitShowsProgressIndicatorProperty(disposables);
            }
        }

        protected virtual void InitShowsProgressIndicatorProperty(CompositeDisposable disposables)
        {
            // WhenAnyObservable follows the CreateWidgetSignal property itself, so it picks up the
            // command once OnStart has set it.
            this
                .WhenAnyObservable(x => x.CreateWidgetSignal.IsExecuting)
                .ToPropertyEx(this, x => x.ShowsProgressIndicator)
                .DisposeWith(disposables);
        }

        public void AnimateHighlightIfAllowed()
        {
            if (ShouldAnimate())
            {
                _animateHighlightSignals.OnNext(Unit.Default);
            }
        }

        /// <summary>
        /// Default is to animate; the content and image hotzones override this to false.
        /// </summary>
        protected virtual bool ShouldAnimate() => true;
    }
}
