/*
 * Hotzone for audio and video widgets that tracks whether its media is playing. A tap checks
 * whether the media file is on disk and downloads it first if it is not, then emits a
 * MediaWidgetSignal that asks to show the media when it is not playing and to hide it when it is.
 * While active, the view model puts its own media signals on the app-wide MessageBus and listens
 * for those of other widgets. A signal from another widget marks this one as stopped, so only the
 * most recently tapped media counts as playing.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;

using DorleVan.Contracts.Services.Download;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Download;
using DorleVan.Models.Editions.Widgets;
using DorleVan.Models.Signals;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using Splat;

using Xamarin.Essentials;

#endregion

namespace DorleVan.ViewModels.Hotzones
{
    public sealed partial class MediaHotzoneViewModel : HotzoneViewModel
    {
        private readonly IDownloadFileService _downloadFileService;
        private readonly IDownloadService _downloadService;
        private readonly IFileService _fileService;
        private readonly IDownloadableFile _downloadableFile;

        private bool _isPlaying;

        public MediaHotzoneViewModel(
            RectangleF rect, int pagesIndex, Widget widget, string iconType,
            IScheduler mainScheduler = null, IScheduler bindingScheduler = null,
            IDownloadFileService downloadFileService = null,
            IDownloadService downloadService = null,
            IFileService fileService = null) :
            base(rect, pagesIndex, widget, iconType, mainScheduler, bindingScheduler)
        {
            _downloadFileService = downloadFileService ?? Locator.Current.GetService<IDownloadFileService>();
            _downloadService = downloadService ?? Locator.Current.GetService<IDownloadService>();
            _fileService = fileService ?? Locator.Current.GetService<IFileService>();
            // Built once from the widget, so the file check, the download state and the finished
            // check all refer to the same file.
            _downloadableFile = DownloadableFile.Create(Widget);
            // Called last, after the services and the file are set, so any override that
            // Initialize reaches sees them assigned.
            Initialize();
        }

        protected override void InitShowsProgressIndicatorProperty(CompositeDisposable disposables)
        {
            // Two sources feed the indicator and the most recent value from either one wins. One
            // is the user download state. The other starts each time CreateWidgetSignal begins
            // executing, and is true while the file download is not finished.
            Observable.Merge(
                _downloadFileService.IsDownloadByUserInProgress(_downloadableFile),
                this
                .WhenAnyObservable(x => x.CreateWidgetSignal.IsExecuting)
                .WhereIsTrue()
                .SelectMany(_ => _downloadService.IsFileDownloadFinished(_downloadableFile).Negate())
            ).ToPropertyEx(this, x => x.ShowsProgressIndicator).DisposeWith(disposables);
        }

        protected override void OnStartWithActivation(CompositeDisposable disposables)
        {
            base.OnStartWithActivation(disposables);

            // Every MediaWidgetSignal this hotzone produces goes on the shared bus, where other
            // media hotzones pick it up through RegisterForOtherMediaWidgetSignals. Disposing on
            // deactivation removes this source.
            MessageBus.Current
                .RegisterMessageSource(
                    this.WhenAnyObservable(x => x.CreateWidgetSignal)
                    .Where(x => x is MediaWidgetSignal)
                    .Cast<MediaWidgetSignal>())
                .DisposeWith(disposables);

            // A signal without an error flips IsPlaying, for example false to true on the first
            // tap and back to false on the second. The signal was built with the same !IsPlaying
            // value, so its shouldShow matches the new state. A media signal from any other widget
            // forces false.
            this.WhenAnyObservable(x => x.CreateWidgetSignal)
                .Where(x => x.Error == null)
                .Select(_ => !IsPlaying)
                .Merge(
                    RegisterForOtherMediaWidgetSignals().Select(_ => false)
                )
                .Finally(HandleDeactivation)
                .SubscribeSafe(x => IsPlaying = x)
                .DisposeWith(disposables);
        }

        private IObservable<MediaWidgetSignal> RegisterForOtherMediaWidgetSignals()
        {
            // Excludes signals carrying this widget's Id, because this hotzone also publishes on
            // the same bus and must not stop itself.
            return MessageBus.Current.Listen<MediaWidgetSignal>()
                .Where(x => x.Widget.Id != Widget.Id);
        }

        private void HandleDeactivation()
        {
            // NOTE: Video is already closed on Android, when the MediaHotzoneViewModel is deactivated
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // Runs through Finally when the subscription ends, normally when it is disposed on
                // deactivation.
                IsPlaying = false;
            }
        }

        protected override IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal()
        {
            // The Task from the file check becomes a one-value observable, and that bool decides
            // whether a download is needed.
            return _fileService.IsExistingFileAsync(_downloadableFile).ToObservable()
                .SelectMany(HandleCreateMediaWidgetSignal);
        }

        private IObservable<MediaWidgetSignal> HandleCreateMediaWidgetSignal(bool isWidgetOnDisk)
        {
            // A file already on disk gives one signal at once. Otherwise one signal is built for
            // each value the download observable emits, after that value arrives.
            return (isWidgetOnDisk ? Observable.Return(Unit.Default) : DownloadFileByUser())
                .Select(_ => CreateMediaWidgetSignal(!IsPlaying));
        }

        private MediaWidgetSignal CreateMediaWidgetSignal(bool shouldShow) => 
            new MediaWidgetSignal(Widget, shouldShow);

        /// <summary>
        /// Private and raised through ReactiveUI, so a change notification fires only when the
        /// value really changes.
        /// </summary>
        private bool IsPlaying
        {
            get => _isPlaying;
            set => this.RaiseAndSetIfChanged(ref _isPlaying, value);
        }
    }
}
