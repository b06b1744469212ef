using System;
using System.Reactive;
using System.Reactive.Linq;
using Android.Text;
using Android.Views.InputMethods;
using Android.Widget;

namespace DorleVan.UI.Android.ViewUtils;

/// <summary>
/// An edit text's editor actions and text changes as observables.
/// </summary>
public static class EditTextObservables
{
    /// <summary>
    /// Signals each time the keyboard's action key sends the given action, e.g. Done.
    /// </summary>
    public static IObservable<Unit> EditorActionObservable(this EditText editText, ImeAction action) =>
        Observable.FromEventPattern<TextView.EditorActionEventArgs>(editText, nameof(EditText.EditorAction))
            .Where(x => x.EventArgs.ActionId == action)
            .ToSignal();

    /// <summary>
    /// The whole text after each change.
    /// </summary>
    public static IObservable<string> TextChangedObservable(this EditText editText) =>
        Observable.FromEventPattern<TextChangedEventArgs>(editText, nameof(EditText.TextChanged))
            .Select(_ => editText.Text);
}
