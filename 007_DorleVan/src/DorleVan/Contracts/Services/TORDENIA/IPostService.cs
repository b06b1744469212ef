/*
 * Refit POST contracts that send their argument as the request body. One form emits a typed
 * result, and the other returns only a Task.
 */
using System;
using System.Threading.Tasks;
using Refit;


namespace DorleVan.Contracts.Services.TORDENIA {
    public interface IPostService<in TBody, out TResult>
    {
        [Post("")]
		IObservable<TResult> Post([Body]TBody body);
    }

    public interface IPostService<in TBody>
    {
        [Post("")]
		Task Post([Body]TBody body);
    }
}
