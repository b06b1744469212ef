/*
 * Exposes the names of a subscription type's cover categories as one HTML list string for display.
 * While the view model is activated, the categories for the type's CategoryIds are fetched, joined
 * into an unordered list, and pushed into CategoryNamesHtml. Errors are shown as a snackbar and
 * then passed to CatchAndLogException.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.UserInteraction;
using DorleVan.Contracts.ViewModels;
using DorleVan.Localization;
using DorleVan.Models.Subscriptions;
using DorleVan.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.ViewModels
{
	public sealed class SubscriptionDetailsViewModel : ViewModelBase, ISubscriptionDetailsViewModel
	{
		private readonly SubscriptionType _subscriptionType;

		private readonly IUserInteractionService _userInteractionService;

		private readonly ICoverCategoriesRepository _coverCategoriesRepository;

		[ObservableAsProperty]
		public string CategoryNamesHtml { get; }

		public SubscriptionDetailsViewModel(SubscriptionType subscriptionType, IUserInteractionService userInteractionService = null, ICoverCategoriesRepository coverCategoriesRepository = null, IScheduler bindingScheduler = null)
			: base(bindingScheduler)
		{
			_subscriptionType = subscriptionType;
			_userInteractionService = (userInteractionService ?? Locator.Current.GetService<IUserInteractionService>());
			_coverCategoriesRepository = (coverCategoriesRepository ?? Locator.Current.GetService<ICoverCategoriesRepository>());
			Initialize();
		}

		protected override void OnStartWithActivation(System.Reactive.Disposables.CompositeDisposable disposables)
		{
			InitCategoryNamesProperty(disposables);
		}

		private void InitCategoryNamesProperty(System.Reactive.Disposables.CompositeDisposable disposables)
		{
            // An exception thrown by TransformToHtmlList inside Select also reaches DoOnError, so
            // the user sees it as a snackbar.
            _coverCategoriesRepository.GetCategories(_subscriptionType.CategoryIds).Select(TransformToHtmlList).DoOnError((e) => _userInteractionService.ShowErrorSnackbarAsync(Translations.error_default, e)).CatchAndLogException().ToPropertyEx(this, x => x.CategoryNamesHtml).DisposeWith(disposables);
        }

        private static string TransformToHtmlList(IList<Models.Categories.CoverCategory> categories)
		{
            // Names A and B give "<ul><li>A</li><li>B</li></ul>"; an empty list makes the seedless
            // Aggregate throw InvalidOperationException.
            return "<ul>" + categories.Select(x => "<li>" + x.Name + "</li>").Aggregate((x, y) => x + y) + "</ul>";
		}
	}
}
