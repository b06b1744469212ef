/*
 * Runs one-time data upgrades in order, starting from the migration version stored in user
 * settings, and records each newly reached version as it goes. HandleMigration reads that stored
 * number and hands it to MigrateFromVersionAsync. That method awaits every step whose threshold is
 * above the number, so each step sees the results of the ones before it. The early steps move the
 * sign-in token over from the old client and clear the system folder. Later steps reset settings,
 * re-key covers and carry over classic unseen-issue state, and subclasses supply how the old token
 * is read and removed.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Genesis.Logging;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.File;
using DorleVan.Contracts.Services.Migration;
using Realms;
using ReactiveUI;

namespace DorleVan.Services.Migration
{
    public abstract class MigrationServiceBase : IMigrationService, IDisposable
    {
        readonly IFileService _fileService;

        protected readonly IAppSettingsRepository _appSettingsRepository;
        readonly ICoversRepository _coversRepository;
        readonly IKioskFileCategoriesRepository _kioskFileCategoriesRepository;
        readonly IKioskFilesRepository _kioskFilesRepository;
        readonly IUsersRepository _usersRepository;
        readonly IUserSettingsRepository _userSettingsRepository;

        /// <summary>
        /// Two-letter code of the UI culture, read once at construction, e.g. "de" for a German UI;
        /// it is used both as the content language and as the argument for the cover id prefix
        /// rewrite.
        /// </summary>
        readonly string _currentLanguage;

        protected MigrationServiceBase(IFileService fileService, IAppSettingsRepository appSettingsRepository, ICoversRepository coversRepository, IKioskFileCategoriesRepository kioskFileCategoriesRepository, IKioskFilesRepository kioskFilesRepository, IUsersRepository usersRepository, IUserSettingsRepository userSettingsRepository)
        {
            _fileService = fileService;
            _appSettingsRepository = appSettingsRepository;
            _coversRepository = coversRepository;
            _kioskFileCategoriesRepository = kioskFileCategoriesRepository;
            _kioskFilesRepository = kioskFilesRepository;
            _usersRepository = usersRepository;
            _userSettingsRepository = userSettingsRepository;

            _currentLanguage = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// Each version the repository emits starts one async run; Observable.FromAsync does not
        /// call MigrateFromVersionAsync until subscription.
        /// </summary>
        public IObservable<Unit> HandleMigration() =>
            _userSettingsRepository
                .GetMigrationVersion()
                .SelectMany(x => Observable.FromAsync(_ => MigrateFromVersionAsync(x)));

        /// <summary>
        /// Thresholds jump from 2 to 1003, so every stored value from 2 to 1002 is handled the same
        /// way. For example, a stored 2 skips the first two steps and runs the last four, 1005 runs
        /// only the last, and 1006 or higher runs nothing. Awaiting each observable waits for it to
        /// complete.
        /// </summary>
        private async Task MigrateFromVersionAsync(int version)
        {
            if (version < 1)
                await MigrateFromVersion0();

            if (version < 2)
                await MigrateFromVersion1();

            if (version < 1003)
                await MigrateFromVersion2();

            if (version < 1004)
                await MigrateFromVersion3();

            if (version < 1005)
                await MigrateFromVersion4();

            if (version < 1006)
                await MigrateFromVersion5();
        }

        /// <summary>
        /// Defer keeps the old-token read and the folder delete from running until the merged
        /// stream is subscribed, and Merge runs both together; version 1 is written only after the
        /// merged signal.
        /// </summary>
        IObservable<Unit> MigrateFromVersion0() =>
            Observable
                .Merge(
                    Observable.Defer(TryRestoreAuthToken),
                    Observable.Defer(DeleteRootFolder)
                )
                .CatchAndLogException()
                .ToSingleSignal()
                .SelectMany(_userSettingsRepository.SetMigrationVersion(1));

        /// <summary>
        /// RemoveOldAuthToken sits in Do, so it runs only after the token was persisted and the
        /// current token was read back; if either errors, the old token is left in place.
        /// </summary>
        IObservable<Unit> TryRestoreAuthToken() =>
            _usersRepository
                .PersistAuthToken(GetAuthTokenFromOldClient())
                .SelectMany(_ => _usersRepository.GetCurrentAuthToken().FirstAsync())
                .Do(_ => RemoveOldAuthToken())
                .ToSignal();

        protected abstract string GetAuthTokenFromOldClient();
        protected abstract void RemoveOldAuthToken();

        IObservable<Unit> DeleteRootFolder() =>
            _fileService
                .DeleteSystemFolderAsync()
                .ToObservable();

        IObservable<Unit> MigrateFromVersion1() =>
            Observable
                .Merge(
                    _userSettingsRepository.SetWebTextZoom(100),
                    _userSettingsRepository.SetContentLanguage(_currentLanguage)
                )
                .SelectMany(_userSettingsRepository.SetMigrationVersion(2));

        /// <summary>
        /// The cover id rewrite is called directly as soon as this method runs, before the returned
        /// version write is awaited.
        /// </summary>
        IObservable<Unit> MigrateFromVersion2()
        {
            _coversRepository.MigrateToMigrationV3IdPrefix(_currentLanguage);
            return _userSettingsRepository.SetMigrationVersion(1003);
        }

        IObservable<Unit> MigrateFromVersion3() =>
            _userSettingsRepository
                .SetShouldAskForStoreReview(true)
                .SelectMany(_ => _userSettingsRepository.SetMigrationVersion(1004));

        /// <summary>
        /// When the build has analytics enabled, only the version is written; otherwise the
        /// analytics opt-in dialog is switched off first.
        /// </summary>
        IObservable<Unit> MigrateFromVersion4() =>
            (_appSettingsRepository.BuildSettings.IsAnalyticsEnabled ? Observables.Unit : _userSettingsRepository.SetShouldShowAnalyticsOptInDialog(false))
                .SelectMany(_ => _userSettingsRepository.SetMigrationVersion(1005));

        /// <summary>
        /// Version 1006 is written first. The current auth token then drives a lookup of classic
        /// unseen issue tokens, those tokens are applied to covers, and the classic authorization
        /// token is cleared last.
        /// </summary>
        private IObservable<Unit> MigrateFromVersion5() =>
            _userSettingsRepository
                .SetMigrationVersion(1006)
                .SelectMany(_ => _usersRepository.GetCurrentAuth())
                .SelectMany(x => _coversRepository.GetUnseenIssueTokensClassic(x.token))
                .SelectMany(x => _coversRepository.SetCoversUnseenClassicAsync(x)
                    .ToObservable())
                .SelectMany(_appSettingsRepository.ClearAuthorizationTokenClassic);

        /// <summary>
        /// Builds a default Realm configuration whose only change is schema version 30; it sets no
        /// migration callback.
        /// </summary>
        public static RealmConfiguration GetMigratedRealmConfiguration()
        {
            var config = new RealmConfiguration();
            config.SchemaVersion = 30;

            return config;
        }

        public void Dispose()
        {
        }
    }
}
