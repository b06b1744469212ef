/*
 * Lets .NET code create and catch the Java exception
 * io/ixnotor/pdfiumandroid/PdfPasswordException, which extends java.io.IOException, so callers can
 * tell a password-protected PDF apart from other I/O failures. Each public constructor builds the
 * Java object through the shared _members table. The internal constructor wraps an exception
 * object that already exists on the Java side.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace IO.Ixnotor.Pdfiumandroid
{
	/// <summary>
	/// <para>An IOException thrown when a PDF document is password-protected.</para>
	/// </summary>
	[global::Android.Runtime.RegisterAttribute ("io/ixnotor/pdfiumandroid/PdfPasswordException", DoNotGenerateAcw = true)]
	public sealed class PdfPasswordException : global::Java.IO.IOException {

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
		/// Adopts an existing Java exception reference, for example one caught from a Java call.
		/// Its ownership follows transfer.
		/// </summary>
		internal PdfPasswordException (nint javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		[global::Android.Runtime.RegisterAttribute (".ctor", "()V", "")]
		public unsafe PdfPasswordException ()
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle means a Java object is already attached, so no second exception
			// object is created.
			if (Handle != IntPtr.Zero)
				return;

			// The ()V constructor takes no arguments, so null is passed in place of an argument
			// array.
			var __r = _members.InstanceMethods.StartCreateInstance ("()V", this.GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		[global::Android.Runtime.RegisterAttribute (".ctor", "(Ljava/lang/String;)V", "")]
		public unsafe PdfPasswordException (global::System.String? msg)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			// The message becomes a Java string local reference. The finally block deletes that
			// reference once construction is over, while the exception keeps its own reference to
			// the text.
			var native_msg = global::Android.Runtime.JNIEnv.NewString (msg);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_msg);
				var __r = _members.InstanceMethods.StartCreateInstance ("(Ljava/lang/String;)V", this.GetType (), __args);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Ljava/lang/String;)V", this, __args);
			} finally {
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_msg);
			}
		}

		/// <summary>
		/// Shared lookup table for this exception class, used by both public constructors.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("io/ixnotor/pdfiumandroid/PdfPasswordException", typeof (PdfPasswordException));
	}
}
