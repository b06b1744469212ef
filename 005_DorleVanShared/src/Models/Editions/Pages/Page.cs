/*
 * Realm-stored, JSON-mapped model of one edition page that also describes the page file to
 * download. Every scalar property reads and writes its private backing field while the object is
 * unmanaged and goes through Realm's GetValue and SetValue once it is managed, raising
 * PropertyChanged itself in the unmanaged case. The download members pick the PDF or the JPG by
 * IsPdfSupported, and equality compares ten scalar values instead of references. PageThumbnail
 * adapts an IPage into a small JPEG thumbnail download, and ZoomedPageRegion maps a zoomed,
 * scrolled screen view back to a rectangle in page coordinates.
 */
using Newtonsoft.Json;
using DorleVan.Shared.Models.Download;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Utility;
using PropertyChanged;
using Realms;
using PointF = System.Drawing.PointF;

namespace DorleVan.Shared.Models.Editions.Pages
{
    /// <summary>
    /// Preserve keeps all members when the app is linked, so Realm's reflection-based access still
    /// finds them.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class Page : RealmObject, IRepositoryItem<long>, IPage, ICanBeSoftCopied<Page>
    {
        /// <summary>
        /// These fields hold values only while the page is unmanaged; once Realm manages it, the
        /// properties read and write the store and ignore them.
        /// </summary>
        private long _id;

        private int _position;

        /// <summary>
        /// The URLs start as empty strings, not null, on an unmanaged page that never sets them.
        /// </summary>
        private string? _jpgUrl = "";

        private string? _pdfUrl = "";

        private int _width;

        private int _height;

        /// <summary>
        /// Filled by the full constructor; when left null, the Widgets getter fills it from Realm's
        /// list on first read and keeps that instance afterwards.
        /// </summary>
        private IList<Widget>? _widgets;

        private IList<TextWidgetImage>? _textWidgetImages;

        private long _editionId;

        private string? _editionToken;

        private int _index;

        private bool _isPdfSupported;

        /// <summary>
        /// Realm needs a parameterless constructor to materialize objects, and with this public one
        /// present Newtonsoft also uses it before setting properties.
        /// </summary>
        [Preserve]
        public Page()
        {
        }

        /// <summary>
        /// Builds an unmanaged page; EditionId, EditionToken and JPGUrl are not parameters and keep
        /// their defaults until set.
        /// </summary>
        public Page(long pageId, int index, int position, int width, int height, bool isPdfSupported,
            string? pdfUrl,
            IList<Widget>? widgets = null, IList<TextWidgetImage>? textWidgetImages = null)
        {
            Id = pageId;
            Index = index;
            Position = position;
            Width = width;
            Height = height;
            IsPdfSupported = isPdfSupported;
            PDFUrl = pdfUrl;
            _widgets = widgets;
            _textWidgetImages = textWidgetImages;
        }

        /// <summary>
        /// The copy is a new unmanaged page with the same scalar values but no widget or text-image
        /// lists, so it shares no collection with the original.
        /// </summary>
        public Page CreateSoftCopy()
        {
            return new Page(Id, Index, Position, Width, Height, IsPdfSupported, PDFUrl!)
            {
                JPGUrl = JPGUrl, EditionId = EditionId,
                EditionToken = EditionToken, IsPdfSupported = IsPdfSupported
            };
        }

        [PrimaryKey]
        [Newtonsoft.Json.JsonPropertyAttribute("id")]
        [DoNotNotify]
        public long Id
        {
            // Managed pages read through Realm's accessor and cast the boxed result, while
            // unmanaged pages use the field; every scalar property below repeats this split.
            get => IsManaged ? (long)GetValue(nameof(Id)) : this._id;
            set
            {
                // DoNotNotify stops the PropertyChanged weaver from injecting notifications, so
                // the unmanaged branch raises the event itself.
                if (!IsManaged)
                {
                    this._id = value;
                    RaisePropertyChanged(nameof(Id));
                }
                else
                {
                    // As the primary key, Id is written through SetValueUnique, the Realm setter
                    // for unique keys, rather than SetValue.
                    SetValueUnique(nameof(Id), value);
                }
            }
        }
        [Newtonsoft.Json.JsonPropertyAttribute("position")]
        [DoNotNotify]
        public int Position
        {
            get => IsManaged ? (int)GetValue(nameof(Position)) : this._position;
            set
            {
                if (!IsManaged)
                {
                    this._position = value;
                    RaisePropertyChanged(nameof(Position));
                }
                else
                {
                    SetValue(nameof(Position), value);
                }
            }
        }

        /// <summary>
        /// The JSON key "image" carries the JPG URL.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("image")]
        [DoNotNotify]
        public string? JPGUrl
        {
            get => IsManaged ? (string)GetValue(nameof(JPGUrl)) : this._jpgUrl;
            set
            {
                if (!IsManaged)
                {
                    this._jpgUrl = value;
                    RaisePropertyChanged(nameof(JPGUrl));
                }
                else
                {
                    SetValue(nameof(JPGUrl), value);
                }
            }
        }
        [DoNotNotify] [Newtonsoft.Json.JsonPropertyAttribute("pdf")]
        public string? PDFUrl
        {
            get => IsManaged ? (string)GetValue(nameof(PDFUrl)) : this._pdfUrl;
            set
            {
                if (!IsManaged)
                {
                    this._pdfUrl = value;
                    RaisePropertyChanged(nameof(PDFUrl));
                }
                else
                {
                    SetValue(nameof(PDFUrl), value);
                }
            }
        }
        [Newtonsoft.Json.JsonPropertyAttribute("width")]
        [DoNotNotify]
        public int Width
        {
            get => IsManaged ? (int)GetValue(nameof(Width)) : this._width;
            set
            {
                if (!IsManaged)
                {
                    this._width = value;
                    RaisePropertyChanged(nameof(Width));
                }
                else
                {
                    SetValue(nameof(Width), value);
                }
            }
        }
        [Newtonsoft.Json.JsonPropertyAttribute("height")]
        [DoNotNotify]
        public int Height
        {
            get => IsManaged ? (int)GetValue(nameof(Height)) : this._height;
            set
            {
                if (!IsManaged)
                {
                    this._height = value;
                    RaisePropertyChanged(nameof(Height));
                }
                else
                {
                    SetValue(nameof(Height), value);
                }
            }
        }
        /// <summary>
        /// The property has no setter, so Newtonsoft deserializes "widgets" by adding items to the
        /// list this getter returns instead of replacing it.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("widgets")]
        public IList<Widget> Widgets => _widgets ??= GetListValue<Widget>(nameof(Widgets));
        [Newtonsoft.Json.JsonPropertyAttribute("text_images")]
        public IList<TextWidgetImage> TextWidgetImages => _textWidgetImages ??= GetListValue<TextWidgetImage>(nameof(TextWidgetImages));
        /// <summary>
        /// Set by neither constructor; FileFolderPath uses it to choose the pages folder.
        /// </summary>
        [DoNotNotify]
        public long EditionId
        {
            get => IsManaged ? (long)GetValue(nameof(EditionId)) : this._editionId;
            set
            {
                if (!IsManaged)
                {
                    this._editionId = value;
                    RaisePropertyChanged(nameof(EditionId));
                }
                else
                {
                    SetValue(nameof(EditionId), value);
                }
            }
        }

        [DoNotNotify]
        public string? EditionToken
        {
            get => IsManaged ? (string)GetValue(nameof(EditionToken)) : this._editionToken;
            set
            {
                if (!IsManaged)
                {
                    this._editionToken = value;
                    RaisePropertyChanged(nameof(EditionToken));
                }
                else
                {
                    SetValue(nameof(EditionToken), value);
                }
            }
        }

        [DoNotNotify]
        public int Index
        {
            get => IsManaged ? (int)GetValue(nameof(Index)) : this._index;
            set
            {
                if (!IsManaged)
                {
                    this._index = value;
                    RaisePropertyChanged(nameof(Index));
                }
                else
                {
                    SetValue(nameof(Index), value);
                }
            }
        }

        [DoNotNotify]
        public bool IsPdfSupported
        {
            get => IsManaged ? (bool)GetValue(nameof(IsPdfSupported)) : this._isPdfSupported;
            set
            {
                if (!IsManaged)
                {
                    this._isPdfSupported = value;
                    RaisePropertyChanged(nameof(IsPdfSupported));
                }
                else
                {
                    SetValue(nameof(IsPdfSupported), value);
                }
            }
        }

        /// <summary>
        /// Makes the same choice as DownloadUrl and DownloadFileName: the PDF path when
        /// IsPdfSupported is true, otherwise the JPG path.
        /// </summary>
        public string PagePath =>
            IsPdfSupported ? FilePaths.GetPathToPagePdfFile(this) : FilePaths.GetPathToPageJpgFile(this);

        public string PageThumbnailPath => FilePaths.GetPathToPageThumbnail(this);
        /// <summary>
        /// Example: Id 42 with IsPdfSupported true gives PDFUrl and "42.pdf"; with false it gives
        /// JPGUrl and "42.jpg".
        /// </summary>
        public virtual string DownloadUrl => IsPdfSupported ? PDFUrl! : JPGUrl!;

        public virtual string DownloadFileName => Id + (IsPdfSupported ? ".pdf" : ".jpg") ;

        public virtual string FileFolderPath => FilePaths.GetPagesFolderPath(EditionId);

        /// <summary>
        /// Joined by plain concatenation, so any separator must already end the folder string; the
        /// interface's DownloadFilePath uses Path.Combine instead.
        /// </summary>
        public string FilePath => FileFolderPath + DownloadFileName;
        /// <summary>
        /// Returns the runtime type, so a subclass reports its own type.
        /// </summary>
        public Type FileType => GetType();
        /// <summary>
        /// Page files are flagged for encryption and never unzipped, while PageThumbnail files are
        /// not encrypted.
        /// </summary>
        public bool ShouldEncryptFile => true;
        public bool ShouldUnzipAutomatically => false;

        public override string ToString()
        {
            return $"[Page: {nameof(Id)}={Id}, {nameof(EditionId)}={EditionId}, {nameof(Index)}={Index}]";
        }

        /// <summary>
        /// Hashes the same ten scalar values that Equals compares, so equal pages hash alike;
        /// widgets and text images take no part in either.
        /// </summary>
        public override int GetHashCode()
        {
            return
                (Id, EditionId, EditionToken, Index, Position, Width, Height, IsPdfSupported, PDFUrl, JPGUrl)
                .GetHashCode();
        }

        /// <summary>
        /// Value equality: a managed page and an unmanaged copy with the same scalars are equal
        /// even though they are different objects, and strings compare by content.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is Page other &&
                   (Id, EditionId, EditionToken, Index, Position, Width, Height, IsPdfSupported, PDFUrl, JPGUrl)
                   .Equals((other.Id, other.EditionId, other.EditionToken, other.Index, other.Position, other.Width, other.Height,
                       other.IsPdfSupported, other.PDFUrl, other.JPGUrl));
        }
    }

    /// <summary>
    /// Describes a page's thumbnail as a downloadable file. It takes the id and edition from the
    /// wrapped page and stores the thumbnail unencrypted as "&lt;id&gt;.jpg" in the edition's
    /// thumbnail folder, for example "42.jpg".
    /// </summary>
    public class PageThumbnail : IDownloadableFile
    {
        private readonly IPage _page;

        public PageThumbnail(IPage page)
        {
            _page = page;
        }

        public long Id => _page.Id;
        public long EditionId => _page.EditionId;

        /// <summary>
        /// A new builder runs on each read, always from the page's JPG URL even for PDF pages, and
        /// requests width 200, the "limit" aspect and quality 90.
        /// </summary>
        public string DownloadUrl => new CdnUrlBuilder()
            .SetAspect("limit")
            .SetWidth(200)
            .SetQuality(90)
            .SetUrl(_page.JPGUrl)
            .Build();

        public string DownloadFileName => Id + ".jpg";

        public string FileFolderPath => FilePaths.GetPageThumbnailsFolderPath(EditionId);

        /// <summary>
        /// Uses the same plain concatenation as Page.FilePath.
        /// </summary>
        public string FilePath => FileFolderPath + DownloadFileName;
        public Type FileType => GetType();
        public bool ShouldEncryptFile => false;

        public bool ShouldUnzipAutomatically => false;
    }


    /// <summary>
    /// Holds a zoom scale and a scroll offset taken on a screen of known size and turns them into
    /// the visible rectangle on a page. isTopAligned chooses whether the page height (true) or the
    /// page width (false) is fitted to the screen.
    /// </summary>
    public sealed class ZoomedPageRegion
    {
        private readonly bool _isTopAligned;
        private readonly float _scrolledX;
        private readonly float _scrolledY;
        private readonly float _screenWidth;
        private readonly float _screenHeight;

        /// <summary>
        /// Creates a fresh instance on each read: top aligned, zoom 1, no scroll and a 1 by 1
        /// screen.
        /// </summary>
        public static ZoomedPageRegion Zero => new(true, 1, 0, 0, 1, 1);

        public ZoomedPageRegion(bool isTopAligned, float zoomScale, float scrolledX, float scrolledY, float screenWidth,
            float screenHeight)
        {
            ZoomScale = zoomScale;
            _isTopAligned = isTopAligned;

            _scrolledX = scrolledX;
            _scrolledY = scrolledY;

            _screenWidth = screenWidth;
            _screenHeight = screenHeight;
        }

        /// <summary>
        /// Returns the top-left and bottom-right corners in page units. Offsets are scaled from
        /// screen to page size and divided by the zoom, and the visible span is the fitted page
        /// side divided by the zoom, stretched by the screen aspect on the other axis.
        /// </summary>
        public (PointF Origin, PointF Max) GetPoints(float pageWidth, float pageHeight)
        {
            if (_isTopAligned)
            {
                // Height-fitted case. Example: screen 1000x2000, page 800x1600, zoom 2, scroll
                // (100, 200): aspect 0.5, factor 0.8, origin (40, 80), max (440, 880). This is
                // float division, so a zero screen size or zoom gives infinity or NaN rather than
                // an exception.
                float screenAspectRatio = _screenWidth / _screenHeight;

                float newRelativeHeight = pageHeight / _screenHeight;

                float scrolled_x = _scrolledX * newRelativeHeight / ZoomScale;
                float scrolled_y = _scrolledY * newRelativeHeight / ZoomScale;

                return (new PointF(scrolled_x, scrolled_y),
                    new PointF(scrolled_x + pageHeight / ZoomScale * screenAspectRatio,
                        scrolled_y + pageHeight / ZoomScale));
            }
            else
            {
                // Width-fitted case, so the aspect is height over width. Example: screen 1000x500,
                // page width 800, zoom 2, scroll (100, 50): aspect 0.5, factor 0.8, origin (40,
                // 20), max (440, 220).
                float screenAspectRatio = _screenHeight / _screenWidth;

                float newRelativeHeight = pageWidth / _screenWidth;

                float scrolled_x = _scrolledX * newRelativeHeight / ZoomScale;
                float scrolled_y = _scrolledY * newRelativeHeight / ZoomScale;

                return (new PointF(scrolled_x, scrolled_y), new PointF(scrolled_x + pageWidth / ZoomScale,
                    scrolled_y + pageWidth / ZoomScale * screenAspectRatio));
            }
        }

        public float ZoomScale { get; }
    }
}
