/*
 * Prints a caller's stream, or a file opened from the app package, by passing a stream and job
 * title to PlatformFilePrinter. Helpers copy a stream into a fixed-name cache file and remove such
 * a file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DevExpress.Maui.Core.Internal;
using DevExpress.Maui.Mvvm;
using Microsoft.Maui.Storage;

namespace DevExpress.Maui.Core {
    public class PrintService : IPrintService {
        internal const string PrintDocumentName = "TempPrintDocument";
        string SaveToTempFile(Stream stream) {
            // Every save targets the same path, TempPrintDocument in the cache directory.
            var file = Path.Combine(FileSystem.CacheDirectory, PrintDocumentName);
            using(FileStream outputStream = File.OpenWrite(file))
                stream.CopyTo(outputStream);
            return file;
        }
        void DeleteTempFile(string? fileName) {
            if(string.IsNullOrEmpty(fileName))
                return;
            if(File.Exists(fileName))
                File.Delete(fileName);
        }
        Task<bool> IPrintService.PrintAsync(Stream stream, string jobTitle, PrintContentType printContentType) {
            ArgumentNullException.ThrowIfNull(stream);
            // Rewinds seekable streams so printing starts at the first byte even if the caller has
            // just written into it; non-seekable streams are passed as they are.
            if(stream.CanSeek)
                stream.Position = 0;
            return PlatformFilePrinter.PrintAsync(stream, jobTitle);
        }
        async Task<bool> IPrintService.PrintAsync(string filePath, string jobTitle, PrintContentType printContentType) {
            ArgumentException.ThrowIfNullOrEmpty(filePath);
            // The path is resolved inside the app package, not the general file system.
            return await PlatformFilePrinter.PrintAsync(await FileSystem.OpenAppPackageFileAsync(filePath), jobTitle);
        }
    }
}
