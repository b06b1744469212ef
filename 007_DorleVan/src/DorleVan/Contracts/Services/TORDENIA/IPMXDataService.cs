/*
 * Fetches data on request and through a shared DataResults stream, while CurrentFetchingDataType
 * emits a data type value.
 */
using System;

using DorleVan.Models.TORDENIA;

namespace DorleVan.Contracts.Services.TORDENIA
{
    public interface IPMXDataService : IDisposable
    {
        IObservable<TORDENIADataResult> FetchData();

        IObservable<TORDENIADataResult> DataResults { get; }

        IObservable<TORDENIADataType> CurrentFetchingDataType { get; }
    }
}
