/*
 * Binds a list of articles to RecyclerView rows. Each row is inflated from the ArticleListItem
 * layout, and binding a position fills its image, texts, accessibility and view-counter
 * visibility. The Items setter swaps the whole list and rebinds every row. Colours are not set
 * during binding: each holder subscribes to colour-change signals for its own lifetime. The
 * settings repository is resolved once at construction and read again on every bind.
 */
using AndroidX.RecyclerView.Widget;
using DorleVan.Models.Articles;
using DorleVan.UI.Droid.Controls;
using DorleVan.UI.Resources;
using DorleVan.UI.Utils;
using DorleVan.UI.Droid.ViewUtils;
using Splat;
using System.Collections.Generic;
using System.Globalization;
using System.Reactive;
using System.Reactive.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Load.Engine;
using Bumptech.Glide.Load.Resource.Drawable;
using Bumptech.Glide.Request;
using Xamarin.Forms.Platform.Android;
using DorleVan.Contracts.Repositories;

namespace DorleVan.UI.Droid.Source.Adapters
{
    public sealed partial class ArticlesRecyclerAdapter : RecyclerView.Adapter
    {
        private readonly Context _context;
        private readonly IAppSettingsRepository _appSettings;
        private IList<Article> _items;

        public ArticlesRecyclerAdapter(Context context)
        {
            _context = context;
            // Resolved once from the Splat locator, but the branding flag is read at each bind, so
            // rows bound later pick up a changed setting.
            _appSettings = Locator.Current.GetService<IAppSettingsRepository>();
            // Starts empty, so ItemCount is 0 until Items is assigned.
            _items = new List<Article>();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Passing parent with attachToRoot false gives the view the parent's layout params
            // without adding it; RecyclerView attaches it itself.
            View view = LayoutInflater.From(parent.Context)
                                      .Inflate(Resource.Layout.ArticleListItem, parent, false);

            return new ViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = holder as ViewHolder;
            Article item = _items[position];

            SetupImage(viewHolder, item);
            SetupTexts(viewHolder, item);
            SetupAccessibility(viewHolder, item);

            // Runs on every bind because a recycled holder keeps whatever visibility was set for
            // its previous article.
            ApplyAppSettings(viewHolder);
        }

        private void SetupImage(ViewHolder holder, Article article)
        {
            // With no image URL any pending load is cancelled and the ImageView is cleared, so a
            // recycled holder does not keep the previous article's image.
            if (!string.IsNullOrEmpty(article.ImageUrl))
            {
                SetImage(holder, article.ImageUrl);
            }
            else
            {
                Glide.With(_context).Clear(holder.ImageView);
                holder.ImageView.SetImageDrawable(null);
            }
        }

        private void SetImage(ViewHolder viewHolder, string imageUrl)
        {
            // Into targets the holder's ImageView, so Glide swaps out any earlier request on that
            // view when a recycled row gets a new URL; the cross-fade animates the new image in.
            Glide.With(_context)
                 .SetDefaultRequestOptions(RequestOptions.DiskCacheStrategyOf(DiskCacheStrategy.Automatic))
                 .Load(imageUrl)
                 .Transition(DrawableTransitionOptions.WithCrossFade())
                 .Into(viewHolder.ImageView);
        }

        private static void SetupTexts(ViewHolder holder, Article article)
        {
            holder.TitleLabel.Text = article.Title;
            holder.PublishAtLabel.Text = article.PublishedAtAsString;
            // N0 means grouped digits with no decimals, e.g. 12345 becomes "12,345" under an en-US
            // culture.
            holder.ViewCountLabel.Text = article.ViewCount.ToString("N0", CultureInfo.CurrentCulture);
        }

        private void ApplyAppSettings(ViewHolder viewHolder)
        {
            // Label and icon share one value; Gone also removes their space from the row layout.
            var counterVisibility = _appSettings.BrandingSettings.IsStoriesCounterEnabled ? ViewStates.Visible : ViewStates.Gone;

            viewHolder.ViewCountLabel.Visibility = counterVisibility;
            viewHolder.ViewCountIcon.Visibility = counterVisibility;
        }

        public override int ItemCount => _items.Count;

        /// <summary>
        /// Write-only; null is ignored and the current list kept. A non-null list is stored as
        /// given, not copied, and NotifyDataSetChanged rebinds all rows instead of diffing.
        /// </summary>
        public IList<Article> Items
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

        private sealed class ViewHolder : RecyclerView.ViewHolder
        {
            private System.IDisposable _colorsDisposable;

            public ViewHolder(View itemView) : base(itemView)
            {
                InitViews();
                InitColors();
            }

            private void InitViews()
            {
                // The casts assume the layout's view types; a mismatch throws when the holder is
                // created.
                ImageView = (ImageView)ItemView.FindViewById(Resource.Id.ImageView);
                TitleLabel = (TextView)ItemView.FindViewById(Resource.Id.TitleLabel);
                PublishAtLabel = (TextView)ItemView.FindViewById(Resource.Id.PublishAtLabel);
                ViewCountLabel = (TextView)ItemView.FindViewById(Resource.Id.ViewCountLabel);
                ViewCountIcon = (IconView)ItemView.FindViewById(Resource.Id.ViewCountIcon);
            }

            private void InitColors()
            {
                // StartWith emits once immediately so colours apply at creation, then again on
                // every theme change; the subscription ends when the holder is disposed.
                _colorsDisposable = ColorsDictionary.ColorChangedSignals
                                .StartWith(Unit.Default)
                                .ObserveOn(Schedulers.MainScheduler)
                                .SubscribeSafe(_ =>
                                {
                                    // Read once per signal so the label text and the icon tint get
                                    // the same colour.
                                    var readCountColor = ColorsDictionary.KioskStoryReadCount;

                                    TitleLabel.SetTextColor(ColorsDictionary.KioskArticleTitle);
                                    PublishAtLabel.SetTextColor(ColorsDictionary.KioskArticlePublishDate);
                                    ViewCountLabel.SetTextColor(readCountColor);
                                    // The tint needs an Android ColorStateList, so the colour is
                                    // converted with ToAndroid first.
                                    ViewCountIcon.ImageTintList = ColorStateList.ValueOf(readCountColor.ToAndroid());
                                    ItemView.SetBackgroundRipple(ColorSelectors.KioskArticleBackground);
                                });
            }

            public ImageView ImageView { get; private set; }

            public TextView PublishAtLabel { get; private set; }

            public TextView TitleLabel { get; private set; }

            public TextView ViewCountLabel { get; private set; }

            public IconView ViewCountIcon { get; private set; }

            protected override void Dispose(bool disposing)
            {
                // Also releases the colour subscription so it does not outlive the view.
                base.Dispose(disposing);
                // The null check covers disposal before InitColors has assigned the subscription.
                _colorsDisposable?.Dispose();
            }
        }
    }
}
