/*
 * Shows a widget's texts in a swipeable carousel with read-aloud and font-size controls, and keeps
 * the last viewed slide in application properties between page instances. The constructor stores
 * its arguments, sets up the view model before the XAML components, then restores the saved slide.
 * On activation it hands carousel position changes to the view model, pushes text items and the
 * initial position into the carousel, and ties the speak, cancel and font-size icons to view model
 * commands. Closing disposes the items, resets the saved slide to zero, detaches the page and runs
 * the caller's action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using CarouselView.FormsPlugin.Abstractions;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.ViewModels;
using DorleVan.Contracts.ViewModels.Factories;
using DorleVan.Models.Editions.Widgets;
using DorleVan.UI.Views.Base;
using DorleVan.UI.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorleVan.ViewModels;
using Genesis.Logging;
using DorleVan.Contracts.Services.Analytics;
using System.Reactive.Concurrency;
using DorleVan.Contracts.Services.TextToSpeech;
using ReactiveUI;
using System.Reactive.Disposables;

namespace DorleVan.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextCarouselPage : ContentPageBase<ITextCarouselViewModel>
    {
        /// <summary>
        /// Invoked by OnClickCloseIcon, after the carousel items are disposed and the page is
        /// detached.
        /// </summary>
        private readonly Action _closeAction;

        private readonly Widget _widget;

        private readonly string _coverLanguage;

        public TextCarouselPage(Action closeAction, Widget widget, string coverLanguage)
        {
            _closeAction = closeAction;
            _widget = widget;
            _coverLanguage = coverLanguage;

            // CreateViewModel reads _widget and _coverLanguage, so both are assigned above this
            // call.
            InitializeViewModel();
            InitializeComponent();

            // Runs after InitializeComponent, which creates Carousel. If the page was last left on
            // the fourth slide without the close icon, the saved value is 3.
            SetInitialCarouselPosition();

            this.WhenActivated(disposables =>
            {
                // The stream is only assigned here, not subscribed, so positions are saved by the
                // Do step only while the view model subscribes to it.
                ViewModel.CurrentPosition = Observable.FromEventPattern<PositionSelectedEventArgs>(Carousel, "PositionSelected")
                    .Select(x => x.EventArgs.NewValue)
                    .Do(x => CarouselPosition = x);

                this.WhenAnyValue(x => x.ViewModel.TextViewModels)
                    .WhereNotNull()
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(x => Carousel.ItemsSource = x)
                    .DisposeWith(disposables);

                // The view model's initial position applies only while the carousel is still at 0.
                // A restored position of 2 stays and the incoming value is ignored.
                this.WhenAnyValue(x => x.ViewModel.InitialPosition)
                    .ObserveOn(Schedulers.MainScheduler)
                    .Where(_ => Carousel.Position == 0)
                    .SubscribeSafe(x => Carousel.Position = x)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.ShowsProgressIndicator)
                     .ObserveOn(Schedulers.MainScheduler)
                     .SubscribeSafe(x => ProgressIndicator.IsRunning = x)
                     .DisposeWith(disposables);

                Observable.FromEventPattern(SpeakIcon, nameof(SpeakIcon.Click))
                    .ToSignal()
                    .InvokeCommand(ViewModel.SpeakCommand)
                    .DisposeWith(disposables);

                // IsExecuting swaps the icons, so cancel shows and speak hides while speech runs.
                this.WhenAnyObservable(x => x.ViewModel.SpeakCommand.IsExecuting)
                    .Do(x => CancelSpeakIcon.IsVisible = x)
                    .Do(x => SpeakIcon.IsVisible = !x)
                    .SubscribeSafe()
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, x => x.CancelSpeakCommand, x => x.CancelSpeakIcon, nameof(CancelSpeakIcon.Click))
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, x => x.IncreaseFontSizeCommand, x => x.IncreaseFontSizeIcon, nameof(IncreaseFontSizeIcon.Click))
                   .DisposeWith(disposables);

                this.BindCommand(ViewModel, x => x.DecreaseFontSizeCommand, x => x.DecreaseFontSizeIcon, nameof(DecreaseFontSizeIcon.Click))
                    .DisposeWith(disposables);
            });
        }

        void SetInitialCarouselPosition()
        {
            Carousel.Position = CarouselPosition;
        }

        protected override ITextCarouselViewModel CreateViewModel()
        {
            using (LoggerService.Current.GetLogger(GetType()).Perf("Create " + typeof(TextCarouselViewModel).FullName))
                return new TextCarouselViewModel(_widget,
                                                 _coverLanguage,
                                                 new TextViewModelFactory(x => new TextViewModel(x)));
        }

        void OnClickCloseIcon(object sender, EventArgs e)
        {
            // Each text item is disposed, and the saved position is reset so the next page opens
            // on the first slide.
            Carousel.ItemsSource?.DisposeEach();
            CarouselPosition = 0;
            Parent = null;
            _closeAction();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The carousel width is matched to the page on every size change.
            Carousel.WidthRequest = width;
        }

        static int CarouselPosition
        {
            // A missing key yields 0. A stored value is cast to int.
            get => AppProperties.TryGetValue(nameof(CarouselPosition), out var position) ? (int)position : 0;
            set => AppProperties[nameof(CarouselPosition)] = value;
        }

        /// <summary>
        /// Without a current Application, every access returns a new empty dictionary, so writes
        /// are dropped and reads give 0.
        /// </summary>
        static IDictionary<string, object> AppProperties => Application.Current?.Properties ?? new Dictionary<string, object>();
    }
}
