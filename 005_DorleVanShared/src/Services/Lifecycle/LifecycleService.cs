/*
 * Turns lifecycle callbacks into two hot observables: background and foreground changes as true or
 * false, and the identifiers of closed views. Neither stream replays values, so a late subscriber
 * learns the background state only at the next transition.
 */
using System.Reactive.Subjects;
using JetBrains.Annotations;
using System.Reactive.Linq;

namespace DorleVan.Shared.Services.Lifecycle;
public sealed class LifecycleService : ILifecycleService {
  private readonly ISubject<bool> _isInBackgroundSubject;
  private readonly ISubject<string> _closedViewSignalsSubject;

  public LifecycleService() {
    _isInBackgroundSubject = new Subject<bool>();
    _closedViewSignalsSubject = new Subject<string>();
  }

  [UsedImplicitly]
  public void WillEnterForeground()
    => _isInBackgroundSubject.OnNext(false);

  [UsedImplicitly]
  public void DidEnterBackground()
    => _isInBackgroundSubject.OnNext(true);

  [UsedImplicitly]
  public void DidCloseView(string viewIdentifier)
    => _closedViewSignalsSubject.OnNext(viewIdentifier);

  /// <summary>
  /// Emits true after DidEnterBackground and false after WillEnterForeground.
  /// </summary>
  public IObservable<bool> IsInBackground
    => _isInBackgroundSubject.AsObservable();

  public IObservable<string> ClosedViewSignals
    => _closedViewSignalsSubject.AsObservable();
}
