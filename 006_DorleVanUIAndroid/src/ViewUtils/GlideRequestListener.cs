/*
 * A Glide request listener that, on success, puts the loaded resource onto its target itself with
 * a 300 ms fade and then runs a callback. Failures are left to Glide's usual handling.
 */
using System;
using Bumptech.Glide.Load.Engine;
using Bumptech.Glide.Request;
using Bumptech.Glide.Request.Target;
using Bumptech.Glide.Request.Transition;
using DrawableCrossFadeTransition = Bumptech.Glide.Request.Transition.DrawableCrossFadeTransition;
using ITarget = Bumptech.Glide.Request.Target.ITarget;

namespace DorleVan.UI.Android.ViewUtils
{
  public class GlideRequestListener : Java.Lang.Object, IRequestListener
  {
    private readonly Action _resourceReadyAction;

    public GlideRequestListener(Action resourceReadyAction)
    {
      _resourceReadyAction = resourceReadyAction;
    }

    public bool OnLoadFailed(GlideException e,
                             Java.Lang.Object model,
                             ITarget target,
                             bool isFirstResource)
    {
      // Returning false lets Glide go on to tell the target about the failure as it normally
      // would.
      return false;
    }

    public bool OnResourceReady(Java.Lang.Object resource,
                                Java.Lang.Object model,
                                ITarget target,
                                Bumptech.Glide.Load.DataSource dataSource,
                                bool isFirstResource)
    {
      target.OnResourceReady(resource,
                             new DrawableCrossFadeTransition(300, false));

      _resourceReadyAction();

      // Returning true tells Glide the resource has already been handled, so Glide does not
      // deliver it to the target a second time. The callback runs after the target already holds
      // the resource.
      return true;
    }
  }
}
