/*
 * Wraps the Java class PdfiumCore and its Kotlin companion so C# code can open PDF documents and
 * query, map, render and read text from their pages. Every method follows one path: pack the
 * arguments into a stack buffer of JNI values, call the Java method by its name and JNI signature
 * through the shared _members table, and wrap any returned reference as a managed object.
 * Reference arguments are kept reachable with GC.KeepAlive until the call returns. Most page
 * methods take the PdfDocument together with a page index and are marked Obsolete, while the
 * NewDocument overloads are not.
 */
using System;
using IO.Ixnotor.Pdfiumandroid.Util;
using Java.Lang;
using System.Collections.Generic;

using static IO.Ixnotor.Pdfiumandroid.PdfDocument;
using Android.Runtime;
using Android.Graphics;
using Android.Content;
using Android.OS;
using Android.Views;
using Java.Interop;
using Java.Lang.Annotation;
using Kotlin.Jvm.Internal;

namespace IO.Ixnotor.Pdfiumandroid
{
	/// <summary>
	/// Managed peer of the Java PdfiumCore class: each instance holds a JNI handle to one Java
	/// object, and every call is sent to that object nonvirtually. DoNotGenerateAcw means no Java
	/// callable wrapper is produced for this type, so the Java class must already exist at run
	/// time.
	/// </summary>
	[global::Android.Runtime.Register ("io/ixnotor/pdfiumandroid/PdfiumCore", DoNotGenerateAcw=true)]
	public sealed class PdfiumCore : global::Java.Lang.Object
	{
		/// <summary>
		/// Peer for the Kotlin companion object of PdfiumCore; it keeps its own member table,
		/// separate from the outer class.
		/// </summary>
		[Android.Runtime.Register ("io/ixnotor/pdfiumandroid/PdfiumCore$Companion", DoNotGenerateAcw=true)]
		public sealed class Companion : global::Java.Lang.Object {
			/// <summary>
			/// Caches the JNI class lookup and the method IDs for the companion, keyed by the Java
			/// class name; the JNI signature strings used below must match that class exactly or
			/// the lookup fails at run time.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("io/ixnotor/pdfiumandroid/PdfiumCore$Companion", typeof (Companion));

			/// <summary>
			/// Raw jclass handle of the companion, read from the cached member table.
			/// </summary>
			internal static new IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			/// <summary>
			/// Hands the base Java.Lang.Object this type's member table, so base-class calls
			/// resolve against the companion's Java class and not a parent's.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// The base class compares a call's target class against this threshold to decide how
			/// to dispatch; returning the companion's own class keeps dispatch on it.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override System.IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Managed type paired with ThresholdClass for the same dispatch decision.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Used by the runtime to wrap an existing Java companion reference; transfer says
			/// whether this peer takes ownership of that reference.
			/// </summary>
			internal Companion (IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) 
			{
			}

			/// <summary>
			/// Builds a new Java companion object through the Kotlin synthetic constructor that
			/// takes a DefaultConstructorMarker, which may be null.
			/// </summary>
			[global::Android.Runtime.Register (".ctor", "(Lkotlin/jvm/internal/DefaultConstructorMarker;)V", "")]
			public unsafe Companion (global::Kotlin.Jvm.Internal.DefaultConstructorMarker? _constructor_marker) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// When a handle is already bound, as when the runtime builds this peer for an
				// existing Java object, returning here avoids creating a second Java object.
				if (Handle != IntPtr.Zero)
					return;

				try {
					// One slot, matching the single parameter in the JNI signature
					// "(Lkotlin/jvm/internal/DefaultConstructorMarker;)V".
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					// A null marker goes over as a null Java reference (IntPtr.Zero) and not as an
					// error.
					__args [0] = new JniArgumentValue ((_constructor_marker == null) ? IntPtr.Zero : ((global::Java.Lang.Object) _constructor_marker).Handle);
					// Start and Finish together create the Java object and run its constructor;
					// the handle is bound between them so the peer is registered before
					// construction completes.
					var __r = _members.InstanceMethods.StartCreateInstance ("(Lkotlin/jvm/internal/DefaultConstructorMarker;)V", this.GetType (), __args);
					// TransferLocalRef lets this peer take over the JNI local reference and
					// release it, so no local reference is left behind.
					SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
					_members.InstanceMethods.FinishCreateInstance ("(Lkotlin/jvm/internal/DefaultConstructorMarker;)V", this, __args);
				} finally {
					// Keeps the managed marker alive until the Java constructor has run, so its
					// handle stays valid during the call.
					global::System.GC.KeepAlive (_constructor_marker);
				}
			}

			/// <summary>
			/// Returns whatever object the Java companion's getLock method gives back, wrapped as a
			/// Java.Lang.Object; null when Java returns null.
			/// </summary>
			public unsafe global::Java.Lang.Object? Lock {
				[global::Android.Runtime.Register ("getLock", "()Ljava/lang/Object;", "")]
				get {
					// The member ID is "name.signature"; null arguments suit the empty "()"
					// parameter list, and the local reference is handed to the wrapper.
					return global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (_members.InstanceMethods.InvokeNonvirtualObjectMethod ("getLock.()Ljava/lang/Object;", this, null).Handle, 
								JniHandleOwnership.TransferLocalRef);
				}
			}

		} // Companion

		/// <summary>
		/// Member table for PdfiumCore itself; every method below finds its Java method through it
		/// by the "name.signature" string in its __id.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("io/ixnotor/pdfiumandroid/PdfiumCore", typeof (PdfiumCore));

		/// <summary>
		/// Raw jclass handle of io/ixnotor/pdfiumandroid/PdfiumCore.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Points base-class calls at PdfiumCore's member table.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Sets the dispatch threshold to PdfiumCore's own Java class.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override System.IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Managed side of the threshold pair, used with ThresholdClass.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Runtime entry point for wrapping an existing Java PdfiumCore reference without creating
		/// a new object.
		/// </summary>
		internal PdfiumCore (IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Creates a Java PdfiumCore through its no-argument constructor; no argument buffer is
		/// needed, so null is passed.
		/// </summary>
		[Register (".ctor", "()V", "")]
		public unsafe PdfiumCore () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Skips creation when a handle is already present, so the Java object is never built
			// twice.
			if (Handle != IntPtr.Zero)
				return;

			// Creates the Java object and binds its handle before the constructor finishes, as in
			// the companion's constructor.
			var __r = _members.InstanceMethods.StartCreateInstance ("()V", this.GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		/// <summary>
		/// Creates a Java PdfiumCore from an Android Context and a logger; either may be null and
		/// is then sent as a null reference.
		/// </summary>
		[Register (".ctor", "(Landroid/content/Context;Lio/ixnotor/pdfiumandroid/LoggerInterface;)V", "")]
		public unsafe PdfiumCore (global::Android.Content.Context? context, ILoggerInterface? logger) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			try {
				// Two slots, in the order of the signature: Context first, then LoggerInterface.
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (context == null ? IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
				// The logger goes through its Java.Lang.Object handle, so the ILoggerInterface
				// implementation must be a Java-backed peer for this cast to succeed.
				__args [1] = new JniArgumentValue ((logger == null) ? IntPtr.Zero : ((global::Java.Lang.Object) logger).Handle);
				var __r = _members.InstanceMethods.StartCreateInstance ("(Landroid/content/Context;Lio/ixnotor/pdfiumandroid/LoggerInterface;)V", this.GetType (), __args);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Landroid/content/Context;Lio/ixnotor/pdfiumandroid/LoggerInterface;)V", this, __args);
			} finally {
				// Both managed arguments stay alive until construction returns, so their JNI
				// handles cannot be collected mid-call.
				global::System.GC.KeepAlive (context);
				global::System.GC.KeepAlive (logger);
			}
		}

		/// <summary>
		/// Forwards to Java closeDocument with the given document; Obsolete, so callers get a
		/// compiler warning.
		/// </summary>
		[global::Android.Runtime.Register ("closeDocument", "(Lio/ixnotor/pdfiumandroid/PdfDocument;)V", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe void CloseDocument (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument)
		{
			// Member lookup key: the Java name, a dot, then the exact JNI signature; changing
			// either part breaks the lookup.
			const string __id = "closeDocument.(Lio/ixnotor/pdfiumandroid/PdfDocument;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null document is passed as a null reference; how Java handles that is up to
				// the Java method.
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				// Nonvirtual invocation calls PdfiumCore's own implementation of the method
				// directly; the class is sealed, so no override could be skipped.
				_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, __args);
			} finally {
				// Held until after the call so the document peer and its handle outlive the native
				// invocation.
				global::System.GC.KeepAlive (pdfDocument);
			}
		}

		/// <summary>
		/// Forwards the document and page index to Java closePage; the index is passed as a plain
		/// int.
		/// </summary>
		[global::Android.Runtime.Register ("closePage", "(Lio/ixnotor/pdfiumandroid/PdfDocument;I)V", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe void ClosePage (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument, int pageIndex)
		{
			const string __id = "closePage.(Lio/ixnotor/pdfiumandroid/PdfDocument;I)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				__args [1] = new JniArgumentValue (pageIndex);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, __args);
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
			}
		}

		/// <summary>
		/// Forwards the document and page index to Java closeTextPage, with the same argument
		/// layout as ClosePage.
		/// </summary>
		[global::Android.Runtime.Register ("closeTextPage", "(Lio/ixnotor/pdfiumandroid/PdfDocument;I)V", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe void CloseTextPage (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument, int pageIndex)
		{
			const string __id = "closeTextPage.(Lio/ixnotor/pdfiumandroid/PdfDocument;I)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				__args [1] = new JniArgumentValue (pageIndex);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, __args);
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
			}
		}

		/// <summary>
		/// Asks Java for the document's metadata and wraps the result as PdfDocument.Meta.
		/// </summary>
		[global::Android.Runtime.Register ("getDocumentMeta", "(Lio/ixnotor/pdfiumandroid/PdfDocument;)Lio/ixnotor/pdfiumandroid/PdfDocument$Meta;", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe global::IO.Ixnotor.Pdfiumandroid.PdfDocument.Meta? GetDocumentMeta (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument)
		{
			const string __id = "getDocumentMeta.(Lio/ixnotor/pdfiumandroid/PdfDocument;)Lio/ixnotor/pdfiumandroid/PdfDocument$Meta;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				// GetObject turns the returned local reference into a managed Meta, reusing an
				// existing peer where one is registered; a null reference gives null.
				return global::Java.Lang.Object.GetObject<global::IO.Ixnotor.Pdfiumandroid.PdfDocument.Meta> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
			}
		}

		/// <summary>
		/// Sends only the document to Java getPageCount, using a one-slot buffer.
		/// </summary>
		[global::Android.Runtime.Register ("getPageCount", "(Lio/ixnotor/pdfiumandroid/PdfDocument;)V", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe void GetPageCount (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument)
		{
			const string __id = "getPageCount.(Lio/ixnotor/pdfiumandroid/PdfDocument;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, __args);
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
			}
		}

		/// <summary>
		/// Returns the int from Java getPageHeight for the page at index; a primitive result needs
		/// no reference handling.
		/// </summary>
		[global::Android.Runtime.Register ("getPageHeight", "(Lio/ixnotor/pdfiumandroid/PdfDocument;I)I", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe int GetPageHeight (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument, int index)
		{
			const string __id = "getPageHeight.(Lio/ixnotor/pdfiumandroid/PdfDocument;I)I";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				__args [1] = new JniArgumentValue (index);
				// Int32 invocation matches the "I" return in the signature; a different invoke
				// method here would not match the Java method.
				var __rm = _members.InstanceMethods.InvokeNonvirtualInt32Method (__id, this, __args);
				return __rm;
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
			}
		}

		/// <summary>
		/// Returns the int from Java getPageHeightPoint for the given page, with the same arguments
		/// as GetPageHeight.
		/// </summary>
		[global::Android.Runtime.Register ("getPageHeightPoint", "(Lio/ixnotor/pdfiumandroid/PdfDocument;I)I", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe int GetPageHeightPoint (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument, int pageIndex)
		{
			const string __id = "getPageHeightPoint.(Lio/ixnotor/pdfiumandroid/PdfDocument;I)I";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				__args [1] = new JniArgumentValue (pageIndex);
				var __rm = _members.InstanceMethods.InvokeNonvirtualInt32Method (__id, this, __args);
				return __rm;
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
			}
		}

		/// <summary>
		/// Gets the page's links as a java.util.List and exposes them as an IList of
		/// PdfDocument.Link.
		/// </summary>
		[global::Android.Runtime.Register ("getPageLinks", "(Lio/ixnotor/pdfiumandroid/PdfDocument;I)Ljava/util/List;", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe global::System.Collections.Generic.IList<global::IO.Ixnotor.Pdfiumandroid.PdfDocument.Link>? GetPageLinks (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument, int pageIndex)
		{
			const string __id = "getPageLinks.(Lio/ixnotor/pdfiumandroid/PdfDocument;I)Ljava/util/List;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				__args [1] = new JniArgumentValue (pageIndex);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				// JavaList wraps the returned list handle, taking over its local reference through
				// TransferLocalRef.
				return global::Android.Runtime.JavaList<global::IO.Ixnotor.Pdfiumandroid.PdfDocument.Link>.FromJniHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
			}
		}

		/// <summary>
		/// Returns the page media box as an Android RectF built on the Java side.
		/// </summary>
		[global::Android.Runtime.Register ("getPageMediaBox", "(Lio/ixnotor/pdfiumandroid/PdfDocument;I)Landroid/graphics/RectF;", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe global::Android.Graphics.RectF? GetPageMediaBox (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument, int pageIndex)
		{
			const string __id = "getPageMediaBox.(Lio/ixnotor/pdfiumandroid/PdfDocument;I)Landroid/graphics/RectF;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				__args [1] = new JniArgumentValue (pageIndex);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Android.Graphics.RectF> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
			}
		}

		/// <summary>
		/// Returns a Size object from Java getPageSize for the page at index.
		/// </summary>
		[global::Android.Runtime.Register ("getPageSize", "(Lio/ixnotor/pdfiumandroid/PdfDocument;I)Lio/ixnotor/pdfiumandroid/util/Size;", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe global::IO.Ixnotor.Pdfiumandroid.Util.Size? GetPageSize (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument, int index)
		{
			const string __id = "getPageSize.(Lio/ixnotor/pdfiumandroid/PdfDocument;I)Lio/ixnotor/pdfiumandroid/util/Size;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				__args [1] = new JniArgumentValue (index);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::IO.Ixnotor.Pdfiumandroid.Util.Size> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
			}
		}

		/// <summary>
		/// Returns the int from Java getPageWidth for the page at index; the argument layout
		/// matches GetPageHeight.
		/// </summary>
		[global::Android.Runtime.Register ("getPageWidth", "(Lio/ixnotor/pdfiumandroid/PdfDocument;I)I", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe int GetPageWidth (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument, int index)
		{
			const string __id = "getPageWidth.(Lio/ixnotor/pdfiumandroid/PdfDocument;I)I";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				__args [1] = new JniArgumentValue (index);
				var __rm = _members.InstanceMethods.InvokeNonvirtualInt32Method (__id, this, __args);
				return __rm;
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
			}
		}

		/// <summary>
		/// Returns the int from Java getPageWidthPoint for the given page.
		/// </summary>
		[global::Android.Runtime.Register ("getPageWidthPoint", "(Lio/ixnotor/pdfiumandroid/PdfDocument;I)I", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe int GetPageWidthPoint (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument, int pageIndex)
		{
			const string __id = "getPageWidthPoint.(Lio/ixnotor/pdfiumandroid/PdfDocument;I)I";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				__args [1] = new JniArgumentValue (pageIndex);
				var __rm = _members.InstanceMethods.InvokeNonvirtualInt32Method (__id, this, __args);
				return __rm;
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
			}
		}

		/// <summary>
		/// Returns the document's bookmarks as an IList of PdfDocument.Bookmark wrapping the Java
		/// list; only the document is passed.
		/// </summary>
		[global::Android.Runtime.Register ("getTableOfContents", "(Lio/ixnotor/pdfiumandroid/PdfDocument;)Ljava/util/List;", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe global::System.Collections.Generic.IList<global::IO.Ixnotor.Pdfiumandroid.PdfDocument.Bookmark>? GetTableOfContents (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument)
		{
			const string __id = "getTableOfContents.(Lio/ixnotor/pdfiumandroid/PdfDocument;)Ljava/util/List;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Android.Runtime.JavaList<global::IO.Ixnotor.Pdfiumandroid.PdfDocument.Bookmark>.FromJniHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
			}
		}

		/// <summary>
		/// Maps a page point into device coordinates inside a window given by start and size, with
		/// a rotate value, and returns an Android Point.
		/// </summary>
		[global::Android.Runtime.Register ("mapPageCoordsToDevice", "(Lio/ixnotor/pdfiumandroid/PdfDocument;IIIIIIDD)Landroid/graphics/Point;", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe global::Android.Graphics.Point? MapPageCoordsToDevice (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument, int pageIndex, int startX, int startY, int sizeX, int sizeY, int rotate, double pageX, double pageY)
		{
			const string __id = "mapPageCoordsToDevice.(Lio/ixnotor/pdfiumandroid/PdfDocument;IIIIIIDD)Landroid/graphics/Point;";
			try {
				// Nine slots follow the signature "(L…;IIIIIIDD)": 1 document + 6 ints (pageIndex,
				// startX, startY, sizeX, sizeY, rotate) + 2 doubles = 9.
				JniArgumentValue* __args = stackalloc JniArgumentValue [9];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				__args [1] = new JniArgumentValue (pageIndex);
				__args [2] = new JniArgumentValue (startX);
				__args [3] = new JniArgumentValue (startY);
				__args [4] = new JniArgumentValue (sizeX);
				__args [5] = new JniArgumentValue (sizeY);
				__args [6] = new JniArgumentValue (rotate);
				// pageX and pageY fill slots 7 and 8 as doubles, matching the "DD" at the end of
				// the signature; reordering slots would pass wrong values without any error.
				__args [7] = new JniArgumentValue (pageX);
				__args [8] = new JniArgumentValue (pageY);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Android.Graphics.Point> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
			}
		}

		/// <summary>
		/// Maps a RectF in page space to an integer Rect in device space using the same window and
		/// rotate arguments as MapPageCoordsToDevice.
		/// </summary>
		[global::Android.Runtime.Register ("mapRectToDevice", "(Lio/ixnotor/pdfiumandroid/PdfDocument;IIIIIILandroid/graphics/RectF;)Landroid/graphics/Rect;", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe global::Android.Graphics.Rect? MapRectToDevice (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument, int pageIndex, int startX, int startY, int sizeX, int sizeY, int rotate, global::Android.Graphics.RectF? coords)
		{
			const string __id = "mapRectToDevice.(Lio/ixnotor/pdfiumandroid/PdfDocument;IIIIIILandroid/graphics/RectF;)Landroid/graphics/Rect;";
			try {
				// Eight slots: 1 document + 6 ints + 1 RectF, matching "IIIIII" followed by
				// "Landroid/graphics/RectF;".
				JniArgumentValue* __args = stackalloc JniArgumentValue [8];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				__args [1] = new JniArgumentValue (pageIndex);
				__args [2] = new JniArgumentValue (startX);
				__args [3] = new JniArgumentValue (startY);
				__args [4] = new JniArgumentValue (sizeX);
				__args [5] = new JniArgumentValue (sizeY);
				__args [6] = new JniArgumentValue (rotate);
				// A null coords rectangle is sent as a null reference.
				__args [7] = new JniArgumentValue ((coords == null) ? IntPtr.Zero : ((global::Java.Lang.Object) coords).Handle);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Android.Graphics.Rect> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Both the document and the source rectangle are kept alive until Java has read
				// them.
				global::System.GC.KeepAlive (pdfDocument);
				global::System.GC.KeepAlive (coords);
			}
		}

		/// <summary>
		/// Reverse of MapRectToDevice: maps an integer device Rect back to a page-space RectF; the
		/// argument layout is the same, with Rect in the last slot.
		/// </summary>
		[global::Android.Runtime.Register ("mapRectToPage", "(Lio/ixnotor/pdfiumandroid/PdfDocument;IIIIIILandroid/graphics/Rect;)Landroid/graphics/RectF;", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe global::Android.Graphics.RectF? MapRectToPage (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument, int pageIndex, int startX, int startY, int sizeX, int sizeY, int rotate, global::Android.Graphics.Rect? coords)
		{
			const string __id = "mapRectToPage.(Lio/ixnotor/pdfiumandroid/PdfDocument;IIIIIILandroid/graphics/Rect;)Landroid/graphics/RectF;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [8];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				__args [1] = new JniArgumentValue (pageIndex);
				__args [2] = new JniArgumentValue (startX);
				__args [3] = new JniArgumentValue (startY);
				__args [4] = new JniArgumentValue (sizeX);
				__args [5] = new JniArgumentValue (sizeY);
				__args [6] = new JniArgumentValue (rotate);
				__args [7] = new JniArgumentValue ((coords == null) ? IntPtr.Zero : ((global::Java.Lang.Object) coords).Handle);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Android.Graphics.RectF> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
				global::System.GC.KeepAlive (coords);
			}
		}

		/// <summary>
		/// Opens a document from a ParcelFileDescriptor and returns the wrapped PdfDocument; this
		/// entry point is not marked Obsolete.
		/// </summary>
		[global::Android.Runtime.Register ("newDocument", "(Landroid/os/ParcelFileDescriptor;)Lio/ixnotor/pdfiumandroid/PdfDocument;", "")]
		public unsafe global::IO.Ixnotor.Pdfiumandroid.PdfDocument? NewDocument (global::Android.OS.ParcelFileDescriptor? fd)
		{
			const string __id = "newDocument.(Landroid/os/ParcelFileDescriptor;)Lio/ixnotor/pdfiumandroid/PdfDocument;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((fd == null) ? IntPtr.Zero : ((global::Java.Lang.Object) fd).Handle);
				// The returned document is wrapped with GetObject; a null Java result becomes null
				// here.
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::IO.Ixnotor.Pdfiumandroid.PdfDocument> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				global::System.GC.KeepAlive (fd);
			}
		}

		/// <summary>
		/// Opens a document from a ParcelFileDescriptor with a password, passed as a Java string.
		/// </summary>
		[global::Android.Runtime.Register ("newDocument", "(Landroid/os/ParcelFileDescriptor;Ljava/lang/String;)Lio/ixnotor/pdfiumandroid/PdfDocument;", "")]
		public unsafe global::IO.Ixnotor.Pdfiumandroid.PdfDocument? NewDocument (global::Android.OS.ParcelFileDescriptor? parcelFileDescriptor, string? password)
		{
			// The password becomes a new Java string local reference before the try block, so the
			// finally can always release it.
			IntPtr native_password = JNIEnv.NewString (password);
			const string __id = "newDocument.(Landroid/os/ParcelFileDescriptor;Ljava/lang/String;)Lio/ixnotor/pdfiumandroid/PdfDocument;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((parcelFileDescriptor == null) ? IntPtr.Zero : ((global::Java.Lang.Object) parcelFileDescriptor).Handle);
				__args [1] = new JniArgumentValue (native_password);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::IO.Ixnotor.Pdfiumandroid.PdfDocument> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Releases the password string reference after the call; the descriptor peer is
				// kept alive until then.
				JNIEnv.DeleteLocalRef (native_password);
				global::System.GC.KeepAlive (parcelFileDescriptor);
			}
		}

		/// <summary>
		/// Opens a document from bytes in memory, first copying them into a new Java byte array.
		/// </summary>
		[global::Android.Runtime.Register ("newDocument", "([B)Lio/ixnotor/pdfiumandroid/PdfDocument;", "")]
		public unsafe global::IO.Ixnotor.Pdfiumandroid.PdfDocument? NewDocument (byte[]? data)
		{
			// NewArray makes a Java byte[] holding a copy of data; this local reference belongs to
			// this method and is freed in the finally.
			IntPtr native_data = JNIEnv.NewArray (data);
			const string __id = "newDocument.([B)Lio/ixnotor/pdfiumandroid/PdfDocument;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_data);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::IO.Ixnotor.Pdfiumandroid.PdfDocument> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// The Java array exists only when data is non-null, so copy-back and release are
				// guarded by the same check.
				if (data != null) {
					// Copies the Java array's contents back into data, so any change made on the
					// Java side during the call shows up in the caller's array.
					JNIEnv.CopyArray (native_data, data);
					JNIEnv.DeleteLocalRef (native_data);
				}
				global::System.GC.KeepAlive (data);
			}
		}

		/// <summary>
		/// Opens a document from bytes and a password; both are turned into Java local references
		/// that this method releases.
		/// </summary>
		[global::Android.Runtime.Register ("newDocument", "([BLjava/lang/String;)Lio/ixnotor/pdfiumandroid/PdfDocument;", "")]
		public unsafe global::IO.Ixnotor.Pdfiumandroid.PdfDocument? NewDocument (byte[]? data, string? password)
		{
			// The data array and the password string are both created before the try, so each has
			// a matching release in the finally.
			IntPtr native_data = JNIEnv.NewArray (data);
			IntPtr native_password = JNIEnv.NewString (password);
			const string __id = "newDocument.([BLjava/lang/String;)Lio/ixnotor/pdfiumandroid/PdfDocument;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (native_data);
				__args [1] = new JniArgumentValue (native_password);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::IO.Ixnotor.Pdfiumandroid.PdfDocument> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				if (data != null) {
					JNIEnv.CopyArray (native_data, data);
					JNIEnv.DeleteLocalRef (native_data);
				}
				// The password reference is released unconditionally, whereas the array's release
				// depends on data being non-null.
				JNIEnv.DeleteLocalRef (native_password);
				global::System.GC.KeepAlive (data);
			}
		}

		/// <summary>
		/// Returns the long produced by Java openPage for one page index; the value is handed back
		/// unchanged.
		/// </summary>
		[global::Android.Runtime.Register ("openPage", "(Lio/ixnotor/pdfiumandroid/PdfDocument;I)J", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe long OpenPage (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument, int pageIndex)
		{
			const string __id = "openPage.(Lio/ixnotor/pdfiumandroid/PdfDocument;I)J";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				__args [1] = new JniArgumentValue (pageIndex);
				// Int64 invocation matches the "J" (long) return in the signature.
				var __rm = _members.InstanceMethods.InvokeNonvirtualInt64Method (__id, this, __args);
				return __rm;
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
			}
		}

		/// <summary>
		/// Calls Java openPage for the range fromIndex to toIndex and returns its Long[] result as
		/// a managed array.
		/// </summary>
		[global::Android.Runtime.Register ("openPage", "(Lio/ixnotor/pdfiumandroid/PdfDocument;II)[Ljava/lang/Long;", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe global::Java.Lang.Long? [] OpenPage (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument, int fromIndex, int toIndex)
		{
			const string __id = "openPage.(Lio/ixnotor/pdfiumandroid/PdfDocument;II)[Ljava/lang/Long;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				__args [1] = new JniArgumentValue (fromIndex);
				__args [2] = new JniArgumentValue (toIndex);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				// GetArray converts the returned Java array, with element type Java.Lang.Long, and
				// takes over its local reference.
				return (global::Java.Lang.Long?[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Java.Lang.Long));
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
			}
		}

		/// <summary>
		/// Returns the long from Java openTextPage for the given page.
		/// </summary>
		[global::Android.Runtime.Register ("openTextPage", "(Lio/ixnotor/pdfiumandroid/PdfDocument;I)J", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe long OpenTextPage (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument, int pageIndex)
		{
			const string __id = "openTextPage.(Lio/ixnotor/pdfiumandroid/PdfDocument;I)J";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				__args [1] = new JniArgumentValue (pageIndex);
				var __rm = _members.InstanceMethods.InvokeNonvirtualInt64Method (__id, this, __args);
				return __rm;
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
			}
		}

		/// <summary>
		/// Asks Java to draw a page onto an Android Surface inside the window given by start and
		/// draw size; renderAnnot is passed through as a boolean.
		/// </summary>
		[global::Android.Runtime.Register ("renderPage", "(Lio/ixnotor/pdfiumandroid/PdfDocument;Landroid/view/Surface;IIIIIZ)V", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe void RenderPage (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument, global::Android.Views.Surface? surface, int pageIndex, int startX, int startY, int drawSizeX, int drawSizeY, bool renderAnnot)
		{
			const string __id = "renderPage.(Lio/ixnotor/pdfiumandroid/PdfDocument;Landroid/view/Surface;IIIIIZ)V";
			try {
				// Eight slots: document, surface, page index, four window ints and the boolean, in
				// signature order "L…;L…;IIIIIZ".
				JniArgumentValue* __args = stackalloc JniArgumentValue [8];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				__args [1] = new JniArgumentValue ((surface == null) ? IntPtr.Zero : ((global::Java.Lang.Object) surface).Handle);
				__args [2] = new JniArgumentValue (pageIndex);
				__args [3] = new JniArgumentValue (startX);
				__args [4] = new JniArgumentValue (startY);
				__args [5] = new JniArgumentValue (drawSizeX);
				__args [6] = new JniArgumentValue (drawSizeY);
				// The C# bool becomes a JNI boolean, matching the "Z" in the signature.
				__args [7] = new JniArgumentValue (renderAnnot);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, __args);
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
				// The surface peer is kept alive alongside the document until drawing returns.
				global::System.GC.KeepAlive (surface);
			}
		}

		/// <summary>
		/// Same call as RenderPage, but the target is an Android Bitmap and not a Surface.
		/// </summary>
		[global::Android.Runtime.Register ("renderPageBitmap", "(Lio/ixnotor/pdfiumandroid/PdfDocument;Landroid/graphics/Bitmap;IIIIIZ)V", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe void RenderPageBitmap (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument, global::Android.Graphics.Bitmap? bitmap, int pageIndex, int startX, int startY, int drawSizeX, int drawSizeY, bool renderAnnot)
		{
			const string __id = "renderPageBitmap.(Lio/ixnotor/pdfiumandroid/PdfDocument;Landroid/graphics/Bitmap;IIIIIZ)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [8];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				// A null bitmap is sent as a null reference.
				__args [1] = new JniArgumentValue ((bitmap == null) ? IntPtr.Zero : ((global::Java.Lang.Object) bitmap).Handle);
				__args [2] = new JniArgumentValue (pageIndex);
				__args [3] = new JniArgumentValue (startX);
				__args [4] = new JniArgumentValue (startY);
				__args [5] = new JniArgumentValue (drawSizeX);
				__args [6] = new JniArgumentValue (drawSizeY);
				__args [7] = new JniArgumentValue (renderAnnot);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, __args);
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
				global::System.GC.KeepAlive (bitmap);
			}
		}

		/// <summary>
		/// Overload that adds textMask, which picks the Java method whose signature ends in "ZZ"
		/// instead of "Z".
		/// </summary>
		[global::Android.Runtime.Register ("renderPageBitmap", "(Lio/ixnotor/pdfiumandroid/PdfDocument;Landroid/graphics/Bitmap;IIIIIZZ)V", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe void RenderPageBitmap (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument, global::Android.Graphics.Bitmap? bitmap, int pageIndex, int startX, int startY, int drawSizeX, int drawSizeY, bool renderAnnot, bool textMask)
		{
			const string __id = "renderPageBitmap.(Lio/ixnotor/pdfiumandroid/PdfDocument;Landroid/graphics/Bitmap;IIIIIZZ)V";
			try {
				// Nine slots: the eight of the other overload plus textMask last.
				JniArgumentValue* __args = stackalloc JniArgumentValue [9];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				__args [1] = new JniArgumentValue ((bitmap == null) ? IntPtr.Zero : ((global::Java.Lang.Object) bitmap).Handle);
				__args [2] = new JniArgumentValue (pageIndex);
				__args [3] = new JniArgumentValue (startX);
				__args [4] = new JniArgumentValue (startY);
				__args [5] = new JniArgumentValue (drawSizeX);
				__args [6] = new JniArgumentValue (drawSizeY);
				__args [7] = new JniArgumentValue (renderAnnot);
				// textMask fills the final slot to match the second "Z" of the signature.
				__args [8] = new JniArgumentValue (textMask);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, __args);
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
				global::System.GC.KeepAlive (bitmap);
			}
		}

		/// <summary>
		/// Returns the int from Java textPageCountChars for the given page.
		/// </summary>
		[global::Android.Runtime.Register ("textPageCountChars", "(Lio/ixnotor/pdfiumandroid/PdfDocument;I)I", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe int TextPageCountChars (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument, int pageIndex)
		{
			const string __id = "textPageCountChars.(Lio/ixnotor/pdfiumandroid/PdfDocument;I)I";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				__args [1] = new JniArgumentValue (pageIndex);
				var __rm = _members.InstanceMethods.InvokeNonvirtualInt32Method (__id, this, __args);
				return __rm;
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
			}
		}

		/// <summary>
		/// Returns the int from Java textPageCountRects for the page, given a start index and a
		/// count.
		/// </summary>
		[global::Android.Runtime.Register ("textPageCountRects", "(Lio/ixnotor/pdfiumandroid/PdfDocument;III)I", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe int TextPageCountRects (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument, int pageIndex, int startIndex, int count)
		{
			const string __id = "textPageCountRects.(Lio/ixnotor/pdfiumandroid/PdfDocument;III)I";
			try {
				// Four slots: document, page index, start index and count, each int in signature
				// order.
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				__args [1] = new JniArgumentValue (pageIndex);
				__args [2] = new JniArgumentValue (startIndex);
				__args [3] = new JniArgumentValue (count);
				var __rm = _members.InstanceMethods.InvokeNonvirtualInt32Method (__id, this, __args);
				return __rm;
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
			}
		}

		/// <summary>
		/// Returns a string from Java textPageGetBoundedText for a page, a source rectangle and a
		/// size value.
		/// </summary>
		[global::Android.Runtime.Register ("textPageGetBoundedText", "(Lio/ixnotor/pdfiumandroid/PdfDocument;ILandroid/graphics/RectF;I)Ljava/lang/String;", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe string? TextPageGetBoundedText (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument, int pageIndex, global::Android.Graphics.RectF? sourceRect, int size)
		{
			const string __id = "textPageGetBoundedText.(Lio/ixnotor/pdfiumandroid/PdfDocument;ILandroid/graphics/RectF;I)Ljava/lang/String;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				__args [1] = new JniArgumentValue (pageIndex);
				// A null sourceRect is sent as a null reference.
				__args [2] = new JniArgumentValue ((sourceRect == null) ? IntPtr.Zero : ((global::Java.Lang.Object) sourceRect).Handle);
				__args [3] = new JniArgumentValue (size);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				// GetString turns the returned java.lang.String into a C# string and releases the
				// local reference; a null result gives null.
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
				global::System.GC.KeepAlive (sourceRect);
			}
		}

		/// <summary>
		/// Returns the RectF from Java textPageGetRect for one index on the page.
		/// </summary>
		[global::Android.Runtime.Register ("textPageGetRect", "(Lio/ixnotor/pdfiumandroid/PdfDocument;II)Landroid/graphics/RectF;", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe global::Android.Graphics.RectF? TextPageGetRect (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument, int pageIndex, int index)
		{
			const string __id = "textPageGetRect.(Lio/ixnotor/pdfiumandroid/PdfDocument;II)Landroid/graphics/RectF;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				__args [1] = new JniArgumentValue (pageIndex);
				__args [2] = new JniArgumentValue (index);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Android.Graphics.RectF> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
			}
		}

		/// <summary>
		/// Returns the text from Java textPageGetText for count units starting at start on the
		/// page.
		/// </summary>
		[global::Android.Runtime.Register ("textPageGetText", "(Lio/ixnotor/pdfiumandroid/PdfDocument;III)Ljava/lang/String;", "")]
		[global::System.Obsolete ("deprecated")]
		public unsafe string? TextPageGetText (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? pdfDocument, int pageIndex, int start, int count)
		{
			const string __id = "textPageGetText.(Lio/ixnotor/pdfiumandroid/PdfDocument;III)Ljava/lang/String;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue ((pdfDocument == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pdfDocument).Handle);
				__args [1] = new JniArgumentValue (pageIndex);
				__args [2] = new JniArgumentValue (start);
				__args [3] = new JniArgumentValue (count);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				// Converts the Java string result and frees its local reference, in the same way
				// as TextPageGetBoundedText.
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				global::System.GC.KeepAlive (pdfDocument);
			}
		}
	}
}
