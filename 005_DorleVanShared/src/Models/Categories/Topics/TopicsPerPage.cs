/*
 * Stores four topic counts per page, one each for phone and tablet in portrait and landscape, as a
 * Realm object referenced by TopicSettings. The values are read from JSON keys such as
 * phone_portrait. TopicSettings.GetTopicsPerPage chooses among them, and equality, hashing and
 * copying all cover the same four values.
 */
using System;
using Newtonsoft.Json;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models.Categories.Topics
{
    [Preserve(AllMembers = true)]
    public sealed class TopicsPerPage : RealmObject, ICanBeCopied<TopicsPerPage>
    {
        /// <summary>
        /// Builds an unmanaged copy with the same four counts. The object initializer can set the
        /// private setters because it runs inside the class.
        /// </summary>
        public TopicsPerPage CreateCopy() => new TopicsPerPage
        {
            PhonePortrait = PhonePortrait,
            PhoneLandscape = PhoneLandscape,
            TabletPortrait = TabletPortrait,
            TabletLandscape = TabletLandscape,
        };

        public override int GetHashCode() => (
            PhonePortrait,
            PhoneLandscape,
            TabletPortrait,
            TabletLandscape).GetHashCode();

        public override bool Equals(object obj) =>
            obj is TopicsPerPage other
            && (PhonePortrait, PhoneLandscape, TabletPortrait, TabletLandscape)
                .Equals((other.PhonePortrait, other.PhoneLandscape, other.TabletPortrait,
                    other.TabletLandscape));

        public override string ToString() =>
            $"[{nameof(TopicsPerPage)}: {nameof(PhonePortrait)}={PhonePortrait}, {nameof(PhoneLandscape)}={PhoneLandscape}, {nameof(TabletPortrait)}={TabletPortrait}, {nameof(TabletLandscape)}={TabletLandscape}]";

        /// <summary>
        /// There is no range check here, so 0 or a negative count from JSON is kept as given.
        /// </summary>
        [Preserve]
        [PropertyChanged.DoNotNotify]
        [JsonProperty("phone_portrait")]
        public int PhonePortrait { get; private set; }

        [Preserve]
        [PropertyChanged.DoNotNotify]
        [JsonProperty("phone_landscape")]
        public int PhoneLandscape { get; private set; }

        [Preserve]
        [PropertyChanged.DoNotNotify]
        [JsonProperty("tablet_portrait")]
        public int TabletPortrait { get; private set; }

        [Preserve]
        [PropertyChanged.DoNotNotify]
        [JsonProperty("tablet_landscape")]
        public int TabletLandscape { get; private set; }
    }
}
