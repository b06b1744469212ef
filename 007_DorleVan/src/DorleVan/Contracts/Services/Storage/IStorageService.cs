/*
 * Setting or verifying the storage limit returns a LimitVerifyResult. The Interaction maps an int
 * to a LimitVerifyAction through whatever handler is registered. The verification flag is read
 * synchronously but written asynchronously.
 */
using System;
using System.Threading.Tasks;

using DorleVan.Models.Storage;

using ReactiveUI;

namespace DorleVan.Contracts.Services.Storage
{
    public interface IStorageService : IDisposable
    {
        int Limit { get; }

        bool ShouldAskForVerification { get; }


        Interaction<int, LimitVerifyAction> Interaction { get; }


        Task<LimitVerifyResult> SetLimitAsync(int limit);


        Task<LimitVerifyResult> VerifyLimitAsync();


        Task SetShouldAskForVerificationAsync(bool shouldAsk);


        Task<long> GetOccupiedDiskSpace();
    }
}
