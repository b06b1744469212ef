/*
 * RecyclerView adapter that lists search results, each row holding a page-number label and a text
 * label inflated from adapter_search_results_item. Assigning Items swaps the list and refreshes
 * the whole view; binding skips positions past the end and otherwise hands the holder to
 * BindViewHolder.
 */
using System.Collections.Generic;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DorleVan.Shared.Models.Search;
using DorleVan.UI.Android.Extensions;
using DorleVan.UI.Android.ViewUtils;
using AView = Android.Views.View;
using ViewGroup = Android.Views.ViewGroup;

namespace DorleVan.UI.Android;

public partial class SearchResultsRecyclerAdapter : RecyclerView.Adapter
{
    /// <summary>
    /// The setter stores the caller's list without copying it, so later edits to that list show
    /// only after another notify.
    /// </summary>
    private IList<SearchResult> _items;

    public SearchResultsRecyclerAdapter()
    {
        _items = new List<SearchResult>();
    }

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        var view = global::Android.Views.LayoutInflater.From(parent.Context)
            .Inflate(Resource.Layout.adapter_search_results_item, parent, false);
        return new ViewHolder(view);
    }

    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        // A position beyond the list ends the bind quietly, leaving the row's previous content.
        if (position >= _items.Count) return;
        BindViewHolder(position, (ViewHolder)holder);
    }

    /// <summary>
    /// Null-tolerant, so assigning null to Items shows an empty list instead of throwing.
    /// </summary>
    public override int ItemCount => _items?.Count ?? 0;

    public IList<SearchResult> Items
    {
        set
        {
            _items = value;
            NotifyDataSetChanged();
        }
        get => _items;
    }

    private class ViewHolder : RecyclerView.ViewHolder
    {
        public TextView PageNumberLabel { get; }
        public TextView DisplayTextLabel { get; }

        public ViewHolder(AView itemView) : base(itemView)
        {
            PageNumberLabel = itemView.FindViewById<TextView>(Resource.Id.pageNumberLabel)!;
            DisplayTextLabel = itemView.FindViewById<TextView>(Resource.Id.displayTextLabel)!;
        }

        /// <summary>
        /// Both labels share one colour state list, so they change colour together as the row's
        /// state changes.
        /// </summary>
        public void SetupColors()
        {
            var colorStateList = ColorSelectors.SearchResultPageText;
            PageNumberLabel.SetTextColor(colorStateList);
            DisplayTextLabel.SetTextColor(colorStateList);
            ItemView.SetBackgroundRipple(ColorSelectors.SearchResultPageBackground);
        }
    }
}
