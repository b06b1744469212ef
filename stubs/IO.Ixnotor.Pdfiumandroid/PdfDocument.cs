// Stand-in for the binding's PdfDocument and its companions (absent from this part): plain peers, no Pdfium behind them.
using System;
using Android.Runtime;

namespace IO.Ixnotor.Pdfiumandroid
{
	/// <summary>A document without a renderer: every page it opens is an empty A4 page (595 × 842 points).</summary>
	[Register ("io/ixnotor/pdfiumandroid/PdfDocument", DoNotGenerateAcw = true)]
	public sealed class PdfDocument : global::Java.Lang.Object, global::Java.IO.ICloseable
	{
		internal PdfDocument (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { }

		public bool IsClosed { get; private set; }

		public PdfPage OpenPage (int index)
		{
			if (IsClosed)
				throw new global::Java.Lang.Exception ("IllegalStateException: Already closed");
			var page = new PdfPage (this, index, 0, null);
			global::Java.Interop.JniPeerMembers.JniInstanceMethods.SetValue (page, "PageWidthPoint", 595);
			global::Java.Interop.JniPeerMembers.JniInstanceMethods.SetValue (page, "PageHeightPoint", 842);
			return page;
		}

		/// <summary>
		/// Only marks the document closed; there is no native Pdfium document to release, unlike
		/// the bound class, whose Close frees it.
		/// </summary>
		public void Close () => IsClosed = true;

		protected override void Dispose (bool disposing) => Close ();

		[Register ("io/ixnotor/pdfiumandroid/PdfDocument$Bookmark", DoNotGenerateAcw = true)]
		public sealed class Bookmark : global::Java.Lang.Object { internal Bookmark (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { } }

		[Register ("io/ixnotor/pdfiumandroid/PdfDocument$Link", DoNotGenerateAcw = true)]
		public sealed class Link : global::Java.Lang.Object { internal Link (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { } }

		[Register ("io/ixnotor/pdfiumandroid/PdfDocument$Meta", DoNotGenerateAcw = true)]
		public sealed class Meta : global::Java.Lang.Object { internal Meta (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { } }

		[Register ("io/ixnotor/pdfiumandroid/PdfDocument$PageCount", DoNotGenerateAcw = true)]
		public sealed class PageCount : global::Java.Lang.Object { internal PageCount (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { } }
	}

	[Register ("io/ixnotor/pdfiumandroid/PdfTextPage", DoNotGenerateAcw = true)]
	public sealed class PdfTextPage : global::Java.Lang.Object, global::Java.IO.ICloseable
	{
		internal PdfTextPage (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { }
		/// <summary>
		/// Empty body: nothing is released here, whereas the bound text page's Close frees its
		/// native text page.
		/// </summary>
		public void Close () { }
	}
}

namespace IO.Ixnotor.Pdfiumandroid.Util
{
	[Register ("io/ixnotor/pdfiumandroid/util/LoggerInterface", "", "")]
	public interface ILoggerInterface : IJavaObject { }

	[Register ("io/ixnotor/pdfiumandroid/util/Size", DoNotGenerateAcw = true)]
	public sealed class Size : global::Java.Lang.Object { internal Size (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { } }
}
