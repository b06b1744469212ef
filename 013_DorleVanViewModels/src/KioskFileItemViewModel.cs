/*
 * Wraps a KioskFile for a list row. Its command opens the detail view for that file.
 * AccessibilityLabel joins the title and the type-and-size text with a comma and a space.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.KioskFiles;
using ReactiveUI;

namespace DorleVan.ViewModels
{
    public sealed class KioskFileItemViewModel : IKioskFileItemViewModel
    {
        public KioskFileItemViewModel(KioskFile kioskFile, INavigationService navigationService)
        {
            KioskFile = kioskFile;

            // The command returns whatever IDisposable NavigateToKioskFileDetailView produces.
            NavigateToDetailViewCommand = ReactiveCommand.Create(() => navigationService.NavigateToKioskFileDetailView(KioskFile));
        }

        public KioskFile KioskFile { get; }
        public string AccessibilityLabel => KioskFile.Title + ", " + KioskFile.FileTypeAndSizeText;
        public ReactiveCommand<Unit, IDisposable> NavigateToDetailViewCommand { get; }
    }
}
