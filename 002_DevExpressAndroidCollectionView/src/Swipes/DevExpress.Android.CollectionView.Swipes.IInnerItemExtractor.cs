using System;
using Android;
using Android.Runtime;

namespace DevExpress.Android.CollectionView.Swipes {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.devexpress.dxlistview.swipes']/interface[@name='IInnerItemExtractor']"
	[Register ("com/devexpress/dxlistview/swipes/IInnerItemExtractor", "", "DevExpress.Android.CollectionView.Swipes.IInnerItemExtractorInvoker")]
	public interface IInnerItemExtractor : IJavaObject, IDisposable, Java.Interop.IJavaPeerable {
		
		// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.swipes']/interface[@name='IInnerItemExtractor']/method[@name='extractContainerLayout' and count(parameter)=1 and parameter[1][@type='android.view.View']]"
		[Register ("extractContainerLayout", "(Landroid/view/View;)Lcom/devexpress/dxlistview/layouts/ItemContainerLayout;", "GetExtractContainerLayout_Landroid_view_View_Handler:DevExpress.Android.CollectionView.Swipes.IInnerItemExtractorInvoker, DXCollectionView.a")]
		DevExpress.Android.CollectionView.Layouts.ItemContainerLayout ExtractContainerLayout (global::Android.Views.View container);
	}
}
