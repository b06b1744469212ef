/*
 * Supplies the ordered user-cover category list from Realm, recomputed whenever the content
 * language, the current product or the stored covers pages change. The three streams are combined
 * and observed on the realm scheduler, and the matching page's categories are copied out as a
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Categories;
using DorleVan.Shared.Models.Categories.Topics;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Products;
using DorleVan.Shared.Utils;
using Realms;
using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.Repositories
{
    public sealed class UserCoverCategoriesRepository : CategoriesRepositoryBase<CoverCategory>, ICoverCategoriesRepository
    {
        private readonly IUserSettingsRepository _userSettingsRepository;
        
        public UserCoverCategoriesRepository(RealmProvider realmProvider, Func<long> buildProfileId, IPMXEndpointsRepository tordeniaEndpointsRepository, IProductsRepository productsRepository, IUserSettingsRepository userSettingsRepository, IScheduler realmScheduler) : base(realmProvider, buildProfileId, tordeniaEndpointsRepository, productsRepository, realmScheduler)
        {
            _userSettingsRepository = userSettingsRepository;
            // Runs only after _userSettingsRepository is assigned, so the inherited initialisation
            // can use it.
            InitCurrentCategoriesProperty();
        }

        protected override IObservable<List<CoverCategory>> ObserveCurrentCategoriesChanges()
        {
            // StartWith(null) lets CombineLatest emit before any product arrives, and a null
            // product matches any profile. For language "en", the first page whose Id contains
            // "_en_" is used. If no page matches, the result is an empty list.
            return Observable.Defer(() => Observable.CombineLatest(_userSettingsRepository.GetContentLanguage().ObserveOn(_realmScheduler),
                    _productsRepository.GetCurrentProduct().StartWith((Product)null).ObserveOn(_realmScheduler),
                    GetUserCoversPagesQueryable().AsObservable(),
                    (language, product, pages) => pages.FirstOrDefault(x => (product == null || x.ProfileId == product.ProfileId) && x.Id.Contains($"_{language}_"))?
                        .Categories.OrderBy(c => c.Position).ToCopiedList() ?? new())).SubscribeOn(_realmScheduler);
        }

        private IQueryable<CoversPage> GetUserCoversPagesQueryable()
        {
            // The enum name becomes a substring filter, so any page Id containing it matches.
            var tab = $"{TabType.UserCovers}";
            return _realmProvider().All<CoversPage>().Where(x => x.Id.Contains(tab));
        }
        
        protected override TreeNode<CoverCategory, long> GetFakeRootCategoryNode(long profileId)
        {
            // The root wraps the given profile id with the UserCovers endpoint.
            return new(new(Int32.MinValue, -1, profileId, null, 0, false, null, _tordeniaEndpointsRepository.UserCovers, null));
        }
    }
}
