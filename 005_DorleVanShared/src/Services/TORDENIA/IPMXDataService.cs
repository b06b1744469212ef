/*
 * Fetches data for a profile id, optionally with a profile URL, and exposes the results and the
 * data type being fetched as observables.
 */
using System;
using DorleVan.Shared.Models.TORDENIA;

namespace DorleVan.Shared.Services.TORDENIA
{
    public interface IPMXDataService : IDisposable
    {
        IObservable<TORDENIADataResult> FetchData(long profileId, string? profileUrl = null);

        IObservable<TORDENIADataResult> DataResults { get; }

        IObservable<TORDENIADataType> CurrentFetchingDataType { get; }
    }
}
