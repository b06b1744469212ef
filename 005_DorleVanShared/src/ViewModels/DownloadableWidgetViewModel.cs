/*
 * Loads the local file path of one widget, downloading the file first when the widget is
 * downloadable and not yet stored, and reports timed analytics events for opening it. OnStart
 * builds the load command, binds ShowProgressIndicator and WidgetFilePath to it, and then runs it
 * once, so the bindings are already listening when the result arrives. The command checks whether
 * the file exists, passes that answer to DownloadWidgetIfNeeded, and maps what it emits to the
 * widget's FilePath. Signals from the event timer become begin or end events for this widget, and
 * the timer is begun on each activation.
 */
namespace DorleVan.Shared.ViewModels
{
    using DorleVan.Shared.Models.Analytics;
    using DorleVan.Shared.Services.Analytics;
    using DorleVan.Shared.Services.File;
    using DorleVan.Shared.ViewModels;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Threading.Tasks;
    using DorleVan.Shared.Services.Download;
    using Splat;
    using System;
    using System.Reactive.Concurrency;

    using Models.Editions.Widgets;

    public abstract class DownloadableWidgetViewModel : ViewModelBase, IDownloadableWidgetViewModel
    {
        #region Fields

        private readonly Widget _widget;
        private readonly IAnalyticsService _analyticsService;
        private readonly IFileService _fileService;
        private readonly IAnalyticsEventTimer _analyticsEventTimer;
        private readonly IDownloadFileService _downloadFileService;

        #endregion


        #region Commands

        private ReactiveCommandBase<Unit, string> _loadWidgetWithPath;

        #endregion


        #region Initialization

        /// <summary>
        /// Each service left null is resolved from Splat's Locator, so callers pass only the ones
        /// they want to replace; the scheduler goes to the base class and is used here as
        /// _bindingScheduler.
        /// </summary>
        protected DownloadableWidgetViewModel(
            Widget widget,
            IAnalyticsService analyticsService = null,
            IDownloadFileService downloadFileService = null,
            IFileService fileService = null,
            IAnalyticsEventTimer analyticsEventTimer = null,
            IScheduler bindingScheduler = null) : base(bindingScheduler)
        {
            _widget = widget;

            _analyticsService = analyticsService ?? Locator.Current.GetService<IAnalyticsService>();
            _fileService = fileService ?? Locator.Current.GetService<IFileService>();
            _analyticsEventTimer = analyticsEventTimer ?? Locator.Current.GetService<IAnalyticsEventTimer>();
            _downloadFileService = downloadFileService ?? Locator.Current.GetService<IDownloadFileService>();
        }


        /// <summary>
        /// The order matters: the command must exist before the properties read it, and the
        /// properties must subscribe before Execute, or the result of this run would be missed.
        /// </summary>
        protected override void OnStart(
            CompositeDisposable disposables)
        {
            InitCommands();
            InitProperties(disposables);
            ExecuteLoadWidgetPath(disposables);
            HandleTrackingOfTimedAnalyticsEvents(disposables);
        }


        private void InitCommands()
        {
            // The existence check, the optional download and the path lookup run as one
            // observable, so IsExecuting stays true across all three steps.
            _loadWidgetWithPath = ReactiveCommand.CreateFromObservable(
                () => _fileService.IsExistingFileAsync(_widget)
                    .ToObservable()
                    .SelectMany(DownloadWidgetIfNeeded)
                    .Select(_ => _widget.FilePath));
        }


        private IObservable<Unit> DownloadWidgetIfNeeded(
            bool isFileExisting)
        {
            // A widget that is not downloadable is not fetched and gets no path; the command ends
            // without a value, so the progress indicator stops.
            if (!_widget.IsDownloadable)
            {
                return Observable.Empty<Unit>();
            }

            // An existing file yields one Unit at once and skips the download; otherwise the
            // download's output becomes the signal that lets the path through.
            return isFileExisting
                ? Observables.Unit
                : _downloadFileService.DownloadFile(_widget, true).ToSignal();
        }


        private void InitProperties(
            CompositeDisposable disposables)
        {
            InitShowProgressIndicatorProperty(disposables);
            InitWidgetFilePathProperty(disposables);
        }


        private void InitShowProgressIndicatorProperty(
            CompositeDisposable disposables)
        {
            // True while the load command runs, including any download it triggers.
            this
                .WhenAnyObservable(x => x._loadWidgetWithPath.IsExecuting)
                .ToPropertyEx(this, x => x.ShowProgressIndicator)
                .DisposeWith(disposables);
        }


        private void InitWidgetFilePathProperty(
            CompositeDisposable disposables)
        {
            // Each path the command emits is set on the binding scheduler; a widget that is not
            // downloadable leaves the property at its default null.
            this
                .WhenAnyObservable(x => x._loadWidgetWithPath)
                .ToPropertyEx(this, x => x.WidgetFilePath, scheduler: _bindingScheduler)
                .DisposeWith(disposables);
        }


        private void ExecuteLoadWidgetPath(
            CompositeDisposable disposables)
        {
            _loadWidgetWithPath
                .Execute()
                .SubscribeSafe()
                .DisposeWith(disposables);
        }


        private void HandleTrackingOfTimedAnalyticsEvents(
            CompositeDisposable disposables)
        {
            // Each timer signal becomes either a begin event carrying the whole widget or an end
            // event carrying only the widget's type.
            _analyticsEventTimer
                .EventSignals
                .Select(GetAnalyticsEvent)
                .SubscribeSafe(_analyticsService.TrackEvent)
                .DisposeWith(disposables);
        }


        private AnalyticsEvent GetAnalyticsEvent(
            AnalyticsEventType type)
        {
            return type == AnalyticsEventType.BeginTimed
                ? AnalyticsEvents.BeginTimedReaderOpenWidget(_widget)
                : AnalyticsEvents.EndTimedReaderOpenWidget(_widget.Type);
        }


        protected override void OnStartWithActivation(
            CompositeDisposable disposables)
        {
            // The timer is begun on each activation, and the disposable it returns is released
            // with that activation's disposables.
            _analyticsEventTimer
                .Begin()
                .DisposeWith(disposables);
        }

        #endregion


        #region Properties

        [ObservableAsProperty]
        public bool ShowProgressIndicator { get; }


        [ObservableAsProperty]
        public string WidgetFilePath { get; }

        #endregion
    }
}
