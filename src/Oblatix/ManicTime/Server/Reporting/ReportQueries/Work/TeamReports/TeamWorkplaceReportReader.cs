using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Intervals;
using Oblatix.ManicTime.Shared.Workplaces.Settings;

namespace Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.TeamReports;

/// <summary>
/// The shares (percent) of active computer time spent in the office and remotely.
/// </summary>
public record TeamReportWorkplace(int OfficePct, int RemotePct);

/// <summary>
/// A period of the comparison; Workplace is null when the period has no active computer time.
/// </summary>
public record TeamDashboardWorkplacePeriodicalComparisonPeriod(TeamReportWorkplace? Workplace);

public record TeamWorkplaceComparison(TeamDashboardWorkplacePeriodicalComparisonPeriod CurrentPeriod, TeamDashboardWorkplacePeriodicalComparisonPeriod PreviousPeriod);

public class TeamWorkplaceReport(TeamWorkplaceComparison comparison)
{
	public TeamWorkplaceComparison GetComparison() => comparison;
}

/// <summary>
/// Reads where the users' active computer time (ManicTime/ComputerUsage timelines) was spent: the workplace of the saved
/// rule whose address or network holds the IP of the rule's kind.
/// </summary>
public class TeamWorkplaceReportReader(GlobalAppSettings appSettings, TeamReportUsers teamReportUsers)
{
	public async Task<TeamWorkplaceReport?> GetTeamReport(DateOnly today, Interval<DateOnly> currentPeriod, Interval<DateOnly> previousPeriod,
		int? teamId, int[] userIds, CancellationToken cancellationToken)
	{
		var rules = appSettings.GetSnapshot().GetWorkplaceRules();
		if (rules.Length == 0)
			return null;

		var activities = (await teamReportUsers.GetTimelinesAsync(teamId, userIds, "ManicTime/ComputerUsage", cancellationToken).ConfigureAwait(false))
			.SelectMany(a => a.Activities)
			.Where(a => a.IsActive == true)
			.ToArray();

		TeamDashboardWorkplacePeriodicalComparisonPeriod Period(Interval<DateOnly> period)
		{
			var byWorkplace = TeamReportUsers.Within(activities, period)
				.Select(a => (Workplace: rules.FirstOrDefault(r => r.Matches(a.Activity.LocalIp, a.Activity.ExternalIp))?.Workplace, a.Duration))
				.ToArray();
			var total = byWorkplace.Sum(a => a.Duration.TotalSeconds);
			int Pct(string workplace) => (int)Math.Round(100 * byWorkplace.Where(a => a.Workplace == workplace).Sum(a => a.Duration.TotalSeconds) / total);
			return new(total == 0 ? null : new TeamReportWorkplace(Pct("Office"), Pct("Remote")));
		}

		return new TeamWorkplaceReport(new TeamWorkplaceComparison(Period(currentPeriod), Period(previousPeriod)));
	}
}
