using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.Timelines;

[JsonConverter(typeof(TimelineKeyConverter))]
public record TimelineKey(string Key);

internal class TimelineKeyConverter : JsonConverter<TimelineKey>
{
	public override void WriteJson(JsonWriter writer, TimelineKey? value, JsonSerializer serializer) => writer.WriteValue(value?.Key);

	public override TimelineKey? ReadJson(JsonReader reader, Type objectType, TimelineKey? existingValue, bool hasExistingValue, JsonSerializer serializer) =>
		reader.Value is string key ? new TimelineKey(key) : null;
}

/// <summary>
/// A stretch of time on a timeline: a tag (Name holds the tags, comma-separated), an application, or computer usage.
/// </summary>
public record Activity
{
	public DateTime StartTime { get; init; }

	public DateTime EndTime { get; init; }

	public string? Name { get; init; }

	/// <summary>
	/// Computer usage: whether the computer was in use, and its local and external IP.
	/// </summary>
	public bool? IsActive { get; init; }

	public string? LocalIp { get; init; }

	public string? ExternalIp { get; init; }
}

/// <summary>
/// A timeline of a user (its owner) and its activities, as the ManicTime clients upload it.
/// </summary>
public record Timeline
{
	public TimelineKey TimelineKey { get; init; } = new("");

	public int OwnerId { get; init; }

	/// <summary>
	/// What the timeline holds: "ManicTime/Tags", "ManicTime/ServerTags", "ManicTime/Applications", "ManicTime/ComputerUsage".
	/// </summary>
	public string SchemaName { get; init; } = "";

	public string? DisplayName { get; init; }

	public DateTime UpdatedUtcTime { get; init; }

	public int CurrentChangeId { get; init; }

	public string? Version { get; init; }

	public string? DeviceDisplayName { get; init; }

	public Activity[] Activities { get; init; } = [];
}

public interface ITimelineService
{
	Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken);

	Task<Timeline?> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken);

	Task SaveTimelineAsync(Timeline timeline, CancellationToken cancellationToken);

	Task DeleteTimelineAsync(TimelineKey timelineKey, string reason, int? deletedByUserId, CancellationToken cancellationToken);
}

/// <summary>
/// The timelines: DataDir/timelines.json, an array of <see cref="Timeline"/>.
/// </summary>
public class TimelineService(GlobalAppSettings appSettings, ILogger<TimelineService> logger) : ITimelineService
{
	private readonly JsonFileStore<List<Timeline>> _store = new(appSettings.GetSnapshot().DataDir(), "timelines.json");

	public Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken) => Task.FromResult(_store.Read().ToArray());

	public Task<Timeline?> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken) =>
		Task.FromResult(_store.Read().FirstOrDefault(a => a.TimelineKey.Key == timelineKey));

	public Task SaveTimelineAsync(Timeline timeline, CancellationToken cancellationToken) =>
		_store.UpdateAsync(timelines =>
		{
			timelines.RemoveAll(a => a.TimelineKey == timeline.TimelineKey);
			timelines.Add(timeline);
			return timelines;
		}, cancellationToken);

	public async Task DeleteTimelineAsync(TimelineKey timelineKey, string reason, int? deletedByUserId, CancellationToken cancellationToken)
	{
		await _store.UpdateAsync(timelines => timelines.RemoveAll(a => a.TimelineKey == timelineKey), cancellationToken).ConfigureAwait(false);
		logger.LogInformation("Timeline {TimelineKey} deleted: {Reason}", timelineKey.Key, reason);
	}
}
