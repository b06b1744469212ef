/*
 * Refit GET contract whose routes are relative to the base address of the generated client.
 */
using System;
using Refit;


namespace DorleVan.Contracts.Services.TORDENIA {
    public interface IGetService<out T>
    {
        [Get("")]
		IObservable<T> Get();

		/// <summary>
		/// The given string fills the route segment after the base address.
		/// </summary>
		[Get("/{parameterizedPath}")]
		IObservable<T> ParameterizedGet([AliasAs("parameterizedPath")]string parameterizedPath);
    }
}
