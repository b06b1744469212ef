// Stand-in for the Android platform: what MAUI's Essentials read from the device (Platform.Init installs it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Networking;

namespace Microsoft.Maui.ApplicationModel
{
	/// <summary>The device's answers to Essentials, which plain net10.0 leaves unimplemented.</summary>
	public class AndroidDeviceEssentials : IFileSystem, IDeviceInfo, IAppInfo, IConnectivity, IPreferences
	{
		readonly global::Android.App.Application _app;
		/// <summary>
		/// Preferences live only in this dictionary and are lost when the process ends; MAUI keeps
		/// them in SharedPreferences.
		/// </summary>
		readonly Dictionary<string, object> _preferences = new();
		public AndroidDeviceEssentials(global::Android.App.Application app) => _app = app;

		internal static void Install(global::Android.App.Application app)
		{
			var device = new AndroidDeviceEssentials(app);
			foreach (var type in new[] { typeof(FileSystem), typeof(DeviceInfo), typeof(AppInfo), typeof(Connectivity), typeof(Preferences) })
				type.GetMethod("SetCurrent", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)?.Invoke(null, new object[] { device });
#pragma warning disable CS0612, CS0618
			DependencyService.RegisterSingleton<IFontNamedSizeService>(new FontNamedSizes());
#pragma warning restore CS0612, CS0618
		}

		public string CacheDirectory => Directory.CreateDirectory(Path.Combine(global::Android.Content.Context.DataDirectory, "cache")).FullName;
		public string AppDataDirectory => _app.FilesDir.Path;
		public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult(_app.Assets.Open(filename));
		public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(global::Android.Content.Res.AssetManager.Root ?? "", filename)));

		public string Model => "Stand-in";
		public string Manufacturer => global::Android.OS.Build.Manufacturer;
		public string Name => "Android stand-in";
		public string VersionString => global::Android.OS.Build.VERSION.Release;
		public Version Version => System.Version.TryParse(VersionString, out var v) ? v : new Version(14, 0);
		public DevicePlatform Platform => DevicePlatform.Android;
		public DeviceIdiom Idiom => DeviceIdiom.Phone;
		public DeviceType DeviceType => DeviceType.Virtual;

		public string PackageName => _app.PackageName;
		string IAppInfo.Name => PackageName;
		string IAppInfo.VersionString => "1.0";
		Version IAppInfo.Version => new(1, 0);
		public string BuildString => "1";
		/// <summary>
		/// Does nothing in this stub, while MAUI opens the app's settings page.
		/// </summary>
		public void ShowSettingsUI() { }
		public AppTheme RequestedTheme => AppTheme.Light;
		public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
		public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

		public NetworkAccess NetworkAccess => NetworkAccess.Internet;
		public IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.WiFi };
		/// <summary>
		/// Handlers are dropped, so this event never fires.
		/// </summary>
		public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }

		string Key(string key, string sharedName) => $"{sharedName}/{key}";
		public bool ContainsKey(string key, string sharedName = null) { lock (_preferences) return _preferences.ContainsKey(Key(key, sharedName)); }
		public void Remove(string key, string sharedName = null) { lock (_preferences) _preferences.Remove(Key(key, sharedName)); }
		public void Clear(string sharedName = null) { lock (_preferences) foreach (var k in _preferences.Keys.Where(k => k.StartsWith($"{sharedName}/")).ToList()) _preferences.Remove(k); }
		public void Set<T>(string key, T value, string sharedName = null) { lock (_preferences) _preferences[Key(key, sharedName)] = value; }
		public T Get<T>(string key, T defaultValue, string sharedName = null) { lock (_preferences) return _preferences.TryGetValue(Key(key, sharedName), out var v) && v is T t ? t : defaultValue; }

		/// <summary>Android's named font sizes in sp.</summary>
		class FontNamedSizes : IFontNamedSizeService
		{
			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
			{
				NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
				NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Subtitle => 16, NamedSize.Title => 24,
				_ => 14,
			};
		}
	}
}
