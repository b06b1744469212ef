/*
 * Binds a list of articles to RecyclerView rows, each showing an image, title, publish date and
 * view count. The adapter inflates the row layout and wraps it in a private view holder. That
 * holder looks up its child views once and keeps them coloured from the shared colour dictionary.
 * On each bind the adapter loads the image through Glide, fills the texts, applies accessibility,
 * and shows or hides the view counter from the branding settings. Data arrives only through the
 * write-only Items property; each assignment refreshes every row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Content;
using Android.Views;
using AND = Android.Widget;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Load.Engine;
using Bumptech.Glide.Load.Resource.Drawable;
using Bumptech.Glide.Request;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using DorleVan.Shared.Api;
using DorleVan.Shared.Models.Articles;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Utils;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Resources;
using Splat;
using System.Reactive.Linq;

namespace DorleVan.UI.Android.Adapters;

public sealed partial class ArticlesRecyclerAdapter : RecyclerView.Adapter
{
    /// <summary>
    /// Used as the Glide request scope when loading or clearing row images.
    /// </summary>
    private readonly Context _context;
    private readonly IAppSettingsRepository _appSettings;
    
    private IList<Article>? _items;
    
    public ArticlesRecyclerAdapter(Context context)
    {
        _context = context;
        // Resolved once from the Splat locator, but its branding flag is read on every bind, so
        // rebinding a row picks up the current setting.
        _appSettings = Locator.Current.GetService<IAppSettingsRepository>()!;
        // Starts empty so ItemCount is 0 and nothing binds before Items is assigned.
        _items = [];
    }
    
    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        var itemView = LayoutInflater.From(parent.Context)!.Inflate(Resource.Layout.list_article_item, parent, false)!;
        return new ViewHolder(itemView);
    }

    /// <summary>
    /// Holders are recycled, so every step below must overwrite whatever a previously bound article
    /// left in the same views.
    /// </summary>
    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        var viewHolder = (ViewHolder)holder;
        // The position indexes the list most recently assigned through Items.
        var article = _items![position];

        SetupImage(viewHolder, article);
        SetupTexts(viewHolder, article);
        SetupAccessibility(viewHolder, article);
        ApplyAppSettings(viewHolder);
    }
    
    /// <summary>
    /// An item without an image URL shows no image, even on a recycled holder.
    /// </summary>
    private void SetupImage(ViewHolder holder, Article article)
    {
        if (!string.IsNullOrEmpty(article.ImageUrl))
        {
            SetImage(holder, article.ImageUrl);
        }
        else
        {
            // Clearing cancels any request still pending for this ImageView, so an image meant for
            // the holder's previous article cannot arrive late and show here.
            Glide.With(_context).Clear(holder.ImageView);
            holder.ImageView.SetImageDrawable(null);
        }
    }
    
    private void SetImage(ViewHolder viewHolder, string imageUrl)
    {
        // Glide caches with its automatic disk strategy and cross-fades the image in once it is
        // ready.
        Glide
            .With(_context)
            .SetDefaultRequestOptions(RequestOptions.DiskCacheStrategyOf(DiskCacheStrategy.Automatic))
            .Load(imageUrl)
            .Transition(DrawableTransitionOptions.WithCrossFade())
            .Into(viewHolder.ImageView);
    }
    
    private static void SetupTexts(ViewHolder holder, Article article)
    {
        holder.TitleLabel.Text = article.Title;
        holder.PublishAtLabel.Text = article.PublishedAtAsString;
        // "N0" groups thousands with no decimals in the user's culture, e.g. 12345 becomes
        // "12,345" in en-US and "12.345" in de-DE.
        holder.ViewCountLabel.Text = article.ViewCount.ToString("N0", CultureInfo.CurrentCulture);
    }

    private void ApplyAppSettings(ViewHolder viewHolder)
    {
        // Gone rather than Invisible, so the label and icon also give up their space in the row
        // when the counter is off.
        ViewStates visibility = _appSettings.BrandingSettings.IsArticlesCounterEnabled ? ViewStates.Visible : ViewStates.Gone;
        viewHolder.ViewCountLabel.Visibility = visibility;
        viewHolder.ViewCountIcon.Visibility = visibility;
    }
    
    /// <summary>
    /// Caches the row's child views so binding needs no repeated FindViewById calls, and holds the
    /// colour subscription for the row's lifetime.
    /// </summary>
    private sealed class ViewHolder: RecyclerView.ViewHolder
    {
        private IDisposable? _colorsDisposable;

        public ViewHolder(View itemView)
            : base(itemView)
        {
            InitViews();
            InitColors();
        }

        private void InitViews()
        {
            ImageView = ItemView.FindViewById<AND.ImageView>(Resource.Id.ListArticleItemImageView)!;
            TitleLabel = ItemView.FindViewById<AND.TextView>(Resource.Id.ListArticleItemTitleLabel)!;
            PublishAtLabel = ItemView.FindViewById<AND.TextView>(Resource.Id.ListArticleItemPublishAt)!;
            ViewCountLabel = ItemView.FindViewById<AND.TextView>(Resource.Id.ListArticleItemViewCountLabel)!;
            ViewCountIcon = ItemView.FindViewById<IconView>(Resource.Id.ListArticleItemViewCountIcon)!;
        }

        private void InitColors()
        {
            // StartWith applies the colours once at creation, and each later colour change
            // reapplies them on the main thread. The subscription ends when the holder is disposed.
            _colorsDisposable = ColorsDictionary.ColorChangedSignals.StartWith([System.Reactive.Unit.Default]).ObserveOn(Schedulers.MainScheduler).SubscribeSafe(_ =>
            {
                var ColorPublishedArticle = ColorsDictionary.KioskArticlePublishDate;

                TitleLabel.SetTextColor(ColorsDictionary.KioskArticleTitle);
                PublishAtLabel.SetTextColor(ColorPublishedArticle);
                ViewCountLabel.SetTextColor(ColorPublishedArticle);
                ViewCountIcon.ImageTintList = global::Android.Content.Res.ColorStateList.ValueOf(ColorPublishedArticle.ToAndroid());	
                ItemView.SetBackgroundRipple(ViewUtils.ColorSelectors.KioskArticleBackground);
            });
        }

        public AND.ImageView ImageView { get; private set; } = null!;
        public AND.TextView PublishAtLabel { get; private set; } = null!;
        public AND.TextView TitleLabel { get; private set; } = null!;
        public AND.TextView ViewCountLabel { get; private set; } = null!;
        public IconView ViewCountIcon { get; private set; } = null!;

        protected override void Dispose(bool disposing)
        {
            // Also releases the colour subscription so it does not outlive the view.
            base.Dispose(disposing);
            _colorsDisposable?.Dispose();
        }
    }

    /// <summary>
    /// Counts the list last assigned through Items, or the empty list from the constructor.
    /// </summary>
    public override int ItemCount => _items!.Count;

    /// <summary>
    /// A null value is ignored and keeps the current list. Any other value is stored by reference,
    /// not copied, so later edits to it show only after another assignment. NotifyDataSetChanged
    /// then rebinds every visible row.
    /// </summary>
    public IList<Article>? Items
    {
        set
        {
            if (value != null)
            {
                _items = value;
                NotifyDataSetChanged();
            }
        }
    }
}
