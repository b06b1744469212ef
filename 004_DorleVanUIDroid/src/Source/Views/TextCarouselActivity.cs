/*
 * Fullscreen activity that sets the status and navigation bar color, shows the container layout
 * and then calls ReplaceFragment.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V4.App;
using DorleVan.UI.Droid.ViewUtils;
using Android.Views;

namespace DorleVan.UI.Droid.Source.Views
{
  [Activity (Label="TextCarouselActivity")]
	public partial class TextCarouselActivity : AppCompatActivity
	{
    /// <summary>
    /// Intent extra key names, exposed as constants so that senders can refer to them by name.
    /// </summary>
    public const string IntentKeyWidget = "intent_key_widget";
    public const string IntentKeyEditionLanguage = "intent_key_edition_language";

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			Window.SetFlags (WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
			this.SetStatusAndNavigationBarColorIfAboveKitkat(Resource.Color.garage);

			SetContentView (Resource.Layout.activity_container);

      ReplaceFragment ();
		}
	}
}
