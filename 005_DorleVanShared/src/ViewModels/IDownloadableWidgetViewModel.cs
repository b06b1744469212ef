/*
 * Defines the base contract for widgets backed by a downloaded file: a nullable file path and a
 * progress flag.
 */
using Genesis.Logging;
using ReactiveUI;
using Splat;
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace DorleVan.Shared.ViewModels;

public interface IDownloadableWidgetViewModel : IReactiveObject, IEnableLogger, IDisposable, IActivatableViewModel
{
    public string? WidgetFilePath { get; }

    public bool ShowProgressIndicator { get; }
}
