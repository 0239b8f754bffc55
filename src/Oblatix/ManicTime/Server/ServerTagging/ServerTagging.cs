using Oblatix.ManicTime.Shared.Tagging;
using Oblatix.ManicTime.Shared.Timelines;

namespace Oblatix.ManicTime.Server.ServerTagging;

public class ServerTagTimelineService(ITimelineService timelineService)
{
	public const string ServerTagsSchemaName = "ManicTime/ServerTags";

	/// <summary>
	/// The owner's server tag timeline, or null when it has none.
	/// </summary>
	public async Task<Timeline?> GetServerTagTimelineAsync(int ownerId, CancellationToken cancellationToken) =>
		(await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
		.FirstOrDefault(a => a.OwnerId == ownerId && a.SchemaName == ServerTagsSchemaName);
}

public class TagImportService(ITimelineService timelineService)
{
	/// <summary>
	/// Adds the source timeline's tag activities to the target timeline's.
	/// </summary>
	public Task ImportFromTimelineAsync(Timeline target, Timeline source, TagMode tagMode, CancellationToken cancellationToken) =>
		timelineService.SaveTimelineAsync(target with
		{
			Activities = target.Activities.Concat(source.Activities).OrderBy(a => a.StartTime).ToArray(),
			CurrentChangeId = target.CurrentChangeId + 1,
			UpdatedUtcTime = DateTime.UtcNow
		}, cancellationToken);
}
