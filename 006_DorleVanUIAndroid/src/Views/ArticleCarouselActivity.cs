/*
 * Hosts a MAUI article carousel inside its own Android activity. The start index, category id and
 * article id list arrive as intent extras; the id list is a JSON-encoded long array. From these it
 * builds an article carousel view model and a WebTextCarouselView that closes the activity with
 * FinishAnimated. While the activity lives, the status and navigation bar colors follow the
 * StatusBar color from the color dictionary.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Newtonsoft.Json;
using DorleVan.Shared.Models.Articles;
using DorleVan.Shared.Services.Analytics;
using DorleVan.Shared.Services.Categories;
using DorleVan.Shared.Services.DynamicLink;
using DorleVan.Shared.Services.Navigation;
using DorleVan.Shared.Services.Sharing;
using DorleVan.Shared.Services.UserInteraction;
using DorleVan.Shared.Utils;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.ViewModels.Factories;
using DorleVan.Shared.Views;
using DorleVan.UI.Android.ViewUtils;
using DorleVan.UI.Resources;
using System;
using System.Reactive.Linq;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Views.Base;

namespace DorleVan.UI.Android.Views
{
    [Activity(Label = "ArticleCarouselActivity")]
    public class ArticleCarouselActivity : MauiContainerActivity<IWebTextCarouselContainerViewModel>
    {
        /// <summary>
        /// These keys must match the ones the launching code uses when filling the intent.
        /// </summary>
        public const string IntentKeyIndex = "intent_key_index";
        public const string IntentKeyCategoryId = "intent_key_category_id";
        public const string IntentKeyArticleIds = "intent_key_article_ids";

        private IDisposable _colorsDisposable;

        public ArticleCarouselActivity()
        {

        }

        public ArticleCarouselActivity(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
            
        }

        protected override ContentViewBase<IWebTextCarouselContainerViewModel> CreateMauiView()
        {
            // A missing index or category id falls back to 0.
            var index = Intent.GetIntExtra(IntentKeyIndex, 0);
            var categoryId = Intent.GetLongExtra(IntentKeyCategoryId, 0);
            // The launcher must store the article ids as a JSON array string, such as "[12,34]".
            var articleIds = JsonConvert.DeserializeObject<long[]>(Intent.GetStringExtra(IntentKeyArticleIds));
            // Every service and repository passed to each article view model here is default,
            // which is null for these interface types.
            var viewModelFactory = new ArticleViewModelFactory((Article x) => new ArticleViewModel(x, default(IAnalyticsService), default(IDynamicLinkService), default(INavigationService),default(ISharingService),default(IUserInteractionService),default(IAppSettingsRepository),default(IArticlesRepository), default(IUserSettingsRepository)));
            // Selects the category by id using default, and therefore null, repositories.
            var categorySelector = new ArticleCategorySelector(categoryId, default(IArticleCategoriesRepository), default(IPromotionItemsRepository));
            var viewModel = new ArticleCarouselViewModel(viewModelFactory, categorySelector, articleIds);

            // The index sets the first article shown, and FinishAnimated is the callback the view
            // uses to close the activity.
            return new WebTextCarouselView(viewModel, FinishAnimated, index);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            InitStatusBarColor();
        }

        private void InitStatusBarColor()
        {
            // Each color-change signal rereads ColorsDictionary.StatusBar and applies it on the
            // main scheduler, because Android window colors must be set on the UI thread.
            _colorsDisposable = ColorsDictionary.ColorChangedSignals
                .Select(_ => ColorsDictionary.StatusBar)
                .ObserveOn(Schedulers.MainScheduler)
                .SubscribeSafe(x =>
                {
                    UiUtils.SetNavigationBarColor(this, x);
                    UiUtils.SetStatusBarColor(this, x);
                });
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Disposing the subscription after destruction stops color changes from reaching a
            // finished activity.
            _colorsDisposable?.Dispose();
        }
    }
}
