/*
 * Web view tab contract exposing a URL, an error message and its visibility, a URL interception
 * predicate, a reload command and handlers for page load failure and intercepted URLs.
 */
using System;
using System.Reactive;

using DorleVan.Models;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IWebViewTabViewModel : IReactiveObject, IMainTabViewModel
    {
        string Url { get; }
        bool ShowsErrorMessage { get; }
        string ErrorMessage { get; }
        Func<(string StoreToken, string Url), bool> ShouldInterceptUrlFunc { get; }
        ReactiveCommand<Unit, Unit> ReloadCommand { get; }
        void HandlePageLoadFailed();
        void HandleUrlInterception(UrlInterception urlInterception);
    }
}
