/*
 * Supplies kiosk file categories through the shared categories base class, which receives the
 * Realm access, profile id builder, endpoints, products and scheduler. This class adds the
 * synthetic root node that the base uses as the top of a profile's category tree.
 */
using System.Reactive.Concurrency;
using DorleVan.Shared.Models.Products;
using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.Repositories;

public sealed class KioskFileCategoriesRepository :
    CategoriesRepositoryBase<Models.Categories.KioskFileCategory>, IKioskFileCategoriesRepository
{
    public KioskFileCategoriesRepository(RealmProvider realmProvider, System.Func<long> buildProfileId,
        IPMXEndpointsRepository tordeniaEndpointsRepository,
        IProductsRepository productsRepository,
        System.Reactive.Concurrency.IScheduler realmScheduler) : base(
        realmProvider, buildProfileId, tordeniaEndpointsRepository, productsRepository, realmScheduler)
    {
        // This runs after the base constructor has stored its dependencies, so the category
        // property can use them.
        InitCurrentCategoriesProperty();
    }

    protected override TreeNode<Models.Categories.KioskFileCategory, long> GetFakeRootCategoryNode(long profileId)
    {
        // The root carries the lowest possible long value and -1 as its first two values, the
        // given profile id, and the kiosk files endpoint from the endpoints repository.
        return new TreeNode<Models.Categories.KioskFileCategory, long>(new
            Models.Categories.KioskFileCategory(
                -2147483648L,
                -1L,
                profileId,
                null,
                0,
                _tordeniaEndpointsRepository.KioskFiles,
                null));
    }
}
