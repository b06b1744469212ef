/*
 * Shows which of the current cover categories belong to one subscription type, as an HTML bulleted
 * list. On activation it subscribes to the repository's category lists and keeps those whose Id is
 * in the subscription type's CategoryIds. It renders their names as a ul of li items and publishes
 * the string through CategoryNamesHtml. An error is shown to the user as a snackbar before it
 * reaches the exception-logging catch, and the subscription ends with the activation's
 * disposables.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Genesis.Logging;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Models.Subscriptions;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.UserInteraction;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace DorleVan.Shared.ViewModels
{
    public sealed class SubscriptionDetailsViewModel : ViewModelBase, ISubscriptionDetailsViewModel
    {
        private readonly SubscriptionType _subscriptionType;
        private readonly IUserInteractionService _userInteractionService;
        private readonly ICoverCategoriesRepository _coverCategoriesRepository;

        public SubscriptionDetailsViewModel(
            SubscriptionType subscriptionType,
            IUserInteractionService userInteractionService = null,
            ICoverCategoriesRepository coverCategoriesRepository = null,
            IScheduler bindingScheduler = null) 
            : base(bindingScheduler: bindingScheduler)
        {
            _subscriptionType = subscriptionType;
            // Dependencies passed as null are looked up in the Splat locator instead.
            _userInteractionService = userInteractionService ?? Locator.Current.GetService<IUserInteractionService>();
            _coverCategoriesRepository = coverCategoriesRepository ?? Locator.Current.GetService<ICoverCategoriesRepository>();
            
            Initialize();
        }
        
        [ObservableAsProperty]
        public string CategoryNamesHtml { get; }
        
        protected override void OnStartWithActivation(CompositeDisposable disposables)
        {
            InitCategoryNamesProperty(disposables);
        }

        private void InitCategoryNamesProperty(CompositeDisposable disposables)
        {
            _coverCategoriesRepository.GetCurrentCategories()
                .DistinctUntilChangedLists()
                .Select(x => x.Where(y => _subscriptionType.CategoryIds.Any(z => z == y.Id)))
                .Select(TransformToHtmlList)
                .DoOnError(_ => _userInteractionService.ShowErrorSnackbarAsync(Translations.error_default, _))
                .CatchAndLogException()
                .ToPropertyEx(this, x => x.CategoryNamesHtml)
                .DisposeWith(disposables);
        }

        /// <summary>
        /// Names are joined as given, with no separator between items: categories A and B yield
        /// "&lt;ul&gt;&lt;li&gt;A&lt;/li&gt;&lt;li&gt;B&lt;/li&gt;&lt;/ul&gt;", and no categories
        /// yield "&lt;ul&gt;&lt;/ul&gt;".
        /// </summary>
        private static string TransformToHtmlList(IEnumerable<CoverCategory> categories)
        {
            return "<ul>" + categories.Select(x => $"<li>{x.Name}</li>").Aggregate(string.Empty, (x, y) => x + y) + "</ul>";
        }
    }
}
