/*
 * Adapts optional C# delegates to Android's Animator.IAnimatorListener, so a caller passes only
 * the callbacks it needs as named arguments and the rest do nothing. Deriving from
 * Java.Lang.Object lets the Android runtime hold and call the listener.
 */
using System;
using Android.Animation;

namespace DorleVan.UI.Android.ViewUtils;

/// <summary>
/// An animator listener that hands each callback to the action given for it, if any.
/// </summary>
public sealed class AnimatorListener : Java.Lang.Object, Animator.IAnimatorListener
{
    /// <summary>
    /// Each field is set once in the constructor; null means that callback is ignored.
    /// </summary>
    private readonly Action<Animator>? _onAnimationStart;
    private readonly Action<Animator>? _onAnimationEnd;
    private readonly Action<Animator>? _onAnimationCancel;
    private readonly Action<Animator>? _onAnimationRepeat;

    public AnimatorListener(
        Action<Animator>? onAnimationStart = null,
        Action<Animator>? onAnimationEnd = null,
        Action<Animator>? onAnimationCancel = null,
        Action<Animator>? onAnimationRepeat = null)
    {
        _onAnimationStart = onAnimationStart;
        _onAnimationEnd = onAnimationEnd;
        _onAnimationCancel = onAnimationCancel;
        _onAnimationRepeat = onAnimationRepeat;
    }

    /// <summary>
    /// The null-conditional call makes a callback without an action a no-op rather than a
    /// NullReferenceException.
    /// </summary>
    public void OnAnimationStart(Animator animation) => _onAnimationStart?.Invoke(animation);

    public void OnAnimationEnd(Animator animation) => _onAnimationEnd?.Invoke(animation);

    public void OnAnimationCancel(Animator animation) => _onAnimationCancel?.Invoke(animation);

    public void OnAnimationRepeat(Animator animation) => _onAnimationRepeat?.Invoke(animation);
}
