/*
 * Validates a stream and a non-empty file name, then hands them to PlatformSaveFilePicker together
 * with pick options derived from a PredefinedFileType.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DevExpress.Maui.Core.Internal;
using DevExpress.Maui.Mvvm;
using Microsoft.Maui.Storage;

namespace DevExpress.Maui.Core {
    public class SaveFilePicker : ISaveFilePicker {
        Task<bool> ISaveFilePicker.SaveAsync(Stream stream, string fileName, PredefinedFileType fileType) {
            ArgumentNullException.ThrowIfNull(stream);
            ArgumentException.ThrowIfNullOrEmpty(fileName);
            return PlatformSaveFilePicker.SaveAsync(stream, fileName, GetPickOptions(fileType));
        }
        static PickOptions? GetPickOptions(PredefinedFileType fileType) {
            // None yields no options object at all rather than options with empty file types, so
            // the platform picker receives null.
            if(fileType == PredefinedFileType.None)
                return null;
            return new PickOptions { FileTypes = GetFilePickerFileType(fileType) };
        }
        static FilePickerFileType GetFilePickerFileType(PredefinedFileType fileType) {
            // Maps each supported type to a stock FilePickerFileType; any enum value outside this
            // list throws NotImplementedException, so a new PredefinedFileType member needs a case
            // here.
            return fileType switch {
                PredefinedFileType.None => null,
                PredefinedFileType.Image => FilePickerFileType.Images,
                PredefinedFileType.PNG => FilePickerFileType.Png,
                PredefinedFileType.JPEG => FilePickerFileType.Jpeg,
                PredefinedFileType.Video => FilePickerFileType.Videos,
                PredefinedFileType.PDF => FilePickerFileType.Pdf,
                _ => throw new NotImplementedException()
            };
        }
    }
}
