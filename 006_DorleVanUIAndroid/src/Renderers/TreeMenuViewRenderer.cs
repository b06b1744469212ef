/*
 * Bridges the shared MAUI tree menu control to the native Android tree menu. When an element is
 * attached, it builds the native view, subscribes to its selection and background-touch events,
 * and forwards both to the element. It pushes changes of the element's CurrentNode into the native
 * view, reloading after each one. On dispose, it unsubscribes from the native events.
 */
using System;
using System.Reactive.Disposables;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using JetBrains.Annotations;
using Microsoft.Maui;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Controls.Platform;
using DorleVan.Shared.Controls;
using DorleVan.Shared.Models;
using DorleVan.UI.Android.Extensions;
using DorleVan.UI.Android.Views;
using DorleVan.UI.Resources;
using TreeMenuView.Android;
using TreeMenuView.Shared.Models;
using AView = Android.Views.View;
using XView = Microsoft.Maui.Controls.View;

namespace DorleVan.UI.Android.Renderers
{
    public class TreeMenuViewRenderer<TData, TKey> : Microsoft.Maui.Controls.Handlers.Compatibility.ViewRenderer<DorleVan.Shared.Controls.TreeMenuView<TData, TKey>, TreeMenuView.Android.TreeMenuView<TData, TKey>>
        where TData : ITreeMenuCellData<TKey>, ITreeMenuLeafData<TData>
    {
        /// <summary>
        /// Holds the native view created for the current element. It stays null until an element
        /// has been attached.
        /// </summary>
        TreeMenuView.Android.TreeMenuView<TData, TKey> _view;
        public TreeMenuViewRenderer(Context context) : base(context)
        {
        }

        public TreeMenuViewRenderer(Context context, [NotNull] IPropertyMapper mapper, global::Microsoft.Maui.CommandMapper commandMapper = null) : base(context, mapper, commandMapper)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<DorleVan.Shared.Controls.TreeMenuView<TData, TKey>> e)
        {
            base.OnElementChanged(e);

            // A null new element means the renderer is being detached, so no native view is built.
            if (e.NewElement is null)
            {
                return;
            }

            var itemHeight = Resources.GetDimensionPixelSize(Resource.Dimension.default_listitem_min_height);

            // Every row gets a TreeMenuCell, and each row is one default list-item height tall.
            _view = new TreeMenuView.Android.TreeMenuView<TData, TKey>(Context, (parent, i) => new TreeMenuCell<TData, TKey>(Context), itemHeight);
            _view.NodeSelected += HandleNodeSelected;
            _view.BackgroundTouched += HandleBackgroundTouched;

            // The native view is only given a node and reloaded when the element already has one.
            // Otherwise it starts empty until CurrentNode changes.
            if(e.NewElement.CurrentNode is not null)
            {
                _view.CurrentNode = e.NewElement.CurrentNode;
                _view.ReloadData();
            }

            SetNativeControl(_view);
        }
        void HandleNodeSelected(object sender, TreeNode<TData, TKey> node)
        {
            Element.OnNodeSelected(node);
        }
        void HandleBackgroundTouched(object sender, EventArgs args)
        {
            Element.OnBackgroundTouched();
        }
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // The property name is matched as a literal string, so renaming CurrentNode on the
            // shared control stops these updates.
            if (e.PropertyName != "CurrentNode")
            {
                return;
            }

            // The native view does not redraw on its own after the node is assigned, so ReloadData
            // follows every assignment.
            _view.CurrentNode = Element.CurrentNode;
            _view.ReloadData();
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The null check covers renderers that never received an element and so never created
            // a native view.
            if (_view is not null)
            {
                _view.NodeSelected -= HandleNodeSelected;
                _view.BackgroundTouched -= HandleBackgroundTouched;
            }
        }
    }
}
