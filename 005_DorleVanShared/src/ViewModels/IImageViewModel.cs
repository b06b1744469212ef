/*
 * Extends the encrypted widget contract with a remote image URL, a page-index step and a help
 * interaction for image taps.
 */
using Genesis.Logging;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;

namespace DorleVan.Shared.ViewModels;

public interface IImageViewModel : IEncryptedWidgetViewModel
{
    public void ApplyCurrentEditionPageIndex();

    public string? RemoteImageUrl { get; }

    public Interaction<Unit, Unit> HelpForImageTapInteraction { get; }
}
