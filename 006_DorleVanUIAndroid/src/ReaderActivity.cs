/*
 * Hosts the edition reader in a view pager of pages, with a pull-down view at the top and a bottom
 * navigation bar. It reads the cover, authorization and opening source from the intent, and these
 * feed the view model it creates. After the view model is attached, swipes and button taps are
 * wired to view-model actions. Pages, jump positions, seek-bar progress, background colour and
 * progress visibility are bound to the views, and handlers are registered that show help overlays.
 * On activation, downloading of the edition files starts. Closing runs through the view model, and
 * Finish adds a flip-down exit animation.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using FFImageLoading;
using Genesis.Logging;
using XamarinAndroidPhotoViewer;
using DorleVan.Shared;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Editions;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Android.Views;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Utils;
using System.Collections.Generic;
using Android.Graphics;
using System.Threading.Tasks;
using Android.Content.PM;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using DorleVan.Shared.ViewModels;
using DorleVan.UI.Android.Services.Navigation;
using DorleVan.UI.Resources;
using DorleVan.Utility.ReactiveUI;
using ReactiveUI;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace DorleVan.UI.Android
{
    /// <summary>
    /// Because screen size and orientation changes are declared handled, rotation does not recreate
    /// the activity; OnConfigurationChanged refreshes orientation and pages instead.
    /// </summary>
    [Activity(Label = "ReaderActivity", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.Orientation)]
    public class ReaderActivity : ActivityBase<IReaderViewModel>
    {
        /// <summary>
        /// Extra keys read in OnCreate: the cover is parsed without a null check, while a missing
        /// authorization leaves _authorization null.
        /// </summary>
        public const string IntentKeyCover = "intent_key_cover";
        public const string IntentKeyAuthorization = "intent_key_authorization";
            
        private global::Android.Views.ViewGroup LayoutContainer { get; set; }
        private ProgressBar ProgressIndicator { get; set; }
        private ObservableViewPager ViewPager { get; set; }
        private PullDownView PullDownView { get; set; }
        private AnimatingProgressBar DownloadBar { get; set; }
        private ReaderBottomNavigationView BottomNavigationView { get; set; }
            
        private Cover _cover;
        private string _openedFrom;
        private EditionAuthorizeResponse _authorization;
        private ReaderViewPagerAdapter _adapter;

        protected override int LayoutResId => Resource.Layout.reader;

        protected override IReaderViewModel CreateViewModel()
        {
            // The perf scope is disposed when the method returns, so it times just the view model
            // construction.
            using var _ = LoggerService.Current.GetLogger(GetType()).Perf($"Create {typeof(ReaderViewModel).FullName}");

            return new ReaderViewModel(_cover, _authorization, _openedFrom);
        }

        protected override void OptOutEdgeToEdgeEnforcement()
        {
            base.OptOutEdgeToEdgeEnforcement();
            UiUtils.SetStatusBarTransparent(this);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The fields are filled before base.OnCreate runs, so they are already set for
            // CreateViewModel, which reads them.
            var authorizationJson = Intent.GetStringExtra(IntentKeyAuthorization);
            _authorization = authorizationJson == null ? null : EditionAuthorizeResponse.FromJson(authorizationJson);
            _cover = Cover.FromJson(Intent.GetStringExtra(IntentKeyCover));
            _openedFrom = Intent.GetStringExtra("intent_key_opened_from");
            base.OnCreate(savedInstanceState);
        }

        protected override void ApplyScreenOrientation()
        {
            UiUtils.ApplyReaderScreenOrientation(this);
        }

        protected override void OnLoadView(CompositeDisposable disposables)
        {
            // Views are looked up before InitColors, which tints ProgressIndicator and
            // DownloadBar. Accessibility is set up last because it subscribes to the bottom bar
            // and touches the pager and pull-down view.
            InitContainerLayout();
            InitProgressIndicator();
            InitPullDownLayout();
            InitViewPager();
            InitDownloadBar();
            InitBottomNavigationView();
            InitColors();
            SetupAccessibilityIfNeeded(disposables);
        }

        private void InitContainerLayout()
        {
            LayoutContainer = FindViewById<ViewGroup>(Resource.Id.LayoutContainer);
        }
        
        private void InitProgressIndicator()
        {
            ProgressIndicator = FindViewById<ProgressBar>(Resource.Id.progressIndicator);
        }

        private void InitPullDownLayout()
        {
            PullDownView = FindViewById<PullDownView>(Resource.Id.pullDownLayout);
            PullDownView.Cover = _cover;
            PullDownView.OpenedFrom = _openedFrom;
            PullDownView.Visibility = ViewStates.Invisible;
            // Posted so Height is known after layout; the view stays invisible until it has been
            // moved fully above the screen, so it never shows in place first.
            PullDownView.Post(() =>
            {
                PullDownView.TranslationY = -PullDownView.Height;
                PullDownView.Visibility = ViewStates.Visible;
            });
        }

        private void InitViewPager()
        {
            ViewPager = FindViewById<ObservableViewPager>(Resource.Id.lockedViewPager);
            _adapter = new ReaderViewPagerAdapter(this, SupportFragmentManager, _cover.Title, _cover.IsLandscapeSinglePage);
            ViewPager.Adapter = _adapter;
        }

        private void InitDownloadBar()
        {
            DownloadBar = FindViewById<AnimatingProgressBar>(Resource.Id.progessBarDownload);
            // Progress is shown as a percentage out of 100.
            DownloadBar.Max = 100;
        }

        private void InitBottomNavigationView()
        {
            BottomNavigationView = FindViewById<ReaderBottomNavigationView>(Resource.Id.bottomNavigationView);
            BottomNavigationView.Cover = _cover;
            BottomNavigationView.Visibility = ViewStates.Invisible;
            // Same pattern as the pull-down view: it is shifted down by its bar height after
            // layout before becoming visible.
            BottomNavigationView.Post(() =>
            {
                BottomNavigationView.TranslationY = BottomNavigationView.BarHeight;
                BottomNavigationView.Visibility = ViewStates.Visible;
            });
        }

        private void InitColors()
        {
            // A single tint built from the primary button colour is shared by the indeterminate
            // spinner and the download bar.
            var colors = global::Android.Content.Res.ColorStateList.ValueOf(ColorsDictionary.ButtonPrimaryBackground.ToAndroid());
            ProgressIndicator.IndeterminateTintList = colors;
            DownloadBar.ProgressTintList = colors;
        }

        private void SetupAccessibilityIfNeeded(CompositeDisposable disposables)
        {
            if (this.IsVoiceOverRunning())
            {
                SetupAccessibility(disposables);
            }
        }
        
        private void SetupAccessibility(CompositeDisposable disposables)
        {
            // With a screen reader running, opening the bottom bar's sliding container emits false
            // and closing it emits true. These become visibility states, with Gone as the hidden
            // one, and are applied to both the pull-down view and the pager.
            Observable.Merge(
                    Observable.FromEventPattern(BottomNavigationView, nameof(BottomNavigationView.OnSlidingViewContainerOpen)).ToFalse(),
                    Observable.FromEventPattern(BottomNavigationView, nameof(BottomNavigationView.OnClose)).ToTrue()
                )
                .ToVisibility(ViewStates.Gone)
                .Do(x => PullDownView.Visibility = x)
                .Do(x => ViewPager.Visibility = x)
                .SubscribeSafe()
                .DisposeWith(disposables);
        }

        protected override void OnViewModelAttached(CompositeDisposable disposables)
        {
            Shared.Utils.Schedulers.MainScheduler.Schedule(() =>
            {
                ViewModel.DeviceOrientation = UiUtils.GetDeviceOrientation(this);
                // Waits for the first non-negative initial position, then reports the pager's
                // PageSelected positions through GetSelectedPagePosition.
                ViewModel.SelectedPagePosition = this.WhenAnyObservable(x => x.ViewModel.InitialPagePosition)
                    .WhereGreaterEqualZero()
                    .FirstAsync()
                    .SelectMany(GetSelectedPagePosition);
                
                // Swiping up or down on the pager toggles the navigation views.
                Observable.Merge(
                    Observable.FromEventPattern(ViewPager, nameof(ViewPager.OnSwipedUp)),
                    Observable.FromEventPattern(ViewPager, nameof(ViewPager.OnSwipedDown))
                ).SubscribeSafe(_ => ViewModel.ToggleNavigationViews()).DisposeWith(disposables);
                
                Observable.FromEventPattern(BottomNavigationView, nameof(BottomNavigationView.OnClose))
                    .ToSignal()
                    .InvokeCommand(ViewModel.CloseNavigationViewsCommand)
                    .DisposeWith(disposables);

                // The view model is null-checked here because the tap can arrive after it is gone.
                Observable.FromEventPattern(BottomNavigationView, nameof(BottomNavigationView.OnTapFab)).SubscribeSafe(_ => ViewModel?.ToggleNavigationViews()).DisposeWith(disposables);
            });
            
            Shared.Utils.Schedulers.BindingScheduler.Schedule(() =>
            {
                // The slide animation is skipped while a screen reader runs; SetupAccessibility
                // drives visibility instead.
                this.WhenAnyValue(x => x.ViewModel.ShowNavigationViews)
                    .Where(_ => !this.IsVoiceOverRunning())
                    .Subscribe(AnimateNavigationViews)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.Pages)
                    .WhereNotNull()
                    .Subscribe(SetPages)
                    .DisposeWith(disposables);

                // The initial position comes only once the pages are there; the jump is posted so
                // it follows their setting into the adapter.
                ViewModel.InitialPagePosition
                    .WhereGreaterEqualZero()
                    .FirstAsync()
                    .Subscribe(x => ViewPager.Post(() => ViewPager.SetCurrentItem(x, false)))
                    .DisposeWith(disposables);

                // Converts the jumped page to a seek-bar percentage: position 9 of 20 pages gives
                // 10 / 20, so 50. Math.Max keeps the ratio at most 1 when the adapter holds fewer
                // pages, e.g. position 0 with an empty adapter gives 1 / 1, so 100.
                this.WhenAnyValue(x => x.ViewModel.JumpedPagePosition)
                    .WhereGreaterEqualZero()
                    .Select(x => x + 1)
                    .Select(x => (float)x / Math.Max(_adapter.Count, x))
                    .Select(x => (int)(x * 100))
                    .BindTo(BottomNavigationView, x => x.PageSeekBarProgress)
                    .DisposeWith(disposables);

                // The jump is posted so it runs on the pager's message queue, and it happens
                // without a scroll animation.
                this.WhenAnyValue(x => x.ViewModel.JumpedPagePosition)
                    .WhereGreaterEqualZero()
                    .Subscribe(x => ViewPager.Post(() =>
                    {
                        ViewPager.SetCurrentItem(x, false);
                    }))
                    .DisposeWith(disposables);

                // A white-background setting maps to white, otherwise black, applied to the pager
                // on its next post.
                this.WhenAnyValue(x => x.ViewModel.IsBackgroundWhite)
                    .Select(x => x ? Color.White : Color.Black)
                    .Subscribe(x => ViewPager.Post(() => ViewPager.SetBackgroundColor(x)))
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.ShowProgressIndicator)
                    .ToVisibility()
                    .BindTo(ProgressIndicator, x => x.Visibility)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.ShowDownloadBar)
                    .ToVisibility()
                    .BindTo(DownloadBar, x => x.Visibility)
                    .DisposeWith(disposables);

                // Any close signal from the view model finishes the activity.
                ViewModel.CloseSignals
                    .Subscribe(_ => Finish())
                    .DisposeWith(disposables);

                // Each help interaction shows its overlay and completes once the overlay is closed.
                ViewModel.HelpForNavigationInteraction
                    .RegisterHandler(x => ShowHelpOverlayAsync(Translations.help_overlay_text_reader_navigation, Resource.Drawable.ic_interactive_guide_tap)
                        .ToObservable().Do(_ => x.SetOutput(System.Reactive.Unit.Default)))
                    .DisposeWith(disposables);

                ViewModel.HelpForPageJumpUndoInteraction
                    .RegisterHandler(x => ShowHelpOverlayAsync(Translations.help_overlay_text_reader_page_jump_undo, Resource.Drawable.ic_interactive_guide_undo)
                        .ToObservable().Do(_ => x.SetOutput(System.Reactive.Unit.Default)))
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Skips the first PageSelected when the initial position is not zero, because the
        /// programmatic jump to it raises one. At position 0 the pager already shows that item, and
        /// ViewPager raises no event for it, so nothing is skipped.
        /// </summary>
        private IObservable<int> GetSelectedPagePosition(int initialPagePosition)
        {
            var observable = Observable.FromEventPattern<ViewPager.PageSelectedEventArgs>(ViewPager, nameof(ViewPager.PageSelected))
                .Select(e => e.EventArgs.Position);

            return initialPagePosition == 0 ? observable : observable.Skip(1);
        }

        private void SetPages(IList<IPage> pages)
        {
            // Replacing the adapter's items is the only way pages reach the pager.
            _adapter.Items = pages;
        }
        
        /// <summary>
        /// True slides both navigation views into place; false slides them off-screen.
        /// </summary>
        private void AnimateNavigationViews(bool animateIn)
        {
            if (animateIn)
            {
                AnimateNavigationViewsIn();
                return;
            }
            AnimateNavigationViewsOut();
        }

        private void AnimateNavigationViewsIn()
        {
            // Both views animate back to zero offset over 300 ms, and the FAB is connected only
            // once the bar is in.
            PullDownView.Post(() => PullDownView.Animate().TranslationY(0).SetDuration(300));
            BottomNavigationView.Post(() =>
            {
                BottomNavigationView.Animate().TranslationY(0).SetDuration(300);
                BottomNavigationView.ConnectFab();
            });
        }
        
        private void AnimateNavigationViewsOut()
        {
            // Reverses the entry animation, moving the views to the same off-screen offsets used
            // at setup, and disconnects the FAB.
            PullDownView.Post(() => PullDownView.Animate().TranslationY(-PullDownView.Height).SetDuration(300));
            BottomNavigationView.Post(() =>
            {
                BottomNavigationView.Animate().TranslationY(BottomNavigationView.BarHeight).SetDuration(300);
                BottomNavigationView.DisconnectFab();
            });
        }
        
        private async Task ShowHelpOverlayAsync(string text, int iconResId)
        {
            // The overlay stays in the container only while ShowAsync is pending, and is removed
            // once it completes.
            var helpOverlay = HelpOverlay.Create(this, text, iconResId);
            LayoutContainer.AddView(helpOverlay);
            await helpOverlay.ShowAsync();
            LayoutContainer.RemoveView(helpOverlay);
        }

        protected override void OnViewModelActivated(CompositeDisposable disposables)
        {
            // Both the error handling and the download are tied to the activation disposables, so
            // they end with the activation.
            ViewModel.HandleEditionDownloadErrors().DisposeWith(disposables);
            StartDownloadEditionFiles(disposables);
        }
        
        private void StartDownloadEditionFiles(CompositeDisposable disposables)
        {
            // Force start downloading edition, even if we don't observe it
            ViewModel.DownloadEditionCommand.Invoke()
                .SubscribeSafe()
                .DisposeWith(disposables);
        }

        /// <summary>
        /// The base is not called, so nothing is written to the saved-state bundle.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
        }

        public override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            // Rotation is handled here rather than by recreation: the new orientation is pushed to
            // the view model and the adapter is told to rebuild its pages.
            ViewModel.DeviceOrientation = UiUtils.GetDeviceOrientation(this);
            _adapter.NotifyDataSetChanged();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            NavigationService.HandleActivityResult(requestCode, resultCode, data);
        }

        public override void OnBackPressed()
        {
            // The base is not called; the activity finishes only if the close command leads to a
            // CloseSignals emission, which is subscribed above.
            ViewModel?.CloseReaderCommand.Execute().Subscribe();
        }

        public override void Finish()
        {
            base.Finish();
            // Search on the bottom bar is cancelled after finishing begins, and the flip-down exit
            // animation is used only when AnimatesFlip is set.
            BottomNavigationView?.CancelSearch();
            if (AnimatesFlip)
            {
                OverridePendingTransition(Resource.Animation.do_nothing, Resource.Animation.flip_down);
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // After disposal, the image memory cache is invalidated and a forced full collection
            // is run so the memory held by page bitmaps can be reclaimed.
            ImageService.Instance.TryInvalidateMemoryCache();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }
    }
}
