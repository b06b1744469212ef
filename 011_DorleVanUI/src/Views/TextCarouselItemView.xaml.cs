/*
 * Xamarin.Forms view for an ITextViewModel that loads its compiled XAML layout and registers a
 * ReactiveUI activation block that adds no bindings.
 */
using DorleVan.Contracts.ViewModels;
using DorleVan.UI.Views.Base;
using ReactiveUI;
using Xamarin.Forms.Xaml;

namespace DorleVan.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextCarouselItemView : ContentViewBase<ITextViewModel>
    {
        public TextCarouselItemView()
        {
            InitializeComponent();

            // The lambda adds nothing to disposables, so activation and deactivation leave the
            // view unchanged.
            this.WhenActivated(disposables => { });
        }
    }
}
