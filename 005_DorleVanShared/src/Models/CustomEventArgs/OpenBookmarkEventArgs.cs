/*
 * Event payload that hands a handler a bookmark together with its cover; both are fixed by the
 * constructor and read-only afterwards.
 */
using DorleVan.Shared.Models.Covers;
using DorleVan.Shared.Models.Editions;

namespace DorleVan.Shared.Models.CustomEventArgs;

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
