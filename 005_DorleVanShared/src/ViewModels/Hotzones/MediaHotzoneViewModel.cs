/*
 * Plays or stops an audio or video widget, downloading its file first when it isn't on disk. A tap
 * runs the command, which checks the file, downloads it if needed, and emits a media signal that
 * asks to show the player when nothing is playing. While active, successful signals flip a private
 * playing flag. Signals are also published on the message bus, and any other widget's media signal
 * resets this flag, so only one hotzone counts as playing.
 */
using System;
using System.Drawing;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using DorleVan.Shared.Models.Download;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.Services.Download;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Microsoft.Maui.Devices;
using Splat;

namespace DorleVan.Shared.ViewModels.Hotzones {
    public sealed partial class MediaHotzoneViewModel : HotzoneViewModel {
        private readonly IDownloadFileService _downloadFileService;
        private readonly IDownloadService _downloadService;
        private readonly IFileService _fileService;
        /// <summary>
        /// The file descriptor is built from the copied widget and shared by the disk check, the
        /// download and the progress streams.
        /// </summary>
        private readonly IDownloadableFile _downloadableFile;

        private bool _isPlaying;

        public MediaHotzoneViewModel(RectangleF rect, int pagesIndex, Widget widget, string iconType, IScheduler mainScheduler = null, IScheduler bindingScheduler = null, IDownloadFileService downloadFileService = null, IDownloadService downloadService = null, IFileService fileService = null) : base(rect, pagesIndex, widget, iconType, mainScheduler, bindingScheduler) {
            _downloadFileService = downloadFileService ?? Locator.Current.GetService<IDownloadFileService>();
            _downloadService = downloadService ?? Locator.Current.GetService<IDownloadService>();
            _fileService = fileService ?? Locator.Current.GetService<IFileService>();
            _downloadableFile = Models.Download.DownloadableFile.Create(Widget);

            Initialize();
        }

        /// <summary>
        /// The indicator is true while a user-started download of this file runs. It is also true
        /// when the command starts and the file download hasn't finished, taking the negation of
        /// the finished stream.
        /// </summary>
        protected override void InitShowsProgressIndicatorProperty(CompositeDisposable disposables) {
            _downloadFileService.IsDownloadByUserInProgress(_downloadableFile)
                .Merge(this.WhenAnyObservable(x => x.CreateWidgetSignal.IsExecuting)
                    .Where(x => x)
                    .SelectMany(_ => _downloadService.IsFileDownloadFinished(_downloadableFile).Negate()))
                .ToPropertyEx(this, x => x.ShowsProgressIndicator)
                .DisposeWith(disposables);
        }

        protected override void OnStartWithActivation(CompositeDisposable disposables) {
            base.OnStartWithActivation(disposables);

            // Publishes this hotzone's media signals so other media hotzones can hear them.
            MessageBus.Current.RegisterMessageSource(this
                .WhenAnyObservable(x => x.CreateWidgetSignal)
                .Where(x => x is MediaWidgetSignal)
                .Cast<MediaWidgetSignal>()).DisposeWith(disposables);

            // The playing flag toggles on each non-error signal. Starting from false, a tap emits
            // shouldShow true and the flag becomes true. A second tap emits false and the flag
            // goes back to false. Error signals leave the flag unchanged.
            this
                .WhenAnyObservable(x => x.CreateWidgetSignal)
                .Where(x => x.Error == null)
                .Select(_ => !IsPlaying)
                .Merge(RegisterForOtherMediaWidgetSignals().Select(_ => false)).Finally(HandleDeactivation)
                .SubscribeSafe(x => IsPlaying = x)
                .DisposeWith(disposables);
        }

        private IObservable<MediaWidgetSignal> RegisterForOtherMediaWidgetSignals() {
            // Compares widget ids so this hotzone's own published signals don't reset its flag.
            return MessageBus.Current.Listen<MediaWidgetSignal>().Where(x => x.Widget.Id != Widget.Id);
        }

        private void HandleDeactivation() {
            // Runs when the activation subscription ends. The flag is only cleared on iOS.
            if (DeviceInfo.Platform == DevicePlatform.iOS) {
                IsPlaying = false;
            }
        }

        protected override IObservable<ReaderWidgetSignal> HandleCreateWidgetSignal() {
            // The disk check result decides below whether a download has to come first.
            return _fileService.IsExistingFileAsync(_downloadableFile).ToObservable()
                .SelectMany(HandleCreateMediaWidgetSignal);
        }

        private IObservable<MediaWidgetSignal> HandleCreateMediaWidgetSignal(bool isWidgetOnDisk) {
            // The shouldShow value is read when the signal is built, after any download completes.
            return (isWidgetOnDisk
                       ? Observables.Unit
                       : DownloadFileByUser())
                   .Select(_ =>  CreateMediaWidgetSignal(!IsPlaying));
        }

        /// <summary>
        /// A download the user asked for by tapping; emits once the file is on disk.
        /// </summary>
        private IObservable<System.Reactive.Unit> DownloadFileByUser() {
            return _downloadFileService.DownloadFile(_downloadableFile, byUser: true).ToSignal();
        }

        private MediaWidgetSignal CreateMediaWidgetSignal(bool shouldShow) {
            return new MediaWidgetSignal(Widget, shouldShow);
        }

        private bool IsPlaying {
            get { return _isPlaying; }
            set {
                this.RaiseAndSetIfChanged(ref _isPlaying, value);
            }
        }
    }
}
