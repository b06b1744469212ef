/*
 * Hosts the content feed screen, whose MAUI view and view model are built from a cover, an
 * opened-from value and an optional start item token read from the launching intent. The status
 * and navigation bars follow the content top bar color, applied again on each color change until
 * OnDestroy ends the subscription, and finishing can end with a flip transition.
 */
using System;
using System.Reactive.Linq;
using Android.App;
using DorleVan.Shared.Models.Contents;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.Lifecycle;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.Sharing;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.Views;
using DorleVan.Shared.Views.Base;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;

namespace DorleVan.UI.Android.Views
{
	[Activity(Label = "ContentFeedActivity")]
	public class ContentFeedActivity : MauiContainerActivity<IContentFeedViewModel>
	{
		/// <summary>
		/// Intent keys callers must use; the cover travels as a JSON string that Cover.FromJson
		/// parses.
		/// </summary>
		public const string IntentKeyCover = "intent_key_cover";
		public const string IntentKeyContentItemToken = "intent_key_content_item_token";
        IDisposable _colorDisposable;

        public ContentFeedActivity()
        {
        }

        public ContentFeedActivity(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership)
            : base(handle, ownership)
        {

        }

        protected override ContentViewBase<IContentFeedViewModel> CreateMauiView()
		{
			var cover = Cover.FromJson(Intent.GetStringExtra(IntentKeyCover));
			var openedFrom = Intent.GetStringExtra("intent_key_opened_from");
			var initialContentItemToken = Intent.GetStringExtra(IntentKeyContentItemToken);

			// The view gets FinishAnimated as its close action.
			return new ContentFeedView(
				viewModel: new ContentFeedViewModel(cover: cover,
													openedFrom: openedFrom,
													contentItemToken: initialContentItemToken),
				closeAction: FinishAnimated
			);
		}

		protected override void SetStatusAndNavigationBarColor()
		{
			// Set once now; the subscription below sets the color again on each color change.
			UiUtils.SetStatusAndNavigationBarColor(this,  ColorsDictionary.ContentTopBarBackground);
			_colorDisposable = ColorsDictionary.ColorChangedSignals
			                            .ObserveOn(Schedulers.MainScheduler)
			                            .SubscribeSafe(x => UiUtils.SetStatusAndNavigationBarColor
			                        (this, ColorsDictionary.ContentTopBarBackground));
		}

		public override void Finish()
		{
			base.Finish();

			// The flip transition replaces the default one only when AnimatesFlip is set, and it
			// is applied right after Finish.
			if(AnimatesFlip)
			{
				OverridePendingTransition(Resource.Animation.flip_left, Resource.Animation.flip_right);
			}
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Ends the color subscription so it no longer touches the destroyed activity.
			_colorDisposable?.Dispose();
		}	
	}
}
