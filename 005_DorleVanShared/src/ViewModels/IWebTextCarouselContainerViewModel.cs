/*
 * Wraps a carousel view model with reader actions. Text-to-speech is started asynchronously,
 * cancelled separately and reported through the IsSpeaking stream. The zoom commands each return
 * an int. Sharing and dark mode have their own commands, and the dark mode command takes the new
 * bool value.
 */
using ReactiveUI;
using System;
using System.Reactive;
using System.Threading.Tasks;

namespace DorleVan.Shared.ViewModels
{
    public interface IWebTextCarouselContainerViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        Task SpeakCurrentTextAsync();
        void CancelSpeaking();

        IWebTextCarouselViewModel CarouselViewModel { get; }

        bool IsTTSEnabled { get; }
        bool IsShareEnabled { get; }
        bool IsDarkModeEnabled { get; }

        IObservable<bool> IsSpeaking { get; }

        ReactiveCommand<Unit, int> DecreaseTextZoomCommand { get; }
        ReactiveCommand<Unit, int> IncreaseTextZoomCommand { get; }
        ReactiveCommand<Unit, Unit> ShareCurrentTextCommand { get; }

        ReactiveCommand<bool, Unit> SetDarkModeEnabledCommand { get; }
    }
}
