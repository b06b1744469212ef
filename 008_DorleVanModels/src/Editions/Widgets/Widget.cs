/*
 * A persisted and JSON-mapped page element whose Type string decides its file handling: the
 * download suffix, the local path, whether the file is encrypted or unzipped, and its download
 * priority. The mapped members arrive through FromJson. EditionId, EditionToken, PageId,
 * PagePosition and IsEditionPreview have no JSON mapping, so they must be set after deserializing.
 * FilePath is built from FileFolderPath and DownloadFileName, and DownloadFileName is built from
 * Id and DownloadFileSuffix. CreateCopy builds a new instance, and Equals and GetHashCode use the
 * same field set, which leaves out Controls.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using DorleVan.Models.Download;
using DorleVan.Models.Files;
using PropertyChanged;
using Realms;
using Realms.Weaving;

namespace DorleVan.Models.Editions.Widgets
{
	/// <summary>
	/// Opt-in mode means only members marked with JsonProperty are read or written, so every
	/// computed property and every unmapped id is absent from JSON.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class Widget : RealmObject, IRepositoryItem<long>, IDownloadableFile, ICanBeCopied<Widget>
    {
		/// <summary>
		/// The Type values are compared by plain string equality below, and a value not handled by
		/// a switch falls to its default branch.
		/// </summary>
		public const string TypeImage = "image";
        public const string TypeImageClipping = "image_clipping";
		public const string TypeVideo = "video";
		public const string TypeAudio = "audio";
		public const string TypeEmail = "email";
		public const string TypeMaps = "maps";
		public const string TypeGallery = "gallery";
		public const string TypeYoutube = "youtube";
		public const string TypeContent = "content";
		public const string TypeText = "text";
		public const string TypeClassic = "classic";
		public const string TypePage = "page";
		public const string TypeUrlIntern = "url_intern";
		public const string TypeUrlExtern = "url_extern";
		public const string TypeDeeplink = "deeplink";
		public const string TypeRemoteImage = "remote_image";
		public const string TypeRemoteVideoIntern = "remote_video_intern";
		public const string TypeRemoteVideoExtern = "remote_video_extern";
		public const string TypeUrl = "url";
		public const string TypePlay = "play";
		public const string TypePause = "pause";

        /// <summary>
        /// The result carries only the JSON-mapped members; the edition and page fields stay at
        /// their defaults until the caller assigns them.
        /// </summary>
        public static Widget FromJson(string json)
        {
			return JsonConvert.DeserializeObject<Widget>(json);
        }

		[PrimaryKey, JsonProperty("id"), DoNotNotify]
        public long Id { get; set; }

		[JsonProperty("x"), DoNotNotify]
		public int X { get; set; }

		[JsonProperty("y"), DoNotNotify]
		public int Y { get; set; }

		[JsonProperty("width"), DoNotNotify]
		public int Width { get; set; }

		[JsonProperty("height"), DoNotNotify]
		public int Height { get; set; }

		/// <summary>
		/// Description, Content and Type start as empty strings, so an instance from the
		/// parameterless constructor has non-null values for the string compares and hashing below.
		/// </summary>
		[JsonProperty("description"), DoNotNotify]
		public string Description { get; set; } = "";

		[JsonProperty("content"), DoNotNotify]
		public string Content { get; set; } = "";

		[JsonProperty("type"), DoNotNotify]
		public string Type { get; set; } = "";

		/// <summary>
		/// This list has a getter only, so the full constructor is the only code here that assigns
		/// it.
		/// </summary>
		[JsonProperty("controls")]
		public IList<WidgetControl> Controls { get; }

		[JsonProperty("data"), DoNotNotify]
		public WidgetDataHolder DataHolder { get; set; }

		[DoNotNotify]
		public long EditionId { get; set; }

		[DoNotNotify]
		public string EditionToken { get; set; }

        [DoNotNotify]
		public long PageId { get; set; }

        [DoNotNotify]
		public int PagePosition { get; set; }

		/// <summary>
		/// For media types, Content holds the remote address, and it is handed over as is.
		/// </summary>
		public string DownloadUrl
        {
            get { return Content; }
        }

        public string DownloadFileName
        {
            // For example, Id 42 with Type "video" gives "42.mp4", and Type "text" gives "42/".
            get { return Id + DownloadFileSuffix; }
        }

        public string FileFolderPath
        {
            get { return FilePaths.GetWidgetsFolderPath(EditionId); }
        }

        public Type FileType
        {
            get { return GetType(); }
        }

        [DoNotNotify]
        public bool IsEditionPreview { get; set; }

        public bool ShouldEncryptFile
        {
            // Only the "image" type is encrypted; "image_clipping" files are stored as they are.
            get { return Type == TypeImage; }
        }

        public bool ShouldUnzipAutomatically
        {
            get
            {
                // These two types download as .zip archives, and FilePath points into the unpacked
                // folder.
                return Type == TypeClassic || Type == TypeGallery;
            }
        }

        public int Priority
        {
            get
            {
                // The page and the two URL-link types get 1, and every other type gets 0.
                switch (Type)
                {
                    case TypePage:
                    case TypeUrlIntern:
                    case TypeUrlExtern:
                        return 1;
                }
                return 0;
            }
        }

        public bool IsDownloadable
        {
            get
            {
                // The four media types count only when Content is an absolute, well-formed URI, so
                // an image with Content "pics/a.jpg" is not downloadable. Classic and gallery
                // count whatever Content holds.
                return (Uri.IsWellFormedUriString(Content, UriKind.Absolute) &&
                        (Type.Equals(TypeImage) || Type.Equals(TypeImageClipping) || Type.Equals(TypeAudio) || Type.Equals(TypeVideo))) ||
                    Type.Equals(TypeClassic) ||
                    Type.Equals(TypeGallery);
            }
        }

        public bool IsUrlWidget
        {
            get
            {
                switch (Type)
                {
                    case TypeUrl:
                    case TypeUrlExtern:
                    case TypeUrlIntern:
                    case TypeMaps:
                    case TypeYoutube:
                        return true;
                }
                return false;
            }
        }

        public string FilePath
        {
            get
            {
                // Paths are plain concatenation, so any separator must come from FileFolderPath.
                // For Id 7, a classic widget gives folder + "7/index.html", the entry page of the
                // unzipped archive.
                switch (Type)
                {
                    case TypeClassic:
                        return FileFolderPath + Id + "/index.html";
                    case TypeGallery:
                        return FileFolderPath + Id + "/index.html";
                    default:
                        return FileFolderPath + DownloadFileName;
                }
            }
        }

        public string DownloadFileSuffix
        {
            get
            {
                switch (Type)
                {
                    case TypeImage:
                        return ".jpg";
                    case TypeImageClipping:
                        return ".jpg";
                    case TypeAudio:
                        return ".mp3";
                    case TypeVideo:
                        return ".mp4";
                    case TypeClassic:
                        return ".zip";
                    case TypeGallery:
                        return ".zip";
                    default:
                        // The fallback makes DownloadFileName read as a folder name, such as
                        // "42/".
                        return "/";
                }
            }
        }

		/// <summary>
		/// An image returns its local FilePath and a remote image returns Content; any other type
		/// throws, so callers must check Type first.
		/// </summary>
		[JsonIgnore]
        public string ImageUri
        {
            get
            {
                switch (Type)
                {
                    case TypeImage:
                        return FilePath;
                    case TypeRemoteImage:
                        return Content;
                    default:
                        throw new InvalidOperationException("ImageUri is not available for the widget type: " + Type);
                }
            }
        }

        /// <summary>
        /// Only identity, type, content and controls are set here; geometry, Description and
        /// DataHolder keep their defaults.
        /// </summary>
        public Widget(long id, long editionId, string editionToken, string type, string content, IList<WidgetControl> controls)
        {
            Id = id;
            EditionId = editionId;
            EditionToken = editionToken;
            Type = type;
            Content = content;
            this.Controls = controls;
        }

        /// <summary>
        /// Realm and Json.NET build instances through this constructor, and Preserve keeps it from
        /// being stripped.
        /// </summary>
        [Preserve]
        public Widget() : base()
        {
        }

		public Widget CreateCopy()
		{
			// Controls and DataHolder go through their own copy methods, and null stays null;
			// every other field is assigned in the initializer.
			return new Widget(
				Id,
				EditionId,
				EditionToken,
				Type,
				Content,
				Controls?.ToCopiedList()
			)
			{
				IsEditionPreview = IsEditionPreview,
				PagePosition = PagePosition,
				PageId = PageId,
				X = X,
                Y = Y,
                Width = Width,
                Height = Height,
                Description = Description,
				DataHolder = DataHolder?.CreateCopy()
            };
		}

        public override string ToString()
        {
            return string.Format("[Widget: Id={0}, EditionId={1}, PageId={2}, Content={3}, Type={4}",
                                               Id, EditionId, PageId, Content, Type);
        }

        public override int GetHashCode()
        {
            // Each step multiplies the running hash by 23 and adds one field's hash. Controls are
            // left out to match Equals, and a null DataHolder adds no term.
            int hash = 17;
            hash = hash * 23 + Id.GetHashCode();
            hash = hash * 23 + EditionId.GetHashCode();
            hash = hash * 23 + (EditionToken == null ? 0 : EditionToken.GetHashCode());
            hash = hash * 23 + IsEditionPreview.GetHashCode();
            hash = hash * 23 + PagePosition.GetHashCode();
            hash = hash * 23 + PageId.GetHashCode();
            hash = hash * 23 + X.GetHashCode();
            hash = hash * 23 + Y.GetHashCode();
            hash = hash * 23 + Width.GetHashCode();
            hash = hash * 23 + Height.GetHashCode();
            hash = hash * 23 + Description.GetHashCode();
            hash = hash * 23 + Content.GetHashCode();
            hash = hash * 23 + Type.GetHashCode();
            hash = (DataHolder == null) ? hash : hash * 23 + DataHolder.GetHashCode();
            return hash;
        }

        public override bool Equals(object obj)
        {
            Widget widget = obj as Widget;
            if (widget != null)
            {
                // Controls are not compared, so two widgets that differ only in their controls are
                // equal.
                return (Id == widget.Id &&
                        EditionId == widget.EditionId &&
                        EditionToken == widget.EditionToken &&
                        IsEditionPreview == widget.IsEditionPreview &&
                        PagePosition == widget.PagePosition &&
                        PageId == widget.PageId &&
                        X == widget.X &&
                        Y == widget.Y &&
                        Width == widget.Width &&
                        Height == widget.Height &&
                        Description == widget.Description &&
                        Content == widget.Content &&
                        Type == widget.Type &&
                        Object.Equals(DataHolder, widget.DataHolder));
            }
            return false;
        }

        public string ToJsonString()
        {
            // Only JSON-mapped members are written, so EditionId, PageId and the other unmapped
            // fields are lost in a round trip through FromJson.
            return JsonConvert.SerializeObject(this);
        }
    }
}
