/*
 * Exposes a Java class's page operations to C# through JNI, with each public member forwarding to
 * the Java method named in its Register attribute. Nearly all methods are Kotlin suspend
 * functions, so they take a Kotlin continuation as their last argument and return a Java object.
 * By Kotlin's compiled suspend convention, that object is either the finished result or a marker
 * that the call suspended and will resume through the continuation. Calls go through the shared
 * _members table: the private helpers pack arguments into a stack array, invoke the method
 * nonvirtually by its "name.signature" id, and wrap the returned local reference. KeepAlive calls
 * after each invocation keep the managed wrappers of passed objects alive until Java has received
 * them.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Android.Runtime;
using Java.Interop;

namespace IO.Ixnotor.Pdfiumandroid.Suspend
{
	/// <summary>
	/// DoNotGenerateAcw = true stops an Android callable wrapper from being generated, so this type
	/// binds to the existing Java class named here instead of defining a new one.
	/// </summary>
	[Register ("io/ixnotor/pdfiumandroid/suspend/PdfPageKt", DoNotGenerateAcw = true)]
	public sealed class PdfPageKt : Java.Lang.Object, Java.IO.ICloseable
	{
		/// <summary>
		/// Every call in the class builds on this table, which resolves the Java class and caches
		/// method IDs by their "name.signature" strings. A single wrong character in a name or JNI
		/// signature below makes the lookup fail at runtime, not at compile time.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("io/ixnotor/pdfiumandroid/suspend/PdfPageKt", typeof (PdfPageKt));

		/// <summary>
		/// Raw JNI handle of the bound Java class, taken from the same peer type as _members.
		/// </summary>
		internal static nint class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		[EditorBrowsable (EditorBrowsableState.Never)]
		public override JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		[EditorBrowsable (EditorBrowsableState.Never)]
		protected override nint ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		[EditorBrowsable (EditorBrowsableState.Never)]
		protected override Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Used by the runtime to wrap an existing Java reference. transfer says whether this
		/// wrapper takes ownership of that reference.
		/// </summary>
		internal PdfPageKt (nint javaReference, JniHandleOwnership transfer)
			: base (javaReference, transfer)
		{
		}

		/// <summary>
		/// A null value becomes IntPtr.Zero, which reaches Java as null. Any other value is cast to
		/// Java.Lang.Object, so an object not deriving from it throws InvalidCastException here,
		/// before any JNI call.
		/// </summary>
		static nint HandleOf (object value)
		{
			return value == null ? IntPtr.Zero : ((Java.Lang.Object) value).Handle;
		}

		/// <summary>
		/// Shared tail of every suspend call: a nonvirtual invocation by id, then wrapping of the
		/// result. TransferLocalRef hands the returned local reference to the wrapper, so it must
		/// not be released again elsewhere. args must already match the signature in id, in count
		/// and type order.
		/// </summary>
		unsafe Java.Lang.Object InvokeSuspending (string id, JniArgumentValue* args)
		{
			// Nonvirtual invocation runs the Java class's own method body, not an override.
			JniObjectReference result = _members.InstanceMethods.InvokeNonvirtualObjectMethod (id, this, args);
			return GetObject<Java.Lang.Object> (result.Handle, JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// For methods whose only parameter is the continuation, as the
		/// "(Lkotlin/coroutines/Continuation;)" signatures require. One stack slot is enough.
		/// </summary>
		unsafe Java.Lang.Object InvokeWithCompletion (string id, Kotlin.Coroutines.IContinuation _completion)
		{
			try {
				JniArgumentValue* args = stackalloc JniArgumentValue [1];
				args [0] = new JniArgumentValue (HandleOf (_completion));
				return InvokeSuspending (id, args);
			} finally {
				// The handle was read out before the call. Keeping the wrapper reachable until
				// here stops the GC from collecting it and releasing the Java reference while Java
				// still uses it.
				GC.KeepAlive (_completion);
			}
		}

		/// <summary>
		/// For "(ILkotlin/coroutines/Continuation;)" signatures: the int comes first, then the
		/// continuation. For example, GetPageHeight(160, c) sends args[0] = 160 and args[1] = c's
		/// handle.
		/// </summary>
		unsafe Java.Lang.Object InvokeWithDpi (string id, int screenDpi, Kotlin.Coroutines.IContinuation _completion)
		{
			try {
				JniArgumentValue* args = stackalloc JniArgumentValue [2];
				args [0] = new JniArgumentValue (screenDpi);
				args [1] = new JniArgumentValue (HandleOf (_completion));
				return InvokeSuspending (id, args);
			} finally {
				GC.KeepAlive (_completion);
			}
		}

		/// <summary>
		/// Plain getter, not a suspend call, so it takes no continuation and invokes directly with
		/// null arguments.
		/// </summary>
		public unsafe PdfPage Page {
			[Register ("getPage", "()Lio/ixnotor/pdfiumandroid/PdfPage;", "")]
			get {
				JniObjectReference result = _members.InstanceMethods.InvokeNonvirtualObjectMethod ("getPage.()Lio/ixnotor/pdfiumandroid/PdfPage;", this, null);
				return GetObject<PdfPage> (result.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Fulfils Java.IO.ICloseable. Unlike the other members, it dispatches through
		/// InvokeAbstractVoidMethod rather than a nonvirtual call.
		/// </summary>
		[Register ("close", "()V", "")]
		public unsafe void Close ()
		{
			_members.InstanceMethods.InvokeAbstractVoidMethod ("close.()V", this, null);
		}

		/// <summary>
		/// This getter and the other box, bound and point getters that take only a continuation
		/// share InvokeWithCompletion, differing only in the id string.
		/// </summary>
		[Register ("getPageArtBox", "(Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", "")]
		public Java.Lang.Object GetPageArtBox (Kotlin.Coroutines.IContinuation _completion)
		{
			return InvokeWithCompletion ("getPageArtBox.(Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", _completion);
		}

		[Register ("getPageBleedBox", "(Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", "")]
		public Java.Lang.Object GetPageBleedBox (Kotlin.Coroutines.IContinuation _completion)
		{
			return InvokeWithCompletion ("getPageBleedBox.(Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", _completion);
		}

		[Register ("getPageBoundingBox", "(Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", "")]
		public Java.Lang.Object GetPageBoundingBox (Kotlin.Coroutines.IContinuation _completion)
		{
			return InvokeWithCompletion ("getPageBoundingBox.(Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", _completion);
		}

		[Register ("getPageCropBox", "(Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", "")]
		public Java.Lang.Object GetPageCropBox (Kotlin.Coroutines.IContinuation _completion)
		{
			return InvokeWithCompletion ("getPageCropBox.(Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", _completion);
		}

		/// <summary>
		/// screenDpi is passed unchanged as a JNI int. Width, height and size use this same path.
		/// </summary>
		[Register ("getPageHeight", "(ILkotlin/coroutines/Continuation;)Ljava/lang/Object;", "")]
		public Java.Lang.Object GetPageHeight (int screenDpi, Kotlin.Coroutines.IContinuation _completion)
		{
			return InvokeWithDpi ("getPageHeight.(ILkotlin/coroutines/Continuation;)Ljava/lang/Object;", screenDpi, _completion);
		}

		[Register ("getPageHeightPoint", "(Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", "")]
		public Java.Lang.Object GetPageHeightPoint (Kotlin.Coroutines.IContinuation _completion)
		{
			return InvokeWithCompletion ("getPageHeightPoint.(Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", _completion);
		}

		[Register ("getPageLinks", "(Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", "")]
		public Java.Lang.Object GetPageLinks (Kotlin.Coroutines.IContinuation _completion)
		{
			return InvokeWithCompletion ("getPageLinks.(Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", _completion);
		}

		[Register ("getPageMediaBox", "(Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", "")]
		public Java.Lang.Object GetPageMediaBox (Kotlin.Coroutines.IContinuation _completion)
		{
			return InvokeWithCompletion ("getPageMediaBox.(Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", _completion);
		}

		[Register ("getPageSize", "(ILkotlin/coroutines/Continuation;)Ljava/lang/Object;", "")]
		public Java.Lang.Object GetPageSize (int screenDpi, Kotlin.Coroutines.IContinuation _completion)
		{
			return InvokeWithDpi ("getPageSize.(ILkotlin/coroutines/Continuation;)Ljava/lang/Object;", screenDpi, _completion);
		}

		[Register ("getPageTrimBox", "(Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", "")]
		public Java.Lang.Object GetPageTrimBox (Kotlin.Coroutines.IContinuation _completion)
		{
			return InvokeWithCompletion ("getPageTrimBox.(Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", _completion);
		}

		[Register ("getPageWidth", "(ILkotlin/coroutines/Continuation;)Ljava/lang/Object;", "")]
		public Java.Lang.Object GetPageWidth (int screenDpi, Kotlin.Coroutines.IContinuation _completion)
		{
			return InvokeWithDpi ("getPageWidth.(ILkotlin/coroutines/Continuation;)Ljava/lang/Object;", screenDpi, _completion);
		}

		[Register ("getPageWidthPoint", "(Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", "")]
		public Java.Lang.Object GetPageWidthPoint (Kotlin.Coroutines.IContinuation _completion)
		{
			return InvokeWithCompletion ("getPageWidthPoint.(Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", _completion);
		}

		/// <summary>
		/// Slot order must follow "IIIIIII" exactly: the five view values startX, startY, sizeX,
		/// sizeY and rotate, then deviceX and deviceY, then the continuation as slot 7. Swapping
		/// two ints still type-checks but sends wrong values.
		/// </summary>
		[Register ("mapDeviceCoordsToPage", "(IIIIIIILkotlin/coroutines/Continuation;)Ljava/lang/Object;", "")]
		public unsafe Java.Lang.Object MapDeviceCoordsToPage (int startX, int startY, int sizeX, int sizeY, int rotate, int deviceX, int deviceY, Kotlin.Coroutines.IContinuation _completion)
		{
			try {
				JniArgumentValue* args = stackalloc JniArgumentValue [8];
				args [0] = new JniArgumentValue (startX);
				args [1] = new JniArgumentValue (startY);
				args [2] = new JniArgumentValue (sizeX);
				args [3] = new JniArgumentValue (sizeY);
				args [4] = new JniArgumentValue (rotate);
				args [5] = new JniArgumentValue (deviceX);
				args [6] = new JniArgumentValue (deviceY);
				args [7] = new JniArgumentValue (HandleOf (_completion));
				return InvokeSuspending ("mapDeviceCoordsToPage.(IIIIIIILkotlin/coroutines/Continuation;)Ljava/lang/Object;", args);
			} finally {
				GC.KeepAlive (_completion);
			}
		}

		/// <summary>
		/// Same layout as MapDeviceCoordsToPage, except that slots 5 and 6 are doubles, matching
		/// "DD" in the signature. pageX and pageY must stay double for the JNI value to match.
		/// </summary>
		[Register ("mapPageCoordsToDevice", "(IIIIIDDLkotlin/coroutines/Continuation;)Ljava/lang/Object;", "")]
		public unsafe Java.Lang.Object MapPageCoordsToDevice (int startX, int startY, int sizeX, int sizeY, int rotate, double pageX, double pageY, Kotlin.Coroutines.IContinuation _completion)
		{
			try {
				JniArgumentValue* args = stackalloc JniArgumentValue [8];
				args [0] = new JniArgumentValue (startX);
				args [1] = new JniArgumentValue (startY);
				args [2] = new JniArgumentValue (sizeX);
				args [3] = new JniArgumentValue (sizeY);
				args [4] = new JniArgumentValue (rotate);
				args [5] = new JniArgumentValue (pageX);
				args [6] = new JniArgumentValue (pageY);
				args [7] = new JniArgumentValue (HandleOf (_completion));
				return InvokeSuspending ("mapPageCoordsToDevice.(IIIIIDDLkotlin/coroutines/Continuation;)Ljava/lang/Object;", args);
			} finally {
				GC.KeepAlive (_completion);
			}
		}

		/// <summary>
		/// coords is a RectF here but a Rect in MapRectToPage, as the two signatures require. Both
		/// the rectangle and the continuation are kept alive past the call.
		/// </summary>
		[Register ("mapRectToDevice", "(IIIIILandroid/graphics/RectF;Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", "")]
		public unsafe Java.Lang.Object MapRectToDevice (int startX, int startY, int sizeX, int sizeY, int rotate, Android.Graphics.RectF coords, Kotlin.Coroutines.IContinuation _completion)
		{
			try {
				JniArgumentValue* args = stackalloc JniArgumentValue [7];
				args [0] = new JniArgumentValue (startX);
				args [1] = new JniArgumentValue (startY);
				args [2] = new JniArgumentValue (sizeX);
				args [3] = new JniArgumentValue (sizeY);
				args [4] = new JniArgumentValue (rotate);
				args [5] = new JniArgumentValue (HandleOf (coords));
				args [6] = new JniArgumentValue (HandleOf (_completion));
				return InvokeSuspending ("mapRectToDevice.(IIIIILandroid/graphics/RectF;Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", args);
			} finally {
				// coords' handle also sits in the argument array, so its wrapper needs the same
				// protection as the continuation.
				GC.KeepAlive (coords);
				GC.KeepAlive (_completion);
			}
		}

		/// <summary>
		/// Mirror of MapRectToDevice with an Android.Graphics.Rect argument. A null coords is sent
		/// to Java as null through HandleOf.
		/// </summary>
		[Register ("mapRectToPage", "(IIIIILandroid/graphics/Rect;Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", "")]
		public unsafe Java.Lang.Object MapRectToPage (int startX, int startY, int sizeX, int sizeY, int rotate, Android.Graphics.Rect coords, Kotlin.Coroutines.IContinuation _completion)
		{
			try {
				JniArgumentValue* args = stackalloc JniArgumentValue [7];
				args [0] = new JniArgumentValue (startX);
				args [1] = new JniArgumentValue (startY);
				args [2] = new JniArgumentValue (sizeX);
				args [3] = new JniArgumentValue (sizeY);
				args [4] = new JniArgumentValue (rotate);
				args [5] = new JniArgumentValue (HandleOf (coords));
				args [6] = new JniArgumentValue (HandleOf (_completion));
				return InvokeSuspending ("mapRectToPage.(IIIIILandroid/graphics/Rect;Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", args);
			} finally {
				GC.KeepAlive (coords);
				GC.KeepAlive (_completion);
			}
		}

		[Register ("openTextPage", "(Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", "")]
		public Java.Lang.Object OpenTextPage (Kotlin.Coroutines.IContinuation _completion)
		{
			return InvokeWithCompletion ("openTextPage.(Lkotlin/coroutines/Continuation;)Ljava/lang/Object;", _completion);
		}

		/// <summary>
		/// surface goes first, matching "(Landroid/view/Surface;IIII...". The four ints follow in
		/// start and size order before the continuation.
		/// </summary>
		[Register ("renderPage", "(Landroid/view/Surface;IIIILkotlin/coroutines/Continuation;)Ljava/lang/Object;", "")]
		public unsafe Java.Lang.Object RenderPage (Android.Views.Surface surface, int startX, int startY, int drawSizeX, int drawSizeY, Kotlin.Coroutines.IContinuation _completion)
		{
			try {
				JniArgumentValue* args = stackalloc JniArgumentValue [6];
				args [0] = new JniArgumentValue (HandleOf (surface));
				args [1] = new JniArgumentValue (startX);
				args [2] = new JniArgumentValue (startY);
				args [3] = new JniArgumentValue (drawSizeX);
				args [4] = new JniArgumentValue (drawSizeY);
				args [5] = new JniArgumentValue (HandleOf (_completion));
				return InvokeSuspending ("renderPage.(Landroid/view/Surface;IIIILkotlin/coroutines/Continuation;)Ljava/lang/Object;", args);
			} finally {
				// The Surface wrapper is kept alive because only its raw handle was passed.
				GC.KeepAlive (surface);
				GC.KeepAlive (_completion);
			}
		}

		/// <summary>
		/// This overload places drawing through a Matrix and a clip RectF. Three object arguments
		/// plus the continuation each get a KeepAlive, and any of them may be null through
		/// HandleOf.
		/// </summary>
		[Register ("renderPageBitmap", "(Landroid/graphics/Bitmap;Landroid/graphics/Matrix;Landroid/graphics/RectF;ZZLkotlin/coroutines/Continuation;)Ljava/lang/Object;", "")]
		public unsafe Java.Lang.Object RenderPageBitmap (Android.Graphics.Bitmap bitmap, Android.Graphics.Matrix matrix, Android.Graphics.RectF clipRect, bool renderAnnot, bool textMask, Kotlin.Coroutines.IContinuation _completion)
		{
			try {
				JniArgumentValue* args = stackalloc JniArgumentValue [6];
				args [0] = new JniArgumentValue (HandleOf (bitmap));
				args [1] = new JniArgumentValue (HandleOf (matrix));
				args [2] = new JniArgumentValue (HandleOf (clipRect));
				// Booleans are passed as JNI "Z" values, in renderAnnot then textMask order.
				args [3] = new JniArgumentValue (renderAnnot);
				args [4] = new JniArgumentValue (textMask);
				args [5] = new JniArgumentValue (HandleOf (_completion));
				return InvokeSuspending ("renderPageBitmap.(Landroid/graphics/Bitmap;Landroid/graphics/Matrix;Landroid/graphics/RectF;ZZLkotlin/coroutines/Continuation;)Ljava/lang/Object;", args);
			} finally {
				GC.KeepAlive (bitmap);
				GC.KeepAlive (matrix);
				GC.KeepAlive (clipRect);
				GC.KeepAlive (_completion);
			}
		}

		/// <summary>
		/// This overload places drawing through four int values instead of a matrix. Only bitmap
		/// and the continuation are references, so only they need KeepAlive.
		/// </summary>
		[Register ("renderPageBitmap", "(Landroid/graphics/Bitmap;IIIIZZLkotlin/coroutines/Continuation;)Ljava/lang/Object;", "")]
		public unsafe Java.Lang.Object RenderPageBitmap (Android.Graphics.Bitmap bitmap, int startX, int startY, int drawSizeX, int drawSizeY, bool renderAnnot, bool textMask, Kotlin.Coroutines.IContinuation _completion)
		{
			try {
				JniArgumentValue* args = stackalloc JniArgumentValue [8];
				args [0] = new JniArgumentValue (HandleOf (bitmap));
				args [1] = new JniArgumentValue (startX);
				args [2] = new JniArgumentValue (startY);
				args [3] = new JniArgumentValue (drawSizeX);
				args [4] = new JniArgumentValue (drawSizeY);
				// Slots 5 and 6 hold the two booleans, matching "ZZ" after the four ints "IIII".
				args [5] = new JniArgumentValue (renderAnnot);
				args [6] = new JniArgumentValue (textMask);
				args [7] = new JniArgumentValue (HandleOf (_completion));
				return InvokeSuspending ("renderPageBitmap.(Landroid/graphics/Bitmap;IIIIZZLkotlin/coroutines/Continuation;)Ljava/lang/Object;", args);
			} finally {
				GC.KeepAlive (bitmap);
				GC.KeepAlive (_completion);
			}
		}
	}
}
