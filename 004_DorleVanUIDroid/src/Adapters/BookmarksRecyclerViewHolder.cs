/*
 * Binds one bookmark cell in a grid, made of a cover image, a page number label and a selection
 * icon. The constructor finds the three child views, then subscribes to the bound view model's
 * bookmark, selection mode and selection state. Each subscription is moved onto the main
 * scheduler, so the views follow whichever view model the holder is reused for. All subscriptions
 * go into one CompositeDisposable, which Dispose releases.
 */
using Android.Content;
using Android.Runtime;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using Bumptech.Glide;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models;
using DorleVan.Models.Editions;
using DorleVan.UI.Droid.Controls;
using DorleVan.UI.Droid.ViewUtils;
using DorleVan.UI.Resources;
using DorleVan.UI.Utils;
using ReactiveUI;
using ReactiveUI.AndroidX;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using static Android.Content.Res.Resources;
using static Android.Views.View;
using static Bumptech.Glide.Load.Resource.Drawable.DrawableTransitionOptions;
using static Bumptech.Glide.Request.RequestOptions;
using ColorExtensions = Xamarin.Forms.Platform.Android.ColorExtensions;
using R = Android.Resource;

namespace DorleVan.UI.Droid.Adapters
{
    public partial class BookmarksRecyclerViewHolder : ReactiveRecyclerViewViewHolder<IBookmarkViewModel>
    {
        private readonly CompositeDisposable _disposables;
        private readonly Context _context;

        public BookmarksRecyclerViewHolder(View itemView, EventHandler<ItemLongClickedEventArgs<IBookmarkViewModel>> itemLongClicked) : base(itemView)
        {
            _disposables = new CompositeDisposable();

            _context = itemView.Context;

            // Both glyph strings are resolved once here, so the selection stream can swap between
            // the outline and filled checkmark without a resource lookup on every change.
            var iconCircleCheckmark = _context.GetString(Resource.String.icon_circle_checkmark);
            var iconCircleCheckmarkFilled = _context.GetString(Resource.String.icon_circle_checkmark_filled);

            // The handlers subscribed below write to these views, so the views must be looked up
            // first.
            InitViews();

            // Long clicks go to the caller's handler with whichever view model is bound at the
            // moment of the click, along with the event's Handled flag.
            itemView.Events().LongClick.SubscribeSafe(x => itemLongClicked(itemView, new ItemLongClickedEventArgs<IBookmarkViewModel>(x.Handled, ViewModel))).DisposeWith(_disposables);

            this.WhenAnyValue(x => x.ViewModel.Bookmark)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(SetBookmarkViews)
                .DisposeWith(_disposables);

            this.WhenAnyValue(x => x.ViewModel.SelectableViewModel.SelectionMode)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(HandleSelectionMode)
                .DisposeWith(_disposables);

            // Each time the bound item's selection flag changes, this swaps the checkmark glyph
            // and announces the new state to accessibility services.
            this.WhenAnyValue(x => x.ViewModel.SelectableViewModel.IsSelected)
                .ObserveOn(Schedulers.MainScheduler)
                .Do(x => SelectionIcon.Icon = x ? iconCircleCheckmarkFilled : iconCircleCheckmark)
                .Do(x => SelectionIcon.AnnounceForAccessibility(x ? Translations.acc_tip_selected : Translations.acc_tip_not_selected))
                .SubscribeSafe()
                .DisposeWith(_disposables);
        }

        void InitViews()
        {
            ImageView = ItemView.FindViewById<ImageView>(Resource.Id.cover_image);
            PageNumberLabel = ItemView.FindViewById<TextView>(Resource.Id.page_number_label);
            SelectionIcon = ItemView.FindViewById<IconView>(Resource.Id.selection_icon);
        }

        /// <summary>
        /// Gives the width of one grid cell: the screen width minus a margin on both sides of every
        /// column, divided by the column count. For example, 1080 px with a 16 px margin and 3
        /// columns gives (1080 - 16*4) / 3, which truncates to 338.
        /// </summary>
        int CalcImageSize()
        {
            var resources = _context.Resources;
            var columns = resources.GetInteger(Resource.Integer.bookmark_grid_columns);
            var width = (int)((resources.DisplayMetrics.WidthPixels - resources.GetDimension(Resource.Dimension.bookmark_margin) * (columns + 1)) / columns);
            return width;
        }

        void SetImage(string imagePath, int imageSize)
        {
            // Loads the file at the package folder path joined with imagePath, overrides its size
            // to imageSize by imageSize through the default options, and cross-fades it into the
            // cover view.
            Glide.With(_context)
                .SetDefaultRequestOptions(OverrideOf(imageSize))
                .Load(TORDENIAApplication.GetPackageFolderPath() + imagePath)
                .Transition(WithCrossFade())
                .Into(ImageView);
        }

        /// <summary>
        /// With no selection mode the cell is fully opaque and has no icon. In any other mode the
        /// image and label dim to 30 % and the checkmark is shown.
        /// </summary>
        void HandleSelectionMode(SelectionMode selectionMode)
        {
            if (selectionMode == SelectionMode.None)
            {
                ImageView.Alpha = 1f;
                PageNumberLabel.Alpha = 1f;
                SelectionIcon.Visibility = ViewStates.Gone;
            }
            else
            {
                ImageView.Alpha = 0.3f;
                PageNumberLabel.Alpha = 0.3f;
                SelectionIcon.Visibility = ViewStates.Visible;
            }
        }

        public void SetupColors()
        {
            PageNumberLabel.SetTextColor(ColorSelectors.KioskBookmarkText);
            SelectionIcon.SetTintColor(ColorExtensions.ToAndroid(ColorsDictionary.KioskBookmarkText));
            ItemView.SetBackgroundRipple(ColorSelectors.KioskBookmarkBackground);
        }

        public ImageView ImageView { get; private set; }

        public TextView PageNumberLabel { get; private set; }

        public IconView SelectionIcon { get; private set; }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _disposables.Dispose();
        }
    }
}
