/*
 * Defines a news story record that Realm stores under its Id primary key and that is read from
 * JSON through the snake_case key on each property. Every property except Id has a private setter,
 * so values come in only through the parameterized constructor, JSON or Realm. CreateCopy passes
 * the current values back into that constructor to make a new instance. Equality and hashing both
 * cover all eight properties, so two instances holding identical values compare equal.
 */
using System;
using Realms;
using Newtonsoft.Json;
using PropertyChanged;
using DorleVan.Shared.Models;

namespace DorleVan.Models.Stories
{
    [Preserve(AllMembers = true)]
    public class Story : RealmObject, IRepositoryItem<string>, ICanBeCopied<Story>
    {
        [Preserve]
        public Story() { }

        /// <summary>
        /// Every parameter is optional, so callers can pass only the fields they know; an omitted
        /// PublishDate becomes default(DateTimeOffset).
        /// </summary>
        public Story(
            string id = null,
            string sectionId = null,
            string storyUrl = null,
            string imageUrl = null,
            string department = null,
            string headline = null,
            DateTimeOffset publishDate = default,
            string readCount = null
        )
        {
            Id = id;
            SectionId = sectionId;
            StoryUrl = storyUrl;
            ImageUrl = imageUrl;
            Department = department;
            Headline = headline;
            PublishDate = publishDate;
            ReadCount = readCount;
        }

        public Story CreateCopy()
        {
            return new Story(
                Id,
                SectionId,
                StoryUrl,
                ImageUrl,
                Department,
                Headline,
                PublishDate,
                ReadCount
            );
        }

		public override int GetHashCode()
		{
            // A null string is skipped rather than multiplied in, so with only Id set the result
            // is 17 * 23 + Id.GetHashCode(), followed by one more step for PublishDate. Each
            // property used here is also compared in Equals, so equal stories hash equally.
            var hash = 17;
            hash = Id == null ? hash : hash * 23 + Id.GetHashCode();
            hash = SectionId == null ? hash : hash * 23 + SectionId.GetHashCode();
            hash = StoryUrl == null ? hash : hash * 23 + StoryUrl.GetHashCode();
            hash = ImageUrl == null ? hash : hash * 23 + ImageUrl.GetHashCode();
            hash = Department == null ? hash : hash * 23 + Department.GetHashCode();
            hash = Headline == null ? hash : hash * 23 + Headline.GetHashCode();
            hash = hash * 23 + PublishDate.GetHashCode();
            hash = ReadCount == null ? hash : hash * 23 + ReadCount.GetHashCode();

            return hash;
		}

		public override bool Equals(object obj)
		{
	        // Strings are compared by value with ==, so two null fields count as a match.
	        return obj is Story s 
                && Id == s.Id
                && SectionId == s.SectionId
                && StoryUrl == s.StoryUrl
                && ImageUrl == s.ImageUrl
                && Department == s.Department
                && Headline == s.Headline
                && PublishDate.Equals(s.PublishDate)
                && ReadCount == s.ReadCount;
		}

		[PrimaryKey]
        [JsonProperty("id")]
        [DoNotNotify]
        public string Id { get; set; }


        [JsonProperty("section_id")]
        [DoNotNotify]
        public string SectionId { get; private set; }


        [JsonProperty("article_url")]
        [DoNotNotify]
        public string StoryUrl { get; private set; }


        [JsonProperty("image_url")]
        [DoNotNotify]
        public string ImageUrl { get; private set; }


        [JsonProperty("department")]
        [DoNotNotify]
        public string Department { get; private set; }


        [JsonProperty("headline")]
        [DoNotNotify]
        public string Headline { get; private set; }


        [JsonProperty("publish_date")]
        [DoNotNotify]
        public DateTimeOffset PublishDate { get; private set; }


        [JsonProperty("read_count")]
        [DoNotNotify]
        public string ReadCount { get; private set; }

    }

}
