namespace Oblatix.ManicTime.Shared.Intervals;

/// <summary>
/// From and To, both included.
/// </summary>
public record Interval<T>(T From, T To);
