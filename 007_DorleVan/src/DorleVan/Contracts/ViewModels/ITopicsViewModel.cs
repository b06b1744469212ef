/*
 * Main tab contract listing topic view models, where ViewHeight is write-only and set by the view.
 */
using System;
using System.Collections.Generic;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface ITopicsViewModel : IReactiveObject, IMainTabViewModel, IDisposable, IActivatableViewModel
    {
        IList<ITopicViewModel> TopicViewModels { get; }

        double ViewHeight { set; }
    }
}
