// Stand-in for the Android platform: Android.Content (Context, Intent, shared preferences) and Android.Content.Res/PM.
using System.Collections.Concurrent;
using System.IO;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
	public enum FileCreationMode { Private = 0, Append = 32768 }
	public interface IDialogInterface : IJavaObject { void Dismiss(); }
	public interface IDialogInterfaceOnDismissListener : IJavaObject { void OnDismiss(IDialogInterface dialog); }

	/// <summary>A context: where the app's files, resources and services are; the host fills the static parts.</summary>
	public class Context : Java.Lang.Object
	{
		public const string AccessibilityService = "accessibility", InputMethodService = "input_method", NotificationService = "notification";
		/// <summary>Where the files live: the host sets it before the app starts.</summary>
		public static string DataDirectory = Path.Combine(Path.GetTempPath(), "android-data");
		/// <summary>The host's hook that starts the activity named by an intent (a request code, or -1).</summary>
		public static Action<Context, Intent, int> ActivityStarter;
		static readonly ConcurrentDictionary<string, object> _services = new();
		public Context() { }
		protected Context(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public virtual string PackageName => Android.App.Application.PackageNameValue;
		public virtual Context ApplicationContext => Android.App.Application.Context;
		public virtual Resources Resources => Resources.System;
		public virtual Resources.Theme Theme => Resources.System.DefaultTheme;
		public PM.Permission CheckSelfPermission(string permission) => global::AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, permission);
		public AssetManager Assets => Resources.Assets;
		public virtual PackageManager PackageManager => PackageManager.Instance;
		public ContentResolver ContentResolver { get; } = new();
		public Java.IO.File FilesDir => Dir("files");
		/// <summary>
		/// Always creates and returns a folder under DataDirectory; Android keeps this folder on
		/// shared storage and may return null when that storage is unavailable.
		/// </summary>
		public Java.IO.File GetExternalFilesDir(string type) => Dir(type == null ? "external" : Path.Combine("external", type));
		public Java.IO.File GetDir(string name, FileCreationMode mode) => Dir("app_" + name);
		static Java.IO.File Dir(string name) { var f = new Java.IO.File(Path.Combine(DataDirectory, name)); Directory.CreateDirectory(f.Path); return f; }
		public string GetString(int resId) => Resources.GetString(resId);
		/// <summary>
		/// Formats with .NET placeholders such as {0}; Android formats with Java specifiers such as
		/// %s or %1$s, which string.Format leaves in the text unchanged.
		/// </summary>
		public string GetString(int resId, params Java.Lang.Object[] args) => string.Format(Resources.GetString(resId), args);
		/// <summary>The host may register the services (by name) that the code asks for; the accessibility, input and notification managers are there by default.</summary>
		public static void RegisterService(string name, object service) => _services[name] = service;
		public object GetSystemService(string name) => _services.GetOrAdd(name, n => n switch { AccessibilityService => new Views.Accessibility.AccessibilityManager(), InputMethodService => new Views.InputMethods.InputMethodManager(), NotificationService => new App.NotificationManager(), _ => null });
		public TypedArray ObtainStyledAttributes(int[] attrs) => Theme.ObtainStyledAttributes(attrs);
		public TypedArray ObtainStyledAttributes(Util.IAttributeSet set, int[] attrs) => Theme.ObtainStyledAttributes(set, attrs, 0, 0);
		public void StartActivity(Type type) => StartActivity(new Intent(this, type));
		public virtual void StartActivity(Intent intent) => (ActivityStarter ?? throw new InvalidOperationException("No host starts activities."))(this, intent, -1);
		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);
	}
	/// <summary>
	/// Keeps the base context but forwards nothing to it: files, resources and services come from
	/// Context's shared defaults, unlike Android, where a ContextWrapper passes every call to its
	/// base context.
	/// </summary>
	public class ContextWrapper : Context { public ContextWrapper(Context baseContext) { BaseContext = baseContext; } public Context BaseContext { get; } }
	public class ContentResolver : Java.Lang.Object { }

	public class Intent : Java.Lang.Object
	{
		public const string ActionSend = "android.intent.action.SEND", ActionSendto = "android.intent.action.SENDTO", ActionView = "android.intent.action.VIEW";
		public const string ExtraCc = "android.intent.extra.CC", ExtraEmail = "android.intent.extra.EMAIL", ExtraSubject = "android.intent.extra.SUBJECT", ExtraText = "android.intent.extra.TEXT";
		Bundle _extras;
		public Intent() { }
		public Intent(Context packageContext, Type type) { PackageContext = packageContext; ComponentType = type; }
		public Intent(string action, Net.Uri uri) { Action = action; Data = uri; }
		public Intent(string action) { Action = action; }
		public Context PackageContext { get; }
		/// <summary>The activity type that the intent starts.</summary>
		public Type ComponentType { get; set; }
		public string Action { get; set; }
		public Net.Uri Data { get; set; }
		public ActivityFlags Flags { get; set; }
		public string Type { get; set; }
		public Intent SetType(string type) { Type = type; return this; }
		public Bundle Extras => _extras;
		Bundle E => _extras ??= new Bundle();
		public Intent PutExtra(string name, string value) { E.Put(name, value); return this; }
		public Intent PutExtra(string name, string[] value) { E.Put(name, value); return this; }
		public Intent PutExtra(string name, bool value) { E.Put(name, value); return this; }
		public Intent PutExtra(string name, int value) { E.Put(name, value); return this; }
		public Intent PutExtra(string name, int[] value) { E.Put(name, value); return this; }
		public Intent PutExtra(string name, long value) { E.Put(name, value); return this; }
		public Intent PutExtra(string name, long[] value) { E.Put(name, value); return this; }
		public Intent PutExtras(Bundle extras) { foreach (var k in extras.KeySet()) E.Put(k, extras.Get(k)); return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		public string GetStringExtra(string name) => _extras?.GetString(name);
		public bool GetBooleanExtra(string name, bool defaultValue) => _extras?.Get(name) is bool b ? b : defaultValue;
		public int GetIntExtra(string name, int defaultValue) => _extras?.Get(name) is int i ? i : defaultValue;
		public long GetLongExtra(string name, long defaultValue) => _extras?.Get(name) is long l ? l : defaultValue;
		public int[] GetIntArrayExtra(string name) => _extras?.Get(name) as int[];
		public long[] GetLongArrayExtra(string name) => _extras?.Get(name) as long[];
		public bool HasExtra(string name) => _extras?.ContainsKey(name) == true;
	}
	[Flags] public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x4000000, SingleTop = 0x20000000, NoAnimation = 0x10000, ClearTask = 0x8000 }

	public interface ISharedPreferences : IJavaObject { ISharedPreferencesEditor Edit(); string GetString(string key, string defValue); bool GetBoolean(string key, bool defValue); int GetInt(string key, int defValue); long GetLong(string key, long defValue); bool Contains(string key); }
	public interface ISharedPreferencesEditor : IJavaObject { ISharedPreferencesEditor PutString(string key, string value); ISharedPreferencesEditor PutBoolean(string key, bool value); ISharedPreferencesEditor PutInt(string key, int value); ISharedPreferencesEditor PutLong(string key, long value); ISharedPreferencesEditor Remove(string key); ISharedPreferencesEditor Clear(); bool Commit(); void Apply(); }
	/// <summary>Preferences kept per name for the life of the process; as on Android, read from DATA/shared_prefs/NAME.xml when first asked for and written back there on Commit/Apply (string, boolean, int and long entries).</summary>
	sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		static readonly ConcurrentDictionary<string, SharedPreferences> _all = new();
		readonly ConcurrentDictionary<string, object> _values = new();
		readonly string _file;
		SharedPreferences(string name)
		{
			_file = Path.Combine(Context.DataDirectory, "shared_prefs", name + ".xml");
			if (File.Exists(_file))
				foreach (var e in XDocument.Load(_file).Root.Elements())
					if ((string)e.Attribute("name") is { } key && (e.Name.LocalName switch { "string" => e.Value, "boolean" => (bool?)e.Attribute("value"), "int" => (int?)e.Attribute("value"), "long" => (long?)e.Attribute("value"), _ => (object)null }) is { } value)
						_values[key] = value;
		}
		internal static SharedPreferences Get(string name) => _all.GetOrAdd(name ?? "", n => new SharedPreferences(n));
		void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(_file));
			File.WriteAllText(_file, "<?xml version='1.0' encoding='utf-8' standalone='yes' ?>\n" + new XElement("map", _values.OrderBy(p => p.Key).Select(p => p.Value is string s
				? new XElement("string", new XAttribute("name", p.Key), s)
				: new XElement(p.Value switch { bool => "boolean", int => "int", _ => "long" }, new XAttribute("name", p.Key), new XAttribute("value", p.Value)))) + "\n");
		}
		T Read<T>(string key, T def) => _values.TryGetValue(key, out var v) && v is T t ? t : def;
		public ISharedPreferencesEditor Edit() => new Editor(this);
		public string GetString(string key, string defValue) => Read(key, defValue);
		public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
		public int GetInt(string key, int defValue) => Read(key, defValue);
		public long GetLong(string key, long defValue) => Read(key, defValue);
		public bool Contains(string key) => _values.ContainsKey(key);
		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferences _prefs; readonly List<Action<ConcurrentDictionary<string, object>>> _edits = new();
			public Editor(SharedPreferences prefs) { _prefs = prefs; }
			ISharedPreferencesEditor Add(Action<ConcurrentDictionary<string, object>> edit) { _edits.Add(edit); return this; }
			public ISharedPreferencesEditor PutString(string key, string value) => Add(d => { if (value == null) d.TryRemove(key, out _); else d[key] = value; });
			public ISharedPreferencesEditor PutBoolean(string key, bool value) => Add(d => d[key] = value);
			public ISharedPreferencesEditor PutInt(string key, int value) => Add(d => d[key] = value);
			public ISharedPreferencesEditor PutLong(string key, long value) => Add(d => d[key] = value);
			public ISharedPreferencesEditor Remove(string key) => Add(d => d.TryRemove(key, out _));
			public ISharedPreferencesEditor Clear() => Add(d => d.Clear());
			/// <summary>
			/// Runs the edits in the order they were added, so a Clear after a Put wipes that Put;
			/// Android performs Clear first, wherever it sits in the chain. The file is written
			/// before returning.
			/// </summary>
			public bool Commit() { lock (_prefs) { _edits.ForEach(e => e(_prefs._values)); _prefs.Save(); } _edits.Clear(); return true; }
			/// <summary>
			/// Writes synchronously through Commit; Android's Apply updates memory at once and
			/// writes the file in the background.
			/// </summary>
			public void Apply() => Commit();
		}
	}
}

namespace Android.Content.PM
{
	[Flags] public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400, ScreenLayout = 0x100, Keyboard = 0x10, KeyboardHidden = 0x20, UiMode = 0x200 }
	public enum Permission { Denied = -1, Granted = 0 }
	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Sensor = 4, UserLandscape = 11, UserPortrait = 12, FullUser = 13 }
	[Flags] public enum PackageInfoFlags { None = 0 }
	public class PackageInfo : Java.Lang.Object { public string PackageName { get; set; } public string VersionName { get; set; } public int VersionCode { get; set; } public long LongVersionCode { get; set; } }
	/// <summary>Answers the package's own version, which the host sets.</summary>
	public class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Instance = new();
		public static PackageInfo Info { get; set; } = new() { VersionName = "1.0", VersionCode = 1, LongVersionCode = 1 };
		/// <summary>
		/// Ignores the package name and flags and returns the same Info for any name; Android
		/// throws NameNotFoundException for a package that is not installed.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => Info;
		public PackageInfo GetPackageInfo(string packageName, int flags) => Info;
	}
}

namespace Android.Content.Res
{
	using System.Globalization;
	using Android.Util;
	public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }
	[Flags] public enum ScreenLayout { SizeMask = 0x0f, SizeSmall = 1, SizeNormal = 2, SizeLarge = 3, SizeXlarge = 4 }
	public class Configuration : Java.Lang.Object { public Orientation Orientation { get; set; } = Orientation.Portrait; public ScreenLayout ScreenLayout { get; set; } = ScreenLayout.SizeNormal; public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default; public float FontScale { get; set; } = 1; }
	public class ColorStateList : Java.Lang.Object
	{
		public ColorStateList(int[][] states, int[] colors) { States = states; Colors = colors; }
		public int[][] States { get; } public int[] Colors { get; }
		public int DefaultColor => Colors.Length > 0 ? Colors[^1] : 0;
		public static ColorStateList ValueOf(Graphics.Color color) => new(new[] { Array.Empty<int>() }, new int[] { color });
		public int GetColorForState(int[] stateSet, int defaultColor) { for (var i = 0; i < States.Length; i++) if (States[i].All(s => s > 0 ? stateSet.Contains(s) : !stateSet.Contains(-s))) return Colors[i]; return defaultColor; }
	}
	/// <summary>Opens the app's assets from a folder the host names.</summary>
	public class AssetManager : Java.Lang.Object
	{
		public static string Root { get; set; } = "Assets";
		public Stream Open(string fileName) => File.OpenRead(Path.Combine(Root, fileName));
		public string[] List(string path) => Directory.Exists(Path.Combine(Root, path)) ? Directory.GetFileSystemEntries(Path.Combine(Root, path)).Select(Path.GetFileName).ToArray() : Array.Empty<string>();
	}
	/// <summary>The app's resource values by id (filled by the host from the generated tables) and the display.</summary>
	public class Resources : Java.Lang.Object
	{
		public static readonly Resources System = new();
		/// <summary>Values by resource id: string, int (integer, color), float (dimension in px), bool.</summary>
		public static readonly ConcurrentDictionary<int, object> Values = new();
		/// <summary>Ids by "type/name" (e.g. "id/toolbar").</summary>
		public static readonly ConcurrentDictionary<string, int> Names = new();
		public sealed class NotFoundException : Java.Lang.RuntimeException { public NotFoundException(string message) : base(message) { } }
		internal readonly Theme DefaultTheme;
		public Resources() { DefaultTheme = new Theme(this); }
		public DisplayMetrics DisplayMetrics { get; } = new();
		public Configuration Configuration { get; } = new();
		public AssetManager Assets { get; } = new();
		object Value(int id) => Values.TryGetValue(id, out var v) ? v : throw new NotFoundException($"Resource ID #0x{id:x}");
		public string GetString(int id) => Value(id).ToString();
		public int GetInteger(int id) => Convert.ToInt32(Value(id), CultureInfo.InvariantCulture);
		public bool GetBoolean(int id) => Convert.ToBoolean(Value(id), CultureInfo.InvariantCulture);
		public int GetColor(int id, Theme theme) => Convert.ToInt32(Value(id), CultureInfo.InvariantCulture);
		public float GetDimension(int id) => Convert.ToSingle(Value(id), CultureInfo.InvariantCulture);
		/// <summary>
		/// Math.Round rounds halves to even, so 2.5 px gives 2 and 0.3 px gives 0; Android rounds
		/// halves up and makes any non-zero size at least one pixel, giving 3 and 1.
		/// </summary>
		public int GetDimensionPixelSize(int id) => (int)Math.Round(GetDimension(id));
		public int GetDimensionPixelOffset(int id) => (int)GetDimension(id);
		public int GetIdentifier(string name, string defType, string defPackage) => Names.TryGetValue($"{defType}/{name}", out var id) ? id : 0;
		public string GetResourceEntryName(int id) => Names.FirstOrDefault(p => p.Value == id).Key?.Split('/')[1] ?? throw new NotFoundException($"Resource ID #0x{id:x}");

		public sealed class Theme : Java.Lang.Object
		{
			readonly Resources _resources;
			internal Theme(Resources resources) { _resources = resources; }
			public List<int> AppliedStyles { get; } = new();
			/// <summary>
			/// Only records the style id and ignores force; Android copies the style's attribute
			/// values into the theme.
			/// </summary>
			public void ApplyStyle(int resId, bool force) => AppliedStyles.Add(resId);
			/// <summary>Theme attributes: none are set, every read answers its default.</summary>
			public TypedArray ObtainStyledAttributes(int[] attrs) => new(_resources, attrs, null);
			/// <summary>The layout's values for the styleable's attributes, in the styleable's order.</summary>
			public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes) => new(_resources, attrs, set);
			/// <summary>
			/// Always false, so no theme attribute resolves here; Android fills outValue and
			/// returns true when the theme defines the attribute.
			/// </summary>
			public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs) => false;
		}
	}
	public class TypedArray : Java.Lang.Object
	{
		readonly Resources _resources; readonly string[] _values;
		internal TypedArray(Resources resources, int[] attrs, IAttributeSet set)
		{
			_resources = resources; _values = new string[attrs.Length];
			for (var i = 0; set != null && i < set.AttributeCount; i++) { var k = Array.IndexOf(attrs, set.GetAttributeNameResource(i)); if (k >= 0) _values[k] = set.GetAttributeValue(i); }
		}
		public int Length() => _values.Length;
		public bool HasValue(int index) => _values[index] != null;
		/// <summary>A "@type/name" reference, resolved by name.</summary>
		int? Reference(string v) => v != null && v.StartsWith('@') && Resources.Names.TryGetValue(v.TrimStart('@', '+'), out var id) ? id : null;
		public string GetString(int index) { var v = _values[index]; return Reference(v) is int id ? _resources.GetString(id) : v; }
		public bool GetBoolean(int index, bool defValue) => _values[index] == null ? defValue : Reference(_values[index]) is int id ? _resources.GetBoolean(id) : bool.Parse(_values[index]);
		public int GetInt(int index, int defValue) => _values[index] == null ? defValue : int.TryParse(_values[index], NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : defValue;
		public int GetInteger(int index, int defValue) => _values[index] == null ? defValue : Reference(_values[index]) is int id ? _resources.GetInteger(id) : GetInt(index, defValue);
		public int GetResourceId(int index, int defValue) => Reference(_values[index]) ?? defValue;
		public int GetColor(int index, int defValue) => _values[index] == null ? defValue : Reference(_values[index]) is int id ? _resources.GetColor(id, null) : Graphics.Color.ParseColor(_values[index]);
		public float GetDimension(int index, float defValue)
		{
			var v = _values[index];
			if (v == null) return defValue;
			if (Reference(v) is int id) return _resources.GetDimension(id);
			var unit = new string(v.SkipWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
			var n = float.Parse(v.Substring(0, v.Length - unit.Length), CultureInfo.InvariantCulture);
			// sp is scaled by Density alone, and pt, in and mm come back unconverted; Android
			// scales sp by density times font scale and converts pt, in and mm, so "12sp" at
			// density 2 and FontScale 1.5 gives 24 here and 36 on Android.
			return unit is "dp" or "dip" or "sp" ? n * _resources.DisplayMetrics.Density : n;
		}
		public int GetDimensionPixelSize(int index, int defValue) => (int)Math.Round(GetDimension(index, defValue));
		public void Recycle() { }
	}
}
