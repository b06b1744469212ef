/*
 * Shows a chatbot tab in a web view, letting the view model decide which URLs to intercept and
 * loading each intercepted URL back into that web view.
 */
using DorleVan.Shared.Controls.EventArgs;
using DorleVan.Shared.Models.Tabs;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.Views.Base;

namespace DorleVan.Shared.Views;

public partial class ChatbotTabView : ContentViewBase<IChatbotTabViewModel>
{
    public ChatbotTabView(TabMetaData tabMetaData)
        : base(null!)
    {
        ViewModel = new ChatbotTabViewModel(tabMetaData);

        InitializeComponent();

        // Must follow InitializeComponent, which creates WebView.
        WebView.ShouldInterceptFunc = ViewModel?.ShouldInterceptUrlFunc;
    }

    private void OnWebViewUrlIntercepted(object? sender, UrlInterceptedEventArgs e)
    {
        WebView.Source = e.UrlInterception.Url;
    }
}
