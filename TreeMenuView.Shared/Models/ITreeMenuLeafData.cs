// Replacement of the project's own missing TreeMenuView.Shared library, written from its callers.
namespace TreeMenuView.Shared.Models
{
    /// <summary>
    /// The data a tree menu cell shows; TData is the data type itself.
    /// </summary>
    public interface ITreeMenuLeafData<out TData>
    {
    }
}
