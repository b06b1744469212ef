/*
 * Declares a C# binding for a Java swipe interface. The Register attribute ties it to the Java
 * type and names the invoker class that wraps Java objects implementing it. The interface exposes
 * one read-only boolean.
 */
using System;
using Android;
using Android.Runtime;

namespace DevExpress.Android.CollectionView.Swipes {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.devexpress.dxlistview.swipes']/interface[@name='DXSwipeOptionsProvider']"
	[Register ("com/devexpress/dxlistview/swipes/DXSwipeOptionsProvider", "", "DevExpress.Android.CollectionView.Swipes.IDXSwipeOptionsProviderInvoker")]
	public interface IDXSwipeOptionsProvider : IJavaObject, IDisposable, Java.Interop.IJavaPeerable {
		
		/// <summary>
		/// Bound to the Java method isHorizontalListView with JNI signature ()Z, which takes no
		/// arguments and returns a boolean. The attribute also names the connector handler on the
		/// invoker type.
		/// </summary>
		bool IsHorizontalListView {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.swipes']/interface[@name='DXSwipeOptionsProvider']/method[@name='isHorizontalListView' and count(parameter)=0]"
			[Register ("isHorizontalListView", "()Z", "GetIsHorizontalListViewHandler:DevExpress.Android.CollectionView.Swipes.IDXSwipeOptionsProviderInvoker, DXCollectionView.a")]
			get;
		}

	}
}
