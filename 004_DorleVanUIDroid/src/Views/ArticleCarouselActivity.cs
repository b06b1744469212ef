/*
 * Hosts a carousel of articles inside a Forms container activity. The starting index and a JSON
 * array of article ids come from the launching intent. These build an ArticleCarouselViewModel
 * whose factory creates an ArticleViewModel for each item, and the page receives FinishAnimated as
 * its close action. After base creation, the activity subscribes to color-change signals to
 * repaint the status and navigation bars, and it disposes that subscription on destroy.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Newtonsoft.Json;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Analytics;
using DorleVan.Contracts.Services.DynamicLink;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.Sharing;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Contracts.ViewModels.Factories;
using DorleVan.Models.Articles;
using DorleVan.UI.Droid.ViewUtils;
using DorleVan.UI.Resources;
using DorleVan.UI.Utils;
using DorleVan.UI.Views;
using DorleVan.UI.Views.Base;
using DorleVan.ViewModels;

namespace DorleVan.UI.Droid.Views
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
    [Activity(Label = nameof(ArticleCarouselActivity))]
    public class ArticleCarouselActivity : FormsContainerActivity<IWebTextCarouselContainerViewModel>
    {
        /// <summary>
        /// The sender must put the extras under these exact keys: an int index and a JSON array of
        /// long ids.
        /// </summary>
        public const string IntentKeyIndex = "intent_key_index";
        public const string IntentKeyArticleIds = "intent_key_article_ids";

        private IDisposable? _colorsDisposable;

        public ArticleCarouselActivity()
        {
        }

        /// <summary>
        /// This constructor is used when the runtime wraps an existing Java instance through a JNI
        /// handle.
        /// </summary>
        public ArticleCarouselActivity(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        protected override ContentPageBase<IWebTextCarouselContainerViewModel>? CreateContentPage()
        {
            // A missing index extra falls back to 0, the first article.
            var index = Intent!.GetIntExtra(IntentKeyIndex, 0);
            var articleIds = JsonConvert.DeserializeObject<long[]>(Intent!.GetStringExtra(IntentKeyArticleIds));

            // Every service, repository and scheduler argument, both here and in the per-article
            // factory, is passed as default, which is null for these interface types.
            return new WebTextCarouselPage(new ArticleCarouselViewModel(
                    new ArticleViewModelFactory(x => new ArticleViewModel(x, 
                        default(IAnalyticsService), default(IDynamicLinkService), default(INavigationService), default(ISharingService), default(IUserInteractionService), default(IAppSettingsRepository), default(IArticlesRepository), default(IUserSettingsRepository), default(IScheduler))), 
                    articleIds, default(IArticleCategoriesRepository), default(IArticlesRepository), default(IScheduler),  default(IScheduler)), 
                FinishAnimated,
                index);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            InitStatusBarColor();
        }

        private void InitStatusBarColor()
        {
            // There is no StartWith here, so the bar colors change only after the first signal
            // from ColorChangedSignals. Each emission reads the current status-bar color and
            // applies it on the main scheduler.
            _colorsDisposable = ColorsDictionary.ColorChangedSignals
                .Select(_ => ColorsDictionary.StatusBar)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(x =>
                {
                    this.SetNavigationBarColor(x);
                    this.SetStatusBarColor(x);
                });
        }

        /// <summary>
        /// Disposing the subscription stops color updates reaching a destroyed activity.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            _colorsDisposable?.Dispose();
        }
    }
}
