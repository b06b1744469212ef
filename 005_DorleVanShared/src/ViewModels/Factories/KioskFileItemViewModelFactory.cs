/*
 * Delegate that turns one KioskFile into a kiosk file item view model.
 */
using DorleVan.Shared.Models.KioskFiles;

namespace DorleVan.Shared.ViewModels.Factories
{
    public delegate IKioskFileItemViewModel KioskFileItemViewModelFactory(KioskFile kioskFile);
}
