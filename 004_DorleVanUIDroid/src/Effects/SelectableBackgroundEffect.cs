/*
 * Adds a touch ripple, in the color the element carries through ViewEffects, over the view's
 * existing background.
 */
using Android.Content.Res;
using Android.Graphics.Drawables;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Android.Runtime;
using DorleVan.UI.Effects;
using Xamarin.Platform;

namespace DorleVan.UI.Droid.Effects {
	public class SelectableBackgroundEffect : PlatformEffect {
		[Preserve]
		public SelectableBackgroundEffect() {
		}

		protected override void OnAttached() {
			var view = Control ?? Container;

			// A single state spec holding one zero matches every state, so the ripple uses this
			// one color whatever the view's state.
			var colorStateList = new ColorStateList(new[]
			{
				new int[1]
			},
			new[]
			{
				(int)ViewEffects.GetSelectableBackgroundColor(Element).ToAndroid()
			});
			view.SetBackground(new RippleDrawable(colorStateList, view.Background, null));
		}

		protected override void OnDetached() {
		}
	}
}
