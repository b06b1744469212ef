/*
 * Category repository for covers. It starts the base class's category stream right after
 * construction and supplies the placeholder root used when no cover categories are stored.
 */
using DorleVan.Shared.Models.Categories;
using Realms;
using System;
using System.Reactive.Concurrency;
using DorleVan.Shared.Models.Products;
using DorleVan.Shared.Models.Covers;
using ReactiveUI.Fody.Helpers;
using System.Reactive.Linq;
using DorleVan.Shared.Extensions;
using TreeMenuView.Shared.Models;

namespace DorleVan.Shared.Repositories;

public class CoverCategoriesRepository : CategoriesRepositoryBase<CoverCategory>, ICoverCategoriesRepository
{
	public CoverCategoriesRepository(RealmProvider realmProvider, Func<long> buildProfileId, IPMXEndpointsRepository tordeniaEndpointsRepository, IProductsRepository productsRepository, IScheduler realmScheduler) 
		: base(realmProvider, buildProfileId, tordeniaEndpointsRepository, productsRepository, realmScheduler)
	{ 
		InitCurrentCategoriesProperty();
	}
	
	protected override TreeNode<CoverCategory, long> GetFakeRootCategoryNode(long profileId)
	{
		// The placeholder uses int.MinValue as its id, is built for the given profile id, and
		// carries the endpoints repository's Covers value.
		return new TreeNode<CoverCategory, long>(new CoverCategory(int.MinValue, -1, profileId, null,
			0, false, _tordeniaEndpointsRepository.Covers,null, null));
	}

}
