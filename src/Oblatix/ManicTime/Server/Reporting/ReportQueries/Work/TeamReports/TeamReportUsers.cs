using Oblatix.ManicTime.Server.PrimaryTeams;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Intervals;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.TeamReports;

/// <summary>
/// What the team reports read: the users of a team (those whose primary team it is) or the given users, and their timelines.
/// </summary>
public class TeamReportUsers(IUserDatabase userDatabase, TeamDatabase teamDatabase, ITimelineService timelineService)
{
	public async Task<ServerUser[]> GetUsersAsync(int? teamId, int[] userIds, CancellationToken cancellationToken, bool includeArchived = false)
	{
		var users = await userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeArchived = includeArchived }, cancellationToken).ConfigureAwait(false);
		var teamById = (await teamDatabase.GetTeamsAsync(cancellationToken).ConfigureAwait(false)).ToDictionary(a => a.TeamId);
		var reported = teamId == null
			? users
			: users.GroupByPrimaryTeam(a => a, teamById).Where(a => a.Key.TeamId == teamId).SelectMany(a => a).ToArray();
		return reported.Where(a => userIds.Length == 0 || userIds.Contains(a.UserId)).ToArray();
	}

	public async Task<Timeline[]> GetTimelinesAsync(int? teamId, int[] userIds, string schemaName, CancellationToken cancellationToken) =>
		await GetTimelinesAsync(await GetUsersAsync(teamId, userIds, cancellationToken).ConfigureAwait(false), schemaName, cancellationToken).ConfigureAwait(false);

	public async Task<Timeline[]> GetTimelinesAsync(IEnumerable<ServerUser> users, string schemaName, CancellationToken cancellationToken)
	{
		var ids = users.Select(a => a.UserId).ToHashSet();
		return (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
			.Where(a => a.SchemaName == schemaName && ids.Contains(a.OwnerId))
			.ToArray();
	}

	/// <summary>
	/// The activities cut to the days of the period, with the time each of them lasts within it.
	/// </summary>
	public static IEnumerable<(Activity Activity, TimeSpan Duration)> Within(IEnumerable<Activity> activities, Interval<DateOnly> period)
	{
		var start = period.From.ToDateTime(TimeOnly.MinValue);
		var end = period.To.AddDays(1).ToDateTime(TimeOnly.MinValue);
		return activities
			.Select(a => (a, (a.EndTime < end ? a.EndTime : end) - (a.StartTime > start ? a.StartTime : start)))
			.Where(a => a.Item2 > TimeSpan.Zero);
	}
}
