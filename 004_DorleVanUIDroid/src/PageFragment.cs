/*
 * Shows one reader page, or a set of pages, as a zoomable bitmap. Over it sit a hotzone layer, a
 * download button, a no-network label and a progress indicator. It also plays audio or opens a
 * video activity when a media widget signal arrives. The static factory serializes the pages to
 * JSON in the fragment arguments, and CreateViewModel deserializes them. OnLoadView builds and
 * finds the views. OnViewModelAttached then wires the image, media, text colour and visibility
 * bindings, observing every result on the main scheduler. The audio player and its controller live
 * in fields that the start, stop and teardown methods share.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Genesis.Logging;
using Newtonsoft.Json;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models.Editions.Pages;
using DorleVan.Models.Editions.Widgets;
using DorleVan.Models.Signals;
using DorleVan.Services;
using DorleVan.UI.Droid.Controls;
using DorleVan.UI.Droid.Source.Views;
using DorleVan.UI.Droid.ViewUtils;
using DorleVan.UI.Resources;
using DorleVan.UI.Utils;
using DorleVan.Utility;
using DorleVan.ViewModels;
using ReactiveUI;
using Splat;
using Xamarin.Forms.Platform.Android;
using XamarinAndroidPhotoViewer;

namespace DorleVan.UI.Droid
{
	public class PageFragment : FragmentBase<IPageViewModel>
	{
		/// <summary>
		/// Arguments key for the JSON page array; InstantiateWithPages writes it and
		/// CreateViewModel reads it.
		/// </summary>
		const string BundleKeyPages = "bundle_key_pages";
		/// <summary>
		/// Zoom transition length in milliseconds for the double-tap zoom into a page half.
		/// </summary>
		const int ImageZoomDuration = 300;
		/// <summary>
		/// Set in OnLoadView and read by CreateViewModel and the double-tap calculations, so those
		/// must run after OnLoadView or they hit a null reference.
		/// </summary>
		protected DisplayMetrics _displayMetrics;

		/// <summary>
		/// Translation entries 2 and 5 of the display matrix, captured right after a new bitmap is
		/// set into a view that already has a display rect.
		/// </summary>
		protected float _entireImageLeftOffset;
		protected float _entireImageTopOffset;

		/// <summary>
		/// Non-null only between StartAudioPlayer and StopAudioPlayer, so at most one player is
		/// held at a time.
		/// </summary>
		MediaPlayer _audioPlayer;
		HideableMediaController _audioMediaController;
		/// <summary>
		/// Backing field for UserVisibleHint; the change notification is what lets the off-screen
		/// handling run.
		/// </summary>
		bool _userVisibleHint;

		#region public operations

		/// <summary>
		/// Uses PageFragment's own Java class name; subclasses call the protected overload with
		/// theirs.
		/// </summary>
		public static PageFragment InstantiateWithPages(Context context, Page[] pages)
		{
			var className = Java.Lang.Class.FromType(typeof(PageFragment)).Name;
			return InstantiateWithPages(context, pages, className);
		}

		#endregion

		#region protected static operations

		/// <summary>
		/// The instantiated fragment is cast to PageFragment, so fragmentName must name this class
		/// or a subclass. Pages are soft-copied and stored as JSON in the arguments bundle, which
		/// Android keeps when it recreates the fragment.
		/// </summary>
		protected static PageFragment InstantiateWithPages(Context context, Page[] pages, string fragmentName)
		{
			var page = (PageFragment)Fragment.Instantiate(context, fragmentName);

			Bundle bundle = new Bundle();
			var initializedPages = pages.ToSoftCopiedList();

			bundle.PutString(BundleKeyPages, JsonConvert.SerializeObject(initializedPages));
			page.Arguments = bundle;

			return page;
		}

		#endregion

		#region constructors

		public PageFragment()
		{
		}

		public PageFragment(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
		{
		}

		#endregion

		#region override methods

		/// <summary>
		/// Screen width and height in pixels size the hotzones, so _displayMetrics must already be
		/// set.
		/// </summary>
		protected override IPageViewModel CreateViewModel()
		{
			using (LoggerService.Current.GetLogger(GetType()).Perf("Create PageViewModel"))
			{
				var pages = JsonConvert.DeserializeObject<Page[]>(Arguments.GetString(BundleKeyPages));
				var hotzonesViewModel = new HotzonesViewModel(
					pages, (float) _displayMetrics.WidthPixels, (float) _displayMetrics.HeightPixels);
				return new PageViewModel(pages, hotzonesViewModel);
			}
		}

		/// <summary>
		/// InitColors must come last because it tints the progress bar and button found earlier.
		/// The image view is added before the hotzone container so the hotzones are drawn above it,
		/// and the labels are brought to the front afterwards.
		/// </summary>
		protected override void OnLoadView(CompositeDisposable disposables)
		{
			InitDisplayMetrics();
			InitProgressIndicator();
			InitEntireImageView();
			InitHotzonesContainerView();
			InitDownloadPageButtonLayout();
			InitNoNetworkLabel();
			InitColors();
		}

		void InitDisplayMetrics()
		{
			_displayMetrics = Resources.DisplayMetrics;
		}

		void InitProgressIndicator()
		{
			ProgressIndicator = Layout.FindViewById<ProgressBar>(Resource.Id.progress_indicator);
		}

		void InitEntireImageView()
		{
			EntireImageView = new PhotoView(Layout.Context);
			EntireImageView.SetMaxScale(GetMaximumZoomScale());
			Layout.AddView(EntireImageView);
		}

		/// <summary>
		/// Picks one of four branding zoom limits by screen type (phone or tablet) and orientation.
		/// </summary>
		float GetMaximumZoomScale()
		{
			var settings = Splat.Locator.Current.GetService<IAppSettingsRepository>();

			if (UiUtils.IsPhoneScreen(Activity))
			{
				return UiUtils.IsDeviceInPortrait(Activity)
					? settings.BrandingSettings.ReaderMaxZoomPhonePortrait
					: settings.BrandingSettings.ReaderMaxZoomPhoneLandscape;
			}

			return UiUtils.IsDeviceInPortrait(Activity)
				? settings.BrandingSettings.ReaderMaxZoomTabletPortrait
				: settings.BrandingSettings.ReaderMaxZoomTabletLandscape;
		}

		void InitHotzonesContainerView()
		{
			HotzonesContainerView = new HotzonesContainerView(Activity);
			Layout.AddView(HotzonesContainerView);
		}

		void InitDownloadPageButtonLayout()
		{
			DownloadPageButtonLayout = Layout.FindViewById(Resource.Id.download_page_button_layout);
			DownloadPageButton = Layout.FindViewById<Button>(Resource.Id.download_page_button);
			DownloadPageButton.Text = Translations.button_text_reader_download_page;
			DownloadPageHintLabel = Layout.FindViewById<TextView>(Resource.Id.download_page_hint_label);
			DownloadPageHintLabel.Text = Translations.reader_download_page_hint;
			Layout.BringChildToFront(DownloadPageButtonLayout);
		}

		void InitNoNetworkLabel()
		{
			NoNetworkLabel = Layout.FindViewById<TextView>(Resource.Id.no_network_label);
			NoNetworkLabel.Text = Translations.alert_dialog_no_internet_connection_message;
			Layout.BringChildToFront(NoNetworkLabel);
		}

		void InitColors()
		{
			ProgressIndicator.IndeterminateTintList = Android.Content.Res.ColorStateList.ValueOf(ColorsDictionary.ButtonPrimaryBackground.ToAndroid());
			DownloadPageButton.ApplyPrimaryColors();
		}

		/// <summary>
		/// The hotzone view model is assigned directly. Image, media, colour and hint bindings are
		/// scheduled on the binding scheduler, and the three visibility bindings on the main
		/// scheduler.
		/// </summary>
		protected override void OnViewModelAttached(CompositeDisposable disposables)
		{
			HotzonesContainerView.ViewModel = ViewModel.HotzonesViewModel;

			Schedulers.BindingScheduler.Schedule(() =>
			{
				BindImage().DisposeWith(disposables);
				BindMediaWidget(disposables).DisposeWith(disposables);
				BindTextColor().DisposeWith(disposables);

				// A false hint means the page has left the screen, so audio is paused and zoom is
				// reset.
				this.WhenAnyValue(x => x.UserVisibleHint)
						.WhereIsFalse()
						.ObserveOn(Schedulers.MainScheduler)
						.SubscribeSafe(b => HandlePageSwipedOffScreen())
						.DisposeWith(disposables);
			});

			Schedulers.MainScheduler.Schedule(() =>
			{
				this.WhenAnyValue(x => x.ViewModel.ShowProgressIndicator)
					.ToVisibility(ViewStates.Gone)
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(x => ProgressIndicator.Visibility = x)
					.DisposeWith(disposables);

				this.WhenAnyValue(x => x.ViewModel.ShowDownloadButton)
					.ToVisibility(ViewStates.Gone)
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(x => DownloadPageButtonLayout.Visibility = x)
					.DisposeWith(disposables);

				this.WhenAnyValue(x => x.ViewModel.ShowNoNetworkLabel)
					.ToVisibility(ViewStates.Gone)
					.ObserveOn(Schedulers.MainScheduler)
					.SubscribeSafe(x => NoNetworkLabel.Visibility = x)
					.DisposeWith(disposables);
			});
		}

		/// <summary>
		/// Each failure first runs HandlePageLoadFailed. A Java OutOfMemoryError is then retried
		/// once after 100 ms, and whatever error remains is logged and swallowed, so no bitmap
		/// arrives.
		/// </summary>
		IDisposable BindImage()
		{
			return new PageImageProvider()
				.GetPageImage(ViewModel, GetThumbnailImage, GetEntirePageImage)
				.DoOnError(e => HandlePageLoadFailed())
				.RetryAfterDelay<Bitmap, Java.Lang.OutOfMemoryError>(TimeSpan.FromMilliseconds(100), 1, Schedulers.BindingScheduler)
				.CatchAndLogException()
				.ObserveOn(Schedulers.MainScheduler)
				.SubscribeSafe(HandleSetEntirePageBitmap);
		}

		/// <summary>
		/// The same disposables are passed on so the player's Prepared subscription ends with the
		/// view model bindings.
		/// </summary>
		IDisposable BindMediaWidget(CompositeDisposable disposables)
		{
			return this.WhenAnyObservable(x => x.ViewModel.ToggleMediaWidgetSignals)
				.ObserveOn(Schedulers.MainScheduler)
				.SubscribeSafe(x => ToggleMediaWidget(x, disposables));
		}

		/// <summary>
		/// Dark text gives black and light text gives white, applied to both labels.
		/// </summary>
		IDisposable BindTextColor()
		{
			return this.WhenAnyValue(x => x.ViewModel.UseDarkText)
				.Select(useDark => useDark ? Color.Black : Color.White)
				.ObserveOn(Schedulers.MainScheduler)
				.SubscribeSafe(ApplyTextColors);
		}

		static Bitmap GetThumbnailImage(IList<string> thumbnailPaths)
		{
			var bitmap = thumbnailPaths.GetMergedBitmap();
			return bitmap;
		}

		/// <summary>
		/// Virtual so subclasses can build the full image differently; here paths are merged with
		/// separate rows, unlike the thumbnails.
		/// </summary>
		protected virtual Bitmap GetEntirePageImage(IList<string> pagePaths)
		{
			var bitmap = pagePaths.GetMergedBitmap(separateRows: true);
			return bitmap;
		}

		/// <summary>
		/// Without a display rect the bitmap simply fades in; otherwise the offsets are recaptured
		/// and the current zoom is kept.
		/// </summary>
		void HandleSetEntirePageBitmap(Bitmap bitmap)
		{
			var displayRect = EntireImageView.GetDisplayRect();

			if (displayRect == null)
			{
				EntireImageView.SetImageBitmapCleanWithFadeAnimation(bitmap);
			}
			else
			{
				InitOffsetsAndSetEntirePageBitmap(bitmap, displayRect);
			}
		}

		/// <summary>
		/// Scale and position are read before the bitmap is replaced so they can be restored
		/// afterwards. Entries 0 and 4 are the x and y scale, and 2 and 5 the translation. For
		/// example, at scale 2.5 with rect left -300 and top -120, the new matrix gets scale 2.5
		/// and translation (-300, -120).
		/// </summary>
		void InitOffsetsAndSetEntirePageBitmap(Bitmap bitmap, RectF displayRect)
		{
			var scale = EntireImageView.GetScale();
			var left = displayRect.Left;
			var top = displayRect.Top;
			EntireImageView.SetImageBitmapClean(bitmap);

			var values = new float[9];
			var matrix = EntireImageView.GetDisplayMatrix();
			matrix.GetValues(values);

			// Taken from the fresh matrix before any zoom is restored, so these are the fitted
			// image's offsets.
			_entireImageLeftOffset = values[2];
			_entireImageTopOffset = values[5];

			if (scale > 1)
			{
				// don't reset scale
				values[0] = scale;
				values[4] = scale;
				values[2] = left;
				values[5] = top;
				matrix.SetValues(values);
				EntireImageView.SetDisplayMatrix(matrix);
			}
		}

		/// <summary>
		/// The dialog appears only when the current activity is a ReaderActivity. The forced full
		/// collection runs before the OutOfMemoryError retry in BindImage.
		/// </summary>
		void HandlePageLoadFailed()
		{
			if (Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity is ReaderActivity)
			{
				ViewModel.ShowPageLoadFailedDialogAsync();
			}

			System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Forced);
		}

		/// <summary>
		/// "audio" toggles the player, while "video" and "remote_video_intern" open the video
		/// screen; any other type is ignored.
		/// </summary>
		void ToggleMediaWidget(MediaWidgetSignal widgetSignal, CompositeDisposable disposables)
		{
			if (widgetSignal.Widget.Type == "audio")
			{
				ToggleAudioView(widgetSignal, disposables);
			}
			else if (widgetSignal.Widget.Type == "video" || widgetSignal.Widget.Type == "remote_video_intern")
			{
				ShowVideoView(widgetSignal);
			}
		}

		/// <summary>
		/// Any running player is stopped before a new one starts, and the screen is kept on only
		/// while audio plays.
		/// </summary>
		void ToggleAudioView(MediaWidgetSignal widgetSignal, CompositeDisposable disposables)
		{
			if (widgetSignal.ShouldShow)
			{
				KeepScreenOn(true);
				StopAudioPlayerIfNeeded();
				StartAudioPlayer(widgetSignal.Widget, disposables);
			}
			else
			{
				KeepScreenOn(false);
				StopAudioPlayerIfNeeded();
			}
		}

		/// <summary>
		/// Does nothing when the fragment has no activity, and swallows any exception from the
		/// call.
		/// </summary>
		void KeepScreenOn(bool shouldKeepOn)
		{
			try
			{
				Activity?.KeepScreenOn(shouldKeepOn);
			}
			catch(Exception ex) {}
		}

		void StopAudioPlayerIfNeeded()
		{
			if (_audioPlayer != null)
			{
				StopAudioPlayer();
			}
		}

		/// <summary>
		/// The controller is removed first, then the player is stopped, reset and released. Nulling
		/// the field makes a second StopAudioPlayerIfNeeded a no-op.
		/// </summary>
		void StopAudioPlayer()
		{
			RemoveAudioMediaController();
			_audioPlayer.Stop();
			_audioPlayer.Reset();
			_audioPlayer.Release();
			_audioPlayer = null;
		}

		void RemoveAudioMediaController()
		{
			if (_audioMediaController != null)
			{
				// Hiding was disabled at start, so it must be re-enabled before Hide can take
				// effect.
				_audioMediaController.IsHidingAllowed = true;
				_audioMediaController.Hide();
				_audioMediaController = null;
			}
		}

		/// <summary>
		/// The file path is appended to the package folder path with no separator added. Playback
		/// starts only from the Prepared event because PrepareAsync returns before the player is
		/// ready. Show is posted to the layout's queue rather than called directly.
		/// </summary>
		void StartAudioPlayer(Widget widget, CompositeDisposable disposables)
		{
			_audioPlayer = new MediaPlayer();
			_audioPlayer.SetDataSource(TORDENIAApplication.GetPackageFolderPath() + widget.FilePath);
			_audioPlayer.PrepareAsync();
			_audioMediaController = new HideableMediaController(Activity);
			_audioMediaController.IsHidingAllowed = false;
			_audioMediaController.SetAnchorView(Layout);
			_audioMediaController.SetMediaPlayer(new MediaPlayerControl(_audioPlayer));

			_audioPlayer.DisposableEvents("Prepared", (_, __) => _audioPlayer.Start()).DisposeWith(disposables);
			Layout.Post(() => _audioMediaController.Show());
		}

		/// <summary>
		/// Audio is stopped before the video activity starts, so the two never play together.
		/// </summary>
		void ShowVideoView(MediaWidgetSignal videoSignal)
		{
			var intent = new Intent(Activity, typeof(VideoActivity));
			var videoUrl = GetVideoPlayerUrl(videoSignal);
			intent.PutExtra("intent_key_video_uri", videoUrl);

			StopAudioPlayerIfNeeded();
			StartActivity(intent);
		}

		/// <summary>
		/// Local videos resolve against the package folder, remote videos use their URL, and any
		/// other signal type throws ArgumentException.
		/// </summary>
		static string GetVideoPlayerUrl(MediaWidgetSignal videoSignal)
		{
			switch (videoSignal)
			{
				case VideoWidgetSignal video:
					return TORDENIAApplication.GetPackageFolderPath() + video.Widget.FilePath;
				case RemoteVideoWidgetSignal remoteVideo:
					return remoteVideo.Url;
				default:
					throw new ArgumentException(
						$"Couldn't extract video url from {nameof(MediaWidgetSignal)}: {videoSignal?.GetType()}");
			}
		}

		void ApplyTextColors(Color color)
		{
			NoNetworkLabel.SetTextColor(color);
			DownloadPageHintLabel.SetTextColor(color);
		}

		ZoomedPageRegion CreatePageScreenArgs(PhotoViewAttacher.ScaleStateChangedEventArgs eventArgs)
		{
			var isTopAligned = _entireImageTopOffset < _entireImageLeftOffset;

			return new ZoomedPageRegion(
				isTopAligned, eventArgs.Scale, -eventArgs.X, -eventArgs.Y, EntireImageView.Width, EntireImageView.Height);
		}

		/// <summary>
		/// Virtual hook that re-enables horizontal dragging when a pinch starts.
		/// </summary>
		protected virtual void HandleScaleBegin(PhotoViewAttacher.ScaleStateChangedEventArgs args)
		{
			EntireImageView.SetHorizontalDragEnabled(true);
		}

		/// <summary>
		/// Passes the final pinch scale to the hotzones so they can follow the zoom.
		/// </summary>
		protected virtual void HandleScaleEnd(PhotoViewAttacher.ScaleStateChangedEventArgs eventArgs)
		{
			ViewModel.HotzonesViewModel.ZoomScale = eventArgs.Scale;
		}

		FuncEqualityComparer<PhotoViewAttacher.ScaleStateChangedEventArgs> GetScaleArgsComparer()
		{
			return new FuncEqualityComparer<PhotoViewAttacher.ScaleStateChangedEventArgs>((lhs, rhs) =>
				lhs.X.NearlyEquals(rhs.X) && lhs.Y.NearlyEquals(rhs.Y) && rhs.Scale.NearlyEquals(lhs.Scale));
		}

		void HandleDoubleTap(PhotoViewAttacher.TappedEventArgs args)
		{
			if (ViewModel.IsSinglePage)
			{
				var zoomScale = EntireImageView.GetScale() > 1 
					? 1f 
					: Math.Min(4f, GetMaximumZoomScale());
				EntireImageView.SetScale(zoomScale, args.X, args.Y, true);
			}
			else
			{
				HandleZoomToPageHalf(args);
			}
		}

		/// <summary>
		/// Alternates between fit (scale 1) and a half-page zoom pivoted at the tapped side.
		/// </summary>
		void HandleZoomToPageHalf(PhotoViewAttacher.TappedEventArgs args)
		{
			// by default a doubletap will zoom into the photo, but we need to zoom
			// out first if we are already zoomed.
			var isZoomed = EntireImageView.GetScale() > 1f;

			EntireImageView.SetZoomTransitionDuration(ImageZoomDuration);
			EntireImageView.SetScale(
				isZoomed ? 1 : CalcDoubleTapZoomScale(), GetDoubleTapCenterX(args), args.Y, true);

			// The 400 ms delay outlasts the 300 ms transition. Horizontal drag ends up enabled
			// after zooming out and disabled while one half fills the screen.
			EntireImageView.PostDelayed(
				() => EntireImageView.SetHorizontalDragEnabled(isZoomed), 400);
		}

		float CalcDoubleTapZoomScale()
		{
			var drawable = EntireImageView.Drawable;
			if (drawable != null)
			{
				return CalcDoubleTapZoomScale(drawable);
			}

			return 1;
		}

		/// <summary>
		/// Fits the image to the screen height, then returns the scale at which half of that width
		/// spans the screen. For example, with a 2400x1080 screen and 1600x1100 bounds, the fitted
		/// width is about 1570.9, half of it about 785.5, and the zoom about 3.06.
		/// </summary>
		float CalcDoubleTapZoomScale(Drawable drawable)
		{
			// an image with a top offset is not scaled into view; use a scale of 2.
			if (HasPageImageTopOffset())
			{
				return 2;
			}

			var bounds = drawable.Bounds;
			var imageHeightScaled = (float) _displayMetrics.HeightPixels / (float) bounds.Height() * bounds.Width();
			var zoom = _displayMetrics.WidthPixels / (imageHeightScaled / 2);
			return zoom;
		}

		/// <summary>
		/// A positive y translation means the image sits below the top edge of the view.
		/// </summary>
		bool HasPageImageTopOffset()
		{
			var values = new float[9];
			EntireImageView.GetDisplayMatrix().GetValues(values);

			return values[5] > 0;
		}

		/// <summary>
		/// A tap on the left half pivots at x = 0 and one on the right half at the screen width.
		/// For example, with width 1080 a tap at x = 300 gives 0.
		/// </summary>
		int GetDoubleTapCenterX(PhotoViewAttacher.TappedEventArgs args)
		{
			return args.X < _displayMetrics.WidthPixels / 2 ? 0 : _displayMetrics.WidthPixels;
		}

		/// <summary>
		/// The player is paused, not released, so it can be stopped later by a new signal or
		/// OnDestroy.
		/// </summary>
		void HandlePageSwipedOffScreen()
		{
			_audioPlayer?.Pause();
			EntireImageView.SetScale(1);
			KeepScreenOn(false);
		}

		#endregion

		#region fragment lifecycle methods

		public override void OnStop()
		{
			base.OnStop();
			KeepScreenOn(false);
		}

		/// <summary>
		/// Releases the player and its controller and clears the bitmap so it is no longer held by
		/// the view.
		/// </summary>
		public override void OnDestroy()
		{
			base.OnDestroy();
			StopAudioPlayerIfNeeded();
			RemoveAudioMediaController();
			EntireImageView?.SetImageBitmapClean(null);
		}

		#endregion

		#region IPageView implementation

		/// <summary>
		/// Shadows the framework hint with a reactive property; only real changes notify, so a
		/// repeated false does not retrigger the off-screen handling.
		/// </summary>
		public override bool UserVisibleHint
		{
			get { return _userVisibleHint; }
			set { this.RaiseAndSetIfChanged(ref _userVisibleHint, value); }
		}

		#endregion

		#region properties

		protected HotzonesContainerView HotzonesContainerView { get; set; }

		protected PhotoView EntireImageView { get; set; }

		ProgressBar ProgressIndicator { get; set; }

		View DownloadPageButtonLayout { get; set; }

		Button DownloadPageButton { get; set; }

		TextView DownloadPageHintLabel { get; set; }

		TextView NoNetworkLabel { get; set; }

		/// <summary>
		/// Layout that must contain the progress, download and no-network views looked up in
		/// OnLoadView.
		/// </summary>
		protected override int LayoutResId => Resource.Layout.page_fragment;

		#endregion
	}
}
