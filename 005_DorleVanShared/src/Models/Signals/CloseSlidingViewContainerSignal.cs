/*
 * Carries no data; the record's type alone serves as the signal.
 */
namespace DorleVan.Shared.Models.Signals;

public sealed record CloseSlidingViewContainerSignal;
