/*
 * Delegate type that builds a kiosk file item view model from a KioskFile.
 */
using DorleVan.Models.KioskFiles;

namespace DorleVan.Contracts.ViewModels.Factories
{
    public delegate IKioskFileItemViewModel KioskFileItemViewModelFactory(KioskFile kioskFile);
}
