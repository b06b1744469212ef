/*
 * Presents one image widget of an edition. On top of its encrypted-widget base it adds a one-time
 * help prompt for tapping images and a way to record the widget's page as the edition's current
 * page. The prompt goes through an Interaction that the view must handle, and it is shown only
 * while the user setting allows it and VoiceOver is off.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Accessibility;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Download;
using DorleVan.Shared.Services.Encryption;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.Scheduler;
using Splat;

namespace DorleVan.Shared.ViewModels;

public sealed class ImageViewModel : EncryptedWidgetViewModel, IImageViewModel
{
    #region Fields

    private readonly Widget _widget;
    private readonly IAccessibilityService _accessibilityService;
    private readonly IEditionsRepository _editionsRepository;
    private readonly IUserSettingsRepository _userSettingsRepository;

    #endregion

    #region Constructors

    public ImageViewModel(
        Widget widget,
        IAnalyticsService? analyticsService = null,
        IDownloadFileService? downloadFileService = null,
        IEncryptionService? encryptionService = null,
        IFileService? fileService = null,
        IEditionsRepository? editionsRepository = null,
        IUserSettingsRepository? userSettingsRepository = null,
        IAnalyticsEventTimer? analyticsEventTimer = null,
        IScheduler? mainScheduler = null,
        IScheduler? bindingScheduler = null)
        : base(widget, analyticsService, downloadFileService, encryptionService, fileService, analyticsEventTimer, bindingScheduler)
    {
        _widget = widget;
        // Always taken from the locator; unlike the other services, it cannot be passed in.
        _accessibilityService = Locator.Current.GetService<IAccessibilityService>();
        _editionsRepository = editionsRepository ?? Locator.Current.GetService<IEditionsRepository>();
        _userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>();

        mainScheduler ??= Locator.Current.GetService<ISchedulerService>().MainScheduler;
        // Created with the main scheduler, so handlers registered by the view are invoked there.
        HelpForImageTapInteraction = new Interaction<Unit, Unit>(mainScheduler);

        Initialize();
    }

    #endregion
    
    #region Commands

    #endregion

    #region Methods

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // Runs the help check one second after activation, on the binding scheduler.
        _bindingScheduler.ScheduleAsync(TimeSpan.FromSeconds(1), (_, _) => InitHelpForImageTapInteractionAsync());
    }

    private async Task InitHelpForImageTapInteractionAsync()
    {
        // The setting is cleared only after the view finishes handling the interaction, so the
        // help appears once. While VoiceOver runs nothing changes, so the prompt may still appear
        // on a later activation.
        if (await _userSettingsRepository.ShouldShowHelpForReaderTapImage() &&
            !_accessibilityService.IsVoiceOverRunning)
        {
            // The Interaction needs to be handled by the UI (IActivatableView)
            await HelpForImageTapInteraction.Handle(Unit.Default);
            await _userSettingsRepository.SetShouldShowHelpForReaderTapImage(false);
        }
    }

    public void ApplyCurrentEditionPageIndex()
    {
        // After a 250 ms delay, stores this widget's page as the edition's current page index.
        _bindingScheduler.Schedule(TimeSpan.FromMilliseconds(250), () =>
            _editionsRepository.SetCurrentPageIndexOfEdition(_widget.EditionId, _widget.PageId));
    }

    #endregion

    #region Properties and indexers

    /// <summary>
    /// Only remote_image widgets expose their ImageUri here; any other type gives null.
    /// </summary>
    public string? RemoteImageUrl => _widget.Type != "remote_image" ? null : _widget.ImageUri;

    public Interaction<Unit, Unit> HelpForImageTapInteraction { get; }

    #endregion
}
