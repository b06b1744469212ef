/*
 * Wraps a list of StorySection values serialized under the JSON key "sections"; the list reference
 * is stored as passed.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DorleVan.Models.Stories
{
    public sealed class StorySectionsContainer
    {
        public StorySectionsContainer(IList<StorySection> sections)
        {
            Sections = sections;
        }

        [JsonProperty("sections")]
        public IList<StorySection> Sections { get; }
    }
}
