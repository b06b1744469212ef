using Android.Views;

namespace DorleVan.UI.Android;

public abstract partial class TransparentMauiContainerActivity<TContentPage>
{
    /// <summary>
    /// Builds the page, closing it finishes the activity, and fills the window with it.
    /// </summary>
    private void AddMauiView()
    {
        _page = GetContentPage(Finish);
        AddContentView(
            _page.ToPlatform(this),
            new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
    }
}
