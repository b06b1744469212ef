// Stand-in for ReactiveUI.Maui's view activation (package not served): a MAUI view is active while it is
// loaded (Loaded/Unloaded, i.e. in a window) or, lacking a window, while it has a handler.
using System.Reactive.Linq;
using Microsoft.Maui.Controls;

namespace ReactiveUI.Maui
{
    public class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view) => typeof(VisualElement).IsAssignableFrom(view) ? 10 : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            if (view is not VisualElement element)
            {
                return Observable.Return(false);
            }

            var loaded = Observable.FromEventPattern(h => element.Loaded += h, h => element.Loaded -= h).Select(_ => true);
            var unloaded = Observable.FromEventPattern(h => element.Unloaded += h, h => element.Unloaded -= h).Select(_ => false);
            var handler = Observable.FromEventPattern(h => element.HandlerChanged += h, h => element.HandlerChanged -= h)
                                    .Select(_ => element.Handler != null);
            return Observable.Defer(() => Observable.Return(element.IsLoaded || element.Handler != null))
                             .Concat(loaded.Merge(unloaded).Merge(handler))
                             .DistinctUntilChanged();
        }
    }

    /// <summary>
    /// Found by ReactiveUI's InitializeReactiveUI through its name, as for the real ReactiveUI.Maui.
    /// </summary>
    public class Registrations : IWantsToRegisterStuff
    {
        public void Register(Action<Func<object>, Type> registerFunction)
        {
            registerFunction(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
        }
    }
}
