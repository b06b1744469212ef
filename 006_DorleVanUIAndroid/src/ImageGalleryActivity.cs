/*
 * Shows a full-screen, swipeable gallery of image widgets with a caption bar and a close icon. The
 * view model is built from the edition id and the JSON widget passed in the intent. OnLoadView
 * finds and styles the views. OnViewModelAttached then feeds page selections into the view model
 * and pushes its widget list, start page and caption back into the pager and labels. A caption
 * that would run under the close icon gets a "see more" link, which expands it into a multi-line
 * label that slides over the single line. The current page survives activity recreation and, when
 * non-zero, overrides the view model's start page.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DorleVan.Shared;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.UI.Android.Adapters;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;
using Genesis.Logging;
using ReactiveUI;
using static DorleVan.UI.Android.ViewUtils.ColorSelectors;
using AndroidX.ViewPager.Widget;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Download;
using DorleVan.Shared.Services.Navigation;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AndroidX.Fragment.App;

namespace DorleVan.UI.Android
{
    [global::Android.App.ActivityAttribute(Label = "ImageGalleryActivity")]
    public class ImageGalleryActivity : ActivityBase<IImageGalleryViewModel>
    {
        /// <summary>
        /// Intent extra keys read by CreateViewModel; launching code must use these same strings.
        /// </summary>
        public const string IntentKeyEditionId = "intent_key_edition_id";
        public const string IntentKeyWidget = "intent_key_widget";

        /// <summary>
        /// Written in OnSaveInstanceState and read back in OnCreate.
        /// </summary>
        private const string BundleKeyCurrentPosition = "bundle_key_current_position";
        
        ObservableViewPager ViewPager { get; set; }
        TextView SingleLineCaptionLabel { get; set; }
        TextView MultiLineCaptionLabel { get; set; }
        TextView SeeMoreLabel { get; set; }
        IconView CloseIcon { get; set; }

        ImageViewPagerAdapter _adapter;
        /// <summary>
        /// Zero means nothing was restored, so a saved page 0 is indistinguishable and falls back
        /// to the view model's position.
        /// </summary>
        int _savedCurrentPosition;

        public ImageGalleryActivity()
        {
        }

        public ImageGalleryActivity(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        protected override IImageGalleryViewModel CreateViewModel()
        {
            // The perf logger is disposed when the using block ends, so it measures only the view
            // model construction below.
            using (LoggerService.Current.GetLogger(GetType()).Perf("Create " + typeof(ImageGalleryViewModel).FullName))
            {
                var widgetJson = Intent.GetStringExtra(IntentKeyWidget);
                // A missing widget extra gives a null widget, and a missing edition id defaults to
                // 0.
                var widget = widgetJson == null ? null : Widget.FromJson(widgetJson);
                return new ImageGalleryViewModel(Intent.GetLongExtra(IntentKeyEditionId, 0), widget);
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Fullscreen mode
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            UiUtils.SetStatusAndNavigationBarColor(this, ColorsDictionary.StatusBar);

            // This runs in OnCreate, before the view model bindings that read it.
            _savedCurrentPosition = savedInstanceState != null ? savedInstanceState.GetInt(BundleKeyCurrentPosition) : 0;
        }

        protected override void OnLoadView(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            InitViewPager();
            InitTextViews();
            InitCloseIcon();
            InitColors();
            SetupAccessibility();
        }

        private void InitViewPager()
        {
            ViewPager = FindViewById<ObservableViewPager>(Resource.Id.image_gallery_view_pager);
            // The adapter starts empty and only receives items when SetImageWidgets runs.
            _adapter = new ImageViewPagerAdapter(this, SupportFragmentManager);
            ViewPager.Adapter = _adapter;
        }

        private void InitTextViews()
        {
            SingleLineCaptionLabel = FindViewById<TextView>(Resource.Id.image_gallery_caption_single_line_label);
            MultiLineCaptionLabel = FindViewById<TextView>(Resource.Id.image_gallery_caption_multi_line_label);
            SeeMoreLabel = FindViewById<TextView>(Resource.Id.image_gallery_caption_see_more_label);
            // The "see more" text is underlined.
            SeeMoreLabel.TextFormatted = Translations.image_widget_caption_see_more.ToUnderlineFormattedText();
        }

        private void InitCloseIcon()
        {
            CloseIcon = FindViewById<IconView>(Resource.Id.image_gallery_close_icon);
        }

        private void InitColors()
        {
            // The same WidgetBottomBarIcon value colours the "see more" text and tints the close
            // icon, so both change together.
            var textColor = WidgetBottomBarIcon;
            var captionBackgroundColor = ColorsDictionary.ReaderWidgetToolbarBackground;

            FindViewById(Resource.Id.image_gallery_root).SetBackgroundColor(ColorsDictionary.ReaderWidgetBackground);
            FindViewById(Resource.Id.image_gallery_caption_container).SetBackgroundColor(captionBackgroundColor);
            SingleLineCaptionLabel.SetTextColor(ColorsDictionary.ReaderWidgetText);
            MultiLineCaptionLabel.SetTextColor(ColorsDictionary.ReaderWidgetText);
            MultiLineCaptionLabel.SetBackgroundColor(captionBackgroundColor);
            SeeMoreLabel.SetTextColor(textColor);
            CloseIcon.ImageTintList = textColor;
        }

        void SetupAccessibility()
        {
            CloseIcon.SetAccessibilityLabel(Translations.close);
            // Only the close icon gets a spoken label. "See more" is hidden from accessibility
            // services.
            SeeMoreLabel.SetIsAccessible(false);
        }

        protected override void OnViewModelAttached(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            // Scheduled on the main scheduler because it attaches handlers to the pager's events.
            Scheduler.Schedule(Schedulers.MainScheduler, () =>
            {
                // The view model receives a stream of selected page indexes. This subscription is
                // not added to disposables here.
                ViewModel.SelectedPagePosition = Observable.FromEventPattern<AndroidX.ViewPager.Widget.ViewPager.PageSelectedEventArgs>(ViewPager, "PageSelected").Select(e => e.EventArgs.Position);
                // If the expanded caption is open when the page changes, it collapses after a 50
                // ms delay.
                Observable.FromEventPattern<AndroidX.ViewPager.Widget.ViewPager.PageSelectedEventArgs>(ViewPager, "PageSelected")
                    .Where(_ => MultiLineCaptionLabel.Visibility == ViewStates.Visible)
                    .SubscribeSafe(_ => MultiLineCaptionLabel.PostDelayed(HideMultiLineCaptionLabel, 50))
                    .DisposeWith(disposables);
            });


            Scheduler.Schedule(Schedulers.BindingScheduler, () =>
            {
                this.WhenAnyValue(x => x.ViewModel.ImageWidgets)
                    .WhereNotNull()
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(SetImageWidgets)
                    .DisposeWith(disposables);

                // Only the first position that passes WhereGreaterZero is used. A saved position
                // above 0 replaces it: with a view model position of 3, a saved 5 gives 5 and a
                // saved 0 gives 3. Post defers the jump until the pager has processed its queued
                // work, and passing false skips the smooth scroll.
                this.WhenAnyValue(x => x.ViewModel.CurrentPagePosition)
                    .WhereGreaterZero()
                    .FirstAsync()
                    .Select(x => _savedCurrentPosition > 0 ? _savedCurrentPosition : x)
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(x => ViewPager.Post(() => ViewPager.SetCurrentItem(x, false)))
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.Caption)
                    .WhereNotNull()
                    .ObserveOn(Schedulers.MainScheduler)
                    .SubscribeSafe(HandleShowCaption)
                    .DisposeWith(disposables);
            });
        }

        void HideMultiLineCaptionLabel()
        {
            // Slides the multi-line label by the offset to the single-line label over 300 ms. The
            // labels swap visibility only after the animation ends, so the expanded text stays
            // visible while it moves.
            MultiLineCaptionLabel.Animate().TranslationY(CalcMultiLineCaptionLabelTranslationY()).SetDuration(300).WithEndAction(() =>
            {
                SingleLineCaptionLabel.Visibility = ViewStates.Visible;
                MultiLineCaptionLabel.Visibility = ViewStates.Invisible;
            });
        }

        float CalcMultiLineCaptionLabelTranslationY()
        {
            // For example, a single-line label at y 900 and a multi-line label at y 600 give a
            // translation of 300, which moves the multi-line label down.
            return SingleLineCaptionLabel.GetY() - MultiLineCaptionLabel.GetY();
        }

        void SetImageWidgets(System.Collections.Generic.IList<Widget> imageWidgets)
        {
            // Replaces the whole item list on each non-null emission from ImageWidgets.
            _adapter.Items = imageWidgets;
        }

        void HandleShowCaption(string caption)
        {
            SingleLineCaptionLabel.Text = caption;
            MultiLineCaptionLabel.Text = caption;

            // Anchor 0 clears any earlier LeftOf rule, so the label is measured at full width.
            // Post runs the check after that layout pass.
            SetSingleLineCaptionLabelToLeftOf(0);
            MultiLineCaptionLabel.Post(() =>
            {
                if (ShouldTruncateCaption())
                {
                    HandleShowTruncatedCaption();
                }
                else
                {
                    HandleShowSmallCaption();
                }
            });
        }

        bool ShouldTruncateCaption()
        {
            // True when the label's right edge passes the close icon's left edge. For example, x
            // 16 plus width 400 gives 416, which is past an icon at 380, so the caption is
            // truncated.
            return SingleLineCaptionLabel.GetX() + SingleLineCaptionLabel.Width > CloseIcon.GetX();
        }

        void HandleShowTruncatedCaption()
        {
            SeeMoreLabel.Visibility = ViewStates.Visible;
            SetSingleLineCaptionLabelToLeftOf(Resource.Id.image_gallery_caption_see_more_label);
            // An 8 dp left inset converted to pixels; at density 2 this is 16 px.
            SingleLineCaptionLabel.SetPadding((int)(8 * Resources.DisplayMetrics.Density), 0, 0, 0);
        }

        void SetSingleLineCaptionLabelToLeftOf(int resId)
        {
            // The cast requires the label's parent to be a RelativeLayout. The parameters are
            // reassigned below so the new rule takes effect.
            var layoutParams = (RelativeLayout.LayoutParams)SingleLineCaptionLabel.LayoutParameters;
            layoutParams.AddRule(LayoutRules.LeftOf, resId);
            SingleLineCaptionLabel.LayoutParameters = layoutParams;
        }

        void HandleShowSmallCaption()
        {
            // Undoes everything HandleShowTruncatedCaption sets: the link is hidden, the anchor
            // cleared and the padding reset.
            SeeMoreLabel.Visibility = ViewStates.Invisible;
            SetSingleLineCaptionLabelToLeftOf(0);
            SingleLineCaptionLabel.SetPadding(0, 0, 0, 0);
        }

        #region XamlEvents

        [Java.Interop.ExportAttribute("OnClickExpandCaption")]
        public void OnClickExpandCaption(View view)
        {
            ShowMultiLineCaptionLabel();
        }

        void ShowMultiLineCaptionLabel()
        {
            // Moves the multi-line label onto the single line's position, then animates its
            // translation back to 0 so it slides up into its own layout position.
            MultiLineCaptionLabel.SetY(SingleLineCaptionLabel.GetY());
            SingleLineCaptionLabel.Visibility = ViewStates.Invisible;
            MultiLineCaptionLabel.Visibility = ViewStates.Visible;
            SeeMoreLabel.Visibility = ViewStates.Invisible;

            MultiLineCaptionLabel.Animate().TranslationY(0).SetDuration(300);
        }

        [Java.Interop.ExportAttribute("OnClickCollapseCaption")]
        public void OnClickCollapseCaption(View view)
        {
            // The link is shown at once, while the multi-line label is still animating away.
            SeeMoreLabel.Visibility = ViewStates.Visible;
            HideMultiLineCaptionLabel();
        }


        [Java.Interop.ExportAttribute("OnClickCloseIcon")]
        public void OnClickCloseIcon(View view)
        {
            // Closes only this activity. No result is returned to the caller.
            Finish();
        }

        #endregion

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // If the pager was never created, page 0 is saved, and 0 means nothing was restored.
            outState.PutInt(BundleKeyCurrentPosition, this.ViewPager?.CurrentItem ?? 0);
        }

        protected override int LayoutResId
        {
            // Supplies the layout whose view ids the Init methods look up.
            get { return Resource.Layout.activity_image_gallery; }
        }
    }
}
