/*
 * Brings locally stored data and settings up to date after an app update. HandleMigration reads
 * the stored migration version and then runs, in order, every step whose threshold is above that
 * version. Each step writes its own target version, so a run that stops partway resumes at the
 * first unfinished step. Reading and removing the old auth token are left to platform subclasses.
 * The static Realm configuration carries the database schema version, which is separate from this
 * settings-based version.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DorleVan.Shared.Repositories;
using DorleVan.Shared.Services.File;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace DorleVan.Shared.Services.Migration;

public abstract class MigrationServiceBase : IMigrationService, IDisposable
{
    private readonly IFileService _fileService;
    protected readonly IAppSettingsRepository _appSettingsRepository;
    private readonly ICoversRepository _coversRepository;
    private readonly IKioskFileCategoriesRepository _kioskFileCategoriesRepository;
    private readonly IKioskFilesRepository _kioskFilesRepository;
    private readonly IUsersRepository _usersRepository;
    private readonly IUserSettingsRepository _userSettingsRepository;
    /// <summary>
    /// Two-letter code of the UI culture taken at construction, e.g. "de". It is used both as the
    /// content language and as the language for the cover ID prefix rewrite.
    /// </summary>
    private readonly string _currentLanguage;

    protected abstract string GetAuthTokenFromOldClient();
    protected abstract void RemoveOldAuthToken();

    protected MigrationServiceBase(
        IFileService fileService, 
        IAppSettingsRepository appSettingsRepository, 
        ICoversRepository coversRepository, 
        IKioskFileCategoriesRepository kioskFileCategoriesRepository, 
        IKioskFilesRepository kioskFilesRepository, 
        IUsersRepository usersRepository,
        IUserSettingsRepository userSettingsRepository)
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

    public IObservable<Unit> HandleMigration()
    {
        // Each version value emitted by the repository starts one run of MigrateFromVersionAsync.
        return _userSettingsRepository.GetMigrationVersion()
            .SelectMany(x => Observable.FromAsync(_ => MigrateFromVersionAsync(x)));
    }

    private async Task MigrateFromVersionAsync(int version)
    {
        // The thresholds are checked one after another and are not exclusive, so a stored version
        // runs every later step. For example, 1003 skips the first three checks and runs the steps
        // that write 1004, 1005 and 1006. Each step is awaited, so steps never overlap, and a step
        // that errors stops the rest.
        if (version < 1)
        {
            await MigrateFromVersion0();
        }

        if (version < 2)
        {
            await MigrateFromVersion1();
        }

        if (version < 1003)
        {
            await MigrateFromVersion2();
        }

        if (version < 1004)
        {
            await MigrateFromVersion3();
        }

        if (version < 1005)
        {
            await MigrateFromVersion4();
        }

        if (version < 1006)
        {
            await MigrateFromVersion5();
        }
    }

    private IObservable<Unit> MigrateFromVersion0()
    {
        // Defer holds back the old-token read and the folder deletion until the await subscribes.
        // The two then run concurrently, and version 1 is written only after the merged result has
        // gone through CatchAndLogException.
        return Observable.Merge(
                Observable.Defer(TryRestoreAuthToken),
                Observable.Defer(DeleteRootFolder))
            .CatchAndLogException()
            .ToSingleSignal()
            .SelectMany(_userSettingsRepository.SetMigrationVersion(1));
    }

    private IObservable<Unit> TryRestoreAuthToken()
    {
        // The old token is removed only after it has been persisted and the current token has been
        // read back, so it is not dropped before the new store holds a value.
        return _usersRepository
            .PersistAuthToken(GetAuthTokenFromOldClient())
            .SelectMany(_ => _usersRepository.GetCurrentAuthToken().FirstAsync())
            .Do(_ => RemoveOldAuthToken())
            .ToSignal();
    }

    private IObservable<Unit> DeleteRootFolder()
    {
        return _fileService.DeleteSystemFolderAsync().ToObservable();
    }

    private IObservable<Unit> MigrateFromVersion1()
    {
        return Observable
            .Merge(
                _userSettingsRepository.SetWebTextZoom(100),
                _userSettingsRepository.SetContentLanguage(_currentLanguage))
            .SelectMany(_userSettingsRepository.SetMigrationVersion(2));
    }

    private IObservable<Unit> MigrateFromVersion2()
    {
        // The ID prefix rewrite runs synchronously, before the version observable is returned.
        // From this step on, versions continue at 1003 rather than 3.
        _coversRepository.MigrateToMigrationV3IdPrefix(_currentLanguage);
        return _userSettingsRepository.SetMigrationVersion(1003);
    }

    private IObservable<Unit> MigrateFromVersion3()
    {
        return _userSettingsRepository
            .SetShouldAskForStoreReview(true)
            .SelectMany(_ => _userSettingsRepository.SetMigrationVersion(1004));
    }

    private IObservable<Unit> MigrateFromVersion4()
    {
        // Builds without analytics turn the opt-in dialog off, while builds with analytics leave
        // that setting as it is.
        return (_appSettingsRepository.BuildSettings.IsAnalyticsEnabled
                ? Observables.Unit
                : _userSettingsRepository.SetShouldShowAnalyticsOptInDialog(false))
            .SelectMany(_ => _userSettingsRepository.SetMigrationVersion(1005));
    }

    private IObservable<Unit> MigrateFromVersion5()
    {
        // This subscription is not awaited. Version 1006 is written straight away, and the kiosk
        // file ID rewrite runs later, once the first non-null root node arrives.
        _kioskFileCategoriesRepository.GetCurrentRootNode()
            .WhereNotNull()
            .FirstAsync()
            .SubscribeSafe(x => _kioskFilesRepository.MigrateToMigrationV5IdPrefix(x.Data));

        return _userSettingsRepository.SetMigrationVersion(1006);
    }

    public static Realms.RealmConfiguration GetMigratedRealmConfiguration()
    {
        var config = new Realms.RealmConfiguration();

        // IMPROTANT: Increment schema version after model changes!
        config.SchemaVersion = 33;

        return config;
    }

    public void Dispose()
    {
    }
}
