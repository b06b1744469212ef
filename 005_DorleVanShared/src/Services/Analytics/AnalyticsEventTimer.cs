using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using DorleVan.Shared.Models.Analytics;
using DorleVan.Shared.Services.Lifecycle;

using static System.Reactive.Linq.Observable;

namespace DorleVan.Shared.Services.Analytics;

public sealed class AnalyticsEventTimer : IAnalyticsEventTimer
{
    private readonly ILifecycleService _lifecycleService;
    private readonly ISubject<AnalyticsEventType> _eventSignalsSubject;

    public AnalyticsEventTimer(ILifecycleService lifecycleService)
    {
        _lifecycleService = lifecycleService;
        _eventSignalsSubject = new Subject<AnalyticsEventType>();
    }

    /// <summary>
    /// DistinctUntilChanged drops consecutive repeats, so two EndTimed signals in a row reach
    /// subscribers only once until a different type is pushed in between.
    /// </summary>
    public IObservable<AnalyticsEventType> EventSignals => _eventSignalsSubject.DistinctUntilChanged();

    /// <summary>
    /// Starts timing: BeginTimed now, EndTimed while the app is in the background and BeginTimed
    /// when it returns. Disposing the result ends the timing with EndTimed.
    /// </summary>
    public IDisposable Begin()
    {
        _eventSignalsSubject.OnNext(AnalyticsEventType.BeginTimed);
        var subscription = _lifecycleService.IsInBackground
            .Select(x => x ? AnalyticsEventType.EndTimed : AnalyticsEventType.BeginTimed)
            .Subscribe(_eventSignalsSubject.OnNext);
        return Disposable.Create(() =>
        {
            subscription.Dispose();
            EndEvent();
        });
    }

    /// <summary>
    /// Called when a timing ends; it only feeds the signal subject.
    /// </summary>
    private void EndEvent() => _eventSignalsSubject.OnNext(AnalyticsEventType.EndTimed);
}
