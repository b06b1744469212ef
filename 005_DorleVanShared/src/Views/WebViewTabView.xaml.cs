/*
 * Creates a view model from the tab metadata, connects the web view's load and interception events
 * to it and to the refresh indicator, and reloads the page on the main scheduler each time the
 * view model's reload command starts executing.
 */
using System.Reactive.Linq;
using static DorleVan.Shared.Utils.Schedulers;
using DorleVan.Shared.ViewModels;
using ReactiveUI;

namespace DorleVan.Shared.Views;

public partial class WebViewTabView
{
    public WebViewTabView(Models.Tabs.TabMetaData tabMetaData) : base(null)
    {
        // Must be assigned before InitWebView, which copies the view model's URL interception
        // function onto the web view.
        ViewModel = new WebViewTabViewModel(tabMetaData);

        InitializeComponent();
        InitWebView();

        this.WhenAnyObservable(x => x.ViewModel!.ReloadCommand.IsExecuting)
            .WhereIsTrue()
            .ObserveOn(MainScheduler)
            .SubscribeSafe(_ =>
            {
                WebView.Reload();
            });
    }

    private void InitWebView()
    {
        WebView.ShouldInterceptFunc = ViewModel?.ShouldInterceptUrlFunc;

        // Ends the refresh spinner once a page has loaded.
        WebView.PageLoadFinished += (_, _) => { RefreshView.IsRefreshing = false; };
        WebView.PageLoadFailed += (_, _) => { ViewModel?.HandlePageLoadFailed(); };
        WebView.UrlIntercepted += (_, args) => { ViewModel?.HandleUrlInterception(args.UrlInterception); };
    }
}
