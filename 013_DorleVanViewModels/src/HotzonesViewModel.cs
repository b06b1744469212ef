/*
 * Turns the widgets of a set of pages into hit-testable hotzone view models placed in screen
 * coordinates and publishes them as HotzoneViewModels. On activation, each page's widgets are
 * fetched and sorted by priority and then id. Each widget control is then scaled by a page scale
 * factor, and any page after the first is shifted right by the first page's scaled width. The
 * per-page lists are joined, delayed 1.5 seconds on the binding scheduler, and published only when
 * they differ from the current list. The scale factor is a mutable field shared by the activation
 * pipeline and the rectangle and video-signal helpers, so it holds the value computed for the most
 * recently emitted page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.ViewModels;
using DorleVan.Contracts.ViewModels.Factories;
using DorleVan.Models.Analytics;
using DorleVan.Models.Editions.Pages;
using DorleVan.Models.Editions.Widgets;
using DorleVan.Models.Signals;
using Genesis.Logging;
using DorleVan.Contracts.Repositories;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.ViewModels
{
    public sealed class HotzonesViewModel : ViewModelBase, IHotzonesViewModel
    {
        private readonly Page[] _pages;
        private readonly float _screenWidth;
        private readonly float _screenHeight;
        private readonly IAnalyticsService _analyticsService;
        private readonly IUserSettingsRepository _userSettingsRepository;
        private readonly IWidgetsRepository _widgetsRepository;
        private readonly IHotzoneViewModelFactory _hotzoneViewModelFactory;
        private readonly IScheduler _bindingScheduler;
        private readonly ISubject<ReaderWidgetSignal> _widgetSignals;
        /// <summary>
        /// Set as each page is emitted by the activation pipeline and read by CreateHotzoneRect and
        /// CreateVideoWidgetSignal; it is not kept per page, so every rectangle uses whatever value
        /// was stored last.
        /// </summary>
        private float _pageScaleFactor;

        /// <summary>
        /// Each dependency left null is resolved from Splat's Locator; a null bindingScheduler
        /// falls back to the scheduler service's BindingScheduler, while the base still receives
        /// the parameter as passed.
        /// </summary>
        public HotzonesViewModel(Page[] pages, float screenWidth, float screenHeight,
            IAnalyticsService analyticsService = null, IUserSettingsRepository userSettingsRepository = null,
            IWidgetsRepository widgetsRepository = null,
            IHotzoneViewModelFactory hotzoneViewModelFactory = null, IScheduler bindingScheduler = null,
            ILogger logger = null) : base(bindingScheduler, logger)
        {
            _pages = pages;
            _screenWidth = screenWidth;
            _screenHeight = screenHeight;
            _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
            _widgetsRepository = widgetsRepository ?? Locator.Current.GetService<IWidgetsRepository>();
            _userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>();
            _hotzoneViewModelFactory = hotzoneViewModelFactory ?? Locator.Current.GetService<IHotzoneViewModelFactory>();
            _bindingScheduler = bindingScheduler ?? Locator.Current.GetService<ISchedulerService>().BindingScheduler;

            _widgetSignals = new Subject<ReaderWidgetSignal>();

            Initialize();
        }

        /// <summary>
        /// Builds the hotzone list each time the view model activates; the subscription is disposed
        /// with the activation's disposables.
        /// </summary>
        protected override void OnStartWithActivation(CompositeDisposable disposables)
        {
            // Buffer takes the next _pages.Length lists, so pages must be non-empty. SelectMany
            // merges the per-page queries, so lists arrive in completion order rather than page
            // order, each having already captured its pagesIndex. The Where drops a result equal
            // to the current HotzoneViewModels by widget id and rect, so an unchanged layout
            // raises no property change.
            _pages
                .ToObservable()
                .Do(x => _pageScaleFactor = GetPageScaleFactor(x))
                .SelectMany((page, pagesIndex) => _widgetsRepository
                    .GetWidgetsOfPage(page)
                    .Select(x => x.OrderByDescending(y => y.Priority)
                        .ThenByDescending(y => y.Id)
                        .SelectMany(y => GetHotzoneViewModels(y, pagesIndex))
                        .ToList()))
                .Buffer(_pages.Length)
                .Select(x => x.Aggregate((y, z) =>
                {
                    // Appends every later list onto the first one and returns it, giving one flat
                    // list.
                    y.AddRange(z);
                    return y;
                }))
                .Delay(TimeSpan.FromMilliseconds(1500), _bindingScheduler)
                .Where(x => !x
                    .SequenceEqualSafe(HotzoneViewModels,
                        (l, r) => l.Widget.Id == r.Widget.Id && l.Rect == r.Rect))
                .ToPropertyEx(this, x => x.HotzoneViewModels, HotzoneViewModels ?? new List<IHotzoneViewModel>())
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Read only by IsHotzoneHit to shrink the minimum touch size as the view zooms in; values
        /// below 1 enlarge it.
        /// </summary>
        public float ZoomScale { private get; set; } = 1.0f;

        /// <summary>
        /// A square or wider screen counts as landscape, where two pages share the width.
        /// </summary>
        private float GetPageScaleFactor(IPage page)
        {
            // ReSharper disable once ConvertIfStatementToReturnStatement
            if (_screenHeight <= _screenWidth)
                return GetPageScaleFactorForLandscape(page);

            return GetPageScaleFactorForPortrait(page);
        }

        /// <summary>
        /// Fits one page to the screen: a page relatively narrower than the screen is scaled to the
        /// screen height, otherwise to its width. For a 768x1024 screen (ratio 0.75) and a 600x1000
        /// page (0.6), the factor is 1024/1000 = 1.024.
        /// </summary>
        private float GetPageScaleFactorForPortrait(IPage page)
        {
            var screenRatio = _screenWidth / _screenHeight;
            var pageRatio = page.Width / (float)page.Height;

            return pageRatio < screenRatio ? _screenHeight / page.Height : _screenWidth / page.Width;
        }

        /// <summary>
        /// Like the portrait case but for two pages side by side, so the page ratio is doubled and
        /// the width fit uses half the screen. For a 1024x768 screen (ratio 1.333) and a 600x1000
        /// page (spread ratio 1.2), the factor is 768/1000 = 0.768.
        /// </summary>
        private float GetPageScaleFactorForLandscape(IPage page)
        {
            var screenRatio = _screenWidth / _screenHeight;
            var pageRatio = page.Width * 2 / (float)page.Height;

            return pageRatio < screenRatio ? _screenHeight / page.Height : _screenWidth / 2 / page.Width;
        }

        /// <summary>
        /// Yields one hotzone per control of the widget, in control order.
        /// </summary>
        private IEnumerable<IHotzoneViewModel> GetHotzoneViewModels(Widget widget, int pagesIndex)
        {
            var hotzoneViewModels = new List<IHotzoneViewModel>();

            foreach (var widgetControl in widget.Controls)
            {
                // A control whose view model cannot be created is skipped, so it drops only its
                // own hotzone rather than failing the whole page.
                try
                {
                    hotzoneViewModels.Add(CreateHotzoneViewModel(widgetControl, widget, pagesIndex));
                }
                catch (Exception)
                {
                    // Swallow exception if the hotzone couldn't be created.
                }
            }

            return hotzoneViewModels;
        }

        private IHotzoneViewModel CreateHotzoneViewModel(WidgetControl widgetControl, Widget widget, int pagesIndex)
        {
            var rect = CreateHotzoneRect(widgetControl, pagesIndex);

            return _hotzoneViewModelFactory.Create(rect, pagesIndex, widget, widgetControl.Icon);
        }

        /// <summary>
        /// Maps page coordinates to screen coordinates by scaling every component and shifting X by
        /// the page's left offset; Y is not offset, so pages share the top edge.
        /// </summary>
        private RectangleF CreateHotzoneRect(WidgetControl widgetControl, int pagesIndex)
        {
            return new RectangleF(
                widgetControl.X * _pageScaleFactor + GetLeftOffset(pagesIndex),
                widgetControl.Y * _pageScaleFactor,
                widgetControl.Width * _pageScaleFactor,
                widgetControl.Height * _pageScaleFactor);
        }

        /// <summary>
        /// The expression reduces to the first page's scaled width, so every page after the first
        /// starts where the first ends; with width 600 and factor 0.768 the offset is 460.8.
        /// </summary>
        private float GetLeftOffset(int pagesIndex)
        {
            if (pagesIndex == 0) return 0.0f;
            
            return _screenWidth / 2 - (_screenWidth / 2 - _pages[0].Width * _pageScaleFactor);
        }

        public override string ToString()
        {
            // Throws on an empty pages array.
            return $"[HotzonesViewModel: Page={_pages[0]}]";
        }

        /// <summary>
        /// Grows the hotzone to at least 48/ZoomScale in each dimension, anchored at its top-left
        /// corner so the extra area extends right and down; at ZoomScale 2, a 10x10 zone is tested
        /// as 24x24.
        /// </summary>
        private bool IsHotzoneHit(IHotzoneViewModel hotzoneViewModel, PointF point)
        {
            var rectangle = hotzoneViewModel.Rect;

            const float minimumSize = 48.0f;
            var size = minimumSize / ZoomScale;

            var rect = new RectangleF(rectangle.X, rectangle.Y, Math.Max(rectangle.Width, size),
                Math.Max(rectangle.Height, size));

            return rect.Contains(point);
        }

        /// <summary>
        /// Runs the hotzone's command; signals for video widgets are passed to
        /// CreateVideoWidgetSignal, and an exception becomes an error signal instead of ending the
        /// stream.
        /// </summary>
        private IObservable<ReaderWidgetSignal> CreateWidgetSignal(IHotzoneViewModel hotzoneViewModel)
        {
            return hotzoneViewModel
                .CreateWidgetSignal
                .Execute()
                .SelectWhen(x => x.Widget?.Type == "video", x => CreateVideoWidgetSignal(x, hotzoneViewModel))
                .Catch<ReaderWidgetSignal, Exception>(e => Observable.Return(ReaderWidgetSignal.AsError(e)));
        }

        /// <summary>
        /// Requires the incoming signal to be a MediaWidgetSignal, keeps its ShouldShow flag and
        /// adds the widget's own scaled frame, using the hotzone's page index for the left offset.
        /// </summary>
        private ReaderWidgetSignal CreateVideoWidgetSignal(ReaderWidgetSignal signal, IHotzoneViewModel hotzoneViewModel)
        {
            var widget = signal.Widget;
            
            return new VideoWidgetSignal(
                widget,
                ((MediaWidgetSignal)signal).ShouldShow,
                new RectangleF(
                    widget.X * _pageScaleFactor + GetLeftOffset(hotzoneViewModel.PagesIndex),
                    widget.Y * _pageScaleFactor,
                    widget.Width * _pageScaleFactor,
                    widget.Height * _pageScaleFactor));
        }

        /// <summary>
        /// Set only by the activation pipeline through ToPropertyEx, so consumers always receive a
        /// whole new list.
        /// </summary>
        [ObservableAsProperty] public IList<IHotzoneViewModel> HotzoneViewModels { get; }
        /// <summary>
        /// Exposes the subject read-only so subscribers cannot push signals into it.
        /// </summary>
        public IObservable<ReaderWidgetSignal> WidgetSignals => _widgetSignals.AsObservable();

        /// <summary>
        /// The point is ignored; only the presence of a list is checked.
        /// </summary>
        private bool HasHotzoneViewModels(PointF point)
        {
            return HotzoneViewModels != null;
        }

        /// <summary>
        /// Returns the first match in list order, so among overlapping zones of one page the higher
        /// priority, then higher id, wins; FirstOrDefault needs the non-null list that
        /// HasHotzoneViewModels checks.
        /// </summary>
        private IHotzoneViewModel FindHitHotzoneViewModel(PointF p)
        {
            return HotzoneViewModels.FirstOrDefault(x => IsHotzoneHit(x, p));
        }

        private bool CanHighlightHotzones(PointF point)
        {
            return HotzoneViewModels != null;
        }

        /// <summary>
        /// ToTask completes with the last value the settings observable emits.
        /// </summary>
        private async Task<bool> ShouldShowHotzonesAsync(PointF point)
        {
            return await _userSettingsRepository.ShouldShowHotzones().ToTask();
        }

        private bool IsNoHotzoneHit(PointF p)
        {
            return !HotzoneViewModels.Any(x => IsHotzoneHit(x, p));
        }

        /// <summary>
        /// Always reports the first page, whichever page the point fell on.
        /// </summary>
        private void TrackHotzoneHighlight(PointF point)
        {
            var page = _pages.First();
            var analyticsEvent = AnalyticsEvents.ReaderHotzoneHighlight(page);
            _analyticsService.TrackEvent(analyticsEvent);
        }

        private IList<IHotzoneViewModel> GetCurrentHotzoneViewModels(PointF point)
        {
            return HotzoneViewModels;
        }

        private void UpdatePageScaleFactor(Page x)
        {
            _pageScaleFactor = GetPageScaleFactor(x);
        }

        /// <summary>
        /// Builds the same query the activation pipeline builds inline: widgets ordered by
        /// priority, then id, descending, flattened into hotzones for the given page index.
        /// </summary>
        private IObservable<List<IHotzoneViewModel>> GetHotzoneViewModelsOfPage(Page page, int pagesIndex)
        {
            return _widgetsRepository
                .GetWidgetsOfPage(page)
                .Select(x => x
                    .OrderByDescending(y => y.Priority)
                    .ThenByDescending(y => y.Id)
                    .SelectMany(y => GetHotzoneViewModels(y, pagesIndex))
                    .ToList());
        }

        /// <summary>
        /// True when the list differs from the current one by widget id or rect, the same test the
        /// activation pipeline's Where applies.
        /// </summary>
        private bool HaveHotzoneViewModelsChanged(List<IHotzoneViewModel> x)
        {
            // ReSharper disable once PossibleInvalidOperationException
            return !x
                .SequenceEqualSafe(
                    HotzoneViewModels,
                    (l, r) => l.Widget.Id == r.Widget.Id && l.Rect == r.Rect);
        }
    }
}
