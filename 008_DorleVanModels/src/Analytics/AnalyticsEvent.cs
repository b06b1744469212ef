/*
 * Immutable analytics event record created only through three internal factories, which fix its
 * type as normal, begin-timed or end-timed, the last without parameters. Equality compares name,
 * type and parameters, while the hash mixes name, type and parameter count.
 */
using System.Collections.Generic;
using System.Linq;

namespace DorleVan.Models.Analytics
{
    public sealed class AnalyticsEvent 
    {
        #region Factory Methods

        // Normal ad hoc events used to blaze a trail across application's use cases 
        internal static AnalyticsEvent AsNormal(string name, IDictionary<string, object> parameters = null)
        {
            return new AnalyticsEvent(name, AnalyticsEventType.Normal, parameters);
        }

        // Events expected to conclude, figure out how long that took
        internal static AnalyticsEvent AsBeginTimed(string name, IDictionary<string, object> parameters = null)
        {
            return new AnalyticsEvent(name, AnalyticsEventType.BeginTimed, parameters);
        }

        // Marks the conclusion of event's execution flow
        internal static AnalyticsEvent AsEndTimed(string name)
        {
            // End events carry no parameters, so their Parameters stays null.
            return new AnalyticsEvent(name, AnalyticsEventType.EndTimed);
        }

        #endregion

        private AnalyticsEvent(string name, AnalyticsEventType type, IDictionary<string, object> parameters = null)
        {
            Name = name;
            Type = type;
            Parameters = parameters;
        }

        #region Properties

        public string Name { get; }

        public AnalyticsEventType Type { get; }

        public IDictionary<string, object> Parameters { get; }

        #endregion

        #region Overrides

        public override string ToString()
        {
            // A null parameter dictionary prints as empty parentheses, for example
            // "Parameters=()".
            return $"[AnalyticsEvent: Name={Name}, Type={Type}, Parameters=({ParametersToString()})]";
        }

        private string ParametersToString()
        {
            return Parameters != null
                ? string.Join(", ", Parameters.Select(kvp => $"{kvp.Key}:{kvp.Value}"))
                : "";
        }
        
        /// <summary>
        /// Any object that is not an AnalyticsEvent becomes null here, so the private overload
        /// returns false.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as AnalyticsEvent);

        private bool Equals(AnalyticsEvent other)
        {
            return other != null
                && string.Equals(Name, other.Name)
                && Type == other.Type
                && Parameters.DictionaryEquals(other.Parameters);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-and-xor steps wrap on overflow instead of throwing.
            unchecked
            {
                var hashCode = (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (int)Type;
                // Only the parameter count is hashed, not the contents, so events differing only
                // in parameter values get the same hash and Equals decides.
                hashCode = (hashCode * 397) ^ (Parameters != null ? Parameters.Count : 0);
                return hashCode;
            }
        }
        
        #endregion
    }
}
