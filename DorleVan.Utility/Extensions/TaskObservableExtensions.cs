// Replacement of the project's own missing DorleVan.Utility library: the Task ToObservable extensions, written from its callers.
using System.Reactive;
using System.Reactive.Threading.Tasks;

namespace DorleVan.Utility.Extensions
{
    public static class TaskObservableExtensions
    {
        /// <summary>
        /// An observable of the task: one Unit when it completes, or its error.
        /// </summary>
        public static IObservable<Unit> ToObservable(this Task task) =>
            System.Reactive.Threading.Tasks.TaskObservableExtensions.ToObservable(task);

        /// <summary>
        /// An observable of the task: its result when it completes, or its error.
        /// </summary>
        public static IObservable<T> ToObservable<T>(this Task<T> task) =>
            System.Reactive.Threading.Tasks.TaskObservableExtensions.ToObservable(task);
    }
}
