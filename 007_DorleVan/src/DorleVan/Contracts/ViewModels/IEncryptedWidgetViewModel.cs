/*
 * Adds a decrypted stream of the widget file to the downloadable widget contract.
 */
using System.IO;

namespace DorleVan.Contracts.ViewModels
{
    public interface IEncryptedWidgetViewModel : IDownloadableWidgetViewModel
    {
        Stream DecryptedWidgetStream { get; }
    }
}
