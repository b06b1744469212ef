// Stand-in for the CommunityToolkit.Maui.Views and .Extensions namespaces: part 005 imports them and uses nothing from them.
namespace CommunityToolkit.Maui.Views {
    static class NamespaceMarker {
    }
}

namespace CommunityToolkit.Maui.Extensions {
    static class NamespaceMarker {
    }
}
