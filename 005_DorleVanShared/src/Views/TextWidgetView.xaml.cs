/*
 * Displays HTML supplied by the view model in a web view and reloads it on request. On activation
 * it subscribes to the view model's Source and its reload signals, handling both on the main
 * scheduler, and the subscriptions are disposed on deactivation. Each binding context change wires
 * URL interception between the web view and the view model. Cleanup disconnects the web view's
 * platform handler.
 */
using DorleVan.Shared.Controls.EventArgs;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Shared.Utils;
using DorleVan.Shared.Views.Base;
using Microsoft.Maui.Devices;
using DorleVan.Shared.ViewModels;

namespace DorleVan.Shared.Views;

public partial class TextWidgetView : ContentViewBase<ITextWidgetViewModel>
{
  public TextWidgetView() : base(default)
  {
    this.InitializeComponent();
    this.WhenActivated(disposables =>
    {

      this.WhenAnyValue(x => x.ViewModel.Source)
                    .WhereNotNull()
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(SetHtmlText)
                    .DisposeWith(disposables);

      this.WhenAnyObservable(x => x.ViewModel.ReloadWebViewSignals)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe((_) =>
                    {
                      this.ReloadWebView();

                    })
                    .DisposeWith(disposables);
    });
  }

  private void SetHtmlText(string htmlText)
  {
    this.WebView.Source = new HtmlWebViewSource()
    {
      Html = htmlText,
    };

    // Text zoom is read from the view model every time content is set, including during reloads.
    this.WebView.TextZoom = ViewModel.TextZoom;

    this.WebView.IsVisible = true;
    this.ProgressIndicator.IsRunning = false;
  }

  private void ReloadWebView()
  {
    // On iOS the content is cleared and then set again from the current Source; other platforms
    // reload the existing page.
    if (DeviceInfo.Platform == DevicePlatform.iOS)
    {
      this.SetHtmlText(string.Empty);
      this.SetHtmlText(ViewModel?.Source);
    }
    else
    {
      this.WebView.Reload();
    }
  }

  protected override void OnBindingContextChanged()
  {
    base.OnBindingContextChanged();

    this.InitOpeningLinksInInternalBrowser();
  }

  private void InitOpeningLinksInInternalBrowser()
  {
    WebView.ShouldInterceptFunc = ViewModel.ShouldInterceptUrlFunc;

    // The view model receives an observable built from the web view's UrlIntercepted event, which
    // yields each event's UrlInterception.
    ViewModel.UrlInterceptions = Observable
      .FromEventPattern<UrlInterceptedEventArgs>(this.WebView, "UrlIntercepted")
      .Select(x => x.EventArgs.UrlInterception);
  }

  protected override void CleanupView()
  {
    base.CleanupView();

    // Null-conditional calls let cleanup run when the web view or its handler is absent.
    this.WebView?.Handler?.DisconnectHandler();
  }
}
