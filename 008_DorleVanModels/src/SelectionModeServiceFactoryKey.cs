/*
 * Integer keys that select the kiosk or the reader selection-mode service.
 */
namespace DorleVan.Models
{
    public class SelectionModeServiceFactoryKey
    {
        public const int Kiosk = 0;
        public const int Reader = 1;
    }
}
