/*
 * Defines the contract for one content item shown in a web view. It carries the item, its
 * rendering settings and an interception predicate, and it takes a stream of intercepted URLs from
 * outside.
 */
using Microsoft.Maui.Controls;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Contents;
using ReactiveUI;
using Splat;
using System;
using System.Reactive;

namespace DorleVan.Shared.ViewModels;

public interface IContentItemViewModel : IReactiveObject, IEnableLogger, IDisposable, IActivatableViewModel
{
    public ContentItem ContentItem { get; }

    public WebViewSource WebViewSource { get; }

    public int TextZoom { get; }

    public bool IsTextSelectable { get; }

    public bool IsDarkModeEnabled { get; }

    public Func<(string Url, string FrameName), bool> ShouldInterceptUrlFunc { get; }

    /// <summary>
    /// Set-only, so the owner pushes the interception stream in rather than reading one out.
    /// </summary>
    public IObservable<UrlInterception> UrlInterceptions { set; }

    /// <summary>
    /// Each execution yields an IDisposable, which the caller is responsible for disposing.
    /// </summary>
    public ReactiveCommand<Unit, IDisposable> NavigateToContentsCarouselViewCommand { get; }

    public ReactiveCommand<Unit, Unit> ShareCommand { get; }
}
