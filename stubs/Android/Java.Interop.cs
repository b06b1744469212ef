// Stand-in for the Android platform: JNI plumbing (Android.Runtime, Java.Interop) without a Java VM; handles name managed peers.
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Android.Runtime;

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
	public interface IJavaObject : IDisposable { IntPtr Handle { get; } }
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name) { Name = name; }
		public RegisterAttribute(string name, string signature, string connector) : this(name) { Signature = signature; Connector = connector; }
		public string Name { get; } public string Signature { get; set; } public string Connector { get; set; } public bool DoNotGenerateAcw { get; set; } public int ApiSince { get; set; }
	}
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
	public sealed class GeneratedEnumAttribute : Attribute { }
	public class XAPeerMembers : Java.Interop.JniPeerMembers { public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType) { } }

	/// <summary>The handle table: every handle names a managed object (a peer, a string, an array).</summary>
	public static class JNIEnv
	{
		static long _last;
		static readonly ConcurrentDictionary<IntPtr, object> _objects = new();
		internal static IntPtr Register(object value) { if (value == null) return IntPtr.Zero; var h = (IntPtr)Interlocked.Increment(ref _last); _objects[h] = value; return h; }
		internal static void Bind(IntPtr handle, object value) { if (handle != IntPtr.Zero) _objects[handle] = value; }
		internal static object Lookup(IntPtr handle) => handle != IntPtr.Zero && _objects.TryGetValue(handle, out var o) ? o : null;
		/// <summary>
		/// Registers the managed string and returns its table handle, not a JNI local reference to
		/// a java.lang.String as in Xamarin.Android.
		/// </summary>
		public static IntPtr NewString(string value) => Register(value);
		/// <summary>
		/// The ownership argument is ignored, so TransferLocalRef does not remove the handle,
		/// whereas Xamarin.Android would delete that reference.
		/// </summary>
		public static string GetString(IntPtr handle, JniHandleOwnership transfer) => Lookup(handle)?.ToString();
		public static IntPtr NewArray<T>(T[] array) => Register(array?.Clone());
		public static void CopyArray<T>(IntPtr src, T[] dest) { if (Lookup(src) is T[] a) Array.Copy(a, dest, Math.Min(a.Length, dest.Length)); }
		public static Array GetArray(IntPtr handle, JniHandleOwnership transfer, Type elementType) => Lookup(handle) as Array;
		/// <summary>
		/// A Java object peer's entry is kept, so its handle still resolves after this call; other
		/// values are dropped.
		/// </summary>
		public static void DeleteLocalRef(IntPtr handle) { if (handle != IntPtr.Zero && Lookup(handle) is not IJavaObject) _objects.TryRemove(handle, out _); }
		public static IntPtr ToLocalJniHandle(IJavaObject value) => value?.Handle ?? IntPtr.Zero;
	}
	/// <summary>
	/// Returns the delegate unchanged, whereas Xamarin.Android wraps it so exceptions are caught at
	/// the JNI boundary.
	/// </summary>
	public static class JNINativeWrapper { public static Delegate CreateDelegate(Delegate dlg) => dlg; }
	public class JavaList<T> : List<T>
	{
		public static IList<T> FromJniHandle(IntPtr handle, JniHandleOwnership transfer) => JNIEnv.Lookup(handle) switch { IList<T> l => l, System.Collections.IEnumerable e => e.OfType<T>().ToList(), _ => null };
	}
	public class JavaDictionary<K, V> : Dictionary<K, V>
	{
		public static IntPtr ToLocalJniHandle(IDictionary<K, V> dictionary) => JNIEnv.Register(dictionary);
	}
}

namespace Java.Interop
{
	public interface IJavaPeerable : IDisposable { JniObjectReference PeerReference { get; } JniPeerMembers JniPeerMembers { get; } }
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
	public sealed class ExportAttribute : Attribute { public ExportAttribute() { } public ExportAttribute(string name) { Name = name; } public string Name { get; } }
	public readonly struct JniObjectReference { public JniObjectReference(IntPtr handle) { Handle = handle; } public IntPtr Handle { get; } public bool IsValid => Handle != IntPtr.Zero; }
	[StructLayout(LayoutKind.Sequential)]
	public readonly struct JniArgumentValue
	{
		readonly long _l; readonly double _d; readonly IntPtr _h;
		public JniArgumentValue(bool value) { _l = value ? 1 : 0; _d = _l; _h = IntPtr.Zero; }
		public JniArgumentValue(int value) { _l = value; _d = value; _h = IntPtr.Zero; }
		public JniArgumentValue(long value) { _l = value; _d = value; _h = IntPtr.Zero; }
		public JniArgumentValue(float value) { _l = (long)value; _d = value; _h = IntPtr.Zero; }
		public JniArgumentValue(double value) { _l = (long)value; _d = value; _h = IntPtr.Zero; }
		public JniArgumentValue(IntPtr value) { _l = 0; _d = 0; _h = value; }
		internal long Int64 => _l; internal IntPtr Handle => _h;
	}
	public sealed class JniType { internal JniType(string name) { Name = name; PeerReference = new JniObjectReference(JNIEnv.NewString(name)); } public string Name { get; } public JniObjectReference PeerReference { get; } }
	public class JniPeerMembers
	{
		public JniPeerMembers(string jniPeerTypeName, Type managedPeerType) { JniPeerType = new JniType(jniPeerTypeName); ManagedPeerType = managedPeerType; InstanceMethods = new JniInstanceMethods(); }
		public JniType JniPeerType { get; } public Type ManagedPeerType { get; } public JniInstanceMethods InstanceMethods { get; }

		/// <summary>No Java VM: a bound object keeps what its setters are given and its getters hand it back; any other call answers the default.</summary>
		public sealed unsafe class JniInstanceMethods
		{
			static readonly ConditionalWeakTable<IJavaPeerable, ConcurrentDictionary<string, JniArgumentValue>> _fields = new();
			static string Property(string id, string prefix) { var name = id.Split('.')[0]; return name.StartsWith(prefix) && name.Length > prefix.Length ? name.Substring(prefix.Length) : null; }
			static JniArgumentValue Get(string id, IJavaPeerable self)
			{
				var p = Property(id, "get") ?? Property(id, "is");
				return p != null && _fields.TryGetValue(self, out var f) && f.TryGetValue(p, out var v) ? v : default;
			}
			static void Set(string id, IJavaPeerable self, JniArgumentValue* args)
			{
				var p = Property(id, "set");
				// Records only a void setter with at most one ';' in its signature, and keeps only
				// its first argument; no Java method runs.
				if (p != null && args != null && id.Contains(")V") && id.IndexOf(';') == id.LastIndexOf(';')) _fields.GetOrCreateValue(self)[p] = args[0];
			}
			/// <summary>
			/// No Java object is made: the handle names the declaring Type, and
			/// FinishCreateInstance does nothing.
			/// </summary>
			public JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters) => new JniObjectReference(JNIEnv.Register(declaringType));
			public void FinishCreateInstance(string constructorSignature, IJavaPeerable self, JniArgumentValue* parameters) { }
			public void InvokeAbstractVoidMethod(string id, IJavaPeerable self, JniArgumentValue* args) => Set(id, self, args);
			public void InvokeVirtualVoidMethod(string id, IJavaPeerable self, JniArgumentValue* args) => Set(id, self, args);
			public void InvokeNonvirtualVoidMethod(string id, IJavaPeerable self, JniArgumentValue* args) => Set(id, self, args);
			/// <summary>
			/// Answers what a matching setter or SetValue stored, else false or 0, rather than
			/// calling into Java.
			/// </summary>
			public bool InvokeVirtualBooleanMethod(string id, IJavaPeerable self, JniArgumentValue* args) => Get(id, self).Int64 != 0;
			public int InvokeVirtualInt32Method(string id, IJavaPeerable self, JniArgumentValue* args) => (int)Get(id, self).Int64;
			public int InvokeNonvirtualInt32Method(string id, IJavaPeerable self, JniArgumentValue* args) => (int)Get(id, self).Int64;
			public long InvokeNonvirtualInt64Method(string id, IJavaPeerable self, JniArgumentValue* args) => Get(id, self).Int64;
			public JniObjectReference InvokeVirtualObjectMethod(string id, IJavaPeerable self, JniArgumentValue* args) => Object(id, self);
			public JniObjectReference InvokeNonvirtualObjectMethod(string id, IJavaPeerable self, JniArgumentValue* args) => Object(id, self);
			/// <summary>A getter hands back what was set; any other call returning a bound class hands back a new, empty one.</summary>
			static JniObjectReference Object(string id, IJavaPeerable self)
			{
				if (Property(id, "get") != null || Property(id, "is") != null) return new JniObjectReference(Get(id, self).Handle);
				var ret = id.Substring(id.LastIndexOf(')') + 1);
				var type = ret.StartsWith('L') ? BoundType(ret.Substring(1).TrimEnd(';')) : null;
				if (type == null || type.IsAbstract) return default;
				var peer = (IJavaObject)Activator.CreateInstance(type, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
				return new JniObjectReference(peer.Handle);
			}
			/// <summary>Sets what a bound object's getter of that name (e.g. "PageWidthPoint") hands back.</summary>
			public static void SetValue(IJavaPeerable self, string property, long value) => _fields.GetOrCreateValue(self)[property] = new JniArgumentValue(value);
			static readonly ConcurrentDictionary<string, Type> _bound = new();
			static Type BoundType(string jniName) => _bound.GetOrAdd(jniName, n => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
				.FirstOrDefault(t => t.GetCustomAttributes(typeof(RegisterAttribute), false).OfType<RegisterAttribute>().Any(r => r.Name == n) && t.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(IntPtr), typeof(JniHandleOwnership) }, null) != null));
		}
	}
}

namespace Java.Lang
{
	using Java.Interop;
	public class Object : IJavaObject, IJavaPeerable
	{
		IntPtr _handle;
		public Object() { }
		public Object(IntPtr handle, JniHandleOwnership transfer) { SetHandle(handle, transfer); }
		/// <summary>A peer made on the managed side gets its handle on first use.</summary>
		public IntPtr Handle { get { if (_handle == IntPtr.Zero) SetHandle(JNIEnv.Register(this), JniHandleOwnership.DoNotTransfer); return _handle; } }
		public JniObjectReference PeerReference => new(Handle);
		public virtual JniPeerMembers JniPeerMembers => null;
		protected virtual IntPtr ThresholdClass => IntPtr.Zero;
		protected virtual Type ThresholdType => GetType();
		protected void SetHandle(IntPtr value, JniHandleOwnership transfer) { _handle = value; JNIEnv.Bind(value, this); }
		/// <summary>
		/// Finds only a peer already registered under the handle; an unknown handle gives null,
		/// whereas Xamarin.Android makes a new managed wrapper for it.
		/// </summary>
		public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class => JNIEnv.Lookup(handle) as T;
		public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class => JNIEnv.Lookup(handle) as T;
		/// <summary>
		/// The handle stays in the table and Lookup still returns the peer, whereas Xamarin.Android
		/// releases the Java reference.
		/// </summary>
		public void Dispose() { Dispose(true); Disposed = true; GC.SuppressFinalize(this); }
		protected virtual void Dispose(bool disposing) { }
		/// <summary>The managed peer was disposed: Android's calls to the object no longer reach it.</summary>
		internal bool Disposed { get; private set; }
		public static implicit operator Object(string value) => value == null ? null : new String(value);
		public static implicit operator Object(int value) => new Integer(value);
		public static implicit operator Object(long value) => new Long(value);
	}
	public class Throwable : System.Exception, IJavaObject, IJavaPeerable
	{
		IntPtr _handle;
		public Throwable() { }
		public Throwable(string message) : base(message) { }
		public Throwable(IntPtr handle, JniHandleOwnership transfer) { SetHandle(handle, transfer); }
		public IntPtr Handle { get { if (_handle == IntPtr.Zero) SetHandle(JNIEnv.Register(this), JniHandleOwnership.DoNotTransfer); return _handle; } }
		public JniObjectReference PeerReference => new(Handle);
		public virtual JniPeerMembers JniPeerMembers => null;
		protected virtual IntPtr ThresholdClass => IntPtr.Zero;
		protected virtual Type ThresholdType => GetType();
		protected void SetHandle(IntPtr value, JniHandleOwnership transfer) { _handle = value; JNIEnv.Bind(value, this); }
		public void Dispose() { GC.SuppressFinalize(this); }
	}
	public class Exception : Throwable { public Exception() { } public Exception(string message) : base(message) { } public Exception(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { } }
	public class RuntimeException : Exception { public RuntimeException() { } public RuntimeException(string message) : base(message) { } public RuntimeException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { } }
	public class OutOfMemoryError : Throwable { public OutOfMemoryError() { } public OutOfMemoryError(string message) : base(message) { } }
	public interface ICharSequence : IJavaObject { string ToString(); }
	public interface IRunnable : IJavaObject { void Run(); }
	public class Runnable : Object, IRunnable { readonly Action _handler; public Runnable(Action handler) { _handler = handler; } public virtual void Run() => _handler?.Invoke(); }
	public sealed class String : Object, ICharSequence { readonly string _value; public String(string value) { _value = value; } public override string ToString() => _value; }
	public sealed class Integer : Object { public Integer(int value) { Value = value; } public int Value { get; } public int IntValue() => Value; public override string ToString() => Value.ToString(); public override bool Equals(object o) => o is Integer i && i.Value == Value; public override int GetHashCode() => Value; }
	/// <summary>
	/// Equals is not overridden, so two Longs of equal value are unequal here, unlike
	/// Xamarin.Android, where Equals calls Java's value-comparing equals.
	/// </summary>
	public sealed class Long : Object { public Long(long value) { Value = value; } public long Value { get; } public long LongValue() => Value; public override string ToString() => Value.ToString(); }
	public sealed class Class : Object
	{
		Class(Type type) { Type = type; }
		internal Type Type { get; }
		public static Class FromType(Type type) => new(type);
		/// <summary>
		/// Gives the .NET assembly-qualified name, not the Java class name that Class.getName
		/// returns.
		/// </summary>
		public string Name => Type.AssemblyQualifiedName;
		public Reflect.Field GetDeclaredField(string name) => new(Type, name);
	}
}

namespace Java.Lang.Reflect
{
	using System.Reflection;
	/// <summary>Reads and writes the managed field or property of that name.</summary>
	public sealed class Field : Java.Lang.Object
	{
		readonly MemberInfo _member;
		/// <summary>
		/// Unlike Java's getDeclaredField, this ignores case, also matches a property, and throws
		/// Java.Lang.Exception instead of NoSuchFieldException.
		/// </summary>
		internal Field(Type type, string name) { const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase; _member = (MemberInfo)type.GetField(name, all) ?? type.GetProperty(name, all) ?? throw new Java.Lang.Exception("NoSuchFieldException: " + name); }
		/// <summary>
		/// Never checked: Set below writes private members whatever this holds, whereas Java throws
		/// IllegalAccessException.
		/// </summary>
		public bool Accessible { get; set; }
		public void Set(Java.Lang.Object obj, Java.Lang.Object value)
		{
			if (_member is FieldInfo f) f.SetValue(obj, value); else if (_member is PropertyInfo p && p.CanWrite) p.SetValue(obj, value);
		}
	}
}

namespace Java.Lang.Annotation { public interface IAnnotation : IJavaObject { } }
namespace Java.IO
{
	using Java.Interop;
	public interface ICloseable : IJavaObject { void Close(); }
	public class IOException : Java.Lang.Exception { public IOException() { } public IOException(string message) : base(message) { } public IOException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { } }
}

namespace Kotlin.Coroutines { public interface IContinuation : IJavaObject { } }
namespace Kotlin.Jvm.Internal { public sealed class DefaultConstructorMarker : Java.Lang.Object { } }

// The JNI marshal delegates that generated bindings name.
public delegate int _JniMarshal_PP_I(IntPtr jnienv, IntPtr klass);
public delegate IntPtr _JniMarshal_PP_L(IntPtr jnienv, IntPtr klass);
public delegate bool _JniMarshal_PP_Z(IntPtr jnienv, IntPtr klass);
public delegate void _JniMarshal_PPI_V(IntPtr jnienv, IntPtr klass, int p0);
public delegate IntPtr _JniMarshal_PPI_L(IntPtr jnienv, IntPtr klass, int p0);
public delegate void _JniMarshal_PPZ_V(IntPtr jnienv, IntPtr klass, bool p0);
public delegate void _JniMarshal_PPII_V(IntPtr jnienv, IntPtr klass, int p0, int p1);
public delegate void _JniMarshal_PPIL_V(IntPtr jnienv, IntPtr klass, int p0, IntPtr p1);
