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
    /// Gets the scheme and host of a requested URL, either of which may be null, and returns
    /// whether the app handles it instead of the web view.
    /// </summary>
    public Func<(string Url, string InterceptionUrl), bool> ShouldInterceptUrlFunc { get; }
}
