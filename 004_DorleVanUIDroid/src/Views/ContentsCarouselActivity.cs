/*
 * Shows a carousel of content items inside a Forms container activity. It starts from one content
 * item deserialized from an intent extra, along with an opened-from value. These go to a
 * ContentsCarouselViewModel whose factory builds a ContentItemViewModel for each item. Every
 * service, repository, timer and scheduler argument at both levels is passed as default, null for
 * these interface types, and the page receives FinishAnimated as its close action. After base
 * creation, the status and navigation bars take the content top-bar background color, applied at
 * once through StartWith and again on every color change. The subscription is disposed when the
 * activity is destroyed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Android.App;
using Android.OS;
using Android.Runtime;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.Lifecycle;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.NetworkState;
using DorleVan.Contracts.Services.Storage;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Contracts.ViewModels.Factories;
using DorleVan.Models.Contents;
using DorleVan.UI.Droid.ViewUtils;
using DorleVan.UI.Resources;
using DorleVan.UI.Utils;
using DorleVan.UI.Views;
using DorleVan.UI.Views.Base;
using DorleVan.ViewModels;

namespace DorleVan.UI.Droid.Views
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    [Activity(Label = nameof(ContentsCarouselActivity))]
    public class ContentsCarouselActivity : FormsContainerActivity<IContentsCarouselViewModel>
    {
        /// <summary>
        /// The sender must store the starting content item under this key as JSON readable by
        /// ContentItem.FromJson.
        /// </summary>
        public const string IntentKeyContentItem = "intent_key_content_item";
        
        private IDisposable? _colorDisposable;

        public ContentsCarouselActivity()
        {
        }

        public ContentsCarouselActivity(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        protected override ContentPageBase<IContentsCarouselViewModel>? CreateContentPage()
        {
            // Intent is dereferenced without a null check here, so this relies on the activity
            // having been started with an intent.
            var contentItem = ContentItem.FromJson(Intent.GetStringExtra(IntentKeyContentItem));
            var openedFrom = Intent.GetStringExtra(IntentKeyOpenedFrom);
            // The view model takes two scheduler parameters at the end, and both receive default.
            return new ContentsCarouselPage(new ContentsCarouselViewModel(
                    new ContentItemViewModelFactory(x => new ContentItemViewModel(x,
                        default(IAnalyticsService), default(Contracts.Services.DynamicLink.IDynamicLinkService), default(Contracts.Services.Navigation.INavigationService), default(Contracts.Services.Sharing.ISharingService), default(IUserInteractionService), default(Contracts.Repositories.IAppSettingsRepository), default(Contracts.Repositories.IContentsRepository), default(Contracts.Repositories.IUsersRepository), default(Contracts.Repositories.IUserSettingsRepository), default(IScheduler))), contentItem, openedFrom,
                default(IAnalyticsService), default(IFileService), default(ILifecycleService), default(INavigationService), default(INetworkStateService), default(IStorageService), default(IUserInteractionService), default(Contracts.Repositories.IAppSettingsRepository), default(Contracts.Repositories.IContentsRepository),
                default(Contracts.Repositories.ICoversRepository), default(Contracts.Repositories.IEditionsRepository), default(Contracts.Repositories.IUserSettingsRepository), default(Contracts.Services.Analytics.IAnalyticsEventTimer), default(IScheduler), default(IScheduler)),
                FinishAnimated);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            InitStatusBarColor();
        }

        /// <summary>
        /// Emissions are marshalled to the main scheduler before the window bars are touched.
        /// </summary>
        private void InitStatusBarColor()
        {
            _colorDisposable = ColorsDictionary.ColorChangedSignals
                .StartWith(Unit.Default)
                .Select(_ => ColorsDictionary.ContentTopBarBackground)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(x =>
                {
                    this.SetNavigationBarColor(x);
                    this.SetStatusBarColor(x);
                });
        }

        /// <summary>
        /// The subscription is disposed after base.OnDestroy, which ends color updates for this
        /// instance.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            _colorDisposable?.Dispose();
        }
    }
}
