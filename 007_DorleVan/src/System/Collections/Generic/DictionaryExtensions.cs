using System.Collections.Generic;
using System.Linq;

namespace System.Collections.Generic
{
    public static class DictionaryExtensions
    {
        #region ToDictionary

        /// <summary>
        /// Transform the specified list of tuples into a Dictionary.
        /// </summary>
        /// <param name="this">The this.</param>
        /// <returns>The equivalent Dictionary instance.</returns>
        public static Dictionary<object, object> ToDictionary(this IEnumerable<(object, object)> @this)
        {
            var dict = new Dictionary<object, object>();
            // Dictionary.Add throws on a duplicate or null Item1, so every key in the sequence
            // must be unique and non-null.
            @this.ToList().ForEach(x => dict.Add(x.Item1, x.Item2));
            return dict;
        }

        #endregion
    }
}
