/*
 * Shows covers in a grid. Every item's width is computed once from the column count and the screen
 * width. Its height comes from a cover aspect ratio plus a fixed text area. Profile settings from
 * the app settings repository are cached, and each new value triggers a full rebind so that
 * heights follow the current ratio. Each view holder binds one cover view model: it sets the
 * title, date and Glide-loaded image, and reacts to color changes, long clicks and the
 * cancel-download click. All of its subscriptions go into one CompositeDisposable, which is
 * released when the holder is disposed.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DynamicData;
using Genesis.Logging;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Settings;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.UI.Android.Adapters;
using DorleVan.UI.Resources;
using ReactiveUI;
using ReactiveUI.AndroidX;
using Splat;
using static DorleVan.UI.Android.Controls.AnimatingProgressBar;
using Settings = Android.Provider.Settings;

namespace DorleVan.UI.Android
{
    public class CoversRecyclerAdapter : ReactiveRecyclerViewAdapterBase<ICoverViewModel>
    {
        /// <summary>
        /// The default width-to-height ratio, about 0.741. It is used whenever uncut covers are off
        /// or the profile ratio is not positive.
        /// </summary>
        private const float DefaultCoverRatio = (float) 400 / 540;
        
        /// <summary>
        /// Stays null until the repository publishes a non-null ProfileSettings.
        /// </summary>
        private ProfileSettings? _profileSettings;
        /// <summary>
        /// 0 means "not computed yet". It is filled once, from the first parent's context, and
        /// reused for every item after that.
        /// </summary>
        private int _itemWidth = 0;
        private int _textsContainerHeight;

        public CoversRecyclerAdapter(IObservable<IChangeSet<ICoverViewModel>> backingChangeSet) : base(backingChangeSet)
        {
            HandleInitProfileSettings();
        }

        private void HandleInitProfileSettings() 
        {
            // Each non-null settings value is stored on the thread that emits it, and the rebind
            // is then posted to the main scheduler. Rebinding makes OnBindViewHolder recompute
            // item heights from the new ratio.
            Locator.Current.GetService<IAppSettingsRepository>()
                .WhenAnyValue(x => x.ProfileSettings)
                .WhereNotNull()
                .Do(x => _profileSettings = x)
                .ObserveOn(Schedulers.MainScheduler)
                .Do(_ => this.NotifyDataSetChangedSave())
                .SubscribeSafe();
        } 

        protected override RecyclerView.ViewHolder CreateViewHolder(ViewGroup parent, int viewType, EventHandler<ItemLongClickedEventArgs<ICoverViewModel>> itemLongClicked)
        {
            // The width must exist before any bind, because GetItemHeight divides it by the ratio.
            InitItemWidthIfNeeded(parent.Context);
            return CreateViewHolder(parent, itemLongClicked);
        }

        private void InitItemWidthIfNeeded(Context context)
        {
            if (_itemWidth == 0)
            {
                InitItemWidth(context);
            }
        }

        private void InitItemWidth(Context context)
        {
            global::Android.Content.Res.Resources res = context.Resources;
            var itemsPerLine = res.GetInteger(Resource.Integer.covers_mode_columns);
            var totalHorizontalMargin = res.GetDimension(Resource.Dimension.grid_horizontal_margin);
            var textsContainerMargin = res.GetDimension(Resource.Dimension.textsContainerMargin);
            var padding = res.GetDimension(Resource.Dimension.small_padding) * 2 + res.GetDimension(Resource.Dimension.text_padding);
            // The fixed text area height: two container margins, two small paddings and one text
            // padding, cut to an int.
            _textsContainerHeight = (int)(textsContainerMargin * 2 + padding);
            var landscapeWidth = res.DisplayMetrics.WidthPixels;
            // Example: 1080 px width, 3 columns and a 16 px margin give 1080 / 3 - 24 = 336 px.
            _itemWidth = (int)(landscapeWidth / (float)itemsPerLine - totalHorizontalMargin * 1.5f);
        }

        private RecyclerView.ViewHolder CreateViewHolder(ViewGroup parent, EventHandler<ItemLongClickedEventArgs<ICoverViewModel>> itemLongClicked)
        {
            // Uncut covers are the default while settings have not loaded. Each holder keeps the
            // value it was given, so holders made earlier are not switched later.
            var useUncutCovers = _profileSettings?.UseUncutCovers ?? true;
            return new CoversRecyclerViewHolder(LayoutInflater.From(parent.Context)
                .Inflate(Resource.Layout.covers_item, parent, false), itemLongClicked, useUncutCovers);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);
            // The height is set on every bind, so recycled views and views rebound after a
            // settings change get the current height.
            holder.ItemView.SetHeight(GetItemHeight());
        }

        private int GetItemHeight()
        {
            // Example: width 336 with the default ratio gives 336 / 0.741 ≈ 453 px. A 60 px text
            // area makes the item 513 px tall.
            var coverRatio = _profileSettings != null && _profileSettings.UseUncutCovers && _profileSettings.CoverRatio > 0 ? _profileSettings.CoverRatio : DefaultCoverRatio;
            return (int)(_itemWidth / coverRatio + _textsContainerHeight);
        }
    }
    
    public partial class CoversRecyclerViewHolder : ReactiveRecyclerViewViewHolder<ICoverViewModel>
    {
        /// <summary>
        /// Owns every subscription made in the constructor. It is disposed after the base in
        /// Dispose.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        private readonly Context _context;
        private readonly bool _useUncutCovers;

        private readonly string _iconCircleCheckmark;
        private readonly string _iconCircleCheckmarkFilled;

        /// <summary>
        /// The image height in pixels. It is restored before each load so an earlier image's size
        /// does not carry over.
        /// </summary>
        private readonly int _defaultImageHeight;
        
        /// <summary>
        /// These are assigned in InitViews. That call must come before InitColors and the
        /// subscriptions, because both touch these views.
        /// </summary>
        private View _background = null!;
        private ImageView _imageView = null!;
        private TextView _titleLabel = null!;
        private TextView _publishedAtLabel = null!;
        private Controls.IconView _downloadedCornerIcon = null!;
        private Controls.IconView _cancelDownloadIcon = null!;
        private TextView _isDownloadingLabel = null!;
        private Controls.IconView _selectionIcon = null!;
        private Controls.AnimatingProgressBar _downloadBar = null!;
        private TextView _folderSizeLabel = null!;

        public CoversRecyclerViewHolder(View itemView, EventHandler<ItemLongClickedEventArgs<ICoverViewModel>> itemLongClicked, bool useUncutCovers) : base(itemView)
        {
            _disposables = new CompositeDisposable();
            _context = itemView.Context;
            _useUncutCovers = useUncutCovers;
            _iconCircleCheckmark = _context.GetString(Resource.String.circle_checkmark_icon);
            _iconCircleCheckmarkFilled = _context.GetString(Resource.String.circle_checkmark_filled_icon);
            _defaultImageHeight = _context.Resources.GetDimensionPixelSize(Resource.Dimension.covers_default_image_height);
            
            InitViews(itemView);
            InitColors();

            // Passes the holder's current ViewModel and the click's Handled flag to the adapter's
            // long-click handler.
            itemView.Events().LongClick
                .SubscribeSafe(x => itemLongClicked(itemView, new ItemLongClickedEventArgs<ICoverViewModel>(x.Handled, ViewModel)))
                .DisposeWith(_disposables);
            // SelectMany runs the CancelDownload command once for each click on the cancel icon.
            _cancelDownloadIcon.Events().Click
                .SelectMany(_ => ViewModel.CancelDownload.Execute())
                .SubscribeSafe()
                .DisposeWith(_disposables);
            // Each change of the cover updates the text and restarts the image load on the main
            // thread.
            this.WhenAnyValue(x => x.ViewModel.Cover)
                .ObserveOn(Schedulers.MainScheduler)
                .Subscribe(SetCoverViews)
                .DisposeWith(_disposables);
            // WhenAnyObservable moves to the PresentationModel stream of each newly bound view
            // model. Null values are dropped.
            this.WhenAnyObservable(x => x.ViewModel.PresentationModel)
                .WhereNotNull()
                .ObserveOn(Schedulers.MainScheduler)
                .Subscribe(HandlePresentationModelChange)
                .DisposeWith(_disposables);
        }

        private void InitViews(View itemView)
        {
            _background = itemView.FindViewById(Resource.Id.top_curtain)!;
            _imageView = itemView.FindViewById<ImageView>(Resource.Id.image)!;
            _titleLabel = itemView.FindViewById<TextView>(Resource.Id.titleLabel)!;
            _publishedAtLabel = itemView.FindViewById<TextView>(Resource.Id.publishedAtLabel)!;
            _downloadedCornerIcon = itemView.FindViewById<Controls.IconView>(Resource.Id.downloadedCornerIcon)!;
            _cancelDownloadIcon = itemView.FindViewById<Controls.IconView>(Resource.Id.cancelDownloadIcon)!;
            _isDownloadingLabel = itemView.FindViewById<TextView>(Resource.Id.isDownloadingLabel)!;
            _selectionIcon = itemView.FindViewById<Controls.IconView>(Resource.Id.selection_indicator)!;
            _downloadBar = itemView.FindViewById<Controls.AnimatingProgressBar>(Resource.Id.download_progressbar)!;
            _folderSizeLabel = itemView.FindViewById<TextView>(Resource.Id.folderSizeLabel)!;
            _isDownloadingLabel.Text = Shared.Translations.downloading_magazine;
        }

        private void InitColors()
        {
            // StartWith sets the colors once straight away, then again on each color-changed
            // signal.
            ColorsDictionary.ColorChangedSignals
                .StartWith(Unit.Default)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(_ =>
                {
                    var color = ColorsDictionary.KioskCoverText;
                    var cs = ViewUtils.ColorSelectors.KioskCoverText;
                    // One color is used both for the downloaded-corner tint and for the progress
                    // bar tint.
                    var tc = ColorsDictionary.KioskCoverDownloadedIndicator;
                    
                    _publishedAtLabel.SetTextColor(color);
                    _titleLabel.SetTextColor(color);
                    _isDownloadingLabel.SetTextColor(color);
                    _folderSizeLabel.SetTextColor(color);
                    _folderSizeLabel.SetBackgroundColor(ColorsDictionary.KioskCoverBackground);
                    _selectionIcon.SetTintColor(color.ToAndroid());
                    _downloadedCornerIcon.SetTintColor(tc.ToAndroid());
                    _downloadBar.ProgressTintList = ColorStateList.ValueOf(tc.ToAndroid());
                    _cancelDownloadIcon.ImageTintList = cs;
                    _background.SetBackgroundRipple(ViewUtils.ColorSelectors.KioskCoverBackground);
                })
                .DisposeWith(_disposables);
        }

        private void SetCoverViews(Shared.Models.Covers.Cover cover)
        {
            _titleLabel.Text = cover.Title;
            _publishedAtLabel.Text = cover.PublishedAtAsString;
            // The uncut or the cut image URL is chosen from the flag that was fixed when the
            // holder was created.
            TrySetImage(_useUncutCovers ? cover.ImageUncutUrl : cover.ImageUrl);
        }

        private void TrySetImage(string imageUrl)
        {
            // A failed load is logged as a warning, so it does not stop the cover from being
            // bound.
            try
            {
                SetImage(imageUrl);
            }
            catch (Exception ex)
            {
                Genesis.Logging.LoggerService.GetLogger(nameof(CoversRecyclerAdapter))
                    .Warn(ex, "Setting image failed: ");
            }
        }

        private void SetImage(string imageUrl)
        {
            // Before loading, the height is reset and the background is anchored to the parent's
            // top. The callback given to the listener then moves the background to the image's
            // top.
            _imageView.LayoutParameters!.Height = _defaultImageHeight;
            AlignBackgroundToParentTop();
            Bumptech.Glide.Glide.With(_context).Load(imageUrl)
                .Transition(Bumptech.Glide.Load.Resource.Drawable.DrawableTransitionOptions.WithCrossFade())
                .Listener(new ViewUtils.GlideRequestListener(AlignBackgroundToImageViewTop))
                .Into(_imageView);
        }

        private void AlignBackgroundToParentTop()
        {
            var layoutParams = (RelativeLayout.LayoutParams)_background.LayoutParameters!;
            // The old anchor is removed first, so only one vertical rule is active at a time.
            layoutParams.RemoveRule(LayoutRules.AlignTop);
            layoutParams.AddRule(LayoutRules.AlignParentTop);
            // Assigning the params back applies the changed rules and asks for a new layout.
            _background.LayoutParameters = layoutParams;
        }

        private void AlignBackgroundToImageViewTop()
        {
            var layoutParams = (RelativeLayout.LayoutParams)_background.LayoutParameters!;
            layoutParams.RemoveRule(LayoutRules.AlignParentTop);
            layoutParams.AddRule(LayoutRules.AlignTop, Resource.Id.image);
            _background.LayoutParameters = layoutParams;
        }

        private void HandleSelectionMode(SelectionMode selectionMode)
        {
            // In Normal mode everything is fully opaque and the selection icon is hidden. In any
            // other mode the same views are dimmed to 0.3 and the icon is shown.
            if (selectionMode == SelectionMode.Normal)
            {
                _imageView.Alpha = 1;
                _titleLabel.Alpha = 1;
                _publishedAtLabel.Alpha = 1;
                _downloadedCornerIcon.Alpha = 1;
                _downloadBar.Alpha = 1;
                _cancelDownloadIcon.Alpha = 1;
                _isDownloadingLabel.Alpha = 1;
                _selectionIcon.Visibility = ViewStates.Gone;
            }
            else
            {
                _imageView.Alpha = (float) .3;
                _titleLabel.Alpha = (float) .3;
                _publishedAtLabel.Alpha = (float) .3;
                _downloadedCornerIcon.Alpha = (float) .3;
                _downloadBar.Alpha = (float) .3;
                _cancelDownloadIcon.Alpha = (float) .3;
                _isDownloadingLabel.Alpha = (float) .3;
                _selectionIcon.Visibility = ViewStates.Visible;
            }
        }

        private void HandleShowingDownloadViews(bool shouldShow)
        {
            if (shouldShow)
            {
                ShowDownloadViews();
            }
            else
            {
                HideDownloadViews();
            }
        }

        private void ShowDownloadViews()
        {
            _cancelDownloadIcon.Visibility = ViewStates.Visible;
            _isDownloadingLabel.Visibility = ViewStates.Visible;
            _downloadBar.Visibility = ViewStates.Visible;
            // The title is made Invisible rather than Gone, so it keeps its space and the item
            // does not reflow while a download runs.
            _titleLabel.Visibility = ViewStates.Invisible;
        }

        private void HideDownloadViews()
        {
            _cancelDownloadIcon.Visibility = ViewStates.Gone;
            _isDownloadingLabel.Visibility = ViewStates.Gone;
            _downloadBar.Visibility = ViewStates.Gone;
            _titleLabel.Visibility = ViewStates.Visible;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _disposables.Dispose();
        }
    }
}
