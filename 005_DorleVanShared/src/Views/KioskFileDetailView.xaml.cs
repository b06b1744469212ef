/*
 * Displays one kiosk file by building a detail view model from it, assigning it to the view, and
 * then loading the compiled XAML.
 */
using Microsoft.Maui.Controls.Xaml;
using DorleVan.Shared.Models.KioskFiles;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.Views.Base;

namespace DorleVan.Shared.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class KioskFileDetailView : ContentViewBase<IKioskFileDetailViewModel>
{
    public KioskFileDetailView(KioskFile kioskFile) : base()
    {
        // Each view instance creates its own view model from the file passed in.
        ViewModel = new KioskFileDetailViewModel(kioskFile);
        InitializeComponent();
    }
}
