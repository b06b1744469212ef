/*
 * Adapts Glide's CustomViewTarget to delegates, so a caller can pass lambdas for the ready,
 * cleared and failed callbacks instead of subclassing the target.
 */
using System;
using Android.Graphics.Drawables;
using Bumptech.Glide.Request.Target;
using Bumptech.Glide.Request.Transition;
using Object = Java.Lang.Object;

namespace DorleVan.UI.Droid.ViewUtils;

public sealed class GlideViewTarget<T> : CustomViewTarget
    where T : class
{
    private readonly Action<T, ITransition> _resourceReady;
    private readonly Action<Drawable> _resourceCleared;
    private readonly Action<Drawable> _loadFailed;

    public GlideViewTarget(Object view, Action<T, ITransition> resourceReady, Action<Drawable> resourceCleared = null, Action<Drawable> loadFailed = null)
        : base(view)
    {
        _resourceReady = resourceReady;
        _resourceCleared = resourceCleared;
        _loadFailed = loadFailed;
    }

    protected override void OnResourceCleared(Drawable drawable)
    {
        _resourceCleared?.Invoke(drawable);
    }

    public override void OnLoadFailed(Drawable drawable)
    {
        _loadFailed?.Invoke(drawable);
    }

    public override void OnResourceReady(Object resource, ITransition transition)
    {
        // resourceReady is required because it is invoked without a null check. The resource is
        // cast with as, so a Java object that is not a T arrives as null.
        _resourceReady.Invoke(resource as T, transition);
    }
}
