// Stand-in for DevExpress.Maui.Mvvm's service interfaces (navigation, printing, saving a file) that part 001 implements.
namespace DevExpress.Maui.Mvvm {
    public interface INavigationService {
        string CurrentLocation { get; }
        Task GoToAsync(string route, IDictionary<string, object> parameters = null, bool animate = true);
        Task PopAsync();
    }

    public enum PrintContentType { Pdf, Image }

    public interface IPrintService {
        Task<bool> PrintAsync(Stream stream, string jobTitle, PrintContentType printContentType);
        Task<bool> PrintAsync(string filePath, string jobTitle, PrintContentType printContentType);
    }

    public enum PredefinedFileType { None, Image, PNG, JPEG, Video, PDF }

    public interface ISaveFilePicker {
        Task<bool> SaveAsync(Stream stream, string fileName, PredefinedFileType fileType);
    }
}
