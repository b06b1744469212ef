/*
 * An AppCompat activity that acts as a ReactiveUI view. ViewModel changes raise PropertyChanging
 * and PropertyChanged through the explicit IReactiveObject members. OnResume and OnPause push the
 * Activated and Deactivated signals, and every OnActivityResult is republished on ActivityResult.
 * StartActivityForResultAsync turns that stream into a task for one request code.
 */
using System;
using System.ComponentModel;
using System.Reactive;
using System.Runtime.CompilerServices;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AndroidX.AppCompat.App;
using ReactiveUI;
using Splat;

namespace DorleVan.UI.Android
{
	public class ReactiveActivityBase<TViewModel> : AppCompatActivity, IViewFor<TViewModel>, IReactiveObject, IEnableLogger, ICanActivate where TViewModel : class, IActivatableViewModel, IDisposable
	{
		#region Fields

		private TViewModel _viewModel;

		private readonly Subject<Unit> _activated = new Subject<Unit>();
		private readonly Subject<Unit> _deactivated = new Subject<Unit>();
		/// <summary>
		/// Carries the request code, result and data of each activity result, in arrival order.
		/// </summary>
		private readonly Subject<(int RequestCode, Result Result, Intent Intent)> _activityResult = new Subject<(int RequestCode, Result Result, Intent Intent)> ();

		#endregion

		#region Constructors

		protected ReactiveActivityBase()
		{
		}

		protected ReactiveActivityBase(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership)
		{
		}

		#endregion

		#region Public API

		public TViewModel ViewModel
		{
			get => _viewModel;
			set => this.RaiseAndSetIfChanged(ref _viewModel, value);
		}

		object IViewFor.ViewModel
		{
			get => _viewModel;
			set => ViewModel = (TViewModel)value;
		}

		#endregion

		#region INotify PropertyChanging & PropertyChanged

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region IActivatableView

		public IObservable<Unit> Activated => _activated.AsObservable();

		public IObservable<Unit> Deactivated => _deactivated.AsObservable();

		public IObservable<(int RequestCode, Result Result, Intent Intent)> ActivityResult => _activityResult.AsObservable();

		#endregion

		#region IReactiveObject

		void IReactiveObject.RaisePropertyChanging(PropertyChangingEventArgs args) => PropertyChanging?.Invoke(this, args);

		void IReactiveObject.RaisePropertyChanged(PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);

		public Task<(Result Result, Intent Intent)> StartActivityForResultAsync (Intent intent, int requestCode)
		{
            // The task subscribes before the activity is started, so no result is missed, and it
            // completes on the first result with this request code. Example: with requests 1 and 2
            // pending, a result for 2 completes only the second task. Two pending calls that share
            // a code both complete on the same result.
            var task = ActivityResult
						.Where(x => x.RequestCode == requestCode)
						.Select(x => (x.Result, x.Intent))
						.FirstAsync()
						.ToTask ();

			StartActivityForResult (intent, requestCode);

			return task;
		}

		public Task<(Result Result, Intent Intent)> StartActivityForResultAsync (Type type, int requestCode)
		{
            // Same pattern as the Intent overload, with the target activity named by its type.
            var task = ActivityResult
						.Where(x => x.RequestCode == requestCode)
						.Select(x => (x.Result, x.Intent))
						.FirstAsync()
						.ToTask ();

			StartActivityForResult (type, requestCode);

			return task;
		}

		#endregion

		#region Override Methods

		protected override void OnPause()
		{
			base.OnPause();
			// Emitted after the base pause, one signal per pause. Resumes do the same on
			// Activated.
			_deactivated.OnNext(Unit.Default);
		}

		protected override void OnResume()
		{
			base.OnResume();
			_activated.OnNext(Unit.Default);
		}

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);

			_activityResult.OnNext ((requestCode, resultCode, data));
		}

		protected override void Dispose(bool disposing)
		{
			// The subjects are released only on managed disposal, before base disposal.
			if (disposing)
			{
				_activated?.Dispose();
				_deactivated?.Dispose();
				_activityResult?.Dispose ();
			}

			base.Dispose(disposing);
		}

		#endregion
	}
}
