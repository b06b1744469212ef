/*
 * A row of the native tree menu, showing a centered single-line title with a thin divider along
 * the bottom. The constructor sets its height and builds the label and divider. The tree then sets
 * Data to show the title and Relation to pick colors. Root and parent rows share one style;
 * selected and child rows each get their own text color and ripple background.
 */
using DorleVan.Shared.Models;
using DorleVan.UI.Android.Extensions;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using TreeMenuView.Android;
using TreeMenuView.Shared.Models;
using Color = Android.Graphics.Color;

namespace DorleVan.UI.Android.Views
{
    /// <summary>
    /// TKey only serves to constrain TData to cell data keyed by TKey.
    /// </summary>
    public sealed class TreeMenuCell<TData, TKey> : TreeMenuCell<TData> where TData : ITreeMenuCellData<TKey>, ITreeMenuLeafData<TData>
    {
        private TextView _titleLabel;

        /// <summary>
        /// Used when Android re-creates the wrapper from an existing Java object; that path builds
        /// no label, so setting Data on such an instance would fail.
        /// </summary>
        public TreeMenuCell(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
        public TreeMenuCell(Context context) : base(context)
        {
            InitHeight();
            InitTitleLabel();
            InitBottomDivider();
        }
        void InitHeight()
        {
            // Fixes the row height to the same dimension the tree menus pass as their item height.
            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, Context.Resources.GetDimensionPixelSize(Resource.Dimension.default_listitem_min_height));
        }
        void InitTitleLabel()
        {
            _titleLabel = new TextView(Context);
            _titleLabel.Gravity = GravityFlags.Center;
#pragma warning disable CS0618
            // TextSize is set first, so a text size from the style applied next can override it.
            _titleLabel.TextSize = 16;
#pragma warning restore CS0618
            _titleLabel.SetSingleLine(true);
            _titleLabel.SetTextAppearanceSave(Resource.Style.TreeMenuCell_Style_TitleText);

            AddView(_titleLabel);
        }
        void InitBottomDivider()
        {
            // The divider is 1 dp tall and has no gravity set, so the frame places it at the
            // top-left unless something else moves it.
            var layoutParams = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 1.ToDip(Context));
            var view = new View(Context);
            view.LayoutParameters = layoutParams;
            // A low alpha keeps the divider a faint line over the row background.
            view.Alpha = 0.15f;
            view.SetBackgroundColor(ColorsDictionary.TreeMenuDivider);

            AddView(view);
        }
        public override TData Data
        {
            set
            {
                // Only the title is shown; the rest of the data is ignored.
                _titleLabel.Text = value.Title;
            }
        }
        public override ItemRelation Relation
        {
            set
            {
                switch(value)
                {
                    case ItemRelation.Root:
                        ApplyRootLayout();
                        break;

                    case ItemRelation.Parent:
                        ApplyParentLayout();
                        break;

                    case ItemRelation.Selected:
                        ApplySelectedLayout();
                        break;

                    case ItemRelation.Child:
                        ApplyChildLayout();
                        break;

                    default:
                        // Any value outside the four cases throws instead of leaving the row with
                        // its old colors.
                        throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
            }
        }
        /// <summary>
        /// Root rows look the same as parent rows.
        /// </summary>
        void ApplyRootLayout()
        {
            _titleLabel.SetTextColor(ColorSelectors.TreeMenuParentItemText);
            this.SetBackgroundRipple(ColorSelectors.TreeMenuParentItemBackground);
        }
        void ApplyParentLayout()
        {
            _titleLabel.SetTextColor(ColorSelectors.TreeMenuParentItemText);
            this.SetBackgroundRipple(ColorSelectors.TreeMenuParentItemBackground);
        }
        void ApplySelectedLayout()
        {
            _titleLabel.SetTextColor(ColorSelectors.TreeMenuSelectedItemText);
            this.SetBackgroundRipple(ColorSelectors.TreeMenuSelectedItemBackground);
        }
        void ApplyChildLayout()
        {
            _titleLabel.SetTextColor(ColorSelectors.TreeMenuChildItemText);
            this.SetBackgroundRipple(ColorSelectors.TreeMenuChildItemBackground);
        }
    }
}
