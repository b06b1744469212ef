/*
 * Keeps the number of editions stored on disk within a limit the user sets. The limit and the
 * ask-before-deleting flag come from the user settings repository. They are exposed as properties
 * kept current by ObservableAsPropertyHelper subscriptions, which Dispose ends. When the editions
 * on disk exceed a limit, the service either deletes the least recently opened edition folders
 * directly or first asks through Interaction. The outcome is reported as Ok or Cancel, and
 * SetLimitAsync stores a new limit only after this check returns Ok.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.Navigation;
using DorleVan.Contracts.Services.File;
using DorleVan.Models.Storage;
using ReactiveUI;
using DorleVan.Contracts.Services.Storage;
using Genesis.Logging;
using Xamarin.CommunityToolkit.Extensions;
using System.Reactive.Disposables;
using DorleVan.Models.Covers;
using DorleVan.Models;

namespace DorleVan.Services.Storage
{
    public sealed class StorageService : ReactiveObject, IStorageService, IDisposable
    {
        private readonly CompositeDisposable _disposables;
        private readonly IFileService _fileService;
        private readonly ICoversRepository _coversRepository;
        private readonly IUserSettingsRepository _userSettingsRepository;
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Backing helpers for Limit and ShouldAskForVerification. They are assigned in
        /// InitProperties, which runs in the constructor before either property can be read.
        /// </summary>
        private ObservableAsPropertyHelper<int> _limit;
        private ObservableAsPropertyHelper<bool> _shouldAskForVerification;

        public StorageService(IFileService fileService, ICoversRepository coversRepository, 
            IUserSettingsRepository userSettingsRepository, INavigationService navigationService)
        {
            _disposables = new CompositeDisposable();
            _fileService = fileService;
            _coversRepository = coversRepository;
            _userSettingsRepository = userSettingsRepository;
            _navigationService = navigationService;
            // The Interaction input is how many editions are over the limit, and the handler
            // replies with a LimitVerifyAction. A handler must be registered before verification
            // asks, or ReactiveUI's Handle throws.
            Interaction = new Interaction<int, LimitVerifyAction>();

            InitProperties();
        }

        private void InitProperties()
        {
            _userSettingsRepository.GetStorageLimit()
                .ToProperty(this, x => x.Limit, out _limit)
                .DisposeWith(_disposables);

            _userSettingsRepository.ShouldAskForStorageLimitVerification()
                .ToProperty(this, x => x.ShouldAskForVerification, out _shouldAskForVerification)
                .DisposeWith(_disposables);
        }

        /// <summary>
        /// The new limit is written only when verification returns Ok. On Cancel the old limit
        /// stays and no folders are deleted.
        /// </summary>
        public async Task<LimitVerifyResult> SetLimitAsync(int limit)
        {
            var result = await VerifyLimitAsync(limit);

            if (result is LimitVerifyResult.Ok)
            {
                await _userSettingsRepository.SetStorageLimit(limit).ToTask();
            }

            return result;
        }

        private async Task<LimitVerifyResult> VerifyLimitAsync(int limit)
        {
            var editionsCount = await _fileService.GetAmountOfEditionsOnDiskAsync();                       

            // A count equal to the limit passes without any action.
            if (editionsCount > limit)
            {
                if (ShouldAskForVerification)
                {
                    return await AskForVerificationAndHandleResult(editionsCount, limit);
                }
                else
                {
                    // When the flag says not to ask, folders are deleted and the result is still
                    // Ok.
                    await DeleteLeastRecentlyOpenedEditionsAsync(limit);
                }
            }

            return LimitVerifyResult.Ok;
        }

        private async Task<LimitVerifyResult> AskForVerificationAndHandleResult(int editionsCount, int limit)
        {
            // The handler receives the overflow, editionsCount - limit. For example, 7 editions on
            // disk with a limit of 5 gives 2.
            var result = await Interaction.Handle(editionsCount - limit).ToTask();

            switch (result)
            {
                case LimitVerifyAction.DeleteEditions:
                    await DeleteLeastRecentlyOpenedEditionsAsync(limit);
                    return LimitVerifyResult.Ok;
                case LimitVerifyAction.DeleteEditionsAndDontAskAgain:
                    await DeleteLeastRecentlyOpenedEditionsAsync(limit);
                    // Folders are deleted first and then the flag is cleared, so later
                    // verifications delete without asking.
                    await _userSettingsRepository.SetShouldAskForStorageLimitVerification(false).ToTask();
                    return LimitVerifyResult.Ok;
                case LimitVerifyAction.ChangeLimit:
                    // Opens settings so the user can choose another limit. The current change is
                    // reported as cancelled.
                    _navigationService.NavigateToSettings();
                    return LimitVerifyResult.Cancel;
                case LimitVerifyAction.Cancel:
                default:
                    return LimitVerifyResult.Cancel;
            }
        }

        private async Task DeleteLeastRecentlyOpenedEditionsAsync(int limit)
        {
            // Only the repository's first emitted list is used. The count compared here is the
            // number of covers, not the on-disk count from the file service.
            IList<Cover> lruCovers = await _coversRepository.GetLeastRecentlyOpenedCovers().FirstAsync();

            if (lruCovers.Count > limit)
            {
                // The first Count - limit entries are deleted, leaving limit of them. For example,
                // 8 covers with a limit of 5 removes the folders of the first 3.
                var foldersToDelete = lruCovers.Take(lruCovers.Count - limit).Select(x => FilePaths.GetPathToEdition(x.Id));
                await _fileService.DeleteFoldersAsync(foldersToDelete);
            }
        }

        public async Task<LimitVerifyResult> VerifyLimitAsync()
        {
             // Checks against one below the stored limit, so a disk already at the limit counts as
             // over it. For example, Limit 5 with 5 editions gives 5 > 4, and deletion leaves 4.
             return await VerifyLimitAsync(Limit - 1);
        }

        public Task SetShouldAskForVerificationAsync(bool shouldAsk) =>
            _userSettingsRepository.SetShouldAskForStorageLimitVerification(shouldAsk).ToTask();

        /// <summary>
        /// Failures of the size query go to CatchAndLogException, with Observable.Return(0L) given
        /// as the fallback sequence.
        /// </summary>
        public Task<long> GetOccupiedDiskSpace() =>
            _fileService.GetFolderSizeAsync("editions/").ToObservable()
                .CatchAndLogException(Observable.Return(0L))
                .ToTask();

        /// <summary>
        /// Ends the two settings subscriptions made in InitProperties.
        /// </summary>
        public void Dispose() =>
            _disposables.Dispose();

        public int Limit => _limit.Value;

        public bool ShouldAskForVerification => _shouldAskForVerification.Value;

        public Interaction<int, LimitVerifyAction> Interaction { get; }
    }
}
