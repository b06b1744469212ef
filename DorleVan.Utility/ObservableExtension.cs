// Replacement of the project's own missing DorleVan.Utility library: the Rx helpers (ObservableExtension, SubscribeSafeExtensions), written from its callers.
using System.Collections;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Utility;
using Genesis.Logging;
using ReactiveUI;

namespace System
{
    /// <summary>
    /// Rx helpers used across the app. Named ObservableExtension because System.ObservableExtensions
    /// belongs to System.Reactive.
    /// </summary>
    public static class ObservableExtension
    {
        private static readonly ILogger Logger = LoggerService.GetLogger(typeof(ObservableExtension));

        #region Errors

        /// <summary>
        /// Logs an error and ends the sequence without one.
        /// </summary>
        public static IObservable<T> CatchAndLogException<T>(this IObservable<T> source) =>
            source.CatchAndLogException(Observable.Empty<T>());

        /// <summary>
        /// Logs an error and goes on with the fallback.
        /// </summary>
        public static IObservable<T> CatchAndLogException<T>(this IObservable<T> source, IObservable<T> fallback) =>
            source.Catch<T, Exception>(e =>
            {
                Logger.Warn(e, "Exception caught in observable");
                return fallback;
            });

        /// <summary>
        /// Logs an error matching the predicate and goes on with the fallback; any other error passes on.
        /// </summary>
        public static IObservable<T> CatchAndLogParticularException<T>(this IObservable<T> source, Func<Exception, bool> predicate, IObservable<T> fallback) =>
            source.Catch<T, Exception>(e =>
            {
                if (!predicate(e))
                {
                    return Observable.Throw<T>(e);
                }

                Logger.Warn(e, "Exception caught in observable");
                return fallback;
            });

        /// <summary>
        /// Runs the action on an error; the error still passes on.
        /// </summary>
        public static IObservable<T> DoOnError<T>(this IObservable<T> source, Action<Exception> onError) =>
            source.Do(_ => { }, onError);

        /// <summary>
        /// Starts the task on an error without waiting for it; the error still passes on.
        /// </summary>
        public static IObservable<T> DoOnError<T>(this IObservable<T> source, Func<Exception, Task> onError) =>
            source.Do(_ => { }, e => onError(e).Ignore());

        public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted) =>
            source.Do(_ => { }, onCompleted);

        /// <summary>
        /// Logs each exception (e.g. of a command's ThrownExceptions) and passes it on.
        /// </summary>
        public static IObservable<Exception> LogThrownException(this IObservable<Exception> source) =>
            source.Do(e => Logger.Warn(e, "Thrown exception"));

        /// <summary>
        /// Logs the exceptions of work scheduled on the scheduler instead of crashing.
        /// </summary>
        public static IScheduler LogExceptions(this IScheduler scheduler) =>
            scheduler.Catch<Exception>(e =>
            {
                Logger.Error(e, "Exception in scheduled work");
                return true;
            });

        /// <summary>
        /// Resubscribes after an error, at most retryCount times. The retry waits for the delay when
        /// the error is one of delayOnExceptionTypes (or always, if none are given), else it comes at once.
        /// </summary>
        public static IObservable<T> RetryAfterDelay<T>(this IObservable<T> source, TimeSpan delay, int retryCount, IScheduler scheduler, params Type[] delayOnExceptionTypes) =>
            source.RetryWhen(errors => errors
                .Select((e, i) => (e, i))
                .SelectMany(x =>
                {
                    if (x.i >= retryCount)
                    {
                        return Observable.Throw<long>(x.e);
                    }

                    bool shouldDelay = delayOnExceptionTypes.Length == 0 || delayOnExceptionTypes.Any(t => t.IsInstanceOfType(x.e));
                    return shouldDelay ? Observable.Timer(delay, scheduler) : Observable.Return(0L);
                }));

        /// <summary>
        /// Resubscribes after the delay, at most retryCount times, when the error is a TException;
        /// any other error passes on.
        /// </summary>
        public static IObservable<T> RetryAfterDelay<T, TException>(this IObservable<T> source, TimeSpan delay, int retryCount, IScheduler scheduler)
            where TException : Exception =>
            source.RetryWhen(errors => errors
                .Select((e, i) => (e, i))
                .SelectMany(x => x.e is TException && x.i < retryCount
                    ? Observable.Timer(delay, scheduler)
                    : Observable.Throw<long>(x.e)));

        #endregion

        #region Signals and booleans

        public static IObservable<Unit> ToSignal<T>(this IObservable<T> source) =>
            source.Select(_ => Unit.Default);

        /// <summary>
        /// One Unit when the source completes.
        /// </summary>
        public static IObservable<Unit> ToSingleSignal<T>(this IObservable<T> source) =>
            source.IgnoreElements().Select(_ => Unit.Default).Concat(Observable.Return(Unit.Default));

        public static IObservable<Unit> MergeToSignal<T1, T2>(this IObservable<T1> source, IObservable<T2> other) =>
            source.ToSignal().Merge(other.ToSignal());

        public static IObservable<Unit> MergeToSignal<T1, T2, T3>(this IObservable<T1> source, IObservable<T2> other1, IObservable<T3> other2) =>
            Observable.Merge(source.ToSignal(), other1.ToSignal(), other2.ToSignal());

        public static IObservable<Unit> CombineLatestToSignal<T1, T2>(this IObservable<T1> source, IObservable<T2> other) =>
            source.CombineLatest(other, (_, _) => Unit.Default);

        public static IObservable<bool> ToTrue<T>(this IObservable<T> source) =>
            source.Select(_ => true);

        public static IObservable<bool> ToFalse<T>(this IObservable<T> source) =>
            source.Select(_ => false);

        public static IObservable<bool> Negate(this IObservable<bool> source) =>
            source.Select(x => !x);

        /// <summary>
        /// False until the source gives a value, then true.
        /// </summary>
        public static IObservable<bool> ToWasExecutedAtLeastOnce<T>(this IObservable<T> source) =>
            source.Select(_ => true).StartWith(false).DistinctUntilChanged();

        public static IObservable<bool> WhereIsTrue(this IObservable<bool> source) =>
            source.Where(x => x);

        public static IObservable<bool> WhereIsFalse(this IObservable<bool> source) =>
            source.Where(x => !x);

        /// <summary>
        /// Drops the first count false values; everything else passes.
        /// </summary>
        public static IObservable<bool> SkipWhereIsFalse(this IObservable<bool> source, int count) =>
            Observable.Defer(() =>
            {
                int skipped = 0;
                return source.Where(x => x || skipped++ >= count);
            });

        /// <summary>
        /// Lets only true values pass on.
        /// </summary>
        public static IObservable<bool> DoWhereIsTrue(this IObservable<bool> source) =>
            source.WhereIsTrue();

        /// <summary>
        /// Runs the action on each true value; every value passes on.
        /// </summary>
        public static IObservable<bool> DoWhereIsTrue(this IObservable<bool> source, Action action) =>
            source.Do(x =>
            {
                if (x)
                {
                    action();
                }
            });

        /// <summary>
        /// Runs the action on each false value; every value passes on.
        /// </summary>
        public static IObservable<bool> DoWhereIsFalse(this IObservable<bool> source, Action action) =>
            source.Do(x =>
            {
                if (!x)
                {
                    action();
                }
            });

        /// <summary>
        /// True while the latest values of all the sources are true.
        /// </summary>
        public static IObservable<bool> CombineLatestAsAnd(this IObservable<bool> source, params IObservable<bool>[] others) =>
            others.Prepend(source).CombineLatest(x => x.All(y => y));

        /// <summary>
        /// True while the latest value of any of the sources is true.
        /// </summary>
        public static IObservable<bool> CombineLatestAsOr(this IObservable<bool> source, params IObservable<bool>[] others) =>
            others.Prepend(source).CombineLatest(x => x.Any(y => y));

        #endregion

        #region Filtering

        public static IObservable<T> DoWhere<T>(this IObservable<T> source, Func<T, bool> predicate, Action<T> action) =>
            source.Do(x =>
            {
                if (predicate(x))
                {
                    action(x);
                }
            });

        /// <summary>
        /// Filter with an asynchronous predicate; the order of the values is kept.
        /// </summary>
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, Task<bool>> predicate) =>
            source
                .Select(x => Observable.FromAsync(() => predicate(x)).Where(b => b).Select(_ => x))
                .Concat();

        public static IObservable<TList> WhereHasItems<TList>(this IObservable<TList> source)
            where TList : IEnumerable =>
            source.Where(x => x != null && x.GetEnumerator().MoveNext());

        public static IObservable<string> WhereNotEmpty(this IObservable<string> source) =>
            source.Where(x => !string.IsNullOrEmpty(x));

        public static IObservable<int> WhereGreaterZero(this IObservable<int> source) =>
            source.Where(x => x > 0);

        public static IObservable<double> WhereGreaterZero(this IObservable<double> source) =>
            source.Where(x => x > 0);

        public static IObservable<float> WhereGreaterZero(this IObservable<float> source) =>
            source.Where(x => x > 0);

        public static IObservable<int> WhereGreaterEqualZero(this IObservable<int> source) =>
            source.Where(x => x >= 0);

        public static IObservable<double> WhereGreaterEqualZero(this IObservable<double> source) =>
            source.Where(x => x >= 0);

        /// <summary>
        /// Applies the selector to the values matching the predicate; other values pass unchanged.
        /// </summary>
        public static IObservable<T> SelectWhen<T>(this IObservable<T> source, Func<T, bool> predicate, Func<T, T> selector) =>
            source.Select(x => predicate(x) ? selector(x) : x);

        #endregion

        #region Distinct

        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source, Func<T, T, bool> equals) =>
            source.DistinctUntilChanged(new FuncEqualityComparer<T>(equals));

        /// <summary>
        /// Drops a list that is element-wise equal to the previous one.
        /// </summary>
        public static IObservable<TList> DistinctUntilChangedLists<TList>(this IObservable<TList> source)
            where TList : IEnumerable =>
            source.DistinctUntilChanged(new FuncEqualityComparer<TList>((l, r) => SequenceEquals(l, r)));

        public static IObservable<TEnumerable> DistinctUntilChangedEnumerables<TEnumerable>(this IObservable<TEnumerable> source)
            where TEnumerable : IEnumerable =>
            source.DistinctUntilChangedLists();

        /// <summary>
        /// Drops groupings whose keys and elements equal the previous ones.
        /// </summary>
        public static IObservable<TGroupings> DistinctUntilChangedGroupings<TGroupings>(this IObservable<TGroupings> source)
            where TGroupings : IEnumerable =>
            source.DistinctUntilChanged(new FuncEqualityComparer<TGroupings>((l, r) => SequenceEquals(l, r, GroupingEquals)));

        private static bool GroupingEquals(object l, object r)
        {
            if (l is IEnumerable lhs && r is IEnumerable rhs && l.GetType() == r.GetType())
            {
                object lKey = l.GetType().GetProperty("Key")?.GetValue(l);
                object rKey = r.GetType().GetProperty("Key")?.GetValue(r);
                return Equals(lKey, rKey) && SequenceEquals(lhs, rhs);
            }

            return Equals(l, r);
        }

        private static bool SequenceEquals(IEnumerable l, IEnumerable r) => SequenceEquals(l, r, Equals);

        private static bool SequenceEquals(IEnumerable l, IEnumerable r, Func<object, object, bool> itemEquals)
        {
            if (ReferenceEquals(l, r))
            {
                return true;
            }

            if (l == null || r == null)
            {
                return false;
            }

            var lItems = l.Cast<object>().ToList();
            var rItems = r.Cast<object>().ToList();
            return lItems.Count == rItems.Count && lItems.Zip(rItems, itemEquals).All(x => x);
        }

        /// <summary>
        /// Drops a value equal to one given within the window before it.
        /// </summary>
        public static IObservable<T> TimedDistinct<T>(this IObservable<T> source, TimeSpan window) =>
            source.Timestamp()
                .Scan((last: default(Timestamped<T>), pass: false), (acc, x) =>
                {
                    bool isRepeat = acc.last.Timestamp != default
                        && EqualityComparer<T>.Default.Equals(acc.last.Value, x.Value)
                        && x.Timestamp - acc.last.Timestamp < window;
                    return (isRepeat ? acc.last : x, !isRepeat);
                })
                .Where(x => x.pass)
                .Select(x => x.last.Value);

        /// <summary>
        /// The first value at once, later ones throttled.
        /// </summary>
        public static IObservable<T> ThrottleAfterFirst<T>(this IObservable<T> source, TimeSpan dueTime, IScheduler scheduler) =>
            source.Publish(x => x.Take(1).Concat(x.Throttle(dueTime, scheduler)));

        #endregion

        #region Lists

        /// <summary>
        /// Emits the items of each list one by one.
        /// </summary>
        public static IObservable<T> Iterate<T>(this IObservable<IEnumerable<T>> source) =>
            source.SelectMany(x => x ?? Enumerable.Empty<T>());

        /// <summary>
        /// Runs the action for each item of each list; the lists pass on.
        /// </summary>
        public static IObservable<IEnumerable<T>> Iterate<T>(this IObservable<IEnumerable<T>> source, Action<T> action) =>
            source.Do(x =>
            {
                foreach (var item in x ?? Enumerable.Empty<T>())
                {
                    action(item);
                }
            });

        #endregion

        #region Sources

        /// <summary>
        /// The getter's value each time PropertyChanged is raised for the property.
        /// </summary>
        public static IObservable<T> FromPropertyChanged<T>(this ComponentModel.INotifyPropertyChanged source, string propertyName, Func<T> getter) =>
            Observable
                .FromEventPattern<ComponentModel.PropertyChangedEventHandler, ComponentModel.PropertyChangedEventArgs>(
                    h => source.PropertyChanged += h,
                    h => source.PropertyChanged -= h)
                .Where(x => x.EventArgs.PropertyName == propertyName)
                .Select(_ => getter());

        /// <summary>
        /// Connects once and never disconnects.
        /// </summary>
        public static IObservable<T> PermaRef<T>(this IConnectableObservable<T> source)
        {
            source.Connect();
            return source;
        }

        /// <summary>
        /// True while the view is activated, false before and while it is deactivated. Subscribes at
        /// once, so that an activation before the first subscriber is not missed.
        /// </summary>
        public static IObservable<bool> IsActivated(ICanActivate view)
        {
            var isActivated = Observable
                .Merge(view.Activated.ToTrue(), view.Deactivated.ToFalse())
                .StartWith(false)
                .DistinctUntilChanged()
                .Replay(1);
            isActivated.Connect();
            return isActivated;
        }

        #endregion
    }

    public static class SubscribeSafeExtensions
    {
        private static readonly ILogger Logger = LoggerService.GetLogger(typeof(SubscribeSafeExtensions));

        /// <summary>
        /// Subscribes without a handler; an error is logged instead of being thrown.
        /// </summary>
        public static IDisposable SubscribeSafe<T>(this IObservable<T> source) =>
            source.Subscribe(_ => { }, LogError);

        public static IDisposable SubscribeSafe<T>(this IObservable<T> source, Action onNext) =>
            source.Subscribe(_ => onNext(), LogError);

        public static IDisposable SubscribeSafe<T>(this IObservable<T> source, Action<T> onNext) =>
            source.Subscribe(onNext, LogError);

        public static IDisposable SubscribeSafe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) =>
            source.Subscribe(onNext, e =>
            {
                LogError(e);
                onError(e);
            });

        private static void LogError(Exception e) =>
            Logger.Error(e, "Exception in observable subscription");
    }
}
