/*
 * Runs the reader screen. It reads a cover, an optional authorization and an "opened from" value
 * from the launching intent, builds the reader view model from them, and sets up a page pager
 * between a pull-down header and a bottom navigation bar that slide in and out together. Once the
 * view model is attached, positions selected in the pager flow into the view model's
 * SelectedPagePosition, and each distinct value flows back to the pager. Swipes and bottom bar
 * events toggle or close the navigation views, and activation starts the edition download with its
 * error handling.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using FFImageLoading;
using DorleVan.Models.Covers;
using DorleVan.Models.Editions;
using DorleVan.Models.Editions.Pages;
using DorleVan.UI.Droid.Controls;
using DorleVan.UI.Droid.Services.Navigation;
using DorleVan.UI.Droid.Services.Storage;
using DorleVan.UI.Droid.ViewUtils;
using DorleVan.UI.Droid.Views;
using DorleVan.UI.Resources;
using DorleVan.UI.Utils;
using DorleVan.Utility.ReactiveUI;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Xamarin.Forms.Platform.Android;

namespace DorleVan.UI.Droid
{
    [Activity(Label = "ReaderActivity", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class ReaderActivity : ActivityBase<DorleVan.Contracts.ViewModels.IReaderViewModel>
    {
        /// <summary>
        /// Intent extra keys for the cover and authorization JSON; OnCreate reads both, plus a
        /// literal key for the opened-from value.
        /// </summary>
        public const string IntentKeyCover = "intent_key_cover";
        public const string IntentKeyAuthorization = "intent_key_authorization";

        /// <summary>
        /// Filled from the intent in OnCreate, then read by CreateViewModel and by the header,
        /// pager and bottom bar setup.
        /// </summary>
        private Cover _cover;
        private string _openedFrom;
        private EditionAuthorizeResponse _authorization;
        /// <summary>
        /// Created in InitViewPager; SetPages and OnConfigurationChanged rely on the views having
        /// been loaded first.
        /// </summary>
        private ReaderViewPagerAdapter _adapter;

        public ReaderActivity()
        {
        }

        public ReaderActivity(IntPtr handle, Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        protected override DorleVan.Contracts.ViewModels.IReaderViewModel CreateViewModel()
        {
            // The using scope wraps the view model construction in a perf log entry named after
            // the view model type.
            using (var _ = Genesis.Logging.LoggerExtensions.Perf(Genesis.Logging.LoggerService.Current.GetLogger(GetType()), "Create " + (typeof(DorleVan.ViewModels.ReaderViewModel)).FullName))
            {
                return new DorleVan.ViewModels.ReaderViewModel(_cover, _authorization, _openedFrom);
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            var authorizationJson = Intent.GetStringExtra(IntentKeyAuthorization);
            // The authorization extra is optional: when it is absent the field stays null and no
            // parsing is attempted.
            _authorization = authorizationJson == null
                ? null
                : EditionAuthorizeResponse.FromJson(authorizationJson);
            _cover = Cover.FromJson(Intent.GetStringExtra(IntentKeyCover));
            _openedFrom = Intent.GetStringExtra("intent_key_opened_from");

            this.SetStatusBarTransparent();

            // The intent is parsed before base.OnCreate so the fields are already set when the
            // view model and views are built from them.
            base.OnCreate(savedInstanceState);
        }

        protected override void ApplyScreenOrientation()
        {
            UiUtils.ApplyReaderScreenOrientation(this);
        }

        protected override void OnLoadView(CompositeDisposable disposables)
        {
            // Order matters: InitColors tints ProgressIndicator and DownloadBar, and accessibility
            // setup uses the header, pager and bottom bar, so those must already be found.
            this.InitContainerLayout();
            this.InitProgressIndicator();
            this.InitPullDownLayout();
            this.InitViewPager();
            this.InitDownloadBar();
            this.InitBottomNavigationView();
            this.InitColors();

            this.SetupAccessibilityIfNeeded(disposables);
        }

        ViewGroup LayoutContainer { get; set; }
        ProgressBar ProgressIndicator { get; set; }
        ObservableViewPager ViewPager { get; set; }
        PullDownView PullDownView { get; set; }
        AnimatingProgressBar DownloadBar { get; set; }
        ReaderBottomNavigationView BottomNavigationView { get; set; }

        void InitContainerLayout()
        {
            LayoutContainer = FindViewById<ViewGroup>(Resource.Id.activity_reader_container_layout);
        }

        void InitProgressIndicator()
        {
            ProgressIndicator = FindViewById<ProgressBar>(Resource.Id.activity_reader_progress_indicator);
        }

        void InitPullDownLayout()
        {
            PullDownView = FindViewById<PullDownView>(Resource.Id.activity_reader_pull_down_view);
            PullDownView.Cover = _cover;
            PullDownView.OpenedFrom = _openedFrom;
            // Kept invisible until after layout, because Height is 0 before that. The posted
            // action then parks the header one full height above its place (Height 200 gives
            // TranslationY -200) before showing it.
            PullDownView.Visibility = ViewStates.Invisible;
            PullDownView.Post(() =>
            {
                PullDownView.TranslationY = -PullDownView.Height;
                PullDownView.Visibility = ViewStates.Visible;
            });
        }

        void InitViewPager()
        {
            ViewPager = FindViewById<ObservableViewPager>(Resource.Id.activity_reader_view_pager);
            // The adapter starts with no pages and gets the title and the landscape single-page
            // flag from the cover; pages arrive later through SetPages.
            _adapter = new ReaderViewPagerAdapter(
                this,
                SupportFragmentManager,
                _cover.Title,
                _cover.IsLandscapeSinglePage
            );
            ViewPager.Adapter = _adapter;
        }

        void InitDownloadBar()
        {
            DownloadBar = FindViewById<AnimatingProgressBar>(Resource.Id.activity_reader_download_progress_bar);
            // With Max at 100, progress values are read as a 0–100 range.
            DownloadBar.Max = 100;
        }

        void InitBottomNavigationView()
        {
            BottomNavigationView = FindViewById<ReaderBottomNavigationView>(Resource.Id.activity_reader_bottom_navigation_view);
            BottomNavigationView.Cover = _cover;
            BottomNavigationView.Visibility = ViewStates.Invisible;
            BottomNavigationView.Post(() =>
            {
                // Parked the same way as the header, but pushed down by BarHeight rather than by
                // its full Height.
                BottomNavigationView.TranslationY = BottomNavigationView.BarHeight;
                BottomNavigationView.Visibility = ViewStates.Visible;
            });
        }

        private void InitColors()
        {
            // A single tint built from the primary button colour is shared by the loading spinner
            // and the download bar.
            var primaryColor = Android.Content.Res.ColorStateList.ValueOf(ColorsDictionary.ButtonPrimaryBackground.ToAndroid());

            ProgressIndicator.IndeterminateTintList = primaryColor;
            DownloadBar.ProgressTintList = primaryColor;
        }

        private void SetupAccessibilityIfNeeded(CompositeDisposable disposables)
        {
            // Only wired when a screen reader is running; otherwise the header and pager
            // visibility are never changed here.
            if (AccessibilityExtensions.IsVoiceOverRunning(this))
            {
                this.SetupAccessibility(disposables);
            }
        }

        private void SetupAccessibility(CompositeDisposable disposables)
        {
            // Opening the bottom bar's sliding container emits false and closing it emits true.
            // Each value becomes a visibility, with Gone as the hidden state, and is applied to
            // the header and the pager together.
            Observable.Merge(
                    Observable.FromEventPattern(BottomNavigationView, nameof(BottomNavigationView.OnSlidingViewContainerOpen)).ToFalse(),
                    Observable.FromEventPattern(BottomNavigationView, nameof(BottomNavigationView.OnClose)).ToTrue()
                ).ToVisibility(ViewStates.Gone)
                .Do(x => PullDownView.Visibility = x)
                .Do(x => ViewPager.Visibility = x)
                .SubscribeSafe()
                .DisposeWith(disposables);
        }

        protected override void OnViewModelAttached(CompositeDisposable disposables)
        {
            // Runs on the main scheduler because it reads the device orientation and hooks view
            // events.
            Schedulers.MainScheduler.Schedule(() =>
            {
                ViewModel.DeviceOrientation = UiUtils.GetDeviceOrientation(this);
                // Waits for the first initial position that is zero or more, then switches to the
                // pager's own PageSelected positions for that start.
                ViewModel.SelectedPagePosition = this
                    .WhenAnyObservable(x => x.ViewModel.InitialPagePosition)
                    .WhereGreaterEqualZero()
                    .FirstAsync()
                    .SelectMany(GetSelectedPagePosition);

                // A vertical swipe on the pager in either direction toggles the navigation views.
                Observable.Merge(
                        Observable.FromEventPattern(ViewPager, "OnSwipedUp"),
                        Observable.FromEventPattern(ViewPager, "OnSwipedDown")
                    )
                    .Do(_ => ViewModel.ToggleNavigationViews())
                    .SubscribeSafe()
                    .DisposeWith(disposables);

                // Closing the bottom bar is sent to the view model as a close command, so the view
                // model decides how the views move.
                Observable.FromEventPattern(BottomNavigationView, nameof(BottomNavigationView.OnClose))
                    .ToSignal()
                    .InvokeCommand(ViewModel.CloseNavigationViewsCommand)
                    .DisposeWith(disposables);

                // The null check covers an event that arrives when no view model is set.
                Observable.FromEventPattern(BottomNavigationView, nameof(BottomNavigationView.OnTapFab))
                    .SubscribeSafe(_ => ViewModel?.ToggleNavigationViews())
                    .DisposeWith(disposables);
            });

            Schedulers.BindingScheduler.Schedule(() =>
            {
                // Each position is applied without smooth scrolling, posted so it runs on the
                // pager's thread after pending layout. Distinct lets each value through only once:
                // 3, 5, 3 moves the pager to 3 and then to 5 only.
                ViewModel.SelectedPagePosition.Select(x => x).Distinct().Subscribe(x =>
                {
                    ViewPager.Post(() =>
                    {
                        ViewPager.SetCurrentItem(x, false);
                    });
                });
            });
        }

        /// <summary>
        /// For a non-zero start, the first PageSelected event is dropped. With start 4, the events
        /// 4 and then 5 yield only 5; with start 0, every event passes.
        /// </summary>
        IObservable<int> GetSelectedPagePosition(int initialPagePosition)
        {
            var observable = Observable
                .FromEventPattern<AndroidX.ViewPager.Widget.ViewPager.PageSelectedEventArgs>(ViewPager, nameof(ViewPager.PageSelected))
                .Select(e => e.EventArgs.Position);
            return initialPagePosition != 0
                ? observable.Skip(1)
                : observable;
        }


        void SetPages(IList<IPage> pages)
        {
            // Replaces the adapter's pages in place; the Items setter also triggers a data set
            // refresh.
            _adapter.Items = pages;
        }

        void AnimateNavigationViews(bool animateIn)
        {
            if (animateIn)
            {
                this.AnimateNavigationViewsIn();
            }
            else
            {
                this.AnimateNavigationViewsOut();
            }
        }

        void AnimateNavigationViewsIn()
        {
            PullDownView.Post(() =>
            {
                // Both views slide back to their resting offset over 300 ms, posted so they run
                // after any pending layout.
                PullDownView.Animate().TranslationY(0).SetDuration(300);
            });

            BottomNavigationView.Post(() =>
            {
                BottomNavigationView.Animate().TranslationY(0).SetDuration(300);
                // The floating button is connected while the bar is shown and disconnected while
                // it is hidden.
                BottomNavigationView.ConnectFab();
            });
        }

        void AnimateNavigationViewsOut()
        {
            PullDownView.Post(() =>
            {
                // Returns both views to the offsets set in their Init methods.
                PullDownView.Animate().TranslationY(-PullDownView.Height).SetDuration(300);
            });

            BottomNavigationView.Post(() =>
            {
                BottomNavigationView.Animate().TranslationY(BottomNavigationView.BarHeight).SetDuration(300);
                BottomNavigationView.DisconnectFab();
            });
        }

        async Task ShowHelpOverlayAsync(string text, int iconResId)
        {
            var helpOverlay = HelpOverlay.Create(this, text, iconResId);

            // The overlay stays in the container only while ShowAsync is awaited, and is removed
            // afterwards.
            LayoutContainer.AddView(helpOverlay);
            {
                await helpOverlay.ShowAsync();
            }
            LayoutContainer.RemoveView(helpOverlay);
        }

        protected override void OnViewModelActivated(CompositeDisposable disposables)
        {
            // Download error handling is subscribed before the download command is invoked.
            ViewModel.HandleEditionDownloadErrors().DisposeWith(disposables);
            StartDownloadEditionFiles(disposables);
        }

        void StartDownloadEditionFiles(CompositeDisposable disposables)
        {
            // Creates the file service's system folder before downloading; Mkdirs does nothing
            // when the folder already exists.
            var systemFolder = new Java.IO.File(Locator.Current.GetService<Contracts.Services.File.IFileService>().SystemFolderPath);
            systemFolder.Mkdirs();

            ViewModel.DownloadEditionCommand.Invoke().SubscribeSafe().DisposeWith(disposables);
        }

        /// <summary>
        /// With no base call, neither the activity nor its fragments write any state to the bundle.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            /* NOTE: Do nothing here, don't even call base. */
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            // Because the manifest declares that this activity handles orientation and screen size
            // changes itself, rotation does not recreate it. Instead, the view model gets the new
            // orientation, and the adapter rebuilds every page for the new layout.
            ViewModel.DeviceOrientation = UiUtils.GetDeviceOrientation(this);
            _adapter.NotifyDataSetChanged();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Activity results are passed on to the navigation service after the base handling.
            NavigationService.HandleActivityResult(requestCode, resultCode, data);
        }

        public override void OnBackPressed()
        {
            // Back does not call base; closing goes through the view model's close command
            // instead.
            ViewModel?.CloseReaderCommand.Execute().Subscribe();
        }

        public override void Finish()
        {
            base.Finish();

            // Cancel search if not yet closed
            BottomNavigationView?.CancelSearch();

            // The flip animation pair replaces the default exit transition; it is set after
            // base.Finish, when OverridePendingTransition takes effect.
            if (AnimatesFlip)
            {
                OverridePendingTransition(Resource.Animation.anim_flip_to_right_in, Resource.Animation.anim_flip_to_right_out);
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Try to invalidate the memory cache when exiting the reader
            ImageService.Instance.TryInvalidateMemoryCache();

            // Force a full garbage collection
            GC.Collect(generation: GC.MaxGeneration, mode: GCCollectionMode.Forced);
        }

        /// <summary>
        /// Layout inflated by the base activity; every FindViewById id above must exist in it.
        /// </summary>
        protected override int LayoutResId => Resource.Layout.Activity_Reader;
    }
}
