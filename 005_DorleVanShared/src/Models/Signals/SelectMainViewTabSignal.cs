/*
 * Record carrying a tab type and a category id that defaults to zero.
 */
namespace DorleVan.Shared.Models.Signals;

public sealed record SelectMainViewTabSignal(TabType SelectedTabType, long CategoryId = 0L);
