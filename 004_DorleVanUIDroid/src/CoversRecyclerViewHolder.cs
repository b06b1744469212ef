/*
 * Renders one cover cell bound to an ICoverViewModel: title, publication date, image, download
 * progress and selection state. The constructor looks up the child views and applies theme colors,
 * which are reapplied on every color-change signal. It also forwards long clicks to the adapter's
 * handler and cancel clicks to the view model's CancelDownload command. Cover changes update the
 * texts and load the image through Glide, realigning the background once the request listener
 * reports. Presentation model changes go to HandlePresentationModelChange. Every subscription is
 * collected in one CompositeDisposable that Dispose releases.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using DorleVan.Localization;
using DorleVan.Contracts.ViewModels;
using DorleVan.UI.Droid.Controls;
using ReactiveUI;
using ReactiveUI.AndroidX;
using DorleVan.UI.Utils;
using DorleVan.Models;
using DorleVan.Models.Covers;
using Content = Android.Content;
using Xamarin.Forms.Platform.Android;
using DorleVan.UI.Droid.Adapters;
using Bumptech.Glide.Load.Resource.Drawable;
using Bumptech.Glide.Request;
using Bumptech.Glide;
using DorleVan.UI.Droid.Source.ViewUtils;
using DorleVan.UI.Droid.ViewUtils;
using DorleVan.UI.Droid.Source.Views;
using DorleVan.UI.Droid.Source.Controls;
using DorleVan.UI.Resources;

namespace DorleVan.UI.Droid
{
    public partial class CoversRecyclerViewHolder : ReactiveRecyclerViewViewHolder<ICoverViewModel>
	{
        /// <summary>
        /// Holds every subscription this holder makes; released together in Dispose.
        /// </summary>
        readonly CompositeDisposable _disposables;
        readonly Content.Context _context;
        /// <summary>
        /// Fixed when the adapter creates the holder; it selects which image URL SetCoverViews
        /// loads.
        /// </summary>
        readonly bool _useUncutCovers;

        readonly string _iconCircleCheckmark;
        readonly string _iconCircleCheckmarkFilled;

        /// <summary>
        /// The image view is reset to this height before each load, so a recycled cell does not
        /// keep the previous image's size.
        /// </summary>
        readonly int _defaultImageHeight;

        View _background;
        ImageView _imageView;
        TextView _titleLabel;
        TextView _publishedAtLabel;
        IconView _downloadedCornerIcon;
        IconView _cancelDownloadIcon;
        TextView _isDownloadingLabel;
        IconView _selectionIcon;
        AnimatingProgressBar _downloadBar;
        TextView _folderSizeLabel;

        public CoversRecyclerViewHolder(View itemView, EventHandler<ItemLongClickedEventArgs<ICoverViewModel>> itemLongClicked, bool useUncutCovers)
            : base(itemView)
        {
            _disposables = new CompositeDisposable();

            _context = itemView.Context;
            _useUncutCovers = useUncutCovers;

            _iconCircleCheckmark = _context.GetString(Resource.String.iconCircleCheckmark);
            _iconCircleCheckmarkFilled = _context.GetString(Resource.String.iconCircleCheckmarkFilled);

            _defaultImageHeight = _context.Resources.GetDimensionPixelSize(Resource.Dimension.kiosk_cover_image_height);

            InitViews(itemView);
            InitColors();

            // The event's Handled flag and the view model bound at click time are passed on, with
            // the item view as sender.
            itemView.Events().LongClick
                    .SubscribeSafe(x => itemLongClicked(itemView, new ItemLongClickedEventArgs<ICoverViewModel>(x.Handled, ViewModel)))
                    .DisposeWith(_disposables);

            // ViewModel is read at click time, so the command of whichever cover is currently
            // bound runs; SelectMany merges each execution into the stream.
            _cancelDownloadIcon.Events().Click
                               .SelectMany(_ => ViewModel.CancelDownload.Execute())
                               .SubscribeSafe()
                               .DisposeWith(_disposables);

            // Emits both when the bound view model is replaced on rebind and when its Cover
            // changes.
            this.WhenAnyValue(x => x.ViewModel.Cover)
                .ObserveOn(Schedulers.MainScheduler)
                .Subscribe(SetCoverViews)
                .DisposeWith(_disposables);

            // WhenAnyObservable switches to the PresentationModel stream of the current view
            // model, so a recycled holder stops following the previous one.
            this.WhenAnyObservable(x => x.ViewModel.PresentationModel)
                .WhereNotNull()
                .ObserveOn(Schedulers.MainScheduler)
                .Subscribe(HandlePresentationModelChange)
                .DisposeWith(_disposables);
        }

        void InitViews(View itemView)
        {
            _background = itemView.FindViewById(Resource.Id.background);
            _imageView = itemView.FindViewById<ImageView>(Resource.Id.coverVoucherOverlay);
            _titleLabel = itemView.FindViewById<TextView>(Resource.Id.titleLabel);
            _publishedAtLabel = itemView.FindViewById<TextView>(Resource.Id.publishedAtLabel);
            _downloadedCornerIcon = itemView.FindViewById<IconView>(Resource.Id.downloadedCornerIcon);
            _cancelDownloadIcon = itemView.FindViewById<IconView>(Resource.Id.cancelDownloadLabel);
            _isDownloadingLabel = itemView.FindViewById<TextView>(Resource.Id.isDownloadingLabel);
            _selectionIcon = itemView.FindViewById<IconView>(Resource.Id.selectionStateLabel);
            _downloadBar = itemView.FindViewById<AnimatingProgressBar>(Resource.Id.downloadBar);
            _folderSizeLabel = itemView.FindViewById<TextView>(Resource.Id.folderSizeLabel);

            // This text does not depend on the view model, so it is set once at creation.
            _isDownloadingLabel.Text = Translations.downloading_magazine;
        }

        void InitColors()
        {
            // StartWith applies the current colors immediately instead of waiting for the first
            // change signal.
            ColorsDictionary.ColorChangedSignals
                            .StartWith(System.Reactive.Unit.Default)
                            .ObserveOn(Schedulers.MainScheduler)
                            .SubscribeSafe(_ =>
                            {
                                var coverTextColor = ColorsDictionary.KioskCoverText;
                                var coverTextColors = ViewUtils.ColorSelectors.KioskCoverText;
                                var downloadedIndicatorColor = ColorsDictionary.KioskCoverDownloadedIndicator;

                                _publishedAtLabel.SetTextColor(coverTextColor);
                                _titleLabel.SetTextColor(coverTextColor);
                                _isDownloadingLabel.SetTextColor(coverTextColor);
                                _folderSizeLabel.SetTextColor(coverTextColor);

                                _folderSizeLabel.SetBackgroundColor(ColorsDictionary.KioskCoverBackground);
                                // Icon tints take platform colors, so the shared colors are
                                // converted with ToAndroid.
                                _selectionIcon.SetTintColor(coverTextColor.ToAndroid());
                                _downloadedCornerIcon.SetTintColor(downloadedIndicatorColor.ToAndroid());
                                _downloadBar.ProgressTintList = ColorStateList.ValueOf(downloadedIndicatorColor.ToAndroid());
                                _cancelDownloadIcon.ImageTintList = coverTextColors;

                                // The background gets a ripple built from a color selector rather
                                // than a flat color.
                                _background.SetBackgroundRipple(ViewUtils.ColorSelectors.KioskCoverBackground);
                            })
                            .DisposeWith(_disposables);
        }

        void SetCoverViews(Cover cover)
        {
            _titleLabel.Text = cover.Title;
            _publishedAtLabel.Text = cover.PublishedAtAsString;
            // The uncut or the cut image URL is chosen by the flag given at creation.
            TrySetImage(_useUncutCovers ? cover.ImageUncutUrl : cover.ImageUrl);
        }

        void TrySetImage(string imageUrl)
        {
            // Exceptions from starting the load are swallowed here, so they never reach the Cover
            // subscription in the constructor, which has no error handler.
            try
            {
                SetImage(imageUrl);
            }
            catch (Exception)
            {
            }
        }

        void SetImage(string imageUrl)
        {
            // While the image loads, the background is anchored to the parent top. The listener
            // realigns it to the image view once Glide reports back.
            _imageView.LayoutParameters.Height = _defaultImageHeight;
            AlignBackgroundToParentTop();

            Glide.With(_context)
                 .Load(imageUrl)
                 .Transition(DrawableTransitionOptions.WithCrossFade())
                 .Listener(new GlideRequestListener(AlignBackgroundToImageViewTop))
                 .Into(_imageView);
        }

        void AlignBackgroundToParentTop()
        {
            // The cast requires the background to sit inside a RelativeLayout.
            var layoutParams = (RelativeLayout.LayoutParams)_background.LayoutParameters;

            // The opposing rule is removed first so that only one vertical anchor is active.
            layoutParams.RemoveRule(LayoutRules.AlignBottom);
            layoutParams.AddRule(LayoutRules.AlignParentTop);

            // Assigning the parameters back makes the view pick up the changed rules.
            _background.LayoutParameters = layoutParams;
        }

        void AlignBackgroundToImageViewTop()
        {
            var layoutParams = (RelativeLayout.LayoutParams)_background.LayoutParameters;

            layoutParams.RemoveRule(LayoutRules.AlignParentTop);
            // The background's bottom edge is aligned with the image view's bottom edge.
            layoutParams.AddRule(LayoutRules.AlignBottom, Resource.Id.coverVoucherOverlay);

            _background.LayoutParameters = layoutParams;
        }

        /// <summary>
        /// Any mode other than Inactive dims the cell content to 30% and shows the selection icon.
        /// </summary>
        void HandleSelectionMode(SelectionMode selectionMode)
        {
            if (selectionMode == SelectionMode.Inactive)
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
                _imageView.Alpha = 0.3f;
                _titleLabel.Alpha = 0.3f;
                _publishedAtLabel.Alpha = 0.3f;
                _downloadedCornerIcon.Alpha = 0.3f;
                _downloadBar.Alpha = 0.3f;
                _cancelDownloadIcon.Alpha = 0.3f;
                _isDownloadingLabel.Alpha = 0.3f;
                _selectionIcon.Visibility = ViewStates.Visible;
            }
        }

        void HandleShowingDownloadViews(bool shouldShow)
        {
            if (shouldShow)
                ShowDownloadViews();
            else
                HideDownloadViews();
        }

        void ShowDownloadViews()
        {
            _cancelDownloadIcon.Visibility = ViewStates.Visible;
            _isDownloadingLabel.Visibility = ViewStates.Visible;
            _downloadBar.Visibility = ViewStates.Visible;

            // Invisible rather than Gone keeps the title's space, so the cell layout does not
            // shift while downloading.
            _titleLabel.Visibility = ViewStates.Invisible;
        }

        void HideDownloadViews()
        {
            // Gone releases the space of the download views when no download is shown.
            _cancelDownloadIcon.Visibility = ViewStates.Gone;
            _isDownloadingLabel.Visibility = ViewStates.Gone;
            _downloadBar.Visibility = ViewStates.Gone;

            _titleLabel.Visibility = ViewStates.Visible;
        }

        void ShowInfoPopup(string infoText)
        {
            var popup = new PopupView(_context);

            // The popup header shows the current cover as a blurred image, padded at the top by
            // popup_top_padding.
            var blurredImageSectionView = BlurredImageSectionView.Create(_context, BlurredImageItem.From(ViewModel.Cover));
            blurredImageSectionView.SetImageTopPadding(_context.Resources.GetDimensionPixelSize(Resource.Dimension.popup_top_padding));

            popup.TitleView = blurredImageSectionView;
            popup.Text = infoText;

            popup.Show();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The base is disposed first, then all subscriptions of this holder.
            _disposables.Dispose();
        }
    }
}
