/*
 * A link record that Realm stores and Newtonsoft.Json fills from snake_case keys. Its public
 * properties are read-only and are set through the constructor or by those libraries. Two links
 * are equal when all six stored values match, and CreateCopy gives a new instance with the same
 * values.
 */
using System;
using Newtonsoft.Json;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models
{
    [Preserve(AllMembers = true)]
    [AddINotifyPropertyChangedInterface]
    public sealed class ExternalLink : RealmObject, ICanBeCopied<ExternalLink>
    {
        public const string CategoryGeneral = "general";
        public const string CategoryLegal = "legal";

        [JsonProperty("profile_id")]
        public long ProfileId { get; private set; }

        [JsonProperty("url")]
        public string Url { get; private set; }

        [JsonProperty("title")]
        public string Title { get; private set; }

        [JsonProperty("category")]
        public string Category { get; private set; }

        [JsonProperty("position")]
        public int Position { get; private set; }

        [JsonProperty("open_externally")]
        public bool ShouldOpenExternally { get; private set; }

        /// <summary>
        /// Realm requires a parameterless constructor, and Preserve keeps it from being trimmed
        /// away.
        /// </summary>
        [Preserve]
        public ExternalLink()
        {
        }

        public ExternalLink(long profileId = 0, string url = null, string title = null, string category = null,
            int position = 0, bool shouldOpenExternally = false)
        {
            ProfileId = profileId;
            Url = url;
            Title = title;
            Category = category;
            Position = position;
            ShouldOpenExternally = shouldOpenExternally;
        }

        public override bool Equals(object obj)
        {
            // Any object that is not an ExternalLink, null included, is unequal. Tuple equality
            // compares strings by value, so two links with null Urls still match on that field.
            if (obj is ExternalLink externalLink)
            {
                return (ProfileId, Url, Title, Category, Position, ShouldOpenExternally).Equals((
                        externalLink.ProfileId, externalLink.Url, externalLink.Title,
                        externalLink.Category, externalLink.Position,
                        externalLink.ShouldOpenExternally));
            }

            return false;
        }

        public override int GetHashCode()
        {
            // ProfileId is left out of the hash. Equal links still hash alike, and links that
            // differ only in ProfileId share a hash but stay unequal.
            return (Url, Title, Category, Position, ShouldOpenExternally).GetHashCode();
        }

        public override string ToString()
        {
            return $"[ExternalLink: Title={Title}, Category={Category}, Url={Url}]";
        }

        public ExternalLink CreateCopy()
        {
            // Builds the copy through the full constructor, so the result is a fresh object that
            // is not yet added to any Realm.
            return new ExternalLink(ProfileId, Url, Title, Category, Position, ShouldOpenExternally);
        }
    }
}
