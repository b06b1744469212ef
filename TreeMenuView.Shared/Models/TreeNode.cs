// Replacement of the project's own missing TreeMenuView.Shared library, written from its callers.
namespace TreeMenuView.Shared.Models
{
    /// <summary>
    /// A node of a tree: its data, its parent (null for the root) and its child nodes.
    /// </summary>
    public class TreeNode<TData, TKey> where TData : ITreeNodeData<TKey>
    {
        public TreeNode(TData data)
        {
            Data = data;
        }

        public TData Data { get; }

        public TKey Id => Data.Id;

        public TreeNode<TData, TKey> ParentNode { get; private set; }

        public IList<TreeNode<TData, TKey>> ChildNodes { get; } = new List<TreeNode<TData, TKey>>();

        public bool IsRoot => ParentNode == null;

        public TreeNode<TData, TKey> AddChild(TData data)
        {
            var child = new TreeNode<TData, TKey>(data) { ParentNode = this };
            ChildNodes.Add(child);
            return child;
        }

        /// <summary>
        /// The node with the id anywhere in this node's tree: its root or the root's first descendant
        /// (depth first) with the id; throws if there is none.
        /// </summary>
        public TreeNode<TData, TKey> FindNodeWithId(TKey id) =>
            !IsRoot ? ParentNode.FindNodeWithId(id) : IsId(id) ? this : FindChildNodeWithId(id);

        /// <summary>
        /// The first descendant (depth first) with the id; throws if there is none.
        /// </summary>
        public TreeNode<TData, TKey> FindChildNodeWithId(TKey id) =>
            FindDescendant(id) ?? throw new KeyNotFoundException($"No node with id {id} below node {Id}");

        /// <summary>
        /// True if a descendant has the id.
        /// </summary>
        public bool HasChild(TKey id) => FindDescendant(id) != null;

        /// <summary>
        /// True if this node or one of its ancestors has the id.
        /// </summary>
        public bool BelongsTo(TKey id)
        {
            for (var node = this; node != null; node = node.ParentNode)
            {
                if (node.IsId(id))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True if the other node has equal data and its child nodes are completely equal to these.
        /// </summary>
        public bool IsDataCompletelyEqual(TreeNode<TData, TKey> other) =>
            other != null
            && Equals(Data, other.Data)
            && ChildNodes.Count == other.ChildNodes.Count
            && ChildNodes.Zip(other.ChildNodes, (l, r) => l.IsDataCompletelyEqual(r)).All(x => x);

        private bool IsId(TKey id) => EqualityComparer<TKey>.Default.Equals(Id, id);

        private TreeNode<TData, TKey> FindDescendant(TKey id)
        {
            foreach (var child in ChildNodes)
            {
                var found = child.IsId(id) ? child : child.FindDescendant(id);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
