/*
 * Runs the main launcher screen: a toolbar with an animated menu icon, a navigation drawer, a tab
 * strip over a paged view of tabs, a pull-to-refresh view used only as a progress spinner, and an
 * optional promotion carousel. OnCreate sets up the Maui compatibility layer, restores the saved
 * page index, asks for notification permission and passes the launch intent to cloud messaging.
 * OnLoadView then finds and styles the views in a fixed order. Global color and translation
 * subscriptions live until OnDestroy, while view-model bindings are built on the binding scheduler
 * and moved to the main scheduler before they touch views. Toolbar action items exist only after
 * OnCreateOptionsMenu, so bindings that use them wait for AreToolbarIconsReady.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Fragment.App;
using AndroidX.SwipeRefreshLayout.Widget;
using AndroidX.ViewPager.Widget;
using Com.Balysv.Materialmenu;
using Com.Ogaclejapan.Smarttablayout;
using FFImageLoading;
using FFImageLoading.Svg.Platform;
using Genesis.Logging;
using Google.Android.Material.AppBar;
using Google.Android.Material.Navigation;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Compatibility;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Plugin.Firebase.CloudMessaging;
using Plugin.Firebase.DynamicLinks;
using DorleVan.Shared;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Settings;
using DorleVan.Shared.Models.Signals;
using DorleVan.Shared.Models.Tabs;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.Views;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Android.Services.Navigation;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;
using DorleVan.Utility.ReactiveUI;
using ReactiveUI;
using Splat;
using OperatingSystem = System.OperatingSystem;
using SelectionMode = DorleVan.Shared.Models.SelectionMode;
using Tab = DorleVan.Shared.Models.Tabs.Tab;
using Task = System.Threading.Tasks.Task;

namespace DorleVan.UI.Android
{
    /// <summary>
    /// MainLauncher makes this the entry activity, and its label comes from the app_name string
    /// resource.
    /// </summary>
    [global::Android.App.Activity(Label = "@string/app_name", MainLauncher = true)]
    public class MainActivity : ActivityBase<IMainViewModel>
    {
        /// <summary>
        /// Bundle key for the current pager page. OnSaveInstanceState writes it and OnCreate reads
        /// it back.
        /// </summary>
        const string InstanceStateKeyViewPageIndex = "instance_state_key_view_pager_index";

        /// <summary>
        /// Resolved from the Splat locator in both constructors. It carries the scroll,
        /// promotion-visibility and toolbar-collapsed signals this screen sends or registers.
        /// </summary>
        readonly IMessageBus _messageBus;
        
        /// <summary>
        /// Page to show once tabs are assigned. It starts from saved state (0 on a fresh start) and
        /// is overwritten by every jump-to-tab value; the post in SetTabs reads it.
        /// </summary>
        int _viewPagerIndex;
        
        /// <summary>
        /// Created once in InitViewPager; SetTabs later swaps its Items rather than creating a new
        /// adapter.
        /// </summary>
        MainTabsViewPagerAdapter _adapter;

        /// <summary>
        /// Holds subscriptions to global signals (translations, colors) that outlive any single
        /// view-model attachment. They are disposed only in OnDestroy.
        /// </summary>
        readonly System.Reactive.Disposables.CompositeDisposable _staticSignalSubscriptions = new System.Reactive.Disposables.CompositeDisposable();

        /// <summary>
        /// Created once and reused by every icon swap: the accelerating one slides an icon out and
        /// the decelerating one slides the next icon in.
        /// </summary>
        AccelerateInterpolator _accelerateInterpolator;
        DecelerateInterpolator _decelerateInterpolator;

        /// <summary>
        /// Both constructors resolve the message bus the same way, so it is set however the runtime
        /// creates the activity.
        /// </summary>
        public MainActivity()
        {
            _messageBus = Locator.Current.GetService<IMessageBus>();
        }
        
        public MainActivity(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
            _messageBus = Locator.Current.GetService<IMessageBus>();
        }

        /// <summary>
        /// Order matters: base setup comes first, then Maui init, which must run before any Maui
        /// view is turned into a platform view (the promotion carousel).
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Forms.Init(TORDENIAApplication.MauiContext(this));
            
            // On a first launch the bundle is null and the index falls back to 0. GetInt also
            // returns 0 if the key is missing.
            _viewPagerIndex = savedInstanceState?.GetInt(InstanceStateKeyViewPageIndex, 0) ?? 0;
            
            // The permission request only happens on Android 13 (API 33) and above while the
            // permission is not yet granted. Older versions need no runtime request.
            RequestPostNotificationsPermission();
            // Passes the intent that started the activity to the cloud messaging plugin.
            InvokeFCMOnNewIntent(Intent!);
        }

        void RequestPostNotificationsPermission()
        {
            if (OperatingSystem.IsAndroidVersionAtLeast(33) &&
                ContextCompat.CheckSelfPermission(this, global::Android.Manifest.Permission.PostNotifications) != Permission.Granted)
            {
                ActivityCompat.RequestPermissions(this, new[] { global::Android.Manifest.Permission.PostNotifications }, 0);
            }
        }

        static void InvokeFCMOnNewIntent(Intent intent)
        {
            // The registered service is cast to the concrete plugin type because OnNewIntent lives
            // on that type. A different registered implementation would make the cast throw.
            var firebaseCloudMessagingImplementation = (FirebaseCloudMessagingImplementation)Locator.Current.GetService<IFirebaseCloudMessaging>()!;
            firebaseCloudMessagingImplementation.OnNewIntent(intent);
        }

        /// <summary>
        /// Screen orientation is left entirely to the shared kiosk helper.
        /// </summary>
        protected override void ApplyScreenOrientation() => UiUtils.ApplyKioskScreenOrientation(this);

        /// <summary>
        /// Each step depends on the ones before it. InitMenuIcon uses the toolbar found in
        /// InitToolbar. InitTranslations uses the pager and tabs from InitViewPager. InitColors
        /// runs last because it paints every one of these views immediately.
        /// </summary>
        protected override void OnLoadView(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            InitInterpolators();
            InitToolbar();
            InitMenuIcon();
            InitProgressIndicator();
            InitDrawerLayout();
            InitNavigationView();
            InitViewPager();
            InitTranslations();
            InitColors();
        }

        void InitInterpolators()
        {
            _accelerateInterpolator = new AccelerateInterpolator();
            _decelerateInterpolator = new DecelerateInterpolator();
        }

        void InitToolbar()
        {
            // Once the toolbar is the support action bar, taps on its navigation icon reach
            // OnOptionsItemSelected as the platform Home id. That is how HandleMenuIconClick gets
            // called.
            Toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar)!;
            AppBarLayout = FindViewById<AppBarLayout>(Resource.Id.app_bar_layout)!;
            SetSupportActionBar(Toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            // The built-in title is hidden; the toolbar instead shows an image loaded in
            // SetToolbarImage.
            SupportActionBar.SetDisplayShowTitleEnabled(false);
        }
        
        void InitMenuIcon()
        {
            // The drawable can animate between the burger and X states, and AnimateToolbarIcons
            // switches it with the selection mode. The stroke is thin and the color is the header
            // icon color.
            MenuIcon = new MaterialMenuDrawable(this, ColorsDictionary.KioskHeaderIcons.ToAndroid(), MaterialMenuDrawable.Stroke.Thin);

            Toolbar!.NavigationIcon = MenuIcon;
            Toolbar.NavigationContentDescription = Translations.acc_label_toolbar_item_menu;
        }

        void InitProgressIndicator()
        {
            RefreshLayout = FindViewById<SwipeRefreshLayout>(Resource.Id.swipe_refresh_layout)!;
            // Disabled so the user cannot pull to refresh. The spinner only appears when the
            // ShowsProgressIndicator binding sets Refreshing.
            RefreshLayout.Enabled = false;
            
            RefreshLayout.SetProgressBackgroundColorSchemeColor(ColorsDictionary.ButtonPrimaryBackground.ToAndroid());
            RefreshLayout.SetColorSchemeColors(ColorsDictionary.ButtonPrimaryText.ToAndroid());
            
            // The custom behavior reports each scroll value, which CreateCoordinatorLayoutBehavior
            // turns into a bus message.
            RefreshLayout.SetCoordinatorLayoutBehavior(CreateCoordinatorLayoutBehavior());
            // The spinner's start offset is kept and its end offset is moved down by
            // 8.ToDip(this), so the spinner comes to rest slightly lower.
            RefreshLayout.SetProgressViewOffset(false, RefreshLayout.ProgressViewStartOffset, RefreshLayout.ProgressViewEndOffset + 8.ToDip(this));
        }

        CoordinatorLayout.Behavior CreateCoordinatorLayoutBehavior()
        {
            // Every reported value x is wrapped in a CollapsingToolbarScrollSignal and sent at
            // once, with no filtering or throttling.
            return new ObservableScrollingViewBehavior(x =>
            {
                _messageBus.SendMessage(new CollapsingToolbarScrollSignal(x));
            });
        }
        
        void InitDrawerLayout()
        {
            DrawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout)!;
        }

        void InitNavigationView()
        {
            DrawerView = FindViewById<NavigationView>(Resource.Id.nav_view)!;
        }

        void InitViewPager()
        {
            ViewPager = FindViewById<ViewPager>(Resource.Id.view_pager)!;
            // The tab strip is bound to the pager later, in SetTabs and on every translation
            // change, rather than here.
            Tabs = FindViewById<SmartTabLayoutPro>(Resource.Id.tabs)!;

            _adapter = new MainTabsViewPagerAdapter(this, SupportFragmentManager);
            ViewPager.Adapter = _adapter;
            // Up to five pages on each side of the current one stay alive, so switching between
            // nearby tabs does not rebuild their fragments.
            ViewPager.OffscreenPageLimit = 5;
        }

        void InitTranslations()
        {
            // The adapter is notified first so it reports updated titles. The tab strip is then
            // rebound to the pager so it rebuilds its tab views from those titles. Both steps
            // touch views, so they run on the main scheduler.
            Translations.TranslationsChangedSignals
                .ObserveOn(Schedulers.MainScheduler)
                .Do(_ => ViewPager!.Adapter!.NotifyDataSetChanged())
                .Do(_ => Tabs!.SetViewPager(ViewPager))
                .SubscribeSafe()
                .DisposeWith(_staticSignalSubscriptions);
        }

        void InitColors()
        {
            // StartWith applies the current colors once right away and then again on each color
            // change. At that first run the toolbar menu items can still be null;
            // SetToolbarIconColor skips null items.
            ColorsDictionary.ColorChangedSignals
                .StartWith(Unit.Default)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(_ =>
                {
                    var backgroundColor = ColorsDictionary.KioskHeaderBackground;
                    var iconColor = ColorsDictionary.KioskHeaderIcons;
                    
                    Toolbar!.SetBackgroundColor(backgroundColor);
                    AppBarLayout!.SetBackgroundColor(backgroundColor);
                    DrawerLayout!.SetBackgroundColor(ColorsDictionary.KioskBackground);
                    DrawerView!.SetBackgroundColor(ColorsDictionary.KioskSidebarItemBackground);
                    // Drawer items use custom action views that ignore the navigation view's own
                    // text color, so their icon and text are tinted one by one.
                    DrawerView.SetItemBackgroundColor(ColorSelectors.KioskDrawerItemBackground);
                    SetDrawerItemTextColor(ColorSelectors.KioskDrawerItemText);

                    Tabs!.SetSelectedIndicatorColors(ColorsDictionary.KioskHeaderTabsIndicator.ToAndroid());
                    Tabs.SetDefaultTabTextColor(ColorSelectors.KioskHeaderTabText);
                    Tabs.SetBackgroundColor(ColorsDictionary.KioskHeaderTabsBackground);
                    
                    MenuIcon!.SetColor(iconColor.ToAndroid());
                    
                    SetToolbarIconColor(ToolbarSearchItem, iconColor);
                    SetToolbarIconColor(ToolbarDeleteItem, iconColor);
                    SetToolbarIconColor(ToolbarShareDynamicLinkItem, iconColor);
                    SetToolbarIconColor(ToolbarSharePdfItem, iconColor);
                    
                    // Status and navigation bar coloring may fail; the wrapper only logs the
                    // failure, so the other color updates still apply.
                    TrySetStatusAndNavigationBarColor();
                })
                .DisposeWith(_staticSignalSubscriptions);
        }
        
        void SetDrawerItemTextColor(ColorStateList color)
        {
            // Walks every menu item by position and recolors the custom icon and text views that
            // AddDrawerItem created.
            var drawerSize = DrawerView!.Menu!.Size();
            for (var i = 0; i < drawerSize; i++)
            {
                SetDrawerItemTextColor(i, color);
            }
        }

        void SetDrawerItemTextColor(int index, ColorStateList color)
        {
            // Items without an action view, or whose action view lacks either the icon or the text
            // id, are left untouched.
            var drawerItemView = DrawerView!.Menu!.GetItem(index)?.ActionView;
            var iconView = drawerItemView?.FindViewById<IconView>(Resource.Id.icon);
            var textView = drawerItemView?.FindViewById<TextView>(Resource.Id.text);
            
            if (iconView != null && textView != null)
            {
                iconView.ImageTintList = color;
                textView.SetTextColor(color);
            }
        }

        static void SetToolbarIconColor(IMenuItem? menuItem, Color color)
        {
            // Only IconView action views get tinted. ValueOf makes a color state list with one
            // color for every state.
            var iconView = menuItem?.ActionView as IconView;
            if (iconView != null)
            {
                iconView.ImageTintList = ColorStateList.ValueOf(color.ToAndroid());
            }
        }
        
        void TrySetStatusAndNavigationBarColor()
        {
            try
            {
                UiUtils.SetStatusAndNavigationBarColor(this, ColorsDictionary.StatusBar);
            }
            catch (Exception e)
            {
                // Failures are logged as warnings and not rethrown, so the color subscription
                // stays alive.
                LoggerService.Current.GetLogger(nameof(MainActivity)).Warn(e, "Exception caught when trying to set status and navigation bar color: ");
            }
        }

        /// <summary>
        /// Sets up bindings that are disposed when the view model detaches. Drawer event wiring
        /// runs on the main scheduler. Every other binding is built on the binding scheduler and
        /// observed on the main scheduler before it changes views.
        /// </summary>
        protected override void OnViewModelAttached(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            // Each drawer tap closes the drawer first and then runs the matching command. An id
            // that ExecuteNavigationCommand does not know throws an ArgumentException inside this
            // pipeline.
            Scheduler.Schedule(Schedulers.MainScheduler, () =>
            {
                // Navigation drawer item selection
                DrawerView!
                    .ItemSelected()
                    .Do(_ => DrawerLayout!.CloseDrawers())
                    .Select(x => ExecuteNavigationCommand(x.EventArgs.MenuItem.ItemId))
                    .SubscribeSafe()
                    .DisposeWith(disposables);
            });

            // Most bindings simply mirror view-model values into views. SelectedTabIndex is handed
            // an observable of PageSelected positions, so the view model sees every page change. A
            // jump value is always stored in _viewPagerIndex, but the pager moves only when the
            // value differs from the current page. The selection-mode animation keeps only the
            // last mode within 100 ms. The enable binding pairs the flag with the current mode to
            // pick which icon to enable.
            Scheduler.Schedule(Schedulers.BindingScheduler, () =>
            {
                // Toolbar image
                this.WhenAnyValue(x => x.ViewModel.ShopLogoUrl)
                    .WhereNotEmpty()
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(SetToolbarImage)
                    .DisposeWith(disposables);

                // ViewPager tabs
                this.WhenAnyValue(x => x.ViewModel.Tabs)
                    .WhereNotNull()
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(SetTabs)
                    .DisposeWith(disposables);

                // Tabs.AllCaps
                this.WhenAnyValue(x => x.ViewModel.IsTabsAllCaps)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(x => Tabs!.AllCaps = x)
                    .DisposeWith(disposables);

                // Selected tab
                ViewModel.SelectedTabIndex = Observable.FromEventPattern<ViewPager.PageSelectedEventArgs>(ViewPager, nameof(ViewPager.PageSelected))
                    .Select(e => e.EventArgs.Position);

                // Jump to tab (kept as the page that SetTabs restores)
                this.WhenAnyObservable(x => x.ViewModel.JumpToTabIndexes)
                    .ObserveOn(Schedulers.MainScheduler)
                    .Do(x => _viewPagerIndex = x)
                    .Where(x => ViewPager!.CurrentItem != x)
                    .SubscribeSafe(x => ViewPager!.CurrentItem = x)
                    .DisposeWith(disposables);
                
                // Refreshing progress indicator
                this.WhenAnyValue(x => x.ViewModel.ShowsProgressIndicator)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(x => RefreshLayout!.Post(() => RefreshLayout.Refreshing = x))
                    .DisposeWith(disposables);

                // Search icon
                this.WhenAnyValue(x => x.ViewModel.ShowsSearchIcon).ObserveOn(Schedulers.MainScheduler)
                    .Where(_ => ToolbarSearchItem != null)
                    .Do(x => ToolbarSearchItem!.SetEnabled(x))
                    .Do(x => ToolbarSearchItem!.ActionView!.Visibility = x ? ViewStates.Visible : ViewStates.Invisible)
                    .SubscribeSafe()
                    .DisposeWith(disposables);

                // Navigation drawer menu
                this.WhenAnyValue(x => x.ViewModel.DrawerSettings)
                    .WhereNotNull()
                    .ObserveOn(Schedulers.MainScheduler)
                    .Do(_ => DrawerView!.Menu!.Clear())
                    .SubscribeSafe(AddDrawerItems)
                    .DisposeWith(disposables);
                
                // Toolbar animations (debounced to ensure correct state when app is loaded)
                this.WhenAnyValue(x => x.ViewModel.SelectionModeService.CurrentMode)
                    .Where(_ => AreToolbarIconsReady())
                    .Throttle(TimeSpan.FromMilliseconds(100), Schedulers.MainScheduler)
                    .DoWhere(_ => this.IsVoiceOverRunning(), x => Tabs!.Visibility = x == SelectionMode.None ? ViewStates.Visible : ViewStates.Gone)
                    .Do(AnimateToolbarIcons)
                    .SubscribeSafe()
                    .DisposeWith(disposables);
                
                // Toolbar icons that get enabled/disabled
                this.WhenAnyValue(x => x.ViewModel.SelectionModeService.IsActionEnabled)
                    .Where(_ => AreToolbarIconsReady())
                    .Select(x => Tuple.Create(ViewModel.SelectionModeService.CurrentMode, x))
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(SetToolbarIconEnabled)
                    .DisposeWith(disposables);

                // Help for remove edition toolbar button interaction
                ViewModel.HelpForRemoveEditionInteraction.RegisterUnitHandler(_ =>
                    ShowHelpOverlayAsync(Translations.help_overlay_text_remove_edition, Resource.String.icon_delete))
                    .DisposeWith(disposables);
                
                // Handle potential incoming dynamic link
                FirebaseDynamicLinksImplementation.HandleDynamicLinkAsync(Intent).Ignore();
            });
        }

        /// <summary>
        /// The toolbar height in pixels is divided by density, then 8.ToDip(this) is subtracted.
        /// For example, 168 px at density 3 gives 56, then 56 minus the padding. Width 0 lets the
        /// width follow the SVG's aspect ratio, and true asks the resolver to read the height in
        /// dip units.
        /// </summary>
        void SetToolbarImage(string imageUrl)
        {
            var imageView = FindViewById<ImageView>(Resource.Id.toolbar_image)!;
            var imageSize = (int)(Toolbar!.LayoutParameters!.Height / Resources!.DisplayMetrics!.Density) - 8.ToDip(this);
            ImageService.Instance.LoadUrl(imageUrl)
               .WithCustomDataResolver(new SvgDataResolver<ImageView>(ImageService.Instance, 0, imageSize, true))
               .Into(imageView, ImageService.Instance);
        }

        /// <summary>
        /// Assigns the items before re-binding the tab strip so the tabs read the new pages. The
        /// saved page (or the one a tab jump chose) is restored in a post so that it runs after the
        /// pager has taken in the new adapter data.
        /// </summary>
        void SetTabs(IList<Tab> tabs)
        {
            // The tab strip must be rebound after the items change, or it keeps showing the old
            // tabs.
            _adapter.Items = tabs;

            Tabs!.SetViewPager(ViewPager);
            // smoothScroll is false, so the restored page appears without a swipe animation. If
            // the saved index is 4 but only 3 tabs arrive, the pager clamps to its last page.
            ViewPager!.Post(() => ViewPager.SetCurrentItem(_viewPagerIndex, false));
        }
        
        /// <summary>
        /// The navigation icon has two jobs. In the X state it cancels the current selection mode,
        /// and the mode binding then animates it back to the burger. In the burger state it opens
        /// the drawer from the start edge.
        /// </summary>
        void HandleMenuIconClick()
        {
            if (MenuIcon!.GetIconState() == MaterialMenuDrawable.IconState.X)
            {
                ViewModel.SelectionModeService.Cancel();
                return;
            }
            
            DrawerLayout!.OpenDrawer(GravityCompat.Start);
        }

        /// <summary>
        /// Each known drawer id runs one view-model command, and the returned IDisposable is that
        /// command's subscription. The close item only closes the drawer, so it returns an empty
        /// disposable. Any other id throws.
        /// </summary>
        IDisposable ExecuteNavigationCommand(long menuItemId)
        {
            switch (menuItemId)
            {
                case Resource.Id.sign_in:
                    return ViewModel.HandleSignInNavigationItemTapCommand.Execute().SubscribeSafe();
                case Resource.Id.purchases:
                    return ViewModel.NavigateToPurchaseViewCommand.Execute().SubscribeSafe();
                case Resource.Id.voucher:
                    return ViewModel.NavigateToVoucherViewCommand.Execute().SubscribeSafe();
                case Resource.Id.settings:
                    return ViewModel.NavigateToSettingsCommand.Execute().SubscribeSafe();
                case Resource.Id.help:
                    return ViewModel.NavigateToHelpCommand.Execute().SubscribeSafe();
                case Resource.Id.sharing:
                    return ViewModel.ShareAppCommand.Execute().SubscribeSafe();
                case Resource.Id.restore_purchase:
                    return ViewModel.RestorePurchasesCommand.Execute().SubscribeSafe();
                case Resource.Id.imprint:
                    return ViewModel.NavigateToImprintViewCommand.Execute().SubscribeSafe();
                case Resource.Id.general_link:
                    return ViewModel.NavigateToGeneralLinksViewCommand.Execute().SubscribeSafe();
                case Resource.Id.products:
                    return ViewModel.NavigateToProductsViewCommand.Execute().SubscribeSafe();
                case Resource.Id.static_html:
                    return ViewModel.NavigateToStaticHtmlViewCommand.Execute().SubscribeSafe();
                case Resource.Id.static_html2:
                    return ViewModel.NavigateToStaticHtml2ViewCommand.Execute().SubscribeSafe();
                case Resource.Id.static_html3:
                    return ViewModel.NavigateToStaticHtml3ViewCommand.Execute().SubscribeSafe();
                case Resource.Id.static_html4:
                    return ViewModel.NavigateToStaticHtml4ViewCommand.Execute().SubscribeSafe();
                case Resource.Id.close:
                    DrawerLayout!.CloseDrawer(GravityCompat.Start);
                    return Disposable.Empty;
                default:
                    throw new ArgumentException($"Unknown navigation item: {menuItemId}");
            }
        }

        /// <summary>
        /// All four items are assigned together in OnCreateOptionsMenu. Until then, bindings that
        /// animate or enable toolbar icons drop their values.
        /// </summary>
        bool AreToolbarIconsReady() => ToolbarSearchItem != null && ToolbarDeleteItem != null && ToolbarShareDynamicLinkItem != null && ToolbarSharePdfItem != null;

        /// <summary>
        /// Call order sets drawer order, because AddDrawerItem uses the current menu size as each
        /// item's order. Settings and help are always added. The close item is added only while a
        /// screen reader is running. Every other item depends on its setting flag.
        /// </summary>
        void AddDrawerItems(DrawerSettings settings)
        {
            AddDrawerItemIfNeeded(Resource.Id.close, Resource.String.icon_close, Translations.close, this.IsVoiceOverRunning());
            
            AddDrawerItemIfNeeded(Resource.Id.products, Resource.String.icon_grid, Translations.button_text_products, settings.IsMultiKioskEnabled);

            AddDrawerItemIfNeeded(Resource.Id.sign_in, Resource.String.icon_identity, settings.SignInTitle, settings.IsSignInEnabled);
            AddDrawerItemIfNeeded(Resource.Id.purchases, Resource.String.icon_basket, Translations.button_text_subscription, settings.IsPurchaseOverviewEnabled);
            AddDrawerItemIfNeeded(Resource.Id.voucher, Resource.String.icon_shopping_cart, Translations.button_text_voucher, settings.IsVoucherEnabled);
            
            AddDrawerItemIfNeeded(Resource.Id.settings, Resource.String.icon_cog, Translations.button_text_settings);
            AddDrawerItemIfNeeded(Resource.Id.help, Resource.String.icon_info, Translations.button_text_help);
            
            AddDrawerItemIfNeeded(Resource.Id.sharing, Resource.String.icon_share, Translations.button_text_sharing, settings.IsSharingEnabled);
            AddDrawerItemIfNeeded(Resource.Id.restore_purchase, Resource.String.icon_reload, Translations.button_text_restore, settings.IsIapRestoreEnabled);

            AddDrawerItemIfNeeded(Resource.Id.static_html, Resource.String.icon_document, Translations.button_static_html, settings.IsStaticHtmlEnabled);
            AddDrawerItemIfNeeded(Resource.Id.static_html2, Resource.String.icon_document, Translations.button_static_html_2, settings.IsStaticHtml2Enabled);
            AddDrawerItemIfNeeded(Resource.Id.static_html3, Resource.String.icon_document, Translations.button_static_html_3, settings.IsStaticHtml3Enabled);
            AddDrawerItemIfNeeded(Resource.Id.static_html4, Resource.String.icon_document, Translations.button_static_html_4, settings.IsStaticHtml4Enabled);
            AddDrawerItemIfNeeded(Resource.Id.imprint, Resource.String.icon_document, Translations.button_text_imprint, settings.IsImprintEnabled);
            
            AddDrawerItemIfNeeded(Resource.Id.general_link, Resource.String.icon_website, Translations.button_text_general_links, settings.IsGeneralLinksEnabled);
        }

        /// <summary>
        /// shouldAdd defaults to true, which is how settings and help are added unconditionally.
        /// </summary>
        void AddDrawerItemIfNeeded(int itemResId, int iconResId, string title, bool shouldAdd = true)
        {
            if (shouldAdd)
            {
                TryAddDrawerItem(itemResId, iconResId, title);
            }
        }

        void TryAddDrawerItem(int itemResId, int iconResId, string title)
        {
            try
            {
                // If the icon string resource cannot be read, an empty icon is used. Any other
                // failure is logged and only this item is skipped, so the remaining items are
                // still added.
                AddDrawerItem(itemResId, this.GetStringSafe(iconResId, ""), title);
            }
            catch (Exception e)
            {
                LoggerService.Current.GetLogger(nameof(MainActivity)).Warn(e, "Exception caught when trying to add drawer item: ");
            }
        }

        void AddDrawerItem(int itemResId, string icon, string title)
        {
            var text = ColorSelectors.KioskDrawerItemText;

            // The item is added in group 0 with its order equal to the current item count, which
            // appends it. The title resource used here is cleared again below.
            var menuItem = DrawerView!.Menu!.Add(0, itemResId, DrawerView.Menu.Size(), Resource.String.close)!;

            // The drawer_item layout supplies the icon and text ids that SetDrawerItemTextColor
            // looks for later.
            var customView = LayoutInflater!.Inflate(Resource.Layout.drawer_item, null, false)!;
            var iconView = customView.FindViewById<IconView>(Resource.Id.icon)!;
            var textView = customView.FindViewById<TextView>(Resource.Id.text)!;

            iconView.Icon = icon;
            iconView.ImageTintList = text;
            textView.Text = title;
            textView.SetTextColor(text);

            // The native title is cleared so the item shows only the custom action view, which
            // draws both the icon and the label.
            menuItem.SetTitle((Java.Lang.ICharSequence?)null);
            menuItem.SetActionView(customView);
        }

        /// <summary>
        /// Going back to None hides whichever action icon is showing: share-link first, then
        /// share-PDF, otherwise delete. Search then returns and the menu icon becomes the burger.
        /// Each other mode swaps search for its own action, shows the X and updates the
        /// accessibility label. Any unknown mode changes nothing.
        /// </summary>
        void AnimateToolbarIcons(SelectionMode selectionMode)
        {
            switch (selectionMode)
            {
                case SelectionMode.None:
                    AnimateToolbarIcons(ToolbarShareDynamicLinkItem!.IsVisible ? ToolbarShareDynamicLinkItem : ToolbarSharePdfItem!.IsVisible ? ToolbarSharePdfItem : ToolbarDeleteItem!, ToolbarSearchItem!);
                    MenuIcon!.AnimateIconState(MaterialMenuDrawable.IconState.Burger);
                    Toolbar!.NavigationContentDescription = Translations.acc_label_toolbar_item_menu;
                    break;
                case SelectionMode.Removing:
                    AnimateToolbarIcons(ToolbarSearchItem!, ToolbarDeleteItem!);
                    MenuIcon!.AnimateIconState(MaterialMenuDrawable.IconState.X);
                    Toolbar!.NavigationContentDescription = Translations.acc_label_toolbar_item_cancel;
                    break;
                case SelectionMode.DeeplinkShare:
                    AnimateToolbarIcons(ToolbarSearchItem!, ToolbarShareDynamicLinkItem!);
                    MenuIcon!.AnimateIconState(MaterialMenuDrawable.IconState.X);
                    Toolbar!.NavigationContentDescription = Translations.acc_label_toolbar_item_cancel;
                    break;
                case SelectionMode.PdfShare:
                    AnimateToolbarIcons(ToolbarSearchItem!, ToolbarSharePdfItem!);
                    MenuIcon!.AnimateIconState(MaterialMenuDrawable.IconState.X);
                    Toolbar!.NavigationContentDescription = Translations.acc_label_toolbar_item_cancel;
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// The hidden icon slides right by its width plus the toolbar's right padding over 200 ms.
        /// Only then are the menu items' visibilities swapped. The new icon starts at the same
        /// offset and slides back to 0 over 200 ms. For example, a 72 px icon with 16 px padding
        /// travels 88 px each way.
        /// </summary>
        void AnimateToolbarIcons(IMenuItem itemToHide, IMenuItem itemToShow)
        {
            var iconToHide = itemToHide.ActionView!;
            iconToHide.Animate()
                !.TranslationXBy(iconToHide.Width + Toolbar!.PaddingRight)
                .SetDuration(200)
                .SetInterpolator(_accelerateInterpolator)
                .WithEndAction(() =>
                {
                    var iconToShow = itemToShow.ActionView!;
                    itemToHide.SetVisible(false);
                    itemToShow.SetVisible(true);
                    iconToShow.TranslationX = iconToHide.Width + Toolbar.PaddingRight;
                    iconToShow.Animate()
                        ?.TranslationX(0)
                        .SetDuration(200)
                        .SetInterpolator(_decelerateInterpolator)
                        .WithEndAction((Java.Lang.IRunnable?)null);
                });
        }
        
        /// <summary>
        /// Enables or disables the action icon that belongs to the given mode. The flag is set on
        /// the action view because clicks arrive through that view.
        /// </summary>
        void SetToolbarIconEnabled(Tuple<SelectionMode, bool> tuple)
        {
            var selectionMode = tuple.Item1;
            var isEnabled = tuple.Item2;
            
            GetToolbarItem(selectionMode).ActionView!.Enabled = isEnabled;
        }

        /// <summary>
        /// None and Removing both map to the delete item, as do any other modes not listed.
        /// </summary>
        IMenuItem GetToolbarItem(SelectionMode selectionMode)
        {
            switch (selectionMode)
            {
                case SelectionMode.PdfShare:
                    return ToolbarSharePdfItem!;
                case SelectionMode.DeeplinkShare:
                    return ToolbarShareDynamicLinkItem!;
                default:
                    return ToolbarDeleteItem!;
            }
        }

        /// <summary>
        /// The overlay is placed on top of the drawer layout, which is the root container, and
        /// removed once ShowAsync completes.
        /// </summary>
        async Task ShowHelpOverlayAsync(string text, int iconResId)
        {
            var helpOverlay = HelpOverlay.Create(this, text, iconResId);

            DrawerLayout!.AddView(helpOverlay);
            
            await helpOverlay.ShowAsync();
            
            DrawerLayout.RemoveView(helpOverlay);
        }

        /// <summary>
        /// While a screen reader is running, a handled signal is sent at once and the carousel is
        /// never shown. Otherwise only ratios above zero pass through, and each ratio is paired
        /// with the latest show flag. Nothing reaches the handler until both values have arrived.
        /// </summary>
        protected override void OnViewModelActivated(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            Scheduler.Schedule(Schedulers.BindingScheduler, () =>
            {
                // Promotion carousel visibility
                this.WhenAnyValue(x => x.ViewModel.PromotionCarouselRatio)
                    .DoWhere(_ => this.IsVoiceOverRunning(), _ => SendPromotionVisibilityHandledSignal())
                    .WhereGreaterZero()
                    .Where(_ => !this.IsVoiceOverRunning())
                    .CombineLatest(this.WhenAnyValue(x => x.ViewModel.ShowsPromotionCarousel), (x, y) => (x, y))
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(x => TryHandlePromotionCarouselVisibility(x.y, x.x))
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// The handled signal is sent only after showing or hiding succeeds. On an exception it is
        /// logged and no signal is sent.
        /// </summary>
        void TryHandlePromotionCarouselVisibility(bool shouldShow, float viewRatio)
        {
            try
            {
                HandlePromotionCarouselVisibility(shouldShow, viewRatio);
                SendPromotionVisibilityHandledSignal();
            }
            catch (Exception e)
            {
                LoggerService.Current.GetLogger(nameof(MainActivity)).Warn(e, "Exception caught when handling promotion visibility: ");
            }
        }
        
        void HandlePromotionCarouselVisibility(bool shouldShow, float viewRatio)
        {
            if (shouldShow)
            {
                AddPromotionCarouselIfNeeded(viewRatio);
                return;
            }
            
            RemovePromotionCarouselIfNeeded();
        }

        /// <summary>
        /// A non-null container means the carousel is already showing, so repeated show values do
        /// not add it twice.
        /// </summary>
        void AddPromotionCarouselIfNeeded(float viewRatio)
        {
            if (PromotionCarouselContainer == null)
            {
                AddPromotionCarousel(viewRatio);
            }
        }

        void AddPromotionCarousel(float viewRatio)
        {
            PromotionCarouselContainer = FindViewById<FrameLayout>(Resource.Id.promotion_carousel_container)!;
            // Height is ratio times the container's current width. A ratio of 0.5 on a 1080 px
            // width gives 540 px. A container that has not been laid out yet has width 0 and gets
            // height 0.
            PromotionCarouselContainer.SetHeight((int)(viewRatio * PromotionCarouselContainer.Width));

            PromotionCarouselContainer.SetBackgroundColor(ColorsDictionary.KioskBackground);
            PromotionCarouselContainer.Visibility = ViewStates.Visible;
            PromotionCarouselView = new PromotionCarouselView();

            // Converting the Maui view to a platform view relies on the Forms.Init call in
            // OnCreate.
            PromotionCarouselContainer.AddView(PromotionCarouselView.ToPlatform(this));

            // Called each time a carousel is added, so every show registers another
            // collapsed-signal source on the bus.
            RegisterToolbarIsCollapsedSignals();
        }

        void RegisterToolbarIsCollapsedSignals()
        {
            // The toolbar counts as collapsed once the app bar has moved up by at least the
            // carousel height. With a 540 px carousel, an offset of -540 gives true.
            // DistinctUntilChanged sends only the changes, and no signals come while the container
            // is null.
            _messageBus.RegisterMessageSource(
                Observable.FromEventPattern<AppBarLayout.OffsetChangedEventArgs>(AppBarLayout, nameof(AppBarLayout.OffsetChanged))
                    .Where(_ => PromotionCarouselContainer != null)
                    .Select(x => -x.EventArgs.VerticalOffset >= PromotionCarouselContainer!.LayoutParameters!.Height)
                    .DistinctUntilChanged()
                    .Select(x => new ToolbarIsCollapsedSignal(x)));
        }

        /// <summary>
        /// Hidden, emptied and the reference cleared, so the next show signal builds a
        /// fresh carousel.
        /// </summary>
        void RemovePromotionCarouselIfNeeded()
        {
            if (PromotionCarouselContainer != null)
            {
                PromotionCarouselContainer.Visibility = ViewStates.Gone;
                PromotionCarouselContainer.RemoveAllViews();
                PromotionCarouselContainer = null;
            }
        }

        void SendPromotionVisibilityHandledSignal()
        {
            // Converts the container's pixel height to density-independent units; 540 px at
            // density 3 gives 180. With no container, or no layout parameters, the result is 0.
            var heightDp = PromotionCarouselContainer?.LayoutParameters?.Height / DeviceDisplay.MainDisplayInfo.Density;
            _messageBus.SendMessage(new PromotionVisibilityHandledSignal(heightDp ?? 0));
        }

        /// <summary>
        /// Inflates the toolbar menu, keeps references to its four items, and gives each one an
        /// IconView action view. Search starts invisible until ShowsSearchIcon shows it. The three
        /// action icons start disabled until IsActionEnabled enables one of them. Returning true
        /// lets the menu be shown.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu? menu)
        {
            MenuInflater.Inflate(Resource.Menu.kiosk_toolbar, menu);
            
            ToolbarSearchItem = menu!.FindItem(Resource.Id.search);
            ToolbarDeleteItem = menu.FindItem(Resource.Id.action_delete);
            ToolbarShareDynamicLinkItem = menu.FindItem(Resource.Id.share_deeplink);
            ToolbarSharePdfItem = menu.FindItem(Resource.Id.share_pdf);

            ToolbarSearchItem!.SetActionView(GetToolbarIconView(ToolbarSearchItem, Resource.String.icon_search, Translations.acc_label_toolbar_item_search, ViewStates.Invisible));
            ToolbarDeleteItem!.SetActionView(GetDisableableToolbarIconView(ToolbarDeleteItem, Resource.String.icon_delete, Translations.acc_label_toolbar_item_delete));
            ToolbarShareDynamicLinkItem!.SetActionView(GetDisableableToolbarIconView(ToolbarShareDynamicLinkItem, Resource.String.icon_share, Translations.acc_label_toolbar_item_share_deeplink));
            ToolbarSharePdfItem!.SetActionView(GetDisableableToolbarIconView(ToolbarSharePdfItem, Resource.String.icon_pdf, Translations.acc_label_toolbar_item_share_pdf));
            
            return true;
        }

        IconView GetToolbarIconView(IMenuItem? menuItem, int iconResId, string accessibilityLabel, ViewStates visibility = ViewStates.Visible)
        {
            // The far (left) padding is 32.ToDip(this) and the other sides are 16.ToDip(this),
            // which spaces the icons apart in the toolbar.
            var paddingFarPx = 32.ToDip(this);
            var paddingNearPx = 16.ToDip(this);
            var icon = GetString(iconResId);
            var view = new IconView(this) { Icon = icon };
            view.SetTintColor(ColorsDictionary.KioskHeaderIcons.ToAndroid());
            UiUtils.SetSelectableItemBackgroundBorderless(view);
            view.IconSize = 24.ToDip(this);
            view.Clickable = true;
            // A menu item with a custom action view does not report its own taps, so the view's
            // click is sent to OnOptionsItemSelected by hand.
            view.Click += (_, __) => OnOptionsItemSelected(menuItem!);
            view.SetPadding(paddingFarPx, paddingNearPx, paddingNearPx, paddingNearPx);
            view.Visibility = visibility;
            view.ContentDescription = accessibilityLabel;
            
            return view;
        }
        
        IconView GetDisableableToolbarIconView(IMenuItem? menuItem, int iconResId, string accessibilityLabel)
        {
            var view = GetToolbarIconView(menuItem, iconResId, accessibilityLabel);
            view.Enabled = false;
            return view;
        }

        /// <summary>
        /// Home is the toolbar's navigation icon. Delete, share-link and share-PDF all call the
        /// same service action, and the service's current mode decides what that action does. The
        /// base call always runs.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case global::Android.Resource.Id.Home:
                    HandleMenuIconClick();
                    break;
                case Resource.Id.search:
                    ViewModel.NavigateToMainSearchViewCommand.Execute().SubscribeSafe();
                    break;
                case Resource.Id.action_delete:
                case Resource.Id.share_deeplink:
                case Resource.Id.share_pdf:
                    ViewModel.SelectionModeService.ExecuteAction();
                    break;
                default:
                    break;
            }
            
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            
            // Activity results go on to the navigation service after the base class handles them.
            NavigationService.HandleActivityResult(requestCode, resultCode, data);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            
            // The page saved here comes back through OnCreate into _viewPagerIndex and is applied
            // by the post in SetTabs.
            outState.PutInt(InstanceStateKeyViewPageIndex, ViewPager!.CurrentItem);
        }

        protected override void OnDestroy()
        {
            // The global color and translation subscriptions are disposed before base teardown, so
            // no color or text update reaches these views afterwards.
            _staticSignalSubscriptions.Dispose();
            
            base.OnDestroy();
        }

        /// <summary>
        /// These view and menu references are nullable because they are set at different times:
        /// views in OnLoadView, menu items in OnCreateOptionsMenu, and the carousel only while it
        /// is shown.
        /// </summary>
        AndroidX.AppCompat.Widget.Toolbar? Toolbar { get; set; }
        MaterialMenuDrawable? MenuIcon { get; set; }
        AppBarLayout? AppBarLayout { get; set; }
        SwipeRefreshLayout? RefreshLayout { get; set; }
        ViewPager? ViewPager { get; set; }
        SmartTabLayoutPro? Tabs { get; set; }
        DrawerLayout? DrawerLayout { get; set; }
        NavigationView? DrawerView { get; set; }
        /// <summary>
        /// Non-null only while the promotion carousel is shown; RemovePromotionCarouselIfNeeded
        /// sets it back to null.
        /// </summary>
        FrameLayout? PromotionCarouselContainer { get; set; }
        ContentView? PromotionCarouselView { get; set; }
        IMenuItem? ToolbarSearchItem { get; set; }
        IMenuItem? ToolbarDeleteItem { get; set; }
        IMenuItem? ToolbarShareDynamicLinkItem { get; set; }
        IMenuItem? ToolbarSharePdfItem { get; set; }

        /// <summary>
        /// Layout resource for this screen; its ids must include every view that the Find calls
        /// above look up.
        /// </summary>
        protected override int LayoutResId => Resource.Layout.main_activity;
    }
}
