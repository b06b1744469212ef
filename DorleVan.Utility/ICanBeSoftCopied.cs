// Replacement of the project's own missing DorleVan.Utility library: ICanBeSoftCopied, written from its callers.
namespace System
{
    /// <summary>
    /// Provides a way for a type to create a shallow copy of itself, detached from its store, that
    /// leaves out the related objects that a full copy would take along.
    /// </summary>
    public interface ICanBeSoftCopied<out T>
    {
        T CreateSoftCopy();
    }
}
