/*
 * Tabs of the main view; Unknown is zero, so default values land there.
 */
namespace DorleVan.Models {
    public enum MainViewTab {
        Unknown,
        Topics,
        Stories,
        Articles,
        Covers,
        Downloads,
        Bookmarks,
        UserCovers,
        WebView,
        Files
    }
}
