/*
 * Backs the help screen with an app version text and three commands: the help overlay carousel, a
 * feedback mail and client info.
 */
using System;
using System.Reactive;

using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IHelpViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        string AppVersionText { get; }


        ReactiveCommand<Unit, Unit> NavigateToHelpOverlayCarouselCommand { get; }

        ReactiveCommand<Unit, Unit> SendFeedbackMailCommand { get; }

        ReactiveCommand<Unit, Unit> ShowClientInfoCommand { get; }
    }
}
