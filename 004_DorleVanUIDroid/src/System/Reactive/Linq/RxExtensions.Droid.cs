/*
 * Maps a boolean stream to Android visibility: true gives Visible, false gives notVisible, Gone by
 * default.
 */
using Android.Views;
using System;
using System.Linq;

namespace System.Reactive.Linq
{
    public static class DroidObservableExtensions
    {
        public static IObservable<ViewStates> ToVisibility(this IObservable<bool> source, ViewStates notVisible = ViewStates.Gone)
        {
            return source.Select(x => x ? ViewStates.Visible : notVisible);
        }
    }
}
