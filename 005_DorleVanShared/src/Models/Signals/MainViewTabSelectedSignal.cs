/*
 * Immutable record wrapping a Tab; instances are equal when Tabs are equal.
 */
using Tab = DorleVan.Shared.Models.Tabs.Tab;
using DorleVan.Shared.Models.Tabs;

namespace DorleVan.Shared.Models.Signals;

public sealed record MainViewTabSelectedSignal(Tab Tab);
