using ReactiveUI;
using Splat;
using System;

namespace DorleVan.Shared.ViewModels;

/// <summary>
/// Contract for the chatbot tab, which shows web content inside a main tab.
/// </summary>
public interface IChatbotTabViewModel : IReactiveObject, IEnableLogger, IMainTabViewModel
{
    public bool ShowsProgressIndicator { get; }

    public Microsoft.Maui.Controls.WebViewSource WebViewSource { get; }

    /// <summary>
    /// Gets a requested URL and the referring page's URL, and returns whether the app handles
    /// it instead of the web view.
    /// </summary>
    public Func<(string Url, string InterceptionUrl), bool> ShouldInterceptUrlFunc { get; }
}
