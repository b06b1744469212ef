/*
 * Represents one page of a profile's paged kiosk-file listing, stored in a Realm database under a
 * string key together with its files. When read from JSON, _links.next becomes NextUrl and the
 * files under _embedded.downloads are appended to KioskFiles; neither wrapper object is stored.
 * While unmanaged, the properties use private fields and KioskFiles a cached list, and
 * RealmHelper.CopyToRealm moves the fields and the list's items into the Realm when the page is
 * added. CreateCopy builds a new unmanaged page, and WithMigrationV5IdPrefix builds one whose key
 * is prefixed with a root category's profile and id.
 */
using Newtonsoft.Json;
using PropertyChanged;
using Realms;
using DorleVan.Models.Categories;
using System;
using System.Collections;
using System.Collections.Generic;

namespace DorleVan.Models.KioskFiles {
    [Preserve(AllMembers = true, Conditional = false)]
    [Woven(typeof(KioskFilesPage.RealmHelper))]
    public sealed class KioskFilesPage : RealmObject, ICanBeCopied<KioskFilesPage> {

        /// <summary>
        /// These fields serve only the unmanaged state; kioskFiles also caches the list once it has
        /// been read.
        /// </summary>
        private String id;
        private Int64 profileId;
        private Int32 currentPageNumber;
        private Int32 totalPagesCount;
        private String nextUrl;
        private IList<KioskFile> kioskFiles;

        [PrimaryKey]
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public String Id {
            get {
                return IsManaged ? (string) GetValue("Id") : id;
            }
            set {
                if ( !IsManaged ) {
                    id = value;
                    RaisePropertyChanged(nameof(Id));
                } else SetValueUnique("Id", value);
            }
        }

        [JsonProperty("profile_id"), DoNotNotify]
        [Preserve]
        [WovenProperty]
        public Int64 ProfileId {
            get {
                return IsManaged ? (long) GetValue("ProfileId") : profileId;
            }
            private set {
                if ( !IsManaged ) {
                    profileId = value;
                    RaisePropertyChanged(nameof(ProfileId));
                } else SetValue("ProfileId", value);
            }
        }

        /// <summary>
        /// Private and excluded from Realm, yet Newtonsoft calls it because of JsonProperty; a
        /// response without a next link gives a null NextUrl.
        /// </summary>
        [Ignored]
        [JsonProperty("_links")]
        private KioskFilesPageLinks Links {
            set {
                NextUrl = value?.NextUrl;
            }
        }

        /// <summary>
        /// Appends rather than replaces: the files are added to whatever KioskFiles already holds,
        /// and a null wrapper or file list leaves it unchanged.
        /// </summary>
        [Ignored]
        [JsonProperty("_embedded")]
        private KioskFilesPageEmbedded Embedded {
            set {
                if ( value?.KioskFiles != null ) {
                    KioskFiles.AddRange( value.KioskFiles );
                }
            }
        }

        [JsonProperty("current_page"), DoNotNotify]
        [Preserve]
        [WovenProperty]
        public Int32 CurrentPageNumber {
            get {
                return IsManaged ? (int) GetValue("CurrentPageNumber") : currentPageNumber;
            }
            private set {
                if ( !IsManaged ) {
                    currentPageNumber = value;
                    RaisePropertyChanged(nameof(CurrentPageNumber));
                } else SetValue("CurrentPageNumber", value);
            }
        }

        [JsonProperty("total_pages"), DoNotNotify]
        [Preserve]
        [WovenProperty]
        public Int32 TotalPagesCount {
            get {
                return IsManaged ? (int) GetValue("TotalPagesCount") : totalPagesCount;
            }
            private set {
                if ( !IsManaged ) {
                    totalPagesCount = value;
                    RaisePropertyChanged(nameof(TotalPagesCount));
                } else SetValue("TotalPagesCount", value);
            }
        }

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public String NextUrl {
            get {
                return IsManaged ? (string) GetValue("NextUrl") : nextUrl;
            }
            private set {
                if ( !IsManaged ) {
                    nextUrl = value;
                    RaisePropertyChanged(nameof(NextUrl));
                } else SetValue("NextUrl", value);
            }
        }

        [Preserve]
        [WovenProperty]
        public IList<KioskFile> KioskFiles {
            // The list is fetched once and cached in kioskFiles; CopyToRealm clears the cache so
            // the next read returns the Realm's list.
            get {
                return kioskFiles ??= GetListValue<KioskFile>(nameof(KioskFiles));
            }
        }

        [Preserve]
        public KioskFilesPage() { }

        /// <summary>
        /// currentPageNumber and totalPagesCount default to 1, so a page built without them reads
        /// as page 1 of 1; embedded files are appended through Embedded.
        /// </summary>
        public KioskFilesPage(
            String id,
            Int64 profileId = 0,
            KioskFilesPageEmbedded embedded = null,
            Int32 currentPageNumber = 1,
            Int32 totalPagesCount = 1,
            string nextUrl = null
        ) {
            Id = id;
            ProfileId = profileId;
            Embedded = embedded;
            CurrentPageNumber = currentPageNumber;
            TotalPagesCount = totalPagesCount;
            NextUrl = nextUrl;
        }

        /// <summary>
        /// The files pass through ToCopiedList and are appended to the new page's list through a
        /// fresh KioskFilesPageEmbedded; Id is kept unchanged.
        /// </summary>
        public KioskFilesPage CreateCopy() =>
            new KioskFilesPage(
                id: Id,
                profileId: ProfileId,
                embedded: new KioskFilesPageEmbedded( KioskFiles?.ToCopiedList() ),
                currentPageNumber: CurrentPageNumber,
                totalPagesCount: TotalPagesCount,
                nextUrl: NextUrl
            );

        /// <summary>
        /// Reads KioskFiles.Count, which fetches and caches the list if it has not been read yet.
        /// </summary>
        public override string ToString() => $"[{nameof(KioskFilesPage)}: {nameof(Id)}={Id}, {nameof(CurrentPageNumber)}={CurrentPageNumber}, {nameof(TotalPagesCount)}={TotalPagesCount}, {nameof(NextUrl)}={NextUrl}, KioskFilesCount={KioskFiles.Count}]";

        /// <summary>
        /// Builds the key from the root category's ProfileId and Id and this page's Id: profile 7,
        /// category 3 and page "2" give "7_3_2". Unlike CreateCopy, the existing KioskFiles items
        /// are passed on without ToCopiedList.
        /// </summary>
        public KioskFilesPage WithMigrationV5IdPrefix( KioskFileCategory rootCategory ) => new KioskFilesPage(
            id: $"{rootCategory.ProfileId}_{rootCategory.Id}_{Id}",
            profileId: ProfileId,
            embedded: new KioskFilesPageEmbedded( KioskFiles ),
            currentPageNumber: CurrentPageNumber,
            totalPagesCount: TotalPagesCount,
            nextUrl: NextUrl
        );

        private class RealmHelper : Realms.Weaving.IRealmObjectHelper {

            public Realms.IRealmObjectBase CreateInstance() => new KioskFilesPage();

            public Realms.ManagedAccessor CreateAccessor() => null;

            [Preserve]
            public void CopyToRealm( Realms.IRealmObjectBase instance, bool update, bool skipDefaults ) {
                // Id is left out; the key comes from TryGetPrimaryKeyValue. With skipDefaults set,
                // zero counts and a null NextUrl are not written.
                var obj = (KioskFilesPage)instance;
                if ( !skipDefaults || obj.profileId != default( long ) ) {
                    obj.ProfileId = obj.profileId;
                }
                if ( !skipDefaults || obj.currentPageNumber != default( int ) ) {
                    obj.CurrentPageNumber = obj.currentPageNumber;
                }
                if ( !skipDefaults || obj.totalPagesCount != default( int ) ) {
                    obj.TotalPagesCount = obj.totalPagesCount;
                }
                if ( !skipDefaults || obj.nextUrl != default( string ) ) {
                    obj.NextUrl = obj.nextUrl;
                }
                // The unmanaged list is taken from the field and the cache cleared first;
                // otherwise obj.KioskFiles would hand back that same unmanaged list rather than
                // the Realm's.
                var unmanagedList = obj.kioskFiles;
                obj.kioskFiles = null;
                unmanagedList.PopulateCollection(obj.KioskFiles, update, skipDefaults);
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue( Realms.IRealmObjectBase instance, out object value ) {
                var obj = (KioskFilesPage) instance;
                value = obj.Id;
                return true;
            }

            [Preserve]
            public RealmHelper() { }
        }
    }

    /// <summary>
    /// Wraps the _embedded object of a listing response; its files arrive under "downloads" and are
    /// filled through the private setter, while CreateCopy and WithMigrationV5IdPrefix build one
    /// directly from a list.
    /// </summary>
    public class KioskFilesPageEmbedded {

        [JsonProperty("downloads")]
        public IList<KioskFile> KioskFiles { get; private set; }

        public KioskFilesPageEmbedded() { }

        public KioskFilesPageEmbedded(
            IList<KioskFile> kioskFiles = null
        ) {
            KioskFiles = kioskFiles;
        }
    }

    /// <summary>
    /// Wraps the _links object of a listing response; NextUrl is null when there is no next link.
    /// </summary>
    public sealed class KioskFilesPageLinks {

        [JsonProperty("next")]
        private JsonHalLink _nextLink;

        public string NextUrl => _nextLink?.Href;

        public KioskFilesPageLinks() { }
    }
}
