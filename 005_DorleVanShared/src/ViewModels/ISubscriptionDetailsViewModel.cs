/*
 * Exposes category names as one HTML-formatted string for display.
 */
using ReactiveUI;
using System;

namespace DorleVan.Shared.ViewModels
{
    public interface ISubscriptionDetailsViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        string CategoryNamesHtml { get; }
    }
}
