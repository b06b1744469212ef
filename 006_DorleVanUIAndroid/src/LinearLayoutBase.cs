/*
 * A LinearLayout that acts as a ReactiveUI view for a view model and ties its life to Android view
 * callbacks. Attaching to a window runs OnLoadView. Then, on the binding scheduler, it either
 * resolves a fresh view model from the Splat locator or waits for one to be assigned, and then
 * calls OnViewModelAttached. Activation is driven by visibility: OnVisibilityChanged feeds a
 * subject that the ICanActivate signals read. Each activation calls OnViewActivated, and calls
 * OnViewModelActivated once ViewModel is non-null. Disposal releases both disposable bags and the
 * current view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Genesis.Logging;
using DorleVan.Shared.Utils;
using ReactiveUI;
using Splat;

namespace DorleVan.UI.Android
{
	public class LinearLayoutBase<TViewModel> : global::Android.Widget.LinearLayout, IViewFor<TViewModel>, INotifyPropertyChanged, ICanActivate where TViewModel : class, IActivatableViewModel, IDisposable
	{
		#region Fields

		/// <summary>
		/// Bag handed to OnLoadView on every attach, and disposed with the view.
		/// </summary>
		private CompositeDisposable _uiDisposables;
		/// <summary>
		/// Bag for view-model attachment work. Whether it is disposed is also what IsDisposed
		/// reports.
		/// </summary>
		private CompositeDisposable _disposables;

		private bool _autoCreateViewModel;
		/// <summary>
		/// Fed by OnVisibilityChanged, and the only source of the Activated and Deactivated
		/// signals.
		/// </summary>
		private ISubject<ViewStates> _visibilityChange;

		private TViewModel _viewModel;

		#endregion

		#region Constructors

		protected LinearLayoutBase (System.IntPtr handle, JniHandleOwnership ownership) : base (handle, ownership)
		{
			// Only the fields are set up here. This constructor does not hook activation and
			// leaves _autoCreateViewModel false.
			InitializeFields();
		}

		protected LinearLayoutBase(global::Android.Content.Context context, bool autoCreateViewModel = true) : base (context)
		{
		    _autoCreateViewModel = autoCreateViewModel;

			InitializeFields();
			InitActivation();
		}

		protected LinearLayoutBase(global::Android.Content.Context context, IAttributeSet attrs) : base (context, attrs)
		{
            InitAttributeSet(context, attrs);

			InitializeFields();
			InitActivation();
		}

		protected LinearLayoutBase(global::Android.Content.Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
		{
            InitAttributeSet(context, attrs);

			InitializeFields();
			InitActivation();
		}

        private void InitAttributeSet(Context context, IAttributeSet attrs)
        {
	        // Reads the autoCreateViewModel attribute from the XML, defaulting to true when it is
	        // absent. Recycle sits in finally so the TypedArray is returned even if the read
	        // throws.
	        TypedArray a = context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.LayoutBase, 0, 0);
	        try
	        {
		        _autoCreateViewModel = a.GetBoolean(Resource.Styleable.LayoutBase_autoCreateViewModel, true);
	        }
	        finally
	        {
		        a.Recycle();
	        }
        }

        private void InitializeFields ()
		{
			_uiDisposables = new CompositeDisposable();
			_disposables = new CompositeDisposable();

			_visibilityChange = new global::System.Reactive.Subjects.Subject<global::Android.Views.ViewStates>();
		}

		private void InitActivation ()
		{
			this.WhenActivated(disposables => {
			    OnViewActivated(disposables);

				// On each activation, waits for the first non-null ViewModel and calls
				// OnViewModelActivated once. The subscription ends with that activation's
				// disposables.
				this.WhenAnyValue(x => x.ViewModel).WhereNotNull().FirstAsync().SubscribeSafe(_ => OnViewModelActivated(disposables)).DisposeWith(disposables);
			});
		}

		#endregion

		#region Lifecycle

		protected override void OnAttachedToWindow () 
		{
			base.OnAttachedToWindow ();

			// Runs on every attach with the same bag, before the scheduled view-model step, so
			// subclasses can look up their child views first.
			OnLoadView (_uiDisposables);
			InitViewModel ();
		}

		protected virtual void OnLoadView (CompositeDisposable disposables)
		{
		}

		private void InitViewModel()
		{
			Schedulers.BindingScheduler.Schedule(() =>
			{
				try
				{
					if (_autoCreateViewModel)
					{
						// On a re-attach a new instance replaces the old one. The old one is
						// disposed only if it is a different object, so a locator that returns the
						// same instance keeps it alive.
						var previousViewModel = ViewModel;
						ViewModel = CreateViewModel();
						if (previousViewModel != null && !ReferenceEquals(previousViewModel, ViewModel))
						{
							previousViewModel.Dispose();
						}
						OnViewModelAttached(_disposables);
					}
					else
					{
						// Here ViewModel must be set from outside. OnViewModelAttached runs once,
						// when ViewModel first becomes non-null.
						this.WhenAnyValue(x => x.ViewModel).WhereNotNull().FirstAsync().SubscribeSafe(_ => OnViewModelAttached(_disposables)).DisposeWith(_disposables);
					}
				}
				catch (Exception ex)
				{
					// Failures in creation or in OnViewModelAttached are logged, not rethrown.
					LoggerService.Current.GetLogger(GetType()).Error(ex, "An exception was caught:\n");
				}
			});
		}

		protected virtual TViewModel CreateViewModel()
		{
			return Locator.Current.GetService<TViewModel>();
		}

		protected virtual void OnViewModelAttached(CompositeDisposable disposables)
		{
		}

		protected virtual void OnViewModelActivated(CompositeDisposable disposables)
		{
		}

		protected virtual void OnViewActivated(CompositeDisposable disposables)
		{
		}

		protected override void OnVisibilityChanged(View changedView, [GeneratedEnum] ViewStates visibility)
		{
			base.OnVisibilityChanged(changedView, visibility);

			_visibilityChange.OnNext(visibility);
		}

		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);

			_uiDisposables?.Dispose ();
			_disposables?.Dispose ();

			// Runs after both bags have been released.
			ViewModel?.Dispose();
		}

		#endregion

		#region INotify PropertyChanged & Private Methods

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			// Equal values raise no PropertyChanged. For view models without an Equals override,
			// the default comparer means reference equality.
			if (EqualityComparer<T>.Default.Equals(field, value))
			{
				return false;
			}

			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}

		#endregion

		#region Properties

		public TViewModel ViewModel
		{
			get { return _viewModel; }
			set { SetField(ref _viewModel, value); }
		}

		object IViewFor.ViewModel
		{
			get { return _viewModel; }
			// Null passes through; any value that is not a TViewModel throws InvalidCastException.
			set { ViewModel = (TViewModel)value; }
		}

		protected bool IsDisposed => _disposables.IsDisposed;

		#endregion

		#region IActivatable

		/// <summary>
		/// Each subscription gets its own DistinctUntilChanged, so repeated states are dropped. For
		/// example, visibilities Visible, Visible, Gone, Invisible give one Activated and two
		/// Deactivated signals.
		/// </summary>
		IObservable<Unit> ICanActivate.Activated => _visibilityChange.DistinctUntilChanged().Where(x => x == ViewStates.Visible).ToSignal();

		IObservable<Unit> ICanActivate.Deactivated => _visibilityChange.DistinctUntilChanged().Where(x => x != ViewStates.Visible).ToSignal();

		#endregion
	}
}
