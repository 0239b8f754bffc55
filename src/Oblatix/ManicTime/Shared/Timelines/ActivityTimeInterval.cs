namespace Oblatix.ManicTime.Shared.Timelines;

public record ActivityTimeInterval(DateTime StartTime, DateTime EndTime)
{
	/// <summary>
	/// The interval, or null when either end is missing or it ends before it starts.
	/// </summary>
	public static ActivityTimeInterval? CreateValidOrNull(DateTime? startTime, DateTime? endTime) =>
		startTime == null || endTime == null || endTime < startTime ? null : new ActivityTimeInterval(startTime.Value, endTime.Value);

	public KeyValuePair<string, object> CreateFieldValue() => new("timeInterval", this);
}
