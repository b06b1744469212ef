/*
 * Renders a TouchObservableView as a plain Android view and reports each finger press and release
 * to the element as touch-began and touch-ended calls.
 */
using System;
using Android.Content;
using Android.Views;
using DorleVan.UI.Controls;
using Xamarin.Forms.Platform.Android;
using Xamarin.Platform;

namespace DorleVan.UI.Droid.Renderers
{
    public class TouchObservableViewRenderer : ViewRenderer<TouchObservableView, View>
    {
        View _view;

        public TouchObservableViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TouchObservableView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // A new native view is made for each new element, and its Touch handler is what
                // feeds the element.
                _view = new View(Context);
                _view.Touch += OnViewTouch;
                SetNativeControl(_view);
            }
        }

        private void OnViewTouch(object sender, Android.Views.View.TouchEventArgs e)
        {
            // Only Down and Up are forwarded; Move, Cancel and other actions are ignored, so a
            // cancelled gesture produces no end call.
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    Element.OnTouchBegan();
                    break;
                case MotionEventActions.Up:
                    Element.OnTouchEnd();
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (_view != null && !disposing)
            {
                _view.Touch -= OnViewTouch;
            }
        }
    }
}
