/*
 * Contract that keeps products per parent profile and one current product, with add and delete
 * operations, presence flags and a stream of current-product selection signals.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Runtime.CompilerServices;

using DorleVan.Models.Products;

namespace DorleVan.Contracts.Repositories
{
    public interface IProductsRepository : IDisposable
    {
        IObservable<IList<Product>> GetProducts(long parentProfileId);
        IObservable<Product> GetCurrentProduct();
        IObservable<Product> GetCurrentProductNullable();
        void SetCurrentProduct(Product product);
        /// <summary>
        /// The description parameter is optional and defaults to null.
        /// </summary>
        void AddProduct(long id, string profileToken, string description = null);
        void DeleteProduct(long productId);
        void DeleteProducts(long parentProfileId);
        bool HasProducts { get; }
        bool IsCurrentProductSet { get; }
        IObservable<Unit> CurrentProductSelectedSignals { get; }
    }
}
