/*
 * Holds topic layout settings stored in Realm: two gradient flags and a nested per-page table, all
 * read from snake_case JSON keys. GetTopicsPerPage picks one count from that table by screen
 * orientation and device form factor.
 */
using System;
using Microsoft.Maui.Devices;
using Newtonsoft.Json;
using PropertyChanged;
using Realms;

namespace DorleVan.Shared.Models.Categories.Topics
{
    [Preserve(AllMembers = true)]
    public sealed class TopicSettings : RealmObject, ICanBeCopied<TopicSettings>
    {
        /// <summary>
        /// The nested table is copied with its own CreateCopy, so the copy shares no TopicsPerPage
        /// object with this one.
        /// </summary>
        public TopicSettings CreateCopy() => new TopicSettings
        {
            TopicsPerPage_ = TopicsPerPage_.CreateCopy(),
            IsGradientEnabled = IsGradientEnabled,
            IsGradientTextEnabled = IsGradientTextEnabled,
        };

        /// <summary>
        /// TopicsPerPage_ takes part through its own value Equals, so two settings with equal
        /// tables match.
        /// </summary>
        public override int GetHashCode() => (TopicsPerPage_, IsGradientEnabled, IsGradientTextEnabled).GetHashCode();

        public override bool Equals(object obj) =>
            obj is TopicSettings other
            && (TopicsPerPage_, IsGradientEnabled, IsGradientTextEnabled)
                .Equals((other.TopicsPerPage_, other.IsGradientEnabled, other.IsGradientTextEnabled));

        public override string ToString() =>
            $"[{nameof(TopicSettings)}: {nameof(TopicsPerPage_)}={TopicsPerPage_}, {nameof(IsGradientEnabled)}={IsGradientEnabled}, {nameof(IsGradientTextEnabled)}={IsGradientTextEnabled}]";

        [Preserve]
        [PropertyChanged.DoNotNotify]
        [JsonProperty("gradient_enabled")]
        public bool IsGradientEnabled { get; private set; }

        [Preserve]
        [PropertyChanged.DoNotNotify]
        [JsonProperty("gradient_text_enabled")]
        public bool IsGradientTextEnabled { get; private set; }

        /// <summary>
        /// This is private but still read from JSON through JsonProperty, and callers reach it only
        /// through GetTopicsPerPage.
        /// </summary>
        [Preserve]
        [PropertyChanged.DoNotNotify]
        [JsonProperty("per_page")]
        private TopicsPerPage TopicsPerPage_ { get; set; }

        /// <summary>
        /// Any idiom other than Phone takes the tablet value, so (Portrait, Desktop) returns
        /// TabletPortrait. An orientation that is neither portrait nor landscape returns 3.
        /// </summary>
        public int GetTopicsPerPage(DisplayOrientation orientation, DeviceIdiom idiom) => orientation switch
        {
            DisplayOrientation.Portrait => idiom == DeviceIdiom.Phone ? TopicsPerPage_.PhonePortrait : TopicsPerPage_.TabletPortrait,
            DisplayOrientation.Landscape => idiom == DeviceIdiom.Phone ? TopicsPerPage_.PhoneLandscape : TopicsPerPage_.TabletLandscape,
            _ => 3
        };
    }
}
