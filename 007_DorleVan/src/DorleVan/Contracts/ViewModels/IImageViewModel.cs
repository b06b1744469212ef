/*
 * Image widget contract that joins the encrypted and downloadable widget contracts and adds a help
 * interaction for image taps.
 */
using System.Reactive;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IImageViewModel : IEncryptedWidgetViewModel, IDownloadableWidgetViewModel
    {
        void ApplyCurrentEditionPageIndex();

        Interaction<Unit, Unit> HelpForImageTapInteraction { get; }
    }
}
