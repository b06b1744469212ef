// Replacement of the project's own missing TreeMenuView.Shared library, written from its callers.
namespace TreeMenuView.Shared.Models
{
    /// <summary>
    /// A cell of a tree menu: it is given its data and how the item relates to the current node.
    /// </summary>
    public interface ITreeMenuCell<in TData>
    {
        TData Data { set; }

        ItemRelation Relation { set; }
    }
}
