// Stand-in for the binding's layout and swipe types that this part names but does not hold: plain peers.
using System;
using Android.Runtime;

namespace DevExpress.Android.CollectionView.Layouts
{
	[Register ("com/devexpress/dxlistview/layouts/LayoutElement", DoNotGenerateAcw = true)]
	public class LayoutElement : global::Java.Lang.Object { protected LayoutElement (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { } }

	[Register ("com/devexpress/dxlistview/layouts/ItemContainerLayout", DoNotGenerateAcw = true)]
	public class ItemContainerLayout : global::Android.Widget.FrameLayout { protected ItemContainerLayout (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { } }
}

namespace DevExpress.Android.CollectionView.Swipes
{
	[Register ("com/devexpress/dxlistview/swipes/DXSwipeGroup", DoNotGenerateAcw = true)]
	public class DXSwipeGroup : global::Java.Lang.Object { protected DXSwipeGroup (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { } }
}
