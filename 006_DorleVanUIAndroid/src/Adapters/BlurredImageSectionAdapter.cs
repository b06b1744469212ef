/*
 * Supplies the section views for an index-section list, one BlurredImageSectionView per entry in
 * SectionItems. Items are assigned as an array from outside. Each bind hands the matching item to
 * its view. The two constructors route either to the Java peer handle or to the optional grid
 * layout manager of the base adapter.
 */
using System;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Java.Lang;
using DorleVan.Shared.Models;
using DorleVan.UI.Android.Controls;
using DorleVan.UI.Android.ViewUtils;

namespace DorleVan.UI.Android.Adapters;

public class BlurredImageSectionAdapter: IndexSectionAdapter
{
    public BlurredImageSectionAdapter(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer)
        : base(javaReference, transfer)
    { }

    public BlurredImageSectionAdapter(GridLayoutManager layoutManager = null)
        : base(layoutManager)
    { }

    public override void OnBindSectionView(Java.Lang.Object holder, int position)
    {
        var viewHolder = (ViewHolder)holder;

        // Positions beyond the current array are skipped, leaving the view as it was. This happens
        // when the base adapter asks for more sections than SectionItems holds.
        if (position < SectionItems.Length)
        {
            ((BlurredImageSectionView)viewHolder.ItemView).SetupView(SectionItems[position]);
        }
    }

    public override Java.Lang.Object OnCreateSectionViewHolder(ViewGroup parent, int viewType)
    {
        return new ViewHolder(new BlurredImageSectionView(parent.Context));
    }

    public BlurredImageItem[] SectionItems { private get; set; } = [];

    private class ViewHolder: RecyclerView.ViewHolder
    {
        public ViewHolder(BlurredImageSectionView itemView)
            : base(itemView)
        {
            // The section view is excluded from accessibility.
            itemView.SetIsAccessible(false);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The holder owns its item view, so it releases that view only on an explicit dispose,
            // not during finalisation.
            if (disposing)
            {	
                ItemView?.Dispose();
            }
        }
    }
}
