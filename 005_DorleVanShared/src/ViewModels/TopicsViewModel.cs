/*
 * Builds the list of topic tile view models from three streams: topics ordered by position,
 * non-null topic settings and a positive view height. The list is rebuilt whenever any of them
 * changes. Nothing is produced until all three have emitted, so TopicViewModels keeps its default
 * until ViewHeight is set above zero. Each tile's height is the view height divided by the
 * topics-per-page count the settings give for the current orientation and device idiom. The
 * pipeline is wired in OnStart, which runs through the base Initialize called in the constructor,
 * and it is disposed with the base's lifetime disposables.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace DorleVan.Shared.ViewModels;
#nullable disable

public sealed class TopicsViewModel : ViewModelBase, ITopicsViewModel
{
    private readonly Factories.TopicViewModelFactory _topicViewModelFactory;
    private readonly Services.Dimensions.IDimensionsDictionary _dimensionsDictionary;
    private readonly Repositories.IAppSettingsRepository _appSettingsRepository;
    private readonly Repositories.ITopicsRepository _topicsRepository;
    private readonly IScheduler _mainScheduler;

    public TopicsViewModel(
        Factories.TopicViewModelFactory topicViewModelFactory,
        Services.Dimensions.IDimensionsDictionary dimensionsDictionary,
        Repositories.IAppSettingsRepository appSettingsRepository = null,
        Repositories.ITopicsRepository topicsRepository = null,
        IScheduler mainScheduler = null,
        IScheduler bindingScheduler = null)
        : base(bindingScheduler)
    {
        _topicViewModelFactory = topicViewModelFactory;
        _dimensionsDictionary = dimensionsDictionary;
        _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<Repositories.IAppSettingsRepository>();
        _topicsRepository = topicsRepository ?? Locator.Current.GetService<Repositories.ITopicsRepository>();
        _mainScheduler = mainScheduler ?? Locator.Current.GetService<Services.Scheduler.ISchedulerService>().MainScheduler;
        Initialize();
    }

    protected override void OnStart(CompositeDisposable disposables)
    {
        // CombineLatest re-emits when any source changes, using the latest value of the others.
        // ObserveOn moves the factory calls onto the main scheduler, and DistinctUntilChangedLists
        // filters repeated lists before they reach the property.
        _ = GetTopics()
            .CombineLatest(
                GetTopicSettings(),
                GetSupposedViewHeight(),
                static (topics, topicSettings, viewHeight) => Tuple.Create(topics, topicSettings, viewHeight))
            .ObserveOn(_mainScheduler)
            .Select(x => CreateTopicViewModels(x.Item1, x.Item2, x.Item3))
            .DistinctUntilChangedLists()
            .ToPropertyEx(this, static x => x.TopicViewModels)
            .DisposeWith(disposables);
    }

    private IObservable<IEnumerable<Models.Categories.Topics.Topic>> GetTopics()
    {
        // Repeated topic collections are filtered out before the topics are sorted by ascending
        // Position.
        return _topicsRepository.GetTopics()
            .DistinctUntilChangedEnumerables()
            .Select(static x => x.OrderBy(static y => y.Position));
    }

    private IObservable<Models.Categories.Topics.TopicSettings> GetTopicSettings()
    {
        // Null settings are dropped, so CreateTopicViewModels never receives null settings.
        return _appSettingsRepository.WhenAnyValue(static x => x.TopicSettings)
            .WhereNotNull()
            .DistinctUntilChanged();
    }

    private IObservable<double> GetSupposedViewHeight()
    {
        // Heights of zero or less are dropped, and an unchanged height is not emitted again.
        return this.WhenAnyValue(static x => x.ViewHeight)
            .WhereGreaterZero()
            .DistinctUntilChanged();
    }

    private IList<ITopicViewModel> CreateTopicViewModels(
        IEnumerable<Models.Categories.Topics.Topic> topics,
        Models.Categories.Topics.TopicSettings topicSettings,
        double viewHeight)
    {
        int topicsPerPage = topicSettings.GetTopicsPerPage(DeviceDisplay.MainDisplayInfo.Orientation, DeviceInfo.Idiom);
        // For example, a view height of 900 with 3 topics per page gives tiles 300 high. Because
        // the division is floating point, a count of zero yields infinity rather than throwing.
        double itemHeight = viewHeight / topicsPerPage;

        return topics
            .Select(x => _topicViewModelFactory(x, topicSettings, itemHeight))
            .ToList<ITopicViewModel>();
    }

    /// <summary>
    /// This is filled by ToPropertyEx in OnStart.
    /// </summary>
    public IList<ITopicViewModel> TopicViewModels { [ObservableAsProperty] get; }

    /// <summary>
    /// The getter is private, so the view can only write this value; each change is picked up by
    /// GetSupposedViewHeight.
    /// </summary>
    [Reactive]
    public double ViewHeight { private get; set; }
}
