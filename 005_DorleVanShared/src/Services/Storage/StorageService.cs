/*
 * Keeps the number of editions stored on disk within a user-set limit. Limit and
 * ShouldAskForVerification mirror the settings repository through ReactiveUI property helpers that
 * are created in the constructor and released by Dispose. When the disk holds more editions than a
 * limit, the service either deletes the least recently opened ones directly or first asks the UI
 * through Interaction with the excess count. Depending on the answer, it then deletes, saves a
 * choice to stop asking, or navigates to settings. A new limit is only saved after verification
 * succeeds.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using DorleVan.Shared.Models;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Storage;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.File;
using DorleVan.Shared.Services.Navigation;
using ReactiveUI;

namespace DorleVan.Shared.Services.Storage;

public sealed class StorageService : ReactiveObject, IStorageService {
    private readonly CompositeDisposable _disposables;
    private readonly IFileService _fileService;
    private readonly ICoversRepository _coversRepository;
    private readonly IUserSettingsRepository _userSettingsRepository;
    private readonly INavigationService _navigationService;
    /// <summary>
    /// Until the repository observables emit, Limit reads 0 and ShouldAskForVerification reads
    /// false, the defaults of these helpers.
    /// </summary>
    private ObservableAsPropertyHelper<int> _limit;
    private ObservableAsPropertyHelper<bool> _shouldAskForVerification;

    public StorageService(
        IFileService fileService,
        ICoversRepository coversRepository,
        IUserSettingsRepository userSettingsRepository,
        INavigationService navigationService
    ) {
        _disposables = new CompositeDisposable();
        _fileService = fileService;
        _coversRepository = coversRepository;
        _userSettingsRepository = userSettingsRepository;
        _navigationService = navigationService;
        // The UI must register a handler for this interaction, because
        // AskForVerificationAndHandleResult awaits Interaction.Handle.
        Interaction = new Interaction<int, LimitVerifyAction>();
        InitProperties();
    }

    private void InitProperties() {
        _userSettingsRepository.GetStorageLimit()
            .ToProperty(this, x => x.Limit, out _limit)
            .DisposeWith(_disposables);

        _userSettingsRepository.ShouldAskForStorageLimitVerification()
            .ToProperty(this, x => x.ShouldAskForVerification, out _shouldAskForVerification)
            .DisposeWith(_disposables);
    }

    /// <summary>
    /// A declined verification leaves the stored limit unchanged and deletes nothing.
    /// </summary>
    public async Task<LimitVerifyResult> SetLimitAsync(int limit) {
        var result = await VerifyLimitAsync(limit);
        if (result == LimitVerifyResult.Verified) {
            await _userSettingsRepository.SetStorageLimit(limit).ToTask();
        }

        return result;
    }

    private async Task<LimitVerifyResult> VerifyLimitAsync(int limit) {
        var editionsCount = await _fileService.GetAmountOfEditionsOnDiskAsync();
        // Only a strict excess triggers work: 5 editions with a limit of 5 passes as Verified
        // without deleting anything.
        if (editionsCount > limit) {
            if (ShouldAskForVerification) {
                return await AskForVerificationAndHandleResult(editionsCount, limit);
            }

            // When asking is turned off, the excess is deleted silently.
            await DeleteLeastRecentlyOpenedEditionsAsync(limit);
        }

        return LimitVerifyResult.Verified;
    }

    private async Task<LimitVerifyResult> AskForVerificationAndHandleResult(int editionsCount, int limit) {
        // For example, 8 editions and a limit of 5 send 3 to the interaction handler.
        var difference = editionsCount - limit;
        var result = await Interaction.Handle(difference).ToTask();
        switch (result) {
            case LimitVerifyAction.Verified:
                await DeleteLeastRecentlyOpenedEditionsAsync(limit);
                return LimitVerifyResult.Verified;

            case LimitVerifyAction.AlwaysVerified:
                await DeleteLeastRecentlyOpenedEditionsAsync(limit);
                await _userSettingsRepository.SetShouldAskForStorageLimitVerification(false).ToTask();
                return LimitVerifyResult.Verified;
            
            // Going to settings counts as declined, so nothing is deleted and SetLimitAsync does
            // not save the limit.
            case LimitVerifyAction.GoToSettings:
                _navigationService.NavigateToSettings();
                return LimitVerifyResult.Declined;

            default:
                return LimitVerifyResult.Declined;
        }
    }

    /// <summary>
    /// The repository's cover count is used here, not the disk count. The first Count - limit
    /// covers are removed, so the list must be ordered least recently opened first: 7 covers with a
    /// limit of 5 delete the folders of the first 2.
    /// </summary>
    private async Task DeleteLeastRecentlyOpenedEditionsAsync(int limit) {
        var covers = await _coversRepository.GetLeastRecentlyOpenedCovers().FirstAsync();
        if (covers.Count > limit) {
            var coversToDelete = covers.Take(covers.Count - limit);
            var pathsToEditions = coversToDelete.Select(x => FilePaths.GetPathToEdition(x.Id));
            await _fileService.DeleteFoldersAsync(pathsToEditions);
        }
    }

    /// <summary>
    /// Verifying against Limit - 1 frees room for one more edition: with a limit of 10 and 10
    /// editions on disk, one is deleted or the handler is asked about 1.
    /// </summary>
    public async Task<LimitVerifyResult> VerifyLimitAsync() {
        return await VerifyLimitAsync(Limit - 1);
    }

    public Task SetShouldAskForVerificationAsync(bool shouldAsk) {
        return _userSettingsRepository.SetShouldAskForStorageLimitVerification(shouldAsk).ToTask();
    }

    /// <summary>
    /// Any failure while measuring the folder is logged and reported as 0 bytes.
    /// </summary>
    public Task<long> GetOccupiedDiskSpace() {
        return _fileService.GetFolderSizeAsync(FilePaths.GetEditionsFolderPath())
            .ToObservable()
            .CatchAndLogException(Observable.Return(0L))
            .ToTask();
    }

    public void Dispose() {
        _disposables.Dispose();
    }

    public int Limit => _limit.Value;
    public bool ShouldAskForVerification => _shouldAskForVerification.Value;

    public Interaction<int, LimitVerifyAction> Interaction { get; }
}
