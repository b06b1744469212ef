/*
 * Supplies the Android side of the base migration: the earlier client kept its auth token in the
 * app's default shared preferences under the "auth_token" key, and these overrides read and then
 * delete that entry.
 */
using System;
using AndroidX.Preference;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.File;
using DorleVan.Services.Migration;
using Android.App;

namespace DorleVan.UI.Droid.Services.Migration
{
    public sealed class MigrationService : MigrationServiceBase
    {
        public MigrationService(
            IFileService fileService,
            IAppSettingsRepository appSettingsRepository,
            ICoversRepository coversRepository,
            IKioskFileCategoriesRepository kioskFileCategoriesRepository,
            IKioskFilesRepository kioskFilesRepository,
            IUsersRepository usersRepository,
            IUserSettingsRepository userSettingsRepository) : base(fileService, appSettingsRepository, coversRepository,
            kioskFileCategoriesRepository, kioskFilesRepository, usersRepository, userSettingsRepository)
        {

        }

        protected override string GetAuthTokenFromOldClient()
        {
            var authToken = PreferenceManager.GetDefaultSharedPreferences(Application.Context).GetString("auth_token", null);

            // A missing token throws rather than returning null, so callers get an exception
            // instead of a null token.
            if (authToken == null)
            {
                throw new Exception("Couldn't restore auth token from old client");
            }

            return authToken;
        }

        protected override void RemoveOldAuthToken()
        {
            // If Edit or Remove yields null the deletion is skipped; Apply saves in memory at once
            // and writes to disk in the background.
            PreferenceManager.GetDefaultSharedPreferences(Application.Context)
                .Edit()
                ?.Remove("auth_token")
                ?.Apply();
        }
    }
}
