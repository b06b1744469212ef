/*
 * Storage limit contract: an int Limit, a verification flag, async setters and checks that yield a
 * LimitVerifyResult, and an interaction that takes an int and is answered with a
 * LimitVerifyAction.
 */
using System;
using System.Threading.Tasks;
using ReactiveUI;
using DorleVan.Shared.Models.Storage;

namespace DorleVan.Shared.Services.Storage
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
