/*
 * Supplies the section rows of a sectioned grid, each a BlurredImageSectionView showing the
 * BlurredImageItem at the same position in SectionItems. OnCreateSectionViewHolder builds the view
 * and wraps it in a holder, OnBindSectionView fills it, and the holder disposes the view along
 * with itself.
 */
using System;
using Android.Content;
using Android.Views;
using Java.Lang;
using DorleVan.Models;
using DorleVan.UI.Droid.Source.Controls;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

using AndroidX.RecyclerView.Widget;

namespace DorleVan.UI.Droid.Adapters
{
    public class BlurredImageSectionAdapter : IndexSectionAdapter
    {
        /// <summary>
        /// Starts as an empty array, so a bind that happens before this is set leaves the section
        /// view unchanged instead of failing.
        /// </summary>
        public BlurredImageItem[] SectionItems { private get; set; } = new BlurredImageItem[0];
        
        public BlurredImageSectionAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public BlurredImageSectionAdapter(GridLayoutManager layoutManager = null) : base(layoutManager)
        {
        }

        public override void OnBindSectionView(Java.Lang.Object holder, int position)
        {
            var vh = (ViewHolder) holder;
            // Positions past the end of SectionItems are skipped; with three items, position 3
            // keeps whatever the recycled view showed before.
            if (position < SectionItems.Length)
            {
                var view = (BlurredImageSectionView)vh.ItemView;
                view.SetupView(SectionItems[position]);
            }
        }

        public override Java.Lang.Object OnCreateSectionViewHolder(ViewGroup parent, int viewType)
        {
            var view = new BlurredImageSectionView(parent.Context);
            return new ViewHolder(view);
        }

        private class ViewHolder : RecyclerView.ViewHolder
        {
            public ViewHolder(BlurredImageSectionView itemView) : base(itemView)
            {
                itemView.SetIsAccessible(false);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // The item view is disposed together with its holder, and read before the
                    // holder's handle is released.
                    ItemView?.Dispose();
                }
                base.Dispose(disposing);
            }
        }
    }
}
