/*
 * Kiosk file detail view model contract exposing the file, progress flags for authorization and
 * download, an unauthorized-download text flag and a download command.
 */
using System;
using System.Reactive;

using DorleVan.Models.KioskFiles;

using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IKioskFileDetailViewModel : IReactiveObject, IActivatableViewModel, IDisposable
    {
        KioskFile KioskFile { get; }
        bool ShowsAuthorizationProgressIndicator { get; }
        bool ShowsDownloadProgressIndicator { get; }
        bool ShowsDownloadUnauthorizedText { get; }

        ReactiveCommand<Unit, Unit> DownloadKioskFileCommand { get; }
    }
}
