/*
 * Bookmark links one page of an edition to that edition's cover and is stored as a Realm object.
 * Create builds it from a cover and a page, and CreateCopy returns a separate duplicate. The
 * public read-only properties read through the private Cover reference, so every one of them needs
 * Cover to be set.
 */
using Page = DorleVan.Shared.Models.Editions.Pages.Page;
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Utility;
using PropertyChanged;
using Realms;
using System;

namespace DorleVan.Shared.Models.Editions
{
    [Preserve(AllMembers = true)]
    public class Bookmark : RealmObject, IRepositoryItem<long>, ICanBeCopied<Bookmark>
    {
        /// <summary>
        /// The bookmark uses the page's Id as its own primary key, so bookmarking the same page id
        /// again gives an object with the same key.
        /// </summary>
        public static Bookmark Create(Cover cover, Page page)
        {
            return new Bookmark()
            {
                Id = page.Id,
                EditionId = cover.Id,
                Page = page,
                Cover = cover,
            };
        }

        /// <summary>
        /// Page goes through CreateSoftCopy and Cover through CreateCopy; a null Page or Cover
        /// stays null in the copy.
        /// </summary>
        public Bookmark CreateCopy()
        {
            return new Bookmark()
            {
                Id = Id,
                EditionId = EditionId,
                Page = Page?.CreateSoftCopy(),
                Cover = Cover?.CreateCopy(),
            };
        }

        public override string ToString()
        {
            return $"[{nameof(Bookmark)}: {nameof(Id)}={Id}, {nameof(EditionId)}={EditionId}, PageNumber={Page?.Position}]";
        }

        [PrimaryKey]
        [DoNotNotify]
        public long Id { get; set; }

        [DoNotNotify]
        public long EditionId { get; private set; }

        [DoNotNotify]
        public Page? Page { get; private set; }

        [DoNotNotify]
        private Cover? Cover { get; set; }
        /// <summary>
        /// This throws NullReferenceException when Cover is null, for example on a bookmark built
        /// without one; the other cover-based properties below behave the same way.
        /// </summary>
        public long ProfileId => Cover!.ProfileId;

        public string ImagePath => FilePaths.GetPathToBookmarkImage(this);

        public string CoverImageUrl => Cover!.ImageUncutUrl;

        public string EditionTitle => Cover!.Title;

        public DateTimeOffset EditionPublishedAt => Cover!.PublishedAt;

        public string EditionPublishedAtAsString => Cover!.PublishedAtAsString;

        public override int GetHashCode()
        {
            // unchecked lets the 17/23 multiply-and-add wrap on overflow instead of throwing; a
            // null Page or Cover adds nothing to the hash.
            unchecked
            {
                var hash = 17;
                hash = hash * 23 + Id.GetHashCode();
                hash = hash * 23 + EditionId.GetHashCode();
                hash = Page == null ? hash : hash * 23 + Page.GetHashCode();
                hash = Cover == null ? hash : hash * 23 + Cover.GetHashCode();

                return hash;
            }
        }

        public override bool Equals(object? obj)
        {
            var result = obj as Bookmark;

            return result != null &&
                   Id == result.Id &&
                   EditionId == result.EditionId &&
                   Equals(Page, result.Page) &&
                   Equals(Cover, result.Cover);
        }
    }
}
