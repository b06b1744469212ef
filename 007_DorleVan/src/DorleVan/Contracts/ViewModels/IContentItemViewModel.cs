/*
 * View model contract for one content item, exposing the item, auth token, zoom, selection and
 * dark mode settings, a URL predicate and carousel and share commands.
 */
using System;
using System.Reactive;

using DorleVan.Models;
using DorleVan.Models.Contents;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IContentItemViewModel : IReactiveObject, IActivatableViewModel, IDisposable
    {
        ContentItem ContentItem { get; }
        string UserAuthToken { get; }
        int TextZoom { get; }
        bool IsTextSelectable { get; }
        bool IsDarkModeEnabled { get; }

        Func<(string StoreToken, string Url), bool> ShouldInterceptUrlFunc { get; }
        /// <summary>
        /// Set-only, so the stream of interceptions is pushed in from outside.
        /// </summary>
        IObservable<UrlInterception> UrlInterceptions { set; }

        ReactiveCommand<Unit, IDisposable> NavigateToContentsCarouselViewCommand { get; }
        ReactiveCommand<Unit, Unit> ShareCommand { get; }
    }
}
