/*
 * Immutable record carrying a single integer index, compared by value.
 */
using System;

namespace DorleVan.Shared.Models.Signals;

public sealed record JumpBackSignal(int Index);
