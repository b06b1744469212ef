using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace TreeMenuView.Android;

/// <summary>
/// The native tree menu: a vertical list of the current node's ancestors (the root first), the
/// current node and its children. Tapping a row selects its node; tapping beside the rows raises
/// BackgroundTouched.
/// </summary>
public class TreeMenuView<TData, TKey> : LinearLayout where TData : ITreeNodeData<TKey>, ITreeMenuLeafData<TData>
{
    private readonly Func<ViewGroup, int, TreeMenuCell<TData>> _cellFactory;
    private readonly int _itemHeight;

    protected TreeMenuView(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
    {
    }

    /// <param name="cellFactory">Makes the cell of a row from the menu and the row's position.</param>
    /// <param name="itemHeight">The least height of a row, in pixels.</param>
    public TreeMenuView(Context context, Func<ViewGroup, int, TreeMenuCell<TData>> cellFactory, int itemHeight) : base(context)
    {
        _cellFactory = cellFactory;
        _itemHeight = itemHeight;
        Orientation = global::Android.Widget.Orientation.Vertical;
        Clickable = true;
        Click += (_, _) => BackgroundTouched?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler<TreeNode<TData, TKey>> NodeSelected;

    public event EventHandler BackgroundTouched;

    /// <summary>
    /// The node shown as selected; the rows change only on ReloadData.
    /// </summary>
    public TreeNode<TData, TKey> CurrentNode { get; set; }

    public void ReloadData()
    {
        RemoveAllViews();
        if (CurrentNode == null)
        {
            return;
        }

        var ancestors = new List<TreeNode<TData, TKey>>();
        for (var node = CurrentNode.ParentNode; node != null; node = node.ParentNode)
        {
            ancestors.Insert(0, node);
        }

        foreach (var ancestor in ancestors)
        {
            AddRow(ancestor, ancestor.IsRoot ? ItemRelation.Root : ItemRelation.Parent);
        }

        AddRow(CurrentNode, ItemRelation.Selected);
        foreach (var child in CurrentNode.ChildNodes)
        {
            AddRow(child, ItemRelation.Child);
        }
    }

    private void AddRow(TreeNode<TData, TKey> node, ItemRelation relation)
    {
        var cell = _cellFactory(this, ChildCount);
        cell.Data = node.Data;
        cell.Relation = relation;
        cell.SetMinimumHeight(_itemHeight);
        cell.Click += (_, _) => SelectNode(node);
        AddView(cell);
    }

    private void SelectNode(TreeNode<TData, TKey> node)
    {
        CurrentNode = node;
        ReloadData();
        NodeSelected?.Invoke(this, node);
    }
}
