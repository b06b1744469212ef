/*
 * Turns a downloaded widget's file into a decrypting stream. After the base class produces
 * WidgetFilePath, each non-null path is joined to the file service's system folder and handed to
 * the encryption service. The resulting stream is exposed as DecryptedWidgetStream.
 */
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.Download;
using DorleVan.Contracts.Services.Encryption;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.Scheduler;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Editions.Widgets;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System;
using System.IO;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace DorleVan.ViewModels
{
	public abstract class EncryptedWidgetViewModel : DownloadableWidgetViewModel, IEncryptedWidgetViewModel
	{
		readonly IEncryptionService _encryptionService;
		readonly IFileService _fileService;
		readonly IScheduler _bindingScheduler;

		protected EncryptedWidgetViewModel(
			Widget widget,
			IAnalyticsService? analyticsService = null,
			IDownloadFileService? downloadFileService = null,
			IEncryptionService? encryptionService = null,
			IFileService? fileService = null,
			IAnalyticsEventTimer? analyticsEventTimer = null,
			IScheduler? bindingScheduler = null) : base(
				widget,
				analyticsService,
				downloadFileService,
				fileService,
				analyticsEventTimer,
				bindingScheduler)
		{
			// These are resolved here again with the same locator fallbacks, because the base
			// class keeps its own copies private.
			_encryptionService = encryptionService ?? Splat.Locator.Current.GetService<IEncryptionService>();
			_fileService = fileService ?? Splat.Locator.Current.GetService<IFileService>();
			_bindingScheduler = bindingScheduler ?? Splat.Locator.Current.GetService<ISchedulerService>().BindingScheduler;
		}

		protected override void OnStart(CompositeDisposable disposables)
		{
			base.OnStart(disposables);

			this
				.WhenAnyValue(x => x.WidgetFilePath)
				.WhereNotNull()
				.Select(x => GetDecryptedWidgetStream(x))
				.RetryAfterDelay<Stream, IOException>(TimeSpan.FromMilliseconds(100), 1, scheduler: _bindingScheduler)
				.CatchAndLogException()
				.ToPropertyEx(this, x => x.DecryptedWidgetStream)
				.DisposeWith(disposables);
		}

		[ObservableAsProperty]
		public Stream? DecryptedWidgetStream { get; }

		Stream GetDecryptedWidgetStream(string x)
		{
			// Paths are joined with a forward slash. For example, SystemFolderPath "/data" and
			// path "w/1.enc" give "/data/w/1.enc".
			return _encryptionService.GetDecryptingStream(_fileService.SystemFolderPath + "/" + x);
		}
	}
}
