// Replacement of the project's own missing DorleVan.Utility library: Observables, written from its callers.
using System.Reactive;
using System.Reactive.Linq;

namespace DorleVan
{
    /// <summary>
    /// Constant observables that emit once and complete.
    /// </summary>
    public static class Observables
    {
        public static IObservable<Unit> Unit { get; } = Observable.Return(System.Reactive.Unit.Default);

        public static IObservable<bool> True { get; } = Observable.Return(true);

        public static IObservable<bool> False { get; } = Observable.Return(false);
    }
}
