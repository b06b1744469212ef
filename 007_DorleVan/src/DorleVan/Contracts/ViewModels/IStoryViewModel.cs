/*
 * Contract for one story shown by URL, with ShouldHandleUrl and HandleUrl splitting the check on a
 * link from its handling.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;

namespace DorleVan.Contracts.ViewModels
{
    public interface IStoryViewModel : IDisposable, IActivatableViewModel
    {
        bool ShouldHandleUrl(string url);
        void HandleUrl(string url);

        string StoryUrl { get; }
        bool IsTextSelectable { get; }

        /// <summary>
        /// The handler's output is a Task.
        /// </summary>
        Interaction<Unit, Task> FinishViewInteraction { get; }
    }
}
