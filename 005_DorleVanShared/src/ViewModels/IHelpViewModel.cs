/*
 * Defines the contract for the help screen. It exposes a loading flag, a gestures layout toggle,
 * nullable user ID and version texts, and commands for the overlay, user deletion, the feedback
 * mail and client info.
 */
using ReactiveUI;
using Splat;
using System;
using System.Reactive;

namespace DorleVan.Shared.ViewModels;

public interface IHelpViewModel : IReactiveObject, IEnableLogger, IDisposable, IActivatableViewModel
{
    public bool ShowsProgressIndicator { get; }

    public bool ShowsAppGesturesLayout { get; }

    /// <summary>
    /// Nullable, so the view must handle a missing ID.
    /// </summary>
    public string? PublicUserId { get; }

    public string? AppVersionText { get; }

    public ReactiveCommand<Unit, Unit> NavigateToHelpOverlayCarouselCommand { get; }

    public ReactiveCommand<Unit, Unit> DeleteUserCommand { get; }

    public ReactiveCommand<Unit, Unit> SendFeedbackMailCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowClientInfoCommand { get; }
}
