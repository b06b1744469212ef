/*
 * Provides two base classes for view models that own their Rx subscriptions. ViewModelBase runs
 * OnStart and a first OnStartWithActivation on the binding scheduler once Initialize is called. It
 * then ties those activation-scoped subscriptions to the view's first activation, runs
 * OnStartWithActivation again on each later activation, and calls OnActivated every time.
 * ViewModelBaseWithoutActivation just runs OnStart synchronously. Both release everything held in
 * their disposables on Dispose.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using Genesis.Logging;
using DorleVan.Contracts.Services.Scheduler;
using ReactiveUI;
using Splat;

namespace DorleVan.ViewModels
{
	public class ViewModelBase : ReactiveObject, IActivatableViewModel, IDisposable
	{
		protected readonly IScheduler _bindingScheduler;
		protected readonly ILogger _logger;

		private readonly CompositeDisposable _disposables;
		private bool _disposed;

		protected ViewModelBase
		(
			IScheduler bindingScheduler,
			ILogger logger = null
		)
		{
			_bindingScheduler = bindingScheduler ?? Locator.Current.GetService<ISchedulerService>().BindingScheduler;
			_logger = logger ?? LoggerService.GetLogger(GetType());
			_disposables = new CompositeDisposable();
			Activator = new ViewModelActivator();
		}

		protected void Initialize()
		{
			var startWithActivationDisposables = new CompositeDisposable();

			// Registering with _disposables ensures the initial activation-scoped subscriptions
			// are released on Dispose even if the view is never activated.
			startWithActivationDisposables.DisposeWith(_disposables);

			// Subclasses must call Initialize, as TopicsViewModel does from its constructor.
			// Otherwise nothing starts.
			_bindingScheduler.Schedule(() =>
			{
				OnStart(_disposables);
				OnStartWithActivation(startWithActivationDisposables);
			});

			InitActivation(startWithActivationDisposables);
		}

		private void InitActivation(CompositeDisposable startWithActivationDisposables)
		{
			var wasActivatedBefore = false;

			this.WhenActivated(disposables =>
			{
				_bindingScheduler.Schedule
				(
					() =>
					{
						// The first activation adopts the subscriptions made in Initialize, so
						// deactivation disposes them. Later activations rebuild them in the new
						// scope, because the earlier ones were already disposed.
						if (wasActivatedBefore)
						{
							OnStartWithActivation(disposables);
						}
						else
						{
							startWithActivationDisposables.DisposeWith(disposables);
						}

						wasActivatedBefore = true;

						OnActivated(disposables);
					}
				);
			});
		}

		protected virtual void OnStart(CompositeDisposable disposables)
		{
		}

		protected virtual void OnActivated(CompositeDisposable disposables)
		{
		}

		protected virtual void OnStartWithActivation(CompositeDisposable disposables)
		{

		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			// Repeated Dispose calls do nothing. With disposing set to false, subscriptions are
			// left untouched.
			if (disposing)
			{
				_disposables.Dispose();
			}

			_disposed = true;
		}

		public ViewModelActivator Activator { get; }
	}

	public abstract class ViewModelBaseWithoutActivation : ReactiveObject, IDisposable
	{
		private readonly ILogger _logger;

		private readonly CompositeDisposable _disposables;
		private bool _disposed;

		protected ViewModelBaseWithoutActivation()
		{
			_disposables = new CompositeDisposable();
			_logger = LoggerService.GetLogger(GetType());
		}

		protected void Initialize()
		{
			// This runs on the calling thread, unlike ViewModelBase.Initialize, which schedules
			// OnStart.
			OnStart(_disposables);
		}

		protected virtual void OnStart(CompositeDisposable disposables)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			if (disposing)
			{
				_disposables.Dispose();
			}

			_disposed = true;
		}
	}
}
