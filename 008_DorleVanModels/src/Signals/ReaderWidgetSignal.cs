/*
 * Defines a family of immutable messages about reader widgets: a base class holding either a
 * Widget or an Exception, and subclasses that add the data each widget kind needs, such as a page
 * index, mail link, URL, video rectangle, or cover with authorization. Each value is set once in a
 * constructor and exposed read-only. Widget signals are built only through subclass constructors,
 * and an error signal only through AsError.
 */
using System;
using System.Drawing;
using DorleVan.Models.Covers;
using DorleVan.Models.Editions;
using DorleVan.Models.Editions.Widgets;

namespace DorleVan.Models.Signals
{
    public class ReaderWidgetSignal
    {
        /// <summary>
        /// This is the only public way to build a base instance; the result has Error set and
        /// Widget left null.
        /// </summary>
        public static ReaderWidgetSignal AsError(Exception error)
        {
            return new ReaderWidgetSignal(error);
        }

        /// <summary>
        /// Every subclass goes through this constructor, so Error stays null on widget signals and
        /// a consumer can test which of the two is set.
        /// </summary>
        protected ReaderWidgetSignal(Widget widget)
        {
            Widget = widget;
        }

        protected ReaderWidgetSignal(Exception error)
        {
            Error = error;
        }

        public Widget Widget { get; }
        public Exception Error { get; }
    }

    public class TextWidgetSignal : ReaderWidgetSignal
    {
        public TextWidgetSignal(Widget widget, string editionLanguage) : base(widget)
        {
            EditionLanguage = editionLanguage;
        }

        public string EditionLanguage { get; }
    }

    public class ContentWidgetSignal : ReaderWidgetSignal
    {
        public ContentWidgetSignal(Widget widget) : base(widget)
        {
        }
    }

    public class ImageWidgetSignal : ReaderWidgetSignal
    {
        public ImageWidgetSignal(Widget widget) : base(widget)
        {
        }
    }

    public class PageLinkWidgetSignal : ReaderWidgetSignal
    {
        public int PageIndex { get; }

        public PageLinkWidgetSignal(Widget widget, int pageIndex) : base(widget)
        {
            PageIndex = pageIndex;
        }
    }

    public class EmailWidgetSignal : ReaderWidgetSignal
    {
        public EmailWidgetSignal(Widget widget, string mailtoUrl) : base(widget)
        {
            MailtoUrl = mailtoUrl;
        }

        public string MailtoUrl { get; }
    }

    public class UrlWidgetSignal : ReaderWidgetSignal
    {
        /// <summary>
        /// Reads widget.Content at construction, so widget must not be null; Url keeps that value
        /// even if Content is reassigned later.
        /// </summary>
        public UrlWidgetSignal(Widget widget) : base(widget)
        {
            Url = widget.Content;
        }

        public string Url { get; }
    }

    public class MediaWidgetSignal : ReaderWidgetSignal
    {
        public MediaWidgetSignal(Widget widget, bool shouldShow) : base(widget)
        {
            ShouldShow = shouldShow;
        }

        public bool ShouldShow { get; }
    }

    public class VideoWidgetSignal : MediaWidgetSignal
    {
        public VideoWidgetSignal(Widget widget, bool shouldShow, RectangleF videoRect) : base(widget, shouldShow)
        {
            VideoRect = videoRect;
        }

        public RectangleF VideoRect { get; }
    }

    public class HtmlWidgetSignal : ReaderWidgetSignal
    {
        public HtmlWidgetSignal(Widget widget) : base(widget)
        {
        }
    }

    public class DeeplinkWidgetSignal : ReaderWidgetSignal
    {
        public Cover Cover { get; }
        public int PageIndex { get; }
        public EditionAuthorizeResponse Authorization { get; }

        public DeeplinkWidgetSignal(Widget widget, Cover cover, int pageIndex, EditionAuthorizeResponse authorization) : base(widget)
        {
            Cover = cover;
            PageIndex = pageIndex;
            Authorization = authorization;
        }
    }

    public class RemoteVideoWidgetSignal : MediaWidgetSignal
    {
        /// <summary>
        /// Always passes shouldShow as true to the media base, and takes Url from widget.Content,
        /// which requires a non-null widget.
        /// </summary>
        public RemoteVideoWidgetSignal(Widget widget) : base(widget, true)
        {
            Url = widget.Content;
        }

        public string Url { get; }
    }
}
