/*
 * Hosts a swipeable carousel of web text pages with a toolbar for zoom, share, dark mode, speech
 * and close, wiring each control to the container view model through ReactiveUI. The constructor
 * stores the carousel view model, builds the container, inflates the XAML, restores the carousel
 * position and sets accessibility labels before any activation bindings exist. On activation it
 * binds commands, reports swipes back to the view model, fills the carousel once its items arrive,
 * swaps the speak and cancel icons while speech runs, and repaints the toolbar when colors change.
 * The current page index lives in a static property backed by the application's property store, so
 * a reopened page resumes where the last one stopped until ClosePageAsync resets it to -1.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CarouselView.FormsPlugin.Abstractions;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.TextToSpeech;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Localization;
using DorleVan.Contracts.ViewModels;
using DorleVan.UI.Extensions;
using DorleVan.UI.Resources;
using DorleVan.UI.Utils;
using DorleVan.UI.Views.Base;
using DorleVan.ViewModels;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorleVan.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebTextCarouselPage : ContentPageBase<IWebTextCarouselContainerViewModel>
    {
        /// <summary>
        /// CreateViewModel builds the container view model from this field, so it is assigned in
        /// the constructor before InitializeViewModel.
        /// </summary>
        private readonly IWebTextCarouselViewModel _carouselViewModel;

        public WebTextCarouselPage() : base(null)
        {
            InitializeComponent();
        }

        public WebTextCarouselPage(IWebTextCarouselViewModel carouselViewModel, Action<bool> closeAction, int initialPosition = 0) : base(closeAction)
        {
            _carouselViewModel = carouselViewModel;
            InitializeViewModel();

            InitializeComponent();
            SetInitialCarouselPosition(initialPosition);
            SetupAccessibility();

            this.WhenActivated(disposables =>
            {
                // Each swipe's new index is stored in CarouselPosition as a side effect, which is
                // what lets a later page or the initial-position binding resume from it.
                ViewModel.CarouselViewModel.SelectedPagePosition = Observable.FromEventPattern<PositionSelectedEventArgs>(Carousel, nameof(Carousel.PositionSelected))
                    .Select(x => x.EventArgs.NewValue)
                    .Do(x => CarouselPosition = x);

                this.BindCommand(ViewModel, x => x.DecreaseTextZoomCommand, x => x.DecreaseTextZoomIcon,
                    nameof(DecreaseTextZoomIcon.Click)).DisposeWith(disposables);

                this.BindCommand(ViewModel, x => x.IncreaseTextZoomCommand, x => x.IncreaseTextZoomIcon,
                    nameof(IncreaseTextZoomIcon.Click)).DisposeWith(disposables);

                this.BindCommand(ViewModel, x => x.ShareCurrentTextCommand, x => x.ShareIcon, nameof(ShareIcon.Click))
                    .DisposeWith(disposables);

                // Both dark mode icons feed one command: a click on the "on" icon sends true and a
                // click on the "off" icon sends false.
                Observable.Merge(
                        Observable.FromEventPattern(DarkModeOnIcon, nameof(DarkModeOnIcon.Click)).ToTrue(),
                        Observable.FromEventPattern(DarkModeOffIcon, nameof(DarkModeOffIcon.Click)).ToFalse()
                    )
                    .InvokeCommand(ViewModel.SetDarkModeEnabledCommand)
                    .DisposeWith(disposables);

                // The remaining subscriptions are set up on the binding scheduler, and each one
                // switches back to the main scheduler before touching controls.
                Schedulers.BindingScheduler.Schedule(() =>
                {
                    // Null item lists are skipped, so the progress indicator keeps spinning until
                    // the first real list arrives, and then it stops and the list becomes the
                    // carousel's source.
                    this.WhenAnyValue(x => x.ViewModel.CarouselViewModel.ViewModels).WhereNotNull()
                        .ObserveOn(Schedulers.MainScheduler)
                        .Do(_ => ProgressIndicator.IsRunning = false)
                        .SubscribeSafe(x => Carousel.ItemsSource = x)
                        .DisposeWith(disposables);

                    // WhereGreaterZero drops 0, so a view-model start of 0 never moves the
                    // carousel. A remembered position above 0 overrides the view model's
                    // value.
                    this.WhenAnyValue(x => x.ViewModel.CarouselViewModel.InitialPagePosition).WhereGreaterZero()
                        .ObserveOn(Schedulers.MainScheduler)
                        .SubscribeSafe(x =>
                            Carousel.Position = CarouselPosition <= 0 ? x : CarouselPosition)
                        .DisposeWith(disposables);

                    // Throttle passes only the last speaking state after 100 ms without change, so
                    // quick start/stop flips trigger one icon swap; nothing happens when
                    // text-to-speech is off.
                    this.WhenAnyObservable(x => x.ViewModel.IsSpeaking)
                        .Throttle(TimeSpan.FromMilliseconds(100)).Where(_ => ViewModel.IsTTSEnabled)
                        .ObserveOn(Schedulers.MainScheduler)
                        .Do(x => HandleSpeakIconVisibilityAsync(x).Ignore())
                        .SubscribeSafe()
                        .DisposeWith(disposables);

                    // StartWith applies the current colors once at activation, and every later
                    // color-change signal repaints the page background and all toolbar icons
                    // again.
                    ColorsDictionary.ColorChangedSignals
                        .StartWith(Unit.Default)
                        .ObserveOn(Schedulers.MainScheduler)
                        .SubscribeSafe(_ =>
                        {
                            var backgroundColor = ColorsDictionary.ReaderWidgetToolbarBackground;
                            var foregroundColor = ColorsDictionary.ReaderWidgetText;

                            BackgroundColor = backgroundColor;
                            ShareIcon.TintColorBase = foregroundColor;
                            IncreaseTextZoomIcon.TintColorBase = foregroundColor;
                            DecreaseTextZoomIcon.TintColorBase = foregroundColor;
                            SpeakIcon.TintColorBase = foregroundColor;
                            CancelSpeakIcon.TintColorBase = foregroundColor;
                            DarkModeOnIcon.TintColorBase = foregroundColor;
                            DarkModeOffIcon.TintColorBase = foregroundColor;
                            CloseIcon.TintColorBase = foregroundColor;
                        })
                        .DisposeWith(disposables);
                });
            });
        }

        /// <summary>
        /// Shared by all instances because it is static; -1 means no remembered page. Example: with
        /// no stored key the getter returns -1, and with a stored 3 it returns 3; a stored null
        /// also falls back to -1 through the ?? operator.
        /// </summary>
        private static int CarouselPosition
        {
            get => (int)((AppProperties.TryGetValue("CarouselPosition", out var position) ? position : -1) ??
                         -1);
            set => AppProperties["CarouselPosition"] = value;
        }

        /// <summary>
        /// Without a running Application each call returns a new empty dictionary, so writes are
        /// not kept and reads fall back to -1.
        /// </summary>
        private static IDictionary<string, object> AppProperties
        {
            get
            {
                if (Application.Current is not null)
                {
                    return Application.Current.Properties;
                }

                IDictionary<string, object> dictionary = new Dictionary<string, object>();
                return dictionary;
            }
        }

        /// <summary>
        /// The stored position is read at once and applied later on the main scheduler. Example:
        /// stored -1 with initialPosition 2 gives page 2; stored 5 gives page 5 whatever
        /// initialPosition is.
        /// </summary>
        private void SetInitialCarouselPosition(int initialPosition)
        {
            var position = CarouselPosition;
            Schedulers.MainScheduler.Schedule(() =>
            {
                Carousel.Position = position == -1 ? initialPosition : position;
            });
        }

        /// <summary>
        /// The cancel icon starts hidden from accessibility because speech is not running when the
        /// page opens; HandleSpeakIconVisibilityAsync switches the two icons later.
        /// </summary>
        private void SetupAccessibility()
        {
            CancelSpeakIcon.SetIsAccessible(false);
            IncreaseTextZoomIcon.SetIsAccessible(true);
            DecreaseTextZoomIcon.SetIsAccessible(true);
            ShareIcon.SetIsAccessible(true);
            SpeakIcon.SetIsAccessible(true);
            CloseIcon.SetIsAccessible(true);

            IncreaseTextZoomIcon.SetAccessibilityLabel(Translations.acc_label_increase_text);
            DecreaseTextZoomIcon.SetAccessibilityLabel(Translations.acc_label_decrease_text);
            ShareIcon.SetAccessibilityLabel(Translations.acc_label_share_text);
            SpeakIcon.SetAccessibilityLabel(Translations.acc_label_start_tts);
            CancelSpeakIcon.SetAccessibilityLabel(Translations.acc_label_stop_tts);
            CloseIcon.SetAccessibilityLabel(Translations.close);
        }

        /// <summary>
        /// Only the icon that is about to be visible stays accessible, and both icons fade over 250
        /// ms at the same time, so the returned task finishes when both animations end.
        /// </summary>
        private Task HandleSpeakIconVisibilityAsync(bool isSpeaking)
        {
            SpeakIcon.SetIsAccessible(!isSpeaking);
            CancelSpeakIcon.SetIsAccessible(isSpeaking);

            return Task.WhenAll(SpeakIcon.AnimateVisibilityAsync(isVisible: !isSpeaking, length: 250),
                CancelSpeakIcon.AnimateVisibilityAsync(isVisible: isSpeaking, length: 250));
        }

        protected override IWebTextCarouselContainerViewModel CreateViewModel()
        {
            return new WebTextCarouselContainerViewModel(_carouselViewModel, analyticsService: null, ttsService: null,
                userInteractionService: null, appSettingsRepository: null, userSettingsRepository: null,
                analyticsEventTimer: null, outerScheduler: null, innerScheduler: null);
        }

        /// <summary>
        /// As an async void event handler it catches and drops every exception from
        /// SpeakCurrentTextAsync, so no error leaves the handler.
        /// </summary>
        private async void OnClickSpeakIcon(object sender, EventArgs e)
        {
            try
            {
                await ViewModel.SpeakCurrentTextAsync();
            }
            catch (Exception)
            {
            }
        }

        private void OnClickCancelSpeakIcon(object sender, EventArgs e)
        {
            ViewModel.CancelSpeaking();
        }

        /// <summary>
        /// Speech is stopped and the stored position is reset to -1, so the next page opened starts
        /// at its own initialPosition and not at this page's last index.
        /// </summary>
        public override Task ClosePageAsync(bool isAnimated = true)
        {
            ViewModel?.CancelSpeaking();

            CarouselPosition = -1;
            return base.ClosePageAsync(isAnimated);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // By default on iOS the changing of orientation doesn't update the width of CarouselViewControl.
            // As as workaround we subscribe to OnSizeAllocated and update the CarouselViewControl's width manually.

            base.OnSizeAllocated(width, height);

            // The width is set through the main scheduler so the carousel resizes on the UI thread
            // after the base layout pass.
            Schedulers.MainScheduler.Schedule(() =>
            {
                Carousel.WidthRequest = width;
            });
        }
    }
}
