/*
 * Stores a bookmark on one page of an edition, linking the Page and the edition's Cover in a Realm
 * database. It exposes the cover's title, dates, image and profile through read-only pass-through
 * properties. Create keys a bookmark by the page's Id and records the cover's Id as EditionId, so
 * within one Realm a page can hold at most one bookmark. Each persisted property uses its private
 * field while the object is unmanaged and the Realm record once it is managed, and
 * RealmHelper.CopyToRealm moves the field values across when the bookmark is added to a Realm.
 */
using PropertyChanged;
using Realms;
using DorleVan.Models.Covers;
using DorleVan.Models.Editions.Pages;
using System;

namespace DorleVan.Models.Editions {

    [Preserve(AllMembers = true, Conditional = false)]
    [Woven(typeof(Bookmark.RealmHelper))]
    public class Bookmark : RealmObject, IRepositoryItem<long>, ICanBeCopied<Bookmark> {

        /// <summary>
        /// These fields hold values only while the bookmark is unmanaged; once it is managed, the
        /// getters read the Realm and setters no longer touch the fields.
        /// </summary>
        private long id;
        private long editionId;
        private Page page;
        private Cover cover;

        // MARK: - Persisted properties

        [PrimaryKey]
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public long Id {
            get {
                return IsManaged ? (long) GetValue("Id") : id;
            }
            set {
                if ( !IsManaged ) {
                    id = value;
                    RaisePropertyChanged(nameof(Id));
                } else SetValueUnique("Id", value);
            }
        }

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public long EditionId {
            get {
                return IsManaged ? (long) GetValue("EditionId") : editionId;
            }
            private set {
                if ( !IsManaged ) {
                    editionId = value;
                    RaisePropertyChanged(nameof(EditionId));
                } else SetValue("EditionId", value);
            }
        }

        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        public Page Page {
            get {
                return IsManaged ? (Page) GetValue("Page") : page;
            }
            private set {
                if ( !IsManaged ) {
                    page = value;
                    RaisePropertyChanged(nameof(Page));
                } else SetValue("Page", value);
            }
        }

        /// <summary>
        /// Cover is private, so callers reach the edition's data only through the pass-through
        /// properties below; each of them dereferences Cover directly and throws
        /// NullReferenceException when it is null.
        /// </summary>
        [DoNotNotify]
        [Preserve]
        [WovenProperty]
        private Cover Cover {
            get {
                return IsManaged ? (Cover) GetValue("Cover") : cover;
            }
            set {
                if ( !IsManaged ) {
                    cover = value;
                    RaisePropertyChanged(nameof(Cover));
                } else SetValue("Cover", value);
            }
        }

        // MARK: -  Getter and setter

        public long ProfileId => Cover.ProfileId;

        public string ImagePath => FilePaths.GetPathToBookmarkImage( this );

        public string CoverImageUrl => Cover.ImageUncutUrl;

        public string EditionTitle => Cover.Title;

        public DateTimeOffset EditionPublishedAt => Cover.PublishedAt;

        public string EditionPublishedAtAsString => Cover.PublishedAtAsString;

        // MARK: - Convenience methods

        public static Bookmark Create( Cover cover, Page page ) => new Bookmark {
            Id = page.Id,
            EditionId = cover.Id,
            Page = page,
            Cover = cover
        };

        // MARK: - Lifecycle

        public Bookmark CreateCopy() => new Bookmark {
            Id = Id,
            EditionId = EditionId,
            Page = Page?.CreateSoftCopy(),
            Cover = Cover?.CreateCopy()
        };

        // MARK: - Description

        public override string ToString() => $"[{nameof(Bookmark)}: {nameof(Id)}={Id}, {nameof(EditionId)}={EditionId}, PageNumber={Page?.Position}]";

        // MARK: - Hash

        public override int GetHashCode() {
            // Overflow in the multiply-and-add wraps instead of throwing. With Id 1, EditionId 2
            // and no Page or Cover: 17*23+1 = 392, then 392*23+2 = 9018.
            unchecked {
                int hash = 17;
                hash = hash * 23 + Id.GetHashCode();
                hash = hash * 23 + EditionId.GetHashCode();
                // A null Page or Cover adds nothing instead of a factor, which keeps two bookmarks
                // with null links hashing alike, as Equals treats two nulls as equal.
                hash = Page == null ? hash : hash * 23 + Page.GetHashCode();
                hash = Cover == null ? hash : hash * 23 + Cover.GetHashCode();
                return hash;
            }
        }

        // MARK: - Equals

        public override bool Equals( object obj ) {
            var copy = obj as Bookmark;
            // Equality covers the same four members as GetHashCode, so equal bookmarks share a
            // hash; Page and Cover are compared by their own Equals through Object.Equals.
            return copy != null &&
                Id == copy.Id &&
                EditionId == copy.EditionId &&
                Object.Equals( Page, copy.Page ) &&
                Object.Equals( Cover, copy.Cover );
        }

        // MARK: - RealmObject Binding

        [Preserve]
        public Bookmark() { }

        /// <summary>
        /// Realm uses this helper to create Bookmark instances, to move unmanaged field values into
        /// storage and to read the primary key.
        /// </summary>
        private class RealmHelper : Realms.Weaving.IRealmObjectHelper {

            public Realms.IRealmObjectBase CreateInstance() => new Bookmark();

            public Realms.ManagedAccessor CreateAccessor() => null;

            [Preserve]
            public void CopyToRealm( Realms.IRealmObjectBase instance, bool update, bool skipDefaults ) {
                var obj = (Bookmark) instance;
                // With skipDefaults set, a zero editionId is not written, so the stored value is
                // kept.
                if ( !skipDefaults || obj.editionId != default(long) ) {
                    obj.EditionId = obj.editionId;
                }
                // The page and cover are added to the same Realm, with the same update flag,
                // before being linked, so the links point at stored objects; the private fields
                // are read because the properties now read from the Realm.
                if ( obj.page != null ) {
                    obj.Realm.Add( obj.page, update );
                }

                obj.Page = obj.page;
                if ( obj.cover != null ) {
                    obj.Realm.Add( obj.cover, update );
                }

                obj.Cover = obj.cover;
            }

            [Preserve]
            public bool TryGetPrimaryKeyValue( Realms.IRealmObjectBase instance, out object value ) {
                // CopyToRealm leaves Id out; the key is taken from here.
                var obj = (Bookmark)instance;
                value = obj.Id;
                return true;
            }

            [Preserve]
            public RealmHelper() { }
        }
    }
}
