/*
 * Contract for subscription details, exposing category names as one HTML string.
 */
using System;
using DorleVan.Models.Categories;
using DorleVan.Models.Subscriptions;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface ISubscriptionDetailsViewModel : IReactiveObject, IDisposable, IActivatableViewModel
    {
        string CategoryNamesHtml { get; }
    }
}
