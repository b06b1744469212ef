/*
 * Adapts a reactive list of cover view models to a RecyclerView grid and sizes each cell from the
 * screen width and the user's profile settings. The constructor subscribes to the profile settings
 * of the app settings repository. Each non-null value is stored and triggers a full data-set
 * refresh on the main scheduler. Cell width and text-area height are computed from resources when
 * the first view holder is created. OnBindViewHolder then derives each cell's height from that
 * width and a cover ratio.
 */
using System;
using System.Reactive;
using Android.Content;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using DynamicData;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Settings;
using Splat;
using ReactiveUI;
using DorleVan.UI.Utils;
using DorleVan.UI.Droid.Adapters;
using DorleVan.UI.Droid.ViewUtils;
using System.Reactive.Linq;

namespace DorleVan.UI.Droid
{
    public class CoversRecyclerAdapter : ReactiveRecyclerViewAdapterBase<ICoverViewModel>
    {
        /// <summary>
        /// Width-to-height ratio used when uncut covers are off or the profile gives no positive
        /// ratio.
        /// </summary>
        const float DefaultCoverRatio = 0.7407407f;

        /// <summary>
        /// Stays null until the repository emits, so every reader here falls back to defaults on
        /// null.
        /// </summary>
        ProfileSettings _profileSettings;

        /// <summary>
        /// Zero means the sizes have not been computed yet; InitItemWidthIfNeeded uses that as its
        /// flag.
        /// </summary>
        int _itemWidth;
        int _textsContainerHeight;

        public CoversRecyclerAdapter(IObservable<IChangeSet<ICoverViewModel>> backingChangeSet)
            : base(backingChangeSet)
        {
            HandleInitProfileSettings();
        }

        void HandleInitProfileSettings()
        {
            Locator.Current
                   .GetService<IAppSettingsRepository>()
                   .WhenAnyValue(x => x.ProfileSettings)
                   .WhereNotNull()
                   .Do(x => _profileSettings = x)
                   .ObserveOn(Schedulers.MainScheduler)
                   .Do(_ => this.NotifyDataSetChangedSave())
                   .SubscribeSafe();
        }

        protected override RecyclerView.ViewHolder CreateViewHolder(ViewGroup parent, int viewType, EventHandler<ItemLongClickedEventArgs<ICoverViewModel>> itemLongClicked)
		{
            InitItemWidthIfNeeded(parent.Context);
            return CreateViewHolder(parent, itemLongClicked);
        }

        void InitItemWidthIfNeeded(Context context)
        {
            if (_itemWidth == 0)
                InitItemWidth(context);
        }

        void InitItemWidth(Context context)
        {
            var resources = context.Resources;

            var columnCount = resources.GetInteger(Resource.Integer.column_count);
            var marginEnd = resources.GetDimension(Resource.Dimension.spacing_large);
            var margintextsContainer = resources.GetDimension(Resource.Dimension.spacing_small);
            // Two medium spacings plus one item spacing, the vertical gaps around the published
            // date and the title.
            var marginPublishedAndTitle = resources.GetDimension(Resource.Dimension.spacing_medium) * 2 + resources.GetDimension(Resource.Dimension.spacing_item);

            // Example: small 8, medium 12 and item 4 give 8*2 + (12*2 + 4) = 44 px.
            _textsContainerHeight = (int)(margintextsContainer * 2 + marginPublishedAndTitle);
            // The screen width is divided by the column count as integers before the float margin
            // is subtracted. Example: 1080 px, 3 columns and spacing_large 16 give 360 - 24 = 336
            // px.
            _itemWidth = (int)(resources.DisplayMetrics.WidthPixels / columnCount - marginEnd * 1.5);
        }

        RecyclerView.ViewHolder CreateViewHolder(ViewGroup parent, EventHandler<ItemLongClickedEventArgs<ICoverViewModel>> itemLongClicked)
		{
			return new CoversRecyclerViewHolder(
                LayoutInflater.From(parent.Context).Inflate(Resource.Layout.CoversCell, parent, false),
                itemLongClicked,
                _profileSettings?.UseUncutCovers ?? true);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);
            // Set on every bind, after the base assigns the view model, so a changed cover ratio
            // takes effect on the refresh that follows a settings update.
            holder.ItemView.SetHeight(GetItemHeight());
        }

        int GetItemHeight()
        {
            var coverRatio = _profileSettings != null && _profileSettings.UseUncutCovers && _profileSettings.CoverRatio > 0
                ? _profileSettings.CoverRatio
                : DefaultCoverRatio;
            // Example: 336 / 0.7407407 ≈ 453.6, plus 44 gives 497.6, which is truncated to 497 px.
            return (int)(_itemWidth / coverRatio + _textsContainerHeight);
        }
    }
}
