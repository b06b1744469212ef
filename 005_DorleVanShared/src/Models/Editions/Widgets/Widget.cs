/*
 * Widget is a Realm-stored, JSON-mapped item of an edition, placed by X, Y, Width and Height,
 * whose Type string decides how Content is read and how the widget is downloaded. The download
 * members derive a URL, file name, folder, suffix and priority from Type, Id and EditionId, so
 * changing Type changes every derived path. Equals and GetHashCode work over the same scalar
 * fields plus DataHolder and leave Controls out. CreateCopy builds a detached Widget that carries
 * those fields along with copied controls and data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using DorleVan.Shared.Models.Download;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models.Editions.Widgets
{
  [Preserve(AllMembers = true)]
  public class Widget : RealmObject, IRepositoryItem<long>, IDownloadableFile, ICanBeCopied<Widget>
  {
    /// <summary>
    /// Type is checked against these values with ordinal string equality, so a server value in
    /// another letter case matches none of them and falls to the default branches below.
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
    /// Strings start empty from their initializers, while EditionToken starts null and the numeric
    /// fields start at zero.
    /// </summary>
    [Preserve]
    public Widget()
    {
    }

    [JsonProperty("id")]
    [PrimaryKey]
    [DoNotNotify]
    public long Id { get; set; }

    [JsonProperty("x")]
    [DoNotNotify]
    public int X { get; set; }

    [JsonProperty("y")]
    [DoNotNotify]
    public int Y { get; set; }

    [JsonProperty("width")]
    [DoNotNotify]
    public int Width { get; set; }

    [JsonProperty("height")]
    [DoNotNotify]
    public int Height { get; set; }

    [JsonProperty("description")]
    [DoNotNotify]
    public string Description { get; set; } = "";

    [JsonProperty("content")]
    [DoNotNotify]
    public string Content { get; set; } = "";

    [JsonProperty("type")]
    [DoNotNotify]
    public string Type { get; set; } = "";

    /// <summary>
    /// Controls has no setter and is assigned only in the constructor below; Equals and GetHashCode
    /// ignore it, so two widgets whose controls differ can still compare equal.
    /// </summary>
    [JsonProperty("controls")]
    public IList<WidgetControl> Controls { get; }

    [JsonProperty("data")]
    [DoNotNotify]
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
    /// Sets only the identity, type and content fields; position, size, page data, Description and
    /// DataHolder keep their defaults until set afterwards, as CreateCopy does.
    /// </summary>
    public Widget(long id, long editionId, string editionToken, string type, string content,
      IList<WidgetControl> controls)
    {
      Id = id;
      EditionId = editionId;
      EditionToken = editionToken;
      Type = type;
      Content = content;
      this.Controls = controls;
    }

    public Widget CreateCopy()
    {
      // A null Controls or DataHolder stays null in the copy; otherwise they pass through
      // ToCopiedList and DataHolder.CreateCopy.
      return new Widget(Id, EditionId, EditionToken, Type, Content, Controls?.ToCopiedList())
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
      return $"[Widget: Id={Id}, EditionId={EditionId}, PageId={PageId}, Content={Content}, Type={Type}";
    }

    /// <summary>
    /// Hashes exactly the fields Equals compares, so widgets that Equals treats as equal get the
    /// same hash as long as their DataHolders hash consistently.
    /// </summary>
    public override int GetHashCode()
    {
      var hash = 17;
      hash = (hash * 23) + Id.GetHashCode();
      hash = (hash * 23) + EditionId.GetHashCode();
      hash = (hash * 23) + (EditionToken?.GetHashCode() ?? 0);
      hash = (hash * 23) + IsEditionPreview.GetHashCode();
      hash = (hash * 23) + PagePosition.GetHashCode();
      hash = (hash * 23) + PageId.GetHashCode();
      hash = (hash * 23) + X.GetHashCode();
      hash = (hash * 23) + Y.GetHashCode();
      hash = (hash * 23) + Width.GetHashCode();
      hash = (hash * 23) + Height.GetHashCode();
      hash = (hash * 23) + Description.GetHashCode();
      hash = (hash * 23) + Content.GetHashCode();
      hash = (hash * 23) + Type.GetHashCode();
      // A null DataHolder adds nothing to the hash, unlike the other fields, which each multiply
      // by 23. The hash can overflow and wrap, and that is fine for hashing as long as no checked
      // context is used. Description, Content and Type must not be null here or this
      // throws.
      hash = DataHolder == null ? hash : (hash * 23) + DataHolder.GetHashCode();
      return hash;
    }

    public override bool Equals(object obj)
    {
      // Strings compare by value with ==, object.Equals lets both DataHolders be null, and a null
      // or non-Widget obj fails the pattern match and yields false.
      return obj is Widget other &&
             Id == other.Id &&
             EditionId == other.EditionId &&
             EditionToken == other.EditionToken &&
             IsEditionPreview == other.IsEditionPreview &&
             PagePosition == other.PagePosition &&
             PageId == other.PageId &&
             X == other.X &&
             Y == other.Y &&
             Width == other.Width &&
             Height == other.Height &&
             Description == other.Description &&
             Content == other.Content &&
             Type == other.Type &&
             object.Equals(DataHolder, other.DataHolder);
    }

    #region Helper

    /// <summary>
    /// The returned object is unmanaged until it is added to a Realm.
    /// </summary>
    public static Widget FromJson(string json)
    {
      return JsonConvert.DeserializeObject<Widget>(json);
    }

    /// <summary>
    /// Json.NET also writes the public read-only download members such as DownloadUrl and FilePath.
    /// </summary>
    public string ToJsonString()
    {
      return JsonConvert.SerializeObject(this);
    }

    #endregion Helper

    #region DOWNLOAD

    /// <summary>
    /// For downloadable types, Content doubles as the remote address.
    /// </summary>
    public string DownloadUrl
    {
      get { return Content; }
    }

    /// <summary>
    /// Id plus the type's suffix: Id 42 of type video gives "42.mp4", and a page widget gives
    /// "42/".
    /// </summary>
    public string DownloadFileName
    {
      get { return Id + DownloadFileSuffix; }
    }

    public string FileFolderPath
    {
      get { return FilePaths.GetWidgetsFolderPath(EditionId); }
    }

    public Type FileType
    {
      get { return GetType();}
    }

    [DoNotNotify]
    public bool IsEditionPreview { get; set; }

    /// <summary>
    /// Only the image type is encrypted; image_clipping shares the .jpg suffix but gets false here.
    /// </summary>
    public bool ShouldEncryptFile
    {
      get { return Type == TypeImage; }
    }

    public bool ShouldUnzipAutomatically
    {
      get { return true; }
    }

    /// <summary>
    /// Page and the two URL-link types get priority 1, and every other type gets 0.
    /// </summary>
    public int Priority
    {
      get { return Type == TypePage || Type == TypeUrlIntern || Type == TypeUrlExtern ? 1 : 0; }
    }

    public bool IsDownloadable
    {
      get
      {
        // && binds before ||, so classic and gallery widgets count as downloadable whatever
        // Content holds, while image, image_clipping, audio and video also need Content to be a
        // well-formed absolute URI. Type.Equals throws if Type is null.
        return Uri.IsWellFormedUriString(Content, UriKind.Absolute) && (Type.Equals(TypeImage) ||
               Type.Equals(TypeImageClipping) || Type.Equals(TypeAudio) || Type.Equals(TypeVideo)) ||
               Type.Equals(TypeClassic) || Type.Equals(TypeGallery);
      }
    }

    public bool IsUrlWidget
    {
      // Pattern matching against the constants, so a null Type yields false instead of throwing.
      get { return Type is TypeUrl or TypeUrlExtern or TypeUrlIntern or TypeMaps or TypeYoutube; }
    }

    public string FilePath
    {
      get
      {
        // Classic and gallery downloads carry a .zip suffix, and their index.html sits in a
        // subfolder named by Id; every other type joins folder and file name by plain
        // concatenation, e.g. FileFolderPath + "42.jpg".
        return Type switch
        {
          TypeClassic => Path.Combine(this.FileFolderPath, Id.ToString(), "index.html"),
          TypeGallery => Path.Combine(this.FileFolderPath, Id.ToString(), "index.html"),
          _ => FileFolderPath + DownloadFileName
        };
      }
    }

    public string DownloadFileSuffix
    {
      get
      {
        return Type switch
        {
          TypeImage => ".jpg",
          TypeImageClipping => ".jpg",
          TypeAudio => ".mp3",
          TypeVideo => ".mp4",
          TypeClassic => ".zip",
          TypeGallery => ".zip",
          _ => "/"
        };
      }
    }

    /// <summary>
    /// Kept out of JSON because Json.NET would read this getter during ToJsonString, and it throws
    /// for most types.
    /// </summary>
    [JsonIgnore]
    public string ImageUri
    {
      get
      {
        // Local images resolve to the downloaded FilePath, remote images to Content itself, and
        // any other type throws.
        return Type switch
        {
          TypeImage => FilePath,
          TypeRemoteImage => Content,
          _ => throw new InvalidOperationException("ImageUri is not available for the widget type: " + Type)
        };
      }
    }

    #endregion

  }
}
