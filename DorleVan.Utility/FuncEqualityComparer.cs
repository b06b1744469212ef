// Replacement of the project's own missing DorleVan.Utility library: FuncEqualityComparer, written from its callers.
namespace DorleVan.Utility
{
    /// <summary>
    /// An equality comparer from a lambda. The hash code is constant, so that only the lambda
    /// decides about equality.
    /// </summary>
    public sealed class FuncEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equals;

        public FuncEqualityComparer(Func<T, T, bool> equals)
        {
            _equals = equals;
        }

        public bool Equals(T x, T y)
        {
            if (x is null || y is null)
            {
                return x is null && y is null;
            }

            return ReferenceEquals(x, y) || _equals(x, y);
        }

        public int GetHashCode(T obj) => 0;
    }
}
