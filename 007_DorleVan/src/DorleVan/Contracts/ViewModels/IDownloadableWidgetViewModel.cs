/*
 * Exposes a widget's file path and a flag for showing a progress indicator.
 */
using System;

using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IDownloadableWidgetViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        string WidgetFilePath { get; }


        bool ShowProgressIndicator { get; }
    }
}
