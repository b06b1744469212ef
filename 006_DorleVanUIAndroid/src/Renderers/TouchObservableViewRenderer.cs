/*
 * Connects a shared TouchObservableView to a plain native Android view. When an element is
 * attached, a new native view is created, its touch events are subscribed, and the Down, Up and
 * Cancel actions are passed on to the element's began, end and cancel callbacks.
 */
using Android.Views;
using Microsoft.Maui.Controls.Handlers.Compatibility;
using Microsoft.Maui.Controls.Platform;
using DorleVan.Shared.Controls;
using View = Android.Views.View;

namespace DorleVan.UI.Android.Renderers;

public class TouchObservableViewRenderer : ViewRenderer<TouchObservableView, View>
{
    private View _view;
    public TouchObservableViewRenderer(Context context) : base(context)
    {
    }

    protected override void OnElementChanged(ElementChangedEventArgs<TouchObservableView> e)
    {
        base.OnElementChanged(e);

        // Setting the native view only runs when an element is attached, so a detach (null
        // NewElement) leaves the existing view and its subscription in place.
        if (e.NewElement != null)
        {
            _view = new View(Context);
            _view.Touch += OnViewTouch;
            SetNativeControl(_view);
        }
    }

    private void OnViewTouch(object sender, View.TouchEventArgs e)
    {
        // Move is ignored. A cancelled gesture ends the touch without a click.
        switch (e.Event?.Action)
        {
            case MotionEventActions.Down:
                Element?.OnTouchBegan();
                break;

            case MotionEventActions.Up:
                Element?.OnTouchEnd();
                break;

            case MotionEventActions.Cancel:
                Element?.OnTouchCancel();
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
