/*
 * Builds the team dashboard's workplace comparison the same way as the productivity handler. It
 * clamps the current period's end to today, reads the team report, and maps its current and
 * previous periods into UI models, or returns the empty response when no report comes back.
 */
using Oblatix.ManicTime.Server.Client;
using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.TeamReports;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Intervals;
using Oblatix.ManicTime.Shared.Mediator;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;

public class GetTeamDashboardWorkplaceRequestHandler(
	TeamWorkplaceReportReader teamWorkplaceReportReader,
	IClientContextAccessor clientContextAccessor)
	: IRequestHandler<GetTeamDashboardWorkplaceRequest, GetTeamDashboardWorkplaceResponse>
{
	public async Task<GetTeamDashboardWorkplaceResponse> Handle(
		GetTeamDashboardWorkplaceRequest request,
		CancellationToken cancellationToken)
	{
		var today = clientContextAccessor.Context.Time.ToDateOnly();

		// Clamped only when the period straddles today; a period starting today or later keeps its
		// requested end.
		var currentPeriodTo = (request.CurrentPeriodTo > today) && (request.CurrentPeriodFrom < today)
			? today
			: request.CurrentPeriodTo;

		var report = await teamWorkplaceReportReader.GetTeamReport(today,
			new Interval<DateOnly>(request.CurrentPeriodFrom, currentPeriodTo),
			new Interval<DateOnly>(request.PreviousPeriodFrom, request.PreviousPeriodTo),
			request.TeamId,
			request.UserIds.Select(int.Parse).ToArray(),
			cancellationToken).ConfigureAwait(false);

		if (report is null)
		{
			return GetTeamDashboardWorkplaceResponse.Empty;
		}
		
		var comparison = report.GetComparison();

		var comparisonCurrentPeriodData =
			TeamDashboardWorkplacePeriodicalComparisonPeriodModel.Create(comparison.CurrentPeriod);
		var comparisonPreviousPeriodData =
			TeamDashboardWorkplacePeriodicalComparisonPeriodModel.Create(comparison.PreviousPeriod);
		var comparisonData = new TeamDashboardWorkplacePeriodicalComparisonModel(comparisonCurrentPeriodData,
			comparisonPreviousPeriodData);

		// Unlike the productivity response, this one carries only the period comparison and no top
		// categories.
		return new GetTeamDashboardWorkplaceResponse(comparisonData);
	}
}
