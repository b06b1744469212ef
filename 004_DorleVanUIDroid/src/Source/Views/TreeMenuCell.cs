/*
 * A single row of the tree menu: a centred, single-line title plus a thin divider, coloured by the
 * row's relation to the current node. The constructor fixes the row height and builds the child
 * views. The menu then sets Data to fill in the title and Relation to choose the text colour and
 * the ripple background. Root and parent rows share one style; selected and child rows each have
 * their own.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DorleVan.Models;
using DorleVan.UI.Droid.ViewUtils;
using DorleVan.UI.Resources;
using TreeMenuView.Shared.Models;

namespace DorleVan.UI.Droid.Source.Views
{
    public sealed class TreeMenuCell<TData, TKey> : TreeMenuView.Android.TreeMenuCell<TData> where TData : ITreeMenuCellData<TKey>
    {
        private TextView _titleLabel;

        /// <summary>
        /// This constructor builds no child views; only the Context constructor creates the label
        /// and the divider.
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

        private void InitHeight()
        {
            // This uses the same dimension that CoversFilterView passes to the menu as its row
            // height.
            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, Context.Resources.GetDimensionPixelSize(Resource.Dimension.Library_list_item_height));
        }

        private void InitTitleLabel()
        {
            _titleLabel = new TextView(Context);
            _titleLabel.Gravity = GravityFlags.Center;
            // This size is in scaled pixels (sp).
            _titleLabel.TextSize = 16;
            _titleLabel.SetSingleLine(true);
            
#pragma warning disable 618
            _titleLabel.SetTextAppearance(Resource.Style.TextAppearance_AppCompat_Body1);
#pragma warning restore 618

            AddView(_titleLabel);
        }

        private void InitBottomDivider()
        {
            // The divider is 1dp high and full width. It is added after the label, so it draws on
            // top of it.
            var layoutParams = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, 1.ToDip(Context));
            var divider = new View(Context) { LayoutParameters = layoutParams };
            // The divider colour is drawn at 15% opacity.
            divider.Alpha = 0.15f;
            divider.SetBackgroundColor(ColorsDictionary.TreeMenuDivider);

            AddView(divider);
        }

        public override TData Data
        {
            // Only the title is taken from the data; no getter is defined here.
            set { _titleLabel.Text = value.Title; }
        }
        
        public override ItemRelation Relation
        {
            set
            {
                switch (value)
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
                        // Any relation value not listed above throws instead of keeping the
                        // previous style.
                        throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
            }
        }

        /// <summary>
        /// Root rows use exactly the same colours as parent rows.
        /// </summary>
        private void ApplyRootLayout()
        {
            _titleLabel.SetTextColor(ColorSelectors.TreeMenuParentItemText);
            this.SetBackgroundRipple(ColorSelectors.TreeMenuParentItemBackground);
        }
        
        private void ApplyParentLayout()
        {
            _titleLabel.SetTextColor(ColorSelectors.TreeMenuParentItemText);
            this.SetBackgroundRipple(ColorSelectors.TreeMenuParentItemBackground);
        }
        
        private void ApplySelectedLayout()
        {
            _titleLabel.SetTextColor(ColorSelectors.TreeMenuSelectedItemText);
            this.SetBackgroundRipple(ColorSelectors.TreeMenuSelectedItemBackground);
        }
        
        private void ApplyChildLayout()
        {
            _titleLabel.SetTextColor(ColorSelectors.TreeMenuChildItemText);
            this.SetBackgroundRipple(ColorSelectors.TreeMenuChildItemBackground);
        }
    }
}
