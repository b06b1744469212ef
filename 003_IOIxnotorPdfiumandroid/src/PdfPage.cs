/*
 * Wraps the Java class io/ixnotor/pdfiumandroid/PdfPage so .NET code can query one page of an open
 * PDF document, render it, and convert coordinates between page and device space. Members forward
 * through the shared static _members table, which resolves each "name.signature" key to a JNI
 * method and calls it on this object's Java handle. Most members call nonvirtually. Close
 * dispatches through the object's runtime class. Object results come back as local references that
 * a new wrapper takes over, and each reference-type argument is kept reachable until its Java call
 * returns. The nested Companion wraps the matching Kotlin companion object as a separate Java
 * class.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace IO.Ixnotor.Pdfiumandroid
{
	/// <summary>
	/// <para>A handle to a PDF's page.</para>
	/// </summary>
	[global::Android.Runtime.RegisterAttribute("io/ixnotor/pdfiumandroid/PdfPage", DoNotGenerateAcw = true)]
	public sealed class PdfPage : global::Java.Lang.Object, global::Java.IO.ICloseable {
		/// <summary>
		/// <para>Specifies the bottom of the page.</para>
		/// </summary>
		[global::Android.Runtime.RegisterAttribute("BOTTOM")]
		public const int Bottom = 3;
		/// <summary>
		/// <para>Specifies the left side of the page.</para>
		/// </summary>
		[global::Android.Runtime.RegisterAttribute("LEFT")]
		public const int Left = 0;
		/// <summary>
		/// <para>Specifies the right side of the page.</para>
		/// </summary>
		[global::Android.Runtime.RegisterAttribute("RIGHT")]
		public const int Right = 2;
		/// <summary>
		/// <para>Specifies the top side of the page.</para>
		/// </summary>
		[global::Android.Runtime.RegisterAttribute("TOP")]
		public const int Top = 1;

		/// <summary>
		/// Raw JNI class handle for io/ixnotor/pdfiumandroid/PdfPage, read from the peer type that
		/// _members resolved. It hides the inherited class_ref so code in this assembly gets this
		/// class and not java.lang.Object.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Hands the shared member table to the Java.Lang.Object base, which uses it for method and
		/// field lookups on this peer. It is hidden from debuggers and editors because callers do
		/// not need it.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType name this binding's own Java class and managed type.
		/// The base class compares them with the actual instance when choosing how to dispatch, so
		/// both must point at PdfPage.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Managed counterpart of ThresholdClass, taken from the same _members table.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java PdfPage reference without running any Java constructor. The
		/// transfer value decides whether this wrapper takes over the reference (TransferLocalRef)
		/// or leaves it with the caller (DoNotTransfer).
		/// </summary>
		internal PdfPage (nint javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Creates a new Java PdfPage from the owning document, the page index, the native page
		/// pointer as a JNI long, and a map from Integer keys to PageCount values. The four
		/// arguments must stay in the order of the registered signature.
		/// </summary>
		[global::Android.Runtime.RegisterAttribute (".ctor", "(Lio/ixnotor/pdfiumandroid/PdfDocument;IJLjava/util/Map;)V", "")]
		public unsafe PdfPage (global::IO.Ixnotor.Pdfiumandroid.PdfDocument? doc, int pageIndex, long pagePtr, global::System.Collections.Generic.IDictionary<global::Java.Lang.Integer, global::IO.Ixnotor.Pdfiumandroid.PdfDocument.PageCount>? pageMap)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle means a Java object is already attached to this instance. Creating
			// another one would give the wrapper two Java peers, so the constructor stops here.
			if (Handle != IntPtr.Zero)
				return;

			// Turns the .NET dictionary into a Java Map local reference before the call. The
			// finally block frees it whether construction succeeds or throws.
			var native_pageMap = Android.Runtime.JavaDictionary<Java.Lang.Integer, global::IO.Ixnotor.Pdfiumandroid.PdfDocument.PageCount>.ToLocalJniHandle (pageMap);
			try {
				// The argument slots are stack memory that is valid only inside this method, so
				// they are filled right before the call that reads them.
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				// A null document is sent to Java as a null reference (zero handle) and does not
				// throw here.
				__args [0] = new JniArgumentValue ((doc is null) ? IntPtr.Zero : ((global::Java.Lang.Object) doc).Handle);
				__args [1] = new JniArgumentValue (pageIndex);
				__args [2] = new JniArgumentValue (pagePtr);
				__args [3] = new JniArgumentValue (native_pageMap);
				// StartCreateInstance creates the Java object. SetHandle binds this managed
				// instance to the returned reference and takes ownership of it.
				// FinishCreateInstance then completes construction with the same signature and
				// arguments. The steps must stay in this order because the finishing step works
				// through the handle set just before it.
				var __r = _members.InstanceMethods.StartCreateInstance ("(Lio/ixnotor/pdfiumandroid/PdfDocument;IJLjava/util/Map;)V", this.GetType (), __args);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Lio/ixnotor/pdfiumandroid/PdfDocument;IJLjava/util/Map;)V", this, __args);
			} finally {
				// Only the temporary Map reference is deleted. If the Java PdfPage keeps the map,
				// it holds its own reference to it.
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_pageMap);
				// KeepAlive keeps doc and pageMap reachable until this point. Only their raw
				// handles went into the argument slots, so without it a finalizer could release
				// their Java objects during construction.
				global::System.GC.KeepAlive (doc);
				global::System.GC.KeepAlive (pageMap);
			}
		}

		/// <summary>
		/// Per-class JNI lookup table built from the Java class name and this managed type. Every
		/// member resolves its method through it, and method IDs found once are reused on later
		/// calls.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("io/ixnotor/pdfiumandroid/PdfPage", typeof (PdfPage));

		/// <summary>
		/// <para>Gets the document this page belongs to.</para>
		/// </summary>
		public unsafe global::IO.Ixnotor.Pdfiumandroid.PdfDocument? Doc {
			[global::Android.Runtime.RegisterAttribute ("getDoc", "()Lio/ixnotor/pdfiumandroid/PdfDocument;", "")]
			get {
				// The key joins the Java method name and its JNI signature with a dot. Both halves
				// must match the Java class exactly, or the lookup fails on first use.
				const string __id = "getDoc.()Lio/ixnotor/pdfiumandroid/PdfDocument;";
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null);
				// GetObject returns null for a zero handle, which is why the property is nullable.
				// Otherwise the new wrapper owns the returned local reference.
				return global::Java.Lang.Object.GetObject<global::IO.Ixnotor.Pdfiumandroid.PdfDocument> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// <para>Returns the ArtBox array of the specified page if present.</para>
		/// </summary>
		public unsafe global::Android.Graphics.RectF? PageArtBox {
			[global::Android.Runtime.RegisterAttribute ("getPageArtBox", "()Landroid/graphics/RectF;", "")]
			get {
				const string __id = "getPageArtBox.()Landroid/graphics/RectF;";
				// The same lookup, invoke and wrap sequence is used by every RectF box getter
				// below; only the method key differs.
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null);
				return global::Java.Lang.Object.GetObject<global::Android.Graphics.RectF> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// <para>Returns the BleedBox array of the specified page if present.</para>
		/// </summary>
		public unsafe global::Android.Graphics.RectF? PageBleedBox {
			[global::Android.Runtime.RegisterAttribute ("getPageBleedBox", "()Landroid/graphics/RectF;", "")]
			get {
				const string __id = "getPageBleedBox.()Landroid/graphics/RectF;";
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null);
				return global::Java.Lang.Object.GetObject<global::Android.Graphics.RectF> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// <para>Returns the Bounding Box Array of the specified page if present.</para>
		/// </summary>
		public unsafe global::Android.Graphics.RectF? PageBoundingBox {
			[global::Android.Runtime.RegisterAttribute ("getPageBoundingBox", "()Landroid/graphics/RectF;", "")]
			get {
				const string __id = "getPageBoundingBox.()Landroid/graphics/RectF;";
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null);
				return global::Java.Lang.Object.GetObject<global::Android.Graphics.RectF> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// <para>Returns the CropBox array of the specified page if present.</para>
		/// </summary>
		public unsafe global::Android.Graphics.RectF? PageCropBox {
			[global::Android.Runtime.RegisterAttribute ("getPageCropBox", "()Landroid/graphics/RectF;", "")]
			get {
				const string __id = "getPageCropBox.()Landroid/graphics/RectF;";
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null);
				return global::Java.Lang.Object.GetObject<global::Android.Graphics.RectF> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// <para>Gets page height in points.</para>
		/// </summary>
		public unsafe int PageHeightPoint {
			[global::Android.Runtime.RegisterAttribute ("getPageHeightPoint", "()I", "")]
			get {
				const string __id = "getPageHeightPoint.()I";
				// Primitive results such as this int come back directly, so there is no reference
				// to release.
				return _members.InstanceMethods.InvokeNonvirtualInt32Method (__id, this, null);
			}
		}

		/// <summary>
		/// <para>Gets page index of this handle's page.</para>
		/// </summary>
		public unsafe int PageIndex {
			[global::Android.Runtime.RegisterAttribute ("getPageIndex", "()I", "")]
			get {
				// The value is read from the Java object on every access and is not cached on the
				// managed side.
				const string __id = "getPageIndex.()I";
				return _members.InstanceMethods.InvokeNonvirtualInt32Method (__id, this, null);
			}
		}

		/// <summary>
		/// <para>Returns all links in the specified page.</para>
		/// </summary>
		public unsafe global::System.Collections.Generic.IList<global::IO.Ixnotor.Pdfiumandroid.PdfDocument.Link> PageLinks {
			[global::Android.Runtime.RegisterAttribute ("getPageLinks", "()Ljava/util/List;", "")]
			get {
				const string __id = "getPageLinks.()Ljava/util/List;";
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null);
				// FromJniHandle wraps the returned java.util.List as an IList of Link and takes
				// over its local reference.
				return global::Android.Runtime.JavaList<global::IO.Ixnotor.Pdfiumandroid.PdfDocument.Link>.FromJniHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// <para>Returns the Media Box array of the specified page if present.</para>
		/// </summary>
		public unsafe global::Android.Graphics.RectF? PageMediaBox {
			[global::Android.Runtime.RegisterAttribute ("getPageMediaBox", "()Landroid/graphics/RectF;", "")]
			get {
				const string __id = "getPageMediaBox.()Landroid/graphics/RectF;";
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null);
				return global::Java.Lang.Object.GetObject<global::Android.Graphics.RectF> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// <para>Gets pointer referencing the page.</para>
		/// </summary>
		public unsafe long PagePtr {
			[global::Android.Runtime.RegisterAttribute ("getPagePtr", "()J", "")]
			get {
				const string __id = "getPagePtr.()J";
				// The pointer crosses JNI as a Java long (J) and maps to a 64-bit C# long, so it
				// can hold a native address on both 32-bit and 64-bit devices.
				return _members.InstanceMethods.InvokeNonvirtualInt64Method (__id, this, null);
			}
		}

		/// <summary>
		/// <para>Returns the TrimBox array of the specified page if present.</para>
		/// </summary>
		public unsafe global::Android.Graphics.RectF? PageTrimBox {
			[global::Android.Runtime.RegisterAttribute ("getPageTrimBox", "()Landroid/graphics/RectF;", "")]
			get {
				const string __id = "getPageTrimBox.()Landroid/graphics/RectF;";
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null);
				return global::Java.Lang.Object.GetObject<global::Android.Graphics.RectF> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// <para>Gets page width in points.</para>
		/// </summary>
		public unsafe int PageWidthPoint {
			[global::Android.Runtime.RegisterAttribute ("getPageWidthPoint", "()I", "")]
			get {
				const string __id = "getPageWidthPoint.()I";
				// Width in points, read the same way as PageHeightPoint; unlike GetPageWidth it
				// takes no DPI.
				return _members.InstanceMethods.InvokeNonvirtualInt32Method (__id, this, null);
			}
		}

		/// <summary>
		/// <para>Closes this handle. Cannot access this handle anymore.</para>
		/// </summary>
		[global::Android.Runtime.RegisterAttribute ("close", "()V", "")]
		public unsafe void Close ()
		{
			const string __id = "close.()V";
			// InvokeAbstractVoidMethod calls close through the object's runtime class and not as a
			// direct nonvirtual call. This is also the member that satisfies java.io.Closeable.
			_members.InstanceMethods.InvokeAbstractVoidMethod (__id, this, null);
		}

		/// <summary>
		/// <para>Returns the height of the page for the given screen DPI.</para>
		/// </summary>
		[global::Android.Runtime.RegisterAttribute ("getPageHeight", "(I)I", "")]
		public unsafe int GetPageHeight (int screenDpi)
		{
			// The DPI is the only argument. The conversion to a pixel height happens on the Java
			// side, and the int result is returned unchanged.
			const string __id = "getPageHeight.(I)I";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (screenDpi);
			var __rm = _members.InstanceMethods.InvokeNonvirtualInt32Method (__id, this, __args);
			return __rm;
		}

		/// <summary>
		/// <para>Returns the size of the page with this handle.</para>
		/// </summary>
		[global::Android.Runtime.RegisterAttribute ("getPageSize", "(I)Lio/ixnotor/pdfiumandroid/util/Size;", "")]
		public unsafe global::IO.Ixnotor.Pdfiumandroid.Util.Size? GetPageSize (int screenDpi)
		{
			// Returns a Size wrapper, or null if Java returns null. It gives both dimensions for
			// one DPI in a single JNI call.
			const string __id = "getPageSize.(I)Lio/ixnotor/pdfiumandroid/util/Size;";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (screenDpi);
			var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
			return global::Java.Lang.Object.GetObject<global::IO.Ixnotor.Pdfiumandroid.Util.Size> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// <para>Returns the width of the page for the given screen DPI.</para>
		/// </summary>
		[global::Android.Runtime.RegisterAttribute ("getPageWidth", "(I)I", "")]
		public unsafe int GetPageWidth (int screenDpi)
		{
			// Horizontal counterpart of GetPageHeight, with the same single DPI argument.
			const string __id = "getPageWidth.(I)I";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (screenDpi);
			var __rm = _members.InstanceMethods.InvokeNonvirtualInt32Method (__id, this, __args);
			return __rm;
		}

		/// <summary>
		/// <para>Transforms coordinates in screen space to coordinates in page space.</para>
		/// </summary>
		[global::Android.Runtime.RegisterAttribute ("mapDeviceCoordsToPage", "(IIIIIII)Landroid/graphics/PointF;", "")]
		public unsafe global::Android.Graphics.PointF? MapDeviceCoordsToPage (int startX, int startY, int sizeX, int sizeY, int rotate, int deviceX, int deviceY)
		{
			// startX, startY, sizeX, sizeY and rotate describe the page transformation, and
			// deviceX, deviceY is the point to convert. The seven ints are packed in exactly this
			// order to match the (IIIIIII) signature.
			const string __id = "mapDeviceCoordsToPage.(IIIIIII)Landroid/graphics/PointF;";
			JniArgumentValue* __args = stackalloc JniArgumentValue [7];
			__args [0] = new JniArgumentValue (startX);
			__args [1] = new JniArgumentValue (startY);
			__args [2] = new JniArgumentValue (sizeX);
			__args [3] = new JniArgumentValue (sizeY);
			__args [4] = new JniArgumentValue (rotate);
			__args [5] = new JniArgumentValue (deviceX);
			__args [6] = new JniArgumentValue (deviceY);
			var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
			return global::Java.Lang.Object.GetObject<global::Android.Graphics.PointF> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// <para>Transforms coordinates in page space to coordinates in device space.</para>
		/// </summary>
		[global::Android.Runtime.RegisterAttribute ("mapPageCoordsToDevice", "(IIIIIDD)Landroid/graphics/Point;", "")]
		public unsafe global::Android.Graphics.Point? MapPageCoordsToDevice (int startX, int startY, int sizeX, int sizeY, int rotate, double pageX, double pageY)
		{
			// pageX and pageY cross as doubles (DD) but the result is an integer Point, so the
			// Java side decides how fractional device positions are rounded.
			const string __id = "mapPageCoordsToDevice.(IIIIIDD)Landroid/graphics/Point;";
			JniArgumentValue* __args = stackalloc JniArgumentValue [7];
			__args [0] = new JniArgumentValue (startX);
			__args [1] = new JniArgumentValue (startY);
			__args [2] = new JniArgumentValue (sizeX);
			__args [3] = new JniArgumentValue (sizeY);
			__args [4] = new JniArgumentValue (rotate);
			__args [5] = new JniArgumentValue (pageX);
			__args [6] = new JniArgumentValue (pageY);
			var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
			return global::Java.Lang.Object.GetObject<global::Android.Graphics.Point> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// <para>Transforms page rectangle to screen rectangle taking into account the given page transformation.</para>
		/// </summary>
		[global::Android.Runtime.RegisterAttribute ("mapRectToDevice", "(IIIIILandroid/graphics/RectF;)Landroid/graphics/Rect;", "")]
		public unsafe global::Android.Graphics.Rect? MapRectToDevice (int startX, int startY, int sizeX, int sizeY, int rotate, global::Android.Graphics.RectF? coords)
		{
			// A page rectangle goes in as RectF and comes back as a device Rect with integer
			// edges. A null coords is sent as a null Java reference.
			const string __id = "mapRectToDevice.(IIIIILandroid/graphics/RectF;)Landroid/graphics/Rect;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [6];
				__args [0] = new JniArgumentValue (startX);
				__args [1] = new JniArgumentValue (startY);
				__args [2] = new JniArgumentValue (sizeX);
				__args [3] = new JniArgumentValue (sizeY);
				__args [4] = new JniArgumentValue (rotate);
				__args [5] = new JniArgumentValue ((coords is null) ? IntPtr.Zero : ((global::Java.Lang.Object) coords).Handle);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Android.Graphics.Rect> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Only coords' raw handle was placed in the argument slot, so the wrapper must
				// stay reachable until the call has returned.
				GC.KeepAlive (coords);
			}
		}

		/// <summary>
		/// <para>Transforms a rectangle in screen coordinates to a rectangle in page coordinates.</para>
		/// </summary>
		[global::Android.Runtime.RegisterAttribute ("mapRectToPage", "(IIIIILandroid/graphics/Rect;)Landroid/graphics/RectF;", "")]
		public unsafe global::Android.Graphics.RectF? MapRectToPage (int startX, int startY, int sizeX, int sizeY, int rotate, global::Android.Graphics.Rect? coords)
		{
			// Works in the opposite direction from MapRectToDevice: an integer screen Rect goes in
			// and a floating RectF comes out, with the same five transformation arguments first.
			const string __id = "mapRectToPage.(IIIIILandroid/graphics/Rect;)Landroid/graphics/RectF;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [6];
				__args [0] = new JniArgumentValue (startX);
				__args [1] = new JniArgumentValue (startY);
				__args [2] = new JniArgumentValue (sizeX);
				__args [3] = new JniArgumentValue (sizeY);
				__args [4] = new JniArgumentValue (rotate);
				__args [5] = new JniArgumentValue ((coords is null) ? IntPtr.Zero : ((global::Java.Lang.Object) coords).Handle);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Android.Graphics.RectF> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (coords);
			}
		}

		/// <summary>
		/// <para>Opens a text page for this page.</para>
		/// </summary>
		[global::Android.Runtime.RegisterAttribute ("openTextPage", "()Lio/ixnotor/pdfiumandroid/PdfTextPage;", "")]
		public unsafe global::IO.Ixnotor.Pdfiumandroid.PdfTextPage? OpenTextPage ()
		{
			// Each call goes to Java again and returns a new PdfTextPage wrapper over the returned
			// reference, or null.
			const string __id = "openTextPage.()Lio/ixnotor/pdfiumandroid/PdfTextPage;";
			var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null);
			return global::Java.Lang.Object.GetObject<global::IO.Ixnotor.Pdfiumandroid.PdfTextPage> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// <para>Renders the page onto a Surface.</para>
		/// </summary>
		[global::Android.Runtime.RegisterAttribute ("renderPage", "(Landroid/view/Surface;IIIIZ)V", "")]
		public unsafe void RenderPage (global::Android.Views.Surface? surface, int startX, int startY, int drawSizeX, int drawSizeY, bool renderAnnot)
		{
			// Draws into an Android Surface at startX, startY with a size of drawSizeX by
			// drawSizeY. renderAnnot is sent as a JNI boolean (Z). Nothing is returned, so
			// failures show up only as Java exceptions passed through by the runtime.
			const string __id = "renderPage.(Landroid/view/Surface;IIIIZ)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [6];
				__args [0] = new JniArgumentValue ((surface is null) ? IntPtr.Zero : ((global::Java.Lang.Object) surface).Handle);
				__args [1] = new JniArgumentValue (startX);
				__args [2] = new JniArgumentValue (startY);
				__args [3] = new JniArgumentValue (drawSizeX);
				__args [4] = new JniArgumentValue (drawSizeY);
				__args [5] = new JniArgumentValue (renderAnnot);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, __args);
			} finally {
				GC.KeepAlive (surface);
			}
		}

		/// <summary>
		/// <para>Renders the page with a matrix onto a Bitmap.</para>
		/// </summary>
		[global::Android.Runtime.RegisterAttribute ("renderPageBitmap", "(Landroid/graphics/Bitmap;Landroid/graphics/Matrix;Landroid/graphics/RectF;ZZ)V", "")]
		public unsafe void RenderPageBitmap (global::Android.Graphics.Bitmap? bitmap, global::Android.Graphics.Matrix? matrix, global::Android.Graphics.RectF? clipRect, bool renderAnnot, bool textMask)
		{
			// This overload places the page with a Matrix and limits drawing to clipRect instead
			// of taking pixel offsets. The Java overload is chosen by the signature string, not by
			// the C# parameter types.
			const string __id = "renderPageBitmap.(Landroid/graphics/Bitmap;Landroid/graphics/Matrix;Landroid/graphics/RectF;ZZ)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [5];
				__args [0] = new JniArgumentValue ((bitmap is null) ? IntPtr.Zero : ((global::Java.Lang.Object) bitmap).Handle);
				__args [1] = new JniArgumentValue ((matrix is null) ? IntPtr.Zero : ((global::Java.Lang.Object) matrix).Handle);
				__args [2] = new JniArgumentValue ((clipRect is null) ? IntPtr.Zero : ((global::Java.Lang.Object) clipRect).Handle);
				__args [3] = new JniArgumentValue (renderAnnot);
				__args [4] = new JniArgumentValue (textMask);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, __args);
			} finally {
				// All three reference arguments are kept alive, because each was passed only as a
				// raw handle.
				GC.KeepAlive (bitmap);
				GC.KeepAlive (matrix);
				GC.KeepAlive (clipRect);
			}
		}

		/// <summary>
		/// <para>Renders the page onto a Bitmap.</para>
		/// </summary>
		[global::Android.Runtime.RegisterAttribute ("renderPageBitmap", "(Landroid/graphics/Bitmap;IIIIZZ)V", "")]
		public unsafe void RenderPageBitmap (global::Android.Graphics.Bitmap? bitmap, int startX, int startY, int drawSizeX, int drawSizeY, bool renderAnnot, bool textMask)
		{
			// Offset-and-size overload: the bitmap is filled like RenderPage fills a Surface, and
			// textMask is an extra JNI boolean after renderAnnot.
			const string __id = "renderPageBitmap.(Landroid/graphics/Bitmap;IIIIZZ)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [7];
				__args [0] = new JniArgumentValue ((bitmap is null) ? IntPtr.Zero : ((global::Java.Lang.Object) bitmap).Handle);
				__args [1] = new JniArgumentValue (startX);
				__args [2] = new JniArgumentValue (startY);
				__args [3] = new JniArgumentValue (drawSizeX);
				__args [4] = new JniArgumentValue (drawSizeY);
				__args [5] = new JniArgumentValue (renderAnnot);
				__args [6] = new JniArgumentValue (textMask);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, __args);
			} finally {
				GC.KeepAlive (bitmap);
			}
		}

		/// <summary>
		/// Wraps PdfPage$Companion, the Kotlin companion object of PdfPage. It has its own _members
		/// table because JNI treats it as a separate class.
		/// </summary>
		[global::Android.Runtime.RegisterAttribute ("io/ixnotor/pdfiumandroid/PdfPage$Companion", DoNotGenerateAcw = true)]
		public sealed class Companion : global::Java.Lang.Object {
			internal static new IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			internal Companion (nint javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			/// <summary>
			/// The DefaultConstructorMarker parameter belongs to the Java constructor's signature.
			/// Kotlin passes null for it, and null is sent as a zero handle.
			/// </summary>
			[global::Android.Runtime.RegisterAttribute (".ctor", "(Lkotlin/jvm/internal/DefaultConstructorMarker;)V", "")]
			public unsafe Companion (global::Kotlin.Jvm.Internal.DefaultConstructorMarker? _constructor_marker)
				: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// Same guard as PdfPage's constructor: do nothing if a Java object is already
				// attached.
				if (Handle != IntPtr.Zero)
					return;

				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue ((_constructor_marker is null) ? IntPtr.Zero : ((global::Java.Lang.Object) _constructor_marker).Handle);
					// Same create, bind and finish sequence as PdfPage's constructor, with the
					// single marker argument.
					var __r = _members.InstanceMethods.StartCreateInstance ("(Lkotlin/jvm/internal/DefaultConstructorMarker;)V", this.GetType (), __args);
					SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
					_members.InstanceMethods.FinishCreateInstance ("(Lkotlin/jvm/internal/DefaultConstructorMarker;)V", this, __args);
				} finally {
					global::System.GC.KeepAlive (_constructor_marker);
				}
			}

			/// <summary>
			/// In JNI class names, the $ marks Companion as a nested class of PdfPage.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("io/ixnotor/pdfiumandroid/PdfPage$Companion", typeof (Companion));
		}
	}
}
