// Stand-in for the Android device: one main looper that the Rx main-thread scheduler and the MAUI dispatcher post to, the activity stack (start, lifecycle, results, finish, back), and a layout pass that sizes the front windows' views.
using System.Globalization;
using System.IO;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Microsoft.Maui.Dispatching;
using ReactiveUI;

namespace DeviceStandIn
{
	/// <summary>The device: the host installs it on its main thread, then creates the application and starts the launcher activity.</summary>
	public static class Device
	{
		static readonly List<(Activity Activity, Activity Caller, int RequestCode)> _stack = new();
		/// <summary>Intents that no activity of the app handles (a link to open, a mail to write), newest last.</summary>
		public static readonly List<Intent> External = new();

		/// <summary>The activity in front, or null when none is left.</summary>
		public static Activity Current { get { lock (_stack) return _stack.Count == 0 ? null : _stack[^1].Activity; } }

		/// <summary>Makes the calling thread the main thread; reads the app's folder (manifest, Resources/, Assets/); files go under dataDir. Sets the Rx main-thread scheduler and the MAUI dispatcher to the main looper.</summary>
		public static void Install(string appFolder, Type resourceConstant, string dataDir, string assetsDir = null)
		{
			Looper.MainLooper.RunPending();
			Context.DataDirectory = Path.GetFullPath(dataDir);
			// As on Android, the personal folder (where Realm keeps its default file) is the app's files folder.
			Environment.SetEnvironmentVariable("HOME", Directory.CreateDirectory(Path.Combine(Context.DataDirectory, "files")).FullName);
			// As Android takes the device's language from the system: from LANG (e.g. de_DE.UTF-8), English where none is set.
			var language = Environment.GetEnvironmentVariable("LANG")?.Split('.', '@')[0].Replace('_', '-');
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture =
				CultureInfo.GetCultureInfo(language is null or "" or "C" or "POSIX" ? "en" : language);
			AssetManager.Root = assetsDir ?? Path.Combine(appFolder, "Assets");
			AppResources.Load(appFolder, resourceConstant);
			RxApp.MainThreadScheduler = new LooperScheduler();
			DispatcherProvider.SetCurrent(new LooperDispatcher());
			Essentials.Install();
			Context.ActivityStarter = (context, intent, requestCode) => Looper.MainLooper.Post(() => Launch(context as Activity, intent, requestCode), 0);
		}

		/// <summary>Starts an activity as the launcher does; or, given a link, as a tapped link opens the app (a VIEW intent with the link as data); or, given a notification's data, as a tapped notification does (its data as extras, with a message id).</summary>
		public static void Start(Type activity, string link = null, IDictionary<string, string> notification = null)
		{
			var intent = new Intent(Application.Context, activity) { Action = link == null ? "android.intent.action.MAIN" : "android.intent.action.VIEW", Data = link == null ? null : Android.Net.Uri.Parse(link) };
			if (notification != null) { intent.PutExtra("google.message_id", Guid.NewGuid().ToString()); foreach (var (key, value) in notification) intent.PutExtra(key, value); }
			Context.ActivityStarter(Application.Context, intent, -1);
		}

		static void Launch(Activity caller, Intent intent, int requestCode)
		{
			if (intent.ComponentType == null) { lock (External) External.Add(intent); return; }
			var previous = Current;
			var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
			activity.Intent = intent;
			lock (_stack) _stack.Add((activity, caller, requestCode));
			previous?.PerformPause();
			activity.PerformCreate(null); activity.PerformStart(); activity.PerformResume();
			previous?.PerformStop();
		}

		/// <summary>Runs what is due on the main looper, ends the activities that finished and lays out the front windows. As on Android, an exception on the main looper is not caught: it ends the app, and the app's unhandled-exception handlers run.</summary>
		public static void Pump()
		{
			do Looper.MainLooper.RunPending(); while (EndFinished());
			var display = Resources.System.DisplayMetrics;
			List<Dialog> dialogs; lock (Dialog.Showing) dialogs = Dialog.Showing.ToList();
			foreach (var window in dialogs.Select(d => d.Window).Prepend(Current?.Window)) if (window != null) LayOut(window.DecorView, display.WidthPixels, display.HeightPixels);
		}

		/// <summary>A layout pass: a view takes the size its layout parameters fix, else the size its parent gives it (a window fills the display).</summary>
		static void LayOut(Android.Views.View view, int width, int height)
		{
			if (view.Visibility == Android.Views.ViewStates.Gone) return;
			var p = view.LayoutParameters; int w = p?.Width > 0 ? p.Width : width, h = p?.Height > 0 ? p.Height : height;
			if (view.Width != w || view.Height != h) view.Layout(view.Left, view.Top, view.Left + w, view.Top + h);
			if (view is Android.Views.ViewGroup group) foreach (var child in group.Children) LayOut(child, w, h);
		}

		/// <summary>Ends the finished activities; the one below a finished front activity gets its result and comes back to the front.</summary>
		static bool EndFinished()
		{
			(Activity Activity, Activity Caller, int RequestCode) done;
			bool front;
			lock (_stack)
			{
				var i = _stack.FindLastIndex(e => e.Activity.IsFinishing);
				if (i < 0) return false;
				done = _stack[i]; front = i == _stack.Count - 1; _stack.RemoveAt(i);
			}
			if (front)
			{
				done.Activity.PerformPause();
				if (done.RequestCode >= 0) done.Caller?.PerformActivityResult(done.RequestCode, done.Activity.ResultCode, done.Activity.ResultData);
				if (Current is { } back) { back.PerformStart(); back.PerformResume(); }
				done.Activity.PerformStop();
			}
			done.Activity.PerformDestroy();
			return true;
		}

		/// <summary>Posts every action to the main looper, as Android's main-thread scheduler does.</summary>
		sealed class LooperScheduler : LocalScheduler
		{
			public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
			{
				var cancel = new BooleanDisposable(); var inner = new SingleAssignmentDisposable();
				Looper.MainLooper.Post(() => { if (!cancel.IsDisposed) inner.Disposable = action(this, state); }, (long)Math.Max(0, dueTime.TotalMilliseconds));
				return new CompositeDisposable(cancel, inner);
			}
		}

		/// <summary>The MAUI dispatcher for every thread: it posts to the main looper.</summary>
		sealed class LooperDispatcher : IDispatcherProvider, IDispatcher
		{
			public IDispatcher GetForCurrentThread() => this;
			public bool IsDispatchRequired => !Looper.MainLooper.IsCurrentThread;
			public bool Dispatch(Action action) { Looper.MainLooper.Post(action, 0); return true; }
			public bool DispatchDelayed(TimeSpan delay, Action action) { Looper.MainLooper.Post(action, (long)delay.TotalMilliseconds); return true; }
			public IDispatcherTimer CreateTimer() => new Timer();

			sealed class Timer : IDispatcherTimer
			{
				int _run;
				public TimeSpan Interval { get; set; }
				public bool IsRepeating { get; set; } = true;
				public bool IsRunning { get; private set; }
				public event EventHandler Tick;
				public void Start() { if (IsRunning) return; IsRunning = true; Next(++_run); }
				public void Stop() { IsRunning = false; _run++; }
				void Next(int run) => Looper.MainLooper.Post(() =>
				{
					if (run != _run) return;
					if (!IsRepeating) IsRunning = false;
					Tick?.Invoke(this, EventArgs.Empty);
					if (IsRepeating && run == _run) Next(run);
				}, (long)Interval.TotalMilliseconds);
			}
		}
	}
}
