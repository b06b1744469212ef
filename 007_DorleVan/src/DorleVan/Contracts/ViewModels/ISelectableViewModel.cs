/*
 * Contract for per-item selection state: a read-only SelectionMode plus settable selectable,
 * selected and multiple-actions flags.
 */
using System;
using DorleVan.Models;

namespace DorleVan.Contracts.ViewModels
{
    public interface ISelectableViewModel : IDisposable
    {
        SelectionMode SelectionMode { get; }
        bool IsSelectable { get; set; }
        bool IsSelected { get; set; }
        bool HasMultipleActions { get; set; }
    }
}
