/*
 * Backs an image widget that can show a one-time tap help hint and record the reader's current
 * page. Services come from the constructor or, when null, from the Splat locator. Each activation
 * schedules a check one second later on the binding scheduler. The check reads a user setting and
 * raises HelpForImageTapInteraction unless VoiceOver is running, then stores that the hint was
 * shown. ApplyCurrentEditionPageIndex saves the widget's page as the edition's current page after
 * a short delay.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Accessibility;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Download;
using DorleVan.Contracts.Services.Encryption;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Editions.Widgets;
using ReactiveUI;
using Splat;

namespace DorleVan.ViewModels
{
    public sealed class ImageViewModel : EncryptedWidgetViewModel, IImageViewModel
    {
        readonly Widget widget;
        readonly IAccessibilityService accessibilityService;
        readonly IEditionsRepository editionsRepository;
        readonly IUserSettingsRepository userSettingsRepository;
        readonly IScheduler bindingScheduler;

        public ImageViewModel(
            Widget widget,
            IAnalyticsService analyticsService = null,
            IDownloadFileService downloadFileService = null,
            IEncryptionService encryptionService = null,
            IFileService fileService = null,
            IEditionsRepository editionsRepository = null,
            IUserSettingsRepository userSettingsRepository = null,
            IAnalyticsEventTimer analyticsEventTimer = null,
            IScheduler mainScheduler = null,
            IScheduler bindingScheduler = null
        ) : base(widget, analyticsService, downloadFileService, encryptionService, fileService, analyticsEventTimer, bindingScheduler)
        {
            this.widget = widget;
            // Unlike the other services, this one has no constructor parameter and always comes
            // from the locator.
            accessibilityService = Locator.Current.GetService<IAccessibilityService>();
            this.editionsRepository = editionsRepository ?? Locator.Current.GetService<IEditionsRepository>();
            this.userSettingsRepository = userSettingsRepository ?? Locator.Current.GetService<IUserSettingsRepository>();
            this.bindingScheduler = bindingScheduler ?? Locator.Current.GetService<ISchedulerService>().BindingScheduler;
            // The main scheduler is used only to build the interaction, so its handlers run on
            // that scheduler.
            if (mainScheduler == null) mainScheduler = Locator.Current.GetService<ISchedulerService>().MainScheduler;
            HelpForImageTapInteraction = new Interaction<Unit, Unit>(mainScheduler);

            Initialize();
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            base.OnActivated(disposables);
            // Each activation schedules a new check; once the setting is cleared, later checks
            // find nothing to show.
            bindingScheduler.ScheduleAsync(TimeSpan.FromSeconds(1), (_, __) => InitHelpForImageTapInteractionAsync());
        }

        async Task InitHelpForImageTapInteractionAsync()
        {
            var shouldShowHelp = await userSettingsRepository.ShouldShowHelpForReaderTapImage();

            // Both conditions must hold, so a VoiceOver user never sees the hint and the setting
            // stays true for a later activation without VoiceOver.
            if (shouldShowHelp && !accessibilityService.IsVoiceOverRunning)
            {
                await HelpForImageTapInteraction.Handle(Unit.Default);
                // The flag is cleared only after Handle completes, so if the interaction throws,
                // the hint is offered again on the next activation.
                await userSettingsRepository.SetShouldShowHelpForReaderTapImage(false);
            }
        }

        public string RemoteImageUrl
        {
            get
            {
                // The comparison is exact and case-sensitive; every other widget type gets null,
                // even if it has an ImageUri.
                if (widget.Type != "remote_image")
                {
                    return null;
                }

                return widget.ImageUri;
            }
        }

        public Interaction<Unit, Unit> HelpForImageTapInteraction { get; }

        public void ApplyCurrentEditionPageIndex()
        {
            // After 250 ms the widget's EditionId and PageId are written through the repository;
            // each call schedules its own write.
            bindingScheduler.Schedule(TimeSpan.FromMilliseconds(250), () => editionsRepository.SetCurrentPageIndexOfEdition(widget.EditionId, widget.PageId));
        }
    }
}
