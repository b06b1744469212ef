// Replacement of the project's own missing TreeMenuView.Shared library, written from its callers.
using TreeMenuView.Shared.Models;

namespace TreeMenuView.Shared.Extensions
{
    public static class TreeNodeExtensions
    {
        /// <summary>
        /// Builds the tree of a flat list in which each item names its parent. The root is the item
        /// with rootId, made parentless; with the default rootId it is the first item whose parent
        /// is not in the list. Children keep the order of the list. Throws if there is no such root.
        /// </summary>
        public static TreeNode<TData, TKey> ToRootTreeNode<TData, TKey>(this IEnumerable<TData> items, TKey rootId)
            where TData : ITreeNodeData<TKey>
        {
            var list = items.ToList();
            var ids = new HashSet<TKey>(list.Select(x => x.Id));
            var comparer = EqualityComparer<TKey>.Default;
            var rootData = comparer.Equals(rootId, default)
                ? list.First(x => !ids.Contains(x.ParentId))
                : (TData)list.First(x => comparer.Equals(x.Id, rootId)).WithoutParent();

            var childrenByParent = list.ToLookup(x => x.ParentId);
            var root = new TreeNode<TData, TKey>(rootData);
            AddChildren(root, childrenByParent);
            return root;
        }

        private static void AddChildren<TData, TKey>(TreeNode<TData, TKey> node, ILookup<TKey, TData> childrenByParent)
            where TData : ITreeNodeData<TKey>
        {
            foreach (var data in childrenByParent[node.Id])
            {
                AddChildren(node.AddChild(data), childrenByParent);
            }
        }
    }
}
