/*
 * A fragment that acts as a ReactiveUI view. ViewModel changes go through RaiseAndSetIfChanged,
 * which raises PropertyChanging and PropertyChanged via the explicit IReactiveObject members.
 * OnResume and OnPause push the Activated and Deactivated signals that ReactiveUI activation
 * listens to.
 */
using AndroidX.Fragment.App;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Runtime;

namespace DorleVan.UI.Android
{
	public class ReactiveFragmentBase<TViewModel> : Fragment, IViewFor<TViewModel>, IReactiveObject, IEnableLogger, ICanActivate where TViewModel : class, IActivatableViewModel, IDisposable
	{
		#region Constructors

		protected ReactiveFragmentBase()
		{
		}

		protected ReactiveFragmentBase(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
		{
		}

		#endregion

		#region IActivatableView

		public IObservable<Unit> Activated => _activated.AsObservable();

		public IObservable<Unit> Deactivated => _deactivated.AsObservable();

		#endregion

		#region INotify PropertyChanging & PropertyChanged

		public event PropertyChangingEventHandler PropertyChanging;
		void IReactiveObject.RaisePropertyChanging(PropertyChangingEventArgs args) => PropertyChanging?.Invoke(this, args);
		void IReactiveObject.RaisePropertyChanged(PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);



		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value)) return false;
			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}

		#endregion

		#region Fields

		private TViewModel _viewModel;

		/// <summary>
		/// Field initializers run at construction wherever they sit in the class, so the subjects
		/// exist before Activated or Deactivated is read.
		/// </summary>
		private readonly Subject<Unit> _activated = new Subject<Unit>();
		private readonly Subject<Unit> _deactivated = new Subject<Unit>();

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
			// Null passes through; a value of any other type throws InvalidCastException.
			set => ViewModel = (TViewModel)value;
		}

		#endregion

		#region Override Methods

		public override void OnPause()
		{
			base.OnPause();
			// Emitted after the base pause, one signal per pause. OnResume does the same on
			// Activated.
			_deactivated.OnNext(Unit.Default);
		}

		public override void OnResume()
		{
			base.OnResume();
			_activated.OnNext(Unit.Default);
		}

		protected override void Dispose(bool disposing)
		{
			// The subjects are released only on managed disposal, before base disposal.
			if (disposing)
			{
				_activated?.Dispose();
				_deactivated?.Dispose();
			}

			base.Dispose(disposing);
		}

		#endregion
	}
}
