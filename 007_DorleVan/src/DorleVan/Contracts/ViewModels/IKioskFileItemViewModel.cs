/*
 * List item contract exposing a kiosk file, an accessibility label and a navigate-to-detail
 * command.
 */
using System;
using System.Reactive;

using DorleVan.Models.KioskFiles;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IKioskFileItemViewModel
    {
        KioskFile KioskFile { get; }
        string AccessibilityLabel { get; }

        ReactiveCommand<Unit, IDisposable> NavigateToDetailViewCommand { get; }
    }
}
