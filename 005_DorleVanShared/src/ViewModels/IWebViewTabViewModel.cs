/*
 * Main tab that shows a web page at Url. The view reports failed loads and intercepted URLs back
 * through the two Handle methods. A predicate over a string pair decides interception, and errors
 * surface as a flag and message. ReloadCommand retries.
 */
using DorleVan.Shared.Models;
using ReactiveUI;
using System;
using System.Reactive;

namespace DorleVan.Shared.ViewModels
{
    public interface IWebViewTabViewModel : IMainTabViewModel
    {
        void HandlePageLoadFailed();
        void HandleUrlInterception(UrlInterception urlInterception);

        string Url { get; }
        string LinkOpenMode { get; }
        bool ShowsErrorMessage { get; }
        string ErrorMessage { get; }
        Func<(string, string), bool> ShouldInterceptUrlFunc { get; }

        ReactiveCommand<Unit, Unit> ReloadCommand { get; }
    }
}
