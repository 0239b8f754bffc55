using Oblatix.ManicTime.Shared;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Reports.Analytics;

public static class AnalyticsService
{
	/// <summary>
	/// Days of the week, comma-separated, as names ("Monday") or numbers (0 = Sunday); empty for every day.
	/// </summary>
	public static DayOfWeek[] ParseDaysOfWeek(string? daysOfWeek) =>
		string.IsNullOrWhiteSpace(daysOfWeek)
			? Enum.GetValues<DayOfWeek>()
			: daysOfWeek.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
				.Select(a => Enum.TryParse<DayOfWeek>(a, true, out var day) && Enum.IsDefined(day)
					? day
					: throw new ArgumentValidationException($"Not a day of the week: {a}"))
				.Distinct()
				.ToArray();

	/// <summary>
	/// Hours of the day, comma-separated, each an hour ("9") or a range of hours ("8-12": from 8 up to 12); empty for all day.
	/// </summary>
	public static int[] ParseHoursOfDays(string? hoursOfDay)
	{
		// Null, empty or blank input gives every hour, 0 to 23.
		if (string.IsNullOrWhiteSpace(hoursOfDay))
			return Enumerable.Range(0, 24).ToArray();

		// Hours come back sorted and without duplicates, so "9,8-10" gives 8, 9.
		return hoursOfDay.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
			.SelectMany(a =>
			{
				var bounds = a.Split('-', StringSplitOptions.TrimEntries);
				// Each bound must be a number from 0 to 24, with at most two bounds and the end
				// not before the start. "8-" fails because its empty bound does not parse.
				if (!bounds.All(b => int.TryParse(b, out var hour) && hour is >= 0 and <= 24) || bounds.Length > 2
					|| bounds.Length == 2 && int.Parse(bounds[1]) < int.Parse(bounds[0]))
					throw new ArgumentValidationException($"Not an hour or a range of hours: {a}");
				var from = int.Parse(bounds[0]);
				// The end of a range is excluded: "8-12" gives 8, 9, 10, 11, "8-8" gives nothing,
				// and "22-24" gives 22, 23. A single "24" is dropped by the filter below.
				return bounds.Length == 1 ? [from] : Enumerable.Range(from, int.Parse(bounds[1]) - from);
			})
			.Where(a => a < 24)
			.Distinct()
			.Order()
			.ToArray();
	}
}
