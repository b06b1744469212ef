/*
 * A generic view that holds the selected tree node in a two-way bindable property and raises
 * events for node selection and background touches. OnNodeSelected stores the node in CurrentNode
 * before it notifies NodeSelected subscribers, so handlers already see the new selection.
 */
using System;
using TreeMenuView.Shared.Models;
namespace DorleVan.Shared.Controls
{
    public class TreeMenuView<TData, TKey> : View where TData : ITreeNodeData<TKey>
    {
        /// <summary>
        /// A value pushed by a binding goes through the CurrentNode setter. That setter sets
        /// _currentNode and calls SetValue again with the same value. The second call ends the
        /// cycle because a bindable property raises propertyChanged only for a changed value.
        /// </summary>
        public static readonly BindableProperty CurrentNodeProperty = BindableProperty.Create(nameof(CurrentNode), typeof(TreeNode<TData, TKey>), typeof(TreeNode<TData, TKey>), null,
                                                                                              BindingMode.TwoWay,
                                                                                              propertyChanged: (bindable, oldValue, newValue) =>
                                                                                              {
                                                                                                  TreeMenuView<TData, TKey> treeMenuView = (TreeMenuView<TData, TKey>)bindable;
                                                                                                  treeMenuView.CurrentNode = (TreeNode<TData, TKey>)newValue;
                                                                                              });

        TreeNode<TData, TKey> _currentNode
        {
            get;
            set;
        }

        public event EventHandler                       BackgroundTouched;
        public event EventHandler<TreeNode<TData, TKey>> NodeSelected;

        public TreeMenuView()
        {
        }

        public void OnBackgroundTouched() => BackgroundTouched?.Invoke(this, System.EventArgs.Empty);

        public void OnNodeSelected(TreeNode<TData, TKey> node)
        {
            // The property is updated here, so CurrentNodeProperty and anything bound to it
            // receive the new value.
            CurrentNode = node;
            NodeSelected?.Invoke(this, node);
        }

        public TreeNode<TData, TKey> CurrentNode
        {
            // Reads return _currentNode, which every path through the setter keeps equal to the
            // bindable value.
            get => _currentNode;
            set
            {
                _currentNode = value;
                SetValue(CurrentNodeProperty, value);
            }
        }
    }
}
