// Stand-in for the Android device: reads the app's own resources (manifest, values, layouts, menus) and inflates views and menus from them.
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace DeviceStandIn
{
	/// <summary>The app's resources: ids by name from the generated designer class, values from Resources/values, views and menus from Resources/layout and menu.</summary>
	public static class AppResources
	{
		static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
		static readonly Dictionary<string, Type> _types = new();
		static string _folder;
		/// <summary>View id → its name in the layouts ("toolbar").</summary>
		public static readonly Dictionary<int, string> IdNames = new();

		/// <summary>Reads the app's folder (AndroidManifest.xml, Resources/) with the designer's ResourceConstant type; sets the package name and version, and the inflaters' builders.</summary>
		public static void Load(string appFolder, Type resourceConstant)
		{
			_folder = Path.Combine(appFolder, "Resources");
			foreach (var kind in resourceConstant.GetNestedTypes())
			{
				var type = kind.Name switch { "Animation" => "anim", "Attribute" => "attr", "Dimension" => "dimen", "Boolean" => "bool", _ => kind.Name.ToLowerInvariant() };
				foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
					Resources.Names[$"{type}/{f.Name}"] = (int)f.GetRawConstantValue();
			}
			foreach (var (key, id) in Resources.Names) if (key.StartsWith("id/")) IdNames[id] = key[3..];
			// The platform's own dimension that the app looks up by name (package "android"): the status bar, 24dp.
			Resources.Values[Resources.Names["dimen/status_bar_height"] = 0x01050000] = 24 * Resources.System.DisplayMetrics.Density;
			foreach (var file in Directory.GetFiles(Path.Combine(_folder, "values"), "*.xml"))
				foreach (var e in XDocument.Load(file).Root.Elements())
					if (Id(e.Name.LocalName, (string)e.Attribute("name")) is int id && !e.HasElements) Resources.Values[id] = Value(e.Name.LocalName, e.Value.Trim());
			// A file resource's value is its path in the package, as Android answers GetString for it ("res/drawable/x.xml").
			foreach (var file in Directory.GetDirectories(_folder).Where(d => Path.GetFileName(d) != "values").SelectMany(Directory.GetFiles))
				if (Id(Path.GetFileName(Path.GetDirectoryName(file)), Path.GetFileNameWithoutExtension(file)) is int id) Resources.Values.TryAdd(id, $"res/{Path.GetFileName(Path.GetDirectoryName(file))}/{Path.GetFileName(file)}");
			var manifest = XDocument.Load(Path.Combine(appFolder, "AndroidManifest.xml")).Root;
			Android.App.Application.SetPackageName((string)manifest.Attribute("package"));
			var code = int.Parse((string)manifest.Attribute(AndroidNs + "versionCode") ?? "1", CultureInfo.InvariantCulture);
			PackageManager.Info = new PackageInfo { PackageName = (string)manifest.Attribute("package"), VersionName = (string)manifest.Attribute(AndroidNs + "versionName"), VersionCode = code, LongVersionCode = code };
			LayoutInflater.Builder = Inflate;
			MenuInflater.Builder = InflateMenu;
		}

		static int? Id(string type, string name) => name != null && Resources.Names.TryGetValue($"{type}/{name.Replace('.', '_')}", out var id) ? id : null;
		static object Value(string type, string text) => type switch
		{
			"integer" => int.Parse(text, CultureInfo.InvariantCulture),
			"bool" => bool.Parse(text),
			"dimen" => Dimension(text),
			"color" => (int)Android.Graphics.Color.ParseColor(text),
			_ => text,
		};
		static float Dimension(string text)
		{
			var unit = new string(text.SkipWhile(c => char.IsDigit(c) || c is '.' or '-').ToArray());
			var n = float.Parse(text[..^unit.Length], CultureInfo.InvariantCulture);
			return unit is "dp" or "dip" or "sp" ? n * Resources.System.DisplayMetrics.Density : n;
		}
		/// <summary>"@type/name" → the resource id, or null.</summary>
		static int? Reference(string v) => v != null && v.StartsWith('@') && !v.StartsWith("@android:") && v.IndexOf('/') is var i and > 0 ? Id(v[1..i].TrimStart('+'), v[(i + 1)..]) : null;
		static string Text(string v) => Reference(v) is int id && Resources.Values.TryGetValue(id, out var s) ? s.ToString() : v;
		static XDocument Document(string type, int id) => XDocument.Load(Path.Combine(_folder, type, (Resources.Names.FirstOrDefault(p => p.Value == id && p.Key.StartsWith(type + "/")).Key ?? throw new Resources.NotFoundException($"{type} #0x{id:x}"))[(type.Length + 1)..] + ".xml"));

		/// <summary>Builds a layout's views: each element by its type's (Context, IAttributeSet) constructor, with its id, size and the few attributes the views read.</summary>
		public static View Inflate(Context context, int layoutId, ViewGroup parent) => Build(context, Document("layout", layoutId).Root, parent);

		static View Build(Context context, XElement e, ViewGroup parent)
		{
			if (e.Name.LocalName == "include") return Build(context, Document("layout", Reference((string)e.Attribute("layout")).Value).Root, parent);
			var attrs = new AttributeSet(e);
			var type = ViewType(e.Name.LocalName);
			View view;
			try { view = (View)(type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }) is { } c ? c.Invoke(new object[] { context, attrs }) : Activator.CreateInstance(type, context)); }
			catch (TargetInvocationException x) { throw new InvalidOperationException($"Inflating <{e.Name.LocalName}>: {x.InnerException?.Message}", x.InnerException); }
			if (Reference((string)e.Attribute(AndroidNs + "id")) is int id) view.Id = id;
			// As Android does for android:onClick, a tap calls the context's public method of that name with the view.
			if ((string)e.Attribute(AndroidNs + "onClick") is string handler) { view.Clickable = true; view.Click += (_, _) => context.GetType().GetMethod(handler, new[] { typeof(View) }).Invoke(context, new object[] { view }); }
			view.LayoutParameters = LayoutParams(parent, e);
			if (Enum.TryParse<ViewStates>((string)e.Attribute(AndroidNs + "visibility"), true, out var visibility)) view.Visibility = visibility;
			if (view is LinearLayout linear && (string)e.Attribute(AndroidNs + "orientation") == "vertical") linear.Orientation = Android.Widget.Orientation.Vertical;
			if (view is TextView text)
			{
				if (e.Attribute(AndroidNs + "text") is { } t) text.Text = Text(t.Value);
				if (e.Attribute(AndroidNs + "hint") is { } h) text.Hint = Text(h.Value);
				if ((string)e.Attribute(AndroidNs + "imeOptions") is string ime && Enum.TryParse<ImeAction>(ime.Replace("action", ""), true, out var action)) text.ImeOptions = action;
				if ((string)e.Attribute(AndroidNs + "singleLine") == "true") text.SetSingleLine(true);
			}
			if (view is ViewGroup group)
				foreach (var child in e.Elements())
				{
					var v = Build(context, child, group);
					if (v.Parent == null) group.AddView(v, v.LayoutParameters);
				}
			return view;
		}

		static ViewGroup.LayoutParams LayoutParams(ViewGroup parent, XElement e)
		{
			int Size(string name) => (string)e.Attribute(AndroidNs + name) switch
			{
				"match_parent" or "fill_parent" or null => ViewGroup.LayoutParams.MatchParent,
				"wrap_content" => ViewGroup.LayoutParams.WrapContent,
				var v => (int)Math.Round(Reference(v) is int id ? Convert.ToSingle(Resources.Values[id], CultureInfo.InvariantCulture) : Dimension(v)),
			};
			int width = Size("layout_width"), height = Size("layout_height");
			for (var t = parent?.GetType(); t != null && t != typeof(View); t = t.BaseType)
				if (t.GetNestedType("LayoutParams")?.GetConstructor(new[] { typeof(int), typeof(int) }) is { } c)
				{
					var lp = (ViewGroup.LayoutParams)c.Invoke(new object[] { width, height });
					if (lp is LinearLayout.LayoutParams l && (string)e.Attribute(AndroidNs + "layout_weight") is string w) l.Weight = float.Parse(w, CultureInfo.InvariantCulture);
					return lp;
				}
			return new ViewGroup.LayoutParams(width, height);
		}

		/// <summary>A short name is a platform view (Android.Widget, Android.Views, Android.Webkit); a dotted one is a full C# type name in any loaded assembly.</summary>
		static Type ViewType(string name)
		{
			lock (_types)
			{
				if (_types.TryGetValue(name, out var t)) return t;
				var platform = typeof(View).Assembly;
				t = name.Contains('.')
					? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(x => x != null)
					: new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(ns => platform.GetType(ns + name)).FirstOrDefault(x => x != null);
				return _types[name] = t ?? throw new InvalidOperationException($"No view class for <{name}>");
			}
		}

		/// <summary>Adds a menu resource's items (id, title, shown or not, action view class) to a menu.</summary>
		public static void InflateMenu(Context context, int menuId, IMenu menu)
		{
			foreach (var e in Document("menu", menuId).Root.Elements("item"))
			{
				var item = menu.Add(0, Reference((string)e.Attribute(AndroidNs + "id")) ?? 0, menu.Size(), Text((string)e.Attribute(AndroidNs + "title")));
				if ((string)e.Attribute(AndroidNs + "visible") == "false") item.SetVisible(false);
				if ((string)e.Attribute(AndroidNs + "actionViewClass") is string cls) item.SetActionView((View)Activator.CreateInstance(ViewType(cls), context));
			}
		}

		/// <summary>An element's attributes; an app (res-auto) attribute's name resource is its attr id, so ObtainStyledAttributes finds it.</summary>
		sealed class AttributeSet : Java.Lang.Object, IAttributeSet
		{
			readonly XAttribute[] _attrs;
			public AttributeSet(XElement e) { _attrs = e.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray(); }
			public int AttributeCount => _attrs.Length;
			public string GetAttributeName(int index) => _attrs[index].Name.LocalName;
			public int GetAttributeNameResource(int index) => _attrs[index].Name.Namespace == AndroidNs ? 0 : Id("attr", _attrs[index].Name.LocalName) ?? 0;
			public string GetAttributeValue(int index) => _attrs[index].Value;
		}
	}
}
