/*
 * Android activity whose screen comes from a forms container typed to the text carousel view
 * model; it also exposes two constant key strings.
 */
using Android.App;
using DorleVan.Contracts.ViewModels;

namespace DorleVan.UI.Droid.Views
{
	[Activity(Label = "TextCarouselActivity")]
	public class TextCarouselActivity : FormsContainerActivity<ITextCarouselViewModel>
	{
		public const string IntentKeyWidget = "intent_key_widget";
		public const string IntentKeyEditionLanguage = "intent_key_edition_language";

	}
}
