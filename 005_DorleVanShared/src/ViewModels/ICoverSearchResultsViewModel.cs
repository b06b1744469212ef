/*
 * Defines the contract for a search-results screen: a loading flag, plus a set-only property
 * through which tapped results arrive as a stream.
 */
using Genesis.Logging;
using DorleVan.Shared.Models.Search;
using ReactiveUI;
using Splat;
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace DorleVan.Shared.ViewModels;

public interface ICoverSearchResultsViewModel : IReactiveObject, IEnableLogger, IActivatableViewModel, IDisposable
{
    public bool ShowProgressIndicator { get; }

    public IObservable<SearchResult> ClickedSearchResults { set; }
}
