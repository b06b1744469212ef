/*
 * Shows the content feed for a cover inside a Forms container activity. The cover comes from a
 * JSON intent extra, together with an opened-from value and an optional deep-link content item
 * token, which all go to a ContentFeedViewModel with every other dependency passed as default.
 * After base creation, the bar colors follow the content top-bar background, applied at once and
 * again on every color change. Finishing can play a flip exit transition.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Android.App;
using Android.OS;
using Android.Runtime;
using DorleVan.Contracts.ViewModels;
using DorleVan.Models.Contents;
using DorleVan.Models.Covers;
using DorleVan.ViewModels;
using DorleVan.UI.Droid.ViewUtils;
using DorleVan.UI.Resources;
using DorleVan.UI.Utils;
using DorleVan.UI.Views;
using DorleVan.UI.Views.Base;
using UiUtils = DorleVan.UI.Droid.ViewUtils.UiUtils;

namespace DorleVan.UI.Droid.Views
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    [Activity(Label = nameof(ContentFeedActivity))]
    public class ContentFeedActivity : FormsContainerActivity<IContentFeedViewModel>
    {
        /// <summary>
        /// The extras must match these keys: a JSON-serialized cover and a content item token
        /// string.
        /// </summary>
        public const string IntentKeyCover = "intent_key_cover";
        public const string IntentKeyContentItemToken = "intent_key_content_item_token";
        
        private IDisposable? _colorDisposable;

        public ContentFeedActivity()
        {
        }

        public ContentFeedActivity(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        protected override ContentPageBase<IContentFeedViewModel> CreateContentPage()
        {
            // The cover is parsed from JSON by Cover.FromJson. IntentKeyOpenedFrom is not declared
            // in this class.
            var cover = Cover.FromJson(Intent!.GetStringExtra(IntentKeyCover));
            var openedFrom = Intent.GetStringExtra(IntentKeyOpenedFrom);
            var deepLinkContentItemToken = Intent.GetStringExtra(IntentKeyContentItemToken);
            return new ContentFeedPage(new ContentFeedViewModel(cover, openedFrom, deepLinkContentItemToken,
                    default(Contracts.Services.Navigation.INavigationService), default(Contracts.Services.UserInteraction.IUserInteractionService), default(Contracts.Repositories.IAppSettingsRepository), default(Contracts.Repositories.IContentsRepository), default(Contracts.Repositories.IUsersRepository), 
                    default(Contracts.Repositories.IUserSettingsRepository), default(IScheduler)), FinishAnimated);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            InitStatusBarColor();
        }

        private void InitStatusBarColor()
        {
            // StartWith emits one value at subscription, so the current color is applied right
            // away as well as on each later signal.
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
        /// OverridePendingTransition must follow finishing, as Android requires for it to take
        /// effect. It runs only when AnimatesFlip is true, and otherwise the default exit
        /// transition is kept.
        /// </summary>
        public override void Finish()
        {
            base.Finish();
            if (AnimatesFlip)
                OverridePendingTransition(Resource.Animation.flip_x_45_admin, Resource.Animation.bootom_slide_out);
        }

        /// <summary>
        /// Disposing the subscription ends bar-color updates after the activity is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            _colorDisposable?.Dispose();
        }
    }
}
