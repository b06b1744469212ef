/*
 * Content feed view model contract supplying a feed URL, auth token, text zoom, selection, dark
 * mode and sharing settings, plus commands to navigate back, change zoom and set dark mode.
 */
using System;
using System.Reactive;

using DorleVan.Models;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IContentFeedViewModel : IReactiveObject, IActivatableViewModel, IDisposable
    {
        string Title { get; }
        string ContentFeedUrl { get; }
        string UserAuthToken { get; }
        int TextZoom { get; }
        bool IsTextSelectable { get; }
        bool IsDarkModeEnabled { get; }
        bool IsSharingEnabled { get; }
        bool ShowsBackButton { get; }
        /// <summary>
        /// Predicate over a store-token and URL tuple; HandleUrlInterception is a separate entry
        /// point that receives a UrlInterception.
        /// </summary>
        Func<(string StoreToken, string Url), bool> ShouldInterceptFunc { get; }

        ReactiveCommand<Unit, Unit> NavigateBackToKioskCommand { get; }
        ReactiveCommand<Unit, int> IncreaseTextZoomCommand { get; }
        ReactiveCommand<Unit, int> DecreaseTextZoomCommand { get; }
        ReactiveCommand<bool, Unit> SetDarkModeEnabledCommand { get; }
        void HandleUrlInterception(UrlInterception urlInterception);
    }
}
