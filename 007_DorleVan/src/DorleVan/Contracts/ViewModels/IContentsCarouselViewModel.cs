/*
 * Carousel view model contract holding content item view models with a current position and item,
 * flags for which buttons and features show, commands for navigation, zoom and dark mode, and
 * methods that track audio and tap analytics events.
 */
using System;
using System.Collections.Generic;
using System.Reactive;

using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IContentsCarouselViewModel : IReactiveObject, IActivatableViewModel, IDisposable
    {
        // <analytics>
        void TrackBeginTimedPlayAudioAnalyticsEvent();
        /// <summary>
        /// Ends the timed audio event begun by TrackBeginTimedPlayAudioAnalyticsEvent.
        /// </summary>
        void TrackEndTimedPlayAudioAnalyticsEvent();
        void TrackTapActionsAnalyticsEvent();
        // </analytics>

        bool ShowsProgressIndicator { get; }
        bool ShowsFeedButton { get; }
        bool ShowsBackButton { get; }
        bool ShowsReaderButton { get; }
        bool IsSharingEnabled { get; }
        bool HasAudio { get; }
        bool HasSummary { get; }
        bool IsDarkModeEnabled { get; }

        /// <summary>
        /// Settable position within ViewModels.
        /// </summary>
        int CarouselPosition { get; set; }
        IList<IContentItemViewModel> ViewModels { get; }
        IContentItemViewModel CurrentViewModel { get; }

        ReactiveCommand<Unit, IDisposable> NavigateToContentSummaryViewCommand { get; }
        ReactiveCommand<Unit, Unit> NavigateBackToContentFeedViewCommand { get; }
        ReactiveCommand<Unit, Unit> NavigateToReaderCommand { get; }
        ReactiveCommand<Unit, int> IncreaseTextZoomCommand { get; }
        ReactiveCommand<Unit, int> DecreaseTextZoomCommand { get; }
        ReactiveCommand<bool, Unit> SetDarkModeEnabledCommand { get; }
    }
}
