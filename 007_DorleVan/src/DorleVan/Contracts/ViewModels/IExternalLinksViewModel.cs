/*
 * Lists external links with a progress flag. Opening a link returns an IDisposable that the caller
 * can dispose.
 */
using System;
using System.Collections.Generic;

using DorleVan.Models;

using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IExternalLinksViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        bool ShowProgressIndicator { get; }


        IList<ExternalLink> ExternalLinks { get; }


        IDisposable OpenExternalLink(ExternalLink externalLink);
    }
}
