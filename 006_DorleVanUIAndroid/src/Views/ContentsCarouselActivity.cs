/*
 * Hosts the contents carousel, parsing one content item from the launching intent's JSON extra and
 * reading where the screen was opened from. The carousel view model gets a factory that makes a
 * ContentItemViewModel for each item passed to it. The status and navigation bars follow the
 * content top bar color, applied again on each color change until OnDestroy ends the subscription.
 */
using System;
using System.Reactive.Linq;
using Android.App;
using DorleVan.Shared.Models.Contents;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Editions;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.DynamicLink;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.Lifecycle;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.NetworkState;
using DorleVan.Shared.Services.TORDENIA;
using DorleVan.Shared.Services.Sharing;
using DorleVan.Shared.Services.Storage;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.ViewModels.Factories;
using DorleVan.Shared.Views;
using DorleVan.Shared.Views.Base;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;

namespace DorleVan.UI.Android.Views
{
	[Activity(Label = "ContentsCarouselActivity")]
	public class ContentsCarouselActivity : MauiContainerActivity<IContentsCarouselViewModel>
	{
		/// <summary>
		/// Key for the content item, which travels as a JSON string that ContentItem.FromJson
		/// parses.
		/// </summary>
		public const string IntentKeyContentItem = "intent_key_content_item";
        IDisposable _colorDisposable;

        public ContentsCarouselActivity()
        {
        }

        public ContentsCarouselActivity(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }

		protected override ContentViewBase<IContentsCarouselViewModel> CreateMauiView()
		{
			var contentItem = ContentItem.FromJson(Intent.GetStringExtra(IntentKeyContentItem));
			// The same opened-from key as in ContentFeedActivity, written inline here.
			var openedFrom = Intent.GetStringExtra("intent_key_opened_from");

			var viewModelFactory = new ContentItemViewModelFactory(x => new ContentItemViewModel(x));

			// The view gets FinishAnimated as its close action.
			return new ContentsCarouselView(
				viewModel: new ContentsCarouselViewModel(viewModelFactory, contentItem, openedFrom),
				closeAction: FinishAnimated
			);
		}

		protected override void SetStatusAndNavigationBarColor()
		{
			// Set once now; the subscription below sets the color again on each color change.
			UiUtils.SetStatusAndNavigationBarColor(this, ColorsDictionary.ContentTopBarBackground);
			_colorDisposable = ColorsDictionary.ColorChangedSignals
			                            .ObserveOn(Schedulers.MainScheduler)
			                            .SubscribeSafe(x => UiUtils.SetStatusAndNavigationBarColor
			                        (this, ColorsDictionary.ContentTopBarBackground));
		}

        protected override void OnDestroy()
		{
			base.OnDestroy();
			// Ends the color subscription so it no longer touches the destroyed activity.
			_colorDisposable?.Dispose();
		}	
	}
}
