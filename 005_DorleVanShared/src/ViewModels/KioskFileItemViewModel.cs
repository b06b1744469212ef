/*
 * Wraps one kiosk file for a list row, exposing an accessibility label built from its title and
 * type-and-size text plus a command that opens the file's detail view.
 */
using System;
using System.Reactive;
using DorleVan.Shared.Models.KioskFiles;
using DorleVan.Shared.Services.Navigation;
using ReactiveUI;
using Splat;

namespace DorleVan.Shared.ViewModels;

public sealed class KioskFileItemViewModel : IKioskFileItemViewModel {
    public KioskFileItemViewModel(KioskFile kioskFile, INavigationService? navigationService = null) {
        KioskFile = kioskFile;
        // Falls back to the Splat locator when no navigation service is passed.
        navigationService = navigationService ?? Locator.Current.GetService<INavigationService>();
        
        // The command's output is the IDisposable returned by the navigation call.
        NavigateToDetailViewCommand = ReactiveCommand.Create(() => navigationService.NavigateToKioskFileDetailView(KioskFile));
    }

    public KioskFile KioskFile { get; }

    public string AccessibilityLabel => KioskFile.Title + ", " + KioskFile.FileTypeAndSizeText;

    public ReactiveCommand<Unit, IDisposable> NavigateToDetailViewCommand { get; }
}
