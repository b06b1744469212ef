/*
 * Immutable record whose single boolean says whether to show or hide.
 */
namespace DorleVan.Shared.Models.Signals;

public sealed record ToggleMainViewProgressIndicatorSignal(bool IsVisible);
