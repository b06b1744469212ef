using System;
using Android;
using Android.Runtime;

namespace DevExpress.Android.CollectionView.Swipes {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.devexpress.dxlistview.swipes']/interface[@name='SwipeViewListener']"
	[Register ("com/devexpress/dxlistview/swipes/SwipeViewListener", "", "DevExpress.Android.CollectionView.Swipes.ISwipeViewListenerInvoker")]
	public interface ISwipeViewListener : IJavaObject, IDisposable, Java.Interop.IJavaPeerable {
		
		// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.swipes']/interface[@name='SwipeViewListener']/method[@name='swipeItemTap' and count(parameter)=3 and parameter[1][@type='int'] and parameter[2][@type='int'] and parameter[3][@type='com.devexpress.dxlistview.swipes.DXSwipeGroup']]"
		[Register ("swipeItemTap", "(IILcom/devexpress/dxlistview/swipes/DXSwipeGroup;)V", "GetSwipeItemTap_IILcom_devexpress_dxlistview_swipes_DXSwipeGroup_Handler:DevExpress.Android.CollectionView.Swipes.ISwipeViewListenerInvoker, DXCollectionView.a")]
		void SwipeItemTap (int p0, int p1, DXSwipeGroup p2);
	}
}
