/*
 * Event payload that carries a bookmark together with a cover; both are set once in the
 * constructor and exposed read-only.
 */
using System;
using DorleVan.Models.Editions;

namespace DorleVan.Models.CustomEventArgs
{
    using Covers;

    public class OpenBookmarkEventArgs : EventArgs
    {
        public Bookmark Bookmark { get; }

        public Cover Cover { get; }

        public OpenBookmarkEventArgs(Bookmark bookmark, Cover cover)
        {
            Bookmark = bookmark;
            Cover = cover;
        }
        
    }
}
