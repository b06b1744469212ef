// Stand-in for DevExpress.Maui.Core's Localizer: an optional string loader that overrides the built-in strings.
namespace DevExpress.Maui.Core {
    public interface IDXStringLoader {
        bool TryGetString(string key, out string value);
    }

    public static class Localizer {
        /// <summary>
        /// Null (the default) keeps the built-in strings.
        /// </summary>
        public static IDXStringLoader DXStringLoader { get; set; }
    }
}
