/*
 * Hosts the search screen, which has a toolbar with a search field above a tab strip and a pager
 * of result pages, all driven by an ISearchViewModel. OnLoadView sets up the layout. The search
 * field only exists once the options menu is inflated. After the first view model appears, its
 * SearchQueries is set to the field's text, emitted on each keyboard search action. Once the view
 * model is attached, its tab types fill the pager, its caps flag styles the tabs, and IsSearching
 * hides the keyboard. Finish disposes the query hookup and cancels the search.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.ViewPager.Widget;
using Genesis.Logging;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using ReactiveUI;
using DorleVan.Shared;
using DorleVan.Shared.Models;
using DorleVan.Shared.Services.Search;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.UI.Android.Adapters;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;
using static DorleVan.Shared.Utils.Schedulers;
using R = Android.Resource;
using SearchView = AndroidX.AppCompat.Widget.SearchView;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace DorleVan.UI.Android.Views
{
    /// <summary>
    /// ConfigurationChanges makes Android pass rotation and screen size changes to the running
    /// activity instead of recreating it, so the pager and search field survive a rotation.
    /// </summary>
    [Activity(Theme = "@style/Theme.MainTheme.Search", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainSearchActivity : ActivityBase<ISearchViewModel>
    {
        #region Instance fields

        /// <summary>
        /// Holds the subscription that hands the query stream to the first view model; it is
        /// disposed in Finish.
        /// </summary>
        private IDisposable _searchQueriesDisposable;

        private Toolbar _toolbar;
        private ViewPager _viewPager;
        private SearchResultTabsViewPagerAdapter _adapter;
        private Com.Ogaclejapan.Smarttablayout.SmartTabLayoutPro _tabs;

        #endregion

        #region Instance Properties

        /// <summary>
        /// Both stay null when the menu has no usable search item; see InitSearchView.
        /// </summary>
        private SearchView SearchView { get; set; }
        private EditText SearchInput { get; set; }

        #endregion

        #region Instance Methods

        /// <summary>
        /// Creates the view model instance.
        /// </summary>
        protected override ISearchViewModel CreateViewModel()
        {
            // The disposable from Perf lives until the method returns, so the logged timing covers
            // the view model's construction.
            using var _ = LoggerService.Current.GetLogger(GetType()).Perf($"Create {typeof(SearchViewModel).FullName}");
            return new SearchViewModel();
        }

        /// <summary>
        /// Opt out edge to edge enforcement
        /// </summary>
        protected override void OptOutEdgeToEdgeEnforcement()
        {
            base.OptOutEdgeToEdgeEnforcement();
            // The status bar gets the same color that InitColors gives the toolbar background.
            UiUtils.SetNavigationBarColor(this, ColorsDictionary.StatusBar);
            UiUtils.SetStatusBarColor(this, ColorsDictionary.KioskSearchInputBackground);
        }

        /// <summary>
        /// Called when the attached view is finished loading
        /// </summary>
        protected override void OnLoadView(CompositeDisposable disposables)
        {
            // Order matters: InitColors uses _toolbar and _tabs, which the two calls before it
            // look up.
            InitToolbar();
            InitViewPager();
            InitColors();
        }


        private void InitToolbar()
        {
            _toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(_toolbar);
            // The up arrow reaches OnOptionsItemSelected as R.Id.Home and finishes the activity.
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.SetDisplayShowTitleEnabled(false);
        }

        private void InitViewPager()
        {
            _viewPager = FindViewById<ViewPager>(Resource.Id.view_pager);
            _tabs = FindViewById<Com.Ogaclejapan.Smarttablayout.SmartTabLayoutPro>(Resource.Id.tabs);
            _adapter = new SearchResultTabsViewPagerAdapter(this, SupportFragmentManager);
            _viewPager.Adapter = _adapter;
        }


        private void InitColors()
        {
            FindViewById(Resource.Id.content).SetBackgroundColor(ColorsDictionary.KioskBackground);
            FindViewById(Resource.Id.header).SetBackgroundColor(ColorsDictionary.KioskHeaderBackground);
            _toolbar.NavigationIcon?.SetTint(ColorsDictionary.KioskSearchInputText.ToAndroid());
            _toolbar.SetBackgroundColor(ColorsDictionary.KioskSearchInputBackground);
            _toolbar.SetTitleTextColor(ColorsDictionary.KioskSearchInputText.ToAndroid());
            _tabs.SetSelectedIndicatorColors(ColorsDictionary.KioskHeaderTabsIndicator.ToAndroid());
            _tabs.SetDefaultTabTextColor(ColorSelectors.KioskHeaderTabText);
            _tabs.SetBackgroundColor(ColorsDictionary.KioskHeaderTabsBackground);
        }


        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The search field only exists after this inflation, so the query hookup happens here
            // and not in OnLoadView.
            MenuInflater.Inflate(Resource.Menu.main_search, menu);
            InitSearchView(menu);
            return true;
        }


        private void InitSearchView(IMenu menu)
        {
            // Assigns and tests in one step. A missing item, a missing action view or a view that
            // is not a SearchView leaves SearchView null and skips all search setup.
            if ((SearchView = menu.FindItem(Resource.Id.search_item)?.ActionView as SearchView) == null)
            {
                return;
            }

            var searchIcon = SearchView.FindViewById<ImageView>(Resource.Id.search_mag_icon);
            var searchTextColor = ColorsDictionary.KioskSearchInputText;

            SearchInput = SearchView.FindViewById<EditText>(Resource.Id.search_src_text);
            // An unbounded max width lets the SearchView stretch across the toolbar.
            SearchView.MaxWidth = int.MaxValue;
            SearchInput.SetTextColor(searchTextColor);
            SearchInput.SetHintTextColor(ColorsDictionary.KioskSearchInputHint.ToAndroid());
            SearchInput.Hint = Translations.kiosk_search_input_hint;
            searchIcon.SetTintColor(searchTextColor.ToAndroid());

            SearchInput.RequestFocus();
            // FirstAsync takes the first non-null ViewModel and completes, so the stream is
            // assigned once and later view model changes are not rewired.
            _searchQueriesDisposable =
                this.WhenAnyValue(x => x.ViewModel)
                .WhereNotNull()
                .FirstAsync()
                .SubscribeSafe((vm) =>
                {
                    // Only the IME search action counts. Pressing search with "news" typed emits
                    // "news", and other editor actions emit nothing. The text is read at the
                    // moment of the action.
                    vm.SearchQueries =
                        SearchInput.Events().EditorAction
                        .Where(x => x.ActionId == global::Android.Views.InputMethods.ImeAction.Search)
                        .Select(_ => SearchInput.Text);
                });
        }

        /// <summary>
        /// Called when the view model is attached
        /// </summary>
        protected override void OnViewModelAttached(CompositeDisposable disposables)
        {
            // Subscriptions are set up on BindingScheduler, their effects run on MainScheduler,
            // and all of them end with the disposables passed in.
            BindingScheduler.Schedule(() =>
            {
                this.WhenAnyValue(x => x.ViewModel.TabTypes)
                    .WhereNotNull()
                    .ObserveOn(MainScheduler)
                    .SubscribeSafe(SetTabs)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.IsTabsAllCaps)
                    .ObserveOn(MainScheduler)
                    .SubscribeSafe(x => _tabs.AllCaps = x)
                    .DisposeWith(disposables);

                // WhenAnyObservable follows the IsSearching observable itself. Only emitted true
                // values hide the keyboard.
                this.WhenAnyObservable(x => x.ViewModel.IsSearching)
                    .ObserveOn(MainScheduler)
                    .WhereIsTrue()
                    .SubscribeSafe(_ => ViewUtils.UiUtils.DismissKeyboard(this, SearchInput))
                    .DisposeWith(disposables);
            });
        }


        /// <summary>
        /// The tab strip is rebound after the items change so it reflects the new pages. It is
        /// hidden only for exactly one tab: a count of 1 gives Gone, while 0, 2 or 3 give Visible.
        /// </summary>
        private void SetTabs(System.Collections.Generic.IList<TabType> tabTypes)
        {
            _adapter.Items = tabTypes;
            _tabs.SetViewPager(_viewPager);
            _tabs.Visibility = tabTypes.Count == 1 ? ViewStates.Gone : ViewStates.Visible;
        }


        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The base handler still runs afterwards, and its result is returned.
            if (item.ItemId == R.Id.Home)
            {
                Finish();
            }
            return base.OnOptionsItemSelected(item);
        }


        /// <summary>
        /// ViewModel may be null if none was attached yet, hence the null-conditional call.
        /// </summary>
        public override void Finish()
        {
            base.Finish();
            _searchQueriesDisposable?.Dispose();
            ViewModel?.CancelSearch();
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Called when the instance gets created automatically
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="ownership"></param>
        public MainSearchActivity(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }


        /// <summary>
        /// Called when the instance gets created manually
        /// </summary>
        public MainSearchActivity()
        {
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// The layout must contain the toolbar, view_pager, tabs, content and header ids looked up
        /// above.
        /// </summary>
        protected override int LayoutResId => DorleVan.UI.Android.Resource.Layout.main_search_activity;

        #endregion
    }
}
