/*
 * Shows a given summary string in a view typed to the cover detail view model, passing null to the
 * base constructor.
 */
using Microsoft.Maui.Controls.Xaml;
using DorleVan.Shared.Controls;
using DorleVan.Shared.Extensions;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.Views.Base;

namespace DorleVan.Shared.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ContentSummaryView : ContentViewBase<ICoverDetailViewModel>
{
    public ContentSummaryView(string summary) : base(null)
    {
        InitializeComponent();
        // SummaryLabel is only created by InitializeComponent, so its text can be set only after
        // that call.
        SummaryLabel.Text = summary;
    }
}
