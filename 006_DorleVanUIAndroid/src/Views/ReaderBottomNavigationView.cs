/*
 * Builds the reader's bottom navigation: a bar of pages, search, bookmarks and close buttons, a
 * sliding container that holds one panel at a time, a selection action strip, and a floating
 * button added to the parent view. Cover must be set before the view model is created and the view
 * is loaded, because both read Cover.Id. OnLoadView finds and configures the views, and
 * OnViewModelActivated wires the clicks and view model signals. Both containers are hidden by
 * translating them by their own height. The floating button and CloseButton trade places through
 * ConnectFab and DisconnectFab.
 */
#nullable disable

using Genesis.Logging;

using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;

using ReactiveUI;

using Splat;

using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using Frame   = Android.Widget.FrameLayout;

namespace DorleVan.UI.Android.Views
{
    public partial class ReaderBottomNavigationView : RelativeLayoutBase<IReaderBottomNavigationViewModel>
    {
        /// <summary>
        /// Holds the navigation button that is shown as selected, or null before the first click.
        /// It is cleared visually by UnSelectSelectedButtonIfNeeded, but the reference stays set.
        /// </summary>
        private View _selectedButton;

        public ReaderBottomNavigationView(IntPtr handle, JniHandleOwnership ownership) :
            base(handle, ownership)
        {
        }

        public ReaderBottomNavigationView(Context context) :
            base(context, true)
        {
            Initialize(context);
        }

        public ReaderBottomNavigationView(Context context, IAttributeSet attrs) :
            base(context, attrs)
        {
            Initialize(context);
        }

        public ReaderBottomNavigationView(Context context, IAttributeSet attrs, int defStyle) :
            base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        /// <summary>
        /// Raised by Close only when the whole navigation closes, not when the view model asks only
        /// the sliding container to close.
        /// </summary>
        public event EventHandler OnClose;
        public event EventHandler OnSlidingViewContainerOpen;

        /// <summary>
        /// Forwards handlers straight to the floating button's Click, so it needs Fab to exist,
        /// which Initialize ensures.
        /// </summary>
        public event EventHandler OnTapFab
        {
            add => Fab.Click += value;
            remove => Fab.Click -= value;
        }

        /// <summary>
        /// The getter is private; callers only supply the cover, and this view passes it or its Id
        /// to the view model and the child panels.
        /// </summary>
        public Cover  Cover { private get; set; }
        public int BarHeight => Bar.Height;

        private LinearLayout        Bar                   { get; set; }
        private View                SlidingViewContainer  { get; set; }
        private View                SelectionActionView   { get; set; }
        private PagesOverviewView   PagesOverviewView     { get; set; }
        private ReaderSearchView    SearchView            { get; set; }
        private BookmarksOverviewView BookmarksOverviewView { get; set; }

        private IconTextButton PagesButton    { get; set; }
        private IconTextButton SearchButton   { get; set; }
        private IconTextButton BookmarksButton{ get; set; }
        private IconTextButton CloseButton    { get; set; }
        private IconView       CancelSelectionIcon { get; set; }
        private IconView       DeleteSelectionIcon { get; set; }

        private CircleButton Fab { get; set; }

        private void Initialize(Context context)
        {
            Inflate(context, Resource.Layout.reader_bottom_navigation_view, this);
            // The floating button is created here but attached to the parent only later, in
            // InitFab.
            Fab = new CircleButton(Context);

            this.SetPaddingTop(UiUtils.GetStatusBarHeight(Context, 63));
        }

        protected override IReaderBottomNavigationViewModel CreateViewModel()
        {
            // The Perf scope is disposed once the view model has been built, so it measures only
            // its construction.
            using (var p = LoggerService.Current.GetLogger(GetType()).Perf("Create " + typeof(Shared.ViewModels.ReaderBottomNavigationViewModel).FullName))
                return new Shared.ViewModels.ReaderBottomNavigationViewModel(Cover.Id);
        }

        protected override void OnLoadView(CompositeDisposable disposables)
        {
            // The order matters: InitColors and ApplyAppSettings use the bar, buttons and
            // containers found by the steps before them.
            InitBar();
            InitButtons();
            InitSlidingViewContainer();
            InitSelectionActionView();
            InitNavigationViews();
            InitFab();
            InitColors(disposables);

            SetupAccessibilityIfNeeded();

            ApplyAppSettings();
        }

        private void InitButtons()
        {
            PagesButton    = FindViewById<IconTextButton>(Resource.Id.View_Navigation_PagesButton);
            PagesButton.Text = Shared.Translations.reader_navigation_bar_title_pages;

            SearchButton   = FindViewById<IconTextButton>(Resource.Id.View_Navigation_SearchButton);
            SearchButton.Text = Shared.Translations.reader_navigation_bar_title_search;

            BookmarksButton  = FindViewById<IconTextButton>(Resource.Id.View_Navigation_BookmarksButton);
            BookmarksButton.Text = Shared.Translations.reader_navigation_bar_title_bookmarks;
  
            CloseButton      = FindViewById<IconTextButton>(Resource.Id.View_Navigation_CloseButton);
        }

        private void InitBar()
        {
            Bar = FindViewById<LinearLayout>(Resource.Id.View_Navigation_Bar);
        }

        private void InitSlidingViewContainer()
        {
            SlidingViewContainer  = FindViewById(Resource.Id.View_Navigation_SlidingContainer);

            // Set translation up front to avoid showing the bottom navigation
            SlidingViewContainer.Post(() =>
            {
                // Height is 0 until layout, so the post defers this until after layout, when
                // Height can push the container fully down out of view.
                SlidingViewContainer.TranslationY = SlidingViewContainer.Height;
            });
        }

        private void InitSelectionActionView()
        {
            SelectionActionView   = FindViewById(Resource.Id.View_Navigation_SelectionActionContainer);
            CancelSelectionIcon   = FindViewById<IconView>(Resource.Id.View_Navigation_SelectionActionContainer_CancelSelectionIcon);
            DeleteSelectionIcon   = FindViewById<IconView>(Resource.Id.View_Navigation_SelectionActionContainer_DeleteSelectionIcon);

            // Same as in InitSlidingViewContainer
            SelectionActionView.Post(() =>
            {
                // Uses a negative height, so the selection strip hides above its resting place,
                // not below it.
                SelectionActionView.TranslationY = -SelectionActionView.Height;
            });
        }

        /// <summary>
        /// Opens the container, then clears the old selection before marking the new one, so only
        /// one button looks selected.
        /// </summary>
        private void HandleNavigationButtonClick(View clickedButton)
        {
            AnimateSlidingViewContainerIn();
            UnSelectSelectedButtonIfNeeded();
            _selectedButton = clickedButton;
            _selectedButton.Selected = true;
        }

        private void AnimateSlidingViewContainerIn()
        {
            // Listeners are told before the slide-in animation starts.
            OnSlidingViewContainerOpen?.Invoke(this, EventArgs.Empty);

            SlidingViewContainer
                .Animate()
                .TranslationY(0.0f)
                .WithStartAction(() => SlidingViewContainer.Visibility = ViewStates.Visible)
                .WithEndAction(() =>
                {
                    // CloseButton becomes reachable by accessibility only after the container is
                    // fully in place.
                    CloseButton.ImportantForAccessibility = ImportantForAccessibility.Yes;
                });
        }

        private void UnSelectSelectedButtonIfNeeded()
        {
            if (_selectedButton is not null)
                _selectedButton.Selected = false;
        }

        /// <summary>
        /// With onlySlidingViewContainer true, the container slides away and the selection clears,
        /// but OnClose is not raised.
        /// </summary>
        private void Close(bool onlySlidingViewContainer = false)
        {
            if (!onlySlidingViewContainer)
                OnClose?.Invoke(this, EventArgs.Empty);

            UnSelectSelectedButtonIfNeeded();

            SlidingViewContainer
                .Animate()
                .TranslationY(SlidingViewContainer.Height)
                .WithEndAction(HandleSlidingViewContainerClosed);
        }

        private void HandleSlidingViewContainerClosed()
        {
            // Becomes Gone only after the animation ends, so the slide-out stays visible while it
            // runs.
            SlidingViewContainer.Visibility = ViewStates.Gone;

            CloseButton.SetIsAccessible(false);
        }

        private void InitNavigationViews()
        {
            PagesOverviewView         = FindViewById<PagesOverviewView>(Resource.Id.View_Navigation_Pages);
            SearchView   = FindViewById<ReaderSearchView>(Resource.Id.View_Navigation_Search);
            BookmarksOverviewView     = FindViewById<BookmarksOverviewView>(Resource.Id.View_Navigation_Bookmarks);
            
            // Reads Cover here, so Cover must be set before OnLoadView. The search view's
            // EditionId must also be set before that view builds its view model.
            PagesOverviewView.Cover = Cover;
            SearchView.EditionId = Cover.Id;
            BookmarksOverviewView.EditionId = Cover.Id;
        }

        private void InitFab()
        {
            // Needs the view to be attached already; the floating button is added next to it in
            // the parent.
            var parent = (ViewGroup) Parent;

            var fabSpacing  = 14.ToDip(Context);
            var fabMargin   = 16.ToDip(Context);
            var layoutParam = new Frame.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

            Fab.Icon         = Context.GetString(Resource.String.fab_icon_back);
            Fab.IconSize     = 22.ToDip(Context);
            Fab.SetPadding(fabSpacing, fabSpacing, fabSpacing, fabSpacing);
            // Half alpha and 180 degrees is the resting look. ConnectFab animates to 1 and 0, and
            // DisconnectFab returns here.
            Fab.Alpha        = 0.5f;
            Fab.Rotation     = 180.0f;
            Fab.TranslationZ = 10.0f;
            // Remove outline shadow
            Fab.OutlineProvider = null;

            // The FrameLayout params' gravity puts the button at the bottom end corner, inset by
            // fabMargin on every side.
            layoutParam.Gravity = GravityFlags.Bottom | GravityFlags.End;
            layoutParam.SetMargins(fabMargin, fabMargin, fabMargin, fabMargin);

            Fab.LayoutParameters = layoutParam;
            Fab.Id = Resource.Id.View_Navigation_Fab;

            parent.AddView(Fab);

            // Animate from zero, otherwise onLayout won't be called
            Fab.ScaleX = 0;
            Fab.ScaleY = 0;
            Fab.Animate().ScaleX(1.0f).ScaleY(1.0f);
        }

        private void InitColors(CompositeDisposable disposables)
        {
            ColorsDictionary.ColorChangedSignals
                .StartWith(Unit.Default)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(_ =>
                {
                    var backgroundColor = ColorsDictionary.ReaderNavigationBackground;
                    var iconColor       = ColorsDictionary.ReaderNavigationToolbarIcon;
                    // One selector is shared by every bar button and both selection icons.
                    var buttonColor     = ColorSelectors.ReaderToolbarButton;

                    PagesButton.IconTextColor = buttonColor;
                    SearchButton.IconTextColor = buttonColor;
                    BookmarksButton.IconTextColor = buttonColor;
                    CloseButton.IconTextColor = buttonColor;
                    CancelSelectionIcon.ImageTintList = buttonColor;
                    DeleteSelectionIcon.ImageTintList = buttonColor;

                    Fab.SetTintColor(iconColor);
                    Fab.SetBackgroundColor(backgroundColor);

                    Bar.SetBackgroundColor(backgroundColor);
                    // Only the sliding container uses its own background; the bar, the Fab and the
                    // selection strip share backgroundColor.
                    SlidingViewContainer.SetBackgroundColor(ColorsDictionary.ReaderNavigationSlidingViewBackground);
                    SelectionActionView.SetBackgroundColor(backgroundColor);
                })
                .DisposeWith(disposables);
        }

        private void ApplyAppSettings()
        {
            // Settings come from the Splat locator and are read once at load, so later changes
            // show only when the view is loaded again.
            var appSettings = Locator.Current.GetService<IAppSettingsRepository>();

            SearchButton.Visibility    = appSettings.BrandingSettings.IsSearchEnabled    ? ViewStates.Visible : ViewStates.Gone;
            BookmarksButton.Visibility = appSettings.BrandingSettings.IsBookmarksEnabled ? ViewStates.Visible : ViewStates.Gone;

            // The weight sum counts the enabled optional buttons plus 2 for Pages and Close, which
            // this method leaves visible. With search on and bookmarks off the sum is 1 + 2 = 3.
            Bar.WeightSum = new[]
            {
                appSettings.BrandingSettings.IsSearchEnabled,
                appSettings.BrandingSettings.IsBookmarksEnabled
            }.Count(x => x) + 2;
        }

        protected override void OnViewModelActivated(CompositeDisposable disposables)
        {
            // Each click handler is disposed with the activation disposables, so handlers are
            // attached again on each activation, not stacked.
            PagesButton
                .DisposableEvents("Click", (_, __) =>
                {
                    HandleNavigationButtonClick(PagesButton);

                    // Each panel button shows its own panel and sets Gone on the other two, so the
                    // container holds one visible panel.
                    PagesOverviewView.Visibility = ViewStates.Visible;
                    SearchView.Visibility = ViewStates.Gone;
                    BookmarksOverviewView.Visibility = ViewStates.Gone;

                    // Any active selection mode is cancelled before switching to pages.
                    ViewModel.SelectionModeService.Cancel();
                    ViewModel.OnShowPages();
                })
                .DisposeWith(disposables);

            SearchButton
                .DisposableEvents("Click", (_, __) =>
                {
                    HandleNavigationButtonClick(SearchButton);

                    SearchView.Visibility = ViewStates.Visible;
                    PagesOverviewView.Visibility = ViewStates.Gone;
                    BookmarksOverviewView.Visibility = ViewStates.Gone;
                    ViewModel.SelectionModeService.Cancel();
                    ViewModel.OnShowSearch();
                })
                .DisposeWith(disposables);

            BookmarksButton
                .DisposableEvents("Click", (_, __) =>
                {
                    HandleNavigationButtonClick(BookmarksButton);
                    
                    BookmarksOverviewView.Visibility = ViewStates.Visible;
                    PagesOverviewView.Visibility = ViewStates.Gone;
                    SearchView.Visibility = ViewStates.Gone;
                    
                    // Unlike the pages and search handlers, this one leaves selection mode as it
                    // is.
                    ViewModel.OnShowBookmarks();
                })
                .DisposeWith(disposables);

            CloseButton
                .DisposableEvents("Click", (_, __) => Close())
                .DisposeWith(disposables);

            CancelSelectionIcon
                .DisposableEvents("Click", (_, __) => ViewModel.SelectionModeService.Cancel())
                .DisposeWith(disposables);

            DeleteSelectionIcon
                .DisposableEvents("Click", (_, __) => ViewModel.SelectionModeService.ExecuteAction())
                .DisposeWith(disposables);

            // The view model bindings are created on the binding scheduler. Their results are
            // observed on the main scheduler before they touch views.
            Schedulers.BindingScheduler.Schedule(() =>
            {
                // Close if close signal received from viewmodel
                this.WhenAnyObservable(x => x.ViewModel.CloseSlidingViewContainerSignals)
                    .ObserveOn(Schedulers.MainScheduler)
                    .Where(_ => SlidingViewContainer.Height > 0)
                    .SubscribeSafe(_ =>
                    {
                        Close(true);
                    })
                    .DisposeWith(disposables);

                // Show/Hide action bar
                this.WhenAnyValue(x => x.ViewModel.SelectionModeService.CurrentMode)
                    .ObserveOn(Schedulers.MainScheduler)
                    .Where(_ => SelectionActionView.Height > 0)
                    .SubscribeSafe(AnimateSelectionActionView)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.SelectionModeService.IsActionEnabled)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(x =>
                    {
                        // The delete icon is enabled only while the view model reports its action
                        // as enabled.
                        DeleteSelectionIcon.Enabled = x;
                    })
                    .DisposeWith(disposables);
            });
        }

        private void AnimateSelectionActionView(Shared.Models.SelectionMode mode)
        {
            // SelectionMode.None slides the strip up by its height to hide it. Any other mode
            // brings it to 0, fully in view.
            if (mode == Shared.Models.SelectionMode.None)
            {
                SelectionActionView.Animate().TranslationY(-SelectionActionView.Height);
            }
            else
            {
                SelectionActionView.Animate().TranslationY(0.0f);
            }
        }

        protected override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            // Some views have a delay in calculating their new height and width during orientation changes
            SlidingViewContainer.Post(() =>
            {
                // A translation near 0 means the container is open, so it stays open. Any other
                // value is reset to the new height so the container stays hidden after the size
                // change.
                SlidingViewContainer.TranslationY = (SlidingViewContainer.TranslationY.NearlyEquals(0.0f)) ? 0 : SlidingViewContainer.Height;
            });
        }

        public void CancelSearch()
        {
            // Does nothing if the search view was never found.
            SearchView?.CancelSearch();
        }

        public void ConnectFab()
        {
            var closeButtonLocation = CloseButton.GetLocationOnScreen();
            // The close button's centre X is its screen X plus half its width. For example, X 500
            // and width 100 give 550.
            var closeButtonMidX = closeButtonLocation.X + CloseButton.Width / 2;
            var closeButtonMidY = closeButtonLocation.Y - CloseButton.Height / 2;

            var fabLocation = Fab.GetLocationOnScreen();
            var fabTopLeftX = fabLocation.X - Fab.Width / 2;
            var fabTopLeftY = fabLocation.Y - Fab.Height / 2;

            // The translation is the difference between the two derived points. For example, a
            // close point of 550 and a Fab point of 870 give -320 on X.
            var endTranslationX = closeButtonMidX - fabTopLeftX;
            var endTranslationY = closeButtonMidY - fabTopLeftY;

            Fab.Animate()
                .TranslationX(endTranslationX)
                .TranslationY(endTranslationY)
                .Rotation(0.0f)
                .Alpha(1.0f)
                .WithEndAction(new Java.Lang.Runnable(() =>
                {
                    // At the end, the Fab hides (still taking its space) and the real close button
                    // appears in its place.
                    Fab.Visibility = ViewStates.Invisible;
                    CloseButton.Visibility = ViewStates.Visible;
                }));
        }

        public void DisconnectFab()
        {
            // Reverses ConnectFab: the Fab shows at once and the close button hides, then the Fab
            // animates back to its resting offset, angle and alpha.
            Fab.Visibility = ViewStates.Visible;
            CloseButton.Visibility = ViewStates.Invisible;

            Fab.Animate()
                .TranslationX(0.0f)
                .TranslationY(0.0f)
                .Rotation(180.0f)
                .Alpha(0.5f);
        }
    }
}
