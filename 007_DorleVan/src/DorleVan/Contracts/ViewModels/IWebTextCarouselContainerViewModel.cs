/*
 * Contract that wraps a web text carousel and adds text-to-speech and text zoom.
 * SpeakCurrentTextAsync and CancelSpeaking control speech, IsSpeaking reports it as a stream, and
 * both zoom commands return an int.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using DorleVan.Contracts.ViewModels;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IWebTextCarouselContainerViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        Task SpeakCurrentTextAsync();
        void CancelSpeaking();

        IWebTextCarouselViewModel CarouselViewModel { get; }

        bool IsTTSEnabled { get; }

        IObservable<bool> IsSpeaking { get; }

        ReactiveCommand<Unit, int> DecreaseTextZoomCommand { get; }
        ReactiveCommand<Unit, int> IncreaseTextZoomCommand { get; }
    }
}
