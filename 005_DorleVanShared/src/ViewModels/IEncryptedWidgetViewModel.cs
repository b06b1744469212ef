/*
 * Extends the downloadable widget contract with a nullable stream of decrypted content.
 */
using Genesis.Logging;
using DorleVan.Utility;
using ReactiveUI;
using System.IO;

namespace DorleVan.Shared.ViewModels;

public interface IEncryptedWidgetViewModel : IDownloadableWidgetViewModel
{
    public Stream? DecryptedWidgetStream { get; }
}
