/*
 * Wraps a Java layout object of class com/devexpress/dxlistview/layouts/LayoutSpanContainer and
 * keeps no managed state beyond its JNI handle. Each getter, setter and method packs its arguments
 * into JniArgumentValue slots and calls the Java method named by a "name.signature" string through
 * the shared static _members table. Calls also run from Java into C#: each Register attribute
 * names a Get...Handler connector, which lazily builds and caches a delegate over a static n_
 * callback. That callback finds the managed wrapper and calls the virtual C# member, so a managed
 * subclass override answers calls made from Java.
 */
using Android.Runtime;
using Java.Interop;
using System;
using System.ComponentModel;
using System.Diagnostics;
namespace DevExpress.Android.CollectionView.Layouts
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']"
	[global::Android.Runtime.Register ("com/devexpress/dxlistview/layouts/LayoutSpanContainer", DoNotGenerateAcw=true)]
	public class LayoutSpanContainer : global::Java.Lang.Object
	{
		/// <summary>
		/// Returns the JNI class reference that _members resolved for the Java class, so raw JNI
		/// calls can target this class without another lookup.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Hands the base Java.Lang.Object this class's static member table, so its own JNI calls
		/// resolve against the same Java class and cached method IDs as the members below.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType tell the binding base which Java class and managed type
		/// these wrappers are declared on. JniPeerMembers compares them with the runtime type to
		/// choose a virtual or non-virtual Java call. That keeps a managed override, reached
		/// through an n_ callback, from being sent back into itself.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Used when a Java object already exists and only needs a managed wrapper; transfer says
		/// whether the wrapper takes over the given JNI reference or leaves it to the caller.
		/// </summary>
		protected LayoutSpanContainer (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/constructor[@name='LayoutSpanContainer' and count(parameter)=5 and parameter[1][@type='int'] and parameter[2][@type='int'] and parameter[3][@type='int'] and parameter[4][@type='int'] and parameter[5][@type='int']]"
		[global::Android.Runtime.Register (".ctor", "(IIIII)V", "")]
		public unsafe LayoutSpanContainer (int position, int startIndex, int endIndex, int viewType, int defaultDesiredSize) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A nonzero handle means the Java object already exists, as when Java constructed a
			// managed subclass and the runtime is now activating its wrapper. Creating a second
			// Java object here would leave the wrapper pointing at the wrong instance.
			if (Handle != IntPtr.Zero)
				return;

			// Five stack slots, filled in the order of the "(IIIII)V" signature. Swapping two ints
			// still matches the signature, so this order is the only thing that sends position,
			// startIndex, endIndex, viewType and defaultDesiredSize to the right Java parameters.
			JniArgumentValue* __args = stackalloc JniArgumentValue [5];
			__args [0] = new JniArgumentValue (position);
			__args [1] = new JniArgumentValue (startIndex);
			__args [2] = new JniArgumentValue (endIndex);
			__args [3] = new JniArgumentValue (viewType);
			__args [4] = new JniArgumentValue (defaultDesiredSize);
			// GetType() rather than typeof(LayoutSpanContainer) lets a managed subclass get its
			// own Java class; the result is a local reference to the new, possibly not yet
			// constructed, Java object.
			var __r = _members.InstanceMethods.StartCreateInstance ("(IIIII)V", GetType (), __args);
			// Takes ownership of the local reference, keeping a lasting reference in this wrapper
			// and releasing the local one. It must come before FinishCreateInstance so that Java
			// callbacks made during construction can already find this wrapper.
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			// Completes construction with the same argument slots, running the Java constructor
			// when StartCreateInstance only allocated the object for a subclass.
			_members.InstanceMethods.FinishCreateInstance ("(IIIII)V", this, __args);
		}

		/// <summary>
		/// Caches the getDesiredSize callback delegate. It stays null until Java first asks for the
		/// handler and then keeps the delegate reachable, since the registered native method keeps
		/// pointing at it.
		/// </summary>
		static Delegate cb_getDesiredSize;
#pragma warning disable 0169
		/// <summary>
		/// Connector named in the Register attribute of DesiredSize's getter.
		/// JNINativeWrapper.CreateDelegate wraps n_GetDesiredSize so that a managed exception goes
		/// to the runtime's exception handling instead of unwinding through the JNI frame.
		/// </summary>
		static Delegate GetGetDesiredSizeHandler ()
		{
			if (cb_getDesiredSize == null)
				cb_getDesiredSize = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetDesiredSize);
			return cb_getDesiredSize;
		}

		/// <summary>
		/// Runs when Java calls getDesiredSize on an instance that has a managed subclass. It uses
		/// DoNotTransfer because native__this belongs to the JNI call frame, and it reads the
		/// virtual property so that an override supplies the int.
		/// </summary>
		static int n_GetDesiredSize (IntPtr jnienv, IntPtr native__this)
		{
			global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer __this = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.DesiredSize;
		}
#pragma warning restore 0169

		/// <summary>
		/// Same cache-and-wrap pattern for setDesiredSize; the int arrives as a plain value, so no
		/// marshaling of the argument is needed.
		/// </summary>
		static Delegate cb_setDesiredSize_I;
#pragma warning disable 0169
		static Delegate GetSetDesiredSize_IHandler ()
		{
			if (cb_setDesiredSize_I == null)
				cb_setDesiredSize_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_V) n_SetDesiredSize_I);
			return cb_setDesiredSize_I;
		}

		static void n_SetDesiredSize_I (IntPtr jnienv, IntPtr native__this, int desiredSize)
		{
			global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer __this = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.DesiredSize = desiredSize;
		}
#pragma warning restore 0169

		/// <summary>
		/// Both accessors forward to the Java pair getDesiredSize/setDesiredSize, so the value
		/// lives only in the Java object and every read is a JNI call.
		/// </summary>
		public virtual unsafe int DesiredSize {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/method[@name='getDesiredSize' and count(parameter)=0]"
			[Register ("getDesiredSize", "()I", "GetGetDesiredSizeHandler")]
			get {
				// Key for the method-ID cache in _members: the Java method name, a dot, then its
				// JNI signature, here taking no arguments and returning int.
				const string __id = "getDesiredSize.()I";
				// Passes a null argument pointer because the Java getter takes no parameters.
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/method[@name='setDesiredSize' and count(parameter)=1 and parameter[1][@type='int']]"
			[Register ("setDesiredSize", "(I)V", "GetSetDesiredSize_IHandler")]
			set {
				const string __id = "setDesiredSize.(I)V";
				// One stack slot holds the new value; the pointer is valid only during this call,
				// so it is passed straight to the invoke.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (value);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			}
		}

		/// <summary>
		/// ElementCount has only a getter binding, so unlike DesiredSize there is no setter
		/// callback pair.
		/// </summary>
		static Delegate cb_getElementCount;
#pragma warning disable 0169
		static Delegate GetGetElementCountHandler ()
		{
			if (cb_getElementCount == null)
				cb_getElementCount = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetElementCount);
			return cb_getElementCount;
		}

		/// <summary>
		/// Lets a managed override of ElementCount answer Java's getElementCount.
		/// </summary>
		static int n_GetElementCount (IntPtr jnienv, IntPtr native__this)
		{
			global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer __this = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.ElementCount;
		}
#pragma warning restore 0169

		/// <summary>
		/// Nothing on the managed side counts AddElement calls, so this count comes from the Java
		/// object on every read.
		/// </summary>
		public virtual unsafe int ElementCount {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/method[@name='getElementCount' and count(parameter)=0]"
			[Register ("getElementCount", "()I", "GetGetElementCountHandler")]
			get {
				const string __id = "getElementCount.()I";
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			}
		}

		static Delegate cb_getEnd;
#pragma warning disable 0169
		static Delegate GetGetEndHandler ()
		{
			if (cb_getEnd == null)
				cb_getEnd = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetEnd);
			return cb_getEnd;
		}

		static int n_GetEnd (IntPtr jnienv, IntPtr native__this)
		{
			global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer __this = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.End;
		}
#pragma warning restore 0169

		/// <summary>
		/// End, EndIndex, Position, Size, StartIndex and ViewType all follow the same read-only int
		/// pattern: a getter that invokes the Java method, and a callback that routes Java calls to
		/// an override.
		/// </summary>
		public virtual unsafe int End {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/method[@name='getEnd' and count(parameter)=0]"
			[Register ("getEnd", "()I", "GetGetEndHandler")]
			get {
				const string __id = "getEnd.()I";
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			}
		}

		static Delegate cb_getEndIndex;
#pragma warning disable 0169
		static Delegate GetGetEndIndexHandler ()
		{
			if (cb_getEndIndex == null)
				cb_getEndIndex = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetEndIndex);
			return cb_getEndIndex;
		}

		static int n_GetEndIndex (IntPtr jnienv, IntPtr native__this)
		{
			global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer __this = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.EndIndex;
		}
#pragma warning restore 0169

		/// <summary>
		/// Compare with the endIndex constructor argument; the value is read back from Java on each
		/// access rather than stored in the wrapper.
		/// </summary>
		public virtual unsafe int EndIndex {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/method[@name='getEndIndex' and count(parameter)=0]"
			[Register ("getEndIndex", "()I", "GetGetEndIndexHandler")]
			get {
				const string __id = "getEndIndex.()I";
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			}
		}

		/// <summary>
		/// This callback returns a JNI object reference (IntPtr) rather than a primitive, so its
		/// delegate type differs from the int getters.
		/// </summary>
		static Delegate cb_getFirstElement;
#pragma warning disable 0169
		static Delegate GetGetFirstElementHandler ()
		{
			if (cb_getFirstElement == null)
				cb_getFirstElement = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetFirstElement);
			return cb_getFirstElement;
		}

		/// <summary>
		/// ToLocalJniHandle gives Java a fresh local reference to the element's Java object. When
		/// the property yields null it gives a zero handle, which Java sees as null.
		/// </summary>
		static IntPtr n_GetFirstElement (IntPtr jnienv, IntPtr native__this)
		{
			global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer __this = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.FirstElement);
		}
#pragma warning restore 0169

		/// <summary>
		/// Each read asks Java and wraps the returned reference. GetObject reuses a wrapper already
		/// registered for that Java object, so repeated reads need not build new wrappers.
		/// </summary>
		public virtual unsafe global::DevExpress.Android.CollectionView.Layouts.LayoutElement FirstElement {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/method[@name='getFirstElement' and count(parameter)=0]"
			[Register ("getFirstElement", "()Lcom/devexpress/dxlistview/layouts/LayoutElement;", "GetGetFirstElementHandler")]
			get {
				const string __id = "getFirstElement.()Lcom/devexpress/dxlistview/layouts/LayoutElement;";
				// TransferLocalRef lets GetObject take over the returned local reference. A null
				// Java result still comes back as null despite the non-nullable type, because the
				// ! operator only suppresses the nullable warning.
				return global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutElement> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef)!;
			}
		}

		/// <summary>
		/// getIsLast uses boolean marshaling, so the callback returns a C# bool that the runtime
		/// hands to Java as a JNI boolean.
		/// </summary>
		static Delegate cb_getIsLast;
#pragma warning disable 0169
		static Delegate GetGetIsLastHandler ()
		{
			if (cb_getIsLast == null)
				cb_getIsLast = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_GetIsLast);
			return cb_getIsLast;
		}

		static bool n_GetIsLast (IntPtr jnienv, IntPtr native__this)
		{
			global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer __this = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.IsLast;
		}
#pragma warning restore 0169

		static Delegate cb_setIsLast_Z;
#pragma warning disable 0169
		static Delegate GetSetIsLast_ZHandler ()
		{
			if (cb_setIsLast_Z == null)
				cb_setIsLast_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZ_V) n_SetIsLast_Z);
			return cb_setIsLast_Z;
		}

		static void n_SetIsLast_Z (IntPtr jnienv, IntPtr native__this, bool isLast)
		{
			global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer __this = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.IsLast = isLast;
		}
#pragma warning restore 0169

		/// <summary>
		/// Forwards to Java getIsLast/setIsLast. The Java getter uses the "get" prefix for this
		/// boolean, and that exact name is what the __id strings must match.
		/// </summary>
		public virtual unsafe bool IsLast {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/method[@name='getIsLast' and count(parameter)=0]"
			[Register ("getIsLast", "()Z", "GetGetIsLastHandler")]
			get {
				const string __id = "getIsLast.()Z";
				return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/method[@name='setIsLast' and count(parameter)=1 and parameter[1][@type='boolean']]"
			[Register ("setIsLast", "(Z)V", "GetSetIsLast_ZHandler")]
			set {
				const string __id = "setIsLast.(Z)V";
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// JniArgumentValue(bool) encodes the flag as a JNI boolean for the "(Z)V"
				// signature.
				__args [0] = new JniArgumentValue (value);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			}
		}

		/// <summary>
		/// Same delegate cache as for IsLast, bound to getIsLastInGroup.
		/// </summary>
		static Delegate cb_getIsLastInGroup;
#pragma warning disable 0169
		static Delegate GetGetIsLastInGroupHandler ()
		{
			if (cb_getIsLastInGroup == null)
				cb_getIsLastInGroup = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_GetIsLastInGroup);
			return cb_getIsLastInGroup;
		}

		static bool n_GetIsLastInGroup (IntPtr jnienv, IntPtr native__this)
		{
			global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer __this = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.IsLastInGroup;
		}
#pragma warning restore 0169

		static Delegate cb_setIsLastInGroup_Z;
#pragma warning disable 0169
		static Delegate GetSetIsLastInGroup_ZHandler ()
		{
			if (cb_setIsLastInGroup_Z == null)
				cb_setIsLastInGroup_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZ_V) n_SetIsLastInGroup_Z);
			return cb_setIsLastInGroup_Z;
		}

		static void n_SetIsLastInGroup_Z (IntPtr jnienv, IntPtr native__this, bool isLastInGroup)
		{
			global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer __this = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.IsLastInGroup = isLastInGroup;
		}
#pragma warning restore 0169

		/// <summary>
		/// Uses its own Java getter/setter pair, separate from IsLast; setting one of these flags
		/// from C# does not change the other.
		/// </summary>
		public virtual unsafe bool IsLastInGroup {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/method[@name='getIsLastInGroup' and count(parameter)=0]"
			[Register ("getIsLastInGroup", "()Z", "GetGetIsLastInGroupHandler")]
			get {
				const string __id = "getIsLastInGroup.()Z";
				return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/method[@name='setIsLastInGroup' and count(parameter)=1 and parameter[1][@type='boolean']]"
			[Register ("setIsLastInGroup", "(Z)V", "GetSetIsLastInGroup_ZHandler")]
			set {
				const string __id = "setIsLastInGroup.(Z)V";
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (value);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			}
		}

		/// <summary>
		/// Cache for the getItemSpacing callback delegate.
		/// </summary>
		static Delegate cb_getItemSpacing;
#pragma warning disable 0169
		static Delegate GetGetItemSpacingHandler ()
		{
			if (cb_getItemSpacing == null)
				cb_getItemSpacing = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetItemSpacing);
			return cb_getItemSpacing;
		}

		static int n_GetItemSpacing (IntPtr jnienv, IntPtr native__this)
		{
			global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer __this = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.ItemSpacing;
		}
#pragma warning restore 0169

		static Delegate cb_setItemSpacing_I;
#pragma warning disable 0169
		static Delegate GetSetItemSpacing_IHandler ()
		{
			if (cb_setItemSpacing_I == null)
				cb_setItemSpacing_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_V) n_SetItemSpacing_I);
			return cb_setItemSpacing_I;
		}

		static void n_SetItemSpacing_I (IntPtr jnienv, IntPtr native__this, int itemSpacing)
		{
			global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer __this = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.ItemSpacing = itemSpacing;
		}
#pragma warning restore 0169

		/// <summary>
		/// Forwards to getItemSpacing/setItemSpacing. No range check happens on this side, so zero
		/// or negative values reach Java unchanged.
		/// </summary>
		public virtual unsafe int ItemSpacing {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/method[@name='getItemSpacing' and count(parameter)=0]"
			[Register ("getItemSpacing", "()I", "GetGetItemSpacingHandler")]
			get {
				const string __id = "getItemSpacing.()I";
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/method[@name='setItemSpacing' and count(parameter)=1 and parameter[1][@type='int']]"
			[Register ("setItemSpacing", "(I)V", "GetSetItemSpacing_IHandler")]
			set {
				const string __id = "setItemSpacing.(I)V";
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (value);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			}
		}

		/// <summary>
		/// Cache for the getLastElement callback delegate, which returns an object reference like
		/// getFirstElement.
		/// </summary>
		static Delegate cb_getLastElement;
#pragma warning disable 0169
		static Delegate GetGetLastElementHandler ()
		{
			if (cb_getLastElement == null)
				cb_getLastElement = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetLastElement);
			return cb_getLastElement;
		}

		/// <summary>
		/// Returns a new local reference for the element, or a zero handle for null, as Java's
		/// return value.
		/// </summary>
		static IntPtr n_GetLastElement (IntPtr jnienv, IntPtr native__this)
		{
			global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer __this = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.LastElement);
		}
#pragma warning restore 0169

		/// <summary>
		/// Same wrapping and null behaviour as FirstElement; GetElement gives access by span index
		/// instead.
		/// </summary>
		public virtual unsafe global::DevExpress.Android.CollectionView.Layouts.LayoutElement LastElement {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/method[@name='getLastElement' and count(parameter)=0]"
			[Register ("getLastElement", "()Lcom/devexpress/dxlistview/layouts/LayoutElement;", "GetGetLastElementHandler")]
			get {
				const string __id = "getLastElement.()Lcom/devexpress/dxlistview/layouts/LayoutElement;";
				return global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutElement> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef)!;
			}
		}

		static Delegate cb_getPosition;
#pragma warning disable 0169
		static Delegate GetGetPositionHandler ()
		{
			if (cb_getPosition == null)
				cb_getPosition = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetPosition);
			return cb_getPosition;
		}

		static int n_GetPosition (IntPtr jnienv, IntPtr native__this)
		{
			global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer __this = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.Position;
		}
#pragma warning restore 0169

		/// <summary>
		/// Compare with the constructor's position argument; read back from Java each time.
		/// </summary>
		public virtual unsafe int Position {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/method[@name='getPosition' and count(parameter)=0]"
			[Register ("getPosition", "()I", "GetGetPositionHandler")]
			get {
				const string __id = "getPosition.()I";
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			}
		}

		static Delegate cb_getSize;
#pragma warning disable 0169
		static Delegate GetGetSizeHandler ()
		{
			if (cb_getSize == null)
				cb_getSize = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetSize);
			return cb_getSize;
		}

		static int n_GetSize (IntPtr jnienv, IntPtr native__this)
		{
			global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer __this = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.Size;
		}
#pragma warning restore 0169

		/// <summary>
		/// Size has no setter binding, unlike DesiredSize, so managed code can only read it.
		/// </summary>
		public virtual unsafe int Size {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/method[@name='getSize' and count(parameter)=0]"
			[Register ("getSize", "()I", "GetGetSizeHandler")]
			get {
				const string __id = "getSize.()I";
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			}
		}

		static Delegate cb_getStart;
#pragma warning disable 0169
		static Delegate GetGetStartHandler ()
		{
			if (cb_getStart == null)
				cb_getStart = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetStart);
			return cb_getStart;
		}

		static int n_GetStart (IntPtr jnienv, IntPtr native__this)
		{
			global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer __this = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.Start;
		}
#pragma warning restore 0169

		static Delegate cb_setStart_I;
#pragma warning disable 0169
		static Delegate GetSetStart_IHandler ()
		{
			if (cb_setStart_I == null)
				cb_setStart_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_V) n_SetStart_I);
			return cb_setStart_I;
		}

		static void n_SetStart_I (IntPtr jnienv, IntPtr native__this, int start)
		{
			global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer __this = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.Start = start;
		}
#pragma warning restore 0169

		/// <summary>
		/// Start is settable, while End and Size are read-only through this wrapper.
		/// </summary>
		public virtual unsafe int Start {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/method[@name='getStart' and count(parameter)=0]"
			[Register ("getStart", "()I", "GetGetStartHandler")]
			get {
				const string __id = "getStart.()I";
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/method[@name='setStart' and count(parameter)=1 and parameter[1][@type='int']]"
			[Register ("setStart", "(I)V", "GetSetStart_IHandler")]
			set {
				// The new start value goes to Java setStart as a single int slot.
				const string __id = "setStart.(I)V";
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (value);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			}
		}

		static Delegate cb_getStartIndex;
#pragma warning disable 0169
		static Delegate GetGetStartIndexHandler ()
		{
			if (cb_getStartIndex == null)
				cb_getStartIndex = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetStartIndex);
			return cb_getStartIndex;
		}

		static int n_GetStartIndex (IntPtr jnienv, IntPtr native__this)
		{
			global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer __this = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.StartIndex;
		}
#pragma warning restore 0169

		public virtual unsafe int StartIndex {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/method[@name='getStartIndex' and count(parameter)=0]"
			[Register ("getStartIndex", "()I", "GetGetStartIndexHandler")]
			get {
				const string __id = "getStartIndex.()I";
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			}
		}

		static Delegate cb_getViewType;
#pragma warning disable 0169
		static Delegate GetGetViewTypeHandler ()
		{
			if (cb_getViewType == null)
				cb_getViewType = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetViewType);
			return cb_getViewType;
		}

		static int n_GetViewType (IntPtr jnienv, IntPtr native__this)
		{
			global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer __this = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.ViewType;
		}
#pragma warning restore 0169

		public virtual unsafe int ViewType {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/method[@name='getViewType' and count(parameter)=0]"
			[Register ("getViewType", "()I", "GetGetViewTypeHandler")]
			get {
				const string __id = "getViewType.()I";
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			}
		}

		/// <summary>
		/// The long name spells out the Java parameter types, so the delegate cache for each
		/// overload stays distinct.
		/// </summary>
		static Delegate cb_addElement_ILcom_devexpress_dxlistview_layouts_LayoutElement_;
#pragma warning disable 0169
		static Delegate GetAddElement_ILcom_devexpress_dxlistview_layouts_LayoutElement_Handler ()
		{
			if (cb_addElement_ILcom_devexpress_dxlistview_layouts_LayoutElement_ == null)
				cb_addElement_ILcom_devexpress_dxlistview_layouts_LayoutElement_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPIL_V) n_AddElement_ILcom_devexpress_dxlistview_layouts_LayoutElement_);
			return cb_addElement_ILcom_devexpress_dxlistview_layouts_LayoutElement_;
		}

		/// <summary>
		/// native_element may be a zero handle, so element is nullable and is passed on to the
		/// override as null.
		/// </summary>
		static void n_AddElement_ILcom_devexpress_dxlistview_layouts_LayoutElement_ (IntPtr jnienv, IntPtr native__this, int spanIndex, IntPtr native_element)
		{
			global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer __this = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::DevExpress.Android.CollectionView.Layouts.LayoutElement? element = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutElement> (native_element, JniHandleOwnership.DoNotTransfer);
			__this.AddElement (spanIndex, element);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/method[@name='addElement' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='com.devexpress.dxlistview.layouts.LayoutElement']]"
		[Register ("addElement", "(ILcom/devexpress/dxlistview/layouts/LayoutElement;)V", "GetAddElement_ILcom_devexpress_dxlistview_layouts_LayoutElement_Handler")]
		public virtual unsafe void AddElement (int spanIndex, global::DevExpress.Android.CollectionView.Layouts.LayoutElement? element)
		{
			// Forwards spanIndex and the element to Java addElement; a null element becomes a zero
			// handle, which Java receives as null.
			const string __id = "addElement.(ILcom/devexpress/dxlistview/layouts/LayoutElement;)V";
			// The try/finally makes KeepAlive run even if the Java call throws.
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (spanIndex);
				__args [1] = new JniArgumentValue ((element == null) ? IntPtr.Zero : ((global::Java.Lang.Object) element).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				// Keeps the element wrapper reachable until the Java call returns; otherwise the
				// GC could collect it and release the handle already placed in the arguments.
				global::System.GC.KeepAlive (element);
			}
		}

		/// <summary>
		/// Cache for the getElement callback delegate, which takes an int and returns an object
		/// reference.
		/// </summary>
		static Delegate cb_getElement_I;
#pragma warning disable 0169
		static Delegate GetGetElement_IHandler ()
		{
			if (cb_getElement_I == null)
				cb_getElement_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_L) n_GetElement_I);
			return cb_getElement_I;
		}

		/// <summary>
		/// spanIndex reaches the override unchanged, and the returned element goes back to Java as
		/// a new local reference.
		/// </summary>
		static IntPtr n_GetElement_I (IntPtr jnienv, IntPtr native__this, int spanIndex)
		{
			global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer __this = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.GetElement (spanIndex));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/method[@name='getElement' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("getElement", "(I)Lcom/devexpress/dxlistview/layouts/LayoutElement;", "GetGetElement_IHandler")]
		public virtual unsafe global::DevExpress.Android.CollectionView.Layouts.LayoutElement GetElement (int spanIndex)
		{
			// Returns a wrapper for whatever Java reports at spanIndex. Any Java exception raised
			// for an unusual index surfaces in C# as a Java.Lang.Throwable.
			const string __id = "getElement.(I)Lcom/devexpress/dxlistview/layouts/LayoutElement;";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (spanIndex);
			return global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutElement> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args).Handle, JniHandleOwnership.TransferLocalRef)!;
		}

		static Delegate cb_move_II;
#pragma warning disable 0169
		static Delegate GetMove_IIHandler ()
		{
			if (cb_move_II == null)
				cb_move_II = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPII_V) n_Move_II);
			return cb_move_II;
		}

		/// <summary>
		/// Routes Java move(dx, dy) to the virtual Move so that an override receives both offsets.
		/// </summary>
		static void n_Move_II (IntPtr jnienv, IntPtr native__this, int dx, int dy)
		{
			global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer __this = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.Move (dx, dy);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/method[@name='move' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='int']]"
		[Register ("move", "(II)V", "GetMove_IIHandler")]
		public virtual unsafe void Move (int dx, int dy)
		{
			// dx goes in slot 0 and dy in slot 1 to match "(II)V". Both are plain ints, with no
			// scaling or checks on this side.
			const string __id = "move.(II)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [2];
			__args [0] = new JniArgumentValue (dx);
			__args [1] = new JniArgumentValue (dy);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

		/// <summary>
		/// Only a setter method is bound for the z-index, so the value cannot be read back through
		/// this wrapper.
		/// </summary>
		static Delegate cb_setZIndex_I;
#pragma warning disable 0169
		static Delegate GetSetZIndex_IHandler ()
		{
			if (cb_setZIndex_I == null)
				cb_setZIndex_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_V) n_SetZIndex_I);
			return cb_setZIndex_I;
		}

		static void n_SetZIndex_I (IntPtr jnienv, IntPtr native__this, int index)
		{
			global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer __this = global::Java.Lang.Object.GetObject<global::DevExpress.Android.CollectionView.Layouts.LayoutSpanContainer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.SetZIndex (index);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.devexpress.dxlistview.layouts']/class[@name='LayoutSpanContainer']/method[@name='setZIndex' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("setZIndex", "(I)V", "GetSetZIndex_IHandler")]
		public virtual unsafe void SetZIndex (int index)
		{
			// Passes index unchanged to Java setZIndex.
			const string __id = "setZIndex.(I)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (index);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

		/// <summary>
		/// The single static table for this class, keyed by the Java class name and the managed
		/// type. It resolves the Java class once and caches the method IDs found by the __id
		/// strings; every member above depends on it, so this name must match the class's Register
		/// attribute.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/devexpress/dxlistview/layouts/LayoutSpanContainer", typeof (LayoutSpanContainer));
	}
}
