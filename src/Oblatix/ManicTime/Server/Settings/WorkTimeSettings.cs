using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.Settings;

/// <summary>
/// The work time of one user that differs from the server's (settings key "workTime.customWorkTime"); its other values are kept as they are.
/// </summary>
public record WorkTimeCustomWorkTime
{
	public int UserId { get; init; }

	[JsonExtensionData]
	public IDictionary<string, JToken> Values { get; init; } = new Dictionary<string, JToken>();
}

public static class WorkTimeSettingsExtensions
{
	private const string CustomWorkTimeKey = "workTime.customWorkTime";

	public static List<WorkTimeCustomWorkTime> GetWorkTimeCustomWorkTime(this GlobalAppSettingsUpdater updater) =>
		updater.Get<List<WorkTimeCustomWorkTime>>(CustomWorkTimeKey) ?? [];

	public static DayOfWeek[] GetWeekendDays(this IGlobalAppSettingsSnapshot snapshot) =>
		snapshot.Get<DayOfWeek[]>("workTime.weekendDays") ?? [DayOfWeek.Saturday, DayOfWeek.Sunday];

	public static DateOnly[] GetWorkFreeDays(this IGlobalAppSettingsSnapshot snapshot) =>
		snapshot.Get<DateOnly[]>("workTime.workFreeDays") ?? [];

	public static void SetWorkTimeCustomWorkTime(this GlobalAppSettingsUpdater updater, List<WorkTimeCustomWorkTime> customWorkTime) =>
		updater.Set(CustomWorkTimeKey, customWorkTime);
}
