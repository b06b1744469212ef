/*
 * Builds and binds a settings screen whose switches, seek bar and language drop-down mirror an
 * ISettingsViewModel. OnLoadView first finds the views, sets their translated texts and starts
 * color theming. OnViewModelAttached then wires the two directions. User clicks and seek-bar
 * releases call view-model setters, and view-model properties push checked states, labels and
 * visibility back on the main scheduler. Sections and switches the view model reports as hidden
 * are detached from the layout the first time their flag is false, and they are never restored.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.App;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using DorleVan.Shared;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.UI.Resources;
using ReactiveUI;
using Android.Graphics;
using Genesis.Logging;
using DorleVan.UI.Android.ViewUtils;
using Color = Microsoft.Maui.Graphics.Color;
using SwitchCompat = AndroidX.AppCompat.Widget.SwitchCompat;
using Microsoft.Maui.Platform;
using Android.Content.Res;
using DorleVan.UI.Android.Adapters;

namespace DorleVan.UI.Android
{
    [Activity(Label = "SettingsActivity")]
    public partial class SettingsActivity : ModalActivityBase<ISettingsViewModel>
    {
        /// <summary>
        /// Captured from Resources once in OnLoadView and read later by the landscape layout code,
        /// including inside its delayed callback.
        /// </summary>
        DisplayMetrics _displayMetrics;
        /// <summary>
        /// Animates the storage-limit layout open and closed as IsStorageLimitEnabled changes; it
        /// is created in InitStorageLimitViews.
        /// </summary>
        ClosableViewAnimator _storageLimitLayoutAnimator;
        /// <summary>
        /// Stays null until the view model first delivers a non-empty list of language codes; the
        /// color callback and the item-selected handler both depend on it.
        /// </summary>
        LanguageDropDownAdapter _languageDropDownAdapter;

        public SettingsActivity() 
        {
        }

        /// <summary>
        /// Constructor the Xamarin runtime uses to wrap an existing Java-side instance through its
        /// JNI handle.
        /// </summary>
        public SettingsActivity(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        protected override void OnLoadView(CompositeDisposable disposables)
        {
            // InitDisplayMetrics runs before InitViews because InitStorageLimitViews reads
            // _displayMetrics for the landscape check. InitViews runs before InitColors because
            // the color subscription fires at once and dereferences every view property.
            base.OnLoadView(disposables);

            SupportActionBar.Title = Translations.button_text_settings;
            InitDisplayMetrics();
            InitViews();
            InitColors(disposables);
        }

        void InitDisplayMetrics()
        {
            _displayMetrics = Resources.DisplayMetrics;
        }

        void InitViews()
        {
            InitSectionLabels();
            InitSwitches();
            InitLanguageDropDown();
            InitStorageLimitViews();
            InitDiskSpaceViews();
        }

        void InitSectionLabels()
        {
            GeneralLabel = FindViewById<TextView>(Resource.Id.labelSectionGeneral);
            // Section texts come from Translations here and not from the layout.
            GeneralLabel.Text = Translations.settings_section_general;

            ReaderLabel = FindViewById<TextView>(Resource.Id.labelSectionReader);
            ReaderLabel.Text = Translations.settings_section_reader;
        }

        void InitSwitches()
        {
            AnalyticsSwitch = FindViewById<Switch>(Resource.Id.analyticsSwitch);
            AnalyticsSwitch.Text = Translations.settings_analytics_enabled;

            WifiSwitch = FindViewById<Switch>(Resource.Id.wifiSwitch);
            WifiSwitch.Text = Translations.settings_download_only_via_wifi;

            ShowHotzonesSwitch = FindViewById<Switch>(Resource.Id.hotzonesSwitch);
            ShowHotzonesSwitch.Text = Translations.settings_highlight_hotzones;

            ReaderColorSwitch = FindViewById<Switch>(Resource.Id.readerColorSwitch);
            ReaderColorSwitch.Text = Translations.settings_reader_background_color;

            DarkModeSwitch = FindViewById<Switch>(Resource.Id.darkModeSwitch);
            DarkModeSwitch.Text = Translations.settings_dark_mode;

            StorageLimitSwitch = FindViewById<Switch>(Resource.Id.memoryManagementSwitch);
            StorageLimitSwitch.Text = Translations.settings_memory_management;

            ShowStorageLimitReachedDialogSwitch = FindViewById<Switch>(Resource.Id.showStorageLimitReachedDialog);
            ShowStorageLimitReachedDialogSwitch.Text = Translations.show_storage_limit_dialog;
        }

        void InitLanguageDropDown()
        {
            // The spinner gets no adapter here; one is built in SetLanguageCodes once codes are
            // known.
            LanguageDropDown = FindViewById<Spinner>(Resource.Id.languageDropDown);
        }

        void InitStorageLimitViews()
        {
            StorageLimitLayout = FindViewById(Resource.Id.memoryManagementLayout);
            StorageLimitLabel = FindViewById<TextView>(Resource.Id.labelMemoryManagement);
            StorageLimitSeekBar = FindViewById<SeekBar>(Resource.Id.storageLimitSeekBar);

            // The animator is built around the layout that the landscape adjustment below also
            // resizes.
            _storageLimitLayoutAnimator = new ClosableViewAnimator(StorageLimitLayout);

            StorageLimitLabel.Text = Translations.disk_memory_slider_description_with_number;
            // The seek bar is limited to 1–10, so SetStorageLimit only ever receives a progress
            // value in that range.
            StorageLimitSeekBar.Min = 1;
            StorageLimitSeekBar.Max = 10;
            StorageLimitLabel.SetIsAccessible(false);

            // Runs after the views are found because the landscape adjustment works on
            // StorageLimitLayout.
            AdaptMemoryManagementLayoutForLandscapeIfNeeded();
        }

       

        void AdaptMemoryManagementLayoutForLandscapeIfNeeded()
        {
            // Orientation is inferred from the captured pixel size and not from the configuration.
            // For example, 1920×1080 counts as landscape, while a square screen does not.
            var isLandscape = _displayMetrics.WidthPixels > _displayMetrics.HeightPixels;
            if (isLandscape)
            {
                AdaptMemoryManagementLayoutForLandscape();
            }
        }

        void AdaptMemoryManagementLayoutForLandscape()
        {
            // The work is deferred by 100 ms so it reads the layout's on-screen position and size
            // after the view has been laid out, not before.
            StorageLimitLayout.PostDelayed(() =>
            {
                // Half the difference between width and height. For example, at 1920×1080, (1920 −
                // 1080) / 2 = 420 px is added on each side, plus the material margin, so the
                // content spans roughly a screen-height-wide column centred horizontally.
                var widthOffset = (_displayMetrics.WidthPixels - _displayMetrics.HeightPixels) / 2f;
                var horizontalPaddingInLandscape = (int)(widthOffset + Resources.GetDimension(Resource.Dimension.general_material_margin));

                // The layout is stretched to the full screen width. It is then shifted left by its
                // own on-screen X, so its left edge meets the screen edge and the background
                // colour spans the whole width.
                StorageLimitLayout.LayoutParameters.Width = _displayMetrics.WidthPixels;
                StorageLimitLayout.TranslationX = -StorageLimitLayout.GetLocationOnScreen().X;
                StorageLimitLayout.SetPadding(horizontalPaddingInLandscape,
                                              StorageLimitLayout.PaddingTop,
                                              horizontalPaddingInLandscape,
                                              StorageLimitLayout.PaddingBottom);
            }, 100);
        }

        void InitDiskSpaceViews()
        {
            DiskSpaceLabel = FindViewById<TextView>(Resource.Id.labelDiskSpace);
            DiskSpaceProgressIndicator = FindViewById(Resource.Id.diskSpaceProgressIndicator);
            
            DiskSpaceLabel.Text = Translations.disk_memory_usage;
        }

        void InitColors(CompositeDisposable disposables)
        {
            // StartWith makes the callback run once immediately with the current colors, and again
            // on every later color change, always on the main scheduler.
            ColorsDictionary.ColorChangedSignals
                .StartWith(Unit.Default)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(_ =>
                {
                    var textColor = ColorsDictionary.KioskText;
                    GeneralLabel.SetTextColor(textColor);
                    ReaderLabel.SetTextColor(textColor);
                    StorageLimitLabel.SetTextColor(textColor);
                    DiskSpaceLabel.SetTextColor(textColor);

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

                    // The drop-down rows are redrawn so the adapter picks up the new colors. The
                    // null check covers theme changes that arrive before SetLanguageCodes has
                    // built the adapter.
                    _languageDropDownAdapter?.NotifyDataSetChanged();
                })
                .DisposeWith(disposables);
        }

        protected override void OnViewModelAttached(CompositeDisposable disposables)
        {
            // User-to-view-model wiring runs on the main scheduler because it subscribes to view
            // events. The view-model-to-view bindings further down are set up on BindingScheduler
            // and only hop to the main scheduler to touch views.
            Schedulers.MainScheduler.Schedule(() =>
            {
                // By the time a Switch raises Click it has already toggled, so Checked holds the
                // new value passed to the view model. SelectMany starts one setter call per click,
                // and SubscribeSafe drives it without a result handler.
                AnalyticsSwitch.Events()
                    .Click
                    .SelectMany(_ => ViewModel.SetIsAnalyticsEnabled(AnalyticsSwitch.Checked))
                    .SubscribeSafe()
                    .DisposeWith(disposables);

                WifiSwitch.Events()
                    .Click
                    .SelectMany(_ => ViewModel.SetDownloadOnlyViaWifiSetting(WifiSwitch.Checked))
                    .SubscribeSafe()
                    .DisposeWith(disposables);

                ShowHotzonesSwitch.Events()
                    .Click
                    .SelectMany(_ => ViewModel.SetShowHotzonesSetting(ShowHotzonesSwitch.Checked))
                    .SubscribeSafe()
                    .DisposeWith(disposables);

                ReaderColorSwitch.Events()
                    .Click
                    .SelectMany(_ => ViewModel.SetIsReaderBackgroundWhiteSetting(ReaderColorSwitch.Checked))
                    .SubscribeSafe()
                    .DisposeWith(disposables);

                DarkModeSwitch.Events()
                              .Click
                              .SelectMany(_ => ViewModel.SetIsDarkModeEnabled(DarkModeSwitch.Checked))
                              .SubscribeSafe()
                              .DisposeWith(disposables);

                StorageLimitSwitch.Events()
                                  .Click
                                  .SelectMany(_ => ViewModel.SetIsStorageLimitSettingEnabled(StorageLimitSwitch.Checked))
                                  .SubscribeSafe()
                                  .DisposeWith(disposables);

                ShowStorageLimitReachedDialogSwitch.Events()
                    .Click
                    .SelectMany(_ => ViewModel.SetShouldAskForStorageLimitVerification(ShowStorageLimitReachedDialogSwitch.Checked))
                    .SubscribeSafe()
                    .DisposeWith(disposables);

                // While dragging, every progress change only updates the label. Nothing is stored
                // until the touch ends.
                Observable.FromEventPattern(StorageLimitSeekBar, nameof(StorageLimitSeekBar.ProgressChanged))
                          .Select(_ => StorageLimitSeekBar.Progress)
                          .ObserveOn(Schedulers.MainScheduler)
                          .SubscribeSafe(SetStorageLimitLabel)
                          .DisposeWith(disposables);

                // The limit is persisted once per drag, when the user lifts the finger, using the
                // seek bar's final progress.
                Observable.FromEventPattern(StorageLimitSeekBar, nameof(StorageLimitSeekBar.StopTrackingTouch))
                          .SelectMany(_ => ViewModel.SetStorageLimit(StorageLimitSeekBar.Progress))
                          .SubscribeSafe()
                          .DisposeWith(disposables);

                // The position is resolved through the adapter built in SetLanguageCodes. A
                // Spinner only raises ItemSelected once it has an adapter with items, so by then
                // _languageDropDownAdapter has been assigned.
                Observable.FromEventPattern<AdapterView.ItemSelectedEventArgs>(LanguageDropDown, nameof(LanguageDropDown.ItemSelected))
                          .SelectMany(x => ViewModel.SetContentLanguage(_languageDropDownAdapter.GetItem(x.EventArgs.Position).ToString()))
                          .SubscribeSafe()
                          .DisposeWith(disposables);
            });

            Schedulers.BindingScheduler.Schedule(() =>
            {
                // FirstAsync(x => !x) waits for the first false and then completes. The section is
                // removed once and stays removed even if the flag later turns true. While the flag
                // is true, nothing happens.
                this.WhenAnyValue(x => x.ViewModel.ShowsSectionGeneral)
                    .FirstAsync(x => !x)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(_ =>
                    {
                        RemoveSectionGeneral();
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.ShowsSectionReader)
                    .FirstAsync(x => !x)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(_ =>
                    {
                        RemoveSectionReader();
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.ShowsAnalyticsSwitch)
                    .FirstAsync(x => !x)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(_ =>
                    {
                        AnalyticsSwitch.RemoveFromParent();
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.ShowsDarkModeSwitch)
                    .FirstAsync(x => !x)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(_ =>
                    {
                        DarkModeSwitch.RemoveFromParent();
                    })
                    .DisposeWith(disposables);

                // These bindings only set Checked programmatically. Setting Checked does not raise
                // Click, so they do not loop back into the view-model setters above.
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

                // The drop-down is filled once only. FirstAsync takes the first pairing of a
                // non-empty code list with the selected code, so later changes to either are
                // ignored.
                this.WhenAnyValue(x => x.ViewModel.LanguageCodes)
                    .WhereHasItems()
                    .CombineLatest(this.WhenAnyValue(x => x.ViewModel.SelectedLanguageCode), Tuple.Create)
                    .FirstAsync()
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(x => SetLanguageCodes(x.Item1, x.Item2))
                    .DisposeWith(disposables);

                // The container is animated before the switch state is set, on the same value and
                // on the main thread.
                this.WhenAnyValue(x => x.ViewModel.IsStorageLimitEnabled)
                    .ObserveOn(Schedulers.MainScheduler)
                    .Do(AnimateStorageLimitContainer)
                    .SubscribeSafe(x => StorageLimitSwitch.Checked = x)
                    .DisposeWith(disposables);

                // Values equal to int.MaxValue from the property are skipped. A reset signal
                // re-reads ViewModel.StorageLimit and pushes it to the seek bar and label without
                // that filter, even when the property itself has not changed, for example after a
                // drag the view model did not keep.
                this.WhenAnyValue(x => x.ViewModel.StorageLimit)
                    .Where(x => x != int.MaxValue)
                    .Merge(this.WhenAnyObservable(x => x.ViewModel.ResetStorageLimitSignals)
                              .Select(x => ViewModel.StorageLimit))
                    .ObserveOn(Schedulers.MainScheduler)
                    .Do(SetStorageLimitLabel)
                    .SubscribeSafe(storageLimit => StorageLimitSeekBar.Progress = storageLimit)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.ShouldAskForStorageLimitVerification)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(x => ShowStorageLimitReachedDialogSwitch.Checked = x)
                    .DisposeWith(disposables);

                // The disk-space text is composed here from a fixed literal around
                // OccupiedDiskSpace, not from Translations.
                this.WhenAnyValue(x => x.ViewModel.OccupiedDiskSpace)
                    .Select(x => $"Utilisation : {x} go")
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(x => DiskSpaceLabel.Text = x)
                    .DisposeWith(disposables);

                // The loading flag is turned into a ViewStates by ToVisibility, with Gone passed
                // in, and applied to the progress indicator.
                this.WhenAnyValue(x => x.ViewModel.IsLoadingOccupiedDiskSpace)
                    .ToVisibility(ViewStates.Gone)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(x => DiskSpaceProgressIndicator.Visibility = x)
                    .DisposeWith(disposables);
            });
        }

        void RemoveSectionGeneral()
        {
            GeneralLabel.RemoveFromParent();
            AnalyticsSwitch.RemoveFromParent();
            DarkModeSwitch.RemoveFromParent();
            // Once the general section is gone, the reader label becomes the first item, so its
            // top padding is cleared.
            ReaderLabel.SetPaddingTop(0);
        }

        void RemoveSectionReader()
        {
            ReaderLabel.RemoveFromParent();
            WifiSwitch.RemoveFromParent();
            ShowHotzonesSwitch.RemoveFromParent();
            ReaderColorSwitch.RemoveFromParent();
            StorageLimitSwitch.RemoveFromParent();
            // StorageLimitLayout goes together with its switch, so the seek bar and label
            // disappear as well. ShowStorageLimitReachedDialogSwitch and the disk-space views are
            // not touched here.
            StorageLimitLayout.RemoveFromParent();
        }

        void SetLanguageCodes(IList<string> codes, string selectedCode)
        {
            // If selectedCode is missing from codes, IndexOf returns -1 and the first entry is
            // selected instead. For example, codes ["de","fr"] with "en" select "de".
            var index = codes.IndexOf(selectedCode);
            // A new adapter replaces the field. InitColors' callback and the ItemSelected handler
            // use the field, so they see this instance from now on.
            _languageDropDownAdapter = new LanguageDropDownAdapter(this);
            _languageDropDownAdapter.LanguageCodes = codes;
            LanguageDropDown.Adapter = _languageDropDownAdapter;
            LanguageDropDown.SetSelection(index == -1 ? 0 : index);
            // The spinner is only made visible here, once it has codes.
            LanguageDropDown.Visibility = ViewStates.Visible;
        }

        void AnimateStorageLimitContainer(bool isLimitEnabled)
        {
            // true opens the container and false closes it. This is called for the initial value
            // as well as every change.
            if (isLimitEnabled)
            {
                _storageLimitLayoutAnimator.AnimateOpen();
            }
            else
            {
                _storageLimitLayoutAnimator.AnimateClose();
            }
        }

        /// <summary>
        /// Layout resource id returned to the base class for this screen; it contains every
        /// Resource.Id looked up in the Init methods.
        /// </summary>
        protected override int LayoutResId => Resource.Layout.activity_settings;

        /// <summary>
        /// View references are assigned by the Init methods during OnLoadView and are null before
        /// it. Removing a view from its parent does not clear its property.
        /// </summary>
        TextView GeneralLabel { get; set; }
        TextView ReaderLabel { get; set; }
        View StorageLimitLayout { get; set; }
        Switch AnalyticsSwitch { get; set; }
        Switch WifiSwitch { get; set; }
        Switch ShowHotzonesSwitch { get; set; }
        Switch ReaderColorSwitch { get; set; }
        Switch DarkModeSwitch { get; set; }
        Spinner LanguageDropDown { get; set; }
        Switch StorageLimitSwitch { get; set; }
        Switch ShowStorageLimitReachedDialogSwitch { get; set; }
        SeekBar StorageLimitSeekBar { get; set; }
        TextView StorageLimitLabel { get; set; }
        View DiskSpaceProgressIndicator { get; set; }
        TextView DiskSpaceLabel { get; set; }
    }
}
