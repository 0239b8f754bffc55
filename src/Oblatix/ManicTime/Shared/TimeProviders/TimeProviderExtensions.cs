namespace Oblatix.ManicTime.Shared.TimeProviders;

public static class TimeProviderExtensions
{
	/// <summary>
	/// The instant is always UTC; only the Kind label changes, and the value isn't converted.
	/// </summary>
	public static DateTime GetUtcDateTimeNow(this TimeProvider timeProvider, DateTimeKind kind) =>
		DateTime.SpecifyKind(timeProvider.GetUtcNow().UtcDateTime, kind);
}
