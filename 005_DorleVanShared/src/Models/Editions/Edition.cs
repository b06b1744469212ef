/*
 * Edition holds an edition's metadata and its page list, read from JSON and stored in Realm. After
 * the pages are loaded, SetEditionIdToPagesAndWidgets pushes the edition's id, token and flags
 * down into every page, widget, control and text widget image. The flattening properties then
 * collect widgets across all pages. CreateSoftCopy rebuilds an edition through the full
 * constructor, and Equals compares the scalar state plus the pages in order.
 */
using Page = DorleVan.Shared.Models.Editions.Pages.Page;
using Newtonsoft.Json;
using DorleVan.Shared.Models.Editions.Pages;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Utility;
using PropertyChanged;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorleVan.Shared.Models.Editions
{
    [Preserve(AllMembers = true)]
    public class Edition : RealmObject, IRepositoryItem<long>, ICanBeSoftCopied<Edition>
    {
        public const long IdForAll = -1;

        [PrimaryKey]
        [JsonProperty("edition_id")]
        [DoNotNotify]
        public long Id { get; set; }

        [JsonProperty("edition_token")]
        [DoNotNotify]
        public string? Token { get; set; }

        [JsonProperty("name")]
        [DoNotNotify]
        public string? Name { get; set; }

        [JsonProperty("preview")]
        [DoNotNotify]
        public bool IsPreview { get; set; }

        [JsonProperty("number_of_pages")]
        [DoNotNotify]
        public int NumberOfPages { get; set; }

        [JsonProperty("pdf_enabled")]
        [DoNotNotify]
        public bool IsPDFEnabled { get; set; }

        [JsonProperty("pages")]
        public IList<Page>? Pages { get; }

        /// <summary>
        /// Each read builds a new list by flattening the widgets of every page in page order; if
        /// Pages is null, SelectMany throws.
        /// </summary>
        [Ignored]
        public IList<Widget> Widgets =>
            Pages
                .SelectMany(x => x.Widgets)
                .ToList();

        [Ignored]
        public IList<WidgetControl> WidgetControls =>
            Pages
                .SelectMany(x => x.Widgets)
                .SelectMany(x => x.Controls)
                .ToList();

        [Ignored]
        public IList<TextWidgetImage> TextWidgetImages =>
            Pages
                .SelectMany(x => x.TextWidgetImages)
                .ToList();

        [DoNotNotify]
        public bool IsTextModeEnabled { get; set; }

        /// <summary>
        /// -1 is the starting value until a page index is assigned; JumpedFromPageIndex starts the
        /// same way.
        /// </summary>
        [DoNotNotify]
        public int CurrentPageIndex { get; set; } = -1;

        [DoNotNotify]
        public int JumpedFromPageIndex { get; set; } = -1;

        /// <summary>
        /// The count is two per page plus one per downloadable widget, so 10 pages with 3
        /// downloadable widgets give 23. It throws if Pages is null.
        /// </summary>
        public int DownloadableFilesCount =>
            Pages!.Count * 2 +
            GetDownloadableWidgets().Count();

        private IEnumerable<Widget> GetDownloadableWidgets() =>
            Pages!
                .Select(page => page.Widgets)
                .SelectMany(widgets => widgets)
                .Where(widget => widget.IsDownloadable);

        public Edition()
        {
        }

        /// <summary>
        /// Realm lists are normally get-only, but Pages can still be assigned here because a
        /// get-only auto-property is settable in a constructor.
        /// </summary>
        public Edition(long id, string? token, string? name, IList<Page>? pages, bool isPdfEnabled, bool isPreview, bool isTextModeEnabled, int currentPageIndex, int jumpedFromPageIndex)
        {
            Id = id;
            Token = token;
            Name = name;
            Pages = pages;
            IsPDFEnabled = isPdfEnabled;
            IsPreview = isPreview;
            IsTextModeEnabled = isTextModeEnabled;
            CurrentPageIndex = currentPageIndex;
            JumpedFromPageIndex = jumpedFromPageIndex;
        }

        /// <summary>
        /// Call this after Pages is filled, since page.Index is set to each page's position in the
        /// list. Each page's Id and Position are read here to stamp its widgets, so those values
        /// must already be set.
        /// </summary>
        public void SetEditionIdToPagesAndWidgets()
        {
            for (var pageIndex = 0; pageIndex < Pages!.Count; pageIndex++)
            {
                var page = Pages![pageIndex];

                page.EditionId = Id;
                page.EditionToken = Token;
                page.Index = pageIndex;
                page.IsPdfSupported = IsPDFEnabled;

                foreach (var widget in page.Widgets)
                {
                    widget.EditionId = Id;
                    widget.EditionToken = Token;
                    widget.PageId = page.Id;
                    widget.PagePosition = page.Position;
                    widget.IsEditionPreview = IsPreview;

                    foreach (var control in widget.Controls)
                    {
                        control.EditionId = Id;
                        control.WidgetId = widget.Id;
                    }
                }

                foreach (var widget in page.TextWidgetImages)
                {
                    widget.EditionId = Id;
                }
            }
        }

        /// <summary>
        /// NumberOfPages is set in the initializer because the constructor has no parameter for it;
        /// pages are soft-copied through ToSoftCopiedList, and a null Pages stays null.
        /// </summary>
        public Edition CreateSoftCopy() => new(
                Id,
                Token,
                Name,
                Pages?.ToSoftCopiedList(),
                IsPDFEnabled,
                IsPreview,
                IsTextModeEnabled,
                CurrentPageIndex,
                JumpedFromPageIndex
            )
        { NumberOfPages = NumberOfPages };

        public override string ToString()
        {
            // Pages!.Count throws NullReferenceException when Pages is null.
            return $"[{nameof(Edition)}: {nameof(Id)}={Id}, {nameof(Name)}={Name}, {nameof(IsPreview)}={IsPreview}, {nameof(Pages)}Count={Pages!.Count}, {nameof(CurrentPageIndex)}={CurrentPageIndex}]";
        }

        public override int GetHashCode()
        {
            // Only the scalar fields compared by Equals are hashed; Pages is left out because
            // Equals compares pages element by element.
            return (Id, Token, Name, IsPDFEnabled, IsPreview, IsTextModeEnabled, CurrentPageIndex, JumpedFromPageIndex).GetHashCode();
        }

        public override bool Equals(object? obj)
        {
            var result = obj as Edition;

            // Pages are compared element by element with SequenceEqualSafe once the scalar tuple
            // matches; NumberOfPages takes no part in equality.
            return result is not null && (
                (Id, Token, Name, IsPDFEnabled, IsPreview, IsTextModeEnabled, CurrentPageIndex, JumpedFromPageIndex)
                .Equals((result.Id, result.Token, result.Name, result.IsPDFEnabled, result.IsPreview, result.IsTextModeEnabled, result.CurrentPageIndex, result.JumpedFromPageIndex))
                &&
                Pages!.SequenceEqualSafe(result.Pages!)
            );
        }
    }
}
