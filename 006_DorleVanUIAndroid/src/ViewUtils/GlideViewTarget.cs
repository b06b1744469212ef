/*
 * A Glide view target that forwards the ready, cleared and failed events to delegates given at
 * construction. The ready delegate is called unconditionally. The other two are optional and
 * skipped when null.
 */
using System;
using Bumptech.Glide.Request.Target;

namespace DorleVan.UI.Android.ViewUtils
{
  public sealed class GlideViewTarget<T> : CustomViewTarget where T : class
  {
    private readonly Action<T, Bumptech.Glide.Request.Transition.ITransition> _resourceReady;
    private readonly Action<global::Android.Graphics.Drawables.Drawable> _resourceCleared;
    private readonly Action<global::Android.Graphics.Drawables.Drawable> _loadFailed;

    public GlideViewTarget(Java.Lang.Object view,
                           Action<T, Bumptech.Glide.Request.Transition.ITransition> resourceReady,
                           Action<global::Android.Graphics.Drawables.Drawable> resourceCleared = null,
                           Action<global::Android.Graphics.Drawables.Drawable> loadFailed = null)
      : base(view)
    {
      _resourceReady = resourceReady;
      _resourceCleared = resourceCleared;
      _loadFailed = loadFailed;
    }

    protected override void OnResourceCleared(global::Android.Graphics.Drawables.Drawable drawable)
    {
      // Glide calls this when the load is cleared. If no callback was given, nothing happens.
      _resourceCleared?.Invoke(drawable);
    }

    public override void OnLoadFailed(global::Android.Graphics.Drawables.Drawable drawable)
    {
      _loadFailed?.Invoke(drawable);
    }

    public override void OnResourceReady(Java.Lang.Object resource,
                                         Bumptech.Glide.Request.Transition.ITransition transition)
    {
      // The resource is cast with as, so a resource that is not a T reaches the callback as null
      // instead of throwing an exception.
      _resourceReady(resource as T, transition);
    }
  }
}
