/*
 * Defines the contract for a swipeable carousel of content item view models. The view reads and
 * writes CarouselPosition, reads CurrentViewModel and a group of visibility flags, and runs
 * commands for navigation, text zoom and dark mode.
 */
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Reactive;

namespace DorleVan.Shared.ViewModels;

public interface IContentsCarouselViewModel : IReactiveObject, IEnableLogger, IDisposable, IActivatableViewModel
{
    /// <summary>
    /// The Begin and End methods are named as a pair around one timed audio event, so callers
    /// should invoke them in that order.
    /// </summary>
    public void TrackBeginTimedPlayAudioAnalyticsEvent();

    public void TrackEndTimedPlayAudioAnalyticsEvent();

    public void TrackTapActionsAnalyticsEvent();

    public bool ShowsProgressIndicator { get; }

    public bool ShowsFeedButton { get; }

    public bool ShowsBackButton { get; }

    public bool ShowsReaderButton { get; }

    public bool IsSharingEnabled { get; }

    public bool HasAudio { get; }

    public bool HasSummary { get; }

    public bool IsDarkModeEnabled { get; }

    /// <summary>
    /// Read-write, so both the view and the view model can move the carousel.
    /// </summary>
    public int CarouselPosition { get; set; }

    public IList<IContentItemViewModel> ViewModels { get; }

    public IContentItemViewModel? CurrentViewModel { get; }

    public ReactiveCommand<Unit, IDisposable> NavigateToContentSummaryViewCommand { get; }

    public ReactiveCommand<Unit, Unit> NavigateBackToContentFeedViewCommand { get; }

    public ReactiveCommand<Unit, Unit> NavigateToReaderCommand { get; }

    /// <summary>
    /// Both zoom commands return an int from each execution, not Unit, which the view can apply.
    /// </summary>
    public ReactiveCommand<Unit, int> IncreaseTextZoomCommand { get; }

    public ReactiveCommand<Unit, int> DecreaseTextZoomCommand { get; }

    public ReactiveCommand<bool, Unit> SetDarkModeEnabledCommand { get; }
}
