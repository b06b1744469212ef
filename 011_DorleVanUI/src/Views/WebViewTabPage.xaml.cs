/*
 * Code-behind for a web view tab page. The view model's ReloadCommand triggers web view reloads,
 * finished page loads stop the refresh spinner, and load failures and intercepted URLs are passed
 * back to the view model.
 */
using System;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using DorleVan.Contracts.ViewModels;
using DorleVan.UI.Controls.EventArgs;
using DorleVan.UI.Utils;
using DorleVan.UI.Views.Base;
using ReactiveUI;
using Xamarin.Forms.Xaml;

namespace DorleVan.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewTabPage : ContentPageBase<IWebViewTabViewModel>
    {
        public WebViewTabPage() : base(null)
        {
            InitializeComponent();
            InitializeViewModel();

            // Must run after InitializeViewModel, because InitWebView reads ViewModel; if it is
            // still null, no interception function is set.
            InitWebView();
            
            // Each time ReloadCommand starts executing, the web view reloads on the main
            // scheduler.
            this.WhenAnyObservable(x => x.ViewModel.ReloadCommand.IsExecuting)
                .WhereIsTrue()
                .ObserveOn(Schedulers.MainScheduler)
                .Do(_ => WebView.Reload())
                .SubscribeSafe();
        }

        private void InitWebView()
        {
            WebView.ShouldInterceptFunc = ViewModel?.ShouldInterceptUrlFunc;
            
            // Ends the pull-to-refresh indicator once the page has loaded.
            WebView.PageLoadFinished += (_, __) => RefreshView.IsRefreshing = false;
            WebView.PageLoadFailed += (_, __) => ViewModel?.HandlePageLoadFailed();
            WebView.UrlIntercepted += (_, args) => ViewModel?.HandleUrlInterception(args.UrlInterception);
        }
    }
}
