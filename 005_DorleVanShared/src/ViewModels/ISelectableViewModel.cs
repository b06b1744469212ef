/*
 * Selection state for one item. The alias makes SelectionMode mean the models' type rather than
 * another type of that name.
 */
using SelectionMode = DorleVan.Shared.Models.SelectionMode;
using DorleVan.Shared.Models;
using System;

namespace DorleVan.Shared.ViewModels
{
    public interface ISelectableViewModel : IDisposable
    {
        SelectionMode SelectionMode { get; }

        bool IsSelectable { get; set; }
        bool IsSelected { get; set; }
        bool HasMultipleActions { get; set; }
    }
}
