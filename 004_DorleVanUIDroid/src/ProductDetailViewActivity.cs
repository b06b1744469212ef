using System;

using Android.App;
using Android.OS;
using Android.Util;
using Android.Views;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DorleVan.UI.Droid
{
	/// <summary>
	/// The theme supplies the see-through window; the label only names the activity and is not
	/// shown to the user.
	/// </summary>
	[Activity(Label = "ProductDetailViewActivity", Theme = "@style/Base.Theme.Transparent")]
	public sealed class ProductDetailViewActivity : TransparentFormsContainerActivity<Views.PopupPage>
	{
		public const string IntentKeyProduct = "intent_key_product";

		/// <summary>
		/// Android needs a public parameterless constructor to create the activity.
		/// </summary>
		public ProductDetailViewActivity()
		{
		}

		// NOTE: The constructor must initialize the "base" class with the
		//       handle and transfer values.
		public ProductDetailViewActivity(IntPtr handle, Android.Runtime.JniHandleOwnership ownership)
			: base (handle, ownership)
		{
		}
	}
}
