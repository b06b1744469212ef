namespace System
{
    /// <summary>
    /// Provides a way for a type to create a copy of itself, used instead of cloning to facilitate work with framework that don't have DeepClone (i.e. Realm)
    /// </summary>
    public interface ICanBeCopied<out T>
    {
        /// <summary>
        /// Returns a deep copy of this object.
        /// </summary>
        /// <returns>A deep copy of this object.</returns>
        T CreateCopy();
    }
}
