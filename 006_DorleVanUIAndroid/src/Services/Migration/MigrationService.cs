/*
 * Provides the Android parts of migrating from the previous client. The auth token is read from
 * the default shared preferences under "auth_token" and later removed from there; all other work
 * goes to the base class with the repositories and file service passed in.
 */
namespace DorleVan.UI.Android.Services.Migration;

public sealed class MigrationService : MigrationServiceBase
{
    public MigrationService(
        IFileService fileService,
        IAppSettingsRepository appSettingsRepository,
        ICoversRepository coversRepository,
        IKioskFileCategoriesRepository kioskFileCategoriesRepository,
        IKioskFilesRepository kioskFilesRepository,
        IUsersRepository usersRepository,
        IUserSettingsRepository userSettingsRepository)
        : base(
            fileService,
            appSettingsRepository,
            coversRepository,
            kioskFileCategoriesRepository,
            kioskFilesRepository,
            usersRepository,
            userSettingsRepository)
    {
    }

    protected override string GetAuthTokenFromOldClient()
    {
        var oldAndroidClientSharedPreferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);

        // If the key is missing, an exception is thrown instead of returning null.
        return oldAndroidClientSharedPreferences.GetString("auth_token", null)
            ?? throw new Exception("Couldn't restore auth token from old client");
    }

    protected override void RemoveOldAuthToken()
    {
        var storedPref = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
        var editor = storedPref?.Edit();

        // Apply writes the removal asynchronously. If the preferences object or the editor is
        // null, the removal is skipped.
        editor
            ?.Remove("auth_token")
            ?.Apply();
    }
}
