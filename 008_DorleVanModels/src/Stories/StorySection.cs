using System;
using Newtonsoft.Json;
using Realms;
using PropertyChanged;
using TreeMenuView.Shared.Models;
using DorleVan.Shared.Models;

namespace DorleVan.Models.Stories
{
    /// <summary>
    /// Stored by Realm under the primary key Id; ParentId is ignored by both Realm and JSON, so a
    /// loaded section always has the fake root as parent.
    /// </summary>
    [Preserve(AllMembers = true)]
    public sealed class StorySection : RealmObject, IRepositoryItem<string>,
        ITreeMenuCellData<string>, ICanBeCopied<StorySection>
    {
        /// <summary>
        /// Real sections parent to this id, so every tree hangs under one root that the screen must
        /// not show.
        /// </summary>
        public const string FakeRootId = "fake_root_id";

        // Зачем добавлять фейковый корень?
        // У модели TreeMenuViewModel почему-то не работает добавление
        // нескольких узлов дерева в корень, работает только добавление
        // состоящего меню с корневым элементом. Учитывая это, добавляем
        // в корень фейковый элемент. При отображении элементов фейкового
        // корня такой элемент отображаться не должен.

        [Ignored]
        [JsonIgnore]
        public string ParentId { get; } = FakeRootId;

        public static StorySection CreateFakeRoot(string name = null)
        {
            // The root's own parent is "-1", so it never matches any section id and ends the walk
            // up the tree.
            return new StorySection(
                id: FakeRootId,
                parentId: $"{-1}",
                name: name,
                position: 0,
                storiesCount: 0);
        }

        /// <summary>
        /// Parameterless constructor kept for Realm and JSON creation.
        /// </summary>
        [Preserve]
        public StorySection() { }

        public StorySection(
            string id,
            string parentId = FakeRootId,
            string name = null,
            int position = 0,
            int storiesCount = 0)
        {
            Id = id;
            ParentId = parentId;
            Name = name;
            Position = position;
            StoriesCount = storiesCount;
        }

        [JsonProperty("id")]
        [PrimaryKey]
        [DoNotNotify]
        public string Id { get; set; }

        [JsonProperty("name")]
        [DoNotNotify]
        public string Name { get; private set; }

        [JsonIgnore]
        public string Title => Name;

        [JsonProperty("position")]
        [DoNotNotify]
        public int Position { get; private set; }

        [JsonProperty("stories_count")]
        [DoNotNotify]
        public int StoriesCount { get; private set; }

        /// <summary>
        /// ParentId is fixed at construction, so this returns a copy whose parent is "-1", as the
        /// fake root's is.
        /// </summary>
        public ITreeNodeData<string> WithoutParent()
        {
            return new StorySection(Id, $"{-1}", Name, Position, StoriesCount);
        }

        public StorySection CreateCopy()
        {
            return new StorySection(Id, ParentId, Name, Position, StoriesCount);
        }

        public override int GetHashCode()
        {
            // Hash and equality use all five fields, so a copy equals its source until one side's
            // fields differ.
            return (Id, ParentId, Name, Position, StoriesCount).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is StorySection s && Equals(s);
        }

        bool Equals(StorySection other)
        {
            return (Id, ParentId, Name, Position, StoriesCount).Equals((
                other.Id, other.ParentId, other.Name, other.Position, other.StoriesCount));
        }

        public override string ToString() => $"[StorySection: Id={Id}, Name={Name}]";
    }
}
