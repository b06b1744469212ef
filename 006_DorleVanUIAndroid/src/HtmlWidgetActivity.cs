/*
 * A full-screen activity that shows an HTML widget in a WebView. The widget arrives as JSON in the
 * intent under IntentKeyWidget and is deserialized into the view model. Loading the view first
 * finds the child views, then colours them and labels the close icon; the later steps depend on
 * fields set by InitViews. Bindings toggle the progress bar and load each non-null widget file
 * path into the WebView. Tapping the close icon finishes the activity.
 */
using System;
using Android.Annotation;
using Android.App;
using Android.Runtime;
using Android.Webkit;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Java.Interop;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Services.ReactiveUI;
using DorleVan.Shared.Services.ReactiveUI.Extensions;
using Translations = DorleVan.Shared.Translations;
using DorleVan.Shared.Utils;
using DorleVan.Shared.Utils.Extensions;
using DorleVan.Shared.ViewModels;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;
using ReactiveUI;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Shared.Utils.Localization;

namespace DorleVan.UI.Android
{
	[Activity(Label = "HtmlWidgetActivity")]
	public class HtmlWidgetActivity : ActivityBase<IHtmlWidgetViewModel>
	{
		/// <summary>
		/// Callers must put the JSON-serialized widget under this key, because CreateViewModel
		/// reads it back from the intent.
		/// </summary>
		public const string IntentKeyWidget = "intent_key_widget";

		private WebView _webView;
		private ProgressBar _progressIndicator;
		private IconView _closeIcon;

		public HtmlWidgetActivity()
		{
		}

		public HtmlWidgetActivity(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
		{
		}

		protected override IHtmlWidgetViewModel CreateViewModel()
		{
			var widget = JsonConvert.DeserializeObject<Widget>(Intent.GetStringExtra(IntentKeyWidget));
			return new HtmlWidgetViewModel(widget);
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Hide status bar
			Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
			this.SetStatusAndNavigationBarColor(ColorsDictionary.StatusBar);
		}

		protected override void OnLoadView(CompositeDisposable disposables)
		{
			InitViews();
			InitColors();
			SetupAccessibility();
		}

		void InitViews()
		{
			_progressIndicator = FindViewById<ProgressBar>(Resource.Id.progressIndicator);
			_closeIcon = FindViewById<IconView>(Resource.Id.iconClose);
			_webView = FindViewById<WebView>(Resource.Id.webView);
			// The WebView is initialized before any bindings can call LoadHtmlFromFile on it.
			_webView.Initialize();
		}

		void InitColors()
		{
			// App bar
			FindViewById(Resource.Id.appBar).SetBackgroundColor(ColorsDictionary.ReaderWidgetToolbarBackground);
			_closeIcon.ImageTintList = ColorSelectors.WidgetBottomBarIcon;

			// Progress bar
			_progressIndicator.IndeterminateTintList =
				global::Android.Content.Res.ColorStateList.ValueOf(ColorsDictionary.ReaderWidgetButtonBackground.ToAndroid());
		}

		void SetupAccessibility()
		{
			_closeIcon
				.SetAccessibilityLabel(Translations.close);
		}

		protected override void OnViewModelAttached(CompositeDisposable disposables)
		{
			Schedulers.BindingScheduler.Schedule(() =>
			{
				// The hidden state is Invisible rather than Gone, so the progress bar keeps its
				// layout space.
				this.WhenAnyValue(x => x.ViewModel.ShowProgressIndicator).ToVisibility(ViewStates.Invisible)
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(x => _progressIndicator.Visibility = x)
					.DisposeWith(disposables);

				// Each new non-null path reloads the WebView on the main scheduler.
				this.WhenAnyValue(x => x.ViewModel.WidgetFilePath)
					.WhereNotNull()
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(_webView.LoadHtmlFromFile)
					.DisposeWith(disposables);
			});
		}

		/// <summary>
		/// Export exposes the method to Java under this name, so it can be bound by name, for
		/// example from a layout onClick attribute.
		/// </summary>
		[Export("OnClickCloseIcon")]
		public void OnClickCloseIcon(View view)
		{
			Finish();
		}

		/// <summary>
		/// This layout must contain the appBar, progressIndicator, iconClose and webView ids that
		/// the lookups above use.
		/// </summary>
		protected override int LayoutResId => Resource.Layout.activity_html_widget;
	}
}
