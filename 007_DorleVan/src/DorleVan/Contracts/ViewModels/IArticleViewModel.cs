/*
 * Presents one article as web text with preview and selectable-text flags. URL interceptions are
 * fed in through a write-only observable, and ShouldHandleUrl judges each URL.
 */
using System;

using DorleVan.Models;
using DorleVan.Models.Articles;

using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IArticleViewModel : IReactiveObject, IActivatableViewModel, IWebTextViewModel, IDisposable
    {
        bool ShouldHandleUrl(string url);


        bool IsPreview { get; }

        bool IsTextSelectable { get; }


        Article Article { get; }


        IObservable<UrlInterception> UrlInterceptions { set; }
    }
}
