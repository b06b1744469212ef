/*
 * Shows a content item in a web view, with a top bar that slides away on scrolling down and
 * returns on scrolling up, and an actions drop-down that animates in and out. The constructor sets
 * the view model, builds the XAML, starts color tracking and passes URL interception to the view
 * model. On activation it wires scroll signals and text zoom. Scroll events go out on the shared
 * message bus and come back as distinct directions. The web view is made visible once a positive
 * zoom is applied after the page has finished or failed loading.
 */
using System;
using System.CodeDom.Compiler;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.CustomEventArgs;
using DorleVan.Models.Signals;
using DorleVan.UI.Controls;
using DorleVan.UI.Controls.EventArgs;
using DorleVan.UI.Resources;
using DorleVan.UI.Utils;
using DorleVan.UI.Views.Base;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorleVan.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContentFeedPage : ContentPageBase<IContentFeedViewModel>
    {
        /// <summary>
        /// Color subscription made in InitColors; it is not tied to activation and is disposed only
        /// in ClosePageAsync.
        /// </summary>
        private IDisposable _colorsDisposable;

        public ContentFeedPage(IContentFeedViewModel viewModel, Action<bool> closeAction) : base(closeAction)
        {
            // The view model is assigned before InitializeComponent, so bindings created by the
            // XAML find it at once.
            BindingContext = viewModel;
            InitializeComponent();

            // InitColors touches named XAML elements, so it must run after InitializeComponent.
            InitColors();

            WebView.ShouldInterceptFunc = viewModel.ShouldInterceptFunc;

            this.WhenActivated(disposables =>
            {
                // Only changes of direction pass, and any direction reported during the first 500
                // ms after activation is dropped.
                MessageBus
                    .Current
                    .Listen<ContentItemScrolledSignal>()
                    .Select(x => x.Scroll.Direction)
                    .DistinctUntilChanged()
                    .Skip(TimeSpan.FromMilliseconds(500))
                    .Subscribe(HandleShowingTopBar)
                    .DisposeWith(disposables);

                // Zoom passes only when positive and only once WaitForPageLoadFinished has
                // emitted; after that, CombineLatest applies each later zoom change at once, since
                // the load signal has already fired. The web view is made visible here, after the
                // first zoom is set.
                this
                    .WhenAnyValue(x => x.ViewModel.TextZoom)
                    .WhereGreaterZero()
                    .CombineLatest(
                        WaitForPageLoadFinished(),
                        (x, _) => x)
                    .ObserveOn(Schedulers.MainScheduler)
                    .Do(x => WebView.TextZoom = x)
                    .Do(_ => WebView.IsVisible = true)
                    .SubscribeSafe()
                    .DisposeWith(disposables);
            });
        }

        private void InitColors()
        {
            // StartWith applies the current colors once at subscription, then again on every color
            // change, on the main scheduler because UI elements are set.
            _colorsDisposable =
                ColorsDictionary
                    .ColorChangedSignals
                    .StartWith(Unit.Default)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(_ =>
                    {
                        var backgdroundColor = ColorsDictionary.ContentTopBarBackground;
                        var textColor        = ColorsDictionary.ContentTopBarText;

                        BackgroundColor = backgdroundColor;
                        TopBarBackground.BackgroundColor = backgdroundColor;
                        WebView.BackgroundColor = backgdroundColor;

                        TitleLabel.TextColor = textColor;

                        KioskButton.TintColorBase = textColor;
                        BackButton.TintColorBase = textColor;
                        ActionsButton.TintColorBase = textColor;

                        ActionsDropDown.BackgroundColor = backgdroundColor;

                        IncreaseTextIcon.TintColor = textColor;
                        IncreaseTextLabel.TextColor = textColor;
                        IncreaseTextDivider.BackgroundColor = textColor;

                        DecreaseTextIcon.TintColor = textColor;
                        DecreaseTextLabel.TextColor = textColor;
                        DecreaseTextDivider.BackgroundColor = textColor;

                        DarkModeOnIcon.TintColor = textColor;
                        DarkModeOnLabel.TextColor = textColor;

                        DarkModeOffIcon.TintColor = textColor;
                        DarkModeOffLabel.TextColor = textColor;
                    });
        }

        /// <summary>
        /// Offset checks keep repeated directions harmless: up only reveals a bar with a negative
        /// offset, and down only hides a bar resting at 0. For example, with Height 56 the bar
        /// slides to -56 over 250 ms. A bar caught mid-animation at -20 is not hidden again by a
        /// down signal.
        /// </summary>
        private async void HandleShowingTopBar(ScrollDirection scrollDirection)
        {
            if (scrollDirection == ScrollDirection.Up && TopBar.TranslationY < 0d)
            {
                await TopBar.TranslateTo(TopBar.X, 0, 250);
            }

            if (scrollDirection == ScrollDirection.Down && TopBar.TranslationY == 0d)
            {
                await TopBar.TranslateTo(TopBar.X, -TopBar.Height, 250);
            }
        }

        /// <summary>
        /// If the progress indicator has already stopped, loading has ended, so Observables.Unit is
        /// returned instead of waiting. Otherwise the first PageLoadFinished or PageLoadFailed
        /// event ends the wait.
        /// </summary>
        private IObservable<Unit> WaitForPageLoadFinished()
        {
            if (!ProgressIndicator.IsRunning)
            {
                return Observables.Unit;
            }

            return Observable
                .Merge(
                    Observable.FromEventPattern(WebView, nameof(Controls.WebViewPro.PageLoadFinished)),
                    Observable.FromEventPattern(WebView, nameof(Controls.WebViewPro.PageLoadFailed)))
                .FirstAsync()
                .ToSignal();
        }

        /// <summary>
        /// Current visibility picks the direction; the animation task is started and not awaited.
        /// </summary>
        private void OnClickToggleActionsDropDown(object sender, EventArgs e)
        {
            if (ActionsDropDown.IsVisible)
            {
                AnimateActionsDropDownOutAsync().Ignore();
                return;
            }

            AnimateActionsDropDownInAsync().Ignore();
        }

        /// <summary>
        /// Fade and shrink run together for 150 ms, and the drop-down and its close button are
        /// hidden only after both finish.
        /// </summary>
        private async Task AnimateActionsDropDownOutAsync()
        {
            await Task.WhenAll(
                ActionsDropDown.FadeTo(0, 150),
                ActionsDropDown.ScaleTo(0.7, 150));

            ActionsDropDown.IsVisible = false;
            ActionsDropDownCloseButton.IsVisible = false;
        }

        /// <summary>
        /// Opacity and scale are reset before the element becomes visible, so it is not seen at
        /// full size before fading and growing to full over 150 ms.
        /// </summary>
        private async Task AnimateActionsDropDownInAsync()
        {
            ActionsDropDown.Opacity = 0d;
            ActionsDropDown.Scale = 0.7d;
            ActionsDropDown.IsVisible = true;
            ActionsDropDownCloseButton.IsVisible = true;

            await Task.WhenAll(
                ActionsDropDown.FadeTo(1d, 150),
                ActionsDropDown.ScaleTo(1d, 150));
        }

        /// <summary>
        /// Stopping the indicator also lets WaitForPageLoadFinished return at once on a later
        /// activation.
        /// </summary>
        private void OnPageLoadFinished(object sender, EventArgs e)
        {
            ProgressIndicator.IsRunning = false;
        }

        private void OnPageLoadFailed(object sender, EventArgs e)
        {
            ProgressIndicator.IsRunning = false;
        }

        /// <summary>
        /// An interception that arrives while no view model is set is dropped.
        /// </summary>
        private void OnUrlIntercepted(object sender, UrlInterceptedEventArgs e)
        {
            ViewModel?.HandleUrlInterception(e.UrlInterception);
        }

        private void OnScrolled(object sender, ScrolledEventArgs e)
        {
            // The scroll is sent on the shared bus, where the listener set up on activation reads
            // its direction.
            MessageBus.Current.SendMessage(new ContentItemScrolledSignal(e));
        }

        public override Task ClosePageAsync(bool isAnimated = true)
        {
            // Only the color subscription needs disposing here; activation subscriptions are
            // disposed through WhenActivated.
            _colorsDisposable?.Dispose();
            return base.ClosePageAsync(isAnimated);
        }
    }
}
