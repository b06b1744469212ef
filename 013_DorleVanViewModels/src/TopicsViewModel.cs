/*
 * Builds the list of topic tile view models from three streams: topics from the repository sorted
 * by Position, non-null topic settings from app settings, and the first usable ViewHeight set by
 * the view. The subscriptions are created in OnStart, which the base class runs on the binding
 * scheduler after Initialize. The list is rebuilt on the main scheduler whenever topics or
 * settings change, and it is exposed through TopicViewModels until disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Dimensions;
using DorleVan.Contracts.ViewModels;
using DorleVan.Contracts.ViewModels.Factories;
using DorleVan.Models.Categories.Topics;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using Xamarin.Essentials;

namespace DorleVan.ViewModels
{
	public sealed class TopicsViewModel : ViewModelBase, ITopicsViewModel
	{
		private readonly TopicViewModelFactory _topicViewModelFactory;
		private readonly IDimensionsDictionary _dimensionsDictionary;
		private readonly IAppSettingsRepository _appSettingsRepository;
		private readonly ITopicsRepository _topicsRepository;
		private readonly IScheduler _mainScheduler;

		[ObservableAsProperty] public IList<ITopicViewModel> TopicViewModels { get; }
		[Reactive] public double ViewHeight { private get; set; }

		public TopicsViewModel
		(
			TopicViewModelFactory topicViewModelFactory,
			IDimensionsDictionary dimensionsDictionary,
			IAppSettingsRepository appSettingsRepository = null,
			ITopicsRepository topicsRepository = null,
			IScheduler mainScheduler = null,
			IScheduler bindingScheduler = null
		) : base(bindingScheduler)
		{
			_topicViewModelFactory = topicViewModelFactory;
			_dimensionsDictionary = dimensionsDictionary;

			_appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>();
			_topicsRepository = topicsRepository ?? Locator.Current.GetService<ITopicsRepository>();
			_mainScheduler = mainScheduler ?? Locator.Current.GetService<DorleVan.Contracts.Services.Scheduler.ISchedulerService>().MainScheduler;

			// This is called last so every field is assigned before the base schedules OnStart.
			Initialize();
		}

		protected override void OnStart(System.Reactive.Disposables.CompositeDisposable disposables)
		{
			var topicsOrReload = GetTopics();
			var topicSettings = GetTopicSettings();
			var supposedHeight = GetSupposedViewHeight();
			// CombineLatest emits nothing until all three sources have produced a value, so
			// TopicViewModels stays unset until the view reports a valid height. Rebuilt lists
			// that the list helper treats as unchanged are dropped before they reach the property.
			var viewModelsListOrReload = Observable.CombineLatest
			(
				topicsOrReload,
				topicSettings,
				supposedHeight,
				(t, s, h) => Tuple.Create(t, s, h)
			)
				.ObserveOn(_mainScheduler)
				.Select(x => CreateTopicViewModels(x.Item1, x.Item2, x.Item3))
				.DistinctUntilChangedLists<ITopicViewModel>();

			// This backs the generated TopicViewModels property. The subscription lives in the
			// base's long-lived disposables, not in an activation scope.
			viewModelsListOrReload
				.ToPropertyEx(this, x => x.TopicViewModels)
				.DisposeWith(disposables);
		}

		private IObservable<IEnumerable<Topic>> GetTopics()
		{
			// Sorting is lazy and stable: each enumeration sorts again, and topics sharing a
			// Position keep repository order.
			return _topicsRepository
				.GetTopics()
				.DistinctUntilChangedEnumerables()
				.Select(x => x.OrderBy(y => y.Position));
		}

		private IObservable<TopicSettings> GetTopicSettings()
		{
			// Null settings are skipped, so the combined stream waits for the first real value.
			return _appSettingsRepository
				.WhenAnyValue(x => x.TopicSettings)
				.WhereNotNull()
				.DistinctUntilChanged();
		}

		private IObservable<double> GetSupposedViewHeight()
		{
			// Only values above zero and below the screen height in device units pass, e.g. 2436
			// px / 3 = 812. On iOS the navigation bar height is then subtracted. FirstAsync
			// completes the stream after one value, so later ViewHeight changes don't resize the
			// tiles.
			var firstDeterminedValue = this
				.WhenAnyValue(x => x.ViewHeight)
				.ObserveOn(_mainScheduler)
				.Where(x => x > 0 && x < DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density)
				.Select(x => x - (DeviceInfo.Platform == DevicePlatform.iOS ? _dimensionsDictionary.HeightNavigationBar : 0))
				.FirstAsync()
			;

			return firstDeterminedValue
				.DistinctUntilChanged()
			;
		}

		private IList<ITopicViewModel> CreateTopicViewModels
		(
			IEnumerable<Topic> topics,
			TopicSettings topicSettings,
			double viewHeight
		)
		{
			var topicsPerPage = topicSettings.GetTopicsPerPage(DeviceDisplay.MainDisplayInfo.Orientation, DeviceInfo.Idiom);
			// Each tile gets an equal share of the view, e.g. 650 / 5 topics per page = 130.
			var itemHeight = viewHeight / topicsPerPage;

			var viewModels = topics
				.Select(x => _topicViewModelFactory(x, topicSettings, itemHeight))
				.ToList()
			;

			return viewModels;
		}
	}
}
