using System;
using Android;
using Android.Runtime;

namespace DevExpress.Android.CollectionView.Swipes {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.devexpress.dxlistview.swipes']/interface[@name='RecycleListener']"
	[Register ("com/devexpress/dxlistview/swipes/RecycleListener", "", "DevExpress.Android.CollectionView.Swipes.IRecycleListenerInvoker")]
	public interface IRecycleListener : IJavaObject, IDisposable, Java.Interop.IJavaPeerable {
		
		// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.swipes']/interface[@name='RecycleListener']/method[@name='recycleItem' and count(parameter)=1 and parameter[1][@type='com.devexpress.dxlistview.layouts.LayoutElement']]"
		[Register ("recycleItem", "(Lcom/devexpress/dxlistview/layouts/LayoutElement;)V", "GetRecycleItem_Lcom_devexpress_dxlistview_layouts_LayoutElement_Handler:DevExpress.Android.CollectionView.Swipes.IRecycleListenerInvoker, DXCollectionView.a")]
		void RecycleItem (DevExpress.Android.CollectionView.Layouts.LayoutElement item);
	}
}
