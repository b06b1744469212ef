/*
 * Adds a decrypted read stream to a downloadable widget. Whenever the base class publishes a
 * non-null file path, the encryption service opens a decrypting stream on it, which is exposed as
 * DecryptedWidgetStream. An IOException gets one retry after a short delay, and errors that remain
 * go through CatchAndLogException before reaching the property.
 */
using Splat;

namespace DorleVan.Shared.ViewModels
{
    using DorleVan.Shared.Services.Analytics;
    using DorleVan.Shared.Services.Encryption;
    using DorleVan.Shared.Services.File;
    using DorleVan.Shared.ViewModels;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;
    using System;
    using System.IO;
    using System.Reactive.Linq;
    using System.Reactive.Disposables;

    using Services.Download;

    using Models.Editions.Widgets;

    public abstract class EncryptedWidgetViewModel : DownloadableWidgetViewModel, IEncryptedWidgetViewModel
    {
        #region Fields

        private readonly IEncryptionService _encryptionService;
        private readonly IFileService _fileService;

        #endregion


        #region Initialization

        protected EncryptedWidgetViewModel(
            Widget widget,
            IAnalyticsService analyticsService = null,
            IDownloadFileService downloadFileService = null,
            IEncryptionService encryptionService = null,
            IFileService fileService = null,
            IAnalyticsEventTimer analyticsEventTimer = null,
            System.Reactive.Concurrency.IScheduler bindingScheduler = null)
        : base(widget, analyticsService, downloadFileService, fileService, analyticsEventTimer, bindingScheduler)
        {
            _encryptionService = encryptionService
                ?? Splat.Locator.Current.GetService<IEncryptionService>();

            // The file service is resolved again here, separately from the base class's private
            // copy.
            _fileService = fileService ?? Splat.Locator.Current.GetService<IFileService>();
        }


        protected override void OnStart(
            CompositeDisposable disposables)
        {
            // The base must start first so that WidgetFilePath is bound and the load has begun;
            // WhenAnyValue also emits the current value, so a path set before this subscription is
            // still picked up.
            base.OnStart(disposables);

            this
                .WhenAnyValue(x => x.WidgetFilePath)
                .WhereNotNull()
                .Select(x => _encryptionService.GetDecryptingStream(x))
                .RetryAfterDelay<Stream, IOException>(
                    TimeSpan.FromMilliseconds(100),
                    retryCount: 1,
                    scheduler: _bindingScheduler)
                .CatchAndLogException()
                .ToPropertyEx(this, x => x.DecryptedWidgetStream)
                .DisposeWith(disposables);
        }

        #endregion


        #region Properties

        [ObservableAsProperty]
        public Stream DecryptedWidgetStream { get; }

        #endregion
    }
}
