// Stand-in for DevExpress.Maui.Core's platform printer and save-file picker: without a print spooler or a picker, nothing is printed or saved and both report false.
using Microsoft.Maui.Storage;

namespace DevExpress.Maui.Core.Internal {
    public static class PlatformFilePrinter {
        public static Task<bool> PrintAsync(Stream stream, string jobTitle) {
            ArgumentNullException.ThrowIfNull(stream);
            return Task.FromResult(false);
        }
    }

    public static class PlatformSaveFilePicker {
        /// <summary>
        /// Answers as a picker the user closed without choosing a place.
        /// </summary>
        public static Task<bool> SaveAsync(Stream stream, string fileName, PickOptions options) {
            ArgumentNullException.ThrowIfNull(stream);
            return Task.FromResult(false);
        }
    }
}
