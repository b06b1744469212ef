/*
 * Holds the deserialized shape of a channel feed: a root "channel" object with its metadata, and
 * an "articles" array read into Story objects.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using PropertyChanged;

namespace DorleVan.Models.Stories
{
	public class StoryChannel
	{
		public StoryChannel()
		{
		}

        [JsonProperty("channel")]
        public Channel Channel { get; set; }

	}

	public class Channel
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("link")]
        public string Link { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; }

        /// <summary>
        /// Starts as an empty list, so Stories is non-null when the JSON has no articles key.
        /// </summary>
        [JsonProperty("articles")]
        public IList<Story> Stories { get; set; } = new List<Story>();
	}
}
