/*
 * Gives a view an Android elevation shadow sized from the element's ViewEffects shadow radius, and
 * on detach sets the background to transparent and the elevation to zero.
 */
using Android.Content.Res;
using Android.Graphics.Drawables;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Android.Runtime;
using AndroidX.Core.View;
using DorleVan.UI.Effects;
using Xamarin.Platform;

namespace DorleVan.UI.Droid.Effects {
	public class ShadowEffect : PlatformEffect {
		[Preserve]
		public ShadowEffect() {
		}

		protected override void OnAttached() {
			var view = Container ?? Control;
			if (view != null){
				SetBackgroundColorIfNeeded(view);

				// The radius is taken in density-independent units and scaled to pixels; a radius
				// of 4 at density 2.5 gives elevation 10.
				ViewCompat.SetElevation(
				    view,
				    ViewEffects.GetShadowRadius(Element) * view.Context.Resources.DisplayMetrics.Density
				);
			}
		}

		static void SetBackgroundColorIfNeeded(Android.Views.View view) {
			if (view.Background == null) {
				view.SetBackgroundColor(Android.Graphics.Color.White);
			}
		}

		protected override void OnDetached() {
			var view = Container ?? Control;
			if (view != null)
			{
				view.SetBackgroundColor(Android.Graphics.Color.Transparent);
				ViewCompat.SetElevation(Container, 0);
			}
		}
	}
}
