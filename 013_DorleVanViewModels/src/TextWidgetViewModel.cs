/*
 * A view model that renders a text widget as HTML for a web view, puts locally stored copies of
 * its images inline and downloads any that are missing. On activation, image tags in the widget
 * content are parsed into (remote url, local path) pairs. Source observes that list and puts
 * base64 data in place of each readable image. A download pipeline also observes it, and its
 * result can emit on ReloadWebViewSignals so the view reloads and picks up the new files. Settings
 * streams drive zoom, text selection and dark mode, and intercepted link taps open the internal
 * browser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Download;
using DorleVan.Contracts.Services.DynamicLink;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.Settings;
using DorleVan.Contracts.Services.Sharing;
using DorleVan.Contracts.Services.Tracking;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models;
using DorleVan.Models.Analytics;
using DorleVan.Models.Download;
using DorleVan.Models.Editions.Widgets;
using DorleVan.Models.Settings;
using DorleVan.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using Xamarin.Essentials;
using Logger = Genesis.Logging.ILogger;


namespace DorleVan.ViewModels
{
    public sealed class TextWidgetViewModel : ViewModelBase, ITextWidgetViewModel
    {
        private readonly IDownloadFileService _downloadFileService;
        private readonly IDynamicLinkService _dynamicLinkService;
        private readonly IFileService _fileService;
        private readonly INavigationService _navigationService;
        private readonly ISharingService _sharingService;
        private readonly IUserInteractionService _userInteractionService;
        
        private readonly IAppSettingsRepository _appSettingsRepository;
        private readonly IUserSettingsRepository _userSettingsRepository;
        
        /// <summary>
        /// Pushes reload requests. It is exposed only through ReloadWebViewSignals via
        /// AsObservable, so consumers can listen but cannot emit.
        /// </summary>
        private readonly ISubject<Unit> _reloadSignalsSubject;


        /// <summary>
        /// Each service left null is resolved from the Splat locator. The trailing ! only silences
        /// nullability, so an unregistered service leaves a null field that fails on first use.
        /// Commands and Initialize run last, after every field is assigned.
        /// </summary>
        public TextWidgetViewModel(
            Widget widget,
            string language,
            IDownloadFileService? downloadFileService = null,
            IDynamicLinkService? dynamicLinkService = null,
            IFileService? fileService = null,
            INavigationService? navigationService = null,
            ISharingService? sharingService = null,
            IUserInteractionService? userInteractionService = null,
            IAppSettingsRepository? appSettingsRepository = null,
            IUserSettingsRepository? userSettingsRepository = null,
            IScheduler? bindingScheduler = null,
            Logger? logger = null
        ) : base(bindingScheduler, logger)
        {
            Widget = widget;
            Language = language;
            _downloadFileService = downloadFileService ?? Locator.Current.GetService<IDownloadFileService>()!;
            _dynamicLinkService = dynamicLinkService ?? Locator.Current.GetService<IDynamicLinkService>()!;
            _fileService = fileService ?? Locator.Current.GetService<IFileService>()!;
            _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>()!;
            _sharingService = sharingService ?? Locator.Current.GetService<ISharingService>()!;
            _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>()!;
            _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>()!;
            _userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>()!;
            _reloadSignalsSubject = new Subject<Unit>();

            // Null widget content yields a completed task holding null rather than throwing.
            GetTTSTextAsyncFunc = () => Task.FromResult(Widget.Content?.PrepareForTTS());

            InitCommands();
            Initialize();
        }

        private void InitCommands()
        {
            // An empty action that does no work of its own.
            LoadCommand = ReactiveCommand.Create(() => { });
            ShareCommand = ReactiveCommand.CreateFromObservable(Share);
        }

        private IObservable<Unit> Share()
        {
            // Defer makes the sharing service run on each command execution rather than once when
            // the observable is built. Errors raise the default error dialog before
            // CatchAndLogException handles them.
            return Observable
                .Defer(() => _sharingService.ShareTextWidget(Widget, Language))
                .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e))
                .CatchAndLogException();
        }

        protected override void OnStart(CompositeDisposable disposables)
        {
            InitHandlingLinkTaps(disposables);
        }

        private void InitHandlingLinkTaps(CompositeDisposable disposables)
        {
            // WhenAnyObservable follows whatever stream is assigned to UrlInterceptions and
            // switches when it is reassigned. Only intercepted taps with a valid URL that is not a
            // dynamic page link open the internal browser.
            this.WhenAnyObservable(x => x.UrlInterceptions)
                .Where(x => x.IsIntercepted && HttpUtility.IsUrlValid(x.Url) && !_dynamicLinkService.IsDynamicPageLink(x.Url))
                .SubscribeSafe(x => _navigationService.NavigateToInternalBrowser(x.Url))
                .DisposeWith(disposables);
        }

        protected override void OnStartWithActivation(CompositeDisposable disposables)
        {
            InitTextZoomProperty(disposables);
            InitIsTextSelectableProperty(disposables);
            InitIsDarkModeEnabledProperty(disposables);
        }

        private void InitTextZoomProperty(CompositeDisposable disposables)
        {
            _userSettingsRepository
                .GetWebTextZoom()
                .ToPropertyEx(this, x => x.TextZoom)
                .DisposeWith(disposables);
        }

        private void InitIsTextSelectableProperty(CompositeDisposable disposables)
        {
            _appSettingsRepository
                .WhenAnyValue(x => x.BrandingSettings.IsReaderSelectableTextModeEnabled)
                .ToPropertyEx(this, x => x.IsTextSelectable)
                .DisposeWith(disposables);
        }

        private void InitIsDarkModeEnabledProperty(CompositeDisposable disposables)
        {
            _userSettingsRepository
                .IsDarkModeEnabled()
                .ToPropertyEx(this, x => x.IsDarkModeEnabled)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// ImageTagAdaptions is set first because both Source and the download pipeline observe it.
        /// </summary>
        protected override void OnActivated(CompositeDisposable disposables)
        {
            InitImageTagAdaptionsProperty(disposables);
            InitSourceProperty(disposables);
            HandleDownloadTextImages(disposables);
        }

        private void InitImageTagAdaptionsProperty(CompositeDisposable disposables)
        {
            // Computed once per activation from the widget content; no content counts as empty.
            Observable.Return(GetImageTagAdaptions(Widget.Content ?? string.Empty))
                .ToPropertyEx(this, x => x.ImageTagAdaptions)
                .DisposeWith(disposables);
        }

        private IEnumerable<(string imgSrcUrl, string imgSrcPath)> GetImageTagAdaptions(string html)
        {
            return
                from matchUrl in GetImageTagMatches(html)
                let url = matchUrl.Groups[1].Value
                let filePath = FilePaths.GetPathToTextWidgetImage(Widget.EditionId, matchUrl.Groups[2].Value)
                select (url, filePath);
        }

        /// <summary>
        /// Group 1 is the src value and group 2 the data-text-image value, so src must come before
        /// data-text-image within the match. The class ["|'] accepts a double quote, a pipe or a
        /// single quote. Because . does not cross newlines, a tag split over lines is not matched.
        /// </summary>
        private static IEnumerable<Match> GetImageTagMatches(string html) => Regex.Matches(html, @"<img.*?src=[""|'](.*?)[""|'].*?data-text-image=[""|'](.*?)[""|']").Cast<Match>();

        private void InitSourceProperty(CompositeDisposable disposables)
        {
            // Starting from the templated HTML, each remote url is replaced in turn.
            // String.Replace changes every occurrence. When the local file cannot be read, the url
            // is replaced by itself, which leaves the markup unchanged. ObserveOn sets Source on
            // the main scheduler.
            this
                .WhenAnyValue(x => x.ImageTagAdaptions)
                .Select(x => x.Aggregate(GetTemplatedHtmlSource(), (c, n) => c.Replace(n.imgSrcUrl, TryGetBase64ImgTag(n.imgSrcUrl, n.imgSrcPath))))
                .ObserveOn(MainScheduler)
                .ToPropertyEx(this, x => x.Source)
                .DisposeWith(disposables);
        }

        private string TryGetBase64ImgTag(string imgSrc, string imgPath)
        {
            try
            {
                // Any exception while reading the file, such as one from a missing file, falls
                // back to the original url, so the web view loads the image remotely.
                return "data:image/*;base64," + _fileService.GetFileAsBase64String(imgPath);
            }
            catch (Exception)
            {
                return imgSrc;
            }
        }

        private string GetTemplatedHtmlSource()
        {
            // If Content is null, String.Replace treats the null replacement as empty and simply
            // removes the placeholder.
            string template = _appSettingsRepository.BrandingSettings.HtmlCssTemplate.Replace("%CONTENT%", Widget.Content);

            if (_appSettingsRepository.BuildSettings.IsCustomFontEnabled)
            {
                // iOS uses a path relative to the app bundle, and other platforms use the Android
                // resource URL.
                var fontUrlPath = DeviceInfo.Platform == DevicePlatform.iOS ? "Fonts/custom.ttf" : "file:///android_res/font/custom.ttf";

                // The @font-face rule is inserted before every "</style>". If the template has
                // none, no custom font is applied.
                return template.Replace("</style>", "@font-face { font-family: custom; src: url('" + fontUrlPath + "') } html, body { font-family: custom, Arial, Helvetica, sans-serif;}</style>");
            }

            return template;
        }

        private void HandleDownloadTextImages(CompositeDisposable disposables)
        {
            // FirstAsync takes only the first non-null list, so the pipeline runs once per
            // activation. Pairs whose local file already exists are skipped. The remaining ones
            // are downloaded, and errors are caught. The result then decides whether a reload
            // signal is pushed.
            this.WhenAnyValue(x => x.ImageTagAdaptions)
                .WhereNotNull()
                .FirstAsync()
                .Iterate()
                .Where(async x => !await IsExistingFileAsync(x))
                .SelectMany(DownloadTextImage)
                .CatchAndLogException()
                .ToWasExecutedAtLeastOnce()
                .DoWhereIsTrue(() => _reloadSignalsSubject.OnNext(Unit.Default))
                .SubscribeSafe()
                .DisposeWith(disposables);
        }

        /// <summary>
        /// A failing existence check counts as missing, so the image is downloaded again rather
        /// than aborting the pipeline.
        /// </summary>
        private async Task<bool> IsExistingFileAsync((string, string) x)
        {
            try
            {
                return await _fileService.IsExistingFileAsync(x.Item2);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private IObservable<IDownloadableFile> DownloadTextImage((string imgSrcUrl, string imgSrcPath) t)
        {
            // The local path is the same one TryGetBase64ImgTag reads, so a later build of Source
            // can inline the downloaded file.
            var imageFile = DownloadableFile.Create(Widget.EditionId, typeof(TextWidgetImage), t.imgSrcUrl, t.imgSrcPath);

            return _downloadFileService.DownloadFile(imageFile);
        }
        
        public DorleVan.Models.Analytics.AnalyticsEvent GetBeginTimedOpenViewAnalyticsEvent()
            => AnalyticsEvents.BeginTimedReaderOpenWidget(Widget);

        /// <summary>
        /// The end-open event takes only the widget type, while the begin event takes the whole
        /// widget.
        /// </summary>
        public DorleVan.Models.Analytics.AnalyticsEvent GetEndTimedOpenViewAnalyticsEvent()
            => AnalyticsEvents.EndTimedReaderOpenWidget(Widget.Type);

        public DorleVan.Models.Analytics.AnalyticsEvent GetBeginTimedTextToSpeechPlayAnalyticsEvent()
            => AnalyticsEvents.BeginTimedTTSTextWidgetPlay(Widget);

        public DorleVan.Models.Analytics.AnalyticsEvent GetEndTimedTextToSpeechPlayAnalyticsEvent()
            => AnalyticsEvents.EndTimedTTSTextWidgetPlay();

        public DorleVan.Models.Analytics.AnalyticsEvent GetTTSFinishedAnalyticsEvent()
            => AnalyticsEvents.TTSTextWidgetFinished(Widget);

        /// <summary>
        /// Private and filled once per activation; only Source and the download pipeline read it.
        /// </summary>
        [ObservableAsProperty]
        private IEnumerable<(string imgSrcUrl, string imgSrcPath)> ImageTagAdaptions { get; }

        public Widget Widget { get; }

        public Func<Task<string?>>? GetTTSTextAsyncFunc { get; set; }
        
        public string Language { get; }

        /// <summary>
        /// Emits after the image download pipeline signals. The view is expected to reload its web
        /// content so the new images are read.
        /// </summary>
        public IObservable<Unit> ReloadWebViewSignals => _reloadSignalsSubject.AsObservable();

        /// <summary>
        /// Every URL is intercepted; InitHandlingLinkTaps decides which ones lead to navigation.
        /// </summary>
        public Func<(string title, string url), bool> ShouldInterceptUrlFunc => _ => true;

        /// <summary>
        /// The getter is private, so only the view can assign the interception stream that this
        /// class consumes.
        /// </summary>
        [Reactive] public IObservable<UrlInterception> UrlInterceptions { private get; set; }

        /// <summary>
        /// Holds the final HTML, with the template, optional font and inlined images, and is
        /// updated on the main scheduler.
        /// </summary>
        [ObservableAsProperty] public string Source { get; }

        [ObservableAsProperty] public int TextZoom { get; }

        [ObservableAsProperty] public bool IsTextSelectable { get; }

        [ObservableAsProperty]
        public bool IsDarkModeEnabled { get; }

        /// <summary>
        /// Null-forgiving default until InitCommands assigns the command in the constructor.
        /// </summary>
        public ReactiveCommand<Unit, Unit> LoadCommand { get; private set; } = default!;

        public ReactiveCommand<Unit, Unit> ShareCommand { get; private set; } = default!;
    }
}
