/*
 * Displays one bookmark in a grid. The holder reacts to its view model through ReactiveUI
 * subscriptions made in the constructor. These cover long clicks, the bookmark value, the
 * selection mode and the selected state. Every subscription posts to the main scheduler before
 * touching views and is collected in one disposable that Dispose releases. The adapter calls
 * SetupColors after each bind. Image size comes from the screen width and column count, and Glide
 * loads the image at that size.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AND = Android.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Load.Resource.Drawable;
using Bumptech.Glide.Request;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using DorleVan.UI.Resources;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Android.ViewUtils;
using ReactiveUI;
using ReactiveUI.AndroidX;

namespace DorleVan.UI.Android.Adapters;

public partial class BookmarksRecyclerViewHolder: ReactiveUI.AndroidX.ReactiveRecyclerViewViewHolder<IBookmarkViewModel>
{
	/// <summary>
	/// Collects every subscription made in the constructor so Dispose can end them together.
	/// </summary>
	private readonly CompositeDisposable _disposables;
	private readonly Context _context;

	public BookmarksRecyclerViewHolder(View itemView, EventHandler<ItemLongClickedEventArgs<IBookmarkViewModel>> itemLongClicked)
        : base(itemView)
    {
        _disposables = new CompositeDisposable();
        _context = itemView.Context;
        // Both glyph strings are read once here and captured by the IsSelected subscription below.
        string iconCircleCheckmark = _context.GetString(Resource.String.fa_circle_o);
        string iconCircleCheckmarkFilled = _context.GetString(Resource.String.fa_check_circle);

        // Must run before the subscriptions, because their callbacks write to these views.
        InitViews();
			
		// Forwards a long click to the adapter's handler with the event's Handled flag and
		// whichever view model is bound when the click happens.
		itemView
			.Events()
			.LongClick
			.SubscribeSafe(x => itemLongClicked(itemView, new ItemLongClickedEventArgs<IBookmarkViewModel>(x.Handled, ViewModel)))
			.DisposeWith(_disposables);

		// Emits again whenever the bound view model or its Bookmark changes, so a recycled holder
		// redraws for its new bookmark.
		this
			.WhenAnyValue(x => x.ViewModel.Bookmark)
			.ObserveOn(Schedulers.MainScheduler)
			.SubscribeSafe(SetBookmarkViews)
			.DisposeWith(_disposables);
			
        this
            .WhenAnyValue(x => x.ViewModel.SelectableViewModel.SelectionMode)
            .ObserveOn(Schedulers.MainScheduler)
            .SubscribeSafe(HandleSelectionMode)
            .DisposeWith(_disposables);

        // Swaps between the filled check glyph and the empty circle, then announces the new state
        // to accessibility services.
        this
            .WhenAnyValue(x => x.ViewModel.SelectableViewModel.IsSelected)
            .ObserveOn(Schedulers.MainScheduler)
            .Do(x => SelectionIcon.Icon = x ? iconCircleCheckmarkFilled : iconCircleCheckmark)
            .Do(x => SelectionIcon.AnnounceForAccessibility(x ? DorleVan.Shared.Translations.acc_tip_selected : DorleVan.Shared.Translations.acc_tip_not_selected))
            .SubscribeSafe()
            .DisposeWith(_disposables);
    }

	private void InitViews()
	{
        ImageView = ItemView.FindViewById<ImageView>(Resource.Id.ListBookmarkItemImageView)!;
        PageNumberLabel = ItemView.FindViewById<AND.TextView>(Resource.Id.ListBookmarkItemPageNumberLabel)!;
        SelectionIcon = ItemView.FindViewById<IconView>(Resource.Id.ListBookmarkItemSelectionIcon)!;
    }

	/// <summary>
	/// Splits the screen width into equal columns with a margin before, between and after them. For
	/// example, 1080 px wide, a 16 px margin and 3 columns give (1080 − 16·4) / 3 = 338.67,
	/// truncated to 338.
	/// </summary>
	private int CalcImageSize()
    {
        var resources = _context.Resources!;
        int columnCount = resources.GetInteger(Resource.Integer.screen_columns);
        float screenWidth = resources.DisplayMetrics!.WidthPixels;
        float margin = resources.GetDimension(Resource.Dimension.list_item_margin);
        return (int)((screenWidth - (margin * (columnCount + 1))) / columnCount);
    }
		
    private void SetImage(string imagePath, int imageSize)
    {
		Glide
			.With(_context)
			.SetDefaultRequestOptions(RequestOptions.OverrideOf(imageSize))
			.Load(imagePath)
			.Transition(DrawableTransitionOptions.WithCrossFade())
			.Into(ImageView);
    }
		
	/// <summary>
	/// Single-select mode hides the checkbox glyph and draws the row fully opaque. Every other mode
	/// shows the glyph and dims the image and page number to 30% opacity.
	/// </summary>
	private void HandleSelectionMode(SelectionMode selectionMode)
	{
		if (selectionMode == SelectionMode.SingleSelect)
		{
			SelectionIcon.Visibility = ViewStates.Gone;
			ImageView.Alpha = 1f;
			PageNumberLabel.Alpha = 1f;
		}
		else
		{
			SelectionIcon.Visibility = ViewStates.Visible;
			ImageView.Alpha = 0.3f;
			PageNumberLabel.Alpha = 0.3f;
		}
	}
	
	/// <summary>
	/// Reads the current colours at call time, so the adapter calls this on each bind.
	/// </summary>
	public void SetupColors()
	{
		PageNumberLabel.SetTextColor(ViewUtils.ColorSelectors.KioskBookmarkText);
		SelectionIcon.SetTintColor(ColorsDictionary.KioskBookmarkText.ToAndroid());
		ItemView.SetBackgroundRipple(ViewUtils.ColorSelectors.KioskBookmarkBackground);
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		// Runs even when disposing is false, ending every subscription together with the holder.
		_disposables.Dispose();
	}

	public ImageView ImageView { get; private set; } = null!;
	public AND.TextView PageNumberLabel { get; private set; } = null!;
	public IconView SelectionIcon { get; private set; } = null!;
}
