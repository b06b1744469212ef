/*
 * Specializes the generic category repository for article categories. All dependencies go to the
 * base constructor, the current-categories property is initialized afterwards, and the override
 * supplies the root node that the base requests through GetFakeRootCategoryNode.
 */
using System;
using System.Reactive.Concurrency;
using DorleVan.Shared.Models.Articles;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Models.Products;
using DorleVan.Shared.Services.TORDENIA;
using Realms;
using Realms.Sync;
using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.Repositories
{
    public sealed class ArticleCategoriesRepository : CategoriesRepositoryBase<ArticleCategory>, IArticleCategoriesRepository
    {
        public ArticleCategoriesRepository(RealmProvider realmProvider, Func<long> buildProfileId, IPMXEndpointsRepository tordeniaEndpointsRepository,
                                           IProductsRepository productsRepository, IScheduler realmScheduler)
            : base(realmProvider, buildProfileId, tordeniaEndpointsRepository, productsRepository, realmScheduler)
        {
            // Runs after the base constructor, so whatever the base stores from its arguments is
            // already set when the categories property is initialized.
            InitCurrentCategoriesProperty();
        }

        protected override TreeNode<ArticleCategory, long> GetFakeRootCategoryNode(long profileId)
        {
            // The root category takes int.MinValue and -1 in its first two positions, the
            // requested profile id, and the Articles endpoint from the endpoints repository.
            return new TreeNode<ArticleCategory, long>(new ArticleCategory(int.MinValue, -1, profileId, null, 0, _tordeniaEndpointsRepository.Articles));
        }
    }
}
