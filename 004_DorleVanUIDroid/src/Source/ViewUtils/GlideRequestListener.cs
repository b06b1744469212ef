/*
 * Glide request listener that sets the loaded drawable on the target itself with a 300 ms
 * cross-fade transition, then runs a callback so callers know when the image is shown.
 */
using Bumptech.Glide.Load;
using Bumptech.Glide.Load.Engine;
using Bumptech.Glide.Request;
using Bumptech.Glide.Request.Target;
using Bumptech.Glide.Request.Transition;
using Java.Lang;
using System;

namespace DorleVan.UI.Droid.Source.ViewUtils
{
    public class GlideRequestListener : Java.Lang.Object, IRequestListener
    {
        private readonly Action _resourceReadyAction;

        public GlideRequestListener(Action resourceReadyAction)
        {
            _resourceReadyAction = resourceReadyAction;
        }

        public bool OnLoadFailed(GlideException e, Java.Lang.Object model, ITarget target, bool isFirstResource)
        {
            return false;
        }

        public bool OnResourceReady(Java.Lang.Object resource, Java.Lang.Object model, ITarget target, DataSource dataSource, bool isFirstResource)
        {
            target.OnResourceReady(resource, new DrawableCrossFadeTransition(300, false));
            _resourceReadyAction();
            // Returning true tells Glide the target has already been updated here. OnLoadFailed
            // returns false, so Glide still applies its own failure handling.
            return true;
        }
    }
}
