/*
 * Turns the widgets on one or more pages into tappable screen rectangles ("hotzones") and turns
 * taps on them into widget signals. On activation it scales each page to fit the screen, one page
 * in portrait or two side by side in landscape. It maps every widget control to a hotzone and
 * publishes one merged list, ordered by priority, as HotzoneViewModels. SetTappedCenter then
 * matches tap points against that list and pushes the resulting signals through a subject. The
 * field _pageScaleFactor is shared state: it is overwritten for each page and read whenever a
 * rectangle is built.
 */
using ILogger = Genesis.Logging.ILogger;
using PointF = System.Drawing.PointF;
using Page = DorleVan.Shared.Models.Editions.Pages.Page;
using Splat;
using System.Drawing;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Genesis.Logging;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.ViewModels.Factories;
using ReactiveUI.Fody.Helpers;

namespace DorleVan.Shared.ViewModels
{
	public sealed class HotzonesViewModel : ViewModelBase, IHotzonesViewModel
	{
		#region Fields

		private readonly Page[] _pages;
		private readonly float _screenWidth;
		private readonly float _screenHeight;

		private readonly IAnalyticsService _analyticsService;
		private readonly IUserSettingsRepository _userSettingsRepository;
		private readonly IWidgetsRepository _widgetsRepository;
		private readonly IHotzoneViewModelFactory _hotzoneViewModelFactory;
		private readonly ISubject<ReaderWidgetSignal> _widgetSignals;

		/// <summary>
		/// Holds the factor of the page most recently visited by the activation pipeline;
		/// rectangles built later, including those for video signals, use whatever value it holds
		/// then.
		/// </summary>
		private float _pageScaleFactor;

		#endregion

		#region Properties

		[ObservableAsProperty]
		public IList<IHotzoneViewModel> HotzoneViewModels { get; }

		/// <summary>
		/// Exposed as an observable so consumers can subscribe but cannot push signals themselves.
		/// </summary>
		public IObservable<ReaderWidgetSignal> WidgetSignals => _widgetSignals.AsObservable();

		/// <summary>
		/// Set by the view and read only by hit testing, where it divides the minimum touch size;
		/// it starts at 1, meaning no zoom.
		/// </summary>
		public float ZoomScale { private get; set; } = 1f;

		#endregion

		#region Constructors

		/// <summary>
		/// A dependency passed as null is fetched from the Splat locator instead.
		/// </summary>
		public HotzonesViewModel(Page[] pages, float screenWidth, float screenHeight, IAnalyticsService? analyticsService = null, IUserSettingsRepository? userSettingsRepository = null, IWidgetsRepository? widgetsRepository = null, IHotzoneViewModelFactory? hotzoneViewModelFactory = null, IScheduler? bindingScheduler = null, ILogger? logger = null)
			: base(bindingScheduler, logger)
		{
			_pages = pages;
			_screenWidth = screenWidth;
			_screenHeight = screenHeight;
			_analyticsService = analyticsService ?? Splat.Locator.Current.GetService<IAnalyticsService>();
			_widgetsRepository = widgetsRepository ?? Splat.Locator.Current.GetService<IWidgetsRepository>();
			_userSettingsRepository = userSettingsRepository ?? Splat.Locator.Current.GetService<IUserSettingsRepository>();
			_hotzoneViewModelFactory = hotzoneViewModelFactory ?? Splat.Locator.Current.GetService<IHotzoneViewModelFactory>();

			_widgetSignals = new Subject<ReaderWidgetSignal>();

			Initialize();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Widgets of a page are ordered by Priority, then Id, both descending, so earlier hotzones
		/// win taps. Buffer waits for one list per page before merging them into one. Where drops a
		/// result whose widget ids and rectangles match the current list in the same order, so
		/// unchanged hotzones are not republished.
		/// </summary>
		protected override void OnStartWithActivation(CompositeDisposable disposables)
		{
			// Hotzones
			_pages.ToObservable()
				.Do(x => _pageScaleFactor = GetPageScaleFactor(x))
				.SelectMany((page, pagesIndex) => _widgetsRepository.GetWidgetsOfPage(page).Select(x => x.OrderByDescending(y => y.Priority).ThenByDescending(y => y.Id).SelectMany(y => GetHotzoneViewModels(y, pagesIndex)).ToList()))
				.Buffer(_pages.Length)
				.Select(x => x.Aggregate((y, z) =>
				{
					y.AddRange(z);
					return y;
				}))
				.Delay(TimeSpan.FromMilliseconds(1500), _bindingScheduler)
				.Where(x => !x.SequenceEqualSafe(HotzoneViewModels, (l, r) => l.Widget.Id == r.Widget.Id && l.Rect == r.Rect))
				.ToPropertyEx(this, x => x.HotzoneViewModels, HotzoneViewModels ?? new List<IHotzoneViewModel>())
				.DisposeWith(disposables);
		}

		private float GetPageScaleFactor(IPage page)
		{
			return _screenHeight > _screenWidth
				? GetPageScaleFactorForPortrait(page)
				: GetPageScaleFactorForLandscape(page);
		}

		private float GetPageScaleFactorForPortrait(IPage page)
		{
			var screenAspectRatio = _screenWidth / _screenHeight;

			// Portrait fits one page. For a 1000x2000 screen (ratio 0.5) and a 600x800 page (ratio
			// 0.75), the page is wider than the screen's shape, so its width limits it: 1000/600 ≈
			// 1.67.
			return (float)page.Width / page.Height < screenAspectRatio
				? _screenHeight / page.Height
				: _screenWidth / page.Width;
		}

		private float GetPageScaleFactorForLandscape(IPage page)
		{
			var screenAspectRatio = _screenWidth / _screenHeight;

			// Landscape fits two pages side by side, so the doubled page width is compared with
			// the screen's shape, and each page gets half the screen width.
			return ((float)page.Width * 2) / page.Height < screenAspectRatio
				? _screenHeight / page.Height
				: _screenWidth / 2 / page.Width;
		}

		private IEnumerable<IHotzoneViewModel> GetHotzoneViewModels(Widget widget, int pagesIndex)
		{
			var result = new List<IHotzoneViewModel>();

			// A control that throws is logged and skipped, and the rest of the widget's controls
			// still become hotzones.
			foreach (var widgetControl in widget.Controls)
			{
				try
				{
					result.Add(CreateHotzoneViewModel(widgetControl, widget, pagesIndex));
				}
				catch (Exception e)
				{
					_logger.Warn(e, $"Couldn't create hotzone of widget: {widget}");
				}
			}

			return result;
		}

		private IHotzoneViewModel CreateHotzoneViewModel(WidgetControl widgetControl, Widget widget, int pagesIndex)
		{
			var hotzoneRect = CreateHotzoneRect(widgetControl, pagesIndex);
			return _hotzoneViewModelFactory.Create(hotzoneRect, pagesIndex, widget, widgetControl.Icon);
		}

		private RectangleF CreateHotzoneRect(WidgetControl widgetControl, int pagesIndex)
		{
			return new RectangleF(
				widgetControl.X * _pageScaleFactor + GetLeftOffset(pagesIndex),
				widgetControl.Y * _pageScaleFactor,
				widgetControl.Width * _pageScaleFactor,
				widgetControl.Height * _pageScaleFactor);
		}

		private float GetLeftOffset(int pagesIndex)
		{
			if (pagesIndex == 0)
				return 0;

			// This reduces to the first page's scaled width, so the second page starts where the
			// first ends. A 600-wide page at scale 1.5 gives 900.
			return _screenWidth / 2 - (_screenWidth / 2 - _pages[0].Width * _pageScaleFactor);
		}

		public override string ToString()
		{
			return $"[HotzonesViewModel: Page={_pages[0]}]";
		}

		/// <summary>
		/// A tap goes to the first zone it hits (zones come ordered by priority); a tap outside
		/// every zone does nothing.
		/// </summary>
		public IDisposable SetTappedCenter(IObservable<PointF> tappedCenter)
		{
			return tappedCenter
				.Select(point => HotzoneViewModels?.FirstOrDefault(x => IsHotzoneHit(x, point)))
				.Where(x => x != null)
				.SelectMany(CreateWidgetSignal)
				.SubscribeSafe(x => _widgetSignals.OnNext(x));
		}

		private bool IsHotzoneHit(IHotzoneViewModel hotzoneViewModel, PointF point)
		{
			var rect = hotzoneViewModel.Rect;
			// Small zones grow to a minimum touch size of 48 screen units, divided by the zoom. At
			// ZoomScale 2, a 10-wide zone is hit-tested as 24 wide. Growth goes only to the right
			// and downward from the zone's origin.
			var padding = 48 / ZoomScale;

			var drawRect = new RectangleF(rect.X, rect.Y, Math.Max(rect.Width, padding), Math.Max(rect.Height, padding));
			return drawRect.Contains(point);
		}

		private IObservable<ReaderWidgetSignal> CreateWidgetSignal(IHotzoneViewModel hotzoneViewModel)
		{
			// Video signals are swapped for a VideoWidgetSignal that carries the whole widget's
			// screen rectangle. A failure becomes an error signal, so one bad tap does not end the
			// tap subscription.
			return hotzoneViewModel.CreateWidgetSignal.Execute().SelectWhen(
					x => x.Widget?.Type == "video",
					x => CreateVideoWidgetSignal(x, hotzoneViewModel))
				.Catch<ReaderWidgetSignal, Exception>(e => Observable.Return(ReaderWidgetSignal.AsError(e)));
		}

		private ReaderWidgetSignal CreateVideoWidgetSignal(ReaderWidgetSignal signal, IHotzoneViewModel hotzoneViewModel)
		{
			var widget = signal.Widget;
			var rect = new RectangleF(
				widget.X * _pageScaleFactor + GetLeftOffset(hotzoneViewModel.PagesIndex),
				widget.Y * _pageScaleFactor,
				widget.Width * _pageScaleFactor,
				widget.Height * _pageScaleFactor);

			// Video signals must be MediaWidgetSignal for this cast, which supplies ShouldShow.
			return new VideoWidgetSignal(widget, ((MediaWidgetSignal)signal).ShouldShow, rect);
		}

		#endregion
	}
}
