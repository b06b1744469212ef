/*
 * Delegate that builds a topic view model from a Topic, its settings and a height.
 */
using DorleVan.Models.Categories.Topics;

namespace DorleVan.Contracts.ViewModels.Factories
{
    public delegate ITopicViewModel TopicViewModelFactory(Topic topic, TopicSettings topicSettings, double height);
}
