/*
 * Defines the contract for a kiosk file's detail screen. Separate flags cover authorization
 * progress, download progress and the unauthorized state, and one command starts the download.
 */
using DorleVan.Shared.Models.KioskFiles;
using ReactiveUI;
using Splat;
using System;
using System.Reactive;

namespace DorleVan.Shared.ViewModels;

public interface IKioskFileDetailViewModel : IReactiveObject, IEnableLogger, IDisposable, IActivatableViewModel
{
    public KioskFile KioskFile { get; }

    public bool ShowsAuthorizationProgressIndicator { get; }

    public bool ShowsDownloadProgressIndicator { get; }

    public bool ShowsDownloadUnauthorizedText { get; }

    public ReactiveCommand<Unit, Unit> DownloadKioskFileCommand { get; }
}
