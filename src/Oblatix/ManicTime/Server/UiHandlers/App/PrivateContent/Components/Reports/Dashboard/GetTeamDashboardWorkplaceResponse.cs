/*
 * Response holding an optional period comparison; Empty, rebuilt on each read, leaves it null.
 */
namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;

public record GetTeamDashboardWorkplaceResponse(
	TeamDashboardWorkplacePeriodicalComparisonModel? PeriodicalComparisonData = null)
{
	public static GetTeamDashboardWorkplaceResponse Empty => new(PeriodicalComparisonData: null);
}
