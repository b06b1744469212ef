/*
 * Contract for kiosk files: reading all files or one category's files, fetching a category's first
 * or next page, fetching one file by id and resolving a download URL.
 */
using System;
using System.Collections.Generic;
using System.Reactive;

using DorleVan.Models.Categories;
using DorleVan.Models.KioskFiles;

namespace DorleVan.Contracts.Repositories
{
    public interface IKioskFilesRepository : IDisposable
    {
        IObservable<IList<KioskFile>> GetAllKioskFiles();
        IObservable<IList<KioskFile>> GetKioskFilesOfCategory(KioskFileCategory category);
        IObservable<Unit> FetchKioskFilesPageOfCategory(KioskFileCategory category);
        IObservable<Unit> FetchNextKioskFilesPageOfCategory(KioskFileCategory category);
        IObservable<KioskFile> FetchKioskFileIfNotAvailable(long kioskFileId);
        IObservable<string> GetDownloadUrl(KioskFile kioskFile);
        void MigrateToMigrationV5IdPrefix(KioskFileCategory rootCategory);
        /// <summary>
        /// Observable flag for whether data is being fetched.
        /// </summary>
        IObservable<bool> IsFetchingData { get; }
    }
}
