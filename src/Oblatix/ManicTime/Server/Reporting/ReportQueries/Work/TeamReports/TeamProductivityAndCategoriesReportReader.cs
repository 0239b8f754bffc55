using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Intervals;
using Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;

namespace Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.TeamReports;

/// <summary>
/// The shares (percent) of application time spent in productive and in unproductive applications.
/// </summary>
public record TeamReportProductivity(int ProductivePct, int UnproductivePct);

/// <summary>
/// A period of the comparison; Productivity is null when productivity is not defined or the period has no application time.
/// </summary>
public record TeamDashboardProductivityAndCategoriesPeriodicalComparisonPeriod(TeamReportProductivity? Productivity);

public record TeamProductivityAndCategoriesComparison(
	TeamDashboardProductivityAndCategoriesPeriodicalComparisonPeriod CurrentPeriod,
	TeamDashboardProductivityAndCategoriesPeriodicalComparisonPeriod PreviousPeriod);

/// <summary>
/// A category of the current period: its share of the application time and its total time (h:mm).
/// </summary>
public record TeamReportTopCategory(string Name, string Color, int UsagePct, string TotalTime);

public record TeamReportUpcomingLeave(string DisplayName, string FromTo);

public record TeamReportStartEndViolations(string DisplayName, int LateArrivals, int EarlyLeaves);

public record TeamReportWorkTimeViolations(string DisplayName, int Days);

public class TeamProductivityAndCategoriesReport(TeamProductivityAndCategoriesComparison comparison, TeamReportTopCategory[]? top3Categories)
{
	public TeamProductivityAndCategoriesComparison GetComparison() => comparison;

	public TeamReportTopCategory[]? GetTop3Categories() => top3Categories;
}

/// <summary>
/// Reads the users' application time (ManicTime/Applications timelines, an activity's name is its application)
/// against the productivity and categories of the settings.
/// </summary>
public class TeamProductivityAndCategoriesReportReader(GlobalAppSettings appSettings, TeamReportUsers teamReportUsers)
{
	public async Task<TeamProductivityAndCategoriesReport?> GetTeamReport(DateOnly today, Interval<DateOnly> currentPeriod, Interval<DateOnly> previousPeriod,
		int? teamId, int[] userIds, CancellationToken cancellationToken)
	{
		var settings = appSettings.GetSnapshot().GetProductivityAndCategoriesSettings();
		if (!settings.IsProductivityDefined && !settings.IsCategoriesDefined)
			return null;

		var activities = (await teamReportUsers.GetTimelinesAsync(teamId, userIds, "ManicTime/Applications", cancellationToken).ConfigureAwait(false))
			.SelectMany(a => a.Activities)
			.ToArray();

		(string? Application, double Seconds)[] Usage(Interval<DateOnly> period) =>
			TeamReportUsers.Within(activities, period).Select(a => (a.Activity.Name, a.Duration.TotalSeconds)).ToArray();

		int Pct(double part, double total) => (int)Math.Round(100 * part / total);

		double SecondsIn((string? Application, double Seconds)[] usage, string[]? applications) =>
			usage.Where(a => applications?.Contains(a.Application, StringComparer.OrdinalIgnoreCase) == true).Sum(a => a.Seconds);

		TeamDashboardProductivityAndCategoriesPeriodicalComparisonPeriod Period((string? Application, double Seconds)[] usage)
		{
			var total = usage.Sum(a => a.Seconds);
			return new(!settings.IsProductivityDefined || total == 0
				? null
				: new TeamReportProductivity(Pct(SecondsIn(usage, settings.ProductiveApplications), total), Pct(SecondsIn(usage, settings.UnproductiveApplications), total)));
		}

		var current = Usage(currentPeriod);
		var currentTotal = current.Sum(a => a.Seconds);
		var top3Categories = !settings.IsCategoriesDefined
			? null
			: settings.Categories!
				.Select(a => (Category: a, Seconds: SecondsIn(current, a.Applications)))
				.Where(a => a.Seconds > 0)
				.OrderByDescending(a => a.Seconds)
				.Take(3)
				.Select(a => new TeamReportTopCategory(a.Category.Name, a.Category.Color, Pct(a.Seconds, currentTotal),
					$"{(int)TimeSpan.FromSeconds(a.Seconds).TotalHours}:{TimeSpan.FromSeconds(a.Seconds).Minutes:00}"))
				.ToArray();

		return new TeamProductivityAndCategoriesReport(
			new TeamProductivityAndCategoriesComparison(Period(current), Period(Usage(previousPeriod))), top3Categories);
	}
}
