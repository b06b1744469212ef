/*
 * Defines the contract for a kiosk file list item: the file, an accessibility label and a command
 * whose runs each return an IDisposable.
 */
using DorleVan.Shared.Models.KioskFiles;
using ReactiveUI;
using System;
using System.Reactive;

namespace DorleVan.Shared.ViewModels;

public interface IKioskFileItemViewModel
{
    public KioskFile KioskFile { get; }

    public string AccessibilityLabel { get; }

    public ReactiveCommand<Unit, IDisposable> NavigateToDetailViewCommand { get; }
}
