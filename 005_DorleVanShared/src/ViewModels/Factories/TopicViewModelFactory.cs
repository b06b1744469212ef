/*
 * Builds a topic view model from a topic, its settings and height.
 */
using DorleVan.Shared.Models.Categories.Topics;

namespace DorleVan.Shared.ViewModels.Factories
{
    public delegate ITopicViewModel TopicViewModelFactory(Topic topic, TopicSettings topicSettings, double height);
}
