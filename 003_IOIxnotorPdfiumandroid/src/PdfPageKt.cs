/*
 * Gives .NET a typed wrapper for the Java class io/ixnotor/pdfiumandroid/PdfPageKt that carries
 * only the peer plumbing and exposes no Java methods. Because its only constructor is internal,
 * instances come only from wrapping existing Java references.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace IO.Ixnotor.Pdfiumandroid
{
	[global::Android.Runtime.RegisterAttribute ("io/ixnotor/pdfiumandroid/PdfPageKt", DoNotGenerateAcw = true)]
	public sealed class PdfPageKt : global::Java.Lang.Object {

		/// <summary>
		/// JNI class handle resolved through _members, for class-level lookups by code in this
		/// assembly.
		/// </summary>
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

		/// <summary>
		/// The only way to build this wrapper is to adopt an existing Java reference, taking it
		/// over or not according to transfer.
		/// </summary>
		internal PdfPageKt (nint javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Lookup table keyed by the Java class name that the JniPeerMembers and Threshold
		/// overrides above report.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("io/ixnotor/pdfiumandroid/PdfPageKt", typeof (PdfPageKt));
	}
}
