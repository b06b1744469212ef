/*
 * Hosts a content item's page in a web view driven by its view model. While the view is activated,
 * each new WebViewSource is loaded with the model's text zoom. Both a finished and a failed load
 * reveal the web view, and scrolls are sent out on the message bus. Every binding-context change
 * rewires URL interception between the web view and the view model.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.ViewModels;
using Microsoft.Maui.Controls;
using DorleVan.Shared.Controls;
using DorleVan.Shared.Controls.EventArgs;
using DorleVan.Shared.Models.CustomEventArgs;
using DorleVan.Shared.Utils;
using DorleVan.Shared.Views.Base;
using DorleVan.UI.Utils;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveMessageBus = ReactiveUI.MessageBus;
using ScrolledEventArgs = DorleVan.Shared.Models.CustomEventArgs.ScrolledEventArgs;

namespace DorleVan.Shared.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ContentItemView : ContentViewBase<IContentItemViewModel>
{
    public ContentItemView() : base(null)
    {
        InitializeComponent();
        
        this.WhenActivated(disposables => 
            this.WhenAnyValue(x => x.ViewModel.WebViewSource)
                .SubscribeOn(Schedulers.BindingScheduler)
                .SubscribeSafe(SetWebViewSource)
                .DisposeWith(disposables));
    }

    private void SetWebViewSource(WebViewSource source)
    {
        WebView.Source = source;
        // Zoom is set again with every new source, so it takes the view model's value at load
        // time.
        WebView.TextZoom = ViewModel.TextZoom;
    }

    private void OnPageLoadFinished(object sender, System.EventArgs e)
    {
        ProgressIndicator.IsRunning = false;
        WebView.IsVisible = true;
    }
    
    /// <summary>
    /// Does the same as a finished load, so a failed load never leaves the spinner running with the
    /// page hidden.
    /// </summary>
    private void OnPageLoadFailed(object sender, System.EventArgs e)
    {
        ProgressIndicator.IsRunning = false;
        WebView.IsVisible = true;
    }

    private void OnScrolled(object sender, ScrolledEventArgs e)
    {
        ReactiveMessageBus.Current.SendMessage(new ContentItemScrolledSignal(e));
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        
        // Runs on each binding-context change so that interception follows the current view model.
        InitUrlInterception();
    }

    private void InitUrlInterception()
    {
        WebView.ShouldInterceptFunc = ViewModel.ShouldInterceptUrlFunc;
        // The view model receives a stream of interceptions raised by the web view's
        // UrlIntercepted event, which is looked up by name.
        ViewModel.UrlInterceptions = Observable.FromEventPattern<UrlInterceptedEventArgs>(WebView, "UrlIntercepted")
            .Select(x => x.EventArgs.UrlInterception);
    }

    protected override void CleanupView()
    {
        base.CleanupView();
        WebView.Handler?.DisconnectHandler();
    }
}
