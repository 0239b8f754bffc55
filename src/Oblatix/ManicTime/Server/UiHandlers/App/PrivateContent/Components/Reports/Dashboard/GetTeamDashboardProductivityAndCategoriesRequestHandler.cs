/*
 * Builds the team dashboard's productivity and category data. It clamps the current period's end
 * to today, asks the report reader for a team report over both periods, then maps the report's
 * period comparison and top categories into UI models. A missing report yields the empty response.
 */
using Oblatix.ManicTime.Server.Client;
using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.TeamReports;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Intervals;
using Oblatix.ManicTime.Shared.Mediator;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;

public class GetTeamDashboardProductivityAndCategoriesRequestHandler(
	TeamProductivityAndCategoriesReportReader teamProductivityAndCategoriesReportReader,
	IClientContextAccessor clientContextAccessor)
	: IRequestHandler<GetTeamDashboardProductivityAndCategoriesRequest,
		GetTeamDashboardProductivityAndCategoriesResponse>
{
	public async Task<GetTeamDashboardProductivityAndCategoriesResponse> Handle(
		GetTeamDashboardProductivityAndCategoriesRequest request,
		CancellationToken cancellationToken)
	{
		var today = clientContextAccessor.Context.Time.ToDateOnly();

		// Only a period that straddles today is cut short: one running from three days ago to four
		// days ahead ends today, while one starting today or later keeps its requested end. The
		// previous period passes through unchanged.
		var currentPeriodTo = (request.CurrentPeriodTo > today) && (request.CurrentPeriodFrom < today)
			? today
			: request.CurrentPeriodTo;

		var report = await teamProductivityAndCategoriesReportReader.GetTeamReport(today,
			new Interval<DateOnly>(request.CurrentPeriodFrom, currentPeriodTo),
			new Interval<DateOnly>(request.PreviousPeriodFrom, request.PreviousPeriodTo),
			request.TeamId,
			request.UserIds.Select(int.Parse).ToArray(),
			cancellationToken).ConfigureAwait(false);
         
		if (report is null)
		{
			return GetTeamDashboardProductivityAndCategoriesResponse.Empty;
		}
		
		var comparison = report.GetComparison();

		var comparisonCurrentPeriodData = TeamDashboardProductivityAndCategoriesPeriodicalComparisonPeriodModel
			.Create(comparison.CurrentPeriod);
		var comparisonPreviousPeriodData = TeamDashboardProductivityAndCategoriesPeriodicalComparisonPeriodModel
			.Create(comparison.PreviousPeriod);
		var comparisonData = new TeamDashboardProductivityAndCategoriesPeriodicalComparisonModel(
			comparisonCurrentPeriodData, comparisonPreviousPeriodData);

		var top3Categories = report.GetTop3Categories();
		// The null-conditional chain skips ToArray as well, leaving the array null when the report
		// has no top categories.
		var top3CategoriesData = top3Categories
			?.Select(TeamDashboardTopCategoryModel.Create)
			.ToArray();

		return new GetTeamDashboardProductivityAndCategoriesResponse(
			comparisonData,
			top3CategoriesData);
	}
}
