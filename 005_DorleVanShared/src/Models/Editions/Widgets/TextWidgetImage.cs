/*
 * Describes an image used by a text widget, stored in Realm with Id as primary key and fetched as
 * a downloadable file. DownloadUrl comes from the JSON key "location", and Token names the saved
 * file inside a per-edition folder whose paths FilePaths builds from EditionId. Copies, equality
 * and hashing all use the same four stored values.
 */
using System;
using Newtonsoft.Json;
using DorleVan.Shared.Models.Download;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models.Editions.Widgets;

[Preserve(AllMembers = true)]
public sealed class TextWidgetImage : RealmObject, IRepositoryItem<long>, IDownloadableFile, ICanBeCopied<TextWidgetImage>
{
    [Preserve]
    public TextWidgetImage() { }

    public TextWidgetImage(long id, string token, long editionId, string downloadUrl)
    {
        Id = id;
        Token = token;
        EditionId = editionId;
        DownloadUrl = downloadUrl;
    }

    public TextWidgetImage CreateCopy() 
        => new(Id, Token, EditionId, DownloadUrl);

    public override string ToString() => 
        $"[{nameof(TextWidgetImage)}: {nameof(Id)}={Id}, {nameof(Token)}={Token}, {nameof(EditionId)}={EditionId}, {nameof(DownloadUrl)}={DownloadUrl}]";

    /// <summary>
    /// Value-tuple comparison treats two null Tokens or URLs as equal rather than throwing.
    /// </summary>
    public override bool Equals(object obj) =>
        obj is TextWidgetImage other && (Id, Token, EditionId, DownloadUrl).Equals((other.Id, other.Token, other.EditionId, other.DownloadUrl));

    public override int GetHashCode() =>
        (Id, Token, EditionId, DownloadUrl).GetHashCode();

    [PrimaryKey]
    [JsonProperty("id")]
    [DoNotNotify]
    public long Id { get; set; }

    [JsonProperty("token")]
    [DoNotNotify]
    public string Token { get; set; }

    /// <summary>
    /// Has no explicit JSON key, unlike the other stored values, so it is normally set by the
    /// constructor or by assignment.
    /// </summary>
    [DoNotNotify]
    public long EditionId { get; set; }
    
    [JsonProperty("location")]
    [DoNotNotify]
    public string DownloadUrl { get; set; }

    /// <summary>
    /// The file name is the token, so two images with the same token in one edition resolve to the
    /// same path.
    /// </summary>
    public string DownloadFileName => Token;

    public string FileFolderPath => FilePaths.GetTextWidgetImagesFolderPath(EditionId);
    
    public string FilePath => FilePaths.GetPathToTextWidgetImage(EditionId, Token);
    public Type FileType => GetType();
    /// <summary>
    /// The downloaded image is written as is, neither encrypted nor unzipped afterwards.
    /// </summary>
    public bool ShouldEncryptFile => false;
    public bool ShouldUnzipAutomatically => false;
}
