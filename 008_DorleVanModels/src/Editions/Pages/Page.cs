/*
 * Realm-persisted page of an edition, also deserialized from JSON and used directly as a download
 * description. Each woven property reads and writes the realm while the object is managed, and a
 * private backing field otherwise. The nested RealmHelper moves those backing values, and the two
 * lists, into the realm when the page is added. Equality, hashing and soft copies cover the scalar
 * fields only. The download members choose PDF or JPG from IsPdfSupported and place the file under
 * the edition's pages folder.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using DorleVan.Models.Download;
using DorleVan.Models.Editions.Widgets;
using DorleVan.Utility;
using DorleVan.Utility.ExtensionMethods;
using PropertyChanged;
using Realms;
using static DorleVan.Models.Editions.FilePaths;

namespace DorleVan.Models.Editions.Pages
{
    #pragma warning disable RCS1102 // Make class static.
    // The Woven attribute points Realm at the nested RealmHelper for creating instances and
    // copying unmanaged data in.
    [Preserve (AllMembers = true)]
    [Woven (typeof (RealmHelper))]
    #pragma warning restore RCS1102 // Make class static.
    public class Page : RealmObject, IRepositoryItem<long>, IPage, IDownloadableFile, ICanBeSoftCopied<Page>
    {
        /// <summary>
        /// These fields hold the values only while the page is unmanaged. Once the page is in a
        /// realm, the properties go through GetValue and SetValue instead.
        /// </summary>
        private long _id;
        private int _position;
        /// <summary>
        /// The URLs start as empty strings, not null. This matters for the skipDefaults checks in
        /// CopyToRealm.
        /// </summary>
        private string _JPGUrl = "";
        private string _PDFUrl = "";
        private int _width;
        private int _height;
        private long _editionId;
        private string _editionToken;
        private int _index;
        private bool _isPdfSupported;

        [Preserve]
        public Page ()
        {
        }

        /// <summary>
        /// Both lists go straight into their backing fields, not through a setter. CopyToRealm
        /// later hands them over to the realm's managed lists.
        /// </summary>
        public Page (
            long pageId,
            int index,
            int position,
            int width,
            int height,
            bool isPdfSupported,
            string pdfUrl,
            IList<Widget> widgets = null,
            IList<TextWidgetImage> textWidgetImages = null
        )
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
        /// The primary key is written with SetValueUnique when managed. The other properties use
        /// plain SetValue.
        /// </summary>
        [PrimaryKey, JsonProperty ("id"), DoNotNotify, Preserve, WovenProperty]
        public long Id {
            get {
                // This pattern repeats for every scalar property: read the realm when managed,
                // otherwise the field. Setting an unmanaged value also raises PropertyChanged.
                return IsManaged ? (long)GetValue(nameof(Id)) : _id;
            }
            set {
                if (IsManaged)
                {
                    SetValueUnique(nameof(Id), value);
                }
                else
                {
                    _id = value;
                    RaisePropertyChanged("Id");
                }
            }
        }
        [JsonProperty ("position"), DoNotNotify, Preserve, WovenProperty]
        public int Position {
            get {
                return IsManaged ? (int)GetValue(nameof(Position)) : _position;
            }
            set {
                if (IsManaged)
                {
                    SetValue(nameof(Position), value);
                }
                else
                {
                    _position = value;
                    RaisePropertyChanged("Position");
                }
            }
        }
        [JsonProperty ("image"), DoNotNotify, Preserve, WovenProperty]
        public string JPGUrl {
            get {
                return IsManaged ? (string)GetValue(nameof(JPGUrl)) : _JPGUrl;
            }
            set {
                if (IsManaged)
                {
                    SetValue(nameof(JPGUrl), value);
                }
                else
                {
                    _JPGUrl = value;
                    RaisePropertyChanged("JPGUrl");
                }
            }
        }
        [JsonProperty ("pdf"), DoNotNotify, Preserve, WovenProperty]
        public string PDFUrl {
            get {
                return IsManaged ? (string)GetValue(nameof(PDFUrl)) : _PDFUrl;
            }
            set {
                if (IsManaged)
                {
                    SetValue(nameof(PDFUrl), value);
                }
                else
                {
                    _PDFUrl = value;
                    RaisePropertyChanged("PDFUrl");
                }
            }
        }
        [JsonProperty ("width"), DoNotNotify, Preserve, WovenProperty]
        public int Width {
            get {
                return IsManaged ? (int)GetValue(nameof(Width)) : _width;
            }
            set {
                if (IsManaged)
                {
                    SetValue(nameof(Width), value);
                }
                else
                {
                    _width = value;
                    RaisePropertyChanged("Width");
                }
            }
        }
        [JsonProperty ("height"), DoNotNotify, Preserve, WovenProperty]
        public int Height {
            get {
                return IsManaged ? (int)GetValue(nameof(Height)) : _height;
            }
            set {
                if (IsManaged)
                {
                    SetValue(nameof(Height), value);
                }
                else
                {
                    _height = value;
                    RaisePropertyChanged("Height");
                }
            }
        }
        /// <summary>
        /// Holds the caller's list before the page is managed. Once CopyToRealm clears it, it holds
        /// the managed list from GetListValue.
        /// </summary>
        private IList<Widget> _widgets;

        [JsonProperty ("widgets"), Preserve, WovenProperty]
        public IList<Widget> Widgets {
            get {
                // Lazily filled. While the field is null, the getter fetches the realm-backed list
                // and caches it.
                if (_widgets == null)
                {
                    _widgets = GetListValue<Widget>(nameof(Widgets));
                }
                return _widgets;
            }
        }

        private IList<TextWidgetImage> _textWidgetImages;

        /// <summary>
        /// This uses the same lazy caching as Widgets, under the JSON key "text_images".
        /// </summary>
        [JsonProperty("text_images"), Preserve, WovenProperty]
        public IList<TextWidgetImage> TextWidgetImages {
            get {
                if (_textWidgetImages == null)
                {
                    _textWidgetImages = GetListValue<TextWidgetImage>(nameof(TextWidgetImages));
                }
                return _textWidgetImages;
            }
        }

        [DoNotNotify, Preserve, WovenProperty]
        public long EditionId {
            get {
                return IsManaged ? (long)GetValue(nameof(EditionId)) : _editionId;
            }
            set {
                if (IsManaged)
                {
                    SetValue(nameof(EditionId), value);
                }
                else
                {
                    _editionId = value;
                    RaisePropertyChanged("EditionId");
                }
            }
        }

        [DoNotNotify, Preserve, WovenProperty]
        public string EditionToken {
            get {
                return IsManaged ? (string)GetValue(nameof(EditionToken)) : _editionToken;
            }
            set {
                if (IsManaged)
                {
                    SetValue(nameof(EditionToken), value);
                }
                else
                {
                    _editionToken = value;
                    RaisePropertyChanged("EditionToken");
                }
            }
        }

        [DoNotNotify, Preserve, WovenProperty]
        public int Index {
            get {
                return IsManaged ? (int)GetValue(nameof(Index)) : _index;
            }
            set {
                if (IsManaged)
                {
                    SetValue(nameof(Index), value);
                }
                else
                {
                    _index = value;
                    RaisePropertyChanged("Index");
                }
            }
        }

        [DoNotNotify, Preserve, WovenProperty]
        public bool IsPdfSupported {
            get {
                return IsManaged ? (bool)GetValue(nameof(IsPdfSupported)) : _isPdfSupported;
            }
            set {
                if (IsManaged)
                {
                    SetValue(nameof(IsPdfSupported), value);
                }
                else
                {
                    _isPdfSupported = value;
                    RaisePropertyChanged("IsPdfSupported");
                }
            }
        }

        /// <summary>
        /// PDF pages point at the PDF file path and the rest at the JPG path. The thumbnail path is
        /// independent of the format.
        /// </summary>
        public string PagePath => IsPdfSupported ? GetPathToPagePdfFile(this) : GetPathToPageJpgFile(this);
        public string PageThumbnailPath => GetPathToPageThumbnail((IPage)this);

        public override string ToString () => $"[Page: Id={Id}, EditionId={EditionId}, Index={Index}]";

        /// <summary>
        /// The copy is unmanaged and carries the scalar fields only. Widgets and text images are
        /// left null in the copy.
        /// </summary>
        public Page CreateSoftCopy ()
        {
            var copy = new Page (Id, Index, Position, Width, Height, IsPdfSupported, PDFUrl)
            {
                JPGUrl = JPGUrl,
                EditionId = EditionId,
                EditionToken = EditionToken,
                IsPdfSupported = IsPdfSupported
            };

            return copy;
        }

        /// <summary>
        /// The hash uses the same fields as Equals. The last three are grouped in a nested tuple.
        /// Widget lists take no part in either.
        /// </summary>
        public override int GetHashCode ()
            => (Id, EditionId, EditionToken, Index, Position, Width, Height, (IsPdfSupported, PDFUrl, JPGUrl)).GetHashCode ();

        /// <summary>
        /// Returns false for null or a non-Page. Otherwise it compares Id, EditionId, EditionToken,
        /// Index, Position, Width, Height, IsPdfSupported, PDFUrl and JPGUrl pairwise.
        /// </summary>
        public override bool Equals (object obj)
        {
            var other = obj as Page;
            return other != null
                && (Id, EditionId, EditionToken, Index, Position, Width, Height, (IsPdfSupported, PDFUrl, JPGUrl))
                        .Equals ((other.Id, other.EditionId, other.EditionToken, other.Index, other.Position, other.Width, other.Height, (other.IsPdfSupported, other.PDFUrl, other.JPGUrl)));
        }

        /// <summary>
        /// The download source follows the format: PDFUrl when PDF is supported, otherwise JPGUrl.
        /// The file name is "&lt;Id&gt;.pdf" or "&lt;Id&gt;.jpg", e.g. "42.pdf".
        /// </summary>
        public virtual string DownloadUrl => IsPdfSupported ? PDFUrl : JPGUrl;
        public virtual string DownloadFileName => Id + (IsPdfSupported ? ".pdf" : ".jpg");
        public virtual string FileFolderPath => GetPagesFolderPath (EditionId);
        /// <summary>
        /// The folder path and the file name are joined with no separator added, so the folder
        /// string is used exactly as GetPagesFolderPath returns it.
        /// </summary>
        public string FilePath => FileFolderPath + DownloadFileName ;
        public Type FileType => GetType ();
        /// <summary>
        /// Page files are always flagged for encryption and never for automatic unzipping.
        /// </summary>
        public bool ShouldEncryptFile => true;
        public bool ShouldUnzipAutomatically => false;

        /// <summary>
        /// Weaving helper that Realm uses to create Page instances, copy unmanaged data in, and
        /// read the primary key.
        /// </summary>
        private class RealmHelper : Realms.Weaving.IRealmObjectHelper
        {
            [Preserve]
            public RealmHelper ()
            {
            }

            public IRealmObjectBase CreateInstance () => new Page ();

            public ManagedAccessor CreateAccessor () => null;

            /// <summary>
            /// Each setter here takes its managed branch when the page is already attached, copying
            /// the backing value into the realm. Id is not copied here; it is supplied through
            /// TryGetPrimaryKeyValue.
            /// </summary>
            [Preserve]
            public void CopyToRealm (IRealmObjectBase instance, bool update, bool skipDefaults)
            {
                var page = (Page)instance;

                // With skipDefaults, a value still at its type default is not written. For
                // example, Position 0 is skipped but 3 is written, and IsPdfSupported is written
                // only when true.
                if (!skipDefaults || page._position != 0)
                {
                    page.Position = page._position;
                }
                // The URL fields start as "" rather than null. They are therefore still written
                // under skipDefaults unless they were explicitly set to null.
                if (!skipDefaults || page._JPGUrl != null)
                {
                    page.JPGUrl = page._JPGUrl;
                }
                if (!skipDefaults || page._PDFUrl != null)
                {
                    page.PDFUrl = page._PDFUrl;
                }
                if (!skipDefaults || page._width != 0)
                {
                    page.Width = page._width;
                }
                if (!skipDefaults || page._height != 0)
                {
                    page.Height = page._height;
                }
                if (!skipDefaults || page._editionId != 0L)
                {
                    page.EditionId = page._editionId;
                }
                if (!skipDefaults || page._editionToken != null)
                {
                    page.EditionToken = page._editionToken;
                }
                if (!skipDefaults || page._index != 0)
                {
                    page.Index = page._index;
                }
                if (!skipDefaults || page._isPdfSupported)
                {
                    page.IsPdfSupported = page._isPdfSupported;
                }

                // The unmanaged list is taken first and its field cleared. The Widgets getter then
                // fetches the managed list, and PopulateCollection copies the items into it.
                var widgets = page._widgets;
                page._widgets = null;
                Realms.CollectionExtensions.PopulateCollection (widgets, page.Widgets, update, skipDefaults);

                // Text widget images follow the same hand-off as the widget list.
                var textWidgetImages = page._textWidgetImages;
                page._textWidgetImages = null;
                Realms.CollectionExtensions.PopulateCollection (textWidgetImages, page.TextWidgetImages, update, skipDefaults);
            }

            /// <summary>
            /// Always reports the Id as the key, so Realm can match an existing page when adding
            /// with update.
            /// </summary>
            [Preserve]
            public bool TryGetPrimaryKeyValue (IRealmObjectBase instance, out object value)
            {
                var page = (Page)instance;
                value = page.Id;
                return true;
            }
        }
    }
}
