/*
 * Holds topic layout settings as a Realm object read from JSON: two gradient flags plus a per_page
 * block kept in a private property. GetTopicsPerPage is the way to read that block, choosing one
 * of its four counts by orientation and device idiom.
 */
using Newtonsoft.Json;
using PropertyChanged;
using Realms;
using Xamarin.Essentials;

namespace DorleVan.Models.Categories.Topics
{
    [Preserve(AllMembers = true)]
    public sealed class TopicSettings : RealmObject, ICanBeCopied<TopicSettings>
    {
        public TopicSettings CreateCopy()
        {
            return new TopicSettings { TopicsPerPage_ = TopicsPerPage_.CreateCopy(), IsGradientEnabled = IsGradientEnabled, IsGradientTextEnabled = IsGradientTextEnabled };
        }

        public override int GetHashCode()
        {
            return (TopicsPerPage_, IsGradientEnabled, IsGradientTextEnabled).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // object.Equals treats two null per_page blocks as equal and otherwise defers to the
            // Equals of TopicsPerPage.
            return obj is TopicSettings comparee &&
                   object.Equals(TopicsPerPage_, comparee.TopicsPerPage_) &&
                   (IsGradientEnabled, IsGradientTextEnabled) == (comparee.IsGradientEnabled, comparee.IsGradientTextEnabled);
        }

        public override string ToString()
        {
            return $"[{nameof(TopicSettings)}: {nameof(TopicsPerPage_)}={TopicsPerPage_}, {nameof(IsGradientEnabled)}={IsGradientEnabled}, {nameof(IsGradientTextEnabled)}={IsGradientTextEnabled}]";
        }


        #region properties - JsonElements

        [JsonProperty(PropertyName = "gradient_enabled")]
        public bool IsGradientEnabled { get; private set; }

        [JsonProperty(PropertyName = "gradient_text_enabled")]
        public bool IsGradientTextEnabled { get; private set; }

        [JsonProperty(PropertyName = "per_page")]
        private TopicsPerPage TopicsPerPage_ { get; set; }

        /// <summary>
        /// Any idiom other than Phone, such as Tablet or Desktop, uses the tablet counts; for
        /// example Landscape on a Tablet returns TabletLandscape. Any orientation other than
        /// Portrait or Landscape, including Unknown, returns 3.
        /// </summary>
        public int GetTopicsPerPage(DisplayOrientation orientation, DeviceIdiom idiom)
        {
            return orientation switch
            {
                DisplayOrientation.Portrait => idiom == DeviceIdiom.Phone ? TopicsPerPage_.PhonePortrait : TopicsPerPage_.TabletPortrait,
                DisplayOrientation.Landscape => idiom == DeviceIdiom.Phone ? TopicsPerPage_.PhoneLandscape : TopicsPerPage_.TabletLandscape,
                _ => 3,
            };
        }

        #endregion properties - JsonElements
    }
}
