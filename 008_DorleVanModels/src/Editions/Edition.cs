/*
 * Edition is a Realm-stored, JSON-mapped record of one edition and its pages. Read-only views
 * flatten the widgets, widget controls and text widget images of every page into new lists.
 * SetEditionIdToPagesAndWidgets copies the edition's id, token and flags, and each page's index
 * and identity, down to every page, widget, control and image. CreateSoftCopy builds a new Edition
 * with the same scalar values and soft-copied pages. Equals and GetHashCode are based on the same
 * scalar tuple, and Equals also compares the page contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using DorleVan.Models.Editions.Pages;
using DorleVan.Models.Editions.Widgets;
using DorleVan.Utility;
using Realms;

namespace DorleVan.Models.Editions
{
    [Preserve(AllMembers = true)]
    public class Edition : RealmObject, IRepositoryItem<long>, ICanBeSoftCopied<Edition>
    {
        public const long IdForAll = -1;

        /// <summary>
        /// JSON: Id From Edition Object.
        /// Id: is Used in The Database.
        /// </summary>
        [PrimaryKey, JsonProperty("edition_id")]
        public long Id { get; set; }

        [JsonProperty("edition_token")]
		public string Token { get; set; }

		[JsonProperty("name")]
        public string Name { get; set; }
		
        [JsonProperty("preview")]
        public bool IsPreview { get; set; }

        [JsonProperty("number_of_pages")]
        public int NumberOfPages { get; set; }

        [JsonProperty("pdf_enabled")]
        public bool IsPDFEnabled { get; set; }

        /// <summary>
        /// Getter-only, so the full constructor is the only code here that assigns it. Each Ignored
        /// view below walks it again on every access.
        /// </summary>
        [JsonProperty("pages")]
        public IList<Page> Pages { get; }

        /// <summary>
        /// Builds a new list on each read and is not persisted. Adding to the returned list does
        /// not change any page.
        /// </summary>
        [Ignored]
        public IList<Widget> Widgets => Pages.SelectMany(x => x.Widgets).ToList();

        [Ignored]
        public IList<WidgetControl> WidgetControls => Pages.SelectMany(x => x.Widgets).SelectMany(x => x.Controls).ToList();

        [Ignored]
        public IList<TextWidgetImage> TextWidgetImages => Pages.SelectMany(x => x.TextWidgetImages).ToList();

        /// <summary>
        /// Yields only the widgets whose IsDownloadable is true, across all pages, in page order.
        /// </summary>
        private IEnumerable<Widget> GetDownloadableWidgets() 
            => Pages.Select(page => page.Widgets)
                    .SelectMany(widgets => widgets)
                    .Where(widget => widget.IsDownloadable);

        public bool IsTextModeEnabled { get; set; }

        /// <summary>
        /// Both page indexes start at -1, which is outside any page list.
        /// </summary>
        public int CurrentPageIndex { get; set; } = -1;

        public int JumpedFromPageIndex { get; set; } = -1;
        
        /// <summary>
        /// Counts two files per page plus one per downloadable widget. For example, 10 pages and 3
        /// downloadable widgets give 10 * 2 + 3 = 23. Text widget images are not counted.
        /// </summary>
        public int DownloadableFilesCount => Pages.Count * 2 + GetDownloadableWidgets().Count();

        [Preserve]
		public Edition()
		{
        }

        /// <summary>
        /// Tuple assignment sets each property from the matching argument. NumberOfPages is left at
        /// 0, so CreateSoftCopy sets it separately.
        /// </summary>
        public Edition(long id, string token, string name, IList<Page> pages, bool isPdfEnabled, bool isPreview, bool isTextModeEnabled, int currentPageIndex, int jumpedFromPageIndex)
            => (Id, Token, Name, Pages, IsPDFEnabled, IsPreview, IsTextModeEnabled, CurrentPageIndex, JumpedFromPageIndex) 
                = (id, token, name, pages, isPdfEnabled,  isPreview, isTextModeEnabled, currentPageIndex, jumpedFromPageIndex);

        /// <summary>
        /// Sets the edition identifier to pages and widgets.
        /// </summary>
        public void SetEditionIdToPagesAndWidgets()
        {
            // Uses an index loop so that page.Index equals the page's position in Pages; for
            // example, the third page gets 2.
            for(var pageIndex = 0; pageIndex < Pages.Count; pageIndex++) 
            {
                var page = Pages[pageIndex];

                page.EditionId = Id;
                page.EditionToken = Token;
                page.Index = pageIndex;
                page.IsPdfSupported = IsPDFEnabled;

                foreach(var widget in page.Widgets) 
                {
                    widget.EditionId = Id;
                    widget.EditionToken = Token;
                    // Widgets take the page's own Id and Position, which this loop does not
                    // change.
                    widget.PageId = page.Id;
                    widget.PagePosition = page.Position;
                    widget.IsEditionPreview = IsPreview;

                    foreach(var widgetControl in widget.Controls) 
                    {
                        widgetControl.EditionId = Id;
                        // Links each control to the widget that holds it, in the same way widgets
                        // are linked to pages.
                        widgetControl.WidgetId = widget.Id;
                    }
                }
                foreach(var textWidgetImage in page.TextWidgetImages) 
                    textWidgetImage.EditionId = Id;
            }
        }

        /// <summary>
        /// Creates the soft copy.
        /// </summary>
        /// <returns>The soft copy.</returns>
        public Edition CreateSoftCopy() 
            => new Edition(Id, Token, Name, Pages.ToSoftCopiedList(), IsPDFEnabled, IsPreview, IsTextModeEnabled, CurrentPageIndex, JumpedFromPageIndex)
                { NumberOfPages = NumberOfPages };

        public override string ToString()
            => string.Format("[{0}: Id={1}, Name={2}, IsPreview={3}, PagesCount={4}, CurrentPageIndex={5}]", 
                nameof(Edition), Id, Name, IsPreview, Pages.Count, CurrentPageIndex);

        /// <summary>
        /// Only the scalar fields compared by Equals are hashed; Pages is left out because Equals
        /// compares its contents.
        /// </summary>
        public override int GetHashCode()
           => (Id, Token, Name, IsPDFEnabled, IsPreview, IsTextModeEnabled, CurrentPageIndex, JumpedFromPageIndex).GetHashCode();

        /// <summary>
        /// NumberOfPages is not part of the comparison. Because the scalar tuple matches the one
        /// hashed, equal editions always give equal hash codes.
        /// </summary>
        public override bool Equals(object obj) 
            => obj is Edition edition
               && (Id, Token, Name, IsPDFEnabled, IsPreview, IsTextModeEnabled, CurrentPageIndex, JumpedFromPageIndex)
                  .Equals((edition.Id, edition.Token, edition.Name, edition.IsPDFEnabled, edition.IsPreview, edition.IsTextModeEnabled, edition.CurrentPageIndex, edition.JumpedFromPageIndex))
               && Pages.SequenceEqualSafe(edition.Pages);
    }
}
