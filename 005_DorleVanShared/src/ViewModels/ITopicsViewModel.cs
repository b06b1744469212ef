/*
 * Main tab of topic view models; the view supplies its height through a setter.
 */
using ReactiveUI;
using System.Collections.Generic;

namespace DorleVan.Shared.ViewModels
{
    public interface ITopicsViewModel : IMainTabViewModel
    {
        IList<ITopicViewModel> TopicViewModels { get; }

        double ViewHeight { set; }
    }
}
