/*
 * RecyclerView adapter that shows page thumbnails in a grid, each with a page-number label, sized
 * so that ColumnsCount items and their margins fill the screen width. Assigning Items replaces the
 * list and calls NotifyDataSetChanged, which first recomputes one shared thumbnail size from the
 * first page's aspect ratio and then refreshes the view. Binding sets the label, resizes the
 * ImageView to that size, loads the thumbnail through Glide with a cross-fade, applies the reader
 * colours and calls SetupAccessibility.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Load.Resource.Drawable;
using Bumptech.Glide.Request;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Repositories;
using DorleVan.UI.Android.Extensions;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;
using Splat;
using AView = Android.Views.View;
using Page = DorleVan.Shared.Models.Editions.Pages.Page;

namespace DorleVan.UI.Android;

public partial class PagesRecyclerAdapter : RecyclerView.Adapter
{
    private readonly Context _context;
    private readonly IAppSettingsRepository _appSettings;
    private IList<Page> _items;
    /// <summary>
    /// Pixel width and height used for every thumbnail; null until InitImageDimension has run, so
    /// binds depend on NotifyDataSetChanged having been called with a non-empty list.
    /// </summary>
    private Tuple<int, int> _imageDimension = null!;

    public PagesRecyclerAdapter(Context context, int columnsCount)
    {
        _context = context;
        // Resolved from the Splat locator at construction, so the repository must be registered
        // before the adapter is built.
        _appSettings = Locator.Current.GetService<IAppSettingsRepository>()!;
        ColumnsCount = columnsCount;
        _items = new List<Page>();
    }

    public override RecyclerView.ViewHolder OnCreateViewHolder(global::Android.Views.ViewGroup parent, int viewType)
    {
        var view = global::Android.Views.LayoutInflater
            .From(parent.Context)
            .Inflate(Resource.Layout.adapter_pages_recycler_item, parent, false);

        return new ViewHolder(view);
    }

    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        // OnCreateViewHolder only returns this class's ViewHolder, so the cast holds.
        var viewHolder = (holder as ViewHolder)!;
        var page = _items[position];

        InitPageNumber(viewHolder, page);
        InitImage(viewHolder, page);
        InitColors(viewHolder);
        SetupAccessibility(viewHolder, page);
    }

    private void InitPageNumber(ViewHolder viewHolder, IPage page)
    {
        viewHolder.PageNumberLabel.Text = page.Position.ToString();
        // Invisible keeps the label's space, unlike Gone, so item height stays the same whatever
        // the branding setting.
        viewHolder.PageNumberLabel.Visibility = _appSettings.BrandingSettings.IsReaderPageNumbersEnabled
            ? ViewStates.Visible
            : ViewStates.Invisible;
    }

    private void InitImage(ViewHolder viewHolder, IPage page)
    {
        var layoutParams = viewHolder.ImageView.LayoutParameters!;
        
        layoutParams.Width = _imageDimension.Item1;
        layoutParams.Height = _imageDimension.Item2;

        SetImage(viewHolder, page.PageThumbnailPath);
    }

    private void SetImage(ViewHolder viewHolder, string imagePath)
    {
        // OverrideOf makes Glide decode the image at the thumbnail size instead of the source's
        // full resolution.
        Glide.With(_context)
            .SetDefaultRequestOptions(RequestOptions.OverrideOf(_imageDimension.Item1, _imageDimension.Item2))
            .Load(imagePath)
            .Transition(DrawableTransitionOptions.WithCrossFade())
            .Into(viewHolder.ImageView);
    }

    private static void InitColors(ViewHolder viewHolder)
    {
        viewHolder.PageNumberLabel.SetTextColor(ColorsDictionary.ReaderNavigationText);
        viewHolder.ItemView.SetBackgroundRipple(
            ColorSelectors.ReaderNavigationItemBackground);
    }

    /// <summary>
    /// This hides the base method, so only calls made through a PagesRecyclerAdapter reference,
    /// such as the Items setter, recompute the size first.
    /// </summary>
    public void NotifyDataSetChanged()
    {
        InitImageDimensionIfAllowed();

        base.NotifyDataSetChanged();
    }

    private void InitImageDimensionIfAllowed()
    {
        // With no items there is no first page to take a ratio from, so the previous size is kept.
        if (ItemCount > 0)
        {
            InitImageDimension();
        }
    }

    private void InitImageDimension()
    {
        var res = _context.Resources!;
        var pdfPage = _items[0];
        // Example: a 1080 px screen, a 16 px margin and 3 columns give (1080 − 16 × 4) / 3 = 1016
        // / 3 = 338 px per item, and integer division drops the fraction.
        var itemWidth = (int) (res.DisplayMetrics!.WidthPixels - res.GetDimension(Resource.Dimension.adapter_page_item_marginHorizontal) * (ColumnsCount + 1)) /
               ColumnsCount;
        // Example: a 1000 × 1400 page at width 338 gives ratio 0.338 and height 473; all pages get
        // the first page's proportions.
        var ratio = itemWidth / (float) pdfPage.Width;
        _imageDimension = Tuple.Create(itemWidth, (int) (pdfPage.Height * ratio));
    }

    public override int ItemCount => _items?.Count ?? 0;

    /// <summary>
    /// Changing it does not resize items until the next NotifyDataSetChanged.
    /// </summary>
    public int ColumnsCount { private get; set; }

    public IList<Page> Items
    {
        set
        {
            _items = value;
            NotifyDataSetChanged();
        }
    }

    public class ViewHolder : RecyclerView.ViewHolder
    {
        public ImageView ImageView { get; }
        public TextView PageNumberLabel { get; }

        public ViewHolder(AView itemView) : base(itemView)
        {
            ImageView = itemView.FindViewById<ImageView>(Resource.Id.imageView)!;
            PageNumberLabel = itemView.FindViewById<TextView>(Resource.Id.pageNumberLabel)!;
        }
    }
}
