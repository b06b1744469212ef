/*
 * Defines the contract for a list of external links with a loading flag. Opening a link returns an
 * IDisposable that the caller owns.
 */
using DorleVan.Shared.Models;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;

namespace DorleVan.Shared.ViewModels;

public interface IExternalLinksViewModel : IReactiveObject, IEnableLogger, IDisposable, IActivatableViewModel
{
    public bool ShowProgressIndicator { get; }

    public IList<ExternalLink> ExternalLinks { get; }

    public IDisposable OpenExternalLink(ExternalLink externalLink);
}
