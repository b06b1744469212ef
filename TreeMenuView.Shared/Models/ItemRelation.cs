// Replacement of the project's own missing TreeMenuView.Shared library, written from its callers.
namespace TreeMenuView.Shared.Models
{
    /// <summary>
    /// How a shown item relates to the current node of a tree menu.
    /// </summary>
    public enum ItemRelation
    {
        Root,
        Parent,
        Selected,
        Child
    }
}
