/*
 * Maps an observable of booleans to Android view visibility states, so a flag stream can drive
 * whether a view shows.
 */
using System.Reactive.Linq;
using Android.Views;

namespace System.Reactive.Linq;

public static class DroidObservableExtensions
{
    public static IObservable<ViewStates> ToVisibility(
        this IObservable<bool> source,
        ViewStates notVisible = ViewStates.Gone)
    {
        return from x in source
            select x ? ViewStates.Visible : notVisible;
    }

}
