/*
 * Declares a disposable contract for stories grouped into sections keyed by string ids, with the
 * current section set by node or by id and read back as observables.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using DorleVan.Models.Stories;
using TreeMenuView.Shared.Models;

namespace DorleVan.Contracts.Repositories
{
    public interface IStoriesRepository : IDisposable
    {
        IDisposable SetCurrentSectionNode(TreeNode<StorySection, string> node);

        IDisposable SetCurrentSection(string sectionId);

        IObservable<bool> IsUpdating { get; }

        IObservable<IList<Story>> GetStories(string sectionId);

        IObservable<TreeNode<StorySection, string>> GetCurrentSectionNode();

        IObservable<StorySection> GetCurrentSection();

        IObservable<Story> GetStory(string storyId);

        /// <summary>
        /// Both update methods emit Unit, signalling only completion or failure.
        /// </summary>
        IObservable<Unit> UpdateStories();

        IObservable<Unit> UpdateSections();
    }
}
