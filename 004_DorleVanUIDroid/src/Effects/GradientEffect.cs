/*
 * Paints a two-colour linear gradient behind a Xamarin.Forms element on Android. The colours and
 * orientation come from ViewEffects attached properties. The drawable goes on the native control,
 * or on the container when there is no control, and it is rebuilt when either colour property
 * changes.
 */
using System.ComponentModel;
using Android.Graphics.Drawables;
using Android.Views;
using DorleVan.UI.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DorleVan.UI.Droid.Effects
{
    public class GradientEffect : PlatformEffect
    { 
        Android.Views.View _view;

        /// <summary>
        /// Preserve keeps the linker from stripping this constructor, which is reached only through
        /// reflection.
        /// </summary>
        [Android.Runtime.Preserve]
        public GradientEffect()
        {
        }

        protected override void OnAttached()
        {
            // Container is the fallback for elements that have no native Control.
            _view = Control ?? Container; 

            SetGradient();
        }

        void SetGradient ()
        {
            var colors = new int[] { (int)ViewEffects.GetGradientColor1(Element).ToAndroid(), (int)ViewEffects.GetGradientColor2(Element).ToAndroid() }; 
            // Vertical orientation gives a top-to-bottom gradient, and any other value gives
            // left-to-right.
            var gradient = new GradientDrawable(ViewEffects.GetGradientOrientation(Element) == StackOrientation.Vertical ? GradientDrawable.Orientation.TopBottom : GradientDrawable.Orientation.LeftRight, colors);
            _view.SetBackground(gradient);
        }

        /// <summary>
        /// Only the two colour properties trigger a rebuild; the gradient is replaced completely,
        /// not updated in place.
        /// </summary>
        protected override void OnElementPropertyChanged(PropertyChangedEventArgs args)
        {
            if (args.PropertyName ==  ViewEffects.GradientColor1Property.PropertyName 
                || args.PropertyName == ViewEffects.GradientColor2Property.PropertyName)
            {
                SetGradient();
            }
        }

        /// <summary>
        /// Detaching leaves the gradient background on the view.
        /// </summary>
        protected override void OnDetached()
        {
        }
    }
}
