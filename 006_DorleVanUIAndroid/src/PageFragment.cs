/*
 * Shows one reader page (one page or a spread) in a zoomable PhotoView, with a hotzone overlay,
 * download and no-network overlays, and in-place audio or separate-activity video for media
 * widgets. Pages arrive as JSON in the fragment arguments and are turned into a PageViewModel in
 * CreateViewModel, which reads the display metrics stored during OnLoadView, so OnLoadView must
 * run first. OnViewModelAttached forwards image taps and matrix changes to the hotzone overlay,
 * loads the page bitmap, and binds view-model flags to view visibility and colour. Zoom offsets
 * are shared through fields set when a bitmap is shown, and the single audio player lives in
 * _audioPlayer until it is stopped, swiped away or the fragment is destroyed.
 */
using Android.Content;
using Android.Content.Res;
using Android.Media;
using Android.Renderscripts;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.Fragment.App;
using Android.Widget;
using Genesis.Logging;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Newtonsoft.Json;
using DorleVan.Shared;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.ViewModels.Factories;
using DorleVan.UI.Resources;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Android.Views;
using DorleVan.Utility;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Graphics.Drawables;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using XamarinAndroidPhotoViewer;
using System.Linq;
using static XamarinAndroidPhotoViewer.PhotoViewAttacher;
using Java.Lang;
using Plugin.CurrentActivity;
using Uri = Android.Net.Uri;

namespace DorleVan.UI.Android
{
  public class PageFragment : FragmentBase<IPageViewModel>
  {
    /// <summary>
    /// Screen size captured in OnLoadView; used to size the hotzones and for the double-tap zoom
    /// and centre calculations.
    /// </summary>
    protected DisplayMetrics _displayMetrics;
    /// <summary>
    /// Horizontal and vertical translation of the page image as fitted, recorded each time a bitmap
    /// is shown; a positive value means an empty band on that side.
    /// </summary>
    protected float _entireImageLeftOffset;
    protected float _entireImageTopOffset;
    /// <summary>
    /// Key under which the pages are stored as JSON in the arguments bundle.
    /// </summary>
    private const string BundleKeyPages = "bundle_key_pages";
    /// <summary>
    /// Milliseconds for the double-tap zoom animation, also the base of the delay before horizontal
    /// dragging is toggled.
    /// </summary>
    private const int ImageZoomDuration = 300;
    /// <summary>
    /// Non-null only while an audio widget is active; StopAudioPlayer releases it and sets it back
    /// to null.
    /// </summary>
    private MediaPlayer _audioPlayer;
    private HideableMediaController _audioMediaController;
    /// <summary>
    /// Backing field for UserVisibleHint so that changes raise property notifications.
    /// </summary>
    private bool _userVisibleHint;

    /// <summary>
    /// Passes the Java class name of this type, so Instantiate builds a plain PageFragment;
    /// subclasses use the protected overload with their own name.
    /// </summary>
    public static PageFragment InstantiateWithPages(Context context, Page[] pages)
    {
      return InstantiateWithPages(context, pages, Class.FromType(typeof(PageFragment)).Name);
    }

    /// <summary>
    /// The pages go into the arguments bundle as a JSON string, and Android restores arguments when
    /// it recreates the fragment, so CreateViewModel can always rebuild them. The cast throws if
    /// fragmentName does not name a PageFragment type.
    /// </summary>
    protected static PageFragment InstantiateWithPages(Context context, Page[] pages, string fragmentName)
    {
      PageFragment fragment = (PageFragment)Instantiate(context, fragmentName);
      Bundle arguments = new Bundle();
      var pagesArray = pages.ToSoftCopiedList();
      arguments.PutString(BundleKeyPages, JsonConvert.SerializeObject(pagesArray));
      fragment.Arguments = arguments;
      return fragment;
    }

    public PageFragment()
    {
    }

    public PageFragment(IntPtr handle, JniHandleOwnership ownership)
      : base(handle, ownership)
    {
    }

    /// <summary>
    /// The hotzone view model receives the screen width and height in pixels; _displayMetrics is
    /// null here unless InitDisplayMetrics has already run. The perf block logs how long
    /// construction took.
    /// </summary>
    protected override IPageViewModel CreateViewModel()
    {
      using (var performanceBlock = this.Logger().Perf("Create PageViewModel"))
      {
        Page[] pages = JsonConvert.DeserializeObject<Page[]>(Arguments.GetString(BundleKeyPages));
        return new PageViewModel(
          pages,
          new HotzonesViewModel(
            pages,
            _displayMetrics.WidthPixels,
            _displayMetrics.HeightPixels));
      }
    }

    /// <summary>
    /// Order matters: metrics come first, and the progress bar and button must be found before
    /// InitColors tints them. The image view is added before the hotzone view, so hotzones draw
    /// above the page, and the two overlays are then brought in front of both.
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

    private void InitDisplayMetrics()
    {
      _displayMetrics = Resources.DisplayMetrics;
    }

    private void InitProgressIndicator()
    {
      ProgressIndicator = Layout.FindViewById<ProgressBar>(Resource.Id.page_progress_indicator);
    }

    private void InitEntireImageView()
    {
      EntireImageView = new PhotoView(Layout.Context);
      EntireImageView.SetMaxScale(GetMaximumZoomScale());
      Layout.AddView(EntireImageView);
    }

    /// <summary>
    /// Picks one of four branding limits by phone or tablet and by orientation. It is read again on
    /// every call, so a double tap uses the limit for the current orientation.
    /// </summary>
    private float GetMaximumZoomScale()
    {
      IAppSettingsRepository settings = Locator.Current.GetService<IAppSettingsRepository>();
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

    private void InitHotzonesContainerView()
    {
        HotzonesContainerView = new HotzonesContainerView(Activity, false);
        Layout.AddView(HotzonesContainerView);
    }

    private void InitDownloadPageButtonLayout()
    {
      DownloadPageButtonLayout = Layout.FindViewById(Resource.Id.layout_reader_download_page_overlay);
      DownloadPageButton = Layout.FindViewById<Button>(Resource.Id.button_reader_download_page);
      DownloadPageButton.Text = Translations.button_text_reader_download_page;
      DownloadPageHintLabel = Layout.FindViewById<TextView>(Resource.Id.label_reader_download_page_hint);
      DownloadPageHintLabel.Text = Translations.reader_download_page_hint;
      Layout.BringChildToFront(DownloadPageButtonLayout);
    }

    private void InitNoNetworkLabel()
    {
      NoNetworkLabel = Layout.FindViewById<TextView>(Resource.Id.label_reader_no_internet);
      NoNetworkLabel.Text = Translations.alert_dialog_no_internet_connection_message;
      Layout.BringChildToFront(NoNetworkLabel);
    }

    private void InitColors()
    {
      ProgressIndicator.IndeterminateTintList = ColorStateList.ValueOf(ColorsDictionary.ButtonPrimaryBackground.ToAndroid());
      DownloadPageButton.ApplyPrimaryColors();
    }

    /// <summary>
    /// Single taps on the image go to the hotzones, and each matrix change moves the hotzone
    /// overlay with the pan and zoom. The remaining bindings are set up on the binding scheduler,
    /// and their UI updates return to the main scheduler.
    /// </summary>
    protected override void OnViewModelAttached(CompositeDisposable disposables)
    {
      HotzonesContainerView.ViewModel = ViewModel.HotzonesViewModel;
      HotzonesContainerView.SetSingleTaps(Observable.FromEventPattern<TappedEventArgs>(EntireImageView, nameof(EntireImageView.SingleTapped))).DisposeWith(disposables);
      Observable.FromEventPattern<MatrixChangedEventArgs>(EntireImageView, nameof(EntireImageView.MatrixChanged))
        .SubscribeSafe(x => HotzonesContainerView.ApplyMatrixChange(x.EventArgs))
        .DisposeWith(disposables);

      Schedulers.BindingScheduler.Schedule(() =>
      {
        // PageImageProvider receives both loaders. DoOnError sits before the retry, so
        // HandlePageLoadFailed runs for every failure, including an OutOfMemoryError that is
        // retried after 100 ms on the binding scheduler. CatchAndLogException then stops a
        // remaining error from reaching the subscriber.
        new PageImageProvider()
          .GetPageImage(
          ViewModel, GetThumbnailImage, GetEntirePageImage)
          .DoOnError(_ => HandlePageLoadFailed())
          .RetryAfterDelay<Bitmap, OutOfMemoryError>(TimeSpan.FromMilliseconds(100), 1, Schedulers.BindingScheduler)
          .CatchAndLogException()
          .ObserveOn(Schedulers.MainScheduler)
          .SubscribeSafe(HandleSetEntirePageBitmap)
          .DisposeWith(disposables);

        this.WhenAnyObservable(x => x.ViewModel.ToggleMediaWidgetSignals)
          .ObserveOn(Schedulers.MainScheduler)
          .SubscribeSafe(x => ToggleMediaWidget(x, disposables))
          .DisposeWith(disposables);

        this.WhenAnyValue(x => x.ViewModel.UseDarkText)
          .Select(useDark => useDark ? Color.Black : Color.White)
          .ObserveOn(Schedulers.MainScheduler)
          .SubscribeSafe(ApplyTextColors)
          .DisposeWith(disposables);

        // Only the false values pass, so this fires when the page leaves the screen.
        this.WhenAnyValue(x => x.UserVisibleHint)
          .WhereIsFalse()
          .ObserveOn(Schedulers.MainScheduler)
          .SubscribeSafe(_ => HandlePageSwipedOffScreen())
          .DisposeWith(disposables);

        // A false flag hides the view with Gone, which takes it out of the layout.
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
    /// Thumbnails are read unencrypted and full page images encrypted; the page loader is virtual
    /// so subclasses can load differently.
    /// </summary>
    private static Bitmap GetThumbnailImage(IList<string> thumbnailPaths)
    {
      return thumbnailPaths.GetMergedBitmap(isEncrypted: false);
    }

    protected virtual Bitmap GetEntirePageImage(IList<string> pagePaths)
    {
      return pagePaths.GetMergedBitmap(isEncrypted: true);
    }

    /// <summary>
    /// A null display rect means no image has been laid out yet, so there is no zoom to keep, and
    /// the bitmap just fades in.
    /// </summary>
    private void HandleSetEntirePageBitmap(Bitmap bitmap)
    {
      var displayRect = EntireImageView.GetDisplayRect();
      if (displayRect == null)
      {
        EntireImageView.SetImageBitmapCleanWithFadeAnimation(bitmap);
        return;
      }

      InitOffsetsAndSetEntirePageBitmap(bitmap, displayRect);
    }

    /// <summary>
    /// Scale and position are read before the swap so that a zoomed view survives replacing one
    /// bitmap with another. Example: at scale 2 with display left -300 and top -400, the offsets of
    /// the newly fitted image are stored, then the matrix is rewritten to scale 2 and translation
    /// -300, -400. At scale 1 or below, the fitted matrix is left as is.
    /// </summary>
    private void InitOffsetsAndSetEntirePageBitmap(Bitmap bitmap, RectF displayRect)
    {
      float imageScale = EntireImageView.GetScale();
      float displayLeft = displayRect.Left;
      float displayTop = displayRect.Top;
      EntireImageView.SetImageBitmapClean(bitmap);

      var valuesArray = new float[9];
      var displayMatrix = EntireImageView.GetDisplayMatrix();
      displayMatrix.GetValues(valuesArray);
      _entireImageLeftOffset = valuesArray[Matrix.MtransX];
      _entireImageTopOffset = valuesArray[Matrix.MtransY];

      if (imageScale > 1f)
      {
        valuesArray[Matrix.MscaleX] = imageScale;
        valuesArray[Matrix.MscaleY] = imageScale;
        valuesArray[Matrix.MtransX] = displayLeft;
        valuesArray[Matrix.MtransY] = displayTop;
        displayMatrix.SetValues(valuesArray);
        EntireImageView.SetDisplayMatrix(displayMatrix);
      }
    }

    /// <summary>
    /// The dialog appears only while ReaderActivity is the current activity. The forced full
    /// collection frees memory before the retry.
    /// </summary>
    private void HandlePageLoadFailed()
    {
      if (CrossCurrentActivity.Current.Activity is ReaderActivity)
      {
        ViewModel.ShowPageLoadFailedDialogAsync();
      }

      System.GC.Collect(System.GC.MaxGeneration, GCCollectionMode.Forced);
    }

    /// <summary>
    /// Widget types other than "audio", "video" and "remote_video_intern" are ignored.
    /// </summary>
    private void ToggleMediaWidget(MediaWidgetSignal widgetSignal, CompositeDisposable disposables)
    {
      if (widgetSignal.Widget.Type == "audio")
      {
        ToggleAudioView(widgetSignal, disposables);
      }
      else if (widgetSignal.Widget.Type == "video"
        || widgetSignal.Widget.Type == "remote_video_intern")
      {
        ShowVideoView(widgetSignal);
      }
    }

    /// <summary>
    /// Any running player is stopped first, so at most one audio widget plays, and the screen stays
    /// on while it plays.
    /// </summary>
    private void ToggleAudioView(MediaWidgetSignal widgetSignal, CompositeDisposable disposables)
    {
      if (widgetSignal.ShouldShow)
      {
        KeepScreenOn(true);
        StopAudioPlayerIfNeeded();
        StartAudioPlayer(widgetSignal.Widget, disposables);
      }
      else
      {
        // A hide signal may arrive with no player playing, so the player is stopped only if one
        // exists.
        KeepScreenOn(false);
        StopAudioPlayerIfNeeded();
      }
    }

    /// <summary>
    /// Activity is null once the fragment is detached, and failures are only logged, so this never
    /// throws to its callers.
    /// </summary>
    private void KeepScreenOn(bool shouldKeepOn)
    {
      try
      {
        FragmentActivity activity = Activity;
        if (activity is null)
        {
          return;
        }

        activity.KeepScreenOn(shouldKeepOn);
      } 
      catch (System.Exception exception)
      {
        this.Logger().Warn($"Couldn't keep screen on: {shouldKeepOn}", exception);
      }
    }

    private void StopAudioPlayerIfNeeded()
    {
      if (_audioPlayer != null)
      {
        StopAudioPlayer();
      }
    }

    /// <summary>
    /// Needs a non-null _audioPlayer. The controller goes first, then Stop, Reset and Release, and
    /// the field is nulled so later StopAudioPlayerIfNeeded calls skip it.
    /// </summary>
    private void StopAudioPlayer()
    {
      RemoveAudioMediaController();
      _audioPlayer.Stop();
      _audioPlayer.Reset();
      _audioPlayer.Release();
      _audioPlayer = null;
    }
    
    private void RemoveAudioMediaController()
    {
      if (_audioMediaController != null)
      {
        // Hiding was blocked when the controller was created, so it must be allowed before Hide
        // works.
        _audioMediaController.IsHidingAllowed = true;
        _audioMediaController.Hide();
        _audioMediaController = null;
      }
    }

    /// <summary>
    /// Playback starts from the Prepared event after PrepareAsync finishes, and that subscription
    /// lives in the view-model disposables. Showing the controller is posted to Layout so it runs
    /// after the current UI work.
    /// </summary>
    private void StartAudioPlayer(Widget widget, CompositeDisposable disposables)
    {
      _audioPlayer = new MediaPlayer();
      _audioPlayer.SetDataSource(widget.FilePath);
      _audioPlayer.PrepareAsync();

      _audioMediaController = new HideableMediaController(Activity);
      _audioMediaController.IsHidingAllowed = false;
      _audioMediaController.SetAnchorView(Layout);
      _audioMediaController.SetMediaPlayer(new MediaPlayerControl(_audioPlayer));

      _audioPlayer
        .DisposableEvents(nameof(_audioPlayer.Prepared), (_, __) => _audioPlayer.Start())
        .DisposeWith(disposables);

      Layout.Post(() => _audioMediaController.Show());
    }

    /// <summary>
    /// Audio is stopped before the video activity opens so the two do not play together.
    /// </summary>
    private void ShowVideoView(MediaWidgetSignal videoSignal)
    {
      Intent showVideoActivity = new Intent(Activity, typeof(VideoActivity));
      showVideoActivity.PutExtra("intent_key_video_uri", GetVideoPlayerUrl(videoSignal));
      StopAudioPlayerIfNeeded();
      StartActivity(showVideoActivity);
    }

    /// <summary>
    /// A local video gives its file path, a remote one its Url. Any other signal class throws
    /// ArgumentException, even when its widget type routed it here.
    /// </summary>
    private static string GetVideoPlayerUrl(MediaWidgetSignal videoSignal)
    {
      const string typeName = nameof(MediaWidgetSignal);

      switch (videoSignal)
      {
        case VideoWidgetSignal localVideo:
          return localVideo.Widget.FilePath;
        case RemoteVideoWidgetSignal remoteVideoWidgetSignal:
          return remoteVideoWidgetSignal.Url;
        default:
          throw new ArgumentException($"Couldn't extract video url from {typeName}: {videoSignal?.GetType()}");
      }
    }

    private void ApplyTextColors(Color color)
    {
      NoNetworkLabel.SetTextColor(color);
      DownloadPageHintLabel.SetTextColor(color);
    }

    private ZoomedPageRegion CreatePageScreenArgs(ScaleStateChangedEventArgs eventArgs)
    {
      // The flag is ZoomedPageRegion's top-aligned case: an image letterboxed left and right (its
      // left offset exceeds its top offset) fills the height. Equal offsets take the width case.
      bool isTopAligned = _entireImageTopOffset < _entireImageLeftOffset;
      // X and Y from the scale event are negated before being handed on.
      return new ZoomedPageRegion(
        isTopAligned,
        eventArgs.Scale,
        -eventArgs.X,
        -eventArgs.Y,
        EntireImageView.Width,
        EntireImageView.Height);
    }

    /// <summary>
    /// Starting a scale allows horizontal dragging again, which HandleZoomToPageHalf may have
    /// turned off.
    /// </summary>
    protected virtual void HandleScaleBegin(ScaleStateChangedEventArgs args)
    {
      EntireImageView.SetHorizontalDragEnabled(true);
    }

    /// <summary>
    /// The final scale is stored on the hotzone view model.
    /// </summary>
    protected virtual void HandleScaleEnd(ScaleStateChangedEventArgs eventArgs)
    {
      ViewModel.HotzonesViewModel.ZoomScale = eventArgs.Scale;
    }

    /// <summary>
    /// Treats two scale events as equal when X, Y and scale all nearly match.
    /// </summary>
    private FuncEqualityComparer<ScaleStateChangedEventArgs> GetScaleArgsComparer()
    {
      return new FuncEqualityComparer<ScaleStateChangedEventArgs>(
        (lhs, rhs) => lhs.X.NearlyEquals(rhs.X)
                      && lhs.Y.NearlyEquals(rhs.Y)
                      && lhs.Scale.NearlyEquals(rhs.Scale));
    }

    /// <summary>
    /// Single pages toggle between fitted and zoomed around the tap. The zoom is the maximum
    /// allowed, capped at 4: a limit of 6 gives 4, a limit of 3 gives 3.
    /// </summary>
    private void HandleDoubleTap(TappedEventArgs args)
    {
      if (ViewModel.IsSinglePage)
      {
        EntireImageView.SetScale(
          EntireImageView.GetScale() > 1f
            ? 1f
            : System.Math.Min(4.0f, GetMaximumZoomScale()),
          args.X, args.Y, animate: true);
        return;
      }

      HandleZoomToPageHalf(args);
    }

    /// <summary>
    /// On a spread, zooming in centres on the tapped half, and dragging is turned off after the
    /// animation and 100 ms more, keeping the view on that half. Zooming out turns dragging back
    /// on.
    /// </summary>
    private void HandleZoomToPageHalf(TappedEventArgs args)
    {
      bool isZoomed = EntireImageView.GetScale() > 1f;
      EntireImageView.SetZoomTransitionDuration(ImageZoomDuration);
      EntireImageView.SetScale(
        isZoomed ? 1f : CalcDoubleTapZoomScale(),
        GetDoubleTapCenterX(args), args.Y,
        animate: true);

      EntireImageView.PostDelayed(() => EntireImageView.SetHorizontalDragEnabled(isZoomed), ImageZoomDuration + 100);
    }

    private float CalcDoubleTapZoomScale()
    {
      Drawable imageDrawable = EntireImageView.Drawable;
      return imageDrawable == null
        ? 1f
        : CalcDoubleTapZoomScale(imageDrawable);
    }

    /// <summary>
    /// A page with a band above it (fitted to the width) gets a fixed scale of 2. Otherwise the
    /// scale makes half the height-fitted image fill the screen width. Example: screen 1920x1080
    /// and bounds 2000x1400 give 1080/1400*2000 ≈ 1543 wide, half ≈ 771, so the scale is 1920/771 ≈
    /// 2.49.
    /// </summary>
    private float CalcDoubleTapZoomScale(Drawable drawable)
    {
      if (HasPageImageTopOffset())
      {
        return 2f;
      }

      Rect bounds = drawable.Bounds;
      float imageWidthAtZoomScaleOfScreenWidth = (float)(_displayMetrics.HeightPixels) / bounds.Height() * bounds.Width();
      return _displayMetrics.WidthPixels / (imageWidthAtZoomScaleOfScreenWidth / 2.0f);
    }

    /// <summary>
    /// A positive vertical translation means there is empty space above the image.
    /// </summary>
    private bool HasPageImageTopOffset()
    {
      var valuesArray = new float[9];
      EntireImageView.GetDisplayMatrix().GetValues(valuesArray);
      return valuesArray[Matrix.MtransY] > 0;
    }

    /// <summary>
    /// The zoom centre snaps to the left or right screen edge. On a screen 1080 px wide, a tap at X
    /// 300 gives 0 and a tap at X 700 gives 1080.
    /// </summary>
    private int GetDoubleTapCenterX(TappedEventArgs args)
    {
      return args.X < _displayMetrics.WidthPixels / 2
        ? 0
        : _displayMetrics.WidthPixels;
    }

    /// <summary>
    /// Audio is paused rather than released, so the player still exists if the page comes back into
    /// view.
    /// </summary>
    private void HandlePageSwipedOffScreen()
    {
      _audioPlayer?.Pause();
      EntireImageView.SetScale(1f);
      KeepScreenOn(false);
    }

    /// <summary>
    /// The screen is not kept on while the fragment is stopped.
    /// </summary>
    public override void OnStop()
    {
      base.OnStop();
      KeepScreenOn(false);
    }

    /// <summary>
    /// The player is released here. The bitmap is cleared so the page image can be reclaimed.
    /// </summary>
    public override void OnDestroy()
    {
      base.OnDestroy();
      StopAudioPlayerIfNeeded();
      RemoveAudioMediaController();
      EntireImageView?.SetImageBitmapClean(null);
    }

    protected HotzonesContainerView HotzonesContainerView { get; set; }

    protected PhotoView EntireImageView { get; set; }

    private ProgressBar ProgressIndicator { get; set; }

    private View DownloadPageButtonLayout { get; set; }

    private Button DownloadPageButton { get; set; }

    private TextView DownloadPageHintLabel { get; set; }

    private TextView NoNetworkLabel { get; set; }

    /// <summary>
    /// Overridden so that changes raise notifications that WhenAnyValue can observe; the getter
    /// returns only the backing field.
    /// </summary>
    public override bool UserVisibleHint
    {
      get =>
        _userVisibleHint;
      set =>
        this.RaiseAndSetIfChanged(ref _userVisibleHint, value);
    }

    /// <summary>
    /// Layout resource for the page; the views looked up in OnLoadView come from it.
    /// </summary>
    protected override int LayoutResId =>
      Resource.Layout.layout_reader_page;
  }
}
