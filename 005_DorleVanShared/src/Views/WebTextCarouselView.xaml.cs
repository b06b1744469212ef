/*
 * Shows a carousel of web text pages under a toolbar for zoom, share, dark mode, text-to-speech
 * and close. The constructor builds the container view model from the injected carousel view model
 * and puts the carousel at a stored or initial page. On activation it wires the toolbar to
 * commands and schedules subscriptions that fill the carousel, apply the initial page, swap the
 * speak and cancel icons and recolor on theme changes. The page position is kept in a static
 * dictionary keyed by the carousel view model's type, and closing resets it to -1.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CarouselView.Abstractions;
using Genesis.Logging;
using Microsoft.Maui.Controls;
using DorleVan.Shared.Extensions;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.Views.Base;
using DorleVan.UI.Resources;
using DorleVan.Utility;
using ReactiveUI;

namespace DorleVan.Shared.Views
{
    public partial class WebTextCarouselView : ContentViewBase<IWebTextCarouselContainerViewModel>
    {
        /// <summary>
        /// Read by CreateViewModel, and its runtime type forms the key under which CarouselPosition
        /// is stored.
        /// </summary>
        private readonly IWebTextCarouselViewModel _carouselViewModel;

        /// <summary>
        /// Passes no close action and sets no carousel view model, so only the XAML is loaded.
        /// </summary>
        public WebTextCarouselView() : base(null)
        {
            InitializeComponent();
        }

        public WebTextCarouselView(
            IWebTextCarouselViewModel carouselViewModel,
            Action<bool> closeAction,
            int initialPosition = 0) : base(closeAction)
        {
            // Assigned first because CreateViewModel and CarouselPosition both read this field.
            _carouselViewModel = carouselViewModel;
            InitializeViewModel();
            InitializeComponent();
            // Runs after InitializeComponent because it touches Carousel, an element created by
            // the XAML.
            SetInitialCarouselPosition(initialPosition);
            SetupAccessibility();

            this.WhenActivated(disposables =>
            {
                // The observable is handed to the view model, and as it emits, each newly selected
                // page is also written to CarouselPosition, so a later view for the same view
                // model type reopens on that page.
                ViewModel.CarouselViewModel.SelectedPagePosition = Observable.FromEventPattern<PositionSelectedEventArgs>(Carousel, "PositionSelected")
                    .Select(x => x.EventArgs.NewValue)
                    .Do(x => CarouselPosition = x);

                this.BindCommand(ViewModel, x => x.DecreaseTextZoomCommand, x => x.DecreaseTextZoomIcon, nameof(DecreaseTextZoomIcon.Click))
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, x => x.IncreaseTextZoomCommand, x => x.IncreaseTextZoomIcon, nameof(IncreaseTextZoomIcon.Click))
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, x => x.ShareCurrentTextCommand, x => x.ShareIcon, nameof(ShareIcon.Click))
                    .DisposeWith(disposables);

                // Both dark mode icons feed one command: a click on the on icon sends true and a
                // click on the off icon sends false.
                Observable.Merge(
                        Observable.FromEventPattern(DarkModeOnIcon, nameof(DarkModeOnIcon.Click)).ToTrue(),
                        Observable.FromEventPattern(DarkModeOffIcon, nameof(DarkModeOffIcon.Click)).ToFalse())
                    .InvokeCommand(ViewModel.SetDarkModeEnabledCommand).DisposeWith(disposables);

                Schedulers.BindingScheduler.Schedule(() =>
                {
                    // Until the pages arrive the progress indicator keeps running, and the first
                    // non-null list stops it and becomes the carousel's items on the main
                    // scheduler.
                    this.WhenAnyValue(x => x.ViewModel.CarouselViewModel.ViewModels)
                        .WhereNotNull()
                        .ObserveOn(Schedulers.MainScheduler)
                        .Do(_ => ProgressIndicator.IsRunning = false)
                        .Do(x => Carousel.ItemsSource = x)
                        .SubscribeSafe().DisposeWith(disposables);

                    // Only positive initial positions pass, and a stored position above zero takes
                    // priority. For example, with InitialPagePosition 3, a stored 5 gives page 5,
                    // while a stored -1 or 0 gives page 3.
                    this.WhenAnyValue(x => x.ViewModel.CarouselViewModel.InitialPagePosition)
                        .WhereGreaterZero()
                        .ObserveOn(Schedulers.MainScheduler)
                        .SubscribeSafe(x => Carousel.Position = CarouselPosition <= 0 ? x : CarouselPosition)
                        .DisposeWith(disposables);

                    // The 100 ms throttle lets rapid speaking toggles apply only the last value,
                    // and nothing changes while text-to-speech is disabled.
                    this.WhenAnyObservable(x => x.ViewModel.IsSpeaking)
                        .Throttle(TimeSpan.FromMilliseconds(100))
                        .Where(_ => ViewModel.IsTTSEnabled)
                        .ObserveOn(Schedulers.MainScheduler)
                        .Do(x => HandleSpeakIconVisibilityAsync(x).Ignore())
                        .SubscribeSafe().DisposeWith(disposables);

                    // StartWith applies the current colors at once, before any change signal
                    // arrives.
                    ColorsDictionary.ColorChangedSignals
                        .StartWith(Unit.Default)
                        .ObserveOn(Schedulers.MainScheduler)
                        .SubscribeSafe(_ =>
                        {
                            var background = ColorsDictionary.ReaderWidgetToolbarBackground;
                            var textColor = ColorsDictionary.ReaderWidgetText;

                            BackgroundColor = background;
                            ShareIcon.TintColorBase = textColor;
                            IncreaseTextZoomIcon.TintColorBase = textColor;
                            DecreaseTextZoomIcon.TintColorBase = textColor;
                            SpeakIcon.TintColorBase = textColor;
                            CancelSpeakIcon.TintColorBase = textColor;
                            DarkModeOnIcon.TintColorBase = textColor;
                            DarkModeOffIcon.TintColorBase = textColor;
                            CloseIcon.TintColorBase = textColor;
                        })
                        .DisposeWith(disposables);
                });
            });
        }

        private void SetInitialCarouselPosition(int initialPosition)
        {
            // Read now and captured, so the scheduled action uses the value from construction
            // time. For example, a stored -1 with initialPosition 2 gives page 2, and a stored 4
            // gives page 4.
            var currentPosition = CarouselPosition;
            Schedulers.MainScheduler.Schedule(() =>
            {
                Carousel.Position = currentPosition == -1 ? initialPosition : currentPosition;
            });
        }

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
        /// Accessibility flips at once, then both icons animate together over 250 ms, so only one
        /// of speak or cancel ends up visible and accessible.
        /// </summary>
        private Task HandleSpeakIconVisibilityAsync(bool isSpeaking)
        {
            SpeakIcon.SetIsAccessible(!isSpeaking);
            CancelSpeakIcon.SetIsAccessible(isSpeaking);
            return Task.WhenAll(
                SpeakIcon.AnimateVisibilityAsync(!isSpeaking, 250),
                CancelSpeakIcon.AnimateVisibilityAsync(isSpeaking, 250)
            );
        }

        protected override IWebTextCarouselContainerViewModel CreateViewModel()
        {
            return new WebTextCarouselContainerViewModel(_carouselViewModel);
        }

        /// <summary>
        /// Because this is an async void event handler, any failure from speaking is logged as a
        /// warning here instead of escaping.
        /// </summary>
        private async void OnClickSpeakIcon(object sender, EventArgs e)
        {
            try
            {
                await ViewModel.SpeakCurrentTextAsync();
            }
            catch (Exception ex)
            {
                LoggerService.Current.GetLogger(nameof(WebTextCarouselView)).Warn(ex, "Exception caught at speaking text: ");
            }
        }

        private void OnClickCancelSpeakIcon(object sender, EventArgs e)
        {
            ViewModel.CancelSpeaking();
        }

        /// <summary>
        /// ViewModel may be null here, hence the null check. Resetting the position to -1 makes the
        /// next view for this view model type start at its initialPosition.
        /// </summary>
        public override Task CloseViewAsync(bool isAnimated = true)
        {
            ViewModel?.CancelSpeaking();
            CarouselPosition = -1;
            return base.CloseViewAsync(isAnimated);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Keeps the carousel's requested width equal to the width just allocated to the view.
            Schedulers.MainScheduler.Schedule(() => Carousel.WidthRequest = width);
        }

        private int CarouselPosition
        {
            // The key joins the view model type name with "CarouselPosition", so every view built
            // on the same view model type shares one slot. A missing key reads as -1.
            get => AppProperties.TryGetValue($"{_carouselViewModel.GetType()}_{nameof(CarouselPosition)}", out var value) ? (int)value : -1;
            set => AppProperties[$"{_carouselViewModel.GetType()}_{nameof(CarouselPosition)}"] = value;
        }

        /// <summary>
        /// Kept for the life of the process while an application runs (MAUI has no
        /// Application.Properties). Without a running application a fresh throwaway dictionary is
        /// returned and any stored position is lost at once.
        /// </summary>
        private IDictionary<string, object> AppProperties => Application.Current != null ? ApplicationProperties : new Dictionary<string, object>();

        /// <summary>
        /// Static, so every instance in the process reads and writes the same positions.
        /// </summary>
        private static readonly Dictionary<string, object> ApplicationProperties = new();
    }
}
