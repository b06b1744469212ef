// Replacement of the project's own missing DorleVan.Utility library: DisposableEvents, written from its callers.
using System.Reactive.Disposables;

namespace System
{
    public static class EventExtensions
    {
        /// <summary>
        /// Adds the handler to the named event of the target; disposing removes it again.
        /// </summary>
        public static IDisposable DisposableEvents(this object target, string eventName, EventHandler<EventArgs> handler)
        {
            var eventInfo = target.GetType().GetEvent(eventName)
                ?? throw new ArgumentException($"{target.GetType().Name} has no event {eventName}", nameof(eventName));
            var typedHandler = Delegate.CreateDelegate(eventInfo.EventHandlerType!, handler.Target, handler.Method);
            eventInfo.AddEventHandler(target, typedHandler);
            return Disposable.Create(() => eventInfo.RemoveEventHandler(target, typedHandler));
        }
    }
}
