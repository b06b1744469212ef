// Replacement of the project's own missing TreeMenuView.Shared library, written from its callers.
namespace TreeMenuView.Shared.Models
{
    /// <summary>
    /// The data of a tree node: its id and the id of its parent, as kept in a flat list.
    /// </summary>
    public interface ITreeNodeData<out TKey>
    {
        TKey Id { get; }

        TKey ParentId { get; }

        /// <summary>
        /// The data with no parent, for use as the root of a tree.
        /// </summary>
        ITreeNodeData<TKey> WithoutParent();
    }
}
