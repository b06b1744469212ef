/*
 * Displays a caller-supplied summary string in a compiled XAML view built on a base class typed to
 * ICoverDetailViewModel.
 */
using DorleVan.Contracts.ViewModels;
using DorleVan.UI.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorleVan.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContentSummaryView : ContentViewBase<ICoverDetailViewModel>
    {
        public ContentSummaryView(string summary)
        {
            // Must run before SummaryLabel is used, because the XAML-generated field is only set
            // inside this call.
            InitializeComponent();

            this.SummaryLabel.Text = summary;
        }
    }
}
