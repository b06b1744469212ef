/*
 * Immutable record whose only payload is one double view height.
 */
namespace DorleVan.Shared.Models.Signals;

public sealed record PromotionVisibilityHandledSignal(double ViewHeight);
