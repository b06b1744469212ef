/*
 * Base for view models with a two-phase lifecycle. OnStart runs once for the object's life,
 * OnActivated runs on every activation, and OnStartWithActivation runs once at start and again on
 * each activation after the first. Subclasses call Initialize to wire this up, and every hook runs
 * through the binding scheduler. Subscriptions given to OnStart live until Dispose, while those
 * passed in with an activation end when that activation ends.
 */
using Genesis.Logging;
using ReactiveUI;
using Splat;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using ILogger = Genesis.Logging.ILogger;

namespace DorleVan.Shared.ViewModels;
#nullable disable

public class ViewModelBase : ReactiveObject, IActivatableViewModel, IDisposable
{
    protected readonly IScheduler _bindingScheduler;
    protected readonly ILogger _logger;
    private readonly CompositeDisposable _disposables;

    private bool _disposed;

    protected ViewModelBase(IScheduler bindingScheduler, ILogger logger = null)
    {
        _bindingScheduler = bindingScheduler ?? Locator.Current.GetService<Services.Scheduler.ISchedulerService>().BindingScheduler;
        _logger = logger ?? LoggerService.GetLogger(GetType());
        _disposables = [];
        Activator = new ViewModelActivator();
    }

    protected void Initialize()
    {
        // The first OnStartWithActivation call gets its own collection. It is also registered with
        // the lifetime disposables, so it is cleaned up on Dispose even if no activation ever
        // happens.
        var startWithActivationDisposables = new CompositeDisposable();
        startWithActivationDisposables.DisposeWith(_disposables);
        // OnStart runs before OnStartWithActivation inside a single scheduled action.
        _bindingScheduler.Schedule(() =>
        {
            OnStart(_disposables);
            OnStartWithActivation(startWithActivationDisposables);
        });
        InitActivation(startWithActivationDisposables);
    }

    private void InitActivation(CompositeDisposable startWithActivationDisposables)
    {
        // The closure captures this flag to tell the first activation apart from later ones.
        var wasActivatedBefore = false;
        this.WhenActivated(disposables =>
        {
            _bindingScheduler.Schedule(() =>
            {
                // OnStartWithActivation already ran from Initialize for the first activation, so
                // that run's disposables are tied to this activation instead. Later activations
                // call it again with the activation's own disposables.
                if (wasActivatedBefore)
                {
                    OnStartWithActivation(disposables);
                }
                else
                {
                    startWithActivationDisposables.DisposeWith(disposables);
                }
                wasActivatedBefore = true;
                // OnActivated runs on every activation, after the start-with-activation handling.
                OnActivated(disposables);
            });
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

    /// <summary>
    /// Only the first call disposes the collection, but every call sets _disposed and writes the
    /// log line.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _disposables.Dispose();
            }
        }

        _disposed = true;
        // The total is logged in kilobytes; for example, 5,242,880 bytes logs as 5120.
        _logger.Debug($"Total Memory = {GC.GetTotalMemory(false) / 1024} - Disposed {GetType()}");
    }

    public ViewModelActivator Activator { get; }
}
