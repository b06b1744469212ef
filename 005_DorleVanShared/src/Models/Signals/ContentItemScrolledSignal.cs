/*
 * Wraps scroll event arguments in an immutable record compared by value.
 */
using ScrolledEventArgs = DorleVan.Shared.Models.CustomEventArgs.ScrolledEventArgs;
using DorleVan.Shared.Models.CustomEventArgs;

namespace DorleVan.Shared.Models.Signals;

public sealed record ContentItemScrolledSignal(ScrolledEventArgs Scroll);
