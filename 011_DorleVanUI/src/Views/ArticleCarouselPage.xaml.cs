/*
 * Hosts a swipeable carousel of articles whose view model is built from the article ids given to
 * the constructor. The chosen carousel position is kept in the application's property store, so
 * reopening the page returns to the last article viewed. Once the page activates, reactive
 * bindings feed the view model's article list into the carousel and tie the toolbar icons to its
 * commands. The close handler disposes the items, resets the stored position and calls the
 * caller's close callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CarouselView.FormsPlugin.Abstractions;
using Genesis.Logging;
using DorleVan.Contracts.ViewModels;
using DorleVan.Contracts.ViewModels.Factories;
using DorleVan.UI.Utils;
using DorleVan.UI.Views.Base;
using DorleVan.ViewModels;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace DorleVan.UI.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ArticleCarouselPage : ContentPageBase<IArticleCarouselViewModel>
	{
		private readonly Action _closeAction;
		private readonly long[] _articleIds;

		/// <summary>
		/// Static, so it is shared by every instance of this page. When there is no current
		/// Application, each access gets a fresh dictionary, so writes are lost and reads return 0.
		/// </summary>
		private static int CarouselPosition
		{
		    get => AppProperties.TryGetValue("CarouselPosition", out var value) ? (int) value : 0;
		    set => AppProperties["CarouselPosition"] = value;
		}

	    private static IDictionary<string, object> AppProperties
            => Application.Current?.Properties ?? new Dictionary<string, object>();

        /// <summary>
        /// Leaves the close action and article ids unset and creates no view model or bindings.
        /// </summary>
        public ArticleCarouselPage()
		{
			InitializeComponent();
		}

		public ArticleCarouselPage(Action closeAction, int articlePosition, params long[] articleIds)
		{
			// These are assigned before the view model is created because CreateViewModel passes
			// _articleIds on.
			_closeAction = closeAction;
			_articleIds = articleIds;

			InitializeComponent();
			InitializeViewModel();
			SetInitialCarouselPosition(articlePosition);

		    // Every subscription is added to disposables, so it is released when the page
		    // deactivates.
		    this.WhenActivated(disposables =>
			{
				// StartWith replays the carousel's current position so the view model learns the current
				// article before any swipe, and Do keeps the stored value in step with each swipe.
				ViewModel.SelectedPagePosition = Observable
					.FromEventPattern<PositionSelectedEventArgs>(Carousel, nameof(Carousel.PositionSelected))
					.Select(x => x.EventArgs.NewValue)
					.StartWith(Carousel.Position)
					.Do(x => CarouselPosition = x);

				this
					.WhenAnyValue(x => x.ViewModel.ArticleViewModels)
					.WhereNotNull()
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(x => Carousel.ItemsSource = x)
					.DisposeWith(disposables);

				this
					.WhenAnyValue(x => x.ViewModel.CurrentArticleViewModel.CanGoBack)
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(x => GoBackIcon.IsEnabled = x)
					.DisposeWith(disposables);

				this
					.WhenAnyValue(x => x.ViewModel.CurrentArticleViewModel.CanGoForward)
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(x => GoForwardIcon.IsEnabled = x)
					.DisposeWith(disposables);

				// While SpeakCommand runs, the cancel icon replaces the speak icon.
				this
					.WhenAnyObservable(x => x.ViewModel.SpeakCommand.IsExecuting)
					.Do(x => CancelSpeakIcon.IsVisible = x)
					.Do(x => SpeakIcon.IsVisible = !x)
					.SubscribeSafe()
					.DisposeWith(disposables);

				Observable
					.FromEventPattern(SpeakIcon, nameof(SpeakIcon.Click))
					.ToSignal()
					.InvokeCommand(ViewModel.SpeakCommand)
					.DisposeWith(disposables);

				this
					.BindCommand(ViewModel, x => x.CancelSpeakCommand, x => x.CancelSpeakIcon, nameof(CancelSpeakIcon.Click))
					.DisposeWith(disposables);

				this
					.BindCommand(ViewModel, x => x.CurrentArticleViewModel.GoBackCommand, x => x.GoBackIcon, nameof(GoBackIcon.Click))
					.DisposeWith(disposables);

				this
					.BindCommand(ViewModel, x => x.CurrentArticleViewModel.GoForwardCommand, x => x.GoForwardIcon, nameof(GoForwardIcon.Click))
					.DisposeWith(disposables);

				this
					.BindCommand(ViewModel, x => x.DecreaseTextZoomCommand, x => x.DecreaseTextZoomIcon, nameof(DecreaseTextZoomIcon.Click))
					.DisposeWith(disposables);

				this
					.BindCommand(ViewModel, x => x.IncreaseTextZoomCommand, x => x.IncreaseTextZoomIcon, nameof(IncreaseTextZoomIcon.Click))
					.DisposeWith(disposables);
			});
		}

		/// <summary>
		/// A stored position wins over the requested one. For example, stored 3 and requested 1
		/// gives 3, while stored 0 gives 1, because 0 also stands for "nothing stored".
		/// </summary>
		private void SetInitialCarouselPosition(int articlePosition)
		{
			Carousel.Position = CarouselPosition == 0 ? articlePosition : CarouselPosition;
		}

		private void OnClickCloseIcon(object sender, EventArgs e)
		{
		    // Disposes each article item before the page goes away.
		    Carousel.ItemsSource?.DisposeEach(); 
		    // Resets the stored position so the next page opens at the position its caller asks
		    // for.
		    CarouselPosition = 0;
		    Parent = null;
		    _closeAction();
		}

		protected override IArticleCarouselViewModel CreateViewModel()
		{
		    // The Perf scope times the construction of the view model.
		    using (LoggerService.Current.GetLogger(GetType()).Perf($"Create {typeof(ArticleCarouselViewModel).FullName}"))
		    {
		        return new ArticleCarouselViewModel(
		            new ArticleViewModelFactory(x => new ArticleViewModel(x)), _articleIds);
		    }
		}

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Makes the carousel exactly as wide as the page each time the page is resized.
            Carousel.WidthRequest = width;
        }
    }
}
