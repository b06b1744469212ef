/*
 * Keeps the view model's current item in step with the carousel by forwarding each current-item
 * change from cvContents.
 */
using DevExpress.Maui.CollectionView;
using ke.maui.common.usercontrols;
using Microsoft.Maui.Controls;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.Views.Base;

namespace DorleVan.Shared.Views;

public partial class ContentsCarouselView : ContentViewBase<IContentsCarouselViewModel>
{
    private static readonly DataTemplate ContentItemTemplate = new DataTemplate(() => new ContentItemView());

    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();
        // The event argument e itself, not a property of it, is what ViewModel.CurrentItem
        // receives.
        cvContents.CurrentItemChanged += (sender, e) =>
                                            ViewModel.CurrentItem = e;
    }
}
