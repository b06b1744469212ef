/*
 * Loads the file for one widget and exposes its local path and a busy flag. On start, a command
 * checks whether the widget's file already exists. It downloads the file when needed and then
 * emits the widget's FilePath, which becomes WidgetFilePath. The command's executing state drives
 * ShowProgressIndicator. An analytics event timer is begun on activation, and its handle is
 * disposed with that activation's disposables.
 */
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Download;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Analytics;
using DorleVan.Models.Editions.Widgets;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace DorleVan.ViewModels
{
	public abstract partial class DownloadableWidgetViewModel : ViewModelBase, IDownloadableWidgetViewModel
	{
		readonly Widget _widget;
		readonly IAnalyticsService _analyticsService;
		readonly IFileService _fileService;
		readonly IAnalyticsEventTimer _analyticsEventTimer;
		readonly IDownloadFileService _downloadFileService;
		readonly IScheduler _bindingScheduler;

		ReactiveCommandBase<Unit, string> _loadWidgetWithPath;

		protected DownloadableWidgetViewModel(
			Widget widget,
			IAnalyticsService? analyticsService = null, 
			IDownloadFileService? downloadFileService = null,
			IFileService? fileService = null,
			IAnalyticsEventTimer? analyticsEventTimer = null,
			IScheduler? bindingScheduler = null) : base(bindingScheduler)
		{
			_widget = widget;
			// Each dependency left null is taken from the Splat service locator. The scheduler
			// falls back to the scheduler service's BindingScheduler, while the base class still
			// receives the argument as passed.
			_analyticsService = analyticsService ?? Splat.Locator.Current.GetService<IAnalyticsService>();
			_fileService = fileService ?? Splat.Locator.Current.GetService<IFileService>();
			_analyticsEventTimer = analyticsEventTimer ?? Splat.Locator.Current.GetService<IAnalyticsEventTimer>();
			_downloadFileService = downloadFileService ?? Splat.Locator.Current.GetService<IDownloadFileService>();
			_bindingScheduler = bindingScheduler ?? Splat.Locator.Current.GetService<ISchedulerService>().BindingScheduler;
		}

		protected override void OnStart(CompositeDisposable disposables)
		{
			// InitCommands must come first because the property bindings read _loadWidgetWithPath
			// when they subscribe. Execute runs only after the bindings are in place, so the
			// emitted path reaches WidgetFilePath.
			InitCommands();
			InitProperties(disposables);
			ExecuteLoadWidgetPath(disposables);
			HandleTrackingOfTimedAnalyticsEvents(disposables);
		}

		void InitCommands()
		{
			// The existence check runs first so that a stored file is not downloaded again. Each
			// value from the download step is then replaced by the widget's FilePath.
			_loadWidgetWithPath = ReactiveCommand.CreateFromObservable(() =>
				_fileService
					.IsExistingFileAsync(_widget)
					.ToObservable()
					.SelectMany(DownloadWidgetIfNeeded)
					.Select(_ => _widget.FilePath));
		}

		IObservable<Unit> DownloadWidgetIfNeeded(bool isFileExisting)
		{
			if (!_widget.IsDownloadable)
			{
				// A widget that cannot be downloaded gets no path; the command ends without a
				// value, so the progress indicator stops.
				return Observable.Empty<Unit>();
			}

			// A file already on disk needs no download, so Observables.Unit lets the path through
			// at once.
			if (isFileExisting)
			{
				return Observables.Unit;
			}

			// Otherwise the path follows the download's signal. An error from the download ends
			// the run with that error instead of a path.
			return _downloadFileService.DownloadFile(_widget).ToSignal();
		}

		void InitProperties(CompositeDisposable disposables)
		{
			InitShowProgressIndicatorProperty(disposables);
			InitWidgetFilePathProperty(disposables);
		}

		void InitShowProgressIndicatorProperty(CompositeDisposable disposables)
		{
			// True while the command runs, which covers both the existence check and any download.
			this
				.WhenAnyObservable(x => x._loadWidgetWithPath.IsExecuting)
				.ToPropertyEx(this, x => x.ShowProgressIndicator)
				.DisposeWith(disposables);
		}

		void InitWidgetFilePathProperty(CompositeDisposable disposables)
		{
			// Only successful command results reach this property, and they are observed on the
			// binding scheduler.
			this
				.WhenAnyObservable(x => x._loadWidgetWithPath)
				.ToPropertyEx(this, x => x.WidgetFilePath, scheduler: _bindingScheduler)
				.DisposeWith(disposables);
		}


		void ExecuteLoadWidgetPath(CompositeDisposable disposables)
		{
			// The subscription is tied to disposables, which end it when they are disposed.
			_loadWidgetWithPath
				.Execute()
				.SubscribeSafe()
				.DisposeWith(disposables);
		}

		AnalyticsEvent GetAnalyticsEvent(AnalyticsEventType type)
		{
			// Start events carry the whole widget. Any other type produces the end event, which
			// needs only the widget's Type.
			if (type == AnalyticsEventType.Start)
			{
				return AnalyticsEvents.BeginTimedReaderOpenWidget(_widget);
			}

			return AnalyticsEvents.EndTimedReaderOpenWidget(_widget.Type);
		}

		protected override void OnStartWithActivation(CompositeDisposable disposables)
		{
			// The handle returned by Begin lives exactly as long as this activation's disposables.
			_analyticsEventTimer
				.Begin()
				.DisposeWith(disposables);
		}

		[ObservableAsProperty]
		public bool ShowProgressIndicator { get; }
		[ObservableAsProperty]
		public string? WidgetFilePath { get; }
	}
}
