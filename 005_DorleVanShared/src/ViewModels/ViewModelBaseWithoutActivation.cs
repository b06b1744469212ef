/*
 * Lighter base for view models that take no part in view activation. Initialize calls OnStart
 * directly on the calling thread with a single CompositeDisposable that lives until Dispose.
 */
using Genesis.Logging;
using ReactiveUI;
using System.Reactive.Disposables;
using ILogger = Genesis.Logging.ILogger;

namespace DorleVan.Shared.ViewModels;
#nullable disable

public abstract class ViewModelBaseWithoutActivation : ReactiveObject, IDisposable
{
    private readonly ILogger _logger;
    private readonly CompositeDisposable _disposables;

    private bool _disposed;

    protected ViewModelBaseWithoutActivation()
    {
        _disposables = [];
        _logger = LoggerService.GetLogger(GetType());
    }

    protected void Initialize()
    {
        // Unlike ViewModelBase, this is not scheduled, so OnStart has finished before Initialize
        // returns.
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

    /// <summary>
    /// Only the first call disposes the collection, but every call sets the flag and logs the
    /// memory total in kilobytes.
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
        _logger.Debug($"Total Memory = {GC.GetTotalMemory(false) / 1024} - Disposed {GetType()}");
    }
}
