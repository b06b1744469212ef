/*
 * Binds a settings screen to an ISettingsViewModel in two phases. On load, OnLoadView finds the
 * labels, switches, language spinner, storage-limit seek bar and disk-space views, gives them
 * translated texts, and subscribes to colour-change signals so branding colours are applied now
 * and again on every change. Once the view model is attached, user input (switch clicks, seek bar
 * release, language selection) goes to view-model setter observables, and view-model properties
 * flow back into the widgets on the main scheduler. Sections and switches the view model reports
 * as hidden are removed once. Every subscription goes into the CompositeDisposable the base class
 * passes in.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.App;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.DrawerLayout.Widget;
using FFImageLoading.Work;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.UI.Droid.Resources;
using DorleVan.UI.Droid.Source.Adapters;
using DorleVan.UI.Droid.ViewPager;
using DorleVan.UI.Droid.ViewUtils;
using DorleVan.UI.Resources;
using DorleVan.UI.Utils;
using ReactiveUI;
using Xamarin.Forms.Platform.Android;
using DiscreteSeekBar = Org.Adw.Library.Widgets.Discreteseekbar.DiscreteSeekBar;

namespace DorleVan.UI.Droid
{
    [Activity(Label = "SettingsActivity")]
    public partial class SettingsActivity : ModalActivityBase<ISettingsViewModel>
    {
        private TextView GeneralLabel { get; set; }
        private TextView ReaderLabel { get; set; }
        private View StorageLimitLayout { get; set; }

        private Switch AnalyticsSwitch { get; set; }
        private Switch WifiSwitch { get; set; }
        private Switch ShowHotzonesSwitch { get; set; }
        private Switch ReaderColorSwitch { get; set; }
        private Switch DarkModeSwitch { get; set; }
        private Spinner LanguageDropDown { get; set; }
        private Switch StorageLimitSwitch { get; set; }
        private Switch ShowStorageLimitReachedDialogSwitch { get; set; }
        private DiscreteSeekBar StorageLimitSeekBar { get; set; }
        private TextView StorageLimitLabel { get; set; }

        private View DiskSpaceProgressIndicator { get; set; }
        private TextView DiskSpaceLabel { get; set; }

        public SettingsActivity() { }
        public SettingsActivity(IntPtr handle, Android.Runtime.JniHandleOwnership ownership) { }


        /// <summary>
        /// Read once during load, so the landscape check and the padding computed from it use the
        /// orientation the activity had at that moment.
        /// </summary>
        private DisplayMetrics _displayMetrics;
        /// <summary>
        /// Opens or closes StorageLimitLayout whenever the view model's IsStorageLimitEnabled
        /// changes.
        /// </summary>
        private ClosableViewAnimator _storageLimitLayoutAnimator;
        /// <summary>
        /// Null until SetLanguageCodes runs. The colour callback checks for null because it can
        /// fire before the language list has arrived.
        /// </summary>
        private LanguageDropDownAdapter _languageDropDownAdapter;


        #region Load
        /// <summary>
        /// The display metrics must be set before InitViews, whose landscape check reads them.
        /// InitViews must run before InitColors, because the colour callback runs at once and uses
        /// every view it finds.
        /// </summary>
        protected override void OnLoadView(CompositeDisposable disposables)
        {
            base.OnLoadView(disposables);

            SupportActionBar.Title = Translations.button_text_settings;

            InitDisplayMetrics();
            InitViews();
            InitColors(disposables);
        }


        private void InitDisplayMetrics()
        {
            _displayMetrics = Resources.DisplayMetrics;
        }

        private void InitViews()
        {
            InitSectionLabels();
            InitSwitches();
            InitLanguageDropDown();
            InitStorageLimitViews();
            InitDiskSpaceViews();
        }

        private void InitSectionLabels()
        {
            GeneralLabel = FindViewById<TextView>(Resource.Id.general_label);
            GeneralLabel.Text = Translations.settings_section_general;

            ReaderLabel = FindViewById<TextView>(Resource.Id.reader_label);
            ReaderLabel.Text = Translations.settings_section_reader;

        }

        private void InitSwitches()
        {
            AnalyticsSwitch = FindViewById<Switch>(Resource.Id.analytics_switch);
            AnalyticsSwitch.Text = Translations.settings_analytics_enabled;

            WifiSwitch = FindViewById<Switch>(Resource.Id.wifi_switch);
            WifiSwitch.Text = Translations.settings_download_only_via_wifi;

            ShowHotzonesSwitch = FindViewById<Switch>(Resource.Id.show_hotzones_switch);
            ShowHotzonesSwitch.Text = Translations.settings_highlight_hotzones;

            ReaderColorSwitch = FindViewById<Switch>(Resource.Id.reader_color_switch);
            ReaderColorSwitch.Text = Translations.settings_reader_background_color;

            DarkModeSwitch = FindViewById<Switch>(Resource.Id.dark_mode_switch);
            DarkModeSwitch.Text = Translations.settings_dark_mode;

            StorageLimitSwitch = FindViewById<Switch>(Resource.Id.storage_limit_switch);
            StorageLimitSwitch.Text = Translations.settings_memory_management;

            ShowStorageLimitReachedDialogSwitch = FindViewById<Switch>(Resource.Id.show_storage_limit_reached_dialog_switch);
            ShowStorageLimitReachedDialogSwitch.Text = Translations.show_storage_limit_dialog;
        }

        private void InitLanguageDropDown()
        {
            LanguageDropDown = FindViewById<Spinner>(Resource.Id.language_drop_down);
        }

        private void InitStorageLimitViews()
        {
            StorageLimitLayout = FindViewById(Resource.Id.memory_management_layout);
            StorageLimitLabel = FindViewById<TextView>(Resource.Id.storage_limit_label);
            StorageLimitSeekBar = FindViewById<DiscreteSeekBar>(Resource.Id.storage_limit_seek_bar);

            _storageLimitLayoutAnimator = new ClosableViewAnimator(StorageLimitLayout);

            StorageLimitLabel.Text = Translations.disk_memory_slider_description_with_number;
            // The seek bar's progress is the storage-limit value sent to
            // ViewModel.SetStorageLimit. Together with Max, this keeps it within 1 to 10.
            StorageLimitSeekBar.Min = 1;
            StorageLimitSeekBar.Max = 10;

            // Hide this information from accessibility services as we depend on the seek bar accessibility information.
            StorageLimitLabel.SetIsAccessible(false);

            AdaptMemoryManagementLayoutForLandscapeIfNeeded();
        }

        /// <summary>
        /// The layout is treated as landscape only when the screen is strictly wider than it is
        /// tall. A square screen keeps the default layout.
        /// </summary>
        private void AdaptMemoryManagementLayoutForLandscapeIfNeeded()
        {
            var isLandscape = _displayMetrics.WidthPixels > _displayMetrics.HeightPixels;

            if (isLandscape)
                AdaptMemoryManagementLayoutForLandscape();
        }

        /// <summary>
        /// Makes the storage-limit panel span the full screen width while its content stays within
        /// a centred band as wide as the screen height. The 100 ms delay lets the view be laid out
        /// first, so GetLocationOnScreen returns its real position.
        /// </summary>
        private void AdaptMemoryManagementLayoutForLandscape()
        {
            StorageLimitLayout.PostDelayed(() =>
            {
                // Example: on a 1920×1080 screen, (1920 − 1080) / 2 = 420 pixels, plus the
                // padding_large_x dimension, goes on each side.
                int borderOffset = (int)((_displayMetrics.WidthPixels - _displayMetrics.HeightPixels) / 2f + Resources.GetDimension(Resource.Dimension.padding_large_x));
                StorageLimitLayout.LayoutParameters.Width = _displayMetrics.WidthPixels;
                // Moves the view left by its own on-screen X, so its left edge lines up with the
                // screen's left edge.
                StorageLimitLayout.TranslationX = -StorageLimitLayout.GetLocationOnScreen().X;
                StorageLimitLayout.SetPadding(
                    borderOffset,
                    StorageLimitLayout.PaddingTop,
                    borderOffset,
                    StorageLimitLayout.PaddingBottom
                );
            }, 100);
        }

        private void InitDiskSpaceViews()
        {
            DiskSpaceLabel = FindViewById<TextView>(Resource.Id.disk_space_label);
            DiskSpaceProgressIndicator = FindViewById(Resource.Id.disk_space_progress_indicator);

            DiskSpaceLabel.Text = Translations.disk_memory_usage;
        }

        private void InitColors(CompositeDisposable disposables)
        {
            // StartWith makes the callback run once right away, which gives the first colouring.
            // Later ColorChangedSignals repaint the views whenever the colours change.
            ColorsDictionary
                .ColorChangedSignals
                .StartWith(Unit.Default)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(_ =>
                {
                    var colorKioskText = ColorsDictionary.KioskText;

                    GeneralLabel.SetTextColor(colorKioskText);
                    ReaderLabel.SetTextColor(colorKioskText);
                    StorageLimitLabel.SetTextColor(colorKioskText);
                    DiskSpaceLabel.SetTextColor(colorKioskText);

                    StorageLimitLayout.SetBackgroundColor(ColorsDictionary.StorageLimitBackground);

                    AnalyticsSwitch.ApplyBrandingColors();
                    ShowHotzonesSwitch.ApplyBrandingColors();
                    WifiSwitch.ApplyBrandingColors();
                    ReaderColorSwitch.ApplyBrandingColors();
                    DarkModeSwitch.ApplyBrandingColors();
                    StorageLimitSwitch.ApplyBrandingColors();
                    ShowStorageLimitReachedDialogSwitch.ApplyBrandingColors();
                    StorageLimitSeekBar.ApplyBrandingColors();
                    LanguageDropDown.ApplyBrandingColors();

                    // The dropdown's item views are drawn by the adapter, so they are rebuilt to
                    // pick up the new colours.
                    _languageDropDownAdapter?.NotifyDataSetChanged();

                })
                .DisposeWith(disposables);

        }

        protected override void OnViewModelAttached(CompositeDisposable disposables)
        {

            // Input handlers are wired on the main scheduler because they attach to Android view
            // events.
            Scheduler.Schedule(Schedulers.MainScheduler, () =>
            {

                // Click fires after the switch has toggled, so Checked already holds the new value
                // sent to the view model. SelectMany subscribes to each setter observable, and it
                // does not cancel one that is still running when a new click arrives.
                AnalyticsSwitch.Events().Click.SelectMany(_ => ViewModel.SetIsAnalyticsEnabled(AnalyticsSwitch.Checked)).SubscribeSafe().DisposeWith(disposables);
                WifiSwitch.Events().Click.SelectMany(_ => ViewModel.SetDownloadOnlyViaWifiSetting(WifiSwitch.Checked)).SubscribeSafe().DisposeWith(disposables);
                ShowHotzonesSwitch.Events().Click.SelectMany(_ => ViewModel.SetShowHotzonesSetting(ShowHotzonesSwitch.Checked)).SubscribeSafe().DisposeWith(disposables);
                ReaderColorSwitch.Events().Click.SelectMany(_ => ViewModel.SetIsReaderBackgroundWhiteSetting(ReaderColorSwitch.Checked)).SubscribeSafe().DisposeWith(disposables);
                DarkModeSwitch.Events().Click.SelectMany(_ => ViewModel.SetIsDarkModeEnabled(DarkModeSwitch.Checked)).SubscribeSafe().DisposeWith(disposables);
                StorageLimitSwitch.Events().Click.SelectMany(_ => ViewModel.SetIsStorageLimitSettingEnabled(StorageLimitSwitch.Checked)).SubscribeSafe().DisposeWith(disposables);
                ShowStorageLimitReachedDialogSwitch.Events().Click.SelectMany(_ => ViewModel.SetShouldAskForStorageLimitVerification(ShowStorageLimitReachedDialogSwitch.Checked)).SubscribeSafe().DisposeWith(disposables);

                // While the user drags, only the label follows the progress. The view model is not
                // called for each intermediate value.
                Observable
                .FromEventPattern(StorageLimitSeekBar, nameof(StorageLimitSeekBar.ProgressChanged))
                .Select(_ => StorageLimitSeekBar.Progress)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(SetStorageLimitLabel)
                .DisposeWith(disposables);

                // The value is saved to the view model only when the finger is lifted.
                Observable
                .FromEventPattern(StorageLimitSeekBar, nameof(StorageLimitSeekBar.StopTrackingTouch))
                .SelectMany(_ => ViewModel.SetStorageLimit(StorageLimitSeekBar.Progress))
                .SubscribeSafe()
                .DisposeWith(disposables);

                // The adapter is set only in SetLanguageCodes, so ItemSelected cannot fire before
                // _languageDropDownAdapter exists. The event position maps to a language code
                // through the adapter.
                Observable
                .FromEventPattern<AdapterView.ItemSelectedEventArgs>(LanguageDropDown, nameof(LanguageDropDown.ItemSelected))
                .SelectMany(x => ViewModel.SetContentLanguage(_languageDropDownAdapter.GetItem(x.EventArgs.Position).ToString()))
                .SubscribeSafe()
                .DisposeWith(disposables);

            });

            // The bindings from view model to view are set up on the binding scheduler. Each one
            // moves to the main scheduler before it touches a widget.
            Scheduler.Schedule(Schedulers.BindingScheduler, () =>
            {


                // FirstAsync makes each removal run once. After a view is detached it is not put
                // back, even if the flag later becomes true.
                this.WhenAnyValue(x => x.ViewModel.ShowsSectionGeneral)
                .Where(x => x == false)
                .ObserveOn(Schedulers.MainScheduler)
                .FirstAsync()
                .SubscribeSafe(_ => RemoveSectionGeneral())
                .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.ShowsSectionReader)
                .Where(x => x == false)
                .ObserveOn(Schedulers.MainScheduler)
                .FirstAsync()
                .SubscribeSafe(_ => RemoveSectionReader())
                .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.ShowsAnalyticsSwitch)
                .Where(x => x == false)
                .ObserveOn(Schedulers.MainScheduler)
                .FirstAsync()
                .SubscribeSafe(_ => AnalyticsSwitch.RemoveFromParent())
                .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.ShowsDarkModeSwitch)
                .Where(x => x == false)
                .ObserveOn(Schedulers.MainScheduler)
                .FirstAsync()
                .SubscribeSafe(_ => DarkModeSwitch.RemoveFromParent())
                .DisposeWith(disposables);

                // These bindings keep no guard against clicks. Setting Checked programmatically
                // does not raise the Click event, so the value is not echoed back to the view
                // model.
                this.WhenAnyValue(x => x.ViewModel.IsAnalyticsEnabled)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(x => AnalyticsSwitch.Checked = x)
                .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.ShouldDownloadOnlyViaWifi)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(x => WifiSwitch.Checked = x)
                .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.ShouldShowHotzones)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(x => ShowHotzonesSwitch.Checked = x)
                .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.IsReaderBackgroundWhite)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(x => ReaderColorSwitch.Checked = x)
                .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.IsDarkModeEnabled)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(x => DarkModeSwitch.Checked = x)
                .DisposeWith(disposables);

                // The adapter is built only once, from the first list that passes WhereHasItems
                // and the selected code at that moment. Later changes to LanguageCodes or
                // SelectedLanguageCode are not applied to the spinner.
                this.WhenAnyValue(x => x.ViewModel.LanguageCodes)
                .WhereHasItems()
                .CombineLatest(this.WhenAnyValue(x => x.ViewModel.SelectedLanguageCode), Tuple.Create)
                .ObserveOn(Schedulers.MainScheduler)
                .FirstAsync()
                .SubscribeSafe(x => SetLanguageCodes(x.Item1, x.Item2))
                .DisposeWith(disposables);

                // The panel animation runs before the switch state is set, for the initial value
                // and for every change.
                this.WhenAnyValue(x => x.ViewModel.IsStorageLimitEnabled)
                .ObserveOn(Schedulers.MainScheduler)
                .Do(AnimateStorageLimitContainer)
                .SubscribeSafe(x => StorageLimitSwitch.Checked = x)
                .DisposeWith(disposables);

                // StorageLimit values equal to int.MaxValue are not pushed to the seek bar. Each
                // ResetStorageLimitSignals emission re-reads ViewModel.StorageLimit and pushes it
                // without that filter. The label is updated before the progress.
                this.WhenAnyValue(x => x.ViewModel.StorageLimit)
                .Where(x => x != int.MaxValue)
                .Merge(this.WhenAnyObservable(x => x.ViewModel.ResetStorageLimitSignals)
                .Select(x => ViewModel.StorageLimit))
                .ObserveOn(Schedulers.MainScheduler)
                .Do(SetStorageLimitLabel)
                .SubscribeSafe(x => StorageLimitSeekBar.Progress = x)
                .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.ShouldAskForStorageLimitVerification)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(x => ShowStorageLimitReachedDialogSwitch.Checked = x)
                .DisposeWith(disposables);

                // The formatting call runs on whatever thread the property change arrives on, and
                // only the resulting text is marshalled to the main thread.
                this.WhenAnyValue(x => x.ViewModel.OccupiedDiskSpace)
                .Select(x => ViewModel.DIskSpaceDescriptionFormat(x))
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(x => DiskSpaceLabel.Text = x)
                .DisposeWith(disposables);

                // The progress indicator is shown only while the occupied disk space is loading.
                this.WhenAnyValue(x => x.ViewModel.IsLoadingOccupiedDiskSpace)
                .ToVisibility()
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(x => DiskSpaceProgressIndicator.Visibility = x)
                .DisposeWith(disposables);

            });


        }


        #endregion


        #region Methods



        /// <summary>
        /// Besides the general label, this also removes the analytics and dark-mode switches. The
        /// reader label then becomes the first item, so its top padding is cleared to avoid an
        /// empty gap.
        /// </summary>
        private void RemoveSectionGeneral()
        {
            GeneralLabel.RemoveFromParent();
            AnalyticsSwitch.RemoveFromParent();
            DarkModeSwitch.RemoveFromParent();
            ReaderLabel.SetPaddingTop(0);
        }

        /// <summary>
        /// This also removes the Wi-Fi, hotzone, reader-colour and storage-limit controls, along
        /// with the storage-limit panel. The language dropdown, the storage-limit dialog switch and
        /// the disk-space views are not touched here.
        /// </summary>
        private void RemoveSectionReader()
        {
            ReaderLabel.RemoveFromParent();
            WifiSwitch.RemoveFromParent();
            ShowHotzonesSwitch.RemoveFromParent();
            ReaderColorSwitch.RemoveFromParent();
            StorageLimitSwitch.RemoveFromParent();
            StorageLimitLayout.RemoveFromParent();
        }


        /// <summary>
        /// Uses a fresh adapter on each call. The selection falls back to the first entry when the
        /// selected code is not in the list. For example, codes ["de", "en"] with a selected code
        /// of "fr" gives IndexOf −1, so index 0 is selected.
        /// </summary>
        private void SetLanguageCodes(IList<string> codes, string selectedCode)
        {
            var selectedIndex = codes.IndexOf(selectedCode);

            _languageDropDownAdapter = new LanguageDropDownAdapter(this);
            _languageDropDownAdapter.LanguageCodes = codes;

            LanguageDropDown.Adapter = _languageDropDownAdapter;
            LanguageDropDown.SetSelection(selectedIndex == -1 ? 0 : selectedIndex);
            // The spinner is made visible here, after it has both items and a selection.
            LanguageDropDown.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Called from the IsStorageLimitEnabled binding. Each change either opens or closes the
        /// panel, and the switch's Checked state is set afterwards.
        /// </summary>
        private void AnimateStorageLimitContainer(bool isLimitEnabled)
        {

            if (isLimitEnabled)
                _storageLimitLayoutAnimator.AnimateOpen();
            else _storageLimitLayoutAnimator.AnimateClose();

        }

        #endregion


        #region Overrides

        /// <summary>
        /// The layout resource that holds every view ID looked up by the FindViewById calls above.
        /// </summary>
        protected override int LayoutResId => Resource.Layout.settings;
        #endregion



    }
}
