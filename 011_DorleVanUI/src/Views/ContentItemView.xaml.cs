/*
 * Shows a content item in a web view that stays hidden until the view model has a positive text
 * zoom and page loading has ended; then it applies the zoom and makes the view visible. A finished
 * or failed load stops the progress indicator. WaitForPageLoadFinished reads that indicator to
 * tell whether loading already ended. Scroll events go out on the message bus. Each
 * binding-context change connects URL interception between the web view and the view model.
 */
using DorleVan.Contracts.ViewModels;
using DorleVan.Models;
using DorleVan.Models.CustomEventArgs;
using DorleVan.Models.Signals;
using DorleVan.UI.Controls.EventArgs;
using DorleVan.UI.Utils;
using DorleVan.UI.Views.Base;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorleVan.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContentItemView : ContentViewBase<IContentItemViewModel>
    {

        public ContentItemView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {

                // CombineLatest emits only once both the zoom and the load signal have produced a
                // value. Zooms of zero or less are dropped, so the view stays hidden until a
                // positive zoom arrives.
                this.WhenAnyValue(x => x.ViewModel.TextZoom)
                    .SubscribeOn(Schedulers.BindingScheduler)
                    .WhereGreaterZero()
                    .CombineLatest(WaitForPageLoadFinished(), (x, _) => x)
                    .ObserveOn(Schedulers.MainScheduler)
                    .Do(x => WebView.TextZoom = x)
                    .SubscribeSafe(_ => WebView.IsVisible = true)
                    .DisposeWith(disposables);

            });

        }

        IObservable<Unit> WaitForPageLoadFinished()
        {
            // A stopped indicator means loading already finished or failed, so an immediate signal
            // is returned rather than waiting for an event that has already fired.
            if (!ProgressIndicator.IsRunning)
                return Observables.Unit;

            // FirstAsync takes whichever event comes first, so a failed load still reveals the
            // view.
            return Observable.FirstAsync(Observable
                .Merge(Observable.FromEventPattern(WebView, "PageLoadFinished"),
                       Observable.FromEventPattern(WebView, "PageLoadFailed")))
                .ToSignal();
        }

        void OnPageLoadFinished(object sender, System.EventArgs e)
        {
            ProgressIndicator.IsRunning = false;
        }

        void OnPageLoadFailed(object sender, System.EventArgs e)
        {
            ProgressIndicator.IsRunning = false;
        }

        void OnScrolled(object sender, DorleVan.Models.CustomEventArgs.ScrolledEventArgs e)
        {
            MessageBus.Current.SendMessage(new ContentItemScrolledSignal(e));
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            InitUrlInterception();
        }

        void InitUrlInterception()
        {
            // Gives the web view the view model's predicate and replaces the view model's
            // interception stream with one built from this web view's events.
            WebView.ShouldInterceptFunc = ViewModel.ShouldInterceptUrlFunc;
            ViewModel.UrlInterceptions = Observable.FromEventPattern<UrlInterceptedEventArgs>(WebView, "UrlIntercepted")
                .Select(x => x.EventArgs.UrlInterception);
        }
    }
}
