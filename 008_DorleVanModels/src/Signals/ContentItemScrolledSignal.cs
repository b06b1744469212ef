/*
 * Immutable sealed record wrapping one ScrolledEventArgs, compared by value through its Scroll
 * property.
 */
using DorleVan.Models.CustomEventArgs;

namespace DorleVan.Models.Signals;

public sealed record ContentItemScrolledSignal(ScrolledEventArgs Scroll);
