// Stand-in for the Android platform: Android.App (Application, Activity, Dialog, notifications) and Android.OS.
using System.Collections.Concurrent;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute { public string Label { get; set; } public string Theme { get; set; } public ConfigChanges ConfigurationChanges { get; set; } public bool MainLauncher { get; set; } public ScreenOrientation ScreenOrientation { get; set; } public bool Exported { get; set; } }
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute { public string Label { get; set; } public string Theme { get; set; } public bool AllowBackup { get; set; } }

	public class Application : Context
	{
		static Application _current;
		internal static string PackageNameValue = "app";
		readonly List<IActivityLifecycleCallbacks> _callbacks = new();
		public Application() { _current = this; }
		public Application(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { _current = this; }
		/// <summary>The running application (Android's Application.Context).</summary>
		public static new Context Context => _current;
		/// <summary>The package name, which the host sets.</summary>
		public static void SetPackageName(string name) => PackageNameValue = name;
		public override Context ApplicationContext => this;
		public virtual void OnCreate() { }
		public virtual void OnTerminate() { }
		public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (_callbacks) _callbacks.Add(callback); }
		public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (_callbacks) _callbacks.Remove(callback); }
		internal static void Notify(Action<IActivityLifecycleCallbacks> call) { if (_current == null) return; IActivityLifecycleCallbacks[] all; lock (_current._callbacks) all = _current._callbacks.ToArray(); foreach (var c in all) call(c); }
		public interface IActivityLifecycleCallbacks : IJavaObject
		{
			void OnActivityCreated(Activity activity, Bundle savedInstanceState); void OnActivityStarted(Activity activity); void OnActivityResumed(Activity activity); void OnActivityPaused(Activity activity);
			void OnActivityStopped(Activity activity); void OnActivitySaveInstanceState(Activity activity, Bundle outState); void OnActivityDestroyed(Activity activity);
		}
	}

	/// <summary>An activity; the host drives its lifecycle through the Perform* methods, which also tell the application's callbacks.</summary>
	public class Activity : ContextThemeWrapper
	{
		Window _window;
		public Activity() { }
		protected Activity(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public void RequestPermissions(string[] permissions, int requestCode) => global::AndroidX.Core.App.ActivityCompat.RequestPermissions(this, permissions, requestCode);
		/// <summary>The stand-in user has never turned a request down, so no rationale is due.</summary>
		public bool ShouldShowRequestPermissionRationale(string permission) => false;
		public Intent Intent { get; set; } = new();
		public Window Window => _window ??= new Window(this);
		public LayoutInflater LayoutInflater => LayoutInflater.From(this);
		public virtual MenuInflater MenuInflater => new(this);
		public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
		public View CurrentFocus => Window.DecorView.FindFocus();
		public bool IsFinishing { get; private set; }
		public bool IsDestroyed { get; private set; }
		/// <summary>The result and data the activity hands back to its caller.</summary>
		public Result ResultCode { get; private set; } = Result.Canceled;
		public Intent ResultData { get; private set; }
		public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);
		public View FindViewById(int id) => Window.DecorView.FindViewById(id);
		public void SetContentView(int layoutResId) => SetContentView(LayoutInflater.Inflate(layoutResId, null, false));
		public void SetContentView(View view) { var content = Window.Content; content.RemoveAllViews(); content.AddView(view); }
		public void AddContentView(View view, ViewGroup.LayoutParams @params) => Window.Content.AddView(view, @params);
		public void SetResult(Result resultCode, Intent data = null) { ResultCode = resultCode; ResultData = data; }
		public void StartActivityForResult(Type activityType, int requestCode) => StartActivityForResult(new Intent(this, activityType), requestCode);
		public void StartActivityForResult(Intent intent, int requestCode) => (ActivityStarter ?? throw new InvalidOperationException("No host starts activities."))(this, intent, requestCode);
		/// <summary>
		/// Only sets IsFinishing here; on Android, Finish also makes the system destroy the
		/// activity and deliver its result to the caller.
		/// </summary>
		public virtual void Finish() => IsFinishing = true;
		/// <summary>
		/// Does nothing here, whereas Android plays the given enter and exit animations for the
		/// next transition.
		/// </summary>
		public void OverridePendingTransition(int enterAnim, int exitAnim) { }
		/// <summary>
		/// Always queues the action on the main looper, even when called from the main thread;
		/// Android's RunOnUiThread runs it at once when called on the UI thread.
		/// </summary>
		public void RunOnUiThread(Action action) => Looper.MainLooper.Post(action, 0);
		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnSaveInstanceState(Bundle outState) { }
		protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
		public virtual void OnBackPressed() => Finish();
		public virtual void OnConfigurationChanged(Configuration newConfig) { }
		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
		public virtual bool DispatchTouchEvent(MotionEvent ev) => Window.DecorView.DispatchTouchEvent(ev);
		public void PerformCreate(Bundle savedInstanceState) { OnCreate(savedInstanceState); Application.Notify(c => c.OnActivityCreated(this, savedInstanceState)); }
		public void PerformStart() { OnStart(); Application.Notify(c => c.OnActivityStarted(this)); }
		public void PerformResume() { OnResume(); Application.Notify(c => c.OnActivityResumed(this)); Window.Attach(); }
		public void PerformPause() { OnPause(); Application.Notify(c => c.OnActivityPaused(this)); }
		public void PerformStop() { OnStop(); Application.Notify(c => c.OnActivityStopped(this)); }
		public void PerformSaveInstanceState(Bundle outState) { OnSaveInstanceState(outState); Application.Notify(c => c.OnActivitySaveInstanceState(this, outState)); }
		public void PerformDestroy() { OnDestroy(); IsDestroyed = true; Application.Notify(c => c.OnActivityDestroyed(this)); }
		public void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
		/// <summary>Builds the options menu (as the action bar does) and returns it.</summary>
		public IMenu PerformCreateOptionsMenu() { var menu = new Menu(this); OnCreateOptionsMenu(menu); return menu; }
	}

	/// <summary>A dialog: its content view lives in its own window; the shown dialogs are listed for the host.</summary>
	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		public static readonly List<Dialog> Showing = new();
		Window _window;
		public Dialog(Context context) { Context = context; }
		protected Dialog(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		/// <summary>
		/// The theme resource id is ignored here, while Android builds the dialog with that theme.
		/// </summary>
		public Dialog(Context context, int themeResId) : this(context) { }
		public Context Context { get; }
		public Window Window => _window ??= new Window(Context);
		public bool IsShowing { get; private set; }
		public bool Cancelable { get; private set; } = true;
		public string Title { get; private set; }
		public View FindViewById(int id) => Window.DecorView.FindViewById(id);
		public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);
		/// <summary>
		/// Always answers true and turns on no feature; Android returns whether the feature is
		/// supported and enables it.
		/// </summary>
		public bool RequestWindowFeature(int featureId) => true;
		public void SetCancelable(bool flag) => Cancelable = flag;
		public void SetContentView(int layoutResId) => SetContentView(LayoutInflater.From(Context).Inflate(layoutResId, null, false));
		public void SetContentView(View view) { Window.Content.RemoveAllViews(); Window.Content.AddView(view); }
		public virtual void SetTitle(Java.Lang.ICharSequence title) => Title = title?.ToString();
		public void SetTitle(string title) => SetTitle(title == null ? null : new Java.Lang.String(title));
		public virtual void Show() { IsShowing = true; lock (Showing) Showing.Add(this); Window.Attach(); }
		public virtual void Dismiss() { if (!IsShowing) return; IsShowing = false; lock (Showing) Showing.Remove(this); OnDetachedFromWindow(); DismissListener?.OnDismiss(this); }
		public void Cancel() => Dismiss();
		public virtual void OnDetachedFromWindow() { }
		protected IDialogInterfaceOnDismissListener DismissListener { get; private set; }
		public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => DismissListener = listener;
	}

	public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }
	public class NotificationChannel : Java.Lang.Object { public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance) { Id = id; Name = name?.ToString(); Importance = importance; } public NotificationChannel(string id, string name, NotificationImportance importance) : this(id, new Java.Lang.String(name), importance) { } public string Id { get; } public string Name { get; } public NotificationImportance Importance { get; } public string Description { get; set; } }
	/// <summary>
	/// A channel whose id is already present is replaced whole here, importance included; Android
	/// keeps the existing channel and only updates fields such as its name and description.
	/// </summary>
	public class NotificationManager : Java.Lang.Object { public List<NotificationChannel> Channels { get; } = new(); public void CreateNotificationChannel(NotificationChannel channel) { Channels.RemoveAll(c => c.Id == channel.Id); Channels.Add(channel); } }
}

namespace Android.OS
{
	public enum BuildVersionCodes { Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33, UpsideDownCake = 34 }
	public static class Build
	{
		public static string Manufacturer { get; set; } = "stand-in";
		public static string Model { get; set; } = "stand-in";
		public static class VERSION { public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.UpsideDownCake; public static string Release { get; set; } = "14"; }
	}
	public class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> _values = new();
		public Bundle() { }
		internal void Put(string key, object value) { lock (_values) _values[key] = value; }
		public object Get(string key) { lock (_values) return _values.TryGetValue(key, out var v) ? v : null; }
		public bool ContainsKey(string key) { lock (_values) return _values.ContainsKey(key); }
		public ICollection<string> KeySet() { lock (_values) return _values.Keys.ToList(); }
		public void PutString(string key, string value) => Put(key, value);
		public void PutInt(string key, int value) => Put(key, value);
		public void PutLong(string key, long value) => Put(key, value);
		public void PutBoolean(string key, bool value) => Put(key, value);
		public string GetString(string key) => Get(key) as string;
		public int GetInt(string key, int defaultValue = 0) => Get(key) is int i ? i : defaultValue;
		public long GetLong(string key, long defaultValue = 0) => Get(key) is long l ? l : defaultValue;
		public bool GetBoolean(string key, bool defaultValue = false) => Get(key) is bool b ? b : defaultValue;
	}
	public sealed class ParcelFileDescriptor : Java.Lang.Object { }

	/// <summary>The main thread's queue: everything posted (views, handlers, the Rx scheduler) runs when the host runs the loop.</summary>
	public sealed class Looper : Java.Lang.Object
	{
		public static Looper MainLooper { get; } = new();
		readonly object _gate = new();
		readonly List<(DateTime due, long seq, Action action)> _queue = new();
		long _seq;
		public Thread Thread { get; private set; }
		public void Post(Action action, long delayMillis) { lock (_gate) { _queue.Add((DateTime.UtcNow.AddMilliseconds(delayMillis), _seq++, action)); Monitor.PulseAll(_gate); } }
		public bool IsCurrentThread => Thread == System.Threading.Thread.CurrentThread;
		/// <summary>Runs the actions that are due; returns how many ran.</summary>
		public int RunPending()
		{
			Thread ??= System.Threading.Thread.CurrentThread;
			var ran = 0;
			while (true)
			{
				Action next;
				lock (_gate)
				{
					var due = _queue.Where(q => q.due <= DateTime.UtcNow).OrderBy(q => q.due).ThenBy(q => q.seq).Take(1).ToList();
					if (due.Count == 0) return ran;
					_queue.Remove(due[0]); next = due[0].action;
				}
				next(); ran++;
			}
		}
		/// <summary>Runs the queue on the calling thread until cancelled.</summary>
		public void Loop(CancellationToken cancel)
		{
			Thread = System.Threading.Thread.CurrentThread;
			while (!cancel.IsCancellationRequested)
			{
				RunPending();
				lock (_gate) { var wait = _queue.Count == 0 ? 50 : Math.Clamp((int)(_queue.Min(q => q.due) - DateTime.UtcNow).TotalMilliseconds, 0, 50); if (wait > 0) Monitor.Wait(_gate, wait); }
			}
		}
	}
	public class Handler : Java.Lang.Object
	{
		readonly Looper _looper;
		public Handler(Looper looper) { _looper = looper; }
		public bool Post(Action action) { _looper.Post(action, 0); return true; }
		public bool PostDelayed(Action action, long delayMillis) { _looper.Post(action, delayMillis); return true; }
	}
}
