/*
 * Keeps Realm-stored stories and story sections in step with a remote endpoint service and exposes
 * them as observable streams. Realm queries run on a dedicated scheduler and feed the private
 * CurrentStories and CurrentSections properties, which the public Get methods watch, filter and
 * sort. Sections ordered by Position are placed after a fake root and built into a tree. The
 * selected node lives in a behavior subject and is re-resolved by id whenever sections change.
 * UpdateStories and UpdateSections fetch remote data and replace the stored set inside a write
 * transaction on the Realm scheduler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DorleVan.Contracts.Repositories;
using DorleVan.Contracts.Services.TORDENIA;
using DorleVan.Localization;
using DorleVan.Models.Stories;
using DorleVan.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Realms;
using TreeMenuView.Shared.Extensions;
using TreeMenuView.Shared.Models;

namespace DorleVan.Repositories
{
    public sealed class StoriesRepository : ReactiveObject, IStoriesRepository, IDisposable
    {
        private readonly RealmProvider _realmProvider;
        private readonly IPMXEndpointsService _tordeniaEndpointsService;
        /// <summary>
        /// Realm subscriptions, persistence and every change of the current section node run on
        /// this scheduler.
        /// </summary>
        private readonly IScheduler _realmScheduler;
        private readonly CompositeDisposable _disposables;

        /// <summary>
        /// Starts false. Only UpdateStories toggles it; UpdateSections leaves it alone.
        /// </summary>
        private readonly ISubject<bool> _isUpdatingSubject;
        /// <summary>
        /// Starts null, and GetCurrentSectionNode filters nulls, so subscribers receive nothing
        /// until the first section tree is built.
        /// </summary>
        private readonly BehaviorSubject<TreeNode<StorySection, string>> _currentSectionNodeSubject;

        public StoriesRepository(
            RealmProvider realmProvider,
            IPMXEndpointsService tordeniaEndpointsService,
            IScheduler realmScheduler)
        {
            _realmProvider = realmProvider;
            _tordeniaEndpointsService = tordeniaEndpointsService;
            _realmScheduler = realmScheduler;

            _disposables = new CompositeDisposable();

            _isUpdatingSubject = new BehaviorSubject<bool>(false);

            _currentSectionNodeSubject = new BehaviorSubject<TreeNode<StorySection, string>>(null);

            // Both properties must be wired before InitCurrentSection, because the section tree is
            // built from CurrentSections.
            InitCurrentStoriesProperty();
            InitCurrentSectionsProperty();

            InitCurrentSection();
        }

        private void InitCurrentStoriesProperty()
        {
            // Defer postpones obtaining the realm and running the query until subscription, which
            // SubscribeOn places on the Realm scheduler. Each query notification is then turned
            // into a list for CurrentStories.
            Observable.Defer(() =>
                    GetAllStoriesQuery()
                        .AsObservable()
                        .Select(x => x.ToCopiedList()))
                .SubscribeOn(_realmScheduler)
                .ToPropertyEx(this, x => x.CurrentStories)
                .DisposeWith(_disposables);
        }

        private void InitCurrentSectionsProperty()
        {
            Observable.Defer(() =>
                    GetAllSectionsQuery()
                        .AsObservable()
                        .Select(x => x.ToCopiedList()))
                .SubscribeOn(_realmScheduler)
                .ToPropertyEx(this, x => x.CurrentSections)
                .DisposeWith(_disposables);
        }

        private IQueryable<Story> GetAllStoriesQuery()
        {
            var realm = _realmProvider.Invoke();
            return realm.All<Story>();
        }

        private IQueryable<StorySection> GetAllSectionsQuery()
        {
            var realm = _realmProvider.Invoke();
            return realm.All<StorySection>();
        }

        private void InitCurrentSection()
        {
            // Each rebuilt tree is passed to UpdateCurrentSectionNode so the selection survives
            // section changes.
            GetFakeRootSectionNode()
                .SubscribeSafe(UpdateCurrentSectionNode)
                .DisposeWith(_disposables);
        }

        private IObservable<TreeNode<StorySection, string>> GetFakeRootSectionNode()
        {
            return GetSections()
                .Select(x =>
                {
                    // The fake root goes first in the sequence, and the first root node built from
                    // it and the sections becomes the tree handed to subscribers.
                    var fakeRoot = StorySection.CreateFakeRoot(Translations.button_text_all_stories).ToSingleArray();
                    return fakeRoot.Concat(x)
                        .ToRootTreeNodes()
                        .First();
                });
        }

        private IObservable<IList<StorySection>> GetSections()
        {
            // Sorting by Position gives the tree a stable child order before it is compared with
            // the previous emission.
            return this.WhenAnyValue(x => x.CurrentSections)
                .WhereHasItems()
                .Select(x => x.OrderBy(z => z.Position).ToList())
                .DistinctUntilChangedLists();
        }

        private void UpdateCurrentSectionNode(TreeNode<StorySection, string> node)
        {
            var currentSectionNode = _currentSectionNodeSubject.Value;
            // On the first tree, or while the root is selected, the new tree itself becomes
            // current. Otherwise the previously selected id is looked up in the new tree. If that
            // lookup throws, for instance because the section no longer exists, the selection
            // falls back to the root.
            if (currentSectionNode == null || currentSectionNode.IsRoot)
            {
                SetCurrentSectionNode(node);
                return;
            }

            try
            {
                var updatedSectionNode = node.FindChildNodeWithId(currentSectionNode.Id);
                SetCurrentSectionNode(updatedSectionNode);
            }
            catch (Exception)
            {
                SetCurrentSectionNode(node);
            }
        }

        public IDisposable SetCurrentSectionNode(TreeNode<StorySection, string> node)
        {
            // The emission is scheduled rather than immediate. Disposing the result before it runs
            // cancels it.
            return _realmScheduler.Schedule(() => _currentSectionNodeSubject.OnNext(node));
        }

        public IDisposable SetCurrentSection(string sectionId)
        {
            // Reads the current node once and does nothing if it already has sectionId. Otherwise
            // it searches from the current node, not necessarily the root. A failed search is
            // logged, and the selection stays unchanged.
            return GetCurrentSectionNode()
                .FirstAsync()
                .Where(x => x.Id != sectionId)
                .Select(x => x.FindNodeWithId(sectionId))
                .CatchAndLogException()
                .SubscribeSafe(x => SetCurrentSectionNode(x));
        }

        public IObservable<IList<Story>> GetStories(string sectionId)
        {
            return this.WhenAnyValue(x => x.CurrentStories)
                .WhereNotNull()
                .Select(x =>
                {
                    // "fake_root_id" selects every story. Any other id keeps only stories whose
                    // SectionId equals it. Either way, the result is ordered newest PublishDate
                    // first.
                    if (sectionId != "fake_root_id")
                    {
                        return x.Where(y => y.SectionId == sectionId);
                    }
                    else
                    {
                        return x;
                    }
                })
                .Select(x => x.OrderByDescending(z => z.PublishDate).ToList())
                .DistinctUntilChangedLists();
        }

        public IObservable<TreeNode<StorySection, string>> GetCurrentSectionNode()
        {
            return _currentSectionNodeSubject.WhereNotNull();
        }

        public IObservable<StorySection> GetCurrentSection()
        {
            return GetCurrentSectionNode().Select(x => x.Data);
        }

        public IObservable<Story> GetStory(string storyId)
        {
            // Emits the matching story on each list change. An unknown id produces no emission
            // rather than null.
            return this.WhenAnyValue(x => x.CurrentStories)
                .WhereNotNull()
                .DistinctUntilChangedLists()
                .Select(x => x.FirstOrDefault(s => s.Id == storyId))
                .WhereNotNull();
        }

        public IObservable<Unit> UpdateStories()
        {
            // Set as soon as UpdateStories is called, not on subscription. Finally resets it on
            // completion, error or disposal.
            _isUpdatingSubject.OnNext(true);

            return Observable.Defer(() =>
            {
                return _tordeniaEndpointsService
                    .GetStoryChannel()
                    .Select(x => x.Channel.Stories)
                    .ObserveOn(_realmScheduler)
                    .Do(x => PersistStories(x))
                    .ToSignal();
            })
            .Finally(() => _isUpdatingSubject.OnNext(false));
        }

        private void PersistStories(IList<Story> stories)
        {
            var realm = _realmProvider.Invoke();

            // The old stories are read before the write transaction begins. Stored stories whose
            // Id is absent from the fetched list are removed, and the fetched ones are upserted.
            // Example: stored A, B, C and fetched B, D give removed A and C, updated B and added
            // D.
            var oldStories = GetAllStoriesQuery().ToList();

            using (var transaction = realm.BeginWrite())
            {
                realm.RemoveRange(
                    oldStories.Except(
                        stories,
                        new FuncEqualityComparer<Story>((lhs, rhs) => lhs.Id == rhs.Id)
                    ).ToList()
                );

                realm.AddRange(stories, update: true);

                transaction.Commit();

                // Refresh brings the realm up to date after the commit, so the query behind
                // CurrentStories can report the new data.
                realm.Refresh();
            }
        }

        public IObservable<Unit> UpdateSections()
        {
            // Mirrors UpdateStories for sections but does not raise IsUpdating.
            return Observable.Defer(() =>
            {
                return _tordeniaEndpointsService
                    .GetStorySectionsContainer()
                    .Select(x => x.Sections)
                    .ObserveOn(_realmScheduler)
                    .Do(x => PersistSections(x))
                    .ToSignal();
            });
        }

        private void PersistSections(IList<StorySection> sections)
        {
            var realm = _realmProvider.Invoke();

            // Uses the same id-based remove-then-upsert as PersistStories. A change here rebuilds
            // the section tree through CurrentSections.
            var oldSections = GetAllSectionsQuery().ToList();

            using (var transaction = realm.BeginWrite())
            {
                realm.RemoveRange(
                    oldSections.Except(
                        sections,
                        new FuncEqualityComparer<StorySection>((lhs, rhs) => lhs.Id == rhs.Id)
                    ).ToList()
                );

                realm.AddRange(sections, update: true);

                transaction.Commit();

                realm.Refresh();
            }
        }

        public void Dispose()
        {
            // Ends the two property subscriptions and the section-tree subscription made in the
            // constructor.
            _disposables.Dispose();
        }

        public IObservable<bool> IsUpdating => _isUpdatingSubject.AsObservable();

        /// <summary>
        /// Fody generates these getters. ToPropertyEx fills them, and WhenAnyValue observes them.
        /// </summary>
        [ObservableAsProperty] private IList<Story> CurrentStories { get; }
        [ObservableAsProperty] private IList<StorySection> CurrentSections { get; }
    }
}
