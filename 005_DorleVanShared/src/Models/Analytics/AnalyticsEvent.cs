/*
 * Immutable record of one analytics event: its name, its kind (plain, start of a timed span or end
 * of one) and optional parameters. It can only be built through the internal factory methods, and
 * it provides value equality and a readable string form.
 */
using System.Collections.Generic;
using System.Linq;

namespace DorleVan.Shared.Models.Analytics;

public sealed class AnalyticsEvent
{
    internal static AnalyticsEvent AsNormal(string name, IDictionary<string, object>? parameters = null) => new(name, AnalyticsEventType.Normal, parameters);
    internal static AnalyticsEvent AsBeginTimed(string name, IDictionary<string, object>? parameters = null) => new(name, AnalyticsEventType.BeginTimed, parameters);
    /// <summary>
    /// End-timed events never carry parameters, so Parameters is null for them.
    /// </summary>
    internal static AnalyticsEvent AsEndTimed(string name) => new(name, AnalyticsEventType.EndTimed, null);

    private AnalyticsEvent(string name, AnalyticsEventType type, IDictionary<string, object>? parameters = null)
    {
        Name = name;
        Type = type;
        Parameters = parameters;
    }

    public string Name { get; }
    public AnalyticsEventType Type { get; }
    public IDictionary<string, object>? Parameters { get; }

    public override string ToString() => $"[AnalyticsEvent: Name={Name}, Type={Type}, Parameters=({ParametersToString()})]";
    private string ParametersToString()
    {
        if (Parameters is not null)
        {
            // Pairs render as key:value joined by ", " in dictionary enumeration order, so {a:1,
            // b:2} gives "a:1, b:2".
            return string.Join(", ", Parameters.Select(kvp => $"{kvp.Key}:{kvp.Value}"));
        }
        else
        {
            return "";
        }
    }

    public override bool Equals(object? obj) => Equals(obj as AnalyticsEvent);
    /// <summary>
    /// Names compare ordinally; parameters are compared by content through DictionaryEquals, not by
    /// reference.
    /// </summary>
    private bool Equals(AnalyticsEvent? other) => other is not null && string.Equals(Name, other.Name) && Type == other.Type && Parameters.DictionaryEquals(other.Parameters);

    /// <summary>
    /// Mixes the name hash, the type and only the parameter count, so parameter contents don't
    /// affect the hash; null name or parameters contribute 0.
    /// </summary>
    public override int GetHashCode() => ((Name?.GetHashCode() ?? 0) * 397 ^ (int)Type) * 397 ^ (Parameters?.Count ?? 0);
}
