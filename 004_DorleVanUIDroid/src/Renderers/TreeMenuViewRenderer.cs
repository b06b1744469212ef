/*
 * Renders a TreeMenuView element with the native tree menu view, building every cell as a
 * TreeMenuCell and spacing items by a dimension resource. Node selection and background touches
 * are passed back to the element. The element's CurrentNode is pushed to the native view, followed
 * by a reload, at creation and whenever it changes.
 */
using System;
using System.ComponentModel;

using Android.Content;

using Xamarin.Forms.Platform.Android;

using TreeMenuView.Shared.Models;
using TreeMenuView.Android;

using DorleVan.Models;
using DorleVan.UI.Controls;
using DorleVan.UI.Droid.Source.Views;
using Xamarin.Platform;

namespace DorleVan.UI.Droid.Renderers{
	[Obsolete]
	public class TreeMenuViewRenderer<TData, TKey> : ViewRenderer<Controls.TreeMenuView<TData, TKey>, global::TreeMenuView.Android.TreeMenuView<TData, TKey>> where TData : ITreeMenuCellData<TKey>{
		global::TreeMenuView.Android.TreeMenuView<TData, TKey> _view;

		protected override void OnElementChanged(ElementChangedEventArgs<Controls.TreeMenuView<TData, TKey>> e){

			base.OnElementChanged(e);

			if (e.NewElement != null){
				// The offset resource is converted to whole pixels for the native view.
				var itemOffset = Resources.GetDimensionPixelSize(Resource.Dimension.app_product_menu_item_offset_5);
				// The factory ignores its parent and depth arguments, so every level gets the same
				// cell type.
				_view = new global::TreeMenuView.Android.TreeMenuView<TData, TKey>(Context, (parent, depth) => {
					return new Source.Views.TreeMenuCell<TData, TKey>(Context);
				}, itemOffset);

				_view.NodeSelected += HandleNodeSelected;
				_view.BackgroundTouched += HandleBackgroundTouched;

				if (e.NewElement.CurrentNode != null){
					_view.CurrentNode = e.NewElement.CurrentNode;
					_view.ReloadData();
				}

				SetNativeControl(_view);
			}
		}

		void HandleNodeSelected(object sender, TreeNode<TData, TKey> node){
			Element.OnNodeSelected(node);
		}

		void HandleBackgroundTouched(object sender, EventArgs args){
			Element.OnBackgroundTouched();
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e){
			base.OnElementPropertyChanged(sender, e);

			// The property is matched by its literal name.
			if (e.PropertyName == "CurrentNode"){
				_view.CurrentNode = Element.CurrentNode;
				_view.ReloadData();
			}
		}

		protected override void Dispose(bool disposing){
			base.Dispose(disposing);

			if (_view != null){
				_view.NodeSelected -= HandleNodeSelected;
				_view.BackgroundTouched -= HandleBackgroundTouched;
			}
		}
	}
}
