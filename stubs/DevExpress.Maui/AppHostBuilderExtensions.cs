// Stand-in for DevExpress.Maui.CollectionView's UseDevExpressCollectionView: DXCollectionView is a MAUI CollectionView, so there is nothing to register.
using Microsoft.Maui.Hosting;

namespace DevExpress.Maui {
    public static class CollectionViewAppHostBuilderExtensions {
        public static MauiAppBuilder UseDevExpressCollectionView(this MauiAppBuilder builder) => builder;
    }
}
