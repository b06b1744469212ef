// Stand-in for the ke.maui.common.usercontrols namespace: part 005 imports it (ContentsCarouselView.3.xaml.cs) and names nothing from it.
namespace ke.maui.common.usercontrols {
    static class NamespaceMarker {
    }
}
