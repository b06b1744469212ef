/*
 * A view model that loads either a single story by id or the stories of the current section and
 * exposes them with progress and empty-state flags. It also opens a story view when an item is
 * clicked and builds timed analytics events from the selected page. Dependencies not passed to the
 * constructor are resolved from Splat's Locator. OnStart binds CurrentSection, which the
 * section-based story stream reads. OnStartWithActivation binds Stories, the flags, navigation and
 * the optional timer. Each subscription is disposed with the CompositeDisposable it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using Splat;
using DorleVan.Models.Analytics;
using DorleVan.Localization;
using DorleVan.Models.TORDENIA;
using DorleVan.Models.Stories;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Utility;
using DorleVan.Contracts.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace DorleVan.ViewModels
{
	public sealed partial class StoriesViewModel : ViewModelBase, IStoriesViewModel
	{
		private readonly bool _shouldTrackTime;
		/// <summary>
		/// When non-empty, the view model shows only this story instead of the current section's
		/// stories.
		/// </summary>
		private readonly string _singleStoryId;
		private readonly IAnalyticsService _analyticsService;
		private readonly INavigationService _navigationService;
		private readonly IPMXDataService _tordeniaDataService;
		private readonly IUserInteractionService _userInteractionService;
		private readonly IStoriesRepository _storiesRepository;
		private readonly IAnalyticsEventTimer _analyticsEventTimer;
		private readonly IScheduler _mainScheduler;
		private readonly IScheduler _bindingScheduler;

		public StoriesViewModel(bool shouldTrackTime = false,
		                        string singleStoryId = null,
                                IAnalyticsService analyticsService = null,
                                INavigationService navigationService = null,
                                IPMXDataService tordeniaDataService = null,
                                IUserInteractionService userInteractionService = null,
                                IStoriesRepository storiesRepository = null,
								IAnalyticsEventTimer analyticsEventTimer = null,
		                        IScheduler mainScheduler = null,
		                        IScheduler bindingScheduler = null)
            : base(bindingScheduler)
		{
			// Starts true so the progress indicator shows until GetStories emits its first value.
			IsLoadingStories = true;
            _shouldTrackTime = shouldTrackTime;
            _singleStoryId = singleStoryId;
            _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
            _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
            _tordeniaDataService = tordeniaDataService ?? Locator.Current.GetService<IPMXDataService>();
            _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
            _storiesRepository = storiesRepository ?? Locator.Current.GetService<IStoriesRepository>();
			_analyticsEventTimer = analyticsEventTimer ?? Locator.Current.GetService<IAnalyticsEventTimer>();
		    _mainScheduler = mainScheduler ?? Locator.Current.GetService<ISchedulerService>().MainScheduler;
		    _bindingScheduler = bindingScheduler ?? Locator.Current.GetService<ISchedulerService>().BindingScheduler;

			InitCommands();
			Initialize();	
		}

        private void InitCommands()
        {
            // Errors are shown in a snackbar and then replaced by a single Unit, so one failed
            // update does not fault the command. A null canExecute leaves the command always
            // executable, and results are delivered on the main scheduler.
            UpdateStories = ReactiveCommand.CreateFromObservable(() => _storiesRepository
                                                                  .UpdateStories()
                                                                  .DoOnError(ShowErrorSnackbar)
                                                                  .OnErrorResumeNext(Observables.Unit),
                                                                 null,
                                                                 _mainScheduler);
        }

        private void ShowErrorSnackbar(Exception e)
        {
            _userInteractionService.ShowErrorSnackbarAsync(Translations.toast_error_data_update_failed.WithParams(TORDENIADataType.ContentData), e);
        }

		protected override void OnStart(CompositeDisposable disposables)
		{
			InitCurrentSectionProperty(disposables);
			HandleTrackTimedAnalyticsEvents(disposables);
		}

		private void InitCurrentSectionProperty(CompositeDisposable disposables) =>
			_storiesRepository.GetCurrentSection()
			                  .ToPropertyEx(this, x => x.CurrentSection)
			                  .DisposeWith(disposables);

		/// <summary>
		/// Any type other than KioskOpenStory yields only an end event. For KioskOpenStory, each
		/// story found at the latest page position yields an end event and then a begin event for
		/// that story. Skip(1) drops the first end event, so the first page only begins timing. For
		/// example, positions 0 then 2 give Begin(story0), End, Begin(story2). Positions past the
		/// end of the list give null and are filtered out.
		/// </summary>
		private IObservable<AnalyticsEvent> GetTimedAnalyticsEvents(AnalyticsEventType type) =>
		type != AnalyticsEventType.KioskOpenStory ? Observable.Return(AnalyticsEvents.EndTimedKioskOpenStory())
			: this.WhenAnyValue(x => x.Stories)
				  .WhereHasItems()
				  .CombineLatest(
						this.WhenAnyObservable(x => x.SelectedPagePosition),
						(x, y) => x.ElementAtOrDefault(y))
				  .Where(x => x != null)
				  .SelectMany(x => new[] { AnalyticsEvents.EndTimedKioskOpenStory(),
					                       AnalyticsEvents.BeginTimedKioskOpenStory(x.Id) })
				  .Skip(1);

		public ReactiveCommandBase<Unit, Unit> UpdateStories { get; private set; }

		protected override void OnStartWithActivation(CompositeDisposable disposables)
		{
			InitProperties(disposables);
			InitNavigationToStoryView(disposables);
			BeginTrackingTimeIfNeeded(disposables);
		}

		private void InitProperties(CompositeDisposable disposables)
		{
			InitStoriesProperty(disposables);
			InitShowsProgressIndicatorProperty(disposables);
			InitShowsNoStoriesAvailableTextProperty(disposables);
		}

		/// <summary>
		/// Every emission, including null, clears IsLoadingStories. A list passes on only if it is
		/// empty, if Stories is still null, or if it differs item by item from Stories. A
		/// re-emitted equal list is dropped. The initial value keeps the previous Stories, so
		/// reactivation does not flash an empty list.
		/// </summary>
		private void InitStoriesProperty(CompositeDisposable disposables) =>
			GetStories()
				.Do(_ => IsLoadingStories = false)
				.Where(x => x != null && (!x.Any() || Stories == null || !x.SequenceEqual(Stories)))
				.SubscribeOn(_bindingScheduler)
				.ToPropertyEx(this, x => x.Stories, Stories ?? new List<Story>())
				.DisposeWith(disposables);

		private IObservable<IList<Story>> GetStories() =>
			!string.IsNullOrEmpty(_singleStoryId) ? GetSingleStory() : GetStoriesOfCurrentSection();

		/// <summary>
		/// Switch subscribes only to the latest section's stories and drops the previous section's
		/// stream when CurrentSection changes.
		/// </summary>
		private IObservable<IList<Story>> GetStoriesOfCurrentSection()
			=> this.WhenAnyValue(x => x.CurrentSection)
				   .WhereNotNull()
			       .Select(x => _storiesRepository.GetStories(x.Id))
			       .Switch();

		/// <summary>
		/// Wraps the single story in a one-element array so both modes produce the same list type.
		/// </summary>
		private IObservable<IList<Story>> GetSingleStory() =>
		    _storiesRepository
		        .GetStory(_singleStoryId)
		        .Select(x => new[] { x });

		private void InitShowsProgressIndicatorProperty(CompositeDisposable disposables)
		{
		    // CombineLatest emits only after all three sources have produced a value. Until then
		    // the property keeps its current value. It is true while any one of loading, profile
		    // or settings fetching, or repository updating is active.
		    this.WhenAnyValue(x => x.IsLoadingStories)
		        .CombineLatest(IsFetchingProfileSettings(), _storiesRepository.IsUpdating, 
		                       (isLoading, isFetching, isUpdating) => isLoading || isFetching || isUpdating)
		        .SubscribeOn(_bindingScheduler)
		        .ToPropertyEx(this, x => x.ShowsProgressIndicator, ShowsProgressIndicator)
		        .DisposeWith(disposables);
		}

		private IObservable<bool> IsFetchingProfileSettings()
		{
			// Maps the fetching data type to a flag that is true only for Profile or Settings.
			// DistinctUntilChanged suppresses repeats, for example when ContentData follows
			// another non-matching type.
			return _tordeniaDataService.CurrentFetchingDataType
			                      .Select(x => x == TORDENIADataType.Profile || x == TORDENIADataType.Settings)
			                      .DistinctUntilChanged();
		}

		/// <summary>
		/// True only for an empty list while no progress is shown. For example, Count 0 with a
		/// running update gives false, and Count 0 after loading ends gives true.
		/// </summary>
		private void InitShowsNoStoriesAvailableTextProperty(CompositeDisposable disposables) =>
		this.WhenAnyValue(x => x.Stories.Count)
			.Select(x => x == 0)
			.CombineLatest(this.WhenAnyValue(x => x.ShowsProgressIndicator), (x, y) => x && !y)
			.ObserveOn(_mainScheduler)
			.ToPropertyEx(this, x => x.ShowsNoStoriesAvailableText)
			.DisposeWith(disposables);

		private void InitNavigationToStoryView(CompositeDisposable disposables)
		{
			// WhenAnyObservable follows whichever observable the view assigns to ClickedItemIndex.
			// It forwards each clicked index unchanged to navigation.
			this.WhenAnyObservable(x => x.ClickedItemIndex)
				.SubscribeSafe(x => _navigationService.NavigateToStoryView(x))
				.DisposeWith(disposables);
		}

		private void BeginTrackingTimeIfNeeded(CompositeDisposable disposables)
		{
			if (_shouldTrackTime)
			{
				// The disposable from Begin is added to the activation disposables, so its
				// lifetime ends when the activation is disposed.
				_analyticsEventTimer
					.Begin()
					.DisposeWith(disposables);
			}
		}

		[Reactive]
		private bool IsLoadingStories { get; set; }

		/// <summary>
		/// Set by the view and read only inside this class through WhenAnyObservable.
		/// </summary>
		[Reactive]
		public IObservable<int> ClickedItemIndex { private get; set; }

		[Reactive]
		public IObservable<int> SelectedPagePosition { private get; set; }

		/// <summary>
		/// Backed by the ToPropertyEx bindings set up in OnStart and OnStartWithActivation.
		/// </summary>
		public bool ShowsProgressIndicator { [ObservableAsProperty] get; }

		public bool ShowsNoStoriesAvailableText { [ObservableAsProperty] get; }

		public IList<Story> Stories { [ObservableAsProperty] get; }

		public StorySection CurrentSection { [ObservableAsProperty] get; }
	}
}
