/*
 * Builds the state for showing one text widget's HTML in a web view. It wraps the widget content
 * in the branding template, replaces image sources with base64 data from local files, downloads
 * images that are not yet stored, and signals the view to reload afterwards. Work is split across
 * the base class's lifecycle hooks: OnStart wires link handling, OnStartWithActivation binds
 * display settings, and OnActivated computes the image list. Source and the download pipeline are
 * both derived from that image list. Sharing and text-to-speech text come from the widget itself.
 */
using ILogger = Genesis.Logging.ILogger;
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
using Genesis.Logging;
using Microsoft.Maui.Devices;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Models.Download;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Download;
using DorleVan.Shared.Services.DynamicLink;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.Sharing;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels;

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
    /// Feeds ReloadWebViewSignals; only HandleDownloadTextImages pushes into it, and consumers see
    /// it only as an observable.
    /// </summary>
    private readonly ISubject<Unit> _reloadSignalsSubject;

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
        ILogger? logger = null) : base(bindingScheduler, logger)
    {
        Widget = widget;
        Language = language;
        // Each dependency not passed in is resolved from Splat's Locator; the null-forgiving
        // operator means a missing registration leaves the field null here instead of failing.
        _downloadFileService = downloadFileService ?? Locator.Current.GetService<IDownloadFileService>()!;
        _dynamicLinkService = dynamicLinkService ?? Locator.Current.GetService<IDynamicLinkService>()!;
        _fileService = fileService ?? Locator.Current.GetService<IFileService>()!;
        _navigationService = navigationService ?? Locator.Current.GetService<INavigationService>()!;
        _sharingService = sharingService ?? Locator.Current.GetService<ISharingService>()!;
        _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>()!;
        _appSettingsRepository = appSettingsRepository ?? Locator.Current.GetService<IAppSettingsRepository>()!;
        _userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>()!;
        _reloadSignalsSubject = new Subject<Unit>();
        // Default text-to-speech source is the widget content run through PrepareForTTS, or null
        // when the content is null; the setter lets a caller replace it.
        GetTTSTextAsyncFunc = () => Task.FromResult(widget.Content?.PrepareForTTS());
        InitCommands();
        Initialize();
    }

    public Widget Widget { get; }
    public Func<Task<string?>> GetTTSTextAsyncFunc { get; set; }
    public string Language { get; }
    public IObservable<Unit> ReloadWebViewSignals => _reloadSignalsSubject.AsObservable();
    /// <summary>
    /// Every URL is reported as intercepted; the actual filtering happens in InitHandlingLinkTaps.
    /// </summary>
    public Func<(string, string), bool> ShouldInterceptUrlFunc { get; } = _ => true;
    /// <summary>
    /// Supplied by the view; WhenAnyObservable follows whichever stream is currently assigned.
    /// </summary>
    [Reactive] public IObservable<UrlInterception>? UrlInterceptions { private get; set; }

    /// <summary>
    /// Pairs of the src text exactly as it appears in the HTML and the local file path where that
    /// image is stored.
    /// </summary>
    [ObservableAsProperty] private IEnumerable<(string ImgSrc, string ImgPath)>? ImageTagAdaptions { get; }
    [ObservableAsProperty] public string? Source { get; }
    [ObservableAsProperty] public int TextZoom { get; }
    [ObservableAsProperty] public bool IsTextSelectable { get; }
    [ObservableAsProperty] public bool IsDarkModeEnabled { get; }

    public ReactiveCommand<Unit, Unit> LoadCommand { get; private set; }
    public ReactiveCommand<Unit, Unit> ShareCommand { get; private set; }

    private void InitCommands()
    {
        LoadCommand = ReactiveCommand.Create(() => { });
        ShareCommand = ReactiveCommand.CreateFromObservable(Share);
    }

    /// <summary>
    /// Defer postpones the sharing call until the command runs; an error is shown in a dialog
    /// before CatchAndLogException handles it.
    /// </summary>
    private IObservable<Unit> Share() => Observable.Defer(() => _sharingService.ShareTextWidget(Widget, Language)).DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Translations.error_default, e)).CatchAndLogException();

    protected override void OnStart(CompositeDisposable disposables)
    {
        InitHandlingLinkTaps(disposables);
    }

    /// <summary>
    /// Only intercepted, valid URLs that are not dynamic page links are opened in the internal
    /// browser; all others are dropped by this subscription.
    /// </summary>
    private void InitHandlingLinkTaps(CompositeDisposable disposables) =>
        this.WhenAnyObservable(x => x.UrlInterceptions)
            .Where(x => x.IsIntercepted && HttpUtility.IsUrlValid(x.Url) && !_dynamicLinkService.IsDynamicPageLink(x.Url))
            .SubscribeSafe(x => _navigationService.NavigateToInternalBrowser(x.Url))
            .DisposeWith(disposables);

    protected override void OnStartWithActivation(CompositeDisposable disposables)
    {
        InitTextZoomProperty(disposables);
        InitIsTextSelectableProperty(disposables);
        InitIsDarkModeEnabledProperty(disposables);
    }

    private void InitTextZoomProperty(CompositeDisposable disposables) =>
        _userSettingsRepository.GetWebTextZoom()
            .ToPropertyEx(this, x => x.TextZoom)
            .DisposeWith(disposables);

    private void InitIsTextSelectableProperty(CompositeDisposable disposables) =>
        _appSettingsRepository.WhenAnyValue(x => x.BrandingSettings.IsReaderSelectableTextModeEnabled)
            .ToPropertyEx(this, x => x.IsTextSelectable)
            .DisposeWith(disposables);

    private void InitIsDarkModeEnabledProperty(CompositeDisposable disposables) =>
        _userSettingsRepository.IsDarkModeEnabled()
            .ToPropertyEx(this, x => x.IsDarkModeEnabled)
            .DisposeWith(disposables);

    /// <summary>
    /// The image list is set up first because Source and the download pipeline both read
    /// ImageTagAdaptions, and InitSourceProperty dereferences it without a null check.
    /// </summary>
    protected override void OnActivated(CompositeDisposable disposables)
    {
        InitImageTagAdaptionsProperty(disposables);
        InitSourceProperty(disposables);
        HandleDownloadTextImages(disposables);
    }

    private void InitImageTagAdaptionsProperty(CompositeDisposable disposables) =>
        Observable.Return(GetImageTagAdaptions(Widget.Content ?? string.Empty))
            .ToPropertyEx(this, x => x.ImageTagAdaptions)
            .DisposeWith(disposables);

    /// <summary>
    /// Group 1 is the src value and group 2 the data-text-image value. Group 2 is combined with the
    /// edition id to build the local path.
    /// </summary>
    private IEnumerable<(string ImgSrc, string ImgPath)> GetImageTagAdaptions(string html) =>
        GetImageTagMatches(html)
            .Select(x => (x.Groups[1].Value, FilePaths.GetPathToTextWidgetImage(Widget.EditionId, x.Groups[2].Value)));

    private static IEnumerable<Match> GetImageTagMatches(string html)
    {
        // Example: <img src="a.jpg" data-text-image="a1.jpg"> yields groups "a.jpg" and "a1.jpg".
        // The quote class also accepts a pipe character. Without Singleline, the pattern only
        // matches when src precedes data-text-image on the same line.
        var m = Regex.Matches(html, "<img.*?src=[\"|'](.*?)[\"|'].*?data-text-image=[\"|'](.*?)[\"|']");

        // Results are yielded lazily, so each enumeration of the adaptions reruns the selection
        // over these matches.
        foreach (Match match in m)
            yield return match;
    }

    private void InitSourceProperty(CompositeDisposable disposables) =>
        this.WhenAnyValue(x => x.ImageTagAdaptions)
            .Select(x => x!.Aggregate(GetTemplatedHtmlSource(), (c, n) => c.Replace(n.ImgSrc, TryGetBase64ImgTag(n.ImgSrc, n.ImgPath))))
            .ObserveOn(_bindingScheduler)
            .ToPropertyEx(this, x => x.Source)
            .DisposeWith(disposables);

    /// <summary>
    /// When the local file cannot be read, for example because it was never downloaded, the
    /// original src is kept so the web view can still load it remotely.
    /// </summary>
    private string TryGetBase64ImgTag(string imgSrc, string imgPath)
    {
        try
        {
            return "data:image/*;base64," + _fileService.GetFileAsBase64String(imgPath);
        }
        catch (Exception e)
        {
            _logger.Warn(e, "Couldn't convert image to base64 string at path: " + imgPath);

            return imgSrc;
        }
    }

    private string GetTemplatedHtmlSource()
    {
        // The %CONTENT% placeholder receives the widget HTML; a null content removes the
        // placeholder.
        var src = _appSettingsRepository.BrandingSettings.HtmlCssTemplate.Replace("%CONTENT%", Widget.Content);

        if (!_appSettingsRepository.BuildSettings.IsCustomFontEnabled)
            return src;

        // iOS uses a path relative to the app bundle; every other platform uses the Android
        // resource URL.
        var fontPath = DeviceInfo.Platform == DevicePlatform.iOS ? "Fonts/custom.ttf" : "file:///android_res/font/custom.ttf";

        // The font rule is inserted before every </style> in the template, so it has no effect if
        // the template has no style block.
        return src.Replace("</style>",
            "@font-face { font-family: custom; src: url('" + fontPath + "') } " + "html, body { font-family: custom, Arial, Helvetica, sans-serif;}" +
            "</style>");
    }

    /// <summary>
    /// Takes the first non-null image list and iterates its pairs. Pairs whose local file already
    /// exists are skipped, and the rest are downloaded with errors logged. The trailing operators
    /// reduce the stream to a flag and emit a reload signal when that flag is true.
    /// </summary>
    private void HandleDownloadTextImages(CompositeDisposable disposables) =>
        this.WhenAnyValue(x => x.ImageTagAdaptions)
            .WhereNotNull()
            .FirstAsync()
            .Iterate()
            .Where(async x => !await IsExistingFileAsync(x))
            .SelectMany(DownloadTextImage)
            .CatchAndLogException()
            .ToWasExecutedAtLeastOnce()
            .DoWhereIsTrue()
            .SubscribeSafe(() => _reloadSignalsSubject.OnNext(Unit.Default))
            .DisposeWith(disposables);

    /// <summary>
    /// A failed existence check counts as missing, so the image is downloaded again rather than
    /// skipped.
    /// </summary>
    private async Task<bool> IsExistingFileAsync((string ImgSrc, string ImgPath) x)
    {
        try
        {
            return await _fileService.IsExistingFileAsync(x.ImgPath);
        }
        catch (Exception e)
        {
            _logger.Warn(e, "Downloading text widget image failed:");

            return false;
        }
    }

    private IObservable<IDownloadableFile> DownloadTextImage((string ImgSrc, string ImgPath) t)
    {
        // The remote src is the download source and the local path is its target, tagged with the
        // edition and the TextWidgetImage type.
        var downloadableFile = DownloadableFile.Create(Widget.EditionId, typeof(TextWidgetImage), t.ImgSrc, t.ImgPath);

        return _downloadFileService.DownloadFile(downloadableFile, true, null);
    }

    /// <summary>
    /// The begin events carry the whole widget, while the end open event only needs the widget
    /// type.
    /// </summary>
    public AnalyticsEvent GetBeginTimedOpenViewAnalyticsEvent() => AnalyticsEvents.BeginTimedReaderOpenWidget(Widget);
    public AnalyticsEvent GetEndTimedOpenViewAnalyticsEvent() => AnalyticsEvents.EndTimedReaderOpenWidget(Widget.Type);
    public AnalyticsEvent GetBeginTimedTextToSpeechPlayAnalyticsEvent() => AnalyticsEvents.BeginTimedTTSTextWidgetPlay(Widget);
    public AnalyticsEvent GetEndTimedTextToSpeechPlayAnalyticsEvent() => AnalyticsEvents.EndTimedTTSTextWidgetPlay();
    public AnalyticsEvent GetTTSFinishedAnalyticsEvent() => AnalyticsEvents.TTSTextWidgetFinished(Widget);
}
